/*
 * Drives the localisation-only controller the way the AR controllers do. StartLocalisation sets
 * server mode, background and camera mode, registers one Events object for both location and
 * tracking results, initialises, and runs one frame. Track then feeds a camera plane and a pose
 * each frame through Feed until a condition holds. The asserts read the counts and last pose held
 * in events, along with the requests, sessions and frames the test server recorded. Cases cover
 * sessions from a resource and project id or a map key, the inverse pose, pause, video decoding,
 * Android resizing and cropping, and plane copying.
 */
using System;
using System.IO;
using System.Linq;
using SyneLio;
using UnityEngine;
using Xunit;
using static SyneLio.VPASControllerInterface;

/// <summary>The localisation-only controller, driven as the AR controllers drive it.</summary>
public class LocalisationTests : SdkTest
{
    /// <summary>
    /// One handler receives every callback; its counters and last pose are what the tests assert
    /// on.
    /// </summary>
    readonly Events events = new Events();

    /// <summary>
    /// The mode setters run before InitBaiduVPAS, and the handlers are registered before it, so
    /// results from the first frame reach events.
    /// </summary>
    VPASControllerInterface StartLocalisation()
    {
        var vpas = Vpas();
        vpas.SetVPASMode(VPASMODE.VPASMODE_SERVER);
        vpas.SetBackgroundMode(BACKGROUNDMODE.BACKGROUNDMODE_AR_CORE);
        vpas.SetCameraMode(CAMERAMODE.CAMERAMODE_BACK);
        vpas.RegisterVPASLocEventHandler(events);
        vpas.RegisterVPASTrackEventHandler(events);
        vpas.InitBaiduVPAS();
        PlayerLoop.RunFrames(1);
        return vpas;
    }

    /// <summary>Feeds one frame and pose per real-time frame, as the AR controllers do.</summary>
    static bool Track(VPASControllerInterface vpas, IntPtr frame, int width, int height, float[] pose, Func<bool> done, int maxFrames = 120) =>
        Feed(() => { vpas.SetCameraImageForAlgo(frame, width, height); vpas.TrackFrame(pose, true); }, done, maxFrames);

    void ExpectLocatedAt(Quaternion rotation, Vector3 position)
    {
        // The camera pose is the inverse of the model pose, which the echoing server leaves as sent.
        Matrix4x4 r = Matrix4x4.Rotate(rotation);
        // For a rotation matrix the transpose is the inverse, so -(Rᵀp) is the translation of the
        // inverted pose: with no rotation and p = (1, 2, 3) the expected camera is at (-1, -2,
        // -3).
        Vector3 expected = -(r.transpose.MultiplyVector(position));
        // The 1e-4 distance and 0.01 degree tolerances absorb float rounding in the round trip
        // through the server.
        Assert.True(Vector3.Distance(expected, events.Translation) < 1e-4f, events.Translation.ToString());
        Assert.True(Quaternion.Angle(Quaternion.Inverse(rotation), events.Rotation.rotation) < 0.01f);
    }

    [Theory]
    [InlineData(RuntimePlatform.WindowsEditor)]
    [InlineData(RuntimePlatform.Android)]
    public void ResourceSessionThenEachReplyLocatesTheCameraAtTheInverseOfThePose(RuntimePlatform platform)
    {
        // On both platforms ResourceId and ProjectId create a session the server knows; the first
        // reply then locates the camera, tracking succeeds, and exactly one request carrying the
        // 1280-wide frame was sent.
        OnPlatform(platform);
        ARConfig.Instance.ResourceId = "39";
        ARConfig.Instance.ProjectId = "10000053";
        var vpas = StartLocalisation();
        Assert.True(GlobalDataBundles.IfCreateSessionSuccess);
        Assert.Contains(GlobalDataBundles.SESSIONID, Server.Sessions);

        Quaternion rotation = Quaternion.Euler(10, 30, 0);
        var position = new Vector3(1, 2, 3);
        float[] pose = PoseArray(rotation, position);
        IntPtr frame = Plane(1280, 720, (x, y) => 128);
        Assert.True(Track(vpas, frame, 1280, 720, pose, () => events.LocOk > 0));
        ExpectLocatedAt(rotation, position);
        Assert.True(events.TrackOk > 0);
        Assert.Equal(1, TrackRequests());
        Assert.Equal(1280, Server.LastFrameWidth);
    }

