// Plain stand-in for the Unity engine (not Unity's code): objects, components, the transform
// hierarchy, cloning and destroying, written from what the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// As in the engine, a destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            var aNull = (object)a == null || a.destroyed;
            var bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => Host.pendingDestroy.Add(obj);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var clone = Clone(original, out var root);
            root.transform.position = position;
            root.transform.rotation = rotation;
            root.transform.parent = parent;
            Host.Activate(root);
            return clone;
        }

        /// <summary>
        /// The original's position, rotation and scale become the clone's local ones under parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var clone = Clone(original, out var root);
            root.transform.SetParent(parent);
            Host.Activate(root);
            return clone;
        }

        /// <summary>
        /// Components on active objects of the scene, in the order the objects were made.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Host.SceneObjects().Where(x => x.activeInHierarchy).SelectMany(x => x.components.OfType<T>()).ToArray();
        }

        /// <summary>
        /// Copies the whole hierarchy of original's GameObject and each component's fields; references
        /// into the copied hierarchy point at the copies, and events start with no listeners.
        /// </summary>
        private static T Clone<T>(T original, out GameObject root) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            root = CopyObject(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
            {
                if (pair.Value is Component copy && !(copy is Transform))
                {
                    for (var type = copy.GetType(); type != typeof(Object); type = type.BaseType)
                    {
                        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            var value = field.GetValue(copy);
                            if (value is Object o && map.TryGetValue(o, out var mapped))
                            {
                                field.SetValue(copy, mapped);
                            }
                            else if (value is UnityEvent)
                            {
                                // Every event field gets a fresh, empty event, so listeners set up
                                // in the inspector are lost as well, whereas Unity's copy keeps
                                // persistent listeners and drops only those added at run time.
                                field.SetValue(copy, new UnityEvent());
                            }
                        }
                    }
                }
            }
            return (T)map[original];
        }

        private static GameObject CopyObject(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelf = source.activeSelf;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if (source.transform is RectTransform rect)
            {
                ((RectTransform)copy.transform).rect = rect.rect;
            }
            foreach (var component in source.components.Where(x => !(x is Transform)))
            {
                // Every field is copied as it stands, private and unserialized ones included, and
                // a list or array field stays shared with the original; Unity's Instantiate copies
                // only serialized fields and gives each copied collection its own contents.
                var clone = (Component)component.MemberwiseClone();
                clone.destroyed = false;
                clone.id = ++nextId;
                if (clone is Behaviour behaviour)
                {
                    behaviour.awoken = false;
                    behaviour.started = false;
                }
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (var child in source.transform.children)
            {
                CopyObject(child.gameObject, map).transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool prefab;
        private bool active = true;

        /// <summary>
        /// Any string is accepted as a tag here, and FindWithTag simply gives null for an unknown
        /// one, whereas Unity throws when a tag that is not defined in the project is assigned or
        /// searched for.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        /// <summary>
        /// Pass typeof(RectTransform) to give a UI object a RectTransform.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Host.objects.Add(this);
            foreach (var type in components.Where(x => !typeof(Transform).IsAssignableFrom(x)))
            {
                AddComponent(type);
            }
        }

        /// <summary>
        /// An object that is not part of the scene: never found, never run. Objects parented under it
        /// belong to it; Instantiate makes scene copies.
        /// </summary>
        public static GameObject CreatePrefab(string name)
        {
            return new GameObject(name) { prefab = true };
        }

        public Transform transform { get; }

        public bool activeSelf
        {
            get => active;
            internal set => active = value;
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!active || destroyed)
                {
                    return false;
                }
                return transform.parent == null ? !prefab : transform.parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (value == active)
            {
                return;
            }
            var was = activeInHierarchy;
            active = value;
            if (value && !was && activeInHierarchy)
            {
                Host.Activate(this);
            }
            else if (!value && was)
            {
                Host.Deactivate(this);
            }
        }

        /// <summary>
        /// Each name is compared as one whole string, here and in Transform.Find, whereas Unity
        /// reads '/' as a path separator and walks down the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Host.SceneObjects().FirstOrDefault(x => x.name == name && x.activeInHierarchy);
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) => Host.SceneObjects().Where(x => x.tag == tag && x.activeInHierarchy).ToArray();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.m_Type) == null)
                {
                    AddComponent(require.m_Type);
                }
            }
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy && component is Behaviour behaviour)
            {
                Host.Wake(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(x => type.IsInstanceOfType(x));
        public Component GetComponent(string type) => components.FirstOrDefault(x => x.GetType().Name == type || x.GetType().FullName == type);
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// Self first, then the children depth-first; inactive objects are skipped.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            void Walk(GameObject gameObject)
            {
                if (gameObject.activeInHierarchy)
                {
                    found.AddRange(gameObject.components.OfType<T>());
                    gameObject.transform.children.ForEach(x => Walk(x.gameObject));
                }
            }
            Walk(this);
            return found.ToArray();
        }

        public bool CompareTag(string tag) => this.tag == tag;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public bool CompareTag(string tag) => gameObject.tag == tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        private Quaternion local = Quaternion.identity;

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// A zero quaternion acts as no turn.
        /// </summary>
        public Quaternion localRotation
        {
            get => local;
            set => local = value.IsZero ? Quaternion.identity : value;
        }

        /// <summary>
        /// Setting it keeps the world position and rotation.
        /// </summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                var worldPosition = position;
                var worldRotation = rotation;
                SetParent(value);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        internal void SetParent(Transform value)
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null || value.IsZero ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        internal Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        internal Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            var scale = lossyScale;
            var local = Quaternion.Inverse(rotation) * (point - position);
            return new Vector3(scale.x == 0 ? 0 : local.x / scale.x, scale.y == 0 ? 0 : local.y / scale.y, scale.z == 0 ? 0 : local.z / scale.z);
        }

        /// <summary>
        /// A direct child by name, active or not.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(x => x.name == name);

        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position = position + (relativeTo == Space.World ? translation : rotation * translation);
        }

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    }

    public class RectTransform : Transform
    {
        public Rect rect;
    }

    public class Behaviour : Component
    {
        internal bool awoken;
        internal bool started;
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (value == isEnabled)
                {
                    return;
                }
                isEnabled = value;
                if (gameObject.activeInHierarchy)
                {
                    Host.Send(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the routine at once up to its first yield.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine, owner = this };
            Host.coroutines.Add(coroutine);
            Host.Step(coroutine);
            return coroutine;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal Coroutine waitingFor;
        internal float wakeTime;
        internal int lastFrame = -1;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type;

        public RequireComponent(Type requiredComponent)
        {
            m_Type = requiredComponent;
        }
    }
}
