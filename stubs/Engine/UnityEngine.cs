// Stand-in for the Unity engine, which can't be had here: only the members that src/ and the
// example call, written from how they call them. No frame loop runs; the example in example/ plays
// the engine's part (scene, Awake and Start, clicks, the main thread).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
    public enum HideFlags { None, HideAndDontSave }

    public class Object
    {
        static int lastId;
        static readonly List<Object> live = new List<Object>();
        readonly int id = Interlocked.Increment(ref lastId);
        bool destroyed;

        public HideFlags hideFlags;
        public virtual string name { get; set; }

        public Object()
        {
            lock (live) live.Add(this);
        }

        public int GetInstanceID() => id;

        // Destroyed at once; the example runs no frames to wait for.
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null);
                foreach (var component in gameObject.components.ToArray())
                    Destroy(component);
            }
            obj.destroyed = true;
            lock (live) live.Remove(obj);
        }

        internal static T[] Live<T>()
        {
            lock (live) return live.OfType<T>().ToArray();
        }

        // As in the engine, a destroyed object compares equal to null.
        static Object Alive(Object obj) => obj is null || obj.destroyed ? null : obj;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Alive(a), Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => Alive(obj) is not null;
        public override bool Equals(object other) => other is Object obj && this == obj;
        public override int GetHashCode() => id;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub; in Unity, changing enabled also calls the script's OnEnable
        /// or OnDisable.
        /// </summary>
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        readonly Transform ownTransform;
        bool active = true;

        // As in the engine, a destroyed object can't be used.
        public Transform transform => this ? ownTransform : throw new InvalidOperationException(name + " was destroyed.");

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var transformType = components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform);
            ownTransform = (Transform)AddComponent(transformType);
            foreach (var type in components.Where(type => type != transformType))
                AddComponent(type);
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only sets a flag in this stub; in Unity, activating or deactivating also sends OnEnable
        /// or OnDisable to the object's scripts.
        /// </summary>
        public void SetActive(bool value) => active = value;
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(index, parent.children.Count), this);
        }

        // A copy, so that children destroyed inside a foreach don't end it.
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    // rect is in screen coordinates here, as for a screen-space overlay canvas.
    public class RectTransform : Transform
    {
        public Rect rect;
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => rect.rect.Contains(screenPoint);
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live<T>();
    }

    // Set by the host, which owns the mouse.
    public static class Input
    {
        public static Vector3 mousePosition;
        public static readonly bool[] mouseButtons = new bool[3];
        public static bool GetMouseButton(int button) => mouseButtons[button];
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public bool Contains(Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    // Public fields, handed on to System.Text.Json; bad JSON throws.
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public static class Application
    {
        public static int targetFrameRate;
        /// <summary>
        /// A fixed folder under the user's local application data in this stub, whereas Unity
        /// builds the path from the company and product names.
        /// </summary>
        public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "launcher");
        public static event Action quitting;

        public static void OpenURL(string url) => Console.WriteLine("Opening " + url);
        /// <summary>
        /// Only raises quitting in this stub; Unity's Quit also shuts the player down.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    public static class QualitySettings
    {
        public static int vSyncCount;
    }

    public class WaitForEndOfFrame { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }
}
