// Stand-in for the game engine: UI controls, events, pointer events and text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();

        /// <summary>A copy whose listeners on objects of a copied tree call the copies.</summary>
        internal UnityEventBase Copy(Func<object, object> remap)
        {
            // Every listener goes into the copy, including those added with AddListener. Unity's
            // Instantiate carries only the listeners saved on the object, not ones added at run
            // time.
            var copy = (UnityEventBase)MemberwiseClone();
            copy.calls = calls.Select(d => d.Target is Object o && remap(o) != (object)o
                ? Delegate.CreateDelegate(d.GetType(), remap(o), d.Method) : d).ToList();
            return copy;
        }
    }

    /// <summary>(host) the controls' events.</summary>
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (UnityAction call in calls.ToList()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToList()) call(arg0); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Image : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    /// <summary>(host) a click calls onClick's listeners only while interactable.</summary>
    public class Button : Component
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Component
    {
        bool on = true;
        public bool interactable = true;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        /// <summary>A new value calls onValueChanged, as a click does.</summary>
        public bool isOn
        {
            get { return on; }
            set { if (value == on) return; on = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Component
    {
        float current;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        /// <summary>A new value calls onValueChanged.</summary>
        public float value
        {
            get { return current; }
            // Any value is kept as given. Unity's Slider clamps it to minValue..maxValue and
            // rounds it when wholeNumbers is on.
            set { if (value == current) return; current = value; onValueChanged.Invoke(value); }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }

    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : Component
    {
        public static EventSystem current { get; private set; }
        public EventSystem() { current = this; }

        /// <summary>The UI under the pointer: in a world with no layout, none.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { }
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_Text : Component
    {
        public string text = "";
        public Color color = Color.white;
        public float fontSize = 36;
    }

    public class TMP_InputField : Component
    {
        public string text = "";
    }
}
