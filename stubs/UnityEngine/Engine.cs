// Stand-in for the Unity engine (assembly UnityEngine). It is not Unity: it holds only the members
// that the mod and the other stand-ins call, and the host drives its input and clock.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Backspace, Tab, Return, Escape, Space, Comma, Period,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, Home, End, PageUp, PageDown, KeypadEnter,
        F1, F2, F3, F4, F5, F6, F7,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    /// <summary>The keyboard as the host sets it for the current frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        /// <summary>The host's side: the keys held during this frame and those that went down on it.</summary>
        public static void SetFrame(IEnumerable<KeyCode> heldKeys, IEnumerable<KeyCode> pressedKeys)
        {
            held.Clear();
            pressed.Clear();
            held.UnionWith(heldKeys);
            pressed.UnionWith(pressedKeys);
            held.UnionWith(pressed);
        }
    }

    /// <summary>A clock that moves only when the host runs a frame.</summary>
    public static class Time
    {
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float deltaTime { get; private set; }

        public static void Advance(float seconds)
        {
            frameCount++;
            deltaTime = seconds;
            realtimeSinceStartup += seconds;
        }
    }

    public static class Application
    {
        public static string dataPath { get; set; } = "";
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    /// <summary>Immediate-mode drawing, reduced to remembering the last label drawn in a frame.</summary>
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        public static string LastLabel { get; private set; }

        public static void Box(Rect position, string text) { }

        public static void Label(Rect position, string text) => LastLabel = text;

        public static void ClearFrame() => LastLabel = null;
    }

    /// <summary>Every live engine object; a destroyed one compares equal to null, as in the engine.</summary>
    public class Object
    {
        private static readonly List<Object> live = new List<Object>();
        private bool destroyed;

        public string name;

        public Object()
        {
            live.Add(this);
        }

        public static void Destroy(Object obj)
        {
            if (ReferenceEquals(obj, null)) return;
            obj.destroyed = true;
            live.Remove(obj);
        }

        /// <summary>Live objects of a type; without includeInactive only those whose game object is active.</summary>
        public static Object[] FindObjectsOfType(Type type, bool includeInactive = false)
        {
            var found = new List<Object>();
            foreach (var obj in live)
            {
                if (!type.IsInstanceOfType(obj)) continue;
                if (includeInactive || obj.ActiveInScene) found.Add(obj);
            }
            return found.ToArray();
        }

        public static Object FindObjectOfType(Type type)
        {
            var found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        internal virtual bool ActiveInScene => true;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        public GameObject(string name)
        {
            this.name = name;
        }

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Game objects have no parents here, so activeInHierarchy is just activeSelf; in Unity an
        /// inactive parent makes it false too.
        /// </summary>
        public bool activeInHierarchy => activeSelf;

        public void SetActive(bool value) => activeSelf = value;

        internal override bool ActiveInScene => activeInHierarchy;
    }

    public class Component : Object
    {
        public Component()
        {
            gameObject = new GameObject(GetType().Name);
        }

        public GameObject gameObject { get; }

        internal override bool ActiveInScene => gameObject.activeInHierarchy;
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Slider : MonoBehaviour
    {
        /// <summary>
        /// Values are stored as given; Unity's Slider clamps value into minValue to maxValue, so a
        /// value of 7 set while maxValue is still 1 would become 1 there.
        /// </summary>
        public float value { get; set; }
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
    }
}
