// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI) and TextMeshPro (TMPro), for running
// PririTec without the game: only the members the plug-in calls. No renderer and no scenes; objects,
// components, the transform tree, the camera's projection and the frame loop do their real work.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        // There are no scenes here, so nothing is ever unloaded.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public sealed class GameObject : Object
    {
        // Every object made, in order, for Find and Engine.Frame.
        internal static readonly List<GameObject> All = new List<GameObject>();
        private readonly List<Component> _components = new List<Component>();
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            transform = (Transform)Add(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public Transform transform { get; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => _active = value;

        /// <summary>
        /// Only a plain name matches here; Unity's Find also takes a path with slashes.
        /// </summary>
        public static GameObject Find(string name) => All.Find(g => g.name == name && g.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Awake runs here even when this object or a parent is inactive; Unity holds Awake
            // back until the object is first active.
            var component = Add(type);
            // As in Unity, Awake runs as the component is added.
            Engine.Call(component, "Awake");
            return component;
        }

        private Component Add(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            return component;
        }

        internal List<Component> Components => _components;

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        // Depth first, this object's components before its children's.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(_components.OfType<T>());
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.Collect(found, includeInactive);
        }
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

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    //No rotation: a position is the parents' offsets, each scaled by the scale above it.
    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        // Only called with worldPositionStays false: the local values are kept.
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position =>
            parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        // Bottom-left, top-left, top-right, bottom-right in world space, the pivot at the centre.
        public void GetWorldCorners(Vector3[] corners)
        {
            Vector3 p = position, s = lossyScale;
            float w = sizeDelta.x * s.x / 2f, h = sizeDelta.y * s.y / 2f;
            corners[0] = new Vector3(p.x - w, p.y - h, p.z);
            corners[1] = new Vector3(p.x - w, p.y + h, p.z);
            corners[2] = new Vector3(p.x + w, p.y + h, p.z);
            corners[3] = new Vector3(p.x + w, p.y - h, p.z);
        }
    }

    public static class RectTransformUtility
    {
        // Only called with a null camera, an overlay canvas, where screen points lie in the canvas plane.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam,
            out Vector2 localPoint)
        {
            Vector3 d = (Vector3)screenPoint - rect.position, s = rect.lossyScale;
            localPoint = new Vector2(d.x / s.x, d.y / s.y);
            return true;
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace,
    }

    public sealed class Canvas : Behaviour
    {
        private RenderMode _renderMode;

        // An overlay canvas covers the screen: its rect is the screen's, its centre the screen's centre.
        public RenderMode renderMode
        {
            get => _renderMode;
            set
            {
                _renderMode = value;
                if (value != RenderMode.ScreenSpaceOverlay) return;
                var rect = (RectTransform)transform;
                rect.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                rect.sizeDelta = new Vector2(Screen.width, Screen.height);
            }
        }
    }

    //Orthographic, looking along +z, its view filling the Screen.
    public sealed class Camera : Behaviour
    {
        public static Camera main { get; private set; }
        public float orthographicSize { get; set; } = 5f;

        private void Awake()
        {
            // The first camera to wake becomes main and stays main, whatever its tag or state;
            // Unity's Camera.main is the enabled camera tagged MainCamera.
            if (main == null) main = this;
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var d = world - transform.position;
            float pixelsPerUnit = Screen.height / 2f / orthographicSize;
            return new Vector3(Screen.width / 2f + d.x * pixelsPerUnit, Screen.height / 2f + d.y * pixelsPerUnit, d.z);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is always 1920 by 1080 here; Unity reports the window's current size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Time
    {
        /// <summary>
        /// Moves only when Engine.Frame adds to it, never with the clock as Unity's does.
        /// </summary>
        public static float unscaledTime { get; internal set; }
    }

    //Stand-in only: the host's frame, what the game's player loop does.
    public static class Engine
    {
        public static void Frame(float seconds)
        {
            Time.unscaledTime += seconds;
            var behaviours = GameObject.All.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.Components).OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours)
                if (b.gameObject.activeInHierarchy) Call(b, "Update");
            foreach (var b in behaviours)
                if (b.gameObject.activeInHierarchy) Call(b, "LateUpdate");
        }

        internal static void Call(Component component, string message)
        {
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
        }
    }

    public static class Input
    {
        // Stand-in only: the keys the host holds down.
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => Held.Contains(key);
    }

    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        BackQuote = 96,
        A = 97,
        C = 99,
        I = 105,
        S = 115,
        F1 = 282,
        F2 = 283,
        LeftShift = 304,
        LeftAlt = 308,
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp01(float f) => Math.Clamp(f, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public static class Random
    {
        private static readonly System.Random Source = new System.Random();

        /// <summary>
        /// NextDouble stays below 1, so max itself never comes out here; Unity's float Range can
        /// return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)Source.NextDouble() * (max - min);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public float magnitude => MathF.Sqrt(x * x + y * y);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public enum FilterMode
    {
        Bilinear,
    }

    public sealed class Texture2D : Object
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; }

        // Takes the size from a PNG's header (the IHDR chunk right after the signature); anything
        // else is refused. No pixels are decoded: nothing here draws them.
        public bool LoadImage(byte[] data)
        {
            if (data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(PngSignature)) return false;
            width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }

        // Nothing here draws, so only the rect is kept.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { rect = rect };
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_FontAsset : Object
    {
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
    }

    public enum TextAlignmentOptions
    {
        Left,
        Center,
    }

    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;

        public VertexGradient(Color topLeft, Color topRight, Color bottomLeft, Color bottomRight)
        {
            this.topLeft = topLeft;
            this.topRight = topRight;
            this.bottomLeft = bottomLeft;
            this.bottomRight = bottomRight;
        }
    }

    //Rich-text tags are kept in text as set; nothing is laid out or drawn.
    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool enableVertexGradient { get; set; }
        public VertexGradient colorGradient { get; set; }
        public float outlineWidth { get; set; }
        public Color32 outlineColor { get; set; }
    }
}
