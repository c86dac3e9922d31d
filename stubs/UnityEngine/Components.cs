// Plain stand-in for the Unity engine (not Unity's code): the components the game's scripts use.
// No picture or sound is made; each keeps the state its callers read.
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Looks straight down: a screen point maps to the point of the board under it, at the scale
    /// the orthographic size gives, and back.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(x => x.enabled && x.CompareTag("MainCamera"));

        private float UnitsPerPixel => 2 * orthographicSize / Screen.height;

        public Ray ScreenPointToRay(Vector3 position)
        {
            var camera = transform.position;
            var point = new Vector3(camera.x + (position.x - Screen.width / 2f) * UnitsPerPixel, camera.y, camera.z + (position.y - Screen.height / 2f) * UnitsPerPixel);
            return new Ray(point, Vector3.down);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var camera = transform.position;
            return new Vector3((position.x - camera.x) / UnitsPerPixel + Screen.width / 2f, (position.z - camera.z) / UnitsPerPixel + Screen.height / 2f, camera.y - position.y);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
    }

    /// <summary>
    /// A box of the given size centred on its object, scaled with it.
    /// </summary>
    public class Collider : Component
    {
        public Vector3 size = Vector3.one;

        public Bounds bounds
        {
            get
            {
                var scaled = Vector3.Scale(size, transform.lossyScale);
                return new Bounds(transform.position, new Vector3(System.Math.Abs(scaled.x), System.Math.Abs(scaled.y), System.Math.Abs(scaled.z)));
            }
        }
    }

    /// <summary>
    /// A rectangle in the object's x and y, centred on it.
    /// </summary>
    public class BoxCollider2D : Component
    {
        public Vector3 size = Vector3.one;

        public Bounds bounds
        {
            get
            {
                var position = transform.position;
                return new Bounds(new Vector3(position.x, position.y, 0), Vector3.Scale(new Vector3(size.x, size.y, 0), transform.lossyScale));
            }
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float time;
        public float pitch = 1f;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class Light : Behaviour
    {
    }
}
