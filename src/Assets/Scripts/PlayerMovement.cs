/*
 * Moves a player piece across the board one tile at a time when arrow or WASD keys are pressed.
 * Update asks GameHelper.PlayerCanMoveDirection for the neighbouring tile in the pressed
 * direction. If a tile comes back, Update stores it and sets playerMoving. FixedUpdate then turns
 * the piece to face that way and eases it toward the tile along one axis. On arrival,
 * EndMovePlayer reports the new tile index to the GameController and parents the piece to the
 * tile. PlayerAudio switches between the idle and walking clips as playerMoving changes, and Space
 * or Enter ends the turn.
 */
using Assets.Scripts.Helpers;
using System;
using UnityEngine;

namespace Assets.Scripts
{
    public class PlayerMovement : MonoBehaviour
    {
        public int m_PlayerNumber = 1;
        public float m_Speed = 12f;
        public float m_TurnSpeed = 180f;
        public AudioSource m_MovementAudio;
        public AudioClip m_PlayerIdle;
        public AudioClip m_PlayerWalking;
        public float m_PitchRange = 0.2f;
        public int position;

        /// <summary>
        /// Interpolation fraction for the current move. It is static, so every PlayerMovement
        /// instance shares one value: each piece's FixedUpdate adds to it and each EndMovePlayer
        /// resets it.
        /// </summary>
        private static float t = 0;

        private string m_MovementAxisName;
        private string m_TurnAxisName;
        private float m_MovementInputValue;
        private float m_TurnInputValue;
        private float m_OriginalPitch;
        /// <summary>
        /// True from the frame a target tile is found until EndMovePlayer runs; while it is set,
        /// key presses start no new move and the walking clip is chosen.
        /// </summary>
        private bool playerMoving;
        private Direction playerMovingDirection;
        /// <summary>
        /// Target tile of the current move as returned by GameHelper; EndMovePlayer expects it to
        /// carry a TileController.
        /// </summary>
        private GameObject adjacentTile;
        private GameController gameController;

        private void Awake()
        {

        }

        private void OnEnable()
        {
            m_MovementInputValue = 0f;
            m_TurnInputValue = 0f;
        }

        private void OnDisable()
        {

        }


        private void Start()
        {
            // Axis names from Unity's default Input Manager settings.
            m_MovementAxisName = "Vertical";
            m_TurnAxisName = "Horizontal";
            if (m_MovementAudio != null)
            {
                m_OriginalPitch = m_MovementAudio.pitch;
            }

            //Identify gameController GameObject and retrieve its script component
            GameObject gameControllerObject = GameObject.FindWithTag("GameController");

            if (gameControllerObject != null)
            {
                gameController = gameControllerObject.GetComponent<GameController>();
            }
        }

        private void Update()
        {
            m_MovementInputValue = Input.GetAxis(m_MovementAxisName);
            m_TurnInputValue = Input.GetAxis(m_TurnAxisName);

            PlayerAudio();
                                  
            // Directions are checked West, East, North, South in that order. If several keys are
            // held, the first one with a reachable neighbour sets playerMoving and the later
            // checks skip that frame. GetKey rather than GetKeyDown means a held key chains moves:
            // the next one starts as soon as the last ends.
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            {
                if (!playerMoving)
                {
                    adjacentTile = GameHelper.PlayerCanMoveDirection(this.position, Direction.West);
                    
                    if (adjacentTile != null)
                    {
                        playerMoving = true;
                        playerMovingDirection = Direction.West;
                    }
                }
            }

            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            {
                if (!playerMoving)
                {
                    adjacentTile = GameHelper.PlayerCanMoveDirection(this.position, Direction.East);
                    
                    if (adjacentTile != null)
                    {
                        playerMoving = true;
                        playerMovingDirection = Direction.East;
                    }
                }
            }

            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            {
                if (!playerMoving)
                {
                    adjacentTile = GameHelper.PlayerCanMoveDirection(this.position, Direction.North);

                    if (adjacentTile != null)
                    {
                        playerMoving = true;
                        playerMovingDirection = Direction.North;
                    }
                }
            }

            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            {
                if (!playerMoving)
                {
                    adjacentTile = GameHelper.PlayerCanMoveDirection(this.position, Direction.South);

                    if (adjacentTile != null)
                    {
                        playerMoving = true;
                        playerMovingDirection = Direction.South;
                    }
                }
            }

            //End player turn
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
            {
                // GetKeyDown is true only on the frame the key goes down, so holding Space sets
                // the flag once per press.
                gameController.playerMoved = true;
            }
        }

