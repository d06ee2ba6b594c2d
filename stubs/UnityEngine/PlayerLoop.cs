// Stand-in for Unity's player loop: MonoBehaviour messages (Awake, OnEnable, Start, Update,
// LateUpdate, OnDisable, OnDestroy, OnApplicationPause/Quit), coroutines, Invoke, deferred Destroy
// and Time. Unity drives frames itself; here the host or a test calls PlayerLoop.RunFrames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's frame loop with static lists of behaviours, coroutines, pending Invokes and
    /// pending destroys, and advances only when RunFrames or RunUntil calls Frame. Each frame
    /// advances Time, then runs pending Starts, physics and FixedStep hooks, Update, due Invokes,
    /// coroutines, LateUpdate, before-render callbacks, end-of-frame coroutines and finally due
    /// destroys. GameObject and Behaviour report lifecycle changes to Added, Activate, Deactivate,
    /// EnabledChanged and DestroyNow, which send Awake, OnEnable, OnDisable and OnDestroy by
    /// reflection. Reset drops all of this state without sending any message.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Kill(); }
        public void StopCoroutine(IEnumerator routine) => PlayerLoop.Stop(this, routine);
        public void StopAllCoroutines() => PlayerLoop.StopAll(this);

        public void Invoke(string methodName, float time) => PlayerLoop.AddInvoke(this, methodName, time, -1f);
        public void CancelInvoke() => PlayerLoop.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => PlayerLoop.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => PlayerLoop.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// An operation starts as done, and progress is only ever 0 or 1, unlike Unity, whose
        /// operations report intermediate progress while they load.
        /// </summary>
        public bool isDone { get; internal set; } = true;
        public float progress => isDone ? 1f : 0f;
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeAt;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator root) { this.owner = owner; this.root = root; stack.Push(root); }
        internal void Kill() { done = true; stack.Clear(); }
    }

    /// <summary>
    /// The stand-in engine's frame driver. <see cref="RunFrames"/> is the one call that advances
    /// time: each frame runs Start, physics, Update, Invoke, coroutines, LateUpdate, onBeforeRender,
    /// end-of-frame coroutines and deferred Destroy, in that order.
    /// </summary>
    public static class PlayerLoop
    {
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour mb, string name, float due, float repeat)> invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Exceptions thrown by game code during messages and coroutines (also logged).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Hooks run once per frame before Update (physics, navigation agents).</summary>
        internal static event Action FixedStep;

        /// <summary>Runs <paramref name="count"/> frames of <paramref name="frameLength"/> seconds.</summary>
        /// <summary>With realTime each frame also lasts frameLength on the clock, for threads that sleep.</summary>
        public static void RunFrames(int count, float frameLength = 1f / 30f, bool realTime = false)
        {
            for (int i = 0; i < count; i++) Frame(frameLength, realTime);
        }

        /// <summary>Runs frames until the condition holds or the frame budget is spent; true if it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 3000, float frameLength = 1f / 30f, bool realTime = false)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame(frameLength, realTime);
            }
            return condition();
        }

        /// <summary>Sends OnApplicationPause(pause) to every active behaviour, as Unity does.</summary>
        public static void ApplicationPause(bool pause) => Broadcast("OnApplicationPause", pause);
        public static void ApplicationQuit() => Broadcast("OnApplicationQuit");

        /// <summary>What Unity does at quit: OnApplicationQuit, then every object is destroyed with its messages.</summary>
        public static void Quit()
        {
            ApplicationQuit();
            var roots = GameObject.all.Where(o => o.transform.parent == null && !o.isPrefab).ToList();
            foreach (var g in roots) Deactivate(g);
            foreach (var g in roots) DestroyNow(g);
        }

        /// <summary>Unloads the scene: every object is dropped without messages and time restarts.</summary>
        public static void Reset()
        {
            foreach (var g in GameObject.all.ToList()) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            GameObject.all.Clear();
            behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); Exceptions.Clear();
            Time.time = 0; Time.frameCount = 0;
            Application.ResetEvents();
            Input.ResetState();
            PhysicsWorld.Reset();
            AndroidJavaRegistry.Reset();
            GoogleARCore.Frame.CameraImage = new GoogleARCore.CameraImage();
            HuaweiARUnitySDK.ARFrame.Reset();
            AssetBundle.UnloadAllAssetBundles(false);
        }

        static void Frame(float dt, bool realTime)
        {
            if (realTime) System.Threading.Thread.Sleep((int)(dt * 1000));
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            RunStarts();
            // No FixedUpdate message is ever sent, and physics steps exactly once per frame
            // whatever the frame length; Unity calls FixedUpdate at a fixed timestep, zero or more
            // times per frame.
            PhysicsWorld.Step();
            FixedStep?.Invoke();
            foreach (var b in behaviours.ToList()) if (Runs(b)) Send(b, "Update");
            foreach (var inv in invokes.ToList())
            {
                if (inv.due > Time.time || !invokes.Contains(inv)) continue;
                invokes.Remove(inv);
                if (!inv.mb.IsAlive) continue;
                if (inv.repeat >= 0) invokes.Add((inv.mb, inv.name, inv.due + Math.Max(inv.repeat, 0.0001f), inv.repeat));
                var m = FindMethod(inv.mb.GetType(), inv.name);
                if (m != null) Call(inv.mb, m, new object[0]);
            }
            ResumeCoroutines(false);
            foreach (var b in behaviours.ToList()) if (Runs(b)) Send(b, "LateUpdate");
            Application.BeforeRender();
            ResumeCoroutines(true);
            // Due destroys run last, after LateUpdate, the before-render callbacks and the
            // end-of-frame coroutines, so an object destroyed during Update still takes part in
            // those steps; Unity completes such a destruction before rendering.
            foreach (var d in destroyQueue.ToList())
                if (d.due <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.obj); }
            Input.EndFrame();
        }

        static bool Runs(Behaviour b) => b.IsAlive && b.started && b.enabledFlag && b.gameObject.activeInHierarchy;

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var pending = behaviours.Where(b => !b.started && b.awoken && b.IsAlive && b.enabledFlag && b.gameObject.activeInHierarchy).ToList();
                if (pending.Count == 0) return;
                foreach (var b in pending)
                {
                    if (b.started) continue;
                    b.started = true;
                    var m = FindMethod(b.GetType(), "Start");
                    if (m == null) continue;
                    object r = Call(b, m, new object[0]);
                    if (r is IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e);
                }
            }
        }

        // ---- lifecycle -------------------------------------------------------------------------

        internal static void Added(Component c)
        {
            if (c.gameObject.isPrefab) return;
            if (c is Behaviour b) behaviours.Add(b);
            if (c.gameObject.activeInHierarchy) Wake(c);
        }

        static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour) Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabledFlag && !b.enableCalled && c.IsAlive && c.gameObject.activeInHierarchy)
            {
                b.enableCalled = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (var g in go.transform.SelfAndDescendants().ToList())
            {
                if (!g.activeInHierarchy) continue;
                foreach (var c in g.components.ToList())
                {
                    if (c is Behaviour b && !behaviours.Contains(b)) behaviours.Add(b);
                    if (g.activeInHierarchy) Wake(c);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var g in go.transform.SelfAndDescendants().ToList())
                foreach (var c in g.components.ToList())
                {
                    if (c is MonoBehaviour mb) StopAll(mb);
                    if (c is Behaviour b && b.enableCalled)
                    {
                        b.enableCalled = false;
                        Send(b, "OnDisable");
                    }
                }
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (value) Wake(b);
            else if (b.enableCalled) { b.enableCalled = false; Send(b, "OnDisable"); }
        }

        internal static void ScheduleDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (var c in go.components.ToList()) DestroyComponent(c);
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                go.destroyed = true;
                go.transform.parentT?.children.Remove(go.transform);
                GameObject.all.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb) { StopAll(mb); CancelInvoke(mb, null); }
            if (c is Behaviour b && b.enableCalled) { b.enableCalled = false; Send(b, "OnDisable"); }
            if (c.awoken && c is MonoBehaviour) Send(c, "OnDestroy");
            c.destroyed = true;
            if (c is Behaviour bb) behaviours.Remove(bb);
        }

        static void Broadcast(string message, params object[] args)
        {
            foreach (var b in behaviours.ToList())
            {
                if (!b.IsAlive || !b.gameObject.activeInHierarchy || !(b is MonoBehaviour)) continue;
                var m = FindMethod(b.GetType(), message);
                if (m != null && m.GetParameters().Length == args.Length) Call(b, m, args);
            }
        }

        // ---- messages --------------------------------------------------------------------------

        /// <summary>The most derived method of that name, public or private, as Unity finds it.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methodCache)
            {
                if (methodCache.TryGetValue((type, name), out var cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition);
                methodCache[(type, name)] = found;
                return found;
            }
        }

        static void Send(Component c, string name)
        {
            var m = FindMethod(c.GetType(), name);
            if (m != null && m.GetParameters().Length == 0)
            {
                object r = Call(c, m, new object[0]);
                if (r is IEnumerator e && c is MonoBehaviour mb && name != "Start") mb.StartCoroutine(e);
            }
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); return null; }
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---- Invoke ----------------------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float repeat)
        {
            if (FindMethod(mb.GetType(), name) == null)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            invokes.Add((mb, name, Time.time + time, repeat));
        }
        internal static void CancelInvoke(MonoBehaviour mb, string name) => invokes.RemoveAll(i => i.mb == (object)mb && (name == null || i.name == name));
        internal static bool IsInvoking(MonoBehaviour mb, string name) => invokes.Any(i => i.mb == (object)mb && i.name == name);

        // ---- coroutines ------------------------------------------------------------------------

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)owner && c.root == routine).ToList()) co.Kill();
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)owner).ToList()) co.Kill();
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done) { coroutines.Remove(co); continue; }
                if (!co.owner.IsAlive || !co.owner.gameObject.activeInHierarchy) { co.Kill(); coroutines.Remove(co); continue; }
                if (Ready(co, endOfFrame)) Step(co);
                if (co.done) coroutines.Remove(co);
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            switch (co.waitingOn)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= co.resumeAt - 1e-5f;
                case Coroutine inner: return !endOfFrame && inner.done;
                case IEnumerator custom: return !endOfFrame && !custom.MoveNext();
                case AsyncOperation op: return !endOfFrame && op.isDone;
                default: return !endOfFrame;
            }
        }

        static void Step(Coroutine co)
        {
            co.waitingOn = null;
            while (!co.done && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); co.Kill(); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting) continue;
                        co.waitingOn = custom;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        co.waitingOn = w;
                        co.resumeAt = Time.time + w.seconds;
                        return;
                    default:
                        co.waitingOn = y;
                        return;
                }
            }
        }
    }
}
