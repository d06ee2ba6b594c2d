// Stand-in for UnityEngine's runtime services: Debug and its logger, Application, Screen, Input,
// SystemInfo, PlayerPrefs, Handheld, Resources, SceneManager, the inspector attributes and
// JsonUtility (handed on to Newtonsoft.Json with Unity's field rules). Values that the device or
// the editor would give are set by the host or a test.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class Logger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled) return false;
            if (logType == LogType.Exception) return true;
            return filterLogType == LogType.Exception || logType <= filterLogType;
        }
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();
        /// <summary>Set to false to keep the console quiet (tests); the log event still fires.</summary>
        public static bool WriteToConsole = true;

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context argument is ignored in this stub, unlike Unity, which uses it to select that
        /// object when the console message is clicked in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace);

        static void Write(LogType type, object message, string trace = null)
        {
            if (!unityLogger.IsLogTypeAllowed(type)) return;
            string text = message == null ? "Null" : message.ToString();
            if (WriteToConsole) Console.WriteLine("[" + type + "] " + text + (type == LogType.Exception ? "\n" + trace : ""));
            Application.Raise(text, trace ?? Environment.StackTrace, type);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Events.UnityAction onBeforeRender;
        static readonly object logLock = new object();

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsEditor;
        public static string dataPath { get; set; } = System.IO.Path.GetTempPath();
        public static string persistentDataPath { get; set; } = System.IO.Path.GetTempPath();
        public static string streamingAssetsPath { get; set; } = System.IO.Path.GetTempPath();
        /// <summary>
        /// This stub always gives true, unlike Unity, where isPlaying is false while the editor is
        /// not in play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0";
        /// <summary>Set when the game calls Quit; the host decides what that means.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>
        /// This stub only sets QuitRequested and keeps running, unlike Unity, which shuts down the
        /// player (and ignores the call in the editor).
        /// </summary>
        public static void Quit() { QuitRequested = true; }
        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);

        internal static void Raise(string condition, string trace, LogType type)
        {
            LogCallback handlers;
            lock (logLock) handlers = logMessageReceived;
            handlers?.Invoke(condition, trace, type);
        }
        internal static void BeforeRender() => onBeforeRender?.Invoke();
        internal static void ResetEvents() { logMessageReceived = null; onBeforeRender = null; QuitRequested = false; }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are settable fields with fixed defaults in this stub, unlike Unity,
        /// where they are read-only and report the current display.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = "PC";
        public static string deviceName { get; set; } = "stand-in";
        public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();
        /// <summary>
        /// This stub gives the same fixed identifier on every machine, unlike Unity, which reports
        /// an identifier specific to the device.
        /// </summary>
        public static string deviceUniqueIdentifier { get; set; } = "0";
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Mouse0 = 323 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Input as the host or a test sets it; "down" states last one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3];
        static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => mouseHeld[button];
        public static bool GetMouseButtonDown(int button) => mouseDown[button];
        public static int touchCount => touchList.Length;
        public static Touch[] touches => touchList.ToArray();
        public static Touch GetTouch(int index) => touchList[index];

        public static void PressKey(KeyCode key) { held.Add(key); down.Add(key); }
        public static void SetTouches(params Touch[] t) { touchList = t ?? new Touch[0]; }
        public static void PressMouse(int button) { mouseHeld[button] = mouseDown[button] = true; }
        public static void ReleaseMouse(int button) { mouseHeld[button] = false; }

        internal static void EndFrame() { down.Clear(); Array.Clear(mouseDown, 0, 3); }
        internal static void ResetState() { held.Clear(); down.Clear(); Array.Clear(mouseHeld, 0, 3); Array.Clear(mouseDown, 0, 3); touchList = new Touch[0]; mousePosition = Vector3.zero; }
    }

    /// <summary>In memory, for the run.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    }

    public static class Handheld
    {
        /// <summary>The device would vibrate; the stand-in counts and logs it.</summary>
        public static int VibrateCount { get; set; }
        public static void Vibrate() { VibrateCount++; Debug.Log("Handheld.Vibrate"); }
    }

    public static class Resources
    {
        /// <summary>
        /// This stub unloads nothing and just returns a new AsyncOperation, unlike Unity, which
        /// frees assets that nothing references any longer.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// These attribute constructors discard their arguments in this stub, unlike Unity, which keeps
    /// them in public fields such as header, min, max and tooltip for the inspector to read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } public SpaceAttribute() { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } public TextAreaAttribute() { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    /// <summary>Unity's JsonUtility rules on top of Newtonsoft.Json: public and [SerializeField]
    /// fields only, no properties; nested objects only of [Serializable] types; null strings, lists
    /// and objects are written as "", [] and a default object.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Include,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            return JsonConvert.DeserializeObject(json, type, settings);
        }

        sealed class UnityFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var members = new List<MemberInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    members.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => Reflect.Serialized(f) && Supported(f.FieldType)));
                return members;
            }

            static bool Supported(Type t)
            {
                if (t.IsArray) return Supported(t.GetElementType());
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Supported(t.GetGenericArguments()[0]);
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
                if (t.Namespace == "UnityEngine") return t.IsValueType;
                return t.IsSerializable;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                Type ft = ((FieldInfo)member).FieldType;
                if (ft == typeof(string) || ft.IsArray || (!ft.IsValueType && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft)))
                    p.ValueProvider = new DefaultForNull(p.ValueProvider, ft);
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (c.DefaultCreator == null && objectType.IsClass)
                    c.DefaultCreator = () => System.Runtime.Serialization.FormatterServices.GetUninitializedObject(objectType);
                return c;
            }
        }

        sealed class DefaultForNull : IValueProvider
        {
            readonly IValueProvider inner; readonly Type type;
            public DefaultForNull(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target)
            {
                object v = inner.GetValue(target);
                if (v != null) return v;
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                try { return Activator.CreateInstance(type); } catch (MissingMethodException) { return null; }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>No scene files exist here: a load is recorded for the host, which builds scenes itself.</summary>
    public static class SceneManager
    {
        public static readonly List<string> LoadedScenes = new List<string>();
        public static void LoadScene(string sceneName) { LoadedScenes.Add(sceneName); Debug.Log("LoadScene " + sceneName); }
        public static void LoadScene(int sceneBuildIndex) { LoadedScenes.Add(sceneBuildIndex.ToString()); Debug.Log("LoadScene " + sceneBuildIndex); }
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute { public MonoPInvokeCallbackAttribute(Type type) { } }
}
