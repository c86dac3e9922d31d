/*
 * Checks the game rules that the play tests depend on: tile rotation and open sides, moves between
 * neighbours, the line each entry pushes, the tile deck, the artifact deal and the round-win test.
 * Some build the whole scene through Play; others reset the engine and call TileController or
 * GameHelper directly, first setting the static prefabs and options those calls read.
 */
using System.Linq;
using Assets.Scripts.Helpers;
using UnityEngine;
using Xunit;
using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>
    /// The rules the jobs rest on, checked on a built scene or straight on the tile and helper.
    /// </summary>
    public class Rules
    {
        [Theory]
        [InlineData(TileType.Path, "EW", "NS", "EW", "NS")]
        [InlineData(TileType.TJunction, "ESW", "NSW", "NEW", "NES")]
        [InlineData(TileType.Turn, "SW", "NW", "NE", "ES")]
        [InlineData(TileType.Crossroads, "NESW", "NESW", "NESW", "NESW")]
        public void TileOpenSidesFollowItsRotationAndWrapAfter270(TileType type, string at0, string at90, string at180, string at270)
        {
            Host.Reset();
            var tile = new GameObject("Tile").AddComponent<TileController>();
            tile.type = type;
            // All four sides are opened first, so the sides checked below come from type and
            // rotation alone.
            Sides(tile, "NESW");
            var open = new[] { at0, at90, at180, at270, at0 };
            for (var r = 0; r <= 360; r += 90)
            {
                tile.rotation = r;
                // Each quarter turn moves every opening one place clockwise: a Turn open S and W
                // at 0 is open N and W at 90, and 360 is stored as 0.
                Assert.Equal((r % 360f, open[r / 90]), (tile.rotation, Sides(tile)));
            }
        }

        [Fact]
        public void NeighbourNeedsBothFacingSidesOpenAndStaysOnTheBoard()
        {
            Start();
            foreach (var tile in Object.FindObjectsOfType<TileController>())
            {
                // Every side is opened, so only the board's edges, the spare and the closures
                // below decide.
                Sides(tile, "NESW");
            }
            GameObject Go(int from, Direction way) => GameHelper.PlayerCanMoveDirection(from, way);
            // East is +1, south +7, north -7 and west -1: from 15 north and from 9 west both give
            // 8.
            Assert.Equal(Tile(1).gameObject, Go(0, Direction.East));
            Assert.Equal(Tile(7).gameObject, Go(0, Direction.South));
            Assert.Equal(Tile(8).gameObject, Go(15, Direction.North));
            Assert.Equal(Tile(8).gameObject, Go(9, Direction.West));
            // No wrap to the next row, nothing off the board, never the spare or from it.
            Assert.Null(Go(7, Direction.West));
            Assert.Null(Go(13, Direction.East));
            Assert.Null(Go(3, Direction.North));
            Assert.Null(Go(45, Direction.South));
            Assert.Null(Go(42, Direction.South));
            Assert.Null(Go(49, Direction.North));
            Sides(Tile(8), "NS");
            Assert.Null(Go(9, Direction.West));
            // From 9 the move fails on tile 8's closed east side; from 8 it fails on 8's own
            // closed west side.
            Assert.Null(Go(8, Direction.West));
        }

        [Fact]
        public void EachEntryPushesItsLineAwayFromItsSide()
        {
            Start();
            var helper = new GameHelper();
            void Line(string entry, Direction way, string opposite, int first, int step)
            {
                var action = helper.GetTilesToMove(entry);
                Assert.Equal(Enumerable.Range(0, 7).Select(i => first + i * step), action.tilesToMove.Select(x => x.GetComponent<TileController>().position));
                Assert.Equal((way, opposite), (action.direction, action.oppositeEntryPoint.name));
            }
            foreach (var k in new[] { 1, 3, 5 })
            {
                Line("EntryNorth" + k, Direction.South, "EntrySouth" + k, k, 7);
                Line("EntrySouth" + k, Direction.North, "EntryNorth" + k, 42 + k, -7);
                Line("EntryWest" + k, Direction.East, "EntryEast" + k, 7 * k, 1);
                Line("EntryEast" + k, Direction.West, "EntryWest" + k, 7 * k + 6, -1);
            }
        }

        [Theory]
        [InlineData(true, 10, 2)]
        [InlineData(false, 12, 0)]
        public void DeckHoldsTheThirtyFourMovableTiles(bool crossroads, int paths, int crossings)
        {
            Host.Reset();
            // GetTileType gives back one of these four objects, so their names let the deck be
            // counted by kind.
            GameHelper.pathTile = new GameObject("Path");
            GameHelper.turnTile = new GameObject("Turn");
            GameHelper.tJunctionTile = new GameObject("TJunction");
            GameHelper.crossRoadsTile = new GameObject("Crossroads");
            GameOptions.EnableCrossroadsTile = crossroads;
            new GameHelper().InitialiseTileMap();
            var deck = Enumerable.Range(0, 34).Select(i => GameHelper.GetTileType(i).name).ToList();
            // With crossroads off their two places go to straight paths, 10 + 2 becoming 12 + 0;
            // turns stay 16 and T-junctions 6.
            Assert.Equal(new[] { paths, crossings, 16, 6 }, new[] { "Path", "Crossroads", "Turn", "TJunction" }.Select(x => deck.Count(y => y == x)));
        }

        [Fact]
        public void DealGivesEachArtifactToOnePlayerAndOneSquare()
        {
            Build();
            var artifacts = Controller.m_Artifacts;
            var names = artifacts.Select(x => x.name).OrderBy(x => x).ToList();
            var helper = new GameHelper();
            // The player count n cycles 1, 2, 3, 4 three times, and the artifacts are reloaded for
            // each deal.
            for (var deal = 0; deal < 12; deal++)
            {
                helper.LoadArtifacts(artifacts);
                var n = deal % 4 + 1;
                var hands = Enumerable.Range(0, n).Select(p => helper.GetPlayerCards(p, n).Select(x => x.name).ToList()).ToList();
                Assert.Equal(names, hands.SelectMany(x => x).OrderBy(x => x));
                // The 24 artifacts split evenly: 24, 12, 8 or 6 per player.
                Assert.All(hands, x => Assert.Equal(24 / n, x.Count));
                var squares = Enumerable.Range(0, 50).Where(i => helper.GetTileArtifact(i) != null).ToList();
                Assert.Equal(names, squares.Select(i => helper.GetTileArtifact(i).name).OrderBy(x => x));
                // Each artifact lies on exactly one square, never a home corner or the spare.
                Assert.Empty(squares.Intersect(new[] { 0, 6, 42, 48, 49 }));
            }
        }

        /// <summary>
        /// Checked when the first turn would start; the winning cases through play are in Jobs.
        /// </summary>
        [Theory]
        [InlineData(false, 11, true, false)]
        [InlineData(false, 12, false, false)]
        [InlineData(true, 1, false, false)]
        [InlineData(true, 2, true, true)]
        public void RoundWinnerIsHomeWithEveryCardOrAnyCardInDevMode(bool dev, int complete, bool home, bool wins)
        {
            Start(dev: dev);
            // Two players hold 12 cards each, so 11 complete leaves one still to find.
            Controller.m_ActivePlayers[0].cards.Take(complete).ToList().ForEach(x => x.complete = true);
            if (!home)
            {
                // Moves player 1's recorded square off home corner 0 without moving the piece.
                Controller.SetPlayerPosition(0, 1);
            }
            Until(3.2f);
            Assert.Equal(wins, Text("RoundEndMessage") == "<color=#FF0000>Player 1</color> WINS THE ROUND!\n\n");
            // Without a winner the first turn starts as usual with the place prompt.
            Assert.Equal(!wins, Text("MessageText") == "Player 1 place your tile");
        }
    }
}