        /// <summary>
        /// A clip is swapped only when the current clip belongs to the other state, so it starts
        /// once per change instead of restarting every frame. If the source holds some other clip,
        /// neither branch fires.
        /// </summary>
        private void PlayerAudio()
        {
            //Ensire the audio is playing
            if (m_MovementAudio != null)
            {
                //If player is moving we want player movement sound
                if (playerMoving)
                {
                    //If the walking sound is not playing start it playing
                    if (m_MovementAudio.clip == m_PlayerIdle)
                    {
                        //Change pitch a small amount so player doesn't sound robotic
                        m_MovementAudio.clip = m_PlayerWalking;
                        // The pitch is drawn around the pitch captured in Start: with 1 and a
                        // range of 0.2 it falls anywhere from 0.8 to 1.2.
                        m_MovementAudio.pitch = UnityEngine.Random.Range(m_OriginalPitch - m_PitchRange, m_OriginalPitch + m_PitchRange);
                        m_MovementAudio.Play();
                    }
                }
                else
                {
                    //If the idle sound not playing start it playing
                    if (m_MovementAudio.clip == m_PlayerWalking)
                    {
                        m_MovementAudio.clip = m_PlayerIdle;
                        m_MovementAudio.pitch = UnityEngine.Random.Range(m_OriginalPitch - m_PitchRange, m_OriginalPitch + m_PitchRange);
                        m_MovementAudio.Play();
                    }
                }
            }
        }                      

        /// <summary>
        /// Each fixed step changes one coordinate only, x for West and East or z for North and
        /// South, so the piece travels along a straight grid line and keeps its height.
        /// </summary>
        private void FixedUpdate()
        {
            //If playerMoving is true then animate player move from current tile to target
            if (playerMoving)
            {
                //Rotate player accoringly
                if (playerMovingDirection == Direction.West && adjacentTile != null)
                {
                    // The yaw faces the piece along its direction of travel: North is 0 degrees
                    // (toward +z), East 90, South 180, West 270.
                    transform.rotation = Quaternion.Euler(0, 270, 0);
                    transform.position = new Vector3(Mathf.Lerp(transform.position.x, adjacentTile.transform.position.x, t),
                                                      transform.position.y,
                                                      transform.position.z);
                }

                if (playerMovingDirection == Direction.East && adjacentTile != null)
                {
                    transform.rotation = Quaternion.Euler(0, 90, 0);
                    transform.position = new Vector3(Mathf.Lerp(transform.position.x, adjacentTile.transform.position.x, t),
                                                      transform.position.y,
                                                      transform.position.z);
                }

                if (playerMovingDirection == Direction.South && adjacentTile != null)
                {
                    transform.rotation = Quaternion.Euler(0, 180, 0);
                    transform.position = new Vector3(transform.position.x,
                                                      transform.position.y,
                                                      Mathf.Lerp(transform.position.z, adjacentTile.transform.position.z, t));

                }

                if (playerMovingDirection == Direction.North && adjacentTile != null)
                {
                    transform.rotation = Quaternion.Euler(0, 0, 0);
                    transform.position = new Vector3(transform.position.x,
                                                      transform.position.y,
                                                      Mathf.Lerp(transform.position.z, adjacentTile.transform.position.z, t));

                }


                // Lerp starts from the current position, so each step covers a fraction t of the
                // gap that remains, and t keeps growing. Inside FixedUpdate, Time.deltaTime is the
                // fixed step; at 0.02 s, t rises by 0.01 per step, covering 1% of the gap, then
                // 2%, and so on. Once t reaches 1 after 100 steps, Lerp clamps it and puts the
                // piece exactly on the target.
                t += 0.5f * Time.deltaTime;

                if (playerMovingDirection == Direction.North || playerMovingDirection == Direction.South)
                {
                    if (adjacentTile != null)
                    {
                        // The easing approaches the target gradually, so arrival is tested on
                        // values rounded to two decimals: 3.996 and 4.0 both round to 4.00 and
                        // count as arrived.
                        if (Math.Round(transform.position.z, 2) == Math.Round(adjacentTile.transform.position.z, 2))
                        {
                            EndMovePlayer();                                                       
                        }
                    }
                }

                if (playerMovingDirection == Direction.West || playerMovingDirection == Direction.East)
                {
                    if (adjacentTile != null)
                    {
                        if (Math.Round(transform.position.x, 2) == Math.Round(adjacentTile.transform.position.x, 2))
                        {
                            EndMovePlayer();
                            
                        }
                    }
                }
            }           
        }

        /// <summary>
        /// Clears the move state and resets the shared t so the next move eases from zero. It then
        /// reports the target tile's index and makes the piece a child of that tile, so the piece
        /// is carried along whenever the tile itself moves.
        /// </summary>
        private void EndMovePlayer()
        {
            playerMoving = false;
            t = 0;

            TileController newTileController = adjacentTile.GetComponent<TileController>();
            // Player numbers start at 1 while SetPlayerPosition takes a zero-based slot, so player
            // 1 writes slot 0.
            gameController.SetPlayerPosition(m_PlayerNumber - 1, newTileController.position);

            //Unity hack to get player
            gameObject.transform.parent = adjacentTile.transform;            
        }

        /// <summary>
        /// Looks up a TileController by type name on the player's own GameObject and, when one is
        /// found, reports its index for this player. With no such component the cast gives null and
        /// nothing is reported.
        /// </summary>
        private void GetTilePosition()
        {
            MonoBehaviour scriptMB = (MonoBehaviour)gameObject.GetComponent(typeof(TileController).ToString());

            TileController tc = (TileController)scriptMB;

            if (tc != null)
            {
                gameController.SetPlayerPosition(m_PlayerNumber - 1, tc.position);
            }
        }
    }
}
