/*
 * Shared constants: the on-screen instruction texts for each turn phase, the tag that
 * TileEntryController checks to recognise the tile being placed, the points given for scoring
 * events, and the labels shown for those events. The round winner earns 1000 points, each
 * collected artifact 100, cards played 50 and speed demon 50.
 */
namespace Assets.Scripts.Helpers
{
    public static class Constants
    {
        public const string PLAYER_TURN_TEXT = "Press Space or Enter to end your turn";
        public const string PLAYER_CARDS_TEXT = "Press Space or Enter to play your cards";
        public const string ESCAPE_THE_LABYRINTH = "Escape the labyrinth!";
        public const string PLAYER_PLACE_TILE_TEXT = "Left click on an entry point to place your tile. Right click to spin your tile. Hold scroll wheel button down to pan. Scroll wheel to change angle";

        public const string PLACEMENT_TILE = "Placement";

        public const int ARTIFACT_COLLECTION_SCORE = 100;
        public const int ROUND_WINNER_SCORE = 1000;
        public const int CARD_PLAYED_SCORE = 50;
        public const int SPEED_DEMON_SCORE = 50;

        public const string ROUND_WINNER_TEXT = "Round winner";
        public const string CARD_PLAYED_TEXT = "Cards played";
        public const string SPEED_DEMON_TEXT = "Speed demon";
    }
}
