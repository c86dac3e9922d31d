/*
 * While gamePlaying is true, the mouse wheel zooms the camera. It moves the camera along world y
 * and z and tilts it about its x axis, within limits on the tilt. Dragging with the middle mouse
 * button pans the camera across world x and z in LateUpdate.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public float speed;
    public float dragSpeed = 2f;
    public float zoomStepY = 10f;

    GameController gameController;

    private Vector3 dragOrigin;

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
        if (gameController.gamePlaying)
        {
            // This is the quaternion's x component, not an angle in degrees. The 0.438 and 0.688
            // limits compare against it.
            float rotationX = transform.rotation.x;
            Vector3 currentPosition = transform.position;

            if (Input.GetAxis("Mouse ScrollWheel") < 0f && rotationX > (0.438f))
            {
                float scroll = Input.GetAxis("Mouse ScrollWheel");
                // With scroll -0.1 and zoomStepY 10, the camera rises 1 unit and moves back 1 unit
                // in z, then tilts by scroll times speed degrees.
                transform.Translate(0, -scroll * zoomStepY, scroll * zoomStepY, Space.World);
                transform.Rotate(new Vector3(scroll * speed, 0, 0));
            }

            if (Input.GetAxis("Mouse ScrollWheel") > 0f && rotationX < (0.688f))
            {
                float scroll = Input.GetAxis("Mouse ScrollWheel");
                transform.Translate(0, -scroll * zoomStepY, scroll * zoomStepY, Space.World);
                transform.Rotate(new Vector3(scroll * speed, 0, 0));
            }
        }
    }

    // Called after the update function inside a single frame.
    private void LateUpdate()
    {
        if (gameController.gamePlaying)
        {
            if (Input.GetMouseButtonDown(2))
            {
                // The origin is recorded only in the press frame. Later frames measure from it,
                // not from the previous frame, so the camera keeps panning while the button is
                // held still, and it pans faster the farther the mouse is from the press point.
                dragOrigin = Input.mousePosition;
            }
            else if (Input.GetMouseButton(2))
            {
                Vector3 pos = Camera.main.ScreenToViewportPoint(Input.mousePosition - dragOrigin);
                // Viewport y drives world z, and the camera's height stays the same.
                Vector3 move = new Vector3(pos.x * dragSpeed, 0, pos.y * dragSpeed);

                transform.Translate(move, Space.World);
            }
        }
    }
}
