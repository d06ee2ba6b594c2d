/*
 * Base for tests that drive the positioning SDK against one shared Servers instance, started
 * lazily from data/data.json, and the vpasplugin native library. The constructor resets server and
 * native state first, then sets every static SDK setting back to fixed values before any camera is
 * built, and Dispose resets the positioning controller before the scene itself is reset. Helpers
 * give the server addresses, twelve-float poses and unmanaged image planes the SDK takes, and Feed
 * drives real-time frames until a condition holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using StandInServers;
using SyneLio;
using UnityEngine;

/// <summary>Scene tests that run the positioning SDK against the stand-in servers and native library.</summary>
public abstract class SdkTest : SceneTest
{
    /// <summary>
    /// Held statically so the servers start once per run and are only Reset between tests.
    /// </summary>
    static Servers servers;
    protected static Servers Server => servers ?? (servers = Servers.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "data.json")));

    [DllImport("vpasplugin")] static extern void standin_reset();
    /// <summary>
    /// Takes twelve floats laid out as PoseArray builds them, the pose the native tracker reports.
    /// </summary>
    [DllImport("vpasplugin")] protected static extern void standin_set_device_pose(float[] pose);

    protected SdkTest(bool cameras = true)
    {
        // Server and native resets come first so no request or pose from the previous test reaches
        // this one.
        Server.Reset();
        standin_reset();
        GlobalDataBundles.IfCreateSessionSuccess = false;
        GlobalDataBundles.ServerReturnSuccess = false;
        GlobalDataBundles.FirstTimeSend = true;
        GlobalDataBundles.SESSIONID = "session id";
        GlobalDataBundles.version = GlobalDataBundles.VERSION.OPEN;
        GlobalDataBundles.vpasMode = GlobalDataBundles.VPASMODE.WITHTRACKING;
        GlobalDataBundles.cameraMode = GlobalDataBundles.CAMERAMODE.WITHDEVICECAMERA;
        GlobalDataBundles.backgroundMode = GlobalDataBundles.BACKGROUNDMODE.WITHBACKGROUND;
        // Row-major pinhole matrix: focal length 1200 on both axes and principal point 640,360,
        // the centre of the 1280 by 720 size set just below.
        GlobalDataBundles.CameraIntrinsics = new float[] { 1200, 0, 640, 0, 1200, 360, 0, 0, 1 };
        GlobalDataBundles.UseCustomCameraIntrinsics = false;
        GlobalDataBundles.AdjustWidth = 1280;
        GlobalDataBundles.AdjustHeight = 720;
        GlobalDataBundles.VpasGetCameraIntrinsicsUrl = "http://127.0.0.1:8000/ar-vps-ui/getcameraparams";
        // Work queued for the main thread by an earlier test would otherwise run in this one.
        VPASControllerOnlyLoc.ExecuteOnMainThread.Clear();
        HttpTaskUtility.ExecuteOnMainThread.Clear();
        var config = ARSynSingleton<ARConfig>.Instance;
        config.AppID = config.UserKey = config.SecretKey = config.ArMapKey = config.ResourceId = config.ProjectId = null;
        ARDebugBAR.IsLog = false;
        ARGlobalDefs.platform = ARGlobalDefs.PLATFORM.UNITY_EDITOR;
        // Tests that build their own cameras pass false; the others get a MainCamera-tagged camera
        // for Camera.main and a camera found by the name ARContentCamera.
        if (!cameras) return;
        var camera = Make<Camera>("Main Camera");
        camera.tag = "MainCamera";
        Make<Camera>("ARContentCamera");
    }

    public override void Dispose()
    {
        var vpas = UnityEngine.Object.FindObjectOfType<VPASControllerInterface>();
        // Runs before the base reset, while the controller still exists in the scene.
        if (vpas != null) vpas.ResetVPAS();
        base.Dispose();
    }

    protected static void OnPlatform(RuntimePlatform platform) { Application.platform = platform; }

    /// <summary>The positioning server's addresses, as the AR controllers give them.</summary>
    protected static VPASControllerInterface Vpas()
    {
        var vpas = VPASControllerInterface.Instance;
        vpas.SetVpasServerDataForOpenMap("http://127.0.0.1:", "8999/vpas/resourcepoiid", "8000/ar-vps-ui/createlocatesession",
            "8000/ar-vps-ui/getlocation", "8000/ar-vps-ui/trackframe", "8000/ar-vps-ui/destroylocatesession");
        return vpas;
    }

    /// <summary>Twelve floats: row-major rotation, then translation, as TrackFrame takes them.</summary>
    protected static float[] PoseArray(Quaternion rotation, Vector3 position)
    {
        // Unit scale keeps the upper 3 by 3 block a pure rotation; m03, m13 and m23 form the
        // translation column.
        Matrix4x4 m = Matrix4x4.TRS(position, rotation, Vector3.one);
        return new[] { m.m00, m.m01, m.m02, m.m10, m.m11, m.m12, m.m20, m.m21, m.m22, m.m03, m.m13, m.m23 };
    }

    /// <summary>
    /// Fills a width by height plane of one byte per pixel, row by row, from pixel(x, y), in
    /// unmanaged memory that the caller owns and frees with Marshal.FreeHGlobal.
    /// </summary>
    protected static IntPtr Plane(int width, int height, Func<int, int, byte> pixel)
    {
        var bytes = new byte[width * height];
        for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) bytes[y * width + x] = pixel(x, y);
        IntPtr p = Marshal.AllocHGlobal(bytes.Length);
        Marshal.Copy(bytes, 0, p, bytes.Length);
        return p;
    }

    /// <summary>Runs real-time frames, calling feed before each, until done holds.</summary>
    protected static bool Feed(Action feed, Func<bool> done, int maxFrames = 120)
    {
        // done is tested before each feed, so nothing is fed once it holds; the last call tells
        // whether it held within maxFrames frames of 0.05.
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            feed();
            PlayerLoop.RunFrames(1, 0.05f, realTime: true);
        }
        return done();
    }

    /// <summary>
    /// Counts every /trackframe request the shared server has seen since its last Reset.
    /// </summary>
    protected int TrackRequests() => Server.Requests.Count(r => r.EndsWith("/trackframe"));

    /// <summary>
    /// Counts each callback and keeps the last pose given by either success callback.
    /// </summary>
    protected class Events : IVPASLocEventHandler, IVPASTrackEventHandler, IVideoDecodeEventHandler
    {
        public int LocOk, LocFail, TrackOk, TrackFail, VideoEnd;
        public Matrix4x4 Rotation;
        public Vector4 Translation;
        public void OnVPASLocSuccess(Matrix4x4 r, Vector4 t) { LocOk++; Rotation = r; Translation = t; }
        public void OnVPASLocFailed() { LocFail++; }
        public void OnVPASTrackSuccess(Matrix4x4 r, Vector4 t) { TrackOk++; Rotation = r; Translation = t; }
        public void OnVPASTrackFailed() { TrackFail++; }
        public void OnVideoFinished() { VideoEnd++; }
    }
}
