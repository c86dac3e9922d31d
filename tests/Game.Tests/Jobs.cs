/*
 * Plays the board game end to end: each fact resets the engine through Play, builds the scene,
 * feeds clicks, keys, mouse moves and frame time, then checks objects found by name, tag or
 * component. Until takes absolute game time, so steps must keep to the game's clock: the round
 * banner lasts until about 3.06 s, a pushed tile needs about a second to slide, and the move phase
 * begins near 6.06 s. Board squares are indexed 0 to 48 row by row from the north-west corner,
 * square i sitting at x = i % 7 - 3, z = 3 - i / 7, and 49 is the spare off the board.
 */
using System;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>
    /// One test a job: each starts a clean engine, builds the scene and plays it through the input.
    /// </summary>
    public class Jobs
    {
        /// <summary>
        /// Round-end messages begin with this, and tests append ROUND!\n\n or GAME!\n\n; only the
        /// name sits inside the colour tag.
        /// </summary>
        const string Player1Wins = "<color=#FF0000>Player 1</color> WINS THE ";

        [Fact]
        public void LobbySpawnsOnePiecePerTickedSlotOnItsCorner()
        {
            Build();
            // Slots 1, 3 and 4 end up ticked, and slot 4 keeps no typed name.
            Toggle("Player2Toggle", false);
            Toggle("Player3Toggle", true);
            Toggle("Player4Toggle", true);
            Type("Player1NameFieldText", "Ann");
            Type("Player3NameFieldText", "Cid");
            Click("PlayButton");

            var pieces = GameObject.FindGameObjectsWithTag("Player");
            // The untyped fourth slot is named Player 3, its rank among the ticked slots rather
            // than its slot number.
            Assert.Equal(new[] { "Ann", "Cid", "Player 3" }, pieces.Select(x => x.name));
            Assert.Equal(new[] { "Spawn1", "Spawn3", "Spawn4" }, pieces.Select(x => x.transform.parent.name));
            // Each slot starts on its own corner: slot 1 on 0 (north-west), slot 3 on 42
            // (south-west), slot 4 on 48 (south-east); 0.4 is the piece's height above its tile.
            Assert.Equal(new[] { 0, 42, 48 }, pieces.Select(x => x.GetComponent<PlayerMovement>().position));
            Near(new Vector3(-3, 0.4f, -3), pieces[1].transform.position);
            Near(new Vector3(3, 0.4f, -3), pieces[2].transform.position);
            // HUD rows follow rank too: slot 3's player fills row 2 and takes its colour, green at
            // alpha 0.2, the third player gets yellow, and no fourth row is found.
            Assert.Equal(new[] { "Ann", "Cid", "Player 3" }, new[] { Text("Player1"), Text("Player2"), Text("Player3") });
            Assert.Equal(new Color(0, 1, 0, 0.2f), Find<Image>("Player2BG").color);
            Assert.Equal(new Color(1, 1, 0, 0.2f), Find<Image>("Player3BG").color);
            Assert.Null(GameObject.Find("Player4BG"));
            Assert.Null(GameObject.Find("SettingsCanvas"));
        }

        [Fact]
        public void ExitEndsTheProgram()
        {
            Build();
            Click("ExitButton");
            // The lobby's Exit works before any game starts and ends in a quit request.
            Assert.True(Application.quitRequested);
        }

        [Fact]
        public void RoundStartsWithAFullBoardAndEveryDealtArtifactOnIt()
        {
            Start();
            Assert.Equal("ROUND 1", Text("TopBGText"));
            var tiles = UnityEngine.Object.FindObjectsOfType<TileController>();
            // Every index appears once: the 49 board squares plus the spare.
            Assert.Equal(Enumerable.Range(0, 50), tiles.Select(x => x.position).OrderBy(x => x));
            foreach (var tile in tiles)
            {
                var i = tile.position;
                // Example: square 23 sits at x = 23 % 7 - 3 = -1, z = 3 - 23 / 7 = 0, the middle
                // row; the spare lies at (5, 0, -5).
                Near(i == 49 ? new Vector3(5, 0, -5) : new Vector3(i % 7 - 3, 0, 3 - i / 7), tile.transform.position);
            }
            var spare = GameObject.FindWithTag("Placement").GetComponent<TileController>();
            Assert.Equal((49, TileRole.Placement), (spare.position, spare.role));
            // Fixed tiles are left out, so this counts the 33 movable board tiles plus the spare:
            // 10 + 2 + 16 + 6 = 34, the same deck the Rules test checks.
            var kinds = tiles.Where(x => x.role != TileRole.Fixed).Select(x => x.type).ToList();
            Assert.Equal(new[] { 10, 2, 16, 6 }, new[] { TileType.Path, TileType.Crossroads, TileType.Turn, TileType.TJunction }.Select(x => kinds.Count(y => y == x)));

            var players = Controller.m_ActivePlayers;
            var cards = players.SelectMany(x => x.cards).Select(x => x.name).ToList();
            // The names are compared as sorted lists, so a missing, extra or twice-dealt artifact
            // fails.
            Assert.Equal(Controller.m_Artifacts.Select(x => x.name).OrderBy(x => x), cards.OrderBy(x => x));
            foreach (var name in cards)
            {
                var artifact = GameObject.Find(name);
                var tile = artifact.transform.parent;
                Assert.NotNull(artifact.GetComponent<ArtifactController>());
                // Each artifact is a child of its tile and never lies on a home corner or on the
                // spare.
                Assert.DoesNotContain(tile.GetComponent<TileController>().position, new[] { 0, 6, 42, 48, 49 });
                Assert.Equal(1.2f, artifact.transform.position.y, 3);
                // The tile also carries a TextMesh caption with the artifact's name.
                Assert.Contains(tile.GetComponentsInChildren<TextMesh>(), x => x.text == name);
            }
            // Each HUD row shows its player's first card.
            Assert.Equal(new[] { players[0].cards[0].name, players[1].cards[0].name }, new[] { Text("Player1Card"), Text("Player2Card") });
        }

        [Fact]
        public void RightClickSpinsTheSpareWithItsOpenSidesAndBlocksThePushMeanwhile()
        {
            Start();
            Until(3.2f);
            var spare = Tile(49);
            // With the default seed 1234 the spare is a T-junction open east, south and west.
            Assert.Equal((TileType.TJunction, "ESW"), (spare.type, Sides(spare)));
            Point("EntryNorth3");
            // The right click starts a clockwise quarter turn, which outlasts the 0.24 s this
            // click and the next take (0.1 s held plus one 0.02 s frame each).
            Mouse(1);
            Mouse(0); // refused: the spare is still turning
            Assert.True(spare.rotating);
            Assert.Equal(49, spare.position);
            // Another 0.3 s ends the turn: each opening has moved one place clockwise, E to S, S
            // to W and W to N, and the transform stands at 90° about y.
            Host.Run(0.3f);
            Assert.False(spare.rotating);
            Assert.Equal("NSW", Sides(spare));
            Assert.True(Quaternion.Euler(0, 90, 0) == spare.transform.rotation);
            // This time the left click is taken, and the spare slides into square 3 at the top of
            // column 3.
            Mouse(0);
            Host.Run(1f);
            Assert.Equal(3, spare.position);
        }

        [Fact]
        public void PushSlidesTheLineAndTheFarTileBecomesTheSpare()
        {
            Start();
            Until(3.2f);
            var game = Controller;
            // Column 1 from top to bottom: squares 1, 8, …, 43; line[6] is the tile that will
            // leave the board.
            var line = Enumerable.Range(0, 7).Select(r => Tile(1 + 7 * r)).ToList();
            var spare = Tile(49);
            Stand(0, 1);
            Stand(1, 43); // pushed off the board with its tile
            var piece = game.m_ActivePlayers[0].m_Instance;

            Push("EntryNorth1");
            Assert.Equal(1, spare.position);
            // The spare loses its Placement tag and becomes an ordinary movable tile at the top of
            // the column, (-2, 0, 3).
            Assert.Equal(("Untagged", TileRole.Mobile), (spare.tag, spare.role));
            Near(new Vector3(-2, 0, 3), spare.transform.position);
            for (var r = 0; r < 6; r++)
            {
                // Each tile moves one row down: line[r] goes from 1 + 7r to 8 + 7r, and its z
                // drops by one.
                Assert.Equal(8 + 7 * r, line[r].position);
                Near(new Vector3(-2, 0, 2 - r), line[r].transform.position);
            }
            // The bottom tile becomes the new spare, placed on the marker opposite the entry.
            Assert.Equal((49, "Placement", TileRole.Placement), (line[6].position, line[6].tag, line[6].role));
            Near(GameObject.Find("EntrySouth1").transform.position, line[6].transform.position);
            // Pieces ride along with their tiles: player 1 goes from 1 to 8, and player 2 now has
            // the spare's index 49.
            Assert.Equal(8, piece.GetComponent<PlayerMovement>().position);
            Assert.Equal(49, game.m_ActivePlayers[1].m_Instance.GetComponent<PlayerMovement>().position);
            Near(new Vector3(-2, 0.4f, 2), piece.transform.position);
            // The helper's map follows the tiles to their new squares.
            var column = new GameHelper().GetTilesToMove("EntryNorth1").tilesToMove;
            Assert.Equal(new[] { 1, 8, 15, 22, 29, 36, 43 }, column.Select(x => x.GetComponent<TileController>().position));

            // Player 2's push from the opposite marker is refused; any other marker is taken.
            Until(6.2f);
            // Space at 6.2 s ends player 1's move phase; by 9.2 s player 2 is placing.
            Key(KeyCode.Space);
            Until(9.2f);
            Assert.Equal("Player 2 place your tile", Text("MessageText"));
            Point("EntrySouth1");
            Mouse(0);
            Host.Run(1f);
            Assert.Equal((49, 43), (line[6].position, line[5].position));
            // Nothing moved and tilePlaced stays false, so the turn still waits for an entry it
            // accepts.
            Assert.False(game.tilePlaced);
            Point("EntryNorth3");
            // Hovering alone chooses the entry point that the next click would use.
            Assert.Equal("EntryNorth3", game.entryPoint.name);
        }

        [Fact]
        public void KeysWalkThroughOpenPassagesAndSpacePassesTheTurn()
        {
            ToMovePhase();
            var player = Controller.m_ActivePlayers[0];
            var piece = player.m_Instance.GetComponent<PlayerMovement>();
            // Squares 1 to 3 lie east of player 1's home at 0 on the top row; square 2 is left as
            // the game dealt it.
            Sides(Tile(1), "EW");
            Sides(Tile(3), "NES"); // closed to the west
            Step(KeyCode.D);
            Assert.Equal(1, piece.position);
            // Each step plays the movement sound, its pitch kept between 0.8 and 1.2.
            Assert.InRange(piece.m_MovementAudio.pitch, 0.8f, 1.2f);
            Step(KeyCode.D);
            // The player's recorded square follows the piece's, which stands at square 2's centre,
            // x = 2 % 7 - 3 = -1, z = 3.
            Assert.Equal((2, 2), (piece.position, player.position));
            Near(new Vector3(-1, 0.4f, 3), piece.transform.position);
            Step(KeyCode.D);
            // The third D is refused because square 3 has no opening to the west.
            Assert.Equal(2, piece.position);

            Key(KeyCode.Space);
            Until(9.3f);
            Assert.Equal("Player 2 place your tile", Text("MessageText"));
            Step(KeyCode.A);
            // Once the turn has passed, player 1's keys no longer move the piece.
            Assert.Equal(2, piece.position);
        }

        [Fact]
        public void SteppingOnTheCurrentCardsArtifactCollectsIt()
        {
            ToMovePhase();
            var cards = Controller.m_ActivePlayers[0].cards;
            // Only the first and the last card are left, on the next two squares east.
            cards.Skip(1).Take(cards.Count - 2).ToList().ForEach(x => x.complete = true);
            Sides(Tile(1), "EW");
            // Card 0 is the current card, so its artifact goes on square 1 and the last card's
            // artifact on square 2.
            Lay(cards[0].name, 1);
            Lay(cards.Last().name, 2);

            Step(KeyCode.D);
            // Collecting adds 100 and skips the cards already complete to show the last one.
            Assert.Equal(("100", cards.Last().name), (Text("Player1Score"), Text("Player1Card")));
            Assert.Null(GameObject.Find(cards[0].name));
            Assert.True(Controller.m_ArtifactAudio.isPlaying);
            var label = GameObject.FindGameObjectsWithTag("ArtifactLabel").Single();
            // A label for the collected card is added under player 1's HUD row, named after the
            // card, with a Use button.
            Assert.Equal(("Player1BG", cards[0].name), (label.transform.parent.name, label.GetComponent<Text>().text));
            Assert.Equal("Use", label.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text);

            Step(KeyCode.D);
            // The second find makes 200; with no card left the HUD asks to escape, and a second
            // label is added.
            Assert.Equal(("200", "Escape the labyrinth!"), (Text("Player1Score"), Text("Player1Card")));
            Assert.Equal(2, GameObject.FindGameObjectsWithTag("ArtifactLabel").Length);
        }

        [Fact]
        public void UsingARetrievedCardEndsWithSpaceAndScoresFiftyAtTheRoundsEnd()
        {
            Start();
            var player = Controller.m_ActivePlayers[0];
            Controller.SetPlayerNextCard(1, false); // player 1 holds a retrieved card
            Until(3.2f);
            // A held retrieved card adds a card-playing phase before placing, so the prompt is not
            // the usual place message.
            Assert.Equal("Player 1 play your cards", Text("MessageText"));
            Click("UseButton");
            Assert.True(player.retrievedCards.Single().used);
            // Use marks the card used and relabels its button; the phase still needs Space or
            // Enter to end.
            Assert.Equal("Used", Find<Button>("UseButton").GetComponentInChildren<Text>().text);
            Until(6.3f);
            Assert.Equal("Press Space or Enter to play your cards", Text("StatusText"));
            Key(KeyCode.Space);
            Assert.Equal("Player 1 place your tile", Text("MessageText"));

            Push("EntryWest3");
            Until(9.5f);
            // Every card complete with player 1 still at home, so this Space ends the round in
            // player 1's favour.
            player.cards.ForEach(x => x.complete = true);
            Key(KeyCode.Space);
            Until(17.2f);
            // By 17.2 s the score text and the gauge agree on 1150.
            Assert.Equal(("1150", "1150"), (Text("Player1Score"), Text("Player1ScoreGaugeScoreText")));
        }

        [Fact]
        public void HomeWithEveryCardWinsTheRoundAndNextRoundDealsAFreshBoard()
        {
            ToMovePhase();
            var game = Controller;
            var cards = game.m_ActivePlayers[0].cards;
            // Every card but the last is complete, and card 0 is marked used so that it scores at
            // the end of the round.
            cards.Take(cards.Count - 1).ToList().ForEach(x => x.complete = true);
            cards[0].used = true;
            Sides(Tile(1), "EW");
            Lay(cards.Last().name, 1);
            Stand(1, 5); // player 2 stands on a movable tile
            var other = game.m_ActivePlayers[1].m_Instance;
            // Kept to check later that the old board is destroyed.
            var oldTile = Tile(1);

            Step(KeyCode.D);
            // Collecting the last card on square 1 and stepping back to 0 puts player 1 home with
            // every card; the Space then ends the round.
            Step(KeyCode.A);
            Key(KeyCode.Space);
            Until(9.3f);
            Assert.Equal(Player1Wins + "ROUND!\n\n", Text("RoundEndMessage"));
            // Only the winner's row gets a star, an instantiated object, hence the (Clone) name.
            Assert.NotNull(GameObject.Find("Player1BG").transform.Find("StarImage(Clone)"));
            Assert.Null(GameObject.Find("Player2BG").transform.Find("StarImage(Clone)"));
            Until(14.2f);
            // 100 for the card, 1000 for the round, 50 for the card played earlier.
            Assert.Equal(("1150", "1150", "0"), (Text("Player1ScoreGaugeScoreText"), Text("Player1Score"), Text("Player2Score")));

            Click("NextRoundButton");
            Host.Run(3.3f);
            Assert.Equal("ROUND 2", Text("TopBGText"));
            Assert.Null(GameObject.Find("RoundEndCanvas"));
            // UnityEngine.Object's == reports a destroyed object as null, so the old board was
            // destroyed, not reused.
            Assert.True(oldTile == null);
            Assert.Equal(Enumerable.Range(0, 50), UnityEngine.Object.FindObjectsOfType<TileController>().Select(x => x.position).OrderBy(x => x));
            // The fresh board carries all 24 artifacts again.
            Assert.Equal(24, UnityEngine.Object.FindObjectsOfType<ArtifactController>().Length);
            Near(new Vector3(3, 0.4f, 3), other.transform.position);
            // Player 2's piece goes back to its home corner, square 6 in the north-east, at (3,
            // 0.4, 3).
            Assert.Equal(6, other.GetComponent<PlayerMovement>().position);
            // The new deal shows: the HUD's card is the first of player 1's new hand.
            Assert.Equal(game.m_ActivePlayers[0].cards[0].name, Text("Player1Card"));
        }

        [Fact]
        public void SecondRoundWinEndsTheGameAndReturnsToTheLobby()
        {
            Start();
            var game = Controller;
            // A player home with every card wins as soon as the first turn would start, so the
            // round is over by 3.3 s.
            game.m_ActivePlayers[0].cards.ForEach(x => x.complete = true);
            Until(3.3f);
            Assert.Equal(Player1Wins + "ROUND!\n\n", Text("RoundEndMessage"));
            Click("NextRoundButton");
            Until(11f);
            Assert.Equal("ROUND 2", Text("TopBGText"));
            // A second round win for player 1 ends the whole game.
            game.m_ActivePlayers[0].cards.ForEach(x => x.complete = true);
            Until(14.2f);
            Assert.Equal(Player1Wins + "GAME!\n\n", Text("RoundEndMessage"));
            // After the last round the continue button reads End Game.
            Assert.Equal("End Game", Find<Button>("NextRoundButton").GetComponentInChildren<Text>().text);

            Click("NextRoundButton");
            Until(22f);
            // Ending the game destroys the GameController, seen through Unity's null equality.
            Assert.True(game == null);
            Assert.NotNull(Find<Button>("PlayButton", x => x.interactable));
            Assert.Null(GameObject.Find("GameCanvas"));
            Assert.Empty(GameObject.FindGameObjectsWithTag("Player"));
        }

        [Fact]
        public void DevModeWinsWithOneCardAndTheWayHome()
        {
            Start(dev: true);
            Until(3.2f);
            Assert.Equal("Player 1 place your tile", Text("MessageText"));
            Push("EntryWest3");
            Until(6.2f);
            var cards = Controller.m_ActivePlayers[0].cards;
            Sides(Tile(1), "EW");
            Lay(cards[0].name, 1);
            Step(KeyCode.D);
            // In dev mode one collected card is enough: the HUD already asks to escape.
            Assert.Equal("Escape the labyrinth!", Text("Player1Card"));
            Step(KeyCode.A);
            Key(KeyCode.Space);
            Until(9.3f);
            Assert.Equal(Player1Wins + "ROUND!\n\n", Text("RoundEndMessage"));
            // Only the first card was completed, yet the round is won.
            Assert.Equal(cards.Count - 1, cards.Count(x => !x.complete));
        }

        [Fact]
        public void TimersCountUpInMinutesAndSecondsAndResetForTheNextRound()
        {
            Start();
            var players = Controller.m_ActivePlayers;
            Until(3.2f);
            Push("EntryWest3");
            Until(5.6f);
            // Clocks show minutes and whole seconds; player 2's has not run during player 1's
            // turn.
            Assert.Equal(("0:02", "0:02", "0:00"), (Text("RoundTimer"), Text("Player1Time"), Text("Player2Time")));
            players[1].roundTime = TimeSpan.FromSeconds(65); // saved from earlier turns
            Until(6.2f);
            Key(KeyCode.Space);
            Until(10.6f);
            var player1 = Text("Player1Time");
            // 65 s alone reads 1:05, so player 2's clock went on from the saved value, while the
            // round clock runs through every turn.
            Assert.Equal(("0:07", "1:06"), (Text("RoundTimer"), Text("Player2Time")));

            players[0].cards.ForEach(x => x.complete = true);
            Push("EntryNorth5");
            Until(12.3f);
            // Player 1's time stays frozen while player 2 plays.
            Assert.Equal(player1, Text("Player1Time"));
            Key(KeyCode.Space);
            Until(15.3f);
            Assert.Equal(Player1Wins + "ROUND!\n\n", Text("RoundEndMessage"));
            // The round clock is reset when the round ends.
            Assert.Equal("0:00", Text("RoundTimer"));
            Until(20f);
            Click("NextRoundButton");
            Assert.Equal(("0:00", "0:00"), (Text("Player1Time"), Text("Player2Time")));
            // Starting the next round clears every player's saved time.
            Assert.True(players.All(x => x.roundTime == TimeSpan.Zero));
        }

        [Fact]
        public void WheelZoomsAndTiltsWithinLimitsAndMiddleButtonPansInsideTheBounds()
        {
            Start();
            Until(3.2f);
            var camera = Camera.main.transform;
            Scroll(0.1f);
            // One notch of 0.1 moves the camera to (0, 7.66, -4), pitched 64° down.
            Near(new Vector3(0, 7.66f, -4), camera.position);
            Assert.Equal(64, camera.rotation.eulerAngles.x, 1);
            for (var i = 0; i < 40; i++)
            {
                Scroll(0.1f);
            }
            // Zooming in stops at 88° and z = 2.
            Assert.Equal((88, 2), (Math.Round(camera.rotation.eulerAngles.x, 1), Math.Round(camera.position.z, 2)));
            for (var i = 0; i < 60; i++)
            {
                Scroll(-0.1f);
            }
            // Zooming out stops at 48° and z = -8.
            Assert.Equal((48, -8), (Math.Round(camera.rotation.eulerAngles.x, 1), Math.Round(camera.position.z, 2)));

            Input.mousePosition = new Vector3(960, 540, 0);
            Input.SetMouseButton(2, true);
            // The press frame takes the point of reference; the mouse then stays 192 px to the
            // right of it.
            Host.Frame();
            Input.mousePosition = new Vector3(1152, 540, 0);
            Host.Run(0.2f);
            Assert.Equal(2, camera.position.x, 2);
            // x keeps growing while the button is held and the mouse stays still, until the bound
            // stops it.
            Host.Run(2f);
            Input.SetMouseButton(2, false);
            // The right bound is 15 - 5 × 1920 / 1080 ≈ 6.11 on this 1920 × 1080 screen.
            Assert.Equal(15 - 5 * 1920 / 1080f, camera.position.x, 2);
        }

        [Fact]
        public void SettingsDuringAGameOpensTheSettingsScreenAndCloseReturns()
        {
            Start();
            Click("SettingsButton");
            // Settings swaps the game screen for the settings screen, and the lobby's Play stays
            // disabled meanwhile.
            Assert.Null(GameObject.Find("GameCanvas"));
            Assert.False(Find<Button>("PlayButton").interactable);
            Click("CloseButton");
            Assert.NotNull(GameObject.Find("GameCanvas"));
            Assert.Null(GameObject.Find("SettingsCanvas"));
            // Close returns to the same round, not to a new game.
            Assert.Equal("ROUND 1", Text("TopBGText"));
        }

        [Fact]
        public void PieceLabelKeepsItsOrientationWhileThePieceTurns()
        {
            ToMovePhase();
            var piece = Controller.m_ActivePlayers[0].m_Instance.transform;
            var label = piece.Find("Label");
            Sides(Tile(1), "EW");
            Key(KeyCode.D);
            // The piece faces east (90°) as soon as the step starts.
            Assert.True(Quaternion.Euler(0, 90, 0) == piece.rotation);
            // The label, a child of the piece, keeps its world rotation at identity.
            Assert.True(Quaternion.identity == label.rotation);
            Host.Run(0.7f);
            Step(KeyCode.A);
            // Stepping west turns the piece to 270°, and the label still stays at identity.
            Assert.True(Quaternion.Euler(0, 270, 0) == piece.rotation);
            Assert.True(Quaternion.identity == label.rotation);
        }
    }
}
