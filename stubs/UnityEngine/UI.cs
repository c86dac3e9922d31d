// Plain stand-in for the Unity engine's UI, events and event system (not Unity's code): the members
// the game's scripts use. Nothing is drawn; the mouse hits no UI in this stand-in.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
    }

    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        public ColorBlock colors;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        public bool isOn = true;
    }

    public class Slider : Selectable
    {
        public float value;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke() => new List<UnityAction>(listeners).ForEach(x => x());
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; internal set; }

        private void Awake()
        {
            current = this;
        }

        /// <summary>
        /// Empty here, so nothing is ever hit; Unity fills the list with every raycaster's sorted
        /// hits.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
        }

        /// <summary>
        /// Always false here; Unity checks whether the pointer is over an object a raycaster hits.
        /// </summary>
        public bool IsPointerOverGameObject() => false;
    }

    public class PointerEventData
    {
        public Vector3 position;

        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
