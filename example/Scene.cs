using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Helpers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds in code what the game's scene holds: the objects, components, names and tags that the
    /// scripts look up, with blank placeholders for the art.
    /// </summary>
    public static class Scene
    {
        // DevModeToggle's starting state: the game reads the toggle only at start-up.
        public static bool DevMode;

        static readonly string[] ArtifactNames =
        {
            "Amulet", "Bell", "Crown", "Dagger", "Emerald", "Feather", "Goblet", "Helmet",
            "Idol", "Jewel", "Key", "Lantern", "Mask", "Necklace", "Orb", "Potion",
            "Quill", "Ring", "Sword", "Tiara", "Urn", "Vase", "Wand", "Xiphos"
        };

        static GameObject prefabs;

        public static void Build()
        {
            prefabs = GameObject.CreatePrefab("Prefabs");
            var camera = BuildCamera();
            BuildBoard();
            var messagePanel = BuildUi();
            new GameObject("EventSystem").AddComponent<EventSystem>();

            var go = Obj("GameController", null, "GameController");
            var gc = go.AddComponent<GameController>();
            gc.rotationSpeed = 360;
            gc.mainCamera = camera;
            gc.tile = Prefab("Tile");
            gc.tile.AddComponent<TileController>();
            gc.tile.AddComponent<Collider>().size = new Vector3(0.9f, 1, 0.9f);
            gc.pathTile = Prefab("Path");
            gc.tJunctionTile = Prefab("TJunction");
            gc.turnTile = Prefab("Turn");
            gc.crossRoadsTile = Prefab("Crossroads");
            gc.artifact = Prefab("Artifact");
            gc.artifact.AddComponent<ArtifactController>();
            gc.artifact.AddComponent<Collider>().size = new Vector3(0.5f, 1, 0.5f);
            gc.evaporate = Prefab("Evaporate").AddComponent<ParticleSystem>();
            gc.activeArtifactParticles = Prefab("ActiveArtifactParticles").AddComponent<ParticleSystem>();
            gc.title = Prefab("Title").AddComponent<TextMesh>();

            // The card label on a player's panel: its name Text first, then the Use button.
            gc.artifactLabel = Prefab("ArtifactLabel", true);
            gc.artifactLabel.tag = "ArtifactLabel";
            gc.artifactLabel.AddComponent<Text>();
            Button("UseButton", gc.artifactLabel, "Use");

            gc.star = Prefab("StarImage", true);
            gc.star.AddComponent<Image>();
            gc.star.GetComponent<RectTransform>().rect = new Rect(0, 0, 40, 40);

            gc.playerScoreGaugePanel = Prefab("PlayerScoreGaugePanel", true);
            var gauge = Ui("PlayerScoreGauge", gc.playerScoreGaugePanel);
            gauge.AddComponent<Slider>();
            Ui("Background", gauge).AddComponent<Image>();
            Label("PlayerScoreGaugeScoreText", gc.playerScoreGaugePanel, "0");
            Label("PlayerScoreGaugePlayerText", gc.playerScoreGaugePanel, "");

            gc.playerColours = new[] { new Color(1, 0, 0), new Color(0, 0, 1), new Color(0, 1, 0), new Color(1, 1, 0) };
            gc.m_PlayerPrefab = Piece();
            gc.m_Players = Enumerable.Range(0, 4).Select(i => new PlayerManager { playerPrefab = gc.m_PlayerPrefab }).ToArray();
            gc.m_Artifacts = ArtifactNames.Select(n => new Artifact { name = n }).ToArray();
            gc.m_MessagePanel = messagePanel;
            gc.m_MessageText = messagePanel.GetComponentInChildren<Text>();
            messagePanel.SetActive(false);
            gc.m_MovementAudio = go.AddComponent<AudioSource>();
            gc.m_ArtifactAudio = go.AddComponent<AudioSource>();
            gc.m_TilesMoving = new AudioClip { name = "TilesMoving" };
            gc.m_ArtifactRetrieved = new AudioClip { name = "ArtifactRetrieved" };
        }

        static GameObject Piece()
        {
            var piece = Prefab("Player");
            piece.tag = "Player";
            piece.AddComponent<Collider>().size = new Vector3(0.5f, 1, 0.5f);
            var movement = piece.AddComponent<PlayerMovement>();
            movement.m_PlayerIdle = new AudioClip { name = "PlayerIdle" };
            movement.m_PlayerWalking = new AudioClip { name = "PlayerWalking" };
            movement.m_MovementAudio = piece.AddComponent<AudioSource>();
            movement.m_MovementAudio.clip = movement.m_PlayerIdle;
            piece.AddComponent<CardController>();
            piece.AddComponent<Light>();
            Ui("Label", piece).AddComponent<UIDirectionControl>();
            return piece;
        }

        static Camera BuildCamera()
        {
            var go = Obj("Main Camera", null, "MainCamera");
            go.transform.position = new Vector3(0, 8.66f, -5);
            go.transform.rotation = Quaternion.Euler(60, 0, 0);
            var camera = go.AddComponent<Camera>();
            camera.orthographicSize = 5;
            // 4 degrees a wheel notch: the tilt limits stop the zoom with the camera above the board.
            go.AddComponent<CameraController>().speed = 40;

            // Its y range bounds the camera's z: from -8 to 2 with this offset.
            var bounds = Obj("CameraBounds");
            bounds.AddComponent<BoxCollider2D>().size = new Vector3(30, 20, 0);
            var cameraBounds = bounds.AddComponent<CameraBounds>();
            cameraBounds.linkedCamera = camera;
            cameraBounds.yOffset = -3;
            return camera;
        }

        // The spawns, fixed tiles and entry markers; the game makes the movable tiles.
        static void BuildBoard()
        {
            var space = Obj("Gamespace", null, "Gamespace");
            int[] spawns = { 0, 6, 42, 48 };
            for (var k = 0; k < 4; k++)
            {
                var i = spawns[k];
                var tile = Tile("Spawn" + (k + 1), "Spawn" + i, i, TileType.Spawn, space);
                tile.EastOpen = i % 7 == 0;
                tile.WestOpen = i % 7 == 6;
                tile.SouthOpen = i < 7;
                tile.NorthOpen = i > 41;
            }
            // TJunction rotation: 0 closed North, 90 East, 180 South, 270 West.
            int[] fixedTiles = { 2, 4, 14, 16, 18, 20, 28, 30, 32, 34, 44, 46 };
            float[] turns = { 0, 0, 270, 270, 0, 90, 270, 180, 90, 90, 180, 180 };
            for (var k = 0; k < fixedTiles.Length; k++)
            {
                var i = fixedTiles[k];
                var tile = Tile("Fixed" + i, "FixedTile" + i, i, TileType.TJunction, space);
                tile.rotation = turns[k];
                tile.transform.rotation = Quaternion.Euler(0, turns[k], 0);
            }
            for (var k = 1; k < 6; k += 2)
            {
                Entry("EntryNorth" + k, k - 3, 4, space);
                Entry("EntrySouth" + k, k - 3, -4, space);
                Entry("EntryWest" + k, -4, 3 - k, space);
                Entry("EntryEast" + k, 4, 3 - k, space);
            }
        }

        static TileController Tile(string name, string tag, int i, TileType type, GameObject space)
        {
            var go = Obj(name, space, tag);
            go.transform.position = new Vector3(i % 7 - 3, 0, 3 - i / 7);
            var tile = go.AddComponent<TileController>();
            tile.type = type;
            tile.role = TileRole.Fixed;
            tile.position = i;
            return tile;
        }

        static void Entry(string name, float x, float z, GameObject space)
        {
            var go = Obj(name, space);
            go.transform.position = new Vector3(x, 0, z);
            go.transform.localScale = new Vector3(0.1428f, 0.4f, 0.1428f);
            go.AddComponent<Collider>().size = Vector3.one;
            go.AddComponent<TileEntryController>();
        }

        static GameObject BuildUi()
        {
            var hud = Ui("HUDCanvas", null);
            Label("StatusText", Panel("StatusPanel", hud, "StatusPanel"), "");
            Panel("WASDImage", hud);
            Panel("CursorkeysImage", hud);
            Label("TopBGText", Panel("TopBG", hud), "");
            Label("RoundTimer", hud, "0:00");
            var messagePanel = Panel("MessagePanel", hud);
            Label("MessageText", messagePanel, "");

            var game = Ui("GameCanvas", null);
            Button("SettingsButton", game, "Settings");
            for (var n = 1; n <= 4; n++)
            {
                var bg = Panel("Player" + n + "BG", game);
                Label("Player" + n, bg, "Player " + n);
                Label("Player" + n + "Card", bg, "", "Player" + n + "Card");
                Label("Player" + n + "Score", bg, "0", "Player" + n + "Score");
                Label("Player" + n + "Time", bg, "0:00");
            }

            var settings = Ui("SettingsCanvas", null);
            for (var n = 1; n <= 4; n++)
            {
                Toggle("Player" + n + "Toggle", settings, "Player " + n, n <= 2);
                Label("Player" + n + "NameFieldText", settings, "");
            }
            Toggle("DevModeToggle", settings, "Dev mode", DevMode);
            Button("PlayButton", settings, "Play");
            Button("ExitButton", settings, "Exit");
            Button("CloseButton", settings, "Close");

            var roundEnd = Ui("RoundEndCanvas", null);
            var panel = Panel("Panel", roundEnd);
            Label("RoundEndMessage", Panel("RoundEndMessageBG", panel), "");
            Label("ScoringCategoryText", panel, "");
            Button("NextRoundButton", panel, "Next Round");
            return messagePanel;
        }

        static GameObject Obj(string name, GameObject parent = null, string tag = null, bool ui = false)
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) { layer = 5 } : new GameObject(name);
            if (parent != null)
            {
                go.transform.parent = parent.transform;
            }
            go.tag = tag ?? go.tag;
            return go;
        }

        static GameObject Ui(string name, GameObject parent, string tag = null)
        {
            return Obj(name, parent, tag, true);
        }

        // Prefabs live under a holder that is not part of the scene.
        static GameObject Prefab(string name, bool ui = false)
        {
            return Obj(name, prefabs, null, ui);
        }

        static GameObject Panel(string name, GameObject parent, string tag = null)
        {
            var go = Ui(name, parent, tag);
            go.AddComponent<Image>();
            return go;
        }

        static void Label(string name, GameObject parent, string text, string tag = null)
        {
            Ui(name, parent, tag).AddComponent<Text>().text = text;
        }

        static void Button(string name, GameObject parent, string caption)
        {
            var go = Panel(name, parent);
            go.AddComponent<Button>();
            Label("Text", go, caption);
        }

        static void Toggle(string name, GameObject parent, string caption, bool on)
        {
            var go = Ui(name, parent);
            go.AddComponent<Toggle>().isOn = on;
            Label("Label", go, caption);
        }
    }
}
