// Stand-in for UnityEngine's object model: Object, GameObject, Component, Transform, Behaviour and
// the lifecycle messages Unity sends (Awake, OnEnable, OnDisable, OnDestroy). The player loop that
// drives Start/Update and coroutines is in PlayerLoop.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model. Object provides identity, and a destroyed object compares
    /// equal to null. Each GameObject holds a component list with its Transform in slot 0, and a
    /// static list holds all GameObjects. Transform holds the parent and child hierarchy and
    /// derives world pose from local values. Instantiate deep-copies a GameObject tree through
    /// CopyTree, then copies serialized fields with Reflect, remapping references that point into
    /// the copied tree. Adding, activating, deactivating, enabling and destroying are forwarded to
    /// PlayerLoop, which sends the lifecycle messages.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string objName = "";
        internal bool destroyed;

        public virtual string name { get => objName; set => objName = value ?? ""; }

        internal bool IsAlive => !destroyed;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : (o == null && destroyed);
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (obj) PlayerLoop.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (obj) PlayerLoop.DestroyNow(obj); }
        /// <summary>
        /// Only a flag is set here, and on any object, including a child; Unity applies
        /// DontDestroyOnLoad only to root GameObjects and moves them into a separate scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { if (target is Component c) c.gameObject.dontDestroy = true; else if (target is GameObject g) g.dontDestroy = true; }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in GameObject.all)
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (type.IsInstanceOfType(c) && c.IsAlive && (!(c is Behaviour b) || b.enabled)) return c;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, (position, rotation));
        public static Object Instantiate(Object original) => Clone(original, null, false, null);

        static Object Clone(Object original, Transform parent, bool worldStays, (Vector3 p, Quaternion r)? pose)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original is Component oc ? oc.gameObject : original as GameObject;
            // An original that is neither a GameObject nor a Component comes back as the same
            // instance rather than a copy, unlike Unity, whose Instantiate also clones such
            // objects (a ScriptableObject, for example).
            if (src == null) return original;
            GameObject copy = src.DeepCopy(parent, worldStays, pose);
            if (original is GameObject) return copy;
            int idx = src.components.IndexOf((Component)original);
            return copy.components[idx];
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool dontDestroy;
        /// <summary>Objects held by a loaded asset bundle are prefabs: not in the scene, never updated.</summary>
        internal bool isPrefab;

        /// <summary>
        /// Takes any int; Unity allows only layers 0 to 31.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is accepted here; Unity throws when a tag that is not defined in the project
        /// is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool prefab, bool rect = false)
        {
            this.name = name;
            isPrefab = prefab;
            var tr = rect ? new RectTransform() : new Transform();
            tr.gameObject = this;
            components.Add(tr);
            all.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isPrefab) return false;
                for (Transform t = transform; t != null; t = t.parent) if (!t.gameObject.activeSelfFlag) return false;
                return true;
            }
        }

        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) PlayerLoop.Activate(this);
            else PlayerLoop.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (t == typeof(Transform)) return transform;
            if (t == typeof(RectTransform))
            {
                if (transform is RectTransform existing) return existing;
                var rt = new RectTransform();
                transform.CopyInto(rt);
                components[0] = rt;
                return rt;
            }
            if (NeedsRect(t) && !(transform is RectTransform)) AddComponent(typeof(RectTransform));
            var c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = this;
            components.Add(c);
            PlayerLoop.Added(c);
            return c;
        }

        internal static bool NeedsRect(Type t) =>
            typeof(EventSystems.UIBehaviour).IsAssignableFrom(t) || t == typeof(Canvas);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => components.FirstOrDefault(c => t.IsInstanceOfType(c) && c.IsAlive);
        public T[] GetComponents<T>() => components.Where(c => c is T && c.IsAlive).Cast<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var go in transform.SelfAndDescendants())
            {
                if (!includeInactive && !go.activeInHierarchy && !isPrefab) continue;
                var c = go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            transform.SelfAndDescendants().Where(g => includeInactive || g.activeInHierarchy || isPrefab)
                .SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        /// <summary>Active scene objects only; "a/b" walks from a root named a.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var g in all.ToList())
                    if (g.IsAlive && !g.isPrefab && g.transform.parent == null && g.name == parts[0])
                    {
                        var t = g.transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindWithTag(string tag) => all.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        /// <summary>Calls the method on every behaviour of this object, as Unity does for active objects.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (var c in components.ToList())
                {
                    if (!(c is MonoBehaviour mb) || !mb.IsAlive) continue;
                    var m = PlayerLoop.FindMethod(c.GetType(), methodName);
                    if (m == null) continue;
                    var ps = m.GetParameters();
                    if (ps.Length > 1) continue;
                    received = true;
                    PlayerLoop.Call(c, m, ps.Length == 1 ? new[] { value } : new object[0]);
                }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal GameObject DeepCopy(Transform parent, bool worldStays, (Vector3 p, Quaternion r)? pose)
        {
            var map = new Dictionary<object, object>();
            GameObject copy = CopyTree(this, map);
            copy.name = name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component src) Reflect.CopyFields(src, (Component)pair.Value, map);
            var t = copy.transform;
            if (parent != null)
            {
                if (worldStays) { t.SetParent(parent, true); }
                else { t.SetParent(parent, false); }
            }
            if (pose.HasValue) { t.position = pose.Value.p; t.rotation = pose.Value.r; }
            if (copy.activeInHierarchy) PlayerLoop.Activate(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name, false, src.transform is RectTransform) { tag = src.tag, layer = src.layer };
            g.activeSelfFlag = src.activeSelfFlag;
            map[src] = g;
            src.transform.CopyInto(g.transform);
            map[src.transform] = g.transform;
            for (int i = 1; i < src.components.Count; i++)
            {
                var sc = src.components[i];
                var cc = (Component)Activator.CreateInstance(sc.GetType(), true);
                cc.gameObject = g;
                g.components.Add(cc);
                map[sc] = cc;
            }
            foreach (var child in src.transform.children.ToList())
            {
                var cg = CopyTree(child.gameObject, map);
                cg.transform.parentT = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        // Lifecycle state kept by the player loop.
        internal bool awoken, started, enableCalled;
        public GameObject gameObject { get => go; internal set => go = value; }
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value = null) => go.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (go != null && go.activeInHierarchy) PlayerLoop.EnabledChanged(this, value);
            }
        }
        public bool isActiveAndEnabled => enabledFlag && go != null && go.activeInHierarchy;
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero, localScl = Vector3.one;
        Quaternion localRot = Quaternion.identity;

        internal void CopyInto(Transform t)
        {
            t.localPos = localPos; t.localRot = localRot; t.localScl = localScl;
            if (ReferenceEquals(t.go, null)) t.gameObject = go;
            if (t.go == go)
            {
                t.parentT = parentT; t.children.AddRange(children);
                foreach (var c in children) c.parentT = t;
                if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = t;
            }
            if (this is RectTransform a && t is RectTransform b) { b.sizeDelta = a.sizeDelta; b.anchorMin = a.anchorMin; b.anchorMax = a.anchorMax; b.pivot = a.pivot; }
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return go;
            foreach (var c in children.ToList())
                foreach (var g in c.SelfAndDescendants()) yield return g;
        }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        /// <summary>Direct child by name, or a path "a/b/c" of names.</summary>
        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                cur = cur.children.FirstOrDefault(c => c.go.IsAlive && c.go.name == part);
                if (cur == null) return null;
            }
            return cur;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool was = go.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (p != null && p.go.isPrefab != go.isPrefab) foreach (var g in SelfAndDescendants()) g.isPrefab = p.go.isPrefab;
            bool now = go.activeInHierarchy;
            if (was != now) { if (now) PlayerLoop.Activate(go); else PlayerLoop.Deactivate(go); }
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value.normalized; }
        public Vector3 localScale { get => localScl; set => localScl = value; }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(localPos, localRot, localScl);
                return parentT == null ? m : parentT.localToWorldMatrix * m;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => parentT == null ? localPos : parentT.localToWorldMatrix.MultiplyPoint3x4(localPos);
            set => localPos = parentT == null ? value : parentT.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRot : (parentT.rotation * localRot).normalized;
            set => localRot = parentT == null ? value.normalized : (Quaternion.Inverse(parentT.rotation) * value).normalized;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1E-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Translate(Vector3 t) => position += rotation * t;
    }

    public enum Space { World = 0, Self = 1 }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        /// <summary>Anchors and pivot at the centre in this stand-in, so this is the local x/y.</summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        /// <summary>
        /// The size is sizeDelta alone; in Unity, when anchorMin and anchorMax differ, the size
        /// also adds the parent rect's size times the anchor spread, so this matches Unity only
        /// while the anchors coincide.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new Vector2(width, height);
    }

    /// <summary>Copies the serialized state of a component (fields), remapping references to objects
    /// inside the copied tree, as Unity's Instantiate does.</summary>
    internal static class Reflect
    {
        internal static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Transform) return;
            for (Type t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f)) f.SetValue(dst, Remap(f.GetValue(src), map));
            if (dst is Behaviour b && src is Behaviour sb) b.enabledFlag = sb.enabledFlag;
        }

        /// <summary>Unity's rule: public or [SerializeField], not readonly or [NonSerialized].</summary>
        internal static bool Serialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
            && !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            && !typeof(Delegate).IsAssignableFrom(f.FieldType);

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var m)) return m;
            if (v is Array arr && !(v is byte[]))
            {
                var copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            var type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) list.Add(Remap(item, map));
                return list;
            }
            if (v is Events.UnityEventBase ev) return ev.CloneFor(map);
            if (!type.IsPrimitive && !(v is string) && !(v is Object) && type.IsSerializable && !type.IsEnum)
            {
                object copy = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(copy, Serialized(f) ? Remap(f.GetValue(v), map) : f.GetValue(v));
                return copy;
            }
            return v;
        }
    }
}