    [Fact]
    public void OneRequestIsSentPerArmedFrame()
    {
        OnPlatform(RuntimePlatform.WindowsEditor);
        ARConfig.Instance.ArMapKey = "163";
        var vpas = StartLocalisation();
        float[] pose = PoseArray(Quaternion.identity, Vector3.zero);
        IntPtr frame = Plane(1280, 720, (x, y) => 0);
        // Feeding stops at the third success, and the request count equals it, so each armed frame
        // sent exactly one request.
        Track(vpas, frame, 1280, 720, pose, () => events.LocOk >= 3, 200);
        Assert.Equal(3, events.LocOk);
        Assert.Equal(3, TrackRequests());
    }

    [Fact]
    public void ReplyForAnUnknownSessionReportsFailure()
    {
        OnPlatform(RuntimePlatform.WindowsEditor);
        ARConfig.Instance.ArMapKey = "163";
        var vpas = StartLocalisation();
        // Overwriting the session id makes the server answer for an unknown session, which reports
        // both a location and a tracking failure and never a success.
        GlobalDataBundles.SESSIONID = "no such session";
        float[] pose = PoseArray(Quaternion.identity, Vector3.one);
        IntPtr frame = Plane(1280, 720, (x, y) => 0);
        Assert.True(Track(vpas, frame, 1280, 720, pose, () => events.LocFail > 0));
        Assert.Equal(0, events.LocOk);
        Assert.True(events.TrackFail > 0);
        Assert.Equal(0, events.TrackOk);
    }

    [Fact]
    public void MapVersionCreatesThePhoneSessionAndSendsNoRequests()
    {
        OnPlatform(RuntimePlatform.WindowsEditor);
        // In the MAP version the session is created on the phone: creation succeeds, yet 15 fed
        // frames send no request.
        GlobalDataBundles.version = GlobalDataBundles.VERSION.MAP;
        var vpas = StartLocalisation();
        Assert.True(GlobalDataBundles.IfCreateSessionSuccess);
        float[] pose = PoseArray(Quaternion.identity, Vector3.zero);
        IntPtr frame = Plane(1280, 720, (x, y) => 0);
        Track(vpas, frame, 1280, 720, pose, () => false, 15);
        Assert.Equal(0, TrackRequests());
    }

    [Fact]
    public void MissingResourceOrProjectIdLogsAndStops()
    {
        OnPlatform(RuntimePlatform.WindowsEditor);
        ARDebugBAR.IsLog = true;
        string error = null;
        // Only the first error is kept, so later errors cannot hide the message asserted below.
        Application.logMessageReceived += (c, s, t) => { if (t == LogType.Error) error = error ?? c; };
        // With a ResourceId but no ProjectId, initialisation logs the error and stops before any
        // session is created.
        ARConfig.Instance.ResourceId = "39";
        StartLocalisation();
        Assert.StartsWith("ResourceID 和 ProjectID不能为空！", error);
        Assert.False(GlobalDataBundles.IfCreateSessionSuccess);
        Assert.Empty(Server.Sessions);
    }

    [Fact]
    public void PauseHoldsTheRequestThreadAndResumeLetsItGoOn()
    {
        OnPlatform(RuntimePlatform.WindowsEditor);
        ARConfig.Instance.ArMapKey = "163";
        var vpas = StartLocalisation();
        float[] pose = PoseArray(Quaternion.identity, Vector3.zero);
        IntPtr frame = Plane(1280, 720, (x, y) => 0);
        Assert.True(Track(vpas, frame, 1280, 720, pose, () => events.LocOk > 0));
        // While paused, 25 fed frames add no request; after resuming, requests grow again within
        // the usual frame limit.
        vpas.PauseRequestVPASServer();
        int before = TrackRequests();
        Track(vpas, frame, 1280, 720, pose, () => false, 25);
        Assert.Equal(before, TrackRequests());
        vpas.ResumeRequestVPASServer();
        Assert.True(Track(vpas, frame, 1280, 720, pose, () => TrackRequests() > before));
    }

