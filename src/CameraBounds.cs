/*
 * Clamps the linked camera after each frame's movement so its view stays inside this object's 2D
 * box collider. The collider's x range limits camera x, and its y range limits camera z.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class CameraBounds : MonoBehaviour
{
    public Camera linkedCamera;
    public float yOffset;

    BoxCollider2D boxCollider;

    // Start is called before the first frame update
    void Start()
    {
        boxCollider = GetComponent<BoxCollider2D>();
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void LateUpdate()
    {
        float cameraVerticalExtent = linkedCamera.orthographicSize;
        // The horizontal extent scales with aspect ratio: orthographicSize 5 at 1920x1080 gives
        // about 8.89.
        float cameraHorizontalExtent = cameraVerticalExtent * Screen.width / Screen.height;
        Vector3 camPos = linkedCamera.transform.position;
        Bounds bounds = boxCollider.bounds;

        // Each limit is pulled inward by the camera's half-extent, and the z limits are shifted by
        // yOffset.
        linkedCamera.transform.position = new Vector3(Mathf.Clamp(camPos.x, bounds.min.x + cameraHorizontalExtent, bounds.max.x - cameraHorizontalExtent),
            camPos.y,
            Mathf.Clamp(camPos.z,  bounds.min.y + cameraVerticalExtent + yOffset, bounds.max.y - cameraVerticalExtent + yOffset)
        );
    }
}
