/*
 * Keeps the board state for a 7 by 7 grid: a shuffled deck of movable tile kinds, a map from
 * square index to tile object, and where each artifact lies. The tile map and deck are static, so
 * every instance and the static helpers share them. InitialiseTileMap must run before GetTileType
 * reads the deck, and AddTileToTileMap files each tile as it is placed. A push starts with
 * GetTilesToMove, which reads the current line from the map; once the tiles carry new indices,
 * RemapTiles refiles them so PlayerCanMoveDirection sees the new layout. LoadArtifacts shuffles
 * the artifacts once, and that one order decides both their squares and how GetPlayerCards splits
 * them among players.
 */
using Assets.Scripts.Tiles;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Helpers
{
    /// <summary>
    /// The board map (index to tile, 0 to 48 and the spare at 49), the tile deck, and where the
    /// artifacts lie.
    /// </summary>
    public class GameHelper
    {
        /// <summary>
        /// Tile prefabs handed out by GetTileType; static so static methods can return them without
        /// an instance.
        /// </summary>
        public static GameObject pathTile;
        public static GameObject tJunctionTile;
        public static GameObject turnTile;
        public static GameObject crossRoadsTile;

        /// <summary>
        /// Gap in local units between stacked artifact labels: slot n sits n times this below where
        /// the label started.
        /// </summary>
        private const float ArtifactLabelSpacing = 30f;

        /// <summary>
        /// Static, so PlayerCanMoveDirection can read it.
        /// </summary>
        private static Dictionary<int, GameObject> tileMap = new Dictionary<int, GameObject>();
        /// <summary>
        /// Static because the static GetTileType reads it; InitialiseTileMap replaces it.
        /// </summary>
        private static List<TileType> tileDeck = new List<TileType>();
        private Dictionary<int, Artifact> artifactMap = new Dictionary<int, Artifact>();
        /// <summary>
        /// Artifacts in shuffled order; index i is both the i-th square chosen in LoadArtifacts and
        /// the card order GetPlayerCards deals from.
        /// </summary>
        private List<Artifact> deal = new List<Artifact>();

        /// <summary>
        /// Empties the map and shuffles a new deck of the 34 movable tiles.
        /// </summary>
        public void InitialiseTileMap()
        {
            tileMap.Clear();
            // Crossroads take the place of two straight paths, so the deck holds 12 + 16 + 6 = 34
            // tiles either way.
            var crossroads = GameOptions.EnableCrossroadsTile ? 2 : 0;
            tileDeck = Enumerable.Repeat(TileType.Path, 12 - crossroads)
                .Concat(Enumerable.Repeat(TileType.Crossroads, crossroads))
                .Concat(Enumerable.Repeat(TileType.Turn, 16))
                .Concat(Enumerable.Repeat(TileType.TJunction, 6))
                .ToList();
            Shuffle(tileDeck);
        }

        public static GameObject GetTileType(int count)
        {
            // count indexes the deck, so it must lie in 0..33 once InitialiseTileMap has run; any
            // kind not listed, Crossroads included, falls to the default.
            switch (tileDeck[count])
            {
                case TileType.Path:
                    return pathTile;
                case TileType.Turn:
                    return turnTile;
                case TileType.TJunction:
                    return tJunctionTile;
                default:
                    return crossRoadsTile;
            }
        }

        public static Quaternion GetTileRotation()
        {
            // The integer overload of Range excludes its upper bound, giving 0, 90, 180 or 270
            // degrees about y.
            return Quaternion.Euler(0, UnityEngine.Random.Range(0, 4) * 90, 0);
        }

        /// <summary>
        /// One unit per square: x = col - 3, z = 3 - row. The spare waits at (5, 0, -5).
        /// </summary>
        public static Vector3 GetTilePosition(int position)
        {
            if (position == 49)
            {
                return new Vector3(5, 0, -5);
            }
            // Row is position / 7 and column is position % 7; e.g. 10 is row 1, column 3, giving
            // (0, 0, 2), and 48 gives (3, 0, -3).
            return new Vector3(position % 7 - 3, 0, 3 - position / 7);
        }

        public void AddTileToTileMap(GameObject tile, int position)
        {
            tileMap[position] = tile;
        }

        public List<GameObject> GetAllTiles()
        {
            return tileMap.Values.ToList();
        }

        /// <summary>
        /// Puts each artifact on its own random square, never a spawn or the spare. The shuffled
        /// order is the order of the deal.
        /// </summary>
        public void LoadArtifacts(Artifact[] artifacts)
        {
            this.deal = artifacts.ToList();
            Shuffle(this.deal);
            // Leaves out the corners 0, 6, 42 and 48, leaving 45 squares; shuffling and taking the
            // first deal.Count of them gives each artifact a distinct square.
            var squares = Enumerable.Range(0, 49).Where(x => x != 0 && x != 6 && x != 42 && x != 48).ToList();
            Shuffle(squares);
            // Cleared first so a reload keeps no artifact from an earlier deal.
            this.artifactMap.Clear();
            for (var i = 0; i < this.deal.Count; i++)
            {
                this.artifactMap[squares[i]] = this.deal[i];
            }
        }

        public Artifact GetTileArtifact(int position)
        {
            return this.artifactMap.ContainsKey(position) ? this.artifactMap[position] : null;
        }

        /// <summary>
        /// player is 0-based and takes every noOfPlayers-th artifact of the deal from its index.
        /// </summary>
        public List<PlayerArtifact> GetPlayerCards(int player, int noOfPlayers)
        {
            var cards = new List<PlayerArtifact>();
            // E.g. five artifacts and two players: player 0 gets deal indices 0, 2 and 4, and
            // player 1 gets 1 and 3.
            for (var i = player; i < this.deal.Count; i += noOfPlayers)
            {
                cards.Add(new PlayerArtifact() { name = this.deal[i].name });
            }
            return cards;
        }

        /// <summary>
        /// The seven tiles an entry marker (Entry&lt;Side&gt;&lt;k&gt;) pushes, from its side outward.
        /// </summary>
        public MoveTilesAction GetTilesToMove(string entryPointName)
        {
            // Only the last character is read as k, so a marker carries a single digit; the text
            // between "Entry" and that digit names the side.
            var k = int.Parse(entryPointName.Substring(entryPointName.Length - 1));
            var action = new MoveTilesAction() { tilesToMove = new List<GameObject>() };
            string opposite;
            int start;
            int step;
            // E.g. EntryWest3 gives side West, start 21 and step 1, so squares 21 to 27 slide East
            // and the far marker is EntryEast3.
            switch (entryPointName.Substring(5, entryPointName.Length - 6))
            {
                case "North":
                    action.direction = Direction.South;
                    opposite = "EntrySouth";
                    start = k;
                    step = 7;
                    break;
                case "South":
                    action.direction = Direction.North;
                    opposite = "EntryNorth";
                    start = 42 + k;
                    step = -7;
                    break;
                case "West":
                    action.direction = Direction.East;
                    opposite = "EntryEast";
                    start = k * 7;
                    step = 1;
                    break;
                default:
                    action.direction = Direction.West;
                    opposite = "EntryWest";
                    start = k * 7 + 6;
                    step = -1;
                    break;
            }
            for (var i = 0; i < 7; i++)
            {
                // Every index in the line must already be in tileMap, or the lookup throws.
                action.tilesToMove.Add(tileMap[start + i * step]);
            }
            action.oppositeEntryPoint = GameObject.Find(opposite + k);
            return action;
        }

        /// <summary>
        /// Files each moved tile under the index EndMoveTiles gave it.
        /// </summary>
        public void RemapTiles(MoveTilesAction moveTilesAction)
        {
            foreach (var tile in moveTilesAction.tilesToMove)
            {
                // Relies on each tile's position already holding its new index; filing by a stale
                // index would overwrite the tile that now owns that square.
                tileMap[tile.GetComponent<TileController>().position] = tile;
            }
        }

        /// <summary>
        /// The neighbouring tile that way when both facing sides are open, else null.
        /// </summary>
        public static GameObject PlayerCanMoveDirection(int position, Direction direction)
        {
            // The spare at 49 and negative indices are off the board, so no move starts from them.
            if (position < 0 || position > 48)
            {
                return null;
            }
            var from = tileMap[position].GetComponent<TileController>();
            int neighbour;
            bool open;
            switch (direction)
            {
                case Direction.West:
                    neighbour = position - 1;
                    // The column test comes first so && stops before reading a tile across a row
                    // edge: 7 minus 1 is 6, the end of row 0, not a western neighbour of 7.
                    open = position % 7 != 0 && from.WestOpen && tileMap[neighbour].GetComponent<TileController>().EastOpen;
                    break;
                case Direction.East:
                    neighbour = position + 1;
                    open = position % 7 != 6 && from.EastOpen && tileMap[neighbour].GetComponent<TileController>().WestOpen;
                    break;
                case Direction.North:
                    neighbour = position - 7;
                    open = neighbour >= 0 && from.NorthOpen && tileMap[neighbour].GetComponent<TileController>().SouthOpen;
                    break;
                default:
                    neighbour = position + 7;
                    open = neighbour <= 48 && from.SouthOpen && tileMap[neighbour].GetComponent<TileController>().NorthOpen;
                    break;
            }
            return open ? tileMap[neighbour] : null;
        }

        /// <summary>
        /// Stacks the label at slot totalCards in its player's panel and tints its texts.
        /// </summary>
        public static void SetArtifactLabelSettings(GameObject label, int player, int totalCards, Color colour)
        {
            var position = label.transform.localPosition;
            // Offsets from the label's current local position, so one call per placed label; slot
            // 2 lands 60 units below.
            label.transform.localPosition = new Vector3(position.x, position.y - totalCards * ArtifactLabelSpacing, position.z);
            foreach (var text in label.GetComponentsInChildren<Text>())
            {
                text.color = colour;
            }
        }

        private static void Shuffle<T>(List<T> list)
        {
            // Fisher–Yates: each pass swaps slot i with a random j in 0..i, as the integer upper
            // bound of Range is exclusive.
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = UnityEngine.Random.Range(0, i + 1);
                var item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }
    }
}
