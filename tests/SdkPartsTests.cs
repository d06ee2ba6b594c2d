/*
 * Checks login, the Android bridge and plugin objects, the server address helpers and the global
 * file, time and device-model utilities. Java-side behaviour is judged from the objects recorded
 * in AndroidStandIns and the method names in their Calls lists, and each Android test first
 * switches Application.platform through OnPlatform.
 */
using System;
using System.IO;
using System.Linq;
using SyneLio;
using UnityEngine;
using Xunit;

/// <summary>Login, the Android bridge to the SDK's Java helpers, and the SDK's utilities.</summary>
public class SdkPartsTests : SdkTest
{
    [Fact]
    public void LoginWithoutIdsOnlyShowsTheToast()
    {
        // An empty app id stops the login at the toast; the two frames give any request a chance
        // to fail, and OnRequestFailed must stay silent.
        OnPlatform(RuntimePlatform.Android);
        bool failed = false;
        ARLoginRequest.Instance.OnRequestFailed.AddListener(() => failed = true);
        VPASBundleDataController.Instance.LoginBaiduAR("", "key", "secret");
        PlayerLoop.RunFrames(2);
        Assert.Equal(new[] { "appID/userKey/secretKey 不能为空。" }, AndroidStandIns.Toasts);
        Assert.False(failed);
    }

    [Fact]
    public void LoginIsRefusedBecauseTheTokenToolGivesNoToken()
    {
        OnPlatform(RuntimePlatform.Android);
        ARGlobalDefs.platform = ARGlobalDefs.PLATFORM.ANDROID;
        bool failed = false;
        ARLoginRequest.Instance.OnRequestFailed.AddListener(() => failed = true);
        // With all three ids given, the login asks the AndroidTool object for a token through
        // GetTokenAIP, and without a token the request fails.
        VPASBundleDataController.Instance.LoginBaiduAR("app", "key", "secret");
        PlayerLoop.RunFrames(2);
        Assert.True(failed);
        Assert.Contains("GetTokenAIP", AndroidStandIns.Created.First(o => o.ClassName.EndsWith("AndroidTool")).Calls);
        // Only the plain editor value follows the login; Android counts as initialised whatever it gave.
        ARGlobalDefs.platform = ARGlobalDefs.PLATFORM.UNITY_EDITOR;
        Assert.False(VPASBundleDataController.Instance.CheckInitSuccess());
        ARGlobalDefs.platform = ARGlobalDefs.PLATFORM.ANDROID;
        Assert.True(VPASBundleDataController.Instance.CheckInitSuccess());
    }

    [Fact]
    public void JavaHelpersAnswerThroughTheBridge()
    {
        OnPlatform(RuntimePlatform.Android);
        var bridge = ARPluginInterface.Instance;
        string model = Path.GetTempFileName();
        // InitGestureRecog answers 0 for an existing model file and -1 for a missing one; the two
        // calls leave two ARUnityPaddle objects behind.
        Assert.Equal(0, bridge.InitGestureRecog("key", model));
        Assert.Empty(bridge.GetGestureRecogData(640, 480));
        bridge.ReleaseGestureData();
        Assert.Equal(-1, bridge.InitGestureRecog("key", model + ".missing"));
        Assert.Equal(2, AndroidStandIns.Created.Count(o => o.ClassName.EndsWith("ARUnityPaddle")));

        // The calls below are checked by name in the Calls of every created Java object, not by
        // their results.
        bridge.InitIMU("ARUnityBridge", "com.example.lib");
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, bridge.GetUserId());
        bridge.InvokePremission();
        Assert.Null(bridge.AndroidGetToken());
        // UnityQualcomm reports the flag set just before it on AndroidStandIns.
        AndroidStandIns.Qualcomm = true;
        Assert.True(bridge.UnityQualcomm());
        bridge.UnityInitPost();
        bridge.UnityBodyRelease();
        var calls = AndroidStandIns.Created.SelectMany(o => o.Calls).ToList();
        Assert.Contains("initIMU", calls);
        Assert.Contains("initContext", calls);
        Assert.Contains("initEvent", calls);
        Assert.Contains("unityARBodyRelease", calls);
        // An unknown class surfaces as AndroidJavaException, not as a null object.
        Assert.Throws<AndroidJavaException>(() => bridge.GetJavaObject("NoSuchClass", "com.example"));
    }

    [Fact]
    public void PluginObjectsListVideosOpenTheCameraAndRefuseAuth()
    {
        OnPlatform(RuntimePlatform.Android);
        var plugins = AndroidPlugins.Instance;
        // An empty folder path gives null rather than an empty list.
        Assert.Null(plugins.GetVideoFilePaths(""));
        string folder = Path.Combine(Path.GetTempPath(), "videos-" + Guid.NewGuid());
        // Of the three files written, only the .mp4 and .yuv come back, in name order, so a.yuv
        // comes before b.mp4 although it was written later, and notes.txt is left out.
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "b.mp4"), "");
        File.WriteAllText(Path.Combine(folder, "a.yuv"), "");
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
        plugins.InitAndroidPlugin();
        Assert.Equal(new[] { "a.yuv", "b.mp4" }, plugins.GetVideoFilePaths(folder).Select(Path.GetFileName));
        Assert.True(plugins.OpenCamera(0));
        plugins.InitAuthModule();
        Assert.Equal(-1, plugins.GetAuthResult());

        var camera = LibCameraManager.Instance;
        camera.InitAndroidPlugin();
        Assert.True(camera.OpenCamera(1));
        camera.StopCamera();
    }

    [Fact]
    public void UrlsFollowTheDebugServer()
    {
        // URL_AR_PREFIX is static, so it is saved and put back in finally; otherwise the debug
        // address would carry into later tests.
        string before = URLUtils.URL_AR_PREFIX;
        try
        {
            URLUtils.setDebugServer("http://127.0.0.1:9000");
            Assert.Equal("http://127.0.0.1:9000/ar-vps-ui/trackframe", URLUtils.getVpsTrackFrameUrl());
            Assert.Equal("http://127.0.0.1:9000/ar-vps-ui/createsession", URLUtils.getVPSSessionUrl());
            Assert.Equal("http://127.0.0.1:9000/artrack-bos/queryarresource", URLUtils.getQueryResourceUrl());
            // The auth address keeps its own host whatever debug server is set.
            Assert.DoesNotContain("127.0.0.1", URLUtils.getAipAuthUrl());
        }
        finally { URLUtils.setDebugServer(before); }
    }

    [Fact]
    public void GlobalUtilities()
    {
        string file = Path.GetTempFileName();
        // FileWrite appends one line per call, so two calls read back as two lines.
        GlobalDataBundles.FileWrite(file, "one");
        GlobalDataBundles.FileWrite(file, "two");
        Assert.Equal(new[] { "one", "two" }, File.ReadAllLines(file));
        // A path under a file cannot be created; the call has to return without throwing.
        GlobalDataBundles.FileWrite(Path.Combine(file, "not a folder"), "x");

        // GetTimeStamp(false) gives seconds and the default gives milliseconds, so 100 and 100999
        // give 100 - 100 = 0; the range of one either way allows for a second boundary between the
        // two reads.
        long seconds = GlobalDataBundles.GetTimeStamp(false), millis = GlobalDataBundles.GetTimeStamp();
        Assert.InRange(millis / 1000 - seconds, -1, 1);
        var models = GlobalDataBundles.GenerateIphoneDeviceModel();
        Assert.Equal("iPhone X", models["iPhone10,3"]);
        // The table holds exactly 20 identifier-to-name pairs.
        Assert.Equal(20, models.Count);
    }
}
