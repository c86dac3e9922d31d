using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Assets.Scripts;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The host: builds scene 0, then runs the frames and feeds the input from typed commands, one
    /// a line. After each command it prints the visible texts that changed.
    /// </summary>
    public static class Program
    {
        static readonly Dictionary<Text, string> shown = new Dictionary<Text, string>();

        public static void Main(string[] args)
        {
            Scene.DevMode = args.Contains("--dev");
            SceneManager.RegisterScene(0, Scene.Build);
            Scene.Build();
            Host.Frame();
            PrintTexts(true);
            string line;
            while (!Application.quitRequested && (line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "quit")
                {
                    break;
                }
                try
                {
                    Run(words, line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                PrintTexts(true);
            }
        }

        static void Run(string[] w, string line)
        {
            var name = w.Length > 1 ? w[1] : "";
            switch (w[0])
            {
                case "seed":
                    UnityEngine.Random.InitState((int)Number(name));
                    break;
                case "wait":
                    Host.Run(Number(name));
                    break;
                case "click":
                    Find<Button>(name, b => b.interactable).onClick.Invoke();
                    Host.Frame();
                    break;
                case "toggle":
                    Check(w.Length > 2 && (w[2] == "on" || w[2] == "off"), "toggle NAME on|off");
                    Find<Toggle>(name).isOn = w[2] == "on";
                    break;
                case "type":
                    var parts = line.Split(' ', 3);
                    Find<Text>(name).text = parts.Length > 2 ? parts[2] : "";
                    break;
                case "key":
                    Check(Enum.TryParse(name, true, out KeyCode key) && !int.TryParse(name, out _), "no key named '" + name + "'");
                    Hold(held => Input.SetKey(key, held), w);
                    break;
                case "mouse":
                    var button = (int)Number(name);
                    Check(button >= 0 && button <= 2, "mouse 0|1|2 [SECONDS|down|up]");
                    if (w.Length > 2 && (w[2] == "down" || w[2] == "up"))
                    {
                        Input.SetMouseButton(button, w[2] == "down");
                        Host.Frame();
                    }
                    else
                    {
                        Hold(held => Input.SetMouseButton(button, held), w);
                    }
                    break;
                case "point":
                    Input.mousePosition = Camera.main.WorldToScreenPoint(Find<Transform>(name).position);
                    Host.Run(0.1f);
                    break;
                case "scroll":
                    Input.SetScrollWheel(Number(name));
                    Host.Frame();
                    Input.SetScrollWheel(0);
                    break;
                case "board":
                    DrawBoard();
                    break;
                case "texts":
                    PrintTexts(false);
                    break;
                default:
                    Check(false, "unknown command '" + w[0] + "' (seed, wait, click, toggle, type, key, point, mouse, scroll, board, texts, quit)");
                    break;
            }
        }

        static void Check(bool ok, string message)
        {
            if (!ok)
            {
                throw new ArgumentException(message);
            }
        }

        static float Number(string s)
        {
            Check(float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var value), "expected a number, got '" + s + "'");
            return value;
        }

        // Holds a key or button (0.1 s unless given), then one more frame so the release is seen.
        static void Hold(Action<bool> set, string[] w)
        {
            var seconds = w.Length > 2 ? Number(w[2]) : 0.1f;
            set(true);
            Host.Run(seconds);
            set(false);
            Host.Frame();
        }

        static T Find<T>(string name, Func<T, bool> ok = null) where T : Component
        {
            var found = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy
                && (c.gameObject.name == name || Path(c.transform) == name) && (ok == null || ok(c)));
            Check(found != null, "no visible " + (ok == null ? "" : "active ") + typeof(T).Name + " named '" + name + "'");
            return found;
        }

        static string Path(Transform t)
        {
            return t.parent == null ? t.gameObject.name : Path(t.parent) + "/" + t.gameObject.name;
        }

        // Every visible Text as `path: text`, or only those changed since last printed (first sight
        // counts as a change from empty).
        static void PrintTexts(bool changedOnly)
        {
            foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>())
            {
                if (!text.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var value = text.text ?? "";
                shown.TryGetValue(text, out var last);
                if (!changedOnly || value != (last ?? ""))
                {
                    Console.WriteLine(Path(text.transform) + ": " + value.Replace("\n", " ").TrimEnd());
                }
                shown[text] = value;
            }
        }

        // Each tile as 3x3 characters, north up: '#' walls, a space for an open side, in the middle
        // the piece's number or else the artifact's initial (top-left when under a piece). The spare
        // is right of the last row; v > < ^ mark the movable lines.
        static void DrawBoard()
        {
            var grid = Enumerable.Range(0, 21).Select(x => new StringBuilder(new string(' ', 26))).ToArray();
            foreach (var tile in UnityEngine.Object.FindObjectsOfType<TileController>())
            {
                if (At(tile.position, out var x, out var y))
                {
                    grid[y].Remove(x, 3).Insert(x, "###");
                    grid[y + 1].Remove(x, 3).Insert(x, (tile.WestOpen ? " " : "#") + " " + (tile.EastOpen ? " " : "#"));
                    grid[y + 2].Remove(x, 3).Insert(x, "###");
                    grid[y][x + 1] = tile.NorthOpen ? ' ' : '#';
                    grid[y + 2][x + 1] = tile.SouthOpen ? ' ' : '#';
                }
            }
            foreach (var artifact in UnityEngine.Object.FindObjectsOfType<ArtifactController>())
            {
                var tile = artifact.transform.parent == null ? null : artifact.transform.parent.GetComponent<TileController>();
                if (tile != null && At(tile.position, out var x, out var y))
                {
                    grid[y + 1][x + 1] = artifact.gameObject.name[0];
                }
            }
            var pieces = "";
            foreach (var piece in GameObject.FindGameObjectsWithTag("Player"))
            {
                var movement = piece.GetComponent<PlayerMovement>();
                if (movement != null && At(movement.position, out var x, out var y))
                {
                    if (char.IsLetter(grid[y + 1][x + 1]))
                    {
                        grid[y][x] = grid[y + 1][x + 1];
                    }
                    grid[y + 1][x + 1] = (char)('0' + movement.m_PlayerNumber);
                    pieces += "  " + movement.m_PlayerNumber + " " + piece.name + " at " + movement.position
                        + " facing " + Round(piece.transform.rotation.eulerAngles.y)
                        + " label " + Round(piece.GetComponentInChildren<UIDirectionControl>().transform.rotation.eulerAngles.y);
                }
            }
            Console.WriteLine("      v     v     v");
            for (var y = 0; y < 21; y++)
            {
                var edge = y / 3 % 2 == 1 && y % 3 == 1;
                grid[y].Insert(21, edge ? " <" : "  ").Insert(0, edge ? "> " : "  ");
                Console.WriteLine((grid[y] + (y == 19 ? " spare" : "")).TrimEnd());
            }
            Console.WriteLine("      ^     ^     ^");
            Console.WriteLine("pieces:" + pieces);
            var camera = Camera.main.transform;
            Console.WriteLine("camera: (" + Round(camera.position.x) + ", " + Round(camera.position.y) + ", " + Round(camera.position.z)
                + ") tilt " + Round(camera.rotation.eulerAngles.x));
        }

        static string Round(float value)
        {
            return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
        }

        // Where board index i (49: the spare) starts in the drawing.
        static bool At(int i, out int x, out int y)
        {
            x = i == 49 ? 23 : i % 7 * 3;
            y = i == 49 ? 18 : i / 7 * 3;
            return i >= 0 && i <= 49;
        }
    }
}