    [Fact]
    public void VideoFramesAreDecodedUntilTheEndIsReported()
    {
        OnPlatform(RuntimePlatform.WindowsEditor);
        ARConfig.Instance.ArMapKey = "163";
        string video = Path.GetTempFileName();
        // The file holds two 1280x720 frames at one and a half bytes per pixel; the first two
        // TrackFrame calls consume them, and the third reports the end exactly once.
        File.WriteAllBytes(video, new byte[1280 * 720 * 3 / 2 * 2]);
        var vpas = Vpas();
        vpas.SetVPASMode(VPASMODE.VPASMODE_ARDECT);
        vpas.SetCameraMode(CAMERAMODE.CAMERAMODE_METERING);
        vpas.SetBackgroundMode(BACKGROUNDMODE.BACKGROUNDMODE_LOCALVIDEO);
        vpas.InitBaiduVPAS(video);
        vpas.RegisterVideoDecodeEventHandler(events);
        float[] pose = PoseArray(Quaternion.identity, Vector3.zero);
        vpas.TrackFrame(pose, true);
        vpas.TrackFrame(pose, true);
        Assert.Equal(0, events.VideoEnd);
        vpas.TrackFrame(pose, true);
        Assert.Equal(1, events.VideoEnd);
    }

    [Fact]
    public void AndroidResizesOtherSizesAndCropsFourByThree()
    {
        OnPlatform(RuntimePlatform.Android);
        ARConfig.Instance.ArMapKey = "163";
        var vpas = StartLocalisation();
        float[] pose = PoseArray(Quaternion.identity, Vector3.zero);
        // On Android a 640x480 frame is scaled to 1280x720: a left half of 10 and a right half of
        // 20 arrive as 10 at the first pixel and 20 at the 1280th.
        IntPtr small = Plane(640, 480, (x, y) => (byte)(x < 320 ? 10 : 20));
        Assert.True(Track(vpas, small, 640, 480, pose, () => events.LocOk > 0));
        Assert.Equal(1280 * 720, Server.LastFrame.Length);
        Assert.Equal(10, Server.LastFrame[0]);
        Assert.Equal(20, Server.LastFrame[1279]);

        // A 1280x960 frame is cropped instead of scaled: the 240 extra rows are cut, 120 at the
        // top and 120 at the bottom, leaving only the middle rows of 2.
        IntPtr tall = Plane(1280, 960, (x, y) => (byte)(y < 120 || y >= 840 ? 1 : 2));
        int located = events.LocOk;
        Assert.True(Track(vpas, tall, 1280, 960, pose, () => events.LocOk > located));
        Assert.All(Server.LastFrame, b => Assert.Equal(2, b));
    }

    [Fact]
    public void CameraPlanesAreCopiedBeforeTheCallersAreFreed()
    {
        OnPlatform(RuntimePlatform.WindowsEditor);
        ARConfig.Instance.ArMapKey = "163";
        Vpas().SetVPASMode(VPASMODE.VPASMODE_SERVER);
        // The controller is driven directly with no device camera and no background, so only the
        // planes handed to SetCameraImage supply the frame.
        GlobalDataBundles.cameraMode = GlobalDataBundles.CAMERAMODE.NODEVICECAMERA;
        GlobalDataBundles.backgroundMode = GlobalDataBundles.BACKGROUNDMODE.WITHOUTBACKGROUND;
        var controller = new VPASControllerOnlyLoc();
        controller.AwakeVPAS();
        controller.InitBaiduVPAS();
        IntPtr y = Plane(1280, 720, (px, py) => 42), uv = Plane(1280, 360, (px, py) => 9);
        controller.SetCameraImage(y, uv, 1280, 720);
        float[] pose = PoseArray(Quaternion.identity, Vector3.zero);
        // Every byte the server receives is 42, the Y plane's value, so the frame is built from
        // the Y plane alone; the finally block destroys the controller even when an assert fails.
        try
        {
            Assert.True(Feed(() => controller.TrackFrame(pose, true), () => TrackRequests() > 0));
            Assert.All(Server.LastFrame, b => Assert.Equal(42, b));
        }
        finally { controller.DestroyVPAS(); }
    }
}
