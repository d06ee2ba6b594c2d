// Stand-in for UnityEngine's built-in components and assets: Camera, textures, sprites, materials,
// renderers, LineRenderer, ParticleSystem, Animator, Canvas, colliders, rigidbodies and Physics.
// Nothing is drawn; the state the game sets and reads is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, RG16 = 62 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Stays the identity unless it is set. Unity instead derives it from fieldOfView and the
        /// clip planes.
        /// </summary>
        public Matrix4x4 projectionMatrix = Matrix4x4.identity;
        public float farClipPlane = 1000f, nearClipPlane = 0.3f, orthographicSize = 5f, fieldOfView = 60f;
        /// <summary>The first enabled camera tagged MainCamera, as in Unity.</summary>
        public static Camera main =>
            GameObject.all.Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
                .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Keeps the image bytes it is given; the size comes from the PNG or JPEG header.</summary>
    public class Texture2D : Texture
    {
        byte[] encoded;
        byte[] raw;
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// mipChain is ignored, and no pixel memory is made for the given size and format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; this.format = format; }

        public bool LoadImage(byte[] data)
        {
            if (data == null || !ImageHeader.TryRead(data, out int w, out int h)) return false;
            encoded = (byte[])data.Clone();
            width = w; height = h;
            return true;
        }
        /// <summary>
        /// Returns the loaded file's bytes unchanged, even when they hold a JPEG. With nothing
        /// loaded it returns a header-only PNG. Unity re-encodes the pixels as PNG.
        /// </summary>
        public byte[] EncodeToPNG() => encoded ?? ImageHeader.BlankPng(width, height);
        /// <summary>
        /// Returns the same bytes as EncodeToPNG, so the output is not a JPEG encoding. Unity
        /// encodes the pixels as JPEG.
        /// </summary>
        public byte[] EncodeToJPG() => encoded ?? ImageHeader.BlankPng(width, height);
        public void LoadRawTextureData(IntPtr data, int size) { raw = new byte[size]; Marshal.Copy(data, raw, 0, size); }
        public void LoadRawTextureData(byte[] data) { raw = (byte[])data.Clone(); }
        /// <summary>
        /// Does nothing here; Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    internal static class ImageHeader
    {
        internal static bool TryRead(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        /// <summary>A header-only PNG signature and IHDR of the given size, for textures made in code.</summary>
        internal static byte[] BlankPng(int w, int h)
        {
            var b = new List<byte> { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 };
            b.AddRange(BitConverter.GetBytes(w).Reverse()); b.AddRange(BitConverter.GetBytes(h).Reverse());
            b.AddRange(new byte[] { 8, 6, 0, 0, 0, 0, 0, 0, 0 });
            return b.ToArray();
        }
    }

    public class RenderTexture : Texture { }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
    }

    public class Shader : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material() { }
        public Material(Material source) { if (source != null) { foreach (var p in source.props) props[p.Key] = p.Value; name = source.name; } }
        public Color color { get => props.TryGetValue("_Color", out var c) ? (Color)c : Color.white; set => props["_Color"] = value; }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetInt(string name, int value) => props[name] = value;
        public int GetInt(string name) => props.TryGetValue(name, out var v) ? (int)v : 0;
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => props.TryGetValue(name, out var v) ? v as Texture : null;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] Material shared;
        bool instanced;
        /// <summary>Reading gives this renderer its own copy, as in Unity.</summary>
        public Material material
        {
            get { if (!instanced) { shared = new Material(shared); instanced = true; } return shared; }
            set { shared = value; instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        [SerializeField] List<Vector3> points = new List<Vector3>();
        public int positionCount
        {
            get => points.Count;
            set { while (points.Count < value) points.Add(Vector3.zero); if (points.Count > value) points.RemoveRange(value, points.Count - value); }
        }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }

    public enum ParticleSystemShapeType { Sphere = 0, Box = 5, MeshRenderer = 13 }

    /// <summary>Keeps the particles it is given; the host or a test emits them with SetParticles.</summary>
    public class ParticleSystem : Component
    {
        [SerializeField] int maxParticlesValue = 1000;
        Particle[] particles = new Particle[0];
        internal ParticleSystemShapeType shapeType;
        internal MeshRenderer shapeRenderer;
        public bool isPlaying { get; private set; }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public int maxParticles { get => ps.maxParticlesValue; set => ps.maxParticlesValue = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public ParticleSystemShapeType shapeType { get => ps.shapeType; set => ps.shapeType = value; }
            public MeshRenderer meshRenderer { get => ps.shapeRenderer; set => ps.shapeRenderer = value; }
        }

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);
        /// <summary>
        /// Only sets isPlaying and emits nothing. Unity starts emitting particles.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        /// <summary>Copies the live particles (remaining lifetime above zero) into the buffer.</summary>
        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Length);
            Array.Copy(particles, buffer, n);
            return n;
        }
        /// <summary>Keeps the first size particles; those with no remaining lifetime die.</summary>
        public void SetParticles(Particle[] buffer, int size) => particles = buffer.Take(size).Where(p => p.remainingLifetime > 0).ToArray();
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => state == name;
    }

    /// <summary>Remembers the state it was told to play and the parameters it was given.</summary>
    public class Animator : Behaviour
    {
        string state = "";
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public string CurrentState => state;
        public void Play(string stateName) { state = stateName; }
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && (bool)v;
        /// <summary>No controller graph here: a trigger moves straight to the state of that name.</summary>
        public void SetTrigger(string name) { parameters[name] = true; state = name; }
        /// <summary>
        /// The layer index is ignored; every layer reports the single state kept here.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state };
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    // ---- physics --------------------------------------------------------------------------------

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>World-space box of a local box: the axis-aligned box around its eight corners.</summary>
        internal Bounds WorldBox(Vector3 center, Vector3 size)
        {
            var m = transform.localToWorldMatrix;
            Vector3 e = size * 0.5f;
            var b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => WorldBox(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public override Bounds bounds => WorldBox(center, Vector3.one * radius * 2);
    }

    /// <summary>
    /// Acts as a unit box around its center with no mesh. Unity tests the mesh itself.
    /// </summary>
    public class MeshCollider : BoxCollider { }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>The nearest enabled collider of an active object whose bounds the ray enters;
        /// as in Unity, one that the ray starts inside is not hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            float best = float.MaxValue;
            foreach (var g in GameObject.all.ToList())
            {
                if (!g.activeInHierarchy) continue;
                foreach (var c in g.GetComponents<Collider>())
                {
                    // Tests each collider's axis-aligned world bounds, so a rotated box or a
                    // sphere is hit where its bounding box starts. Unity tests the collider's real
                    // shape.
                    if (!c.enabled || c.bounds.Contains(ray.origin) || !c.bounds.IntersectRay(ray, out float d) || d > maxDistance || d >= best) continue;
                    best = d;
                    hitInfo = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
                }
            }
            return hitInfo.collider != null;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity);
    }

    public class Collider2D : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    /// <summary>A UI-space box when on a RectTransform (its size scaled), else a world box.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset = Vector2.zero;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position + (Vector3)offset, new Vector3(size.x * Math.Abs(s.x), size.y * Math.Abs(s.y), 1f));
            }
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1f;
        public bool isKinematic;
    }

    /// <summary>
    /// Contacts, each frame before Update: Rigidbody2D move by their velocity; then a collider of
    /// an object with a Rigidbody (2D: Rigidbody2D) that starts or stops overlapping another
    /// collider's bounds sends OnTriggerEnter/Exit (when either is a trigger) or OnCollisionEnter/
    /// Exit to both objects. As in Unity, a deactivated object gets no exit message.
    /// </summary>
    internal static class PhysicsWorld
    {
        static HashSet<(Component, Component)> touching = new HashSet<(Component, Component)>();

        internal static void Reset() => touching = new HashSet<(Component, Component)>();

        internal static void Step()
        {
            // Only 2D bodies move: a 3D Rigidbody's velocity is never applied, and gravityScale is
            // ignored. Unity integrates both kinds of body and applies gravity.
            foreach (var rb in Object.FindObjectsOfType<Rigidbody2D>())
                if (!rb.isKinematic) rb.transform.position += (Vector3)(rb.velocity * Time.deltaTime);

            var now = new HashSet<(Component, Component)>();
            var all = GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).ToList();
            var cols = all.OfType<Collider>().Where(c => c.enabled).ToList();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                    if ((Body<Rigidbody>(cols[i]) || Body<Rigidbody>(cols[j])) && cols[i].bounds.Intersects(cols[j].bounds)) now.Add((cols[i], cols[j]));
            var cols2 = all.OfType<Collider2D>().Where(c => c.enabled).ToList();
            for (int i = 0; i < cols2.Count; i++)
                for (int j = i + 1; j < cols2.Count; j++)
                    if ((Body<Rigidbody2D>(cols2[i]) || Body<Rigidbody2D>(cols2[j])) && cols2[i].bounds.Intersects(cols2[j].bounds)) now.Add((cols2[i], cols2[j]));

            foreach (var p in now) if (!touching.Contains(p)) Contact(p.Item1, p.Item2, "Enter");
            foreach (var p in touching)
                if (!now.Contains(p) && p.Item1.gameObject.activeInHierarchy && p.Item2.gameObject.activeInHierarchy) Contact(p.Item1, p.Item2, "Exit");
            touching = now;
        }

        static T Body<T>(Component c) where T : Component => c.GetComponentInParent<T>();

        static void Contact(Component a, Component b, string phase)
        {
            if (a is Collider2D a2 && b is Collider2D b2)
            {
                Send(a, "OnTrigger" + phase + "2D", b2);
                Send(b, "OnTrigger" + phase + "2D", a2);
                return;
            }
            Collider ca = (Collider)a, cb = (Collider)b;
            if (ca.isTrigger || cb.isTrigger)
            {
                Send(a, "OnTrigger" + phase, cb);
                Send(b, "OnTrigger" + phase, ca);
            }
            else
            {
                Send(a, "OnCollision" + phase, new Collision { collider = cb });
                Send(b, "OnCollision" + phase, new Collision { collider = ca });
            }
        }

        /// <summary>To every MonoBehaviour of the collider's object, enabled or not, as Unity does.</summary>
        static void Send(Component collider, string message, object arg)
        {
            foreach (var c in collider.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                var m = PlayerLoop.FindMethod(c.GetType(), message);
                if (m != null && m.GetParameters().Length == 1) PlayerLoop.Call(c, m, new[] { arg });
            }
        }
    }
}
