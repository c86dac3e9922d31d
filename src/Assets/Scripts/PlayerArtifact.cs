namespace Assets.Scripts
{
    /// <summary>
    /// A player's card for one artifact.
    /// </summary>
    public class PlayerArtifact
    {
        public string name;
        public bool complete;
        public bool used;
    }
}
