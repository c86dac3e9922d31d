namespace Assets.Scripts.Logging
{
    public class GameLog
    {
    }
}
