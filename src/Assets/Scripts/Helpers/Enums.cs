namespace Assets.Scripts.Helpers
{
    public enum ArtifactType
    {
        Card,
        Treasure,
        Beast,
        Trap
    }

    /// <summary>
    /// PlayerMovement tests the movement keys in this same order.
    /// </summary>
    public enum Direction
    {
        West,
        East,
        North,
        South
    }

    /// <summary>
    /// TileController reacts to the mouse and right click only for Placement tiles.
    /// </summary>
    public enum TileRole
    {
        Mobile, //Moves during gameplay
        Placement, //Where players can place their piece to open up new path ways
        Fixed //Is always fixed in a specific position
    }

    /// <summary>
    /// The rotation setter sets open sides only for TJunction, Path and Turn.
    /// </summary>
    public enum TileType
    {
        Spawn,
        TJunction,
        Path,
        Turn,
        Crossroads
    }    
}

namespace Assets.Scripts.Logging
{
    public enum ActionType
    {
        TilePlacement,
        Movement,
        Card,
        ArtifactRetrieved
    }
}
