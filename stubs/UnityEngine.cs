// Stand-in for the Unity engine: a plain stand-in with only what the plug-in and the host's part
// call, so the plug-in's code runs outside the engine. Nothing is drawn: textures hold sizes only.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        public HideFlags hideFlags;

        // No GPU or scene behind the stand-in, so there is nothing to free.
        public static void Destroy(Object obj) { }
    }

    public enum HideFlags { None, HideAndDontSave }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1 }

    public enum RenderTextureFormat { Default, ARGBHalf, RGFloat }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name = null)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>As the engine does: the new component's Awake runs, then its OnEnable.</summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            _components.Add(component);
            component.Call("Awake");
            if (component is Behaviour { enabled: true })
                component.Call("OnEnable");
            return component;
        }

        public T GetComponent<T>() where T : Component => _components.Find(c => c is T) as T;
        public IEnumerable<Component> components => _components.ToArray();

        /// <summary>
        /// A message that no component declares passes silently in this stub, while Unity by
        /// default logs an error when nothing receives it.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in components)
                component.Call(methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        /// <summary>Runs the engine message of that name, when the component declares it.</summary>
        internal void Call(string message, params object[] args) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation;
        /// <summary>
        /// forward is a plain field in this stub, separate from rotation, while Unity derives it
        /// from the rotation.
        /// </summary>
        public Vector3 forward = Vector3.forward;
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                var was = _enabled;
                _enabled = value;
                // Only OnEnable runs in this stub; Unity also calls OnDisable when enabled goes
                // from true to false.
                if (value && !was)
                    Call("OnEnable");
            }
        }
    }

    public class MonoBehaviour : Behaviour { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public DepthTextureMode depthTextureMode;
        public int pixelWidth = 1920;
        public int pixelHeight = 1080;

        /// <summary>Renders a frame: each enabled behaviour of the object gets OnRenderImage.</summary>
        public void Render()
        {
            var src = new RenderTexture(pixelWidth, pixelHeight, 24, RenderTextureFormat.Default);
            var dst = new RenderTexture(pixelWidth, pixelHeight, 24, RenderTextureFormat.Default);
            // Every enabled behaviour gets the same src and dst in this stub, while Unity chains
            // OnRenderImage calls so each effect's output becomes the next one's input.
            foreach (var component in gameObject.components)
                if (component is Behaviour { enabled: true })
                    component.Call("OnRenderImage", src, dst);
        }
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

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => (float)Math.Sqrt(Dot(this, this));
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    }

    /// <summary>
    /// This stub's Quaternion holds no components, unlike Unity's x, y, z and w.
    /// </summary>
    public struct Quaternion { }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Exp(float f) => (float)Math.Exp(f);
        public static float Log(float f) => (float)Math.Log(f);
        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);

        public static float Max(params float[] values)
        {
            // An empty array throws in this stub, while Unity returns 0.
            var max = values[0];
            foreach (var v in values)
                max = Math.Max(max, v);
            return max;
        }

        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    /// <summary>The host's part advances these each frame, as the engine's loop would.</summary>
    public static class Time
    {
        public static int frameCount;
        public static float unscaledDeltaTime;
        public static float unscaledTime;
    }

    public struct RaycastHit
    {
        public float distance;
        public Vector3 point;
    }

    public static class Physics
    {
        /// <summary>Spheres placed by the host's part: the one kind of collider in the stand-in.</summary>
        public static readonly List<(Vector3 center, float radius)> Spheres = new List<(Vector3, float)>();

        /// <summary>Hits the nearest sphere surface ahead within maxDistance; layers are not modelled.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            var dir = direction.normalized;
            var best = float.PositiveInfinity;
            foreach (var (center, radius) in Spheres)
            {
                var toOrigin = origin - center;
                var b = Vector3.Dot(toOrigin, dir);
                var disc = b * b - (Vector3.Dot(toOrigin, toOrigin) - radius * radius);
                var t = -b - (float)Math.Sqrt(disc);
                if (disc >= 0f && t >= 0f && t <= maxDistance && t < best)
                    best = t;
            }
            if (float.IsPositiveInfinity(best))
                return false;
            hitInfo = new RaycastHit { distance = best, point = origin + dir * best };
            return true;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        /// <summary>
        /// Always true in this stub; in Unity it depends on the graphics hardware.
        /// </summary>
        public bool isSupported => true;

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out var id))
                Ids[name] = id = Ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        /// <summary>
        /// The shader is ignored, so a material in this stub has no passes or defaults of its own.
        /// </summary>
        public Material(Shader shader) { }

        public void SetFloat(int nameID, float value) => _values[nameID] = value;
        /// <summary>
        /// A property that was never set gives 0 in this stub, while Unity returns the shader's
        /// default value.
        /// </summary>
        public float GetFloat(int nameID) => _values.TryGetValue(nameID, out var v) ? (float)v : 0f;
        public void SetTexture(int nameID, Texture value) => _values[nameID] = value;
    }

    public class Texture : Object { }

    public class RenderTexture : Texture
    {
        private bool _created;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public int width { get; }
        public int height { get; }
        public RenderTextureFormat format { get; }

        public bool Create() => _created = true;
        public bool IsCreated() => _created;
        public void Release() => _created = false;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            // This stub makes a new texture on every call, while Unity reuses pooled temporaries.
            var rt = new RenderTexture(width, height, depthBuffer, format);
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp) => temp.Release();
    }

    public static class Graphics
    {
        /// <summary>Every blit made with a material, in order, so the host's part can show a frame's passes.</summary>
        public static readonly List<(Material material, int pass)> Blits = new List<(Material, int)>();

        /// <summary>
        /// This overload copies nothing and records nothing in this stub, while Unity copies source
        /// into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => Blits.Add((mat, pass));
    }

    /// <summary>The placeholder bundle is a list of asset names, one a line; each loads as a blank asset.</summary>
    public class AssetBundle : Object
    {
        private string[] _names;

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null || binary.Length == 0)
                return null;
            return new AssetBundle { _names = System.Text.Encoding.UTF8.GetString(binary).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries) };
        }

        public T LoadAsset<T>(string name) where T : Object, new() =>
            Array.IndexOf(_names, name) >= 0 ? new T { name = name } : null;
    }
}

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>Stand-in for the game's depth-of-field image effect.</summary>
    public class DepthOfField : UnityEngine.MonoBehaviour
    {
        public float focalLength = 10f;
    }
}
