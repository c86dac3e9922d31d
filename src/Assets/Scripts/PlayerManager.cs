using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// One player slot: its piece, colour, round state and cards, and switches for the piece's
    /// controls, cards and spotlight.
    /// </summary>
    [Serializable]
    public class PlayerManager
    {
        public GameObject playerPrefab;
        public GameObject m_SpawnPoint;
        public GameObject m_Instance;
        public int m_PlayerNumber;
        public Color m_PlayerColor;
        public string m_ColoredPlayerText;
        public int m_Wins;
        public bool enabled = true;
        public int position;
        public int startPosition;
        public bool atSpawnPoint;
        public int score;
        public List<PlayerArtifact> cards = new List<PlayerArtifact>();
        public List<PlayerArtifact> retrievedCards = new List<PlayerArtifact>();
        public TimeSpan roundTime;

        private PlayerMovement m_Movement;
        private CardController m_Cards;
        private Light m_Spotlight;

        /// <summary>
        /// Called once the piece is spawned and position holds the spawn's index.
        /// </summary>
        public void Setup()
        {
            this.m_Movement = this.m_Instance.GetComponent<PlayerMovement>();
            this.m_Cards = this.m_Instance.GetComponent<CardController>();
            this.m_Spotlight = this.m_Instance.GetComponentInChildren<Light>();

            this.m_Movement.m_PlayerNumber = this.m_PlayerNumber;
            this.startPosition = this.position;
            this.m_Movement.position = this.position;
            // Rides its spawn tile from the start, keeping its world position.
            this.m_Instance.transform.parent = this.m_SpawnPoint.transform;

            var c = this.m_PlayerColor;
            this.m_ColoredPlayerText = string.Format("<color=#{0:X2}{1:X2}{2:X2}>{3}</color>",
                (int)Math.Round(c.r * 255), (int)Math.Round(c.g * 255), (int)Math.Round(c.b * 255), this.m_Instance.name);

            this.m_Cards.enabled = false;
            this.m_Spotlight.enabled = false;
        }

        /// <summary>
        /// Parents the piece to its spawn tile at y 0.4, so it is off any tile that gets destroyed.
        /// </summary>
        public void SetInitialPosition()
        {
            var spawn = this.m_SpawnPoint.transform;
            this.m_Instance.transform.parent = spawn;
            this.m_Instance.transform.position = new Vector3(spawn.position.x, 0.4f, spawn.position.z);
            this.position = this.startPosition;
            this.m_Movement.position = this.startPosition;
        }

        /// <summary>
        /// A new round starts on the spawn. The new cards dealt next keep the round from ending at
        /// once.
        /// </summary>
        public void Reset()
        {
            this.SetInitialPosition();
            this.atSpawnPoint = true;
        }

        public void SetPlayerPosition(int position)
        {
            this.position = position;
            this.m_Movement.position = position;
        }

        public void EnableControl()
        {
            this.m_Movement.enabled = true;
        }

        public void DisableControl()
        {
            this.m_Movement.enabled = false;
        }

        public void EnableCards()
        {
            this.m_Cards.enabled = true;
        }

        public void DisableCards()
        {
            this.m_Cards.enabled = false;
        }

        public void EnableSpotlight()
        {
            this.m_Spotlight.enabled = true;
        }

        public void DisableSpotlight()
        {
            this.m_Spotlight.enabled = false;
        }
    }
}
