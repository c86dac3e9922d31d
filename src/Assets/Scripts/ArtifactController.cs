/*
 * Lets a player collect this artifact by walking into its trigger once the GameController reports
 * a tile has been placed. The player counts only if the artifact matches their first card that is
 * not yet complete. On a match it plays the retrieval sound and starts the evaporate particle
 * effect found under the tile's parent. It then removes the tile's label text, hides this object
 * and asks the GameController to move that player to their next card. Start has to find the
 * tag-located GameController before any trigger fires.
 */
using Assets.Scripts.Helpers;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts
{
    public class ArtifactController : MonoBehaviour
    {
        public Artifact artifact;
        public AudioSource tileSource;
        public AudioClip artifactRetrieved;

        private GameController gameController;

        // Start is called before the first frame update.
        private void Start()
        {
            GameObject gameObject = GameObject.FindWithTag("GameController");
            if (gameObject != null)
            {
                gameController = gameObject.GetComponent<GameController>();
            }
            if (gameController == null)
            {
                Debug.Log("Cannot find 'GameController' script");
            }
        }

        // Update is called once per frame.
        private void Update()
        {

        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player") && gameController.tilePlaced)
            {
                var player = other.gameObject;
                var pm = player.GetComponent<PlayerMovement>();
                // m_PlayerNumber is 1-based, so player 1 reads index 0. Only the earliest
                // incomplete card counts, so artifacts are collected in card order. FirstOrDefault
                // gives null once every card is complete.
                var playerArtifact = gameController.m_ActivePlayers[pm.m_PlayerNumber - 1].cards.Where(x => !x.complete).FirstOrDefault();

                if (playerArtifact != null && playerArtifact.name == artifact.name)
                {
                    // The effect is found by the name Unity gives an instantiated copy of the
                    // evaporate prefab.
                    var evaporateEffect = base.gameObject.transform.parent.Find(gameController.evaporate.name + "(Clone)");
                    var artifactNameText = base.gameObject.transform.parent.GetComponentInChildren<TextMesh>();

                    tileSource.clip = artifactRetrieved;
                    // Playback starts 0.3 seconds into the clip.
                    tileSource.time = 0.3f;
                    tileSource.Play();

                    if (evaporateEffect != null)
                    {
                        var particles = evaporateEffect.GetComponent<ParticleSystem>();
                        if (particles != null)
                        {
                            // Detaching the effect from the tile's parent lets its particles play
                            // outside that hierarchy.
                            evaporateEffect.gameObject.transform.parent = null;
                            particles.Play();
                        }
                    }

                    if (artifactNameText != null)
                    {
                        Destroy(artifactNameText);
                    }

                    base.gameObject.SetActive(false);
                    gameController.SetPlayerNextCard(pm.m_PlayerNumber, false);
                }
            }
        }
    }
}
