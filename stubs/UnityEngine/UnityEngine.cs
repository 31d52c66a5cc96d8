// Stand-in for the Unity engine (UnityEngine.dll): only the types and members that ItemDockFix
// and the stand-in game call, plus what the example host needs to drive a frame. There is no
// renderer: objects are plain C# objects, and the host sets each frame's input by hand.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static float Distance(Vector2 a, Vector2 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public override string ToString() => string.Format("({0:F1}, {1:F1})", x, y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        /// <summary>
        /// Unity's Vector3 == is approximate and counts vectors within a tiny distance of each
        /// other as equal, but this stub compares every component exactly, so positions that differ
        /// by rounding are unequal here.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object other) => other is Vector3 v && v == this;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
        public override string ToString() => string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z);
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public static class Random
    {
        private static readonly System.Random source = new System.Random();

        // Integer form: max is exclusive.
        public static int Range(int min, int max) => min >= max ? min : source.Next(min, max);
    }

    public enum KeyCode
    {
        None,
        Tab,
        F,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        F6,
        F7,
        F8,
        F9,
        F10,
        F11,
    }

    // Input holds one frame's state; the host sets it with BeginFrame before running the frame.
    public static class Input
    {
        private static KeyCode heldKey;
        private static bool leftButtonDown;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == heldKey;
        /// <summary>
        /// In Unity, GetKey is true on every frame a key is held and GetKeyDown only on the frame
        /// it goes down, but in this stub both are true exactly on a frame whose BeginFrame named
        /// the key.
        /// </summary>
        public static bool GetKey(KeyCode key) => GetKeyDown(key);
        /// <summary>
        /// Unity reports buttons 0, 1 and 2, but this stub only ever reports the left button (0),
        /// so any other button number gives false.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && leftButtonDown;

        public static void BeginFrame(KeyCode key, bool leftClick, Vector3 mouse)
        {
            heldKey = key;
            leftButtonDown = leftClick;
            mousePosition = mouse;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and Screen.height are read-only, but this stub lets the host set
        /// the screen size.
        /// </summary>
        public static int width { get; set; }
        public static int height { get; set; }
    }

    public class Object
    {
        // Every object not yet destroyed, so that FindObjectOfType and a scene reload can see them.
        private static readonly List<Object> live = new List<Object>();
        private string objectName;
        private bool destroyed;

        public Object()
        {
            live.Add(this);
        }

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in live)
            {
                if (o is T found)
                {
                    return found;
                }
            }
            return null;
        }

        // As in the engine: a destroyed object compares equal to null, and a MonoBehaviour gets
        // its OnDestroy message.
        public static void Destroy(Object obj)
        {
            // Unity's Destroy takes effect at the end of the frame, but this stub destroys at
            // once, so the object compares equal to null as soon as the call returns.
            if (obj == null)
            {
                return;
            }
            obj.destroyed = true;
            live.Remove(obj);
            if (obj is GameObject go)
            {
                foreach (Component c in go.Components.ToArray())
                {
                    Destroy(c);
                }
            }
            else if (obj is MonoBehaviour behaviour)
            {
                behaviour.SendMessage("OnDestroy");
            }
        }

        // What a scene load does: every object of the old scene is destroyed.
        public static void DestroyAll()
        {
            foreach (Object o in live.ToArray())
            {
                Destroy(o);
            }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        // Identity, so that lists and dictionaries keep telling objects apart after a destroy.
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)Components[0];

        // As the engine does, a new component's Awake runs before AddComponent returns.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.gameObject = this;
            Components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                behaviour.SendMessage("Awake");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in Components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        // Engine messages (Awake, Update, OnDestroy) are private methods found by name.
        public void SendMessage(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Unity's SendMessage also reaches the other MonoBehaviours on the same GameObject and
            // by default logs an error when no method is found, but this stub only calls the
            // method on this component and does nothing when the method is missing.
            if (method != null)
            {
                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
            }
        }
    }

    // No rotation or scale: a child's world position is its parent's plus its local position.
    public class Transform : Component
    {
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 world = position;
                parentTransform = value;
                position = world;
            }
        }

        public Vector3 position
        {
            get { return parentTransform != null ? parentTransform.position + localPosition : localPosition; }
            set { localPosition = parentTransform != null ? value - parentTransform.position : value; }
        }
    }

    // An orthographic camera centred on its transform: orthographicSize is half the world height
    // that the screen shows.
    public class Camera : Component
    {
        public float orthographicSize { get; set; }

        private float UnitsPerPixel => 2f * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 screen) => transform.position + new Vector3(
            (screen.x - Screen.width / 2f) * UnitsPerPixel, (screen.y - Screen.height / 2f) * UnitsPerPixel, screen.z);

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 d = world - transform.position;
            return new Vector3(d.x / UnitsPerPixel + Screen.width / 2f, d.y / UnitsPerPixel + Screen.height / 2f, d.z);
        }
    }
}
