// Stand-ins for the Java side an Android build would have: the Unity activity (whose
// UnityCallNative the native app answers - the host sets that answer), Toast, Environment, and the
// positioning SDK's Java helpers (video, camera and tracker managers, auth module, token tool,
// gesture, human pose and IMU bridges). Device parts stay plain; the licence and token helpers
// always refuse. Each object records the methods called on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A Java object made of named C# methods; it records every call.</summary>
    public class JavaObjectStandIn : JavaStandIn
    {
        public readonly string ClassName;
        public readonly List<string> Calls = new List<string>();
        readonly Dictionary<string, Func<object[], object>> methods = new Dictionary<string, Func<object[], object>>();
        public JavaObjectStandIn(string className) { ClassName = className; }
        public JavaObjectStandIn On(string method, Func<object[], object> body) { methods[method] = body; return this; }
        public JavaObjectStandIn On(string method, Action<object[]> body) { methods[method] = a => { body(a); return null; }; return this; }
        public override object Call(string method, object[] args)
        {
            lock (Calls) Calls.Add(method);
            return methods.TryGetValue(method, out var f) ? f(args) : base.Call(method, args);
        }
    }

    /// <summary>A Java class: its constructor, static methods and static fields.</summary>
    public class JavaClassStandIn : JavaStandIn
    {
        readonly Func<object[], JavaStandIn> constructor;
        readonly Dictionary<string, Func<object[], object>> statics = new Dictionary<string, Func<object[], object>>();
        readonly Dictionary<string, Func<object>> fields = new Dictionary<string, Func<object>>();
        public JavaClassStandIn(Func<object[], JavaStandIn> constructor = null) { this.constructor = constructor; }
        public JavaClassStandIn Static(string method, Func<object[], object> body) { statics[method] = body; return this; }
        public JavaClassStandIn Field(string name, Func<object> value) { fields[name] = value; return this; }
        public override JavaStandIn New(object[] args)
        {
            if (constructor == null) return base.New(args);
            var o = constructor(args);
            if (o is JavaObjectStandIn j) lock (AndroidStandIns.Created) AndroidStandIns.Created.Add(j);
            return o;
        }
        public override object CallStatic(string method, object[] args) => statics.TryGetValue(method, out var f) ? f(args) : base.CallStatic(method, args);
        public override object GetStatic(string field) => fields.TryGetValue(field, out var f) ? f() : base.GetStatic(field);
    }

    public static class AndroidStandIns
    {
        /// <summary>Every SDK helper object made so far.</summary>
        public static readonly List<JavaObjectStandIn> Created = new List<JavaObjectStandIn>();
        /// <summary>Toasts shown, in order.</summary>
        public static readonly List<string> Toasts = new List<string>();
        /// <summary>The native app's answer to UnityCallNative(command, data); the host sets it.</summary>
        public static Action<string, string> UnityCallNative;
        /// <summary>What the device reports; the host sets it.</summary>
        public static bool Qualcomm;

        public static readonly JavaObjectStandIn Activity = new JavaObjectStandIn("com.unity3d.player.UnityPlayerActivity");

        static AndroidStandIns()
        {
            var context = new JavaObjectStandIn("android.content.Context");
            Activity.On("getApplicationContext", a => (object)context)
                .On("runOnUiThread", a => ((AndroidJavaRunnable)a[0])())
                .On("UnityCallNative", a =>
                {
                    Debug.Log("UnityCallNative " + a[0] + " " + a[1]);
                    UnityCallNative?.Invoke((string)a[0], (string)a[1]);
                });
        }

        /// <summary>The classes a device with the SDK's Android plug-in has.</summary>
        internal static void RegisterDefaults()
        {
            lock (Created) Created.Clear();
            Toasts.Clear();
            AndroidJavaRegistry.Register("com.unity3d.player.UnityPlayer", new JavaClassStandIn().Field("currentActivity", () => Activity));
            AndroidJavaRegistry.Register("android.widget.Toast", new JavaClassStandIn().Static("makeText", a =>
                new JavaObjectStandIn("android.widget.Toast").On("show", _ => { Toasts.Add((string)a[1]); Debug.Log("Toast: " + a[1]); })));
            AndroidJavaRegistry.Register("android.os.Environment", new JavaClassStandIn(a => new JavaObjectStandIn("android.os.Environment"))
                .Static("getExternalStorageDirectory", a => new JavaObjectStandIn("java.io.File").On("getAbsolutePath", _ => (object)Application.persistentDataPath)));

            // The SDK's helpers, matched on the end of their class names.
            Helper("*ARUnityBridge", o => o.On("initContext", a => { }).On("initIMU", a => { })
                .On("getDeviceUuid", a => (object)SystemInfo.deviceUniqueIdentifier), c => c.Static("testBridge", a => null));
            Helper("*ARUnityPaddle", o => o.On("initPaddle", a => (object)(File.Exists((string)a[0]) ? 0 : -1))
                .On("paddleFromPixelsBuffer", a => new float[0]).On("release", a => (object)true));
            Helper("*.androidtoolmanager.AndroidTool", o => o.On("SetContext", a => { }).On("initEvent", a => { })
                .On("GetTokenAIP", a => null));
            Helper("*ARUnityHumanPose", o => o.On("isQualcomm", a => (object)Qualcomm).On("unityInitPost", a => { }).On("unityARBodyRelease", a => { }));
            Helper("*.vpasplugin.AuthModule", o => o.On("initAuth", a => { }).On("getAuthResult", a => (object)(-1)));
            Helper("*.VideoManager", VideoManager);
            Helper("*.CameraManagerThread", o => o.On("openCamera", a => (object)true).On("stopCamera", a => { }));
            Helper("*.VPASManager", o => o.On("initTracker", a => { }).On("setMockCamera", a => { }));
        }

        static void Helper(string pattern, Action<JavaObjectStandIn> methods, Action<JavaClassStandIn> statics = null)
        {
            var cls = new JavaClassStandIn(a => { var o = new JavaObjectStandIn(pattern.TrimStart('*')); methods(o); return o; });
            statics?.Invoke(cls);
            AndroidJavaRegistry.Register(pattern, cls);
        }

        static void VideoManager(JavaObjectStandIn o)
        {
            string path = null;
            o.On("init", a => { }).On("updateTexture", a => (object)0).On("stopSendFrameThread", a => { })
                .On("setVideoPath", a => path = (string)a[0])
                .On("initVideoManager", a => (object)(path != null && File.Exists(path)))
                .On("getFrameDataFromAndroid", a => new byte[0])
                .On("setPaused", a => { })
                .On("getVideoFilePaths", a => Directory.Exists((string)a[0])
                    ? Directory.GetFiles((string)a[0]).Where(f => new[] { ".mp4", ".yuv", ".h264" }.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f).ToArray()
                    : new string[0]);
        }
    }
}
