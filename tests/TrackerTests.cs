/*
 * Runs the tracker controller on the Android path with map key 163 and one Events object
 * registered for both localisation and tracking. The first test sets a device pose in the native
 * library and checks that server intrinsics reach both cameras and the Java tracker before the
 * reported pose matches; the second calls the SDK's set_session_id callback with an empty and then
 * an unknown session.
 */
using System.Linq;
using SyneLio;
using UnityEngine;
using Xunit;

/// <summary>The tracker controller on Android: the native tracker localises through the SDK's callback.</summary>
public class TrackerTests : SdkTest
{
    readonly Events events = new Events();

    VPASControllerInterface StartTracker()
    {
        OnPlatform(RuntimePlatform.Android);
        ARConfig.Instance.ArMapKey = "163";
        var vpas = Vpas();
        vpas.RegisterVPASLocEventHandler(events);
        vpas.RegisterVPASTrackEventHandler(events);
        vpas.InitBaiduVPAS();
        return vpas;
    }

    [Fact]
    public void TrackerLocatesEachFrameAfterIntrinsicsCallbackAndCamera()
    {
        var rotation = Quaternion.Euler(0, 90, 0);
        standin_set_device_pose(PoseArray(rotation, new Vector3(0, 0, 2)));
        StartTracker();
        // Up to 30 frames are allowed for the first tracking success.
        Assert.True(PlayerLoop.RunUntil(() => events.TrackOk > 0, 30));

        // Intrinsics from the server reached both cameras and the native tracker.
        Assert.Equal(1100f, GlobalDataBundles.CameraIntrinsics[0]);
        // Camera.main gets the transpose of the projection matrix, while the content camera gets
        // it as is.
        Assert.Equal(GlobalDataBundles.GetProjectMatrix().transpose, Camera.main.projectionMatrix);
        Assert.Equal(GlobalDataBundles.GetProjectMatrix(), GameObject.Find("ARContentCamera").GetComponent<Camera>().projectionMatrix);
        Assert.Contains("initTracker", AndroidStandIns.Created.Where(o => o.ClassName.EndsWith("VPASManager")).SelectMany(o => o.Calls));
        Assert.Contains("openCamera", AndroidStandIns.Created.First(o => o.ClassName.EndsWith("CameraManagerThread")).Calls);

        // The located pose comes back with y mirrored, and the camera is its inverse.
        Matrix4x4 model = GlobalDataBundles.InvertYM * Matrix4x4.TRS(new Vector3(0, 0, 2), rotation, Vector3.one) * GlobalDataBundles.InvertYM;
        Matrix4x4 camera = model.inverse;
        // Only the translation column is compared, within 1e-4 to allow for float error.
        Assert.True(Vector3.Distance(camera.GetColumn(3), events.Translation) < 1e-4f);
        Assert.True(events.LocOk > 0);
        Assert.True(TrackRequests() > 0);
    }

    [Fact]
    public void NoTrackerFrameLeavesTheListenersAndANotLocatedFrameFails()
    {
        StartTracker();
        Assert.True(PlayerLoop.RunUntil(() => events.TrackOk > 0, 30));
        // An empty session id with 0 adds neither a success nor a failure over three frames.
        AndroidPlugins.set_session_id("", 0);
        int ok = events.TrackOk, failed = events.TrackFail;
        PlayerLoop.RunFrames(3);
        Assert.Equal(ok, events.TrackOk);
        Assert.Equal(failed, events.TrackFail);

        // An unknown session id gives one tracking failure within a single frame and a
        // localisation failure as well.
        AndroidPlugins.set_session_id("unknown", 7);
        PlayerLoop.RunFrames(1);
        Assert.Equal(failed + 1, events.TrackFail);
        Assert.True(events.LocFail > 0);
    }
}
