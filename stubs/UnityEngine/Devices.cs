// Stand-ins for the device side: the Android Java bridge (AndroidJavaClass/Object find C# stand-ins
// registered by Java class name), camera permission, NavMeshAgent, VideoPlayer, Unity.Collections'
// NativeArray, and the AR device SDKs (ARFoundation/ARSubsystems, GoogleARCore, HuaweiARUnitySDK,
// the ARKit option types). AR cameras hand out a grey Y plane of a size the host sets and the pose
// the host gives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public struct Pose
    {
        public Vector3 position;
        public Quaternion rotation;
        public Pose(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public delegate void AndroidJavaRunnable();

    /// <summary>A camera's grey Y plane in a buffer the device owns and reuses, as the AR SDKs do.</summary>
    internal sealed class GreyPlane
    {
        IntPtr buffer;
        int size;
        internal IntPtr Fill(int width, int height, byte grey)
        {
            if (size != width * height) { buffer = Marshal.AllocHGlobal(width * height); size = width * height; }
            Marshal.Copy(Enumerable.Repeat(grey, size).ToArray(), 0, buffer, size);
            return buffer;
        }
    }

    /// <summary>
    /// A Java class as C# code: static members are called on the class stand-in, instance members on
    /// the object that <see cref="New"/> returns. Unknown members throw as the JNI bridge does.
    /// </summary>
    public abstract class JavaStandIn
    {
        public virtual JavaStandIn New(object[] args) => throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor");
        public virtual object Call(string method, object[] args) => throw new AndroidJavaException("java.lang.NoSuchMethodError: no method " + method);
        public virtual object CallStatic(string method, object[] args) => throw new AndroidJavaException("java.lang.NoSuchMethodError: no static method " + method);
        public virtual object GetStatic(string field) => throw new AndroidJavaException("java.lang.NoSuchFieldError: no static field " + field);
    }

    /// <summary>Java classes the running app has, by full class name; a name registered as
    /// "*suffix" stands for every class whose name ends so.</summary>
    public static class AndroidJavaRegistry
    {
        static readonly Dictionary<string, JavaStandIn> classes = new Dictionary<string, JavaStandIn>();
        static AndroidJavaRegistry() { AndroidStandIns.RegisterDefaults(); }
        public static void Register(string className, JavaStandIn standIn) { lock (classes) classes[className] = standIn; }
        /// <summary>Back to the classes of a device with the SDK's plug-in.</summary>
        public static void Reset() { lock (classes) classes.Clear(); AndroidStandIns.RegisterDefaults(); }
        internal static JavaStandIn Find(string className)
        {
            lock (classes)
            {
                if (classes.TryGetValue(className, out var s)) return s;
                var match = classes.FirstOrDefault(c => c.Key.StartsWith("*") && className.EndsWith(c.Key.Substring(1)));
                if (match.Value != null) return match.Value;
            }
            throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal JavaStandIn instance;
        internal JavaStandIn cls;
        internal AndroidJavaObject() { }
        internal AndroidJavaObject(JavaStandIn instance) { this.instance = instance; }
        public AndroidJavaObject(string className, params object[] args)
        {
            cls = AndroidJavaRegistry.Find(className);
            instance = cls.New(Unwrap(args));
        }

        public void Call(string methodName, params object[] args) => instance.Call(methodName, Unwrap(args));
        public T Call<T>(string methodName, params object[] args) => Convert<T>(instance.Call(methodName, Unwrap(args)));
        public T CallStatic<T>(string methodName, params object[] args) => Convert<T>(Class(methodName).CallStatic(methodName, Unwrap(args)));
        public void CallStatic(string methodName, params object[] args) => Class(methodName).CallStatic(methodName, Unwrap(args));
        public T GetStatic<T>(string fieldName) => Convert<T>(Class(fieldName).GetStatic(fieldName));
        /// <summary>
        /// Dispose does nothing here, unlike Unity, where it releases the underlying Java
        /// reference.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Objects wrapped from a Java return value by Convert have no class set, so CallStatic and
        /// GetStatic on them throw NoSuchMethodError here, while Unity calls the static member on
        /// the object's own Java class.
        /// </summary>
        JavaStandIn Class(string member) => cls ?? throw new AndroidJavaException("java.lang.NoSuchMethodError: " + member);

        internal static object[] Unwrap(object[] args) =>
            (args ?? new object[0]).Select(a => a is AndroidJavaObject o ? o.instance : a).ToArray();
        internal static T Convert<T>(object r)
        {
            if (r == null) return default;
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)(r is JavaStandIn s ? new AndroidJavaObject(s) : (AndroidJavaObject)r);
            return (T)r;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { cls = AndroidJavaRegistry.Find(className); instance = cls; }
    }
}

namespace UnityEngine.Android
{
    public static class Permission
    {
        public const string Camera = "android.permission.CAMERA";
        /// <summary>Permissions the user has granted on this device; the host sets them.</summary>
        public static readonly HashSet<string> Granted = new HashSet<string>();
        /// <summary>
        /// Only reads the Granted set that the host fills, where Unity asks Android for the
        /// permission state.
        /// </summary>
        public static bool HasUserAuthorizedPermission(string permission) => Granted.Contains(permission);
    }
}

namespace UnityEngine.AI
{
    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    /// <summary>Straight-line paths: the corners run from the agent to its destination, and the
    /// agent moves along them at its speed each frame.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public bool isStopped;
        Vector3 dest;
        bool hasDest;
        readonly NavMeshPath current = new NavMeshPath();

        static NavMeshAgent() { PlayerLoop.FixedStep += MoveAll; }

        public Vector3 destination { get => hasDest ? dest : transform.position; set => SetDestination(value); }
        public bool hasPath => hasDest && isActiveAndEnabled;
        public NavMeshPath path
        {
            get
            {
                // The path is always either the two points [agent position, destination] or empty,
                // unlike Unity, which plans corners around obstacles on the NavMesh.
                current.corners = hasPath ? new[] { transform.position, dest } : new Vector3[0];
                return current;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) { Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh."); return false; }
            dest = target; hasDest = true;
            return true;
        }
        public void ResetPath() { hasDest = false; }

        void OnDisable() { hasDest = false; }

        /// <summary>
        /// Each agent with a path moves straight toward dest by speed * Time.deltaTime, with no
        /// acceleration, turning or avoidance, unlike Unity's agent. For example, speed 3.5 and
        /// deltaTime 0.02 move it 0.07 units per step.
        /// </summary>
        static void MoveAll()
        {
            foreach (var a in Object.FindObjectsOfType<NavMeshAgent>())
            {
                if (!a.hasPath || a.isStopped) continue;
                a.transform.position = Vector3.MoveTowards(a.transform.position, a.dest, a.speed * Time.deltaTime);
            }
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public string url;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play only sets the flag: nothing is loaded from url and no frames are produced, unlike
        /// Unity.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }
}

namespace UnityEngine.Playables
{
    /// <summary>Named by the video mock's using list; nothing in it is called.</summary>
    internal sealed class PlayableDirector { }
}

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        readonly T[] items;
        /// <summary>
        /// The allocator is ignored and the items live in a managed copy, and Dispose does nothing,
        /// so reads after Dispose still work here, where Unity's safety checks throw.
        /// </summary>
        public NativeArray(T[] array, Allocator allocator) { items = (T[])array.Clone(); }
        public int Length => items?.Length ?? 0;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public void Dispose() { }
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(items ?? new T[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.XR.ARSubsystems
{
    using Unity.Collections;

    public struct XRCameraConfiguration
    {
        public int width { get; set; }
        public int height { get; set; }
        public XRCameraConfiguration(int width, int height) { this.width = width; this.height = height; }
        public override string ToString() => width + "x" + height;
    }

    public struct XRCameraIntrinsics
    {
        public Vector2 focalLength { get; set; }
        public Vector2 principalPoint { get; set; }
        public Vector2Int resolution { get; set; }
    }

    /// <summary>A grey single-channel image of the configured size.</summary>
    public struct XRCpuImage : IDisposable
    {
        public enum Transformation { None = 0, MirrorX = 1, MirrorY = 2 }
        public struct ConversionParams
        {
            public TextureFormat outputFormat;
            public Transformation transformation;
            public ConversionParams(XRCpuImage image, TextureFormat format, Transformation transformation) { outputFormat = format; this.transformation = transformation; }
        }
        public int width { get; internal set; }
        public int height { get; internal set; }
        public bool valid { get; internal set; }
        internal byte grey;
        /// <summary>
        /// Ignores outputFormat and transformation, unlike ARFoundation, and writes one Grey byte
        /// per pixel up to bufferLength. For example, a 640x480 image into a 1000-byte buffer
        /// writes 1000 bytes.
        /// </summary>
        public void Convert(ConversionParams conversionParams, IntPtr destinationBuffer, int bufferLength)
        {
            var plane = Enumerable.Repeat(grey, Math.Min(bufferLength, width * height)).ToArray();
            Marshal.Copy(plane, 0, destinationBuffer, plane.Length);
        }
        public void Dispose() { valid = false; }
    }

    public class XRCameraSubsystem
    {
        /// <summary>What the device offers; the host sets it.</summary>
        public List<XRCameraConfiguration> Configurations = new List<XRCameraConfiguration>();
        public XRCameraConfiguration? currentConfiguration { get; set; }
        public byte Grey = 128;
        public NativeArray<XRCameraConfiguration> GetConfigurations(Allocator allocator) => new NativeArray<XRCameraConfiguration>(Configurations.ToArray(), allocator);
        public bool TryAcquireLatestCpuImage(out XRCpuImage cpuImage)
        {
            // Falls back to the first configuration when none is current. With no configurations,
            // c is default with width 0, so the image is invalid and the call returns false.
            var c = currentConfiguration ?? Configurations.FirstOrDefault();
            cpuImage = new XRCpuImage { width = c.width, height = c.height, valid = c.width > 0, grey = Grey };
            return cpuImage.valid;
        }
    }
}

namespace UnityEngine.XR.ARFoundation
{
    using UnityEngine.XR.ARSubsystems;

    public enum ARSessionState { None = 0, Unsupported, CheckingAvailability, NeedsInstall, Installing, Ready, SessionInitializing, SessionTracking }

    public struct ARSessionStateChangedEventArgs
    {
        public ARSessionState state { get; }
        public ARSessionStateChangedEventArgs(ARSessionState state) { this.state = state; }
    }

    public class ARSession : Behaviour
    {
        static ARSessionState current = ARSessionState.None;
        public static event Action<ARSessionStateChangedEventArgs> stateChanged;
        public static ARSessionState state
        {
            get => current;
            // The host drives the state through this setter. Setting the value it already has
            // raises no stateChanged event.
            set { if (current == value) return; current = value; stateChanged?.Invoke(new ARSessionStateChangedEventArgs(value)); }
        }
    }

    public class ARCameraManager : Behaviour
    {
        public XRCameraSubsystem subsystem { get; } = new XRCameraSubsystem();
        /// <summary>Intrinsics per configured size; the host sets them.</summary>
        public Func<XRCameraConfiguration, XRCameraIntrinsics> Intrinsics;
        public bool TryGetIntrinsics(out XRCameraIntrinsics cameraIntrinsics)
        {
            var c = subsystem.currentConfiguration ?? subsystem.Configurations.FirstOrDefault();
            // Returns false with default intrinsics until the host sets Intrinsics.
            cameraIntrinsics = Intrinsics != null ? Intrinsics(c) : default;
            return Intrinsics != null;
        }
    }
}

namespace GoogleARCore
{
    using UnityEngine;

    public enum SessionStatus { None = 0, Initializing = 1, Tracking = 100, LostTracking = 101, NotTracking = 102, FatalError = 200, ErrorApkNotAvailable = 201, ErrorPermissionNotGranted = 202 }

    public static class Session
    {
        public static SessionStatus Status { get; set; } = SessionStatus.Tracking;
    }

    public struct CameraConfig
    {
        public Vector2 ImageSize { get; set; }
    }

    public class ARCoreSession : Behaviour
    {
        public delegate int OnChooseCameraConfigurationDelegate(List<CameraConfig> supportedConfigurations);
        public OnChooseCameraConfigurationDelegate ChooseCallback { get; private set; }
        /// <summary>
        /// The callback is only stored and this stub never calls it, unlike ARCore, which calls it
        /// to choose a camera configuration.
        /// </summary>
        public void RegisterChooseCameraConfigurationCallback(OnChooseCameraConfigurationDelegate onChooseCameraConfiguration) { ChooseCallback = onChooseCameraConfiguration; }
    }

    /// <summary>The camera's grey Y plane; the camera owns the buffer, as ARCore does.</summary>
    public struct CameraImageBytes : IDisposable
    {
        public bool IsAvailable { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public IntPtr Y { get; internal set; }
        /// <summary>
        /// Dispose does nothing, unlike ARCore, which releases the image there. Y stays the
        /// camera's buffer and is overwritten by the next AcquireCameraImageBytes on the same
        /// CameraImage.
        /// </summary>
        public void Dispose() { }
    }

    public class CameraImage
    {
        public int Width = 1280, Height = 720;
        public bool Available = true;
        public byte Grey = 128;
        readonly GreyPlane plane = new GreyPlane();
        /// <summary>
        /// When Available is false, the result is default: IsAvailable false and a zero Y pointer.
        /// </summary>
        public CameraImageBytes AcquireCameraImageBytes() => !Available ? new CameraImageBytes()
            : new CameraImageBytes { IsAvailable = true, Width = Width, Height = Height, Y = plane.Fill(Width, Height, Grey) };
    }

    public static class Frame
    {
        public static CameraImage CameraImage { get; set; } = new CameraImage();
    }
}

namespace HuaweiARUnitySDK
{
    using UnityEngine;

    public class ARTrackable
    {
        public enum TrackingState { TRACKING = 0, PAUSED = 1, STOPPED = 2 }
    }

    public struct ARCameraIntrinsics
    {
        public Vector2 ARFocalLength { get; set; }
        public Vector2 ARPrincipalPoint { get; set; }
        public Vector2Int ARImageDimensions { get; set; }
    }

    public class ARCameraImageBytes : IDisposable
    {
        public bool IsAvailable { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public IntPtr Y { get; internal set; }
        public void Dispose() { }
    }

    /// <summary>The device frame; the host sets its state, intrinsics, preview size and pose.</summary>
    public static class ARFrame
    {
        public static bool TextureReady = true;
        public static ARCameraIntrinsics ImageIntrinsics { get; set; }
        public static int PreviewWidth = 1440, PreviewHeight = 1080;
        public static ARTrackable.TrackingState State = ARTrackable.TrackingState.TRACKING;
        public static Pose CameraPose = new Pose(Vector3.zero, Quaternion.identity);
        public static byte Grey = 128;

        public static bool TextureIsAvailable() => TextureReady;
        public static ARTrackable.TrackingState GetTrackingState() => State;
        public static Pose GetPose() => CameraPose;
        static GreyPlane plane = new GreyPlane();
        internal static void Reset() { plane = new GreyPlane(); }
        /// <summary>The preview's grey Y plane.</summary>
        public static ARCameraImageBytes AcquirPreviewImageBytes()
        {
            // A non-positive preview size gives empty bytes with IsAvailable false and no buffer.
            if (PreviewWidth <= 0 || PreviewHeight <= 0) return new ARCameraImageBytes();
            return new ARCameraImageBytes { IsAvailable = true, Width = PreviewWidth, Height = PreviewHeight, Y = plane.Fill(PreviewWidth, PreviewHeight, Grey) };
        }
    }
}

namespace UnityEngine.XR.iOS
{
    // ARKit options named by the video mock's inspector fields; plain stand-ins.
    public enum UnityARPlaneDetection { None = 0, Horizontal = 1, Vertical = 2, HorizontalAndVertical = 3 }
    public enum UnityARAlignment { UnityARAlignmentGravity, UnityARAlignmentGravityAndHeading, UnityARAlignmentCamera }
    public enum UnityAREnvironmentTexturing { UnityAREnvironmentTexturingNone, UnityAREnvironmentTexturingManual, UnityAREnvironmentTexturingAutomatic }
    public class ARReferenceImagesSet : Object { }
    public class ARReferenceObjectsSetAsset : Object { }
}
