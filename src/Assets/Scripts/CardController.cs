/*
 * Sets the GameController's cardsPlayed flag when Space or Return is pressed. Start has to find
 * the GameController by its tag first.
 */
using UnityEngine;

namespace Assets.Scripts
{

    public class CardController : MonoBehaviour
    {
        GameController gameController;

        // Start is called before the first frame update
        void Start()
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

        // Update is called once per frame
        void Update()
        {
            // GetKeyDown is true only in the frame of the press, and nothing here sets the flag
            // back to false.
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
            {
                gameController.cardsPlayed = true;
            }
        }
    }
}
