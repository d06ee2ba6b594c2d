/*
 * Exercises the scene's smaller parts against the host's simulated player loop: the web view
 * wrapper and its logging test page, the file logger, scene choice by platform and device model,
 * the menu, the bundle loader, the native-call test buttons, the video panel and a few camera
 * components. Each test builds the GameObjects it needs by hand and sets their inspector fields
 * directly, or through Inspect for non-public ones. It then advances time with
 * PlayerLoop.RunFrames before asserting. Tests that need the running game call Loaded from
 * GameTest and read the native calls it records in Native.Received.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// <summary>The web view bridge, logging, scene choice, the bundle loader and the small components.</summary>
public class ComponentTests : GameTest
{
    /// <summary>Sets a [SerializeField] field as the inspector would.</summary>
    static void Inspect(object component, string field, object value) =>
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, value);

    /// <summary>
    /// Creates a bare GameObject with a RectTransform; passing false to SetParent keeps the local
    /// layout values rather than the world position, so child elements stay where they are set.
    /// </summary>
    static RectTransform Rect(string name, Transform parent = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        return go.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Every message carries the same pay payload and only the path varies, which lets the test
    /// show that the path alone decides whether a message is relayed.
    /// </summary>
    static UniWebViewMessage Message(string path) => new UniWebViewMessage(path,
        new Dictionary<string, string> { ["methodName"] = "pay", ["param"] = "{\"id\":1}", ["hash"] = "h1" });

    [Fact]
    public void WebViewIsBuiltOnceRelaysMessagesAndCallsThePage()
    {
        var s = Loaded();
        // The bridge component is disabled once the game has loaded, yet the assertions below
        // still find the calls in its Received list.
        s.Native.enabled = false;
        var web = new GameObject("Web").AddComponent<WebControllerMgr>();
        web.targetRect = Rect("WebRect");
        bool ready = false;
        // The test expects the view to be shown after 16 frames but the ready callback only after
        // 8 more, so the page appears before it reports ready.
        web.InitWeb("https://shop.example/a", () => ready = true);
        var view = web.webView;
        Assert.Equal("https://shop.example/a", view.Url);
        Assert.EndsWith(" galnedex_app galnedex_unity", view.GetUserAgent());
        Assert.Same(web.targetRect, view.ReferenceRectTransform);
        Assert.False(view.BackButtonEnabled);
        PlayerLoop.RunFrames(16);
        Assert.True(view.Shown);
        Assert.False(ready);
        PlayerLoop.RunFrames(8);
        Assert.True(ready);

        // A message on any path other than webCallU3d is dropped; only webCallU3d reaches the
        // native app as commenCallNative.
        view.DeliverMessage(Message("other"));
        Assert.DoesNotContain("commenCallNative", s.Native.Received);
        view.DeliverMessage(Message("webCallU3d"));
        Assert.Contains("commenCallNative", s.Native.Received);
        Assert.Contains("https", view.UrlSchemes);

        // SendDataToWeb wraps the text in a quoted u3dCallWeb call, doubling each backslash and
        // escaping each single quote while leaving double quotes alone: the text {"name":'it\s'}
        // becomes u3dCallWeb('{"name":\'it\\s\'}').
        web.SendDataToWeb("{\"name\":'it\\s'}");
        Assert.Equal("u3dCallWeb('{\"name\":\\'it\\\\s\\'}')", view.EvaluatedScripts.Last());

        // A second InitWeb replaces the view: the old one is hidden at once and destroyed within 6
        // frames, after which Unity's overloaded == reports it as null, and the new view opens the
        // new URL.
        web.InitWeb("https://shop.example/b");
        Assert.False(view.Shown);
        PlayerLoop.RunFrames(6);
        Assert.True(view == null);
        Assert.Equal("https://shop.example/b", web.webView.Url);

        // Key code 4, the Android back key, delivered to the view asks the native app to cancel.
        web.webView.DeliverKeyCode(4);
        Assert.Contains("unityCancle", s.Native.Received);
    }

    [Fact]
    public void WebTestLogsBothDirections()
    {
        var s = Loaded();
        s.Native.enabled = false;
        var root = new GameObject("WebTest");
        // The root stays inactive until every reference is wired, so the component's start-up code
        // sees a complete set of fields when it is activated.
        root.SetActive(false);
        var test = root.AddComponent<WebTest>();
        test.targetRect = Rect("WebRect");
        test.inputField = new GameObject("Url").AddComponent<InputField>();
        test.btnEnter = new GameObject("Enter").AddComponent<Button>();
        test.btnExit = new GameObject("Exit").AddComponent<Button>();
        var row = Rect("Row");
        row.sizeDelta = new Vector2(600, 40);
        Rect("Text", row).gameObject.AddComponent<Text>();
        // The row is an inactive template holding one Text; each logged message adds a row under
        // the matching scroll content.
        row.gameObject.SetActive(false);
        test.logPrefab = row.gameObject;
        test.h5ScrollRect = new GameObject("H5").AddComponent<ScrollRect>();
        test.h5ScrollRect.content = Rect("H5Content");
        test.AndroidScrollRect = new GameObject("Android").AddComponent<ScrollRect>();
        test.AndroidScrollRect.content = Rect("AndroidContent");
        test.method111 = "m"; test.param111 = "p"; test.hash111 = "h";
        root.SetActive(true);
        PlayerLoop.RunFrames(1);
        // After one frame the input field shows the page's default URL and the view has opened it.
        Assert.Equal(test.webURL, test.inputField.text);
        Assert.Equal(test.webURL, test.webView.Url);

        test.inputField.text = "https://other.example";
        test.btnEnter.onClick.Invoke();
        Assert.Equal("https://other.example", test.webView.Url);

        test.webView.DeliverMessage(Message("webCallU3d"));
        var h5 = test.h5ScrollRect.content;
        Assert.Equal(1, h5.childCount);
        // The H5 row shows the message's three arguments serialised again as JSON in methodName,
        // param, hash order, with the nested param string escaped.
        Assert.Equal("{\"methodName\":\"pay\",\"param\":\"{\\\"id\\\":1}\",\"hash\":\"h1\"}", h5.GetComponentInChildren<Text>().text);
        test.webView.DeliverMessage(Message("webCallU3d"));
        // After a second message the H5 content is 85 units tall, so the content height changes as
        // rows are added.
        Assert.Equal(85f, h5.sizeDelta.y);

        test.SendDataToWeb("{\"ok\":true}");
        Assert.Equal("{\"ok\":true}", test.AndroidScrollRect.content.GetComponentInChildren<Text>().text);

        string logged = null;
        Application.logMessageReceived += (line, trace, type) => logged = line;
        // Space logs the configured method111, param111 and hash111 values as one JSON line to the
        // Unity log.
        Input.PressKey(KeyCode.Space);
        PlayerLoop.RunFrames(1);
        Assert.Equal("{\"methodName\":\"m\",\"param\":\"p\",\"hash\":\"h\"}", logged);
        test.btnExit.onClick.Invoke();
        Assert.Contains("unityCancle", s.Native.Received);
    }

    [Fact]
    public void FileLoggerWritesFilteredMessagesUntilDisabled()
    {
        // On Android the logger writes to persistentDataPath; a fresh temporary folder per run
        // keeps earlier runs from mixing in.
        Application.platform = RuntimePlatform.Android;
        Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "log-" + System.Guid.NewGuid())).FullName;
        string log = Path.Combine(Application.persistentDataPath, "log.txt");
        // A log.txt left over from a previous run is deleted as soon as the logger is installed,
        // before anything is written.
        File.WriteAllText(log, "old run");
        LogSys.Init(new FileLogger());
        Assert.False(File.Exists(log));
        Debug.Log("hello");
        // Each entry reads "[yyyy/MM/dd HH:mm:ss] Type: message", followed on the next line by a
        // stack trace beginning with "at ".
        Assert.Matches(new Regex(@"^\[\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}\] Log: hello\r?\n\s*at "), File.ReadAllText(log));

        // Filter(Warning) drops plain Log entries but keeps warnings; Disable then stops all
        // writing, errors included.
        LogSys.Filter(LogType.Warning);
        Debug.Log("dropped");
        Debug.LogWarning("kept");
        LogSys.Disable();
        Debug.LogError("after");
        string text = File.ReadAllText(log);
        Assert.DoesNotContain("dropped", text);
        Assert.Contains("] Warning: kept", text);
        Assert.DoesNotContain("after", text);

        // Called directly, a new logger also writes on a Linux player, to the same log.txt.
        Application.platform = RuntimePlatform.LinuxPlayer;
        new FileLogger().Log("on linux", "", LogType.Log);
        Assert.Contains("] Log: on linux", File.ReadAllText(log));
    }

    /// <summary>
    /// Each row pairs a platform and a device model with the scene expected to load: an iOS player
    /// gets one scene, an Android device one of two depending on its model string, and the Windows
    /// editor loads none.
    /// </summary>
    [Theory]
    [InlineData(RuntimePlatform.IPhonePlayer, "iPhone12,1", "GalnedexAR/Scenes/HongQiao_ARKit")]
    [InlineData(RuntimePlatform.Android, "HUAWEI P40", "GalnedexAR/Scenes/HongQiao_AREngine")]
    [InlineData(RuntimePlatform.Android, "Pixel 4", "GalnedexAR/Scenes/HongQiao_ARCore")]
    [InlineData(RuntimePlatform.WindowsEditor, "PC", null)]
    public void SceneIsChosenByPlatformAndModel(RuntimePlatform platform, string model, string scene)
    {
        Application.platform = platform;
        SystemInfo.deviceModel = model;
        // Clearing LoadedScenes means the single scene, or none, asserted below comes from this
        // component's first frame.
        SceneManager.LoadedScenes.Clear();
        Make<SelectScene>("Select");
        PlayerLoop.RunFrames(1);
        // SingleOrDefault yields null when nothing was loaded and throws if more than one scene
        // was.
        Assert.Equal(scene, SceneManager.LoadedScenes.SingleOrDefault());
    }

    [Fact]
    public void MenuSetsTheMapAndLoadsItsLevel()
    {
        var menu = Make<MainController>("Menu");
        SceneManager.LoadedScenes.Clear();
        // Each Enter method sets GlobalValues.MapID and PoiID and loads a level by name:
        // EnterOneScene gives map 67 and POI 16, EnterForthScene gives map 88 and POI 41, and
        // after EnterThreeScene the ids still read 88 and 41.
        menu.EnterOneScene();
        Assert.Equal((67, 16), (GlobalValues.MapID, GlobalValues.PoiID));
        menu.EnterForthScene();
        Assert.Equal((88, 41), (GlobalValues.MapID, GlobalValues.PoiID));
        menu.EnterThreeScene();
        Assert.Equal((88, 41), (GlobalValues.MapID, GlobalValues.PoiID));
        menu.EnterTwoScene();
        // The four calls load levels 1, 1, 3 and 2, in call order.
        Assert.Equal(new[] { "1", "1", "3", "2" }, SceneManager.LoadedScenes);
    }

    [Fact]
    public void BundleToolLoadsTheUiAndTheLoadersReadThePersistentBundles()
    {
        Application.platform = RuntimePlatform.WindowsEditor;
        Application.streamingAssetsPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");
        // The three bundles are written as JSON files under AssetBundle in a fresh
        // persistentDataPath, which the loader reads on the editor platform.
        Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bundles-" + System.Guid.NewGuid())).FullName;
        string folder = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "AssetBundle")).FullName;
        File.WriteAllText(Path.Combine(folder, "uisprite.galnedex"), "{\"name\":\"uisprite.galnedex\",\"assets\":{\"arrow\":{\"sprite\":\"arrow\"}}}");
        File.WriteAllText(Path.Combine(folder, "uiprefab.galnedex"), "{\"name\":\"uiprefab.galnedex\",\"assets\":{\"panel\":{\"name\":\"panel\"}}}");
        File.WriteAllText(Path.Combine(folder, "material.galnedex"), "{\"name\":\"material.galnedex\",\"assets\":{\"glass\":{\"material\":\"glass\"}}}");
        var holder = new GameObject("GameMgr");
        // GameMgr is added to an inactive object and set as the singleton by hand, so its Awake
        // and Start do not run during this test.
        holder.SetActive(false);
        GameMgr.Instance = holder.AddComponent<GameMgr>();

        var tool = Make<LoadAssetBundleTool>("Loader");
        // One frame of the loader builds the UI: UIMgr exists with its UIContent root and a mini
        // game manager.
        PlayerLoop.RunFrames(1);
        Assert.NotNull(UIMgr.Instance);
        Assert.Equal("UIContent", UIMgr.Instance.m_content.name);
        Assert.NotNull(UIMgr.Instance.m_MiniGameMgr);

        Assert.Equal("arrow", tool.LoadUISprite("arrow").name);
        Assert.Equal("panel", tool.LoadUIPrefab("panel").name);
        Assert.Equal("glass", tool.LoadMaterial("glass").name);
        // Loading the same material a second time returns it again under the same name.
        Assert.Equal("glass", tool.LoadMaterial("glass").name);
    }

    [Fact]
    public void TestButtonsAskTheNativeAppAndSayWhat()
    {
        var s = Loaded();
        s.Native.enabled = false;
        var test = Make<Test>("Test");
        test.text = Make<Text>("Label");
        // Each pair is a button method and the native call it must make exactly once; the label
        // then shows the fixed request prefix followed by that call's name.
        var calls = new (System.Action call, string native)[]
        {
            (test.unityArMapData, "unityArMapData"), (test.unityCallHeader, "unityCallHeader"), (test.unityCallEn, "unityCallEn"),
            (test.unityCallBarHeight, "unityCallBarHeight"), (test.unityCancle, "unityCancle"),
        };
        foreach (var (call, native) in calls)
        {
            // Counting before and after each call, instead of checking the whole list, keeps the
            // calls made during loading out of the result.
            int before = s.Native.Received.Count(c => c == native);
            call();
            Assert.Equal(before + 1, s.Native.Received.Count(c => c == native));
            Assert.Equal("请求原生" + native, test.text.text);
        }
    }

    [Fact]
    public void VideoPanelPlaysStopsAndCloses()
    {
        // The panel's own Button toggles play and pause; the root stays inactive until its
        // non-public player and stop image fields are set through reflection.
        var root = new GameObject("VideoPanel", typeof(Button));
        root.SetActive(false);
        var panel = root.AddComponent<UIVideoPanel>();
        var player = new GameObject("Player").AddComponent<VideoPlayer>();
        var stop = new GameObject("Stop").AddComponent<Image>();
        Inspect(panel, "m_videoPlayer", player);
        Inspect(panel, "m_stopImg", stop);
        panel.btnExit = new GameObject("Exit").AddComponent<Button>();
        root.SetActive(true);
        PlayerLoop.RunFrames(1);

        var toggle = root.GetComponent<Button>();
        // The first click plays and hides the stop image; the second pauses and shows it again.
        toggle.onClick.Invoke();
        Assert.True(player.isPlaying);
        Assert.False(stop.gameObject.activeSelf);
        toggle.onClick.Invoke();
        Assert.False(player.isPlaying);
        Assert.True(stop.gameObject.activeSelf);
        // SetVideoURL sets the player's URL and starts playback straight away.
        panel.SetVideoURL("file:///guide.mp4");
        Assert.Equal("file:///guide.mp4", player.url);
        Assert.True(player.isPlaying);
        panel.btnExit.onClick.Invoke();
        Assert.False(root.activeSelf);
    }

    [Fact]
    public void SmallSceneComponents()
    {
        string logged = null;
        Application.logMessageReceived += (line, trace, type) => logged = line;
        // UnityMethody writes its argument to the Unity log unchanged.
        Make<NativeToUnity>("Bridge").UnityMethody("from native");
        Assert.Equal("from native", logged);

        var content = Make<Camera>("ARContentCamera");
        // ARContentsCameraConfig gives the camera named ARContentCamera a perspective projection
        // whose m00 is 958.5261 / 641.0906, with m32 at -1 as in any perspective matrix.
        new GameObject("Config").AddComponent<ARContentsCameraConfig>();
        Assert.Equal(958.5261f / 641.0906f, content.projectionMatrix.m00, 4);
        Assert.Equal(-1f, content.projectionMatrix.m32);

        var plane = new GameObject("BackgroundPlane");
        var aspect = Make<Camera>("Background Camera").gameObject.AddComponent<CameraAspect>();
        // In portrait 1080x1920 and in landscape 1920x1080 alike, CameraAspect scales
        // BackgroundPlane to 19.2 by 10.8 and sets the camera's orthographic size to 5.4, half of
        // 10.8, so the result does not follow the screen's orientation.
        foreach (var (w, h) in new[] { (1080, 1920), (1920, 1080) })
        {
            Screen.width = w;
            Screen.height = h;
            PlayerLoop.RunFrames(1);
            Assert.Equal(new Vector3(19.2f, 10.8f, 0), plane.transform.localScale);
            Assert.Equal(5.4f, aspect.GetComponent<Camera>().orthographicSize, 4);
        }
    }
}
