/*
 * Marks a point where the placement tile can enter the board. When a collider tagged Placement
 * enters this trigger, and this object's name differs from the controller's lastEntryPoint, the
 * object becomes the controller's entryPoint and is highlighted. When that collider leaves, both
 * are undone.
 */
using Assets.Scripts.Helpers;
using UnityEngine;
public class TileEntryController : MonoBehaviour
{
    private GameController gameController; 

    void Start()
    {
        //Identify gameController GameObject and retrieve its script component
        GameObject gameControllerObject = GameObject.FindWithTag("GameController");

        if (gameControllerObject != null)
        {
            gameController = gameControllerObject.GetComponent<GameController>();
        }

        if (gameController == null)
        {
            Debug.Log("Cannot find 'GameController' script");
        }
    }

    void Update()
    {
        
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(Constants.PLACEMENT_TILE) && name != gameController.lastEntryPoint)
        {
            gameController.entryPoint = gameObject;
            // To highlight, the height grows to 3 and the object moves to the Outline layer;
            // OnTriggerExit restores a height of 0.4 and the Default layer.
            transform.localScale = new Vector3(0.1428f, 3, 0.1428f);
            gameObject.layer = LayerMask.NameToLayer("Outline");
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag(Constants.PLACEMENT_TILE) && name != gameController.lastEntryPoint)
        {
            gameObject.transform.localScale = new Vector3(0.1428f, 0.4f, 0.1428f);
            gameController.entryPoint = null;

            gameObject.layer = LayerMask.NameToLayer("Default");
        }
    }
}
