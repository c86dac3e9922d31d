/*
 * Drives one board tile. The rotation property snaps to 0, 90, 180 or 270 and rewrites the four
 * open-side flags inherited from TileBase to match the tile's type. While this tile has the
 * Placement role and the GameController has not set tilePlaced, Update turns it a quarter on each
 * right click and animates the turn. During the same phase, FixedUpdate moves the tile under the
 * mouse pointer. Both rely on gameController, which Start finds by tag.
 */
using Assets.Scripts.Helpers;
using Assets.Scripts.Tiles;
using UnityEngine;

public class TileController : TileBase
{
    public Camera screenCamera;
    public float rotationSpeed;
    public bool rotating;
  
    private int rotationY;
    private bool rotationStarted;
    private float rotationFinish;
    private Quaternion qTo;
    private float _rotation;
    
    private GameController gameController;

    /// <summary>
    /// Setting rotation is where the open flags get rewritten. Values above 270 wrap to 0, so
    /// repeated +90 steps cycle 0, 90, 180, 270, 0, and any other angle falls into each type's
    /// default branch. Spawn and Crossroads tiles keep their flags unchanged.
    /// </summary>
    public float rotation
    {
        get
        {
            return _rotation;
        }
        set {
            if (value > 270)
            {
                value = 0;
            }

            _rotation = value;

            switch (type)
            {
                // A straight path runs North to South at 90 or 270 and East to West otherwise.
                case TileType.Path:
                    {
                        if (rotation == 90 || rotation == 270)
                        {
                            EastOpen = false;
                            WestOpen = false;
                            SouthOpen = true;
                            NorthOpen = true;                             
                        }
                        else
                        {
                            EastOpen = true;
                            WestOpen = true;
                            SouthOpen = false;
                            NorthOpen = false;                            
                        }
                    }
                    break;
                // Three sides are open and the closed one follows the angle: 0 closes North, 90
                // East, 180 South, 270 West.
                case TileType.TJunction:
                    {
                        if (rotation == 90)
                        {
                            EastOpen = false;
                            WestOpen = true;
                            SouthOpen = true;
                            NorthOpen = true; 
                        }
                        else if (rotation == 180)
                        {
                            EastOpen = true;
                            WestOpen = true;
                            SouthOpen = false;
                            NorthOpen = true;                             
                        }
                        else if (rotation == 270)
                        {
                            EastOpen = true;
                            WestOpen = false;
                            SouthOpen = true;
                            NorthOpen = true;                            
                        }
                        else
                        {
                            EastOpen = true;
                            WestOpen = true;
                            SouthOpen = true;
                            NorthOpen = false;                                                                                    
                        }
                    }
                    break;
                // Two adjacent sides are open: 0 opens West and South, 90 West and North, 180 East
                // and North, 270 East and South.
                case TileType.Turn:
                    {
                        if (rotation == 90)
                        {
                            EastOpen = false;
                            WestOpen = true;
                            SouthOpen = false;
                            NorthOpen = true;
                        }
                        else if (rotation == 180)
                        {
                            EastOpen = true;
                            WestOpen = false;
                            SouthOpen = false;
                            NorthOpen = true;
                        }
                        else if (rotation == 270)
                        {
                            EastOpen = true;
                            WestOpen = false;
                            SouthOpen = true;
                            NorthOpen = false;
                        }
                        else
                        {
                            EastOpen = false;
                            WestOpen = true;
                            SouthOpen = true;
                            NorthOpen = false;
                        }
                    }
                    break;
            }
        }
    }    

    void Start()
    {
        // Starting from identity gives Update's arrival check a defined goal before the first
        // spin.
        qTo = Quaternion.identity;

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
        // Only the tile waiting to be placed reacts, and only until the controller sets
        // tilePlaced.
        if (role == TileRole.Placement && !gameController.tilePlaced)
        {
            if (Input.GetButtonUp("Fire2"))
            {
                // The flags update at once through the setter, while qTo holds the target for the
                // animation. Going from 270, adding 90 gives 360, which the setter stores as 0.
                rotation = rotation + 90;
                qTo = Quaternion.Euler(0, rotation, 0);
                rotating = true;
            }

            //Animate tile rotation
            if (rotating)
            {
                // RotateTowards turns at most rotationSpeed degrees per second, so a quarter turn
                // at a speed of 180 takes half a second.
                transform.rotation = Quaternion.RotateTowards(transform.rotation, qTo, rotationSpeed * Time.deltaTime);
            }

            // Unity compares quaternions approximately, so the animation ends once the tile is
            // effectively at qTo.
            if (transform.rotation == qTo)
            {
                rotating = false;
            }
        }
    }

    void FixedUpdate()
    {

        // The placement tile follows the mouse: a ray from the main camera through the pointer
        // meets a horizontal plane at y = 0.4, and the tile moves to the hit point. If the ray
        // misses the plane, because it is parallel or the plane is behind the camera, Raycast
        // returns false and the tile stays where it is.
        if (role == TileRole.Placement && !gameController.tilePlaced)
        {
            //Find mouse pos on GameObject plane
            Vector3 mousePosition = Input.mousePosition;

            //Dummy plane with normal
            Plane plane = new Plane(Vector3.up, new Vector3(0, 0.4f, 0));

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            float rayDistance;

            if (plane.Raycast(ray, out rayDistance))
            {
                transform.position = ray.GetPoint(rayDistance);
            }
        }
    }
}
