using System;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Does what the host does: builds scene 0 on a clean engine, feeds the input by object name and
    /// runs the frames (0.02 s each). Also sets up a board where a test needs one.
    /// </summary>
    public static class Play
    {
        public static GameController Controller => UnityEngine.Object.FindObjectsOfType<GameController>().First();

        public static void Build(int seed = 1234, bool dev = false)
        {
            Scene.DevMode = dev;
            Host.Reset();
            UnityEngine.Random.InitState(seed);
            SceneManager.RegisterScene(0, Scene.Build);
            Scene.Build();
            Host.Frame();
        }

        /// <summary>
        /// Builds and clicks Play with the default two players: "ROUND 1" shows until 3.06 s.
        /// </summary>
        public static void Start(int seed = 1234, bool dev = false)
        {
            Build(seed, dev);
            Click("PlayButton");
            Host.Frame();
        }

        /// <summary>
        /// Player 1's first turn after pushing row 3, at the move phase (from 6.06 s).
        /// </summary>
        public static void ToMovePhase()
        {
            Start();
            Until(3.2f);
            Push("EntryWest3");
            Until(6.2f);
        }

        public static void Until(float time) => Host.Run(time - Time.time);

        public static void Click(string name)
        {
            var button = Find<Button>(name, x => x.interactable);
            Assert.True(button != null, "no interactable button " + name);
            button.onClick.Invoke();
            Host.Frame();
        }

        public static void Type(string name, string text) => Find<Text>(name).text = text;

        public static void Toggle(string name, bool on) => Find<Toggle>(name).isOn = on;

        public static void Key(KeyCode key, float seconds = 0.1f) => Hold(x => Input.SetKey(key, x), seconds);

        /// <summary>
        /// A key, then time for the ~0.65 s step it starts.
        /// </summary>
        public static void Step(KeyCode key)
        {
            Key(key);
            Host.Run(0.7f);
        }

        public static void Mouse(int button, float seconds = 0.1f) => Hold(x => Input.SetMouseButton(button, x), seconds);

        public static void Point(string name)
        {
            Input.mousePosition = Camera.main.WorldToScreenPoint(GameObject.Find(name).transform.position);
            Host.Run(0.1f);
        }

        /// <summary>
        /// Hovers the spare over an entry marker, left-clicks and waits out the slide.
        /// </summary>
        public static void Push(string entry)
        {
            Point(entry);
            Mouse(0);
            Host.Run(1f);
        }

        public static void Scroll(float amount)
        {
            Input.SetScrollWheel(amount);
            Host.Frame();
            Input.SetScrollWheel(0);
        }

        public static string Text(string name) => Find<Text>(name)?.text;

        public static T Find<T>(string name, Func<T, bool> ok = null) where T : Component
        {
            return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(x => x.gameObject.name == name && (ok == null || ok(x)));
        }

        /// <summary>
        /// The tile at board index i (49: the spare).
        /// </summary>
        public static TileController Tile(int i) => UnityEngine.Object.FindObjectsOfType<TileController>().Single(x => x.position == i);

        /// <summary>
        /// The open sides as a subset of "NESW".
        /// </summary>
        public static string Sides(TileController tile)
        {
            return (tile.NorthOpen ? "N" : "") + (tile.EastOpen ? "E" : "") + (tile.SouthOpen ? "S" : "") + (tile.WestOpen ? "W" : "");
        }

        public static void Sides(TileController tile, string open)
        {
            tile.NorthOpen = open.Contains('N');
            tile.EastOpen = open.Contains('E');
            tile.SouthOpen = open.Contains('S');
            tile.WestOpen = open.Contains('W');
        }

        /// <summary>
        /// Moves an artifact onto the tile at index i, where the game puts artifacts.
        /// </summary>
        public static void Lay(string artifact, int i)
        {
            var tile = Tile(i).transform;
            var moved = GameObject.Find(artifact).transform;
            moved.parent = tile;
            moved.position = new Vector3(tile.position.x, 1.2f, tile.position.z);
        }

        /// <summary>
        /// Stands a player's piece on the tile at index i.
        /// </summary>
        public static void Stand(int player, int i)
        {
            var tile = Tile(i).transform;
            var piece = Controller.m_ActivePlayers[player].m_Instance.transform;
            piece.parent = tile;
            piece.position = new Vector3(tile.position.x, 0.4f, tile.position.z);
            Controller.SetPlayerPosition(player, i);
        }

        public static void Near(Vector3 expected, Vector3 actual)
        {
            var d = expected - actual;
            Assert.True(Math.Abs(d.x) < 0.01f && Math.Abs(d.y) < 0.01f && Math.Abs(d.z) < 0.01f, "expected " + expected + ", got " + actual);
        }

        static void Hold(Action<bool> set, float seconds)
        {
            set(true);
            Host.Run(seconds);
            set(false);
            Host.Frame();
        }
    }
}
