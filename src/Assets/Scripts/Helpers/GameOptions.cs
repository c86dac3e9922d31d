namespace Assets.Scripts.Helpers
{
    public static class GameOptions
    {
        public static int RoundsToWinGame;
        public static bool EnableCrossroadsTile;
    }
}
