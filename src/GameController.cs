/*
 * Runs a turn-based tile-pushing board game in Unity. It builds a board of mobile, fixed and spawn
 * tiles, seats the players chosen on the settings screen, then plays rounds until one player has
 * won enough of them, after which the first scene is reloaded. The SetupGame coroutine takes each
 * round through setup, tile spawning, a start banner, the turn loop and the scoring screen. The
 * turn loop waits on the shared flags cardsPlayed, tilePlaced and playerMoved. Update turns a
 * click on an entry point into a row push and animates it, and EndMoveTiles finishes the push by
 * setting tilePlaced. Players are addressed both by 0-based index into m_ActivePlayers and by
 * 1-based player number, and UI objects are found by names and tags built from those numbers.
 */
using Assets.Scripts;
using Assets.Scripts.Helpers;
using Assets.Scripts.Logging;
using Assets.Scripts.Tiles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
    public GameObject tile;
    public GameObject pathTile;
    public GameObject tJunctionTile;
    public GameObject turnTile;
    public GameObject crossRoadsTile;
    public GameObject entryPoint;
    public GameObject artifact;
    public GameObject m_PlayerPrefab;               // Reference to the prefab the players will control
    public GameObject m_MessagePanel;
    public GameObject artifactLabel;
    public TextMesh title;
    public ParticleSystem evaporate;
    public ParticleSystem activeArtifactParticles;
    public Color[] playerColours;
    public PlayerManager[] m_Players;              // A collection of managers for enabling and disabling different aspects of the players
    /// <summary>
    /// Only the players whose toggle was on, kept in slot order; the list index is the 0-based
    /// player index used throughout, and index + 1 equals each entry's m_PlayerNumber.
    /// </summary>
    public List<PlayerManager> m_ActivePlayers;              // A collection of managers for enabling and disabling different aspects of the players
    public Artifact[] m_Artifacts;
    public float rotationSpeed;
    public Camera mainCamera;
    public Text m_MessageText;                  // Reference to the overlay Text to display winning text, etc.
    public int m_NumRoundsToWin = 5;
    public float m_StartDelay = 3f;             // The delay between the start of RoundStarting and RoundPlaying phases
    public float m_EndDelay = 3f;               // The delay between the end of RoundPlaying and RoundEnding phases
    /// <summary>
    /// Phase flags polled by PlayTreasureCards, PlaceTile and MovePlayer; the turn loop clears each
    /// one before its phase, and the phase ends once the flag reads true. EndMoveTiles sets
    /// tilePlaced; nothing in this class sets the other two to true.
    /// </summary>
    public bool cardsPlayed;
    public bool tilePlaced;
    public bool playerMoved;

    private GameObject gameSpace;
    private GameHelper gameHelper;
    /// <summary>
    /// True while a row push is animating; Update ignores further entry-point clicks until
    /// EndMoveTiles clears it.
    /// </summary>
    private bool startedMoveTiles = false;
    private MoveTilesAction moveTilesAction;
    /// <summary>
    /// Target slots for a push: entry 0 is the placement tile's own start, entry i + 1 is where
    /// tilesToMove[i] ends up, and the last entry is the opposite entry point with board index 49.
    /// </summary>
    private List<Position> positionList;
    private PlayerManager m_RoundWinner;
    private PlayerManager m_GameWinner;
    private int m_RoundNumber;
    private WaitForSeconds m_StartWait;         // Used to have a delay whilst the round starts
    private WaitForSeconds m_EndWait;           // Used to have a delay whilst the round or game ends
    /// <summary>
    /// Starts as the slot count and is lowered by one for each switched-off toggle, so after
    /// spawning it matches the active player count that activePlayer wraps on.
    /// </summary>
    public int noOfPlayers = 2;
    /// <summary>
    /// Name of the entry point on the far side of the last push; a click on it is ignored, so the
    /// same row cannot be pushed straight back. GameSetup clears it each round.
    /// </summary>
    public string lastEntryPoint;

    public AudioSource m_MovementAudio;
    public AudioSource m_ArtifactAudio;
    public AudioClip m_TilesMoving;
    public AudioClip m_ArtifactRetrieved;
    /// <summary>
    /// 0-based index into m_ActivePlayers of the player whose turn it is; it wraps to 0 after the
    /// last player.
    /// </summary>
    public int activePlayer = 0;
    private GameObject statusPanel;
    private GameObject settingsCanvas;
    private GameObject gameCanvas;
    private bool playButtonClicked;
    private GameObject wasdImage;
    private GameObject cursorKeysImage;
    private GameLog gameLog;
    /// <summary>
    /// The artifact whose particles ActivatePlayerActiveArtifact last started, kept so that
    /// DeactivateActiveArtifact can stop them.
    /// </summary>
    private GameObject activeArtifact;
    public bool gamePlaying = false;
    /// <summary>
    /// Read from the settings toggle; when on, one completed card is enough for the win and escape
    /// checks.
    /// </summary>
    private bool devMode = false;
    private GameObject topBg;
    private GameObject roundEndCanvas;
    private bool nextRoundPressed = false;
    public GameObject star;
    /// <summary>
    /// Names of artifact cards already played; label buttons whose text is listed here stay
    /// disabled. The list is shared by all players and never cleared in this class.
    /// </summary>
    private List<string> usedArtifacts = new List<string>();
    public GameObject playerScoreGaugePanel;
    /// <summary>
    /// The score gauges are built at the first round end only and then reused by name.
    /// </summary>
    private bool scoringPanelsGenerated = false;
    private Stopwatch gameTimer;
    private GameObject gameTimerObject;
    private Text gameTimerText;
    private float roundStartTime;
    /// <summary>
    /// Interpolation factor for the running push; it is reset to 0 when a push starts and raised
    /// each frame in Update.
    /// </summary>
    private static float t = 0;

    /// <summary>
    /// Caches scene objects, hides the in-game UI and starts the round loop. The GameObject.Find
    /// lookups must run before SetActive(false), because Find does not return inactive objects.
    /// InitialiseUI is called while its buttons are still active for the same reason.
    /// </summary>
    private void Start()
    {
        // Create the delays so they only have to be made once
        m_StartWait = new WaitForSeconds(m_StartDelay);
        m_EndWait = new WaitForSeconds(m_EndDelay);
        statusPanel = GameObject.FindGameObjectWithTag("StatusPanel");

        wasdImage = GameObject.Find("WASDImage");
        cursorKeysImage = GameObject.Find("CursorkeysImage");
        statusPanel.SetActive(false);
        wasdImage.SetActive(false);
        cursorKeysImage.SetActive(false);
        topBg = GameObject.Find("TopBG");
        gameCanvas = GameObject.Find("GameCanvas");
        settingsCanvas = GameObject.Find("SettingsCanvas");
        roundEndCanvas = GameObject.Find("RoundEndCanvas");
        this.gameTimerObject = GameObject.Find("RoundTimer");
        if (this.gameTimerObject != null)
        {
            this.gameTimerText = this.gameTimerObject.GetComponent<Text>();
        }
        InitialiseUI();
        topBg.SetActive(false);
        gameCanvas.SetActive(false);
        roundEndCanvas.SetActive(false);

        gameLog = new GameLog();
        activePlayer = 0;
        this.gameSpace = GameObject.FindWithTag("Gamespace");
        this.gameHelper = new GameHelper();
        // The tile map is initialised here and again by every SpawnTiles call.
        this.gameHelper.InitialiseTileMap();
        SetGameOptions();
        noOfPlayers = m_Players.Length;
        m_ActivePlayers = new List<PlayerManager>();

        // SetupGame gets no further than GameSetup until the Play button is clicked.
        StartCoroutine(SetupGame());
    }

    /// <summary>
    /// Sets the rules: two round wins end the game and the crossroads tile is enabled. The dev-mode
    /// flag is read from the settings toggle once, at start.
    /// </summary>
    void SetGameOptions()
    {
        GameOptions.RoundsToWinGame = 2;
        GameOptions.EnableCrossroadsTile = true;
        var devModeToggle = GameObject.Find("DevModeToggle");
        var devModeComp = devModeToggle.GetComponent<Toggle>();
        if (devModeComp != null)
        {
            this.devMode = devModeComp.isOn;
        }
    }

    /// <summary>
    /// Called from the Play button. Slot i uses the UI objects Player{i+1}Toggle,
    /// Player{i+1}NameFieldText and Spawn{i+1}. A slot whose toggle is off is disabled, and a
    /// missing Toggle component counts as on. Player numbers are handed out in order among active
    /// slots: with slot 2 off, slot 3 becomes player 2 and takes the second panel, while its colour
    /// still comes from playerColours by slot.
    /// </summary>
    private void SpawnAllPlayers()
    {
        GameObject playerPanel;
        for (var i = 0; i < m_Players.Length; i++)
        {
            var playerToggle = GameObject.Find("Player" + (i + 1) + "Toggle");
            var playerToggleComp = playerToggle.GetComponent<Toggle>();
            var playerNameField = GameObject.Find("Player" + (i + 1) + "NameFieldText");
            var playerNameFieldComp = playerNameField.GetComponent<Text>();

            if (playerToggleComp != null && playerToggleComp.isOn == false)
            {
                m_Players[i].enabled = false;
                this.noOfPlayers--;
            }
            else
            {
                var spawnPoint = GameObject.Find("Spawn" + (i + 1));
                m_Players[i].m_SpawnPoint = spawnPoint;
                // The spawn's x and z are kept, but the model is placed at a fixed height of 0.4.
                var position = new Vector3(m_Players[i].m_SpawnPoint.transform.position.x, 0.4f, m_Players[i].m_SpawnPoint.transform.position.z);
                m_Players[i].m_Instance = Instantiate(m_Players[i].playerPrefab, position, m_Players[i].m_SpawnPoint.transform.rotation);
                m_Players[i].m_PlayerNumber = m_ActivePlayers.Count + 1;
                // Falls back to "Player n" when the name field is missing or empty.
                if (playerNameFieldComp == null || string.IsNullOrEmpty(playerNameFieldComp.text))
                {
                    m_Players[i].m_Instance.name = "Player " + m_Players[i].m_PlayerNumber;
                }
                else
                {
                    m_Players[i].m_Instance.name = playerNameFieldComp.text;
                }
                m_Players[i].m_PlayerColor = this.playerColours[i];
                m_ActivePlayers.Add(m_Players[i]);
            }
        }
       
        // Second pass, by active index: it sets the name labels, takes each board position from
        // the spawn tile's TileController, and gives each panel a faint tint (alpha 0.2) in the
        // player's colour.
        for (var i = 0; i < this.m_ActivePlayers.Count; i++)
        {
            var playerName = GameObject.Find("Player" + (i + 1));
            var playerNameComp = playerName.GetComponent<Text>();
            playerNameComp.text = m_ActivePlayers[i].m_Instance.name;
            var tileController = m_ActivePlayers[i].m_SpawnPoint.GetComponent<TileController>();
            m_ActivePlayers[i].position = tileController.position;
            m_ActivePlayers[i].Setup();
            playerPanel = GameObject.Find(string.Format("Player{0}BG", i + 1));
            var playerPanelComp = playerPanel.GetComponent<Image>();
            playerPanelComp.color = new Color(this.m_ActivePlayers[i].m_PlayerColor.r, this.m_ActivePlayers[i].m_PlayerColor.g, this.m_ActivePlayers[i].m_PlayerColor.b, 0.2f);
        }

        //If we don't have 4 players then hide the discounted panels

        for (var i = this.m_ActivePlayers.Count;i < this.m_Players.Length;i++)
        {
            playerPanel = GameObject.Find(string.Format("Player{0}BG", i + 1));
            playerPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Used by SpawnTiles when a previous board exists, to put each active player back at its
    /// initial position before the old tiles are destroyed.
    /// </summary>
    private void RespawnPlayers()
    {
        m_ActivePlayers.ForEach(x => x.SetInitialPosition());
    }

    /// <summary>
    /// Each frame does two jobs: a Fire1 release over the board starts a row push, and while a push
    /// is running the tiles slide one frame further.
    /// </summary>
    private void Update()
    {
        if (Input.GetButtonUp("Fire1"))
        {
            // Only the last hit from RaycastAll is kept. The click counts as a board click when
            // the pointer is over no UI element, or when that last hit is not on the UI layer.
            GameObject raycastResult = null;
            PointerEventData ped = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(ped, results);

            if (results.Count > 0)
            {
                foreach (RaycastResult result in results)
                {
                    raycastResult = result.gameObject;
                }
            }

            if (EventSystem.current.IsPointerOverGameObject() == false || (raycastResult != null && raycastResult.layer != LayerMask.NameToLayer("UI")))
            {
                // entryPoint holds the entry point under the pointer and is cleared at each
                // GameSetup. A push starts only when one is set, it is not the side just pushed
                // out of, and no push is running.
                if (this.entryPoint != null && this.entryPoint.name != this.lastEntryPoint && !this.startedMoveTiles)
                {
                    // GetTilesToMove returns the row's tiles in push order, the entry point on the
                    // far side and the push direction.
                    this.moveTilesAction = this.gameHelper.GetTilesToMove(this.entryPoint.name);
                    TileController tileController;
                    var placementTile = GameObject.FindWithTag(Constants.PLACEMENT_TILE);
                    if (placementTile != null)
                    {
                        tileController = (TileController)placementTile.GetComponent("TileController");
                        // A placement tile that is still rotating cannot be pushed in.
                        if (!tileController.rotating)
                        {
                            tileController.role = TileRole.Mobile;
                            // The placement tile jumps to the entry point and is put at the head
                            // of the row, so the whole line shifts by one.
                            placementTile.transform.position = this.entryPoint.transform.position;
                            moveTilesAction.tilesToMove.Insert(0, placementTile);
                            if (m_MovementAudio != null)
                            {
                                this.m_MovementAudio.clip = this.m_TilesMoving;
                                // Playback starts 1.5 seconds into the clip.
                                this.m_MovementAudio.time = 1.5f;
                                this.m_MovementAudio.Play();
                            }
                            // Builds one more slot than there are tiles. For example, the
                            // placement tile plus 6 row tiles gives 7 tiles and entries 0 to 7.
                            // Tile i heads for entry i + 1, which is the start of the tile ahead
                            // of it, and the last tile heads for entry 7 at the opposite entry
                            // point.
                            positionList = new List<Position>();
                            for (var i = 0; i <= moveTilesAction.tilesToMove.Count; i++)
                            {
                                Vector3 finalPosition;
                                int tilePosition;
                                if (i == moveTilesAction.tilesToMove.Count)
                                {
                                    //for the end of the line
                                    finalPosition = moveTilesAction.oppositeEntryPoint.transform.position;
                                    tilePosition = 49;   //the tile pushed off the end becomes the spare
                                }
                                else
                                {
                                    tileController = (TileController)moveTilesAction.tilesToMove[i].GetComponent("TileController");
                                    finalPosition = moveTilesAction.tilesToMove[i].transform.position;
                                    tilePosition = tileController.position;
                                }
                                positionList.Add(new Position() { position = new Vector3(finalPosition.x, finalPosition.y, finalPosition.z), tilePosition = tilePosition });
                            }
                            this.startedMoveTiles = true;
                            t = 0;
                            // Recording the far entry point blocks an immediate push back from
                            // that side.
                            this.lastEntryPoint = this.moveTilesAction.oppositeEntryPoint.name;
                        }
                    }
                }
            }
        }

        // Each tile is lerped toward its target along the push axis only. Lerp starts from the
        // current position each frame, so the motion eases out. Once t reaches 1, after 2 seconds
        // at 0.5 per second, Lerp's clamp puts each tile exactly on its target.
        if (this.startedMoveTiles && this.moveTilesAction != null)
        {
            for (var i = 0; i < this.moveTilesAction.tilesToMove.Count; i++)
            {
                var tile = this.moveTilesAction.tilesToMove[i];
                var pos = this.positionList[i + 1].position;
                switch (this.moveTilesAction.direction)
                {
                    case Direction.West:
                        tile.transform.position = new Vector3(Mathf.Lerp(tile.transform.position.x, pos.x, t), tile.transform.position.y, tile.transform.position.z);
                        break;
                    case Direction.East:
                        tile.transform.position = new Vector3(Mathf.Lerp(tile.transform.position.x, pos.x, t), tile.transform.position.y, tile.transform.position.z);
                        break;
                    case Direction.South:
                        tile.transform.position = new Vector3(tile.transform.position.x, tile.transform.position.y, Mathf.Lerp(tile.transform.position.z, pos.z, t));
                        break;
                    case Direction.North:
                        tile.transform.position = new Vector3(tile.transform.position.x, tile.transform.position.y, Mathf.Lerp(tile.transform.position.z, pos.z, t));
                        break;
                }
            }
            t += 0.5f * Time.deltaTime;
            // The push ends when the last tile's coordinate on the push axis matches the last slot
            // to two decimals, which happens at the latest when t reaches 1.
            if (this.moveTilesAction.direction == Direction.North || this.moveTilesAction.direction == Direction.South)
            {
                if (Math.Round(this.moveTilesAction.tilesToMove[this.moveTilesAction.tilesToMove.Count - 1].transform.position.z, 2) == Math.Round(this.positionList[this.positionList.Count - 1].position.z, 2))
                {
                    EndMoveTiles();
                }
            }
            if (this.moveTilesAction.direction == Direction.West || this.moveTilesAction.direction == Direction.East)
            {
                if (Math.Round(this.moveTilesAction.tilesToMove[this.moveTilesAction.tilesToMove.Count - 1].transform.position.x, 2) == Math.Round(this.positionList[this.positionList.Count - 1].position.x, 2))
                {
                    EndMoveTiles();
                }
            }
        }
    }

    /// <summary>
    /// Commits a finished push. Each tile takes the board index of its target slot, and players
    /// parented under a moved tile (their PlayerMovement components) get the same index. The last
    /// tile of the row, now off the board at index 49, becomes the placement tile. Setting
    /// tilePlaced ends the PlaceTile wait in GamePlaying, and RemapTiles then updates the helper's
    /// map from the same action.
    /// </summary>
    void EndMoveTiles()
    {
        this.startedMoveTiles = false;
        for (var i = 0; i < this.moveTilesAction.tilesToMove.Count; i++)
        {
            var tileController = (TileController)this.moveTilesAction.tilesToMove[i].GetComponent("TileController");
            var position = this.positionList[i + 1];
            tileController.position = position.tilePosition;
            tileController.role = TileRole.Mobile;
            // Every moved tile loses its tag, so the old placement tile drops the placement tag
            // before the pushed-out tile receives it.
            this.moveTilesAction.tilesToMove[i].tag = "Untagged";
            var controls = this.moveTilesAction.tilesToMove[i].GetComponentsInChildren<PlayerMovement>();
            if (controls != null && controls.Length > 0)
            {
                foreach (var control in controls)
                {
                    control.position = position.tilePosition;
                }
            }
        }
        tilePlaced = true;
        var placementTile = this.moveTilesAction.tilesToMove[this.moveTilesAction.tilesToMove.Count - 1];
        var placementTileController = (TileController)placementTile.GetComponent("TileController");
        placementTileController.role = TileRole.Placement;
        placementTileController.position = 49;
        placementTileController.rotationSpeed = this.rotationSpeed;
        placementTile.tag = Constants.PLACEMENT_TILE;
        gameHelper.RemapTiles(this.moveTilesAction);
    }

    private void FixedUpdate()
    {
    }

    /// <summary>
    /// Round loop, repeated until a player reaches the required wins. SpawnTiles is started without
    /// waiting, but it does all its work before its single yield, so the board is built before
    /// GameStarting begins. Reloading scene 0 resets all state for a new game.
    /// </summary>
    private IEnumerator SetupGame()
    {
        while (this.GetGameWinner() == null)
        {
            yield return StartCoroutine(GameSetup());
            StartCoroutine(SpawnTiles());
            yield return StartCoroutine(GameStarting());
            yield return StartCoroutine(GamePlaying());
            yield return StartCoroutine(GameEnding());
        }
        m_GameWinner = GetGameWinner();
        if (m_GameWinner != null)
        {
            SceneManager.LoadScene(0); //Restart the game
        }
    }

    /// <summary>
    /// Wires the Play, Exit and Next Round buttons once. The Close button starts disabled and is
    /// enabled and wired by SettingsButtonOnClick. Each lookup is skipped if its object is absent.
    /// </summary>
    private void InitialiseUI()
    {
        var closeButton = GameObject.Find("CloseButton");
        var playButton = GameObject.Find("PlayButton");
        var exitButton = GameObject.Find("ExitButton");

        if (closeButton != null)
        {
            var closeButtonComp = closeButton.GetComponent<Button>();
            closeButtonComp.interactable = false;
        }

        if (playButton != null)
        {
            var playButtonComp = playButton.GetComponent<Button>();
            playButtonComp.onClick.AddListener(PlayButtonOnClick);
        }

        if (exitButton != null)
        {
            var exitButtonComp = exitButton.GetComponent<Button>();
            exitButtonComp.onClick.AddListener(ExitButtonOnClick);
        }

        var nextRoundButton = GameObject.Find("NextRoundButton");
        if (nextRoundButton != null)
        {
            var nextRoundButtonComp = nextRoundButton.GetComponent<Button>();
            nextRoundButtonComp.onClick.AddListener(NextRoundButtonOnClick);
        }

    }

    /// <summary>
    /// Clears the entry-point state so a new board starts with no blocked side, then waits frame by
    /// frame for the Play button. After the first round playButtonClicked stays true, so later
    /// rounds pass straight through.
    /// </summary>
    private IEnumerator GameSetup()
    {
        entryPoint = null;
        lastEntryPoint = null;
        // Wait until the button is pressed
        while (!playButtonClicked)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Starts the first game. The Play button is disabled so it cannot be clicked again. The game
    /// canvas is shown before the Settings button is looked up, since Find skips inactive objects.
    /// Then the players are spawned and the settings screen is hidden.
    /// </summary>
    private void PlayButtonOnClick()
    {
        var playButton = GameObject.Find("PlayButton");
        var playButtonComp = playButton.GetComponent<Button>();
        playButtonComp.interactable = false;
        playButtonClicked = true;
        gameCanvas.SetActive(true);
        var settingsButton = GameObject.Find("SettingsButton");
        var settingsbtn = settingsButton.GetComponent<Button>();
        settingsbtn.onClick.AddListener(SettingsButtonOnClick);
        SpawnAllPlayers();
        settingsCanvas.SetActive(false);
    }

    private void ExitButtonOnClick()
    {
        Application.Quit();
    }

    /// <summary>
    /// Swaps to the settings screen. Removing the Close listener before adding it keeps a single
    /// subscription however often settings are opened.
    /// </summary>
    private void SettingsButtonOnClick()
    {
        gameCanvas.SetActive(false);
        settingsCanvas.SetActive(true);
        var closeButton = GameObject.Find("CloseButton");
        var closeButtonComp = closeButton.GetComponent<Button>();
        closeButtonComp.interactable = true;
        closeButtonComp.onClick.RemoveListener(CloseButtonOnClick);
        closeButtonComp.onClick.AddListener(CloseButtonOnClick);

    }

    /// <summary>
    /// Returns from settings to the game screen.
    /// </summary>
    private void CloseButtonOnClick()
    {
        gameCanvas.SetActive(true);
        settingsCanvas.SetActive(false);
    }

    /// <summary>
    /// Releases the wait at the end of NextRound and re-enables the Settings button that NextRound
    /// disabled.
    /// </summary>
    private void NextRoundButtonOnClick()
    {
        this.nextRoundPressed = true;
        roundEndCanvas.SetActive(false);
        var settingsButton = GameObject.Find("SettingsButton");
        var settingsbtn = settingsButton.GetComponent<Button>();
        settingsbtn.interactable = true;
    }

    /// <summary>
    /// Builds the board for a round. If tiles from a previous round exist, players are moved back
    /// first and the old mobile tiles, artifacts and effects are destroyed. Indices 0 to 49 are
    /// then walked. Spawn and fixed indices reuse scene objects found by tag, each remaining index
    /// gets a new tile of the type GameHelper picks, and each index is registered in the tile map.
    /// </summary>
    private IEnumerator SpawnTiles()
    {
        // Spawn tiles are indices 0, 6, 42 and 48; fixed tiles stay in the scene across rounds and
        // only receive artifacts.
        var spawnTiles = new List<int>() { 0, 6, 42, 48 };
        var fixedTiles = new List<int>() { 2, 4, 14, 16, 18, 20, 28, 30, 32, 34, 44, 46 };
        GameHelper.pathTile = this.pathTile;
        GameHelper.tJunctionTile = this.tJunctionTile;
        GameHelper.turnTile = this.turnTile;
        GameHelper.crossRoadsTile = this.crossRoadsTile;
        var tileTypeCount = 0;
        pathTile.transform.localScale = new Vector3(0.3334667f, 16.66667f, 0.3334667f);
        tJunctionTile.transform.localScale = new Vector3(0.3334667f, 16.66667f, 0.3334667f);
        turnTile.transform.localScale = new Vector3(0.3334667f, 16.66667f, 0.3334667f);
        crossRoadsTile.transform.localScale = new Vector3(0.3334667f, 16.66667f, 0.3334667f);

        var tiles = this.gameHelper.GetAllTiles();
        if (tiles != null && tiles.Count > 0)
        {
            RespawnPlayers();
            this.InitialiseTiles(tiles);
        }
        // The map is rebuilt from scratch and the artifacts reloaded before the new tiles are
        // registered.
        this.gameHelper.InitialiseTileMap();
        this.gameHelper.LoadArtifacts(this.m_Artifacts);

        for (var i = 0; i < 50; i++)
        {
            // 34 indices pass this test (50 minus 4 spawn and 12 fixed), so tileTypeCount reaches
            // 34 on the last of them, index 49. That tile becomes the placement tile and gets no
            // rotation.
            if (!spawnTiles.Contains(i) && !fixedTiles.Contains(i))
            {
                var position = GameHelper.GetTilePosition(i);
                var tileType = GameHelper.GetTileType(tileTypeCount);
                var rotation = GameHelper.GetTileRotation();
                tileTypeCount++;
                if (tileTypeCount == 34)
                {
                    rotation = new Quaternion();
                }
                var instance = Instantiate(this.tile, position, rotation, this.gameSpace.transform);
                if (tileType != null)
                {
                    var tileController = (TileController)instance.GetComponent("TileController");
                    tileController.role = TileRole.Mobile;
                    // Openings are set for the unrotated tile: Path east-west; TJunction east,
                    // west and south; Turn west and south; Crossroads all four. The random
                    // rotation is stored separately in tileController.rotation.
                    switch (tileType.name)
                    {
                        case "Path":
                            {
                                tileController.type = TileType.Path;
                                tileController.EastOpen = true;
                                tileController.WestOpen = true;
                                break;
                            }
                        case "TJunction":
                            {
                                tileController.type = TileType.TJunction;
                                tileController.EastOpen = true;
                                tileController.WestOpen = true;
                                tileController.SouthOpen = true;
                                break;
                            }
                        case "Turn":
                            {
                                tileController.type = TileType.Turn;
                                tileController.WestOpen = true;
                                tileController.SouthOpen = true;
                                break;
                            }
                        case "Crossroads":
                            {
                                tileController.type = TileType.Crossroads;
                                tileController.EastOpen = true;
                                tileController.WestOpen = true;
                                tileController.SouthOpen = true;
                                tileController.NorthOpen = true;
                                break;
                            }
                    }
                    tileController.position = i;
                    tileController.originalPosition = i;
                    tileController.rotation = rotation.eulerAngles.y;
                    instance.name = String.Format("Pos {0} {1}", i, tileType.name);
                    if (tileTypeCount == 34)
                    {
                        tileController.role = TileRole.Placement;
                        tileController.screenCamera = this.mainCamera;
                        tileController.rotationSpeed = this.rotationSpeed;
                        instance.tag = Constants.PLACEMENT_TILE;
                    }
                    // The visual piece is instantiated as a child of the generic tile with the
                    // same position and rotation.
                    Instantiate(tileType, position, rotation, instance.transform);
                    // Artifact models are lifted to height 1.2 and named after the artifact.
                    // ActivatePlayerActiveArtifact relies on that name when it finds the artifact
                    // by card name.
                    var ar = this.gameHelper.GetTileArtifact(i);
                    if (ar != null)
                    {
                        var artifact = Instantiate(ar.model != null ? ar.model : this.artifact, instance.transform);
                        artifact.transform.position = new Vector3(artifact.transform.position.x, 1.2f, artifact.transform.position.z);
                        artifact.name = ar.name;
                        SetArtifactTileAndController(artifact, ar.name, rotation, ar);
                    }
                }
                this.gameHelper.AddTileToTileMap(instance, i);
            }
            else if (!spawnTiles.Contains(i))
            {
                // Fixed tiles are found by the tag FixedTile followed by the board index.
                var instance = GameObject.FindGameObjectWithTag("FixedTile" + i);
                if (instance != null)
                {
                    
                    var ar = this.gameHelper.GetTileArtifact(i);
                    if (ar != null)
                    {
                        var artifact = Instantiate(ar.model != null ? ar.model : this.artifact, instance.transform);
                        artifact.transform.position = new Vector3(artifact.transform.position.x, 1.2f, artifact.transform.position.z);
                        artifact.name = ar.name;
                        SetArtifactTileAndController(artifact, ar.name, new Quaternion(), ar);
                    }
                }
                this.gameHelper.AddTileToTileMap(instance, i);
            }
            else
            {
               
                // Spawn tiles are found by the tag Spawn followed by the board index, such as
                // Spawn42, and are added to the map only when found.
                var instance = GameObject.FindGameObjectWithTag("Spawn" + i);
                if (instance != null)
                {
                    this.gameHelper.AddTileToTileMap(instance, i);
                }
            }
        }
        yield return null;
    }
    /// <summary>
    /// Clears the previous round's board. Artifacts, particle effects and text meshes are removed
    /// from every tile, tiles whose role is not Fixed are destroyed, and so is the placement tile.
    /// Unity's Destroy takes effect at the end of the frame, so the children of a tile already
    /// marked for destruction can still be searched in the same pass.
    /// </summary>
    private void InitialiseTiles(List<GameObject> tiles)
    {
        if (tiles == null)
        {
            return;
        }
        foreach (var tile in tiles)
        {
            var artifacts = tile.GetComponentInChildren<ArtifactController>();
            if (artifacts != null)
            {
                Destroy(artifacts.gameObject);
            }
            var tileController = tile.GetComponent<TileController>();
            if (tileController != null && tileController.role != TileRole.Fixed)
            {
                Destroy(tile);
            }
            var particles = tile.GetComponentsInChildren<ParticleSystem>();
            if (particles != null)
            {
                foreach (var particle in particles)
                {
                    Destroy(particle.gameObject);
                }
            }
            var textMeshes = tile.GetComponentsInChildren<TextMesh>();
            if (textMeshes != null)
            {
                foreach (var mesh in textMeshes)
                {
                    // Only the TextMesh component is destroyed here, not its object.
                    Destroy(mesh);
                }
            }
        }
        var placementTile = GameObject.FindGameObjectWithTag(Constants.PLACEMENT_TILE);
        if (placementTile != null)
        {
            Destroy(placementTile);
        }
    }

    /// <summary>
    /// Finishes an artifact: sets its label text and links its controller to the artifact data and
    /// the pickup sound. A model without a TextMesh gets effects added as siblings under the tile:
    /// the evaporate particles at the artifact, the active-artifact particles raised to height 4.5,
    /// and a title TextMesh.
    /// </summary>
    private void SetArtifactTileAndController(GameObject artifact, string name, Quaternion rotation, Artifact artifactObject)
    {
        var artifactNameText = artifact.GetComponentInChildren<TextMesh>();

        //If the artifact has a TextMesh component assume it already had particle effects etc
        if (artifactNameText != null)
        {
            artifactNameText.text = artifact.name;
        }
        else
        {
            var position = artifact.transform.position;
            var parent = artifact.transform.parent.gameObject;
            Instantiate(evaporate, position, new Quaternion(), parent.transform);
            Instantiate(activeArtifactParticles, new Vector3(position.x, 4.5f, position.z), new Quaternion(), parent.transform);
            artifactNameText = Instantiate(this.title, position, new Quaternion(), parent.transform);

            artifactNameText.transform.localScale = new Vector3(0.1f, 5.0f, 0.0f);
            artifactNameText.text = artifact.name;

        }
        // The artifact object is expected to carry an ArtifactController.
        var artifactController = artifact.GetComponent<ArtifactController>();
        artifactController.artifact = artifactObject;
        artifactController.tileSource = this.m_ArtifactAudio;
        artifactController.artifactRetrieved = this.m_ArtifactRetrieved;
    }

    /// <summary>
    /// Opens a round. Players are reset and dealt new cards with their scores kept, all control is
    /// disabled, and the banner shows the new round number for m_StartDelay seconds.
    /// </summary>
    private IEnumerator GameStarting()
    {
        ResetAllPlayers(false);
        DisableAllPlayerControl();
        m_RoundNumber++;
        topBg.SetActive(true);
        var topBgMessage = topBg.GetComponentInChildren<Text>();
        topBgMessage.text = "ROUND " + m_RoundNumber;
        yield return m_StartWait;
    }

    /// <summary>
    /// Turn loop for one round. The win check runs only before each turn, so a round ends after the
    /// turn in which a player returns to the spawn with no target left. Each turn has up to three
    /// phases: playing cards, placing the tile and moving. Each phase is announced in the message
    /// panel for m_StartDelay seconds and then awaited on its flag.
    /// </summary>
    private IEnumerator GamePlaying()
    {
        this.gamePlaying = true;
        roundStartTime = Time.time;
        ResetPlayerTimers();
        // UpdateRoundTime stops by itself when gamePlaying is cleared at the end of the round.
        StartCoroutine(UpdateRoundTime());
        while (!RoundWinCondition())
        {
            DeactivateActiveArtifact();
            var playerTimeObject = GameObject.Find("Player" + (activePlayer + 1) + "Time");
            var playerTimeText = playerTimeObject.GetComponent<Text>();
            // A timer coroutine is started for each turn. It stops once activePlayer moves on and
            // saves the total into that player's roundTime.
            StartCoroutine(UpdatePlayerRoundTime(this.m_ActivePlayers[activePlayer].m_PlayerNumber, playerTimeText, Time.time, this.m_ActivePlayers[activePlayer].roundTime));
            // The active player's panel takes their colour and the others turn grey, all at alpha
            // 0.8; the active player's current target artifact also starts its particles.
            for (var i = 0; i < noOfPlayers; i++)
            {
                var playerPanel = GameObject.Find(string.Format("Player{0}BG", i + 1));
                var playerPanelComp = playerPanel.GetComponent<Image>();
                Color color;
                if (i == activePlayer)
                {
                    color = this.m_ActivePlayers[i].m_PlayerColor;
                    ActivatePlayerActiveArtifact(i + 1);
                }
                else
                {
                    color = new Color(100 / 255f, 100 / 255f, 100 / 255f, 0.8f);
                }
                playerPanelComp.color = new Color(color.r, color.g, color.b, 0.8f);
            }

            this.m_ActivePlayers[activePlayer].EnableSpotlight();
            // The card phase is skipped when the player has no retrieved card left unused.
            if (this.m_ActivePlayers[activePlayer].retrievedCards.Where(x => !x.used).Count() > 0)
            {
                EnablePlayerCards(activePlayer);
                this.cardsPlayed = false;
                this.m_MessagePanel.SetActive(true);
                this.m_MessageText.text = this.m_ActivePlayers[activePlayer].m_Instance.name + " play your cards";
                yield return m_StartWait;
                m_MessageText.text = string.Empty;
                m_MessagePanel.SetActive(false);
                this.StatusText(Constants.PLAYER_CARDS_TEXT, false, false);
                yield return PlayTreasureCards();
                this.StatusText(string.Empty, true, false);
                DisablePlayerCards(activePlayer);
            }

            this.tilePlaced = false;
            this.StatusText(Constants.PLAYER_PLACE_TILE_TEXT, false, false);
            this.m_MessagePanel.SetActive(true);
            this.m_MessageText.text = this.m_ActivePlayers[activePlayer].m_Instance.name + " place your tile";
            yield return m_StartWait;
            m_MessageText.text = string.Empty;
            m_MessagePanel.SetActive(false);
            yield return PlaceTile();
            this.StatusText(string.Empty, true, false);

            this.playerMoved = false;
            this.m_MessagePanel.SetActive(true);
            this.m_MessageText.text = this.m_ActivePlayers[activePlayer].m_Instance.name + " move your player";
            EnablePlayerControl(activePlayer);
            this.StatusText(Constants.PLAYER_TURN_TEXT, false, true);
            yield return m_StartWait;
            m_MessageText.text = string.Empty;
            m_MessagePanel.SetActive(false);
            yield return MovePlayer();
            this.StatusText(string.Empty, true, false);
            DisablePlayerControl(activePlayer);
            this.m_ActivePlayers[activePlayer].DisableSpotlight();
            activePlayer++;

            // Wraps past the last player: with 3 players the order is 0, 1, 2, 0.
            if (activePlayer > noOfPlayers - 1)
            {
                activePlayer = 0;
            }
            m_MessageText.text = string.Empty;

        }
        // Resets the round clock display once the round is won.
        this.roundStartTime = 0;
        this.gameTimerText.text = "0:00";
        this.gamePlaying = false;

        yield return null;
    }

    /// <summary>
    /// Zeroes each active player's stored turn time and its Player{n}Time label.
    /// </summary>
    void ResetPlayerTimers()
    {
        for (var i = 0;i < noOfPlayers;i++)
        {
            this.m_ActivePlayers[i].roundTime = new TimeSpan(0, 0, 0);
            var playerTimeObject = GameObject.Find("Player" + (i + 1) + "Time");
            var playerTimeText = playerTimeObject.GetComponent<Text>();
            playerTimeText.text = "0:00";
        }
    }

    /// <summary>
    /// Shows the elapsed round time as minutes and zero-padded seconds each frame while gamePlaying
    /// is set. Example: 75.8 seconds truncates to 75, shown as 1:15.
    /// </summary>
    IEnumerator UpdateRoundTime()
    {
        while (this.gamePlaying)
        {
            var now = Time.time;
            var roundTime = now - this.roundStartTime;
            var roundTimeSpan = new TimeSpan(0, 0, (int)roundTime);
            this.gameTimerText.text = string.Format("{0}:{1:00}", roundTimeSpan.Minutes, roundTimeSpan.Seconds);
            yield return null;
        }
    }

    /// <summary>
    /// Counts the active player's time across turns. Each frame it shows the seconds since this
    /// turn began plus the total stored from earlier turns. Example: 40 seconds stored and 25 into
    /// this turn shows 1:05. The loop runs while the player numbered playerNumber is still active.
    /// When activePlayer advances, the last total shown is saved to the player just before the new
    /// active one, who is the player whose turn ended.
    /// </summary>
    IEnumerator UpdatePlayerRoundTime(int playerNumber, Text playerTimeText, float turnTime, TimeSpan playerRoundStartTime)
    {
        var roundTimeSpan = new TimeSpan(0,0,0);
        while (this.m_ActivePlayers[playerNumber-1].m_PlayerNumber == this.activePlayer+1)
        {
            var now = Time.time;
            double roundTime = now - turnTime + playerRoundStartTime.TotalSeconds;
            roundTimeSpan = new TimeSpan(0, 0, (int)roundTime);
            playerTimeText.text = string.Format("{0}:{1:00}", roundTimeSpan.Minutes, roundTimeSpan.Seconds);
            yield return null;
        }
        this.m_ActivePlayers[activePlayer == 0 ? noOfPlayers-1 : activePlayer-1].roundTime = roundTimeSpan;
            
    }

    /// <summary>
    /// Waits one frame at a time until cardsPlayed is true; nothing in this class sets it to true.
    /// </summary>
    private IEnumerator PlayTreasureCards()
    {
        while (!this.cardsPlayed)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Waits until EndMoveTiles reports that the pushed row has settled.
    /// </summary>
    private IEnumerator PlaceTile()
    {
        while (!this.tilePlaced)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Waits until playerMoved is set; nothing in this class sets it to true.
    /// </summary>
    private IEnumerator MovePlayer()
    {
        while (!this.playerMoved)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Closes a round. It credits the round winner with a win and a star on their panel, runs the
    /// scoring screen in NextRound, and after the Next Round button waits m_EndDelay seconds.
    /// m_RoundWinner is cleared only after NextRound, which reads it for scoring and for the end
    /// message.
    /// </summary>
    private IEnumerator GameEnding()
    {
        DisableAllPlayerControl();
        m_RoundWinner = GetRoundWinner();
        if (m_RoundWinner != null)
        {
            m_RoundWinner.m_Wins++;
            var i = m_RoundWinner.m_PlayerNumber;
            var playerPanel = GameObject.Find("Player" + i + "BG");
            if (this.star != null)
            {

                var starRt = this.star.transform.GetComponent<RectTransform>();
                var starHalfWidth = starRt.rect.width / 2f;
                Instantiate(this.star, playerPanel.transform);
                // Stars are found by the name prefix StarImage, so the star prefab's name must
                // start with that. Even indices shift left and odd ones right, by half a star
                // width times their index. With a 20-wide star, star 1 moves 10 right, star 2
                // moves 20 left and star 3 moves 30 right.
                var stars = playerPanel.GetComponentsInChildren<Image>().Where(x => x.name.StartsWith("StarImage")).ToArray();
                for (var ii = 0; ii < stars.Count(); ii++)
                {
                    var offset = starHalfWidth * ii;
                    var starTransform = stars[ii].transform.localPosition;
                    if (ii % 2 == 0)
                    {
                        stars[ii].transform.localPosition = new Vector3(starTransform.x - offset, starTransform.y, starTransform.z);
                    }
                    else
                    {
                        stars[ii].transform.localPosition = new Vector3(starTransform.x + offset, starTransform.y, starTransform.z);
                    }
                }
            }
        }
        yield return NextRound();
        m_RoundWinner = null;
        yield return m_EndWait;
    }

    /// <summary>
    /// Only RoundWinner and NoCardsPlayed have a caption; any other action gives an empty string.
    /// </summary>
    string GetScoringActionText(ScoringAction action)
    {
        switch (action)
        {
            case ScoringAction.RoundWinner:
                return Constants.ROUND_WINNER_TEXT;
            case ScoringAction.NoCardsPlayed:
                return Constants.CARD_PLAYED_TEXT;
        }
        return string.Empty;
    }

    /// <summary>
    /// Scoring steps in the order NextRound runs them. Its loop runs from Initialise up to
    /// CarriedOnTile inclusive, so CarriedOnTile must stay last. Only Initialise, RoundWinner and
    /// NoCardsPlayed change the screen or the score; the rest pass with a blank caption.
    /// </summary>
    enum ScoringAction
    {
        Initialise,
        RoundWinner,
        NoCardsPlayed,
        NoOfSteps,
        NoOfTurns,
        SpeedDemon,
        CarriedOnTile
    }

    /// <summary>
    /// Shows the round-end screen and animates the scores. EndMessage must run first, because it
    /// sets m_GameWinner, which decides whether the button reads End Game. The gauges are built on
    /// the first call, one per active player, and laid out by count. Every call then walks the
    /// scoring actions; for each player it adds that action's points and animates the gauge before
    /// moving to the next player. It finishes when Next Round is pressed, and the player timers are
    /// reset.
    /// </summary>
    private IEnumerator NextRound()
    {
        roundEndCanvas.SetActive(true);
        topBg.SetActive(false);
        var settingsButton = GameObject.Find("SettingsButton");
        var settingsbtn = settingsButton.GetComponent<Button>();
        settingsbtn.interactable = false;
        var message = EndMessage();
        if (m_GameWinner != null)
        {
            var nextRoundButton = GameObject.Find("NextRoundButton");
            if (nextRoundButton != null)
            {
                var buttonTextComp = nextRoundButton.GetComponentInChildren<Text>();
                buttonTextComp.text = "End Game";
            }
        }
        var roundEndMessageBg = GameObject.Find("RoundEndMessageBG");
        var messageText = roundEndMessageBg.GetComponentInChildren<Text>();
        var scoringCategoryText = GameObject.Find("ScoringCategoryText");
        var scoringCategoryTextText = scoringCategoryText.GetComponent<Text>();
        messageText.text = message;

        // Transform.Find with a plain name searches only direct children, so the gauges are
        // instantiated straight under Panel and found there by their renamed names.
        Transform roundEndCanvasPanelxform = this.roundEndCanvas.transform.Find("Panel");

        //generate the score gauges if they don't already exist
        if (!this.scoringPanelsGenerated)
        {
            foreach (PlayerManager player  in this.m_ActivePlayers)
            {
                // Each gauge and its parts are renamed with the player number so that later rounds
                // can find them by name.
                GameObject newPlayerScoreGaugePanel = Instantiate(this.playerScoreGaugePanel, roundEndCanvasPanelxform.transform);
                Transform playerScoreGauge = newPlayerScoreGaugePanel.transform.Find("PlayerScoreGauge");
                Transform playerScoreGaugeScoreTextxform = newPlayerScoreGaugePanel.transform.Find("PlayerScoreGaugeScoreText");
                Transform playerScoreGaugePlayerTextxform = newPlayerScoreGaugePanel.transform.Find("PlayerScoreGaugePlayerText");

                Slider playerScoreGaugeSlider = playerScoreGauge.GetComponent<Slider>();

                ColorBlock cb = playerScoreGaugeSlider.colors;
                cb.normalColor = player.m_PlayerColor;
                playerScoreGaugeSlider.colors = cb;

                Transform playerSliderBackground = playerScoreGaugeSlider.transform.Find("Background");
                Image playerSliderBackgroundImage = playerSliderBackground.GetComponent<Image>();
                playerSliderBackgroundImage.color = player.m_PlayerColor;


                newPlayerScoreGaugePanel.name = string.Format("Player{0}ScoreGaugePanel", player.m_PlayerNumber);
                playerScoreGauge.name = string.Format("Player{0}ScoreGauge", player.m_PlayerNumber);
                playerScoreGaugeScoreTextxform.name = string.Format("Player{0}ScoreGaugeScoreText", player.m_PlayerNumber);
                playerScoreGaugePlayerTextxform.name = string.Format("Player{0}ScoreGaugePlayerText", player.m_PlayerNumber);
                var playerScoreGaugePlayerText = playerScoreGaugePlayerTextxform.GetComponent<Text>();
                playerScoreGaugePlayerText.text = player.m_Instance.name;
                var playerScoreGaugeScoreText = playerScoreGaugeScoreTextxform.GetComponent<Text>();
                playerScoreGaugeScoreText.text = player.score.ToString();
                this.scoringPanelsGenerated = true;
            }

            // Active gauges are laid out by count, symmetric about 0: one is centred, two sit at
            // -45 and 45, three at -85, 0 and 85, and four from -135 to 135.
            var roundEndScoreGaugePanels = roundEndCanvasPanelxform.GetComponentsInChildren<RectTransform>().Where(x => x.name.EndsWith("ScoreGaugePanel") && x.gameObject.activeSelf).ToArray();

            switch (roundEndScoreGaugePanels.Count())
            {
                case 1:
                    var onlyPanelTransform = roundEndScoreGaugePanels[0].transform.localPosition;
                    roundEndScoreGaugePanels[0].transform.localPosition = new Vector3(0f, onlyPanelTransform.y, onlyPanelTransform.z);
                break;
                case 2:
                    var firstOfTwoPanelTransform = roundEndScoreGaugePanels[0].transform.localPosition;
                    var secondOfTwoPanelTransform = roundEndScoreGaugePanels[1].transform.localPosition;
                    roundEndScoreGaugePanels[0].transform.localPosition = new Vector3(-45f, firstOfTwoPanelTransform.y, firstOfTwoPanelTransform.z);
                    roundEndScoreGaugePanels[1].transform.localPosition = new Vector3(45f, secondOfTwoPanelTransform.y, secondOfTwoPanelTransform.z);
                    break;
                case 3:
                    var firstOfThreePanelTransform = roundEndScoreGaugePanels[0].transform.localPosition;
                    var secondOfThreePanelTransform = roundEndScoreGaugePanels[1].transform.localPosition;
                    var thirdOfThreePanelTransform = roundEndScoreGaugePanels[2].transform.localPosition;
                    roundEndScoreGaugePanels[0].transform.localPosition = new Vector3(-85f, firstOfThreePanelTransform.y, firstOfThreePanelTransform.z);
                    roundEndScoreGaugePanels[1].transform.localPosition = new Vector3(0f, secondOfThreePanelTransform.y, secondOfThreePanelTransform.z);
                    roundEndScoreGaugePanels[2].transform.localPosition = new Vector3(85f, thirdOfThreePanelTransform.y, thirdOfThreePanelTransform.z);
                    break;
                case 4:
                    var firstOfFourPanelTransform = roundEndScoreGaugePanels[0].transform.localPosition;
                    var secondOfFourPanelTransform = roundEndScoreGaugePanels[1].transform.localPosition;
                    var thirdOfFourPanelTransform = roundEndScoreGaugePanels[2].transform.localPosition;
                    var fourthOfFourPanelTransform = roundEndScoreGaugePanels[3].transform.localPosition;
                    roundEndScoreGaugePanels[0].transform.localPosition = new Vector3(-135f, firstOfFourPanelTransform.y, firstOfFourPanelTransform.z);
                    roundEndScoreGaugePanels[1].transform.localPosition = new Vector3(-45f, secondOfFourPanelTransform.y, secondOfFourPanelTransform.z);
                    roundEndScoreGaugePanels[2].transform.localPosition = new Vector3(45f, thirdOfFourPanelTransform.y, thirdOfFourPanelTransform.z);
                    roundEndScoreGaugePanels[3].transform.localPosition = new Vector3(135f, fourthOfFourPanelTransform.y, fourthOfFourPanelTransform.z);
                    break;
            }
        }
        // The enum values are stepped through in declared order.
        for (var action = ScoringAction.Initialise; action <= ScoringAction.CarriedOnTile; action++)
        {
            scoringCategoryTextText.text = string.Empty;
            foreach (PlayerManager player in this.m_ActivePlayers)
            {
                int origScore = player.score;
                Transform playerScoreGaugePanel = roundEndCanvasPanelxform.transform.Find(string.Format("Player{0}ScoreGaugePanel", player.m_PlayerNumber));
                Transform playerScoreGaugeScoreTextxform = playerScoreGaugePanel.transform.Find(string.Format("Player{0}ScoreGaugeScoreText", player.m_PlayerNumber));
                var playerScoreGaugeScoreTextText = playerScoreGaugeScoreTextxform.GetComponent<Text>();
                Transform playerScoreGauge = playerScoreGaugePanel.transform.Find(string.Format("Player{0}ScoreGauge", player.m_PlayerNumber));
                var playerScoreGaugeSlider = playerScoreGauge.GetComponent<Slider>();
                switch (action)
                {
                    case ScoringAction.Initialise:
                        {
                            Transform playerScoreGaugeCaptionxform = playerScoreGaugePanel.transform.Find(string.Format("Player{0}ScoreGaugePlayerText", player.m_PlayerNumber));
                            var playerScoreGaugeCaptionText = playerScoreGaugeCaptionxform.GetComponent<Text>();
                            playerScoreGaugeCaptionText.text = player.m_Instance.name;
                        }

                        playerScoreGaugeScoreTextText.text = player.score.ToString();
                        break;
                    case ScoringAction.RoundWinner:
                        {
                            // ROUND_WINNER_SCORE goes only to the player whose number matches
                            // m_RoundWinner.
                            scoringCategoryTextText.text = string.Format("{0} {1} points", GetScoringActionText(action), Constants.ROUND_WINNER_SCORE);
                            if (this.m_RoundWinner.m_PlayerNumber == player.m_PlayerNumber)
                            {
                                AddScore(player.m_PlayerNumber, Constants.ROUND_WINNER_SCORE);
                            }
                        }
                        break;
                    case ScoringAction.NoCardsPlayed:
                        {
                            scoringCategoryTextText.text = string.Format("{0} {1} points", GetScoringActionText(action), Constants.CARD_PLAYED_SCORE);
                            
                            // Points are CARD_PLAYED_SCORE for each card in the player's current
                            // cards that is flagged used. PlayCardOnClick sets that flag on the
                            // same card objects, which SetPlayerNextCard moved from cards into
                            // retrievedCards.
                            AddScore(player.m_PlayerNumber, player.cards.Where(x=>x.used)
                                .Count() * Constants.CARD_PLAYED_SCORE);
                        }
                        break;
                }
                // Counts up in steps of 10 with 0.03-second pauses. Example: from 20 to 70 it
                // shows 20, 30, up to 70 in six steps; with no gain it shows the old score once.
                for (var i = origScore; i <= player.score; i += 10)
                {
                    playerScoreGaugeSlider.value = i;
                    playerScoreGaugeScoreTextText.text = i.ToString();
                    yield return new WaitForSeconds(0.03f);
                }
            }
            
        }
        scoringCategoryTextText.text = string.Empty;
        // Holds the screen until NextRoundButtonOnClick sets the flag.
        while (!this.nextRoundPressed)
        {
            yield return null;
        }
        ResetPlayerTimers();
        this.nextRoundPressed = false;
    }

    private bool RoundWinCondition()
    {
       return (GetRoundWinner() != null);
    }

    /// <summary>
    /// Returns the first active player, in index order, who has no target card left and stands on
    /// their spawn point. Normally that means every dealt card is complete. In dev mode the filter
    /// matches nothing once any card is complete, so one artifact is enough. Returns null if no
    /// player qualifies.
    /// </summary>
    private PlayerManager GetRoundWinner()
    {
        for (var i = 0; i < this.m_ActivePlayers.Count; i++)
        {
            var cardCount = m_ActivePlayers[i].cards.Where(x => x.complete == true).Count();
            PlayerArtifact card = this.m_ActivePlayers[i].cards.Where(x => !x.complete && (!this.devMode || cardCount == 0)).FirstOrDefault();
            if (card == null && this.m_ActivePlayers[i].atSpawnPoint)
            {
                return this.m_ActivePlayers[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first active player whose win count equals GameOptions.RoundsToWinGame, which
    /// SetGameOptions sets to 2, or null.
    /// </summary>
    private PlayerManager GetGameWinner()
    {
        for (var i = 0; i < this.m_ActivePlayers.Count; i++)
        {
            if (this.m_ActivePlayers[i].m_Wins == GameOptions.RoundsToWinGame)
            {
                return this.m_ActivePlayers[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Builds the round-end headline, where a game win takes precedence over a round win. It also
    /// stores the game winner in m_GameWinner, which NextRound reads right after.
    /// </summary>
    private string EndMessage()
    {
        var message = string.Empty;
        this.m_GameWinner = this.GetGameWinner();
        if (this.m_GameWinner != null)
        {
            message = m_GameWinner.m_ColoredPlayerText + " WINS THE GAME!";
        }
        else if (this.m_RoundWinner != null)
        {
            message = this.m_RoundWinner.m_ColoredPlayerText + " WINS THE ROUND!";
        }
        message += "\n\n";
        return message;
    }

    /// <summary>
    /// For each active player: optionally blanks the score label and clears the retrieved cards,
    /// calls Reset, deals a fresh card list from GameHelper for index i out of the player count,
    /// and shows the first target.
    /// </summary>
    private void ResetAllPlayers(bool resetScore)
    {
        for (var i = 0; i < this.m_ActivePlayers.Count; i++)
        {
            if (resetScore)
            {
                var playerScore = GameObject.FindGameObjectWithTag("Player" + (i + 1) + "Score");
                var playerScoreComp = playerScore.GetComponent<Text>();
                playerScoreComp.text = "-1";
                this.m_ActivePlayers[i].retrievedCards.Clear();
            }
            this.m_ActivePlayers[i].Reset();
            this.m_ActivePlayers[i].cards = this.gameHelper.GetPlayerCards(i,this.m_ActivePlayers.Count);
            // SetPlayerNextCard takes a 1-based number, hence i + 1; with reset left true it
            // completes nothing.
            SetPlayerNextCard(i+1);
        }
    }

    void EnableAllPlayerControl()
    {
        for (var i = 0;i < this.m_ActivePlayers.Count;i++)
        {
            m_ActivePlayers[i].EnableControl();
        }
    }

    /// <summary>
    /// player is the 0-based index into m_ActivePlayers, as in the other Enable and Disable
    /// helpers.
    /// </summary>
    void EnablePlayerControl(int player)
    {
        m_ActivePlayers[player].EnableControl();
    }

    /// <summary>
    /// Enables the Use buttons on this player's artifact labels, then enables the player's cards.
    /// </summary>
    void EnablePlayerCards(int player)
    {
        EnableUseArtifactLabelsAndButtons(player);
        m_ActivePlayers[player].EnableCards();
    }

    void DisableAllPlayerControl()
    {
        for (var i = 0;i < this.m_ActivePlayers.Count;i++)
        {
            m_ActivePlayers[i].DisableControl();
        }
    }

    void DisablePlayerControl(int player)
    {
        m_ActivePlayers[player].DisableControl();
    }

    /// <summary>
    /// Disables the Use buttons on every player's labels, not just this player's.
    /// </summary>
    void DisablePlayerCards(int player)
    {
        DisableUseArtifactLabelsAndButtons();
        m_ActivePlayers[player].DisableCards();
    }

    /// <summary>
    /// Public entry point taking a 0-based index. Besides moving the player it recomputes
    /// atSpawnPoint, which GetRoundWinner checks. Example: a player whose startPosition is 0 counts
    /// as at the spawn only while position is 0.
    /// </summary>
    public void SetPlayerPosition(int player, int position)
    {
        this.m_ActivePlayers[player].SetPlayerPosition(position);
        this.m_ActivePlayers[player].atSpawnPoint = position == this.m_ActivePlayers[player].startPosition;
    }

    /// <summary>
    /// Takes a 1-based player number. With reset false it records the pickup of the current target:
    /// the first incomplete card is completed, a label with a Use button is added to the player's
    /// panel, the card joins retrievedCards, the particles move to the next target and
    /// ARTIFACT_COLLECTION_SCORE is added. In both cases it then shows the next target's name, or
    /// the escape text once the filter finds none.
    /// </summary>
    public void SetPlayerNextCard(int player, bool reset = true)
    {
        PlayerArtifact card = m_ActivePlayers[player - 1].cards.Where(x => !x.complete).FirstOrDefault();
        // Counted before the new card is added, so the first pickup gets label index 0 for layout.
        var totalCards = m_ActivePlayers[player - 1].retrievedCards.Count();
        if (!reset)
        {
            card.complete = true;
            var playerPanel = GameObject.Find("Player" + player + "BG");
            var artifactText = Instantiate(this.artifactLabel, playerPanel.transform);
            GameHelper.SetArtifactLabelSettings(artifactText, player, totalCards, this.m_ActivePlayers[player - 1].m_PlayerColor);
            Text newArtifactLabelText = artifactText.GetComponentInChildren<Text>();
            newArtifactLabelText.text = card.name;
            m_ActivePlayers[player - 1].retrievedCards.Add(card);
            var useButton = artifactText.GetComponentInChildren<Button>();
            // The Use button starts disabled and is enabled by the card-phase helpers.
            useButton.interactable = false;
            // The handler captures this label's text and button, so a click marks exactly this
            // card as used.
            useButton.onClick.AddListener(delegate { this.PlayCardOnClick(newArtifactLabelText.text, player, useButton); });
            DeactivateActiveArtifact();
            ActivatePlayerActiveArtifact(player);
            AddScore(player, Constants.ARTIFACT_COLLECTION_SCORE);
        }
        var cardCount = m_ActivePlayers[player - 1].cards.Where(x => x.complete == true).Count();
        var playerCard = GameObject.FindGameObjectWithTag("Player" + player + "Card");
        var playerCardComp = playerCard.GetComponent<Text>();
        // Uses the same dev-mode filter as GetRoundWinner, so the label switches to the escape
        // text exactly when the win check stops seeing a target.
        PlayerArtifact newCard = m_ActivePlayers[player - 1].cards.Where(x => !x.complete && (!this.devMode || cardCount == 0)).FirstOrDefault();
        if (newCard != null)
        {
            playerCardComp.text = newCard.name;
        }
        else
        {
            playerCardComp.text = Constants.ESCAPE_THE_LABYRINTH;
        }
    }

    /// <summary>
    /// player is 1-based; adds score to the player's total and shows it on the label tagged
    /// Player{n}Score.
    /// </summary>
    private void AddScore(int player, int score)
    {
        var playerScore = GameObject.FindGameObjectWithTag("Player" + player + "Score");
        var playerScoreComp = playerScore.GetComponent<Text>();
        this.m_ActivePlayers[player - 1].score += score;
        playerScoreComp.text = Convert.ToString(this.m_ActivePlayers[player - 1].score);
    }

    /// <summary>
    /// Starts the particles on the player's current target. The artifact object is found by the
    /// card's name, which SpawnTiles gave it. The effect is its sibling named
    /// ActiveArtifactParticles(Clone), as Unity names instances of a prefab called
    /// ActiveArtifactParticles. Does nothing once all cards are complete.
    /// </summary>
    public void ActivatePlayerActiveArtifact(int player)
    {
        PlayerArtifact card = m_ActivePlayers[player - 1].cards.Where(x => !x.complete).FirstOrDefault();
        if (card != null)
        {
            this.activeArtifact = GameObject.Find(card.name);
            Transform activeArtifactParticles = this.activeArtifact.transform.parent.Find("ActiveArtifactParticles(Clone)");
            if (activeArtifactParticles != null)
            {
                ParticleSystem p = activeArtifactParticles.GetComponent<ParticleSystem>();
                if (p != null)
                {
                    p.Play();
                }
            }
        }
    }

    /// <summary>
    /// Stops the particles started for the last target. The reference is kept, so a repeated call
    /// just stops them again.
    /// </summary>
    public void DeactivateActiveArtifact()
    {
        if (this.activeArtifact != null && this.activeArtifact.transform != null & this.activeArtifact.transform.parent != null)
        {
            Transform activeArtifactParticles = this.activeArtifact.transform.parent.Find("ActiveArtifactParticles(Clone)");
            if (activeArtifactParticles != null)
            {
                ParticleSystem p = activeArtifactParticles.GetComponent<ParticleSystem>();
                if (p != null)
                {
                    p.Stop();
                }
            }
        }
    }


    /// <summary>
    /// Handler for an artifact label's Use button. The name goes into usedArtifacts so the Enable
    /// helpers leave this button disabled, and the matching retrieved card is flagged used, which
    /// the round-end scoring counts. The flag is set only when the button has a Text child.
    /// </summary>
    public void PlayCardOnClick(string buttonName, int player, Button useButton)
    {
        this.usedArtifacts.Add(buttonName);
        useButton.interactable = false;
        var text = useButton.GetComponentInChildren<Text>();
        if (text != null)
        {
            text.text = "Used";
            var card = this.m_ActivePlayers[player - 1].retrievedCards.Find(x => x.name == buttonName);
            if (card != null)
            {
                card.used = true;
            }
        }
    }

    /// <summary>
    /// Disables the Use button on every label tagged ArtifactLabel, for all players.
    /// </summary>
    public void DisableUseArtifactLabelsAndButtons()
    {
        var labels = GameObject.FindGameObjectsWithTag("ArtifactLabel");
        foreach (var label in labels)
        {
            var useButton = label.GetComponentInChildren<Button>();
            useButton.interactable = false;
        }
    }

    /// <summary>
    /// Enables the Use button on every label, across all players, whose text is not in
    /// usedArtifacts.
    /// </summary>
    public void EnableUseArtifactLabelsAndButtons()
    {
        var labels = GameObject.FindGameObjectsWithTag("ArtifactLabel");
        foreach (var label in labels)
        {
            var text = label.GetComponentInChildren<Text>();
            if (!this.usedArtifacts.Contains(text.text))
            {
                var useButton = label.GetComponentInChildren<Button>();
                useButton.interactable = true;
            }
        }
    }

    /// <summary>
    /// Same as the overload above, limited to labels parented under the panel of the 0-based
    /// player, Player{player+1}BG.
    /// </summary>
    public void EnableUseArtifactLabelsAndButtons(int player)
    {
        var labels = GameObject.FindGameObjectsWithTag("ArtifactLabel");
        foreach (var label in labels)
        {
            var text = label.GetComponentInChildren<Text>();
            if (!this.usedArtifacts.Contains(text.text) && label.transform.parent.name == String.Format("Player{0}BG", player + 1))
            {
                var useButton = label.GetComponentInChildren<Button>();
                useButton.interactable = true;
            }
        }
    }

    /// <summary>
    /// Shows or hides the status bar. hide takes precedence and also hides both key images.
    /// Otherwise the panel is shown, the key images are turned on when asked but never turned off
    /// here, and an empty text leaves the previous message in place.
    /// </summary>
    public void StatusText(string text, bool hide, bool showKeysImage)
    {
        if (this.statusPanel != null)
        {
            if (hide)
            {
                this.wasdImage.SetActive(false);
                this.cursorKeysImage.SetActive(false);
                statusPanel.SetActive(false);
            }
            else
            {
                this.statusPanel.SetActive(true);
                if (showKeysImage)
                {
                    this.wasdImage.SetActive(true);
                    this.cursorKeysImage.SetActive(true);
                }
                if (!String.IsNullOrEmpty(text))
                {
                    var textAttribute = statusPanel.GetComponentInChildren<Text>();
                    if (textAttribute != null)
                    {
                        textAttribute.text = text;
                    }
                }
            }
        }
    }

}
