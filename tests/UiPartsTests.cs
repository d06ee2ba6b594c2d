/*
 * Checks the tip panels, the guide and advert pictures, and the texture and bundle download caches
 * of Tools and Utility against the local file server on port 17101. Each test tells a download
 * from a cache hit by counting server requests, and uses addresses on port 1 to see failures
 * logged and retried. The constructor hooks Application.logMessageReceived so Logged can count
 * lines that begin with a text, and Then wraps a coroutine so a flag shows when its caller stops
 * waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Tips, adverts and the download caches of Tools and Utility.</summary>
public class UiPartsTests : GameTest
{
    /// <summary>
    /// The advert picture, 1400 pixels wide, shared by several tests.
    /// </summary>
    const string Advert = "http://127.0.0.1:17101/files/advert.png";

    [Fact]
    public void TipsShowAndHideWithTheirCallbacksAndBackdrop()
    {
        Start();
        PlayerLoop.RunFrames(1);
        int shown = 0;
        // The callback waits for the show animation: it has not fired after 8 frames and has fired
        // once after 10.
        Tips.SetGainCouponTipsState(true, "A", () => shown++);
        Assert.True(Tips.bg.activeSelf);
        Assert.Equal("Show", Tips.m_UIGainCouponTips.GetComponent<Animator>().CurrentState);
        Assert.Equal("A", TipText(Tips.m_UIGainCouponTips));
        PlayerLoop.RunFrames(8);
        Assert.Equal(0, shown);
        PlayerLoop.RunFrames(2);
        Assert.Equal(1, shown);
        Tips.SetNoCouponTipsState(true, "B");
        PlayerLoop.RunFrames(10);

        int hidden = 0;
        // Counted before hiding, because each open tip calls the hide callback once.
        int open = new UITips[] { Tips.m_UIScanTips, Tips.m_UIFlightTips, Tips.m_UIGainCouponTips, Tips.m_UINoCouponTips }.Count(t => t.gameObject.activeSelf);
        Tips.SetAllTipsHide(() => hidden++);
        Assert.False(Tips.bg.activeSelf);
        Assert.Equal("Hide", Tips.m_UINoCouponTips.GetComponent<Animator>().CurrentState);
        PlayerLoop.RunFrames(10);
        Assert.Equal(open, hidden);

        // OnBtnExitClick here and the scan tip's BtnExit button below each close their panel
        // within 10 frames.
        Tips.m_UIGainCouponTips.OnBtnExitClick();
        PlayerLoop.RunFrames(10);
        Assert.False(Tips.m_UIGainCouponTips.gameObject.activeSelf);

        Tips.SetScanTipsState(true);
        PlayerLoop.RunFrames(1);
        Tips.m_UIScanTips.transform.Find("BtnExit").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.RunFrames(10);
        Assert.False(Tips.m_UIScanTips.gameObject.activeSelf);
    }

    [Fact]
    public void GuidePanelTapShowsItsPictureSizedToTheScreen()
    {
        Start();
        PlayerLoop.RunFrames(1);
        // Loading the advert first fills texDic for Init below.
        Utility.Instance.StartCoroutine(Utility.Instance.LoadTexture(Advert));
        PlayerLoop.RunFrames(1);
        var panel = new GameObject("Guide").AddComponent<DaoShiController>();
        // Init and the check below take the picture from child 0's MeshRenderer, so Board is the
        // first child.
        new GameObject("Board", typeof(MeshRenderer)).transform.SetParent(panel.transform, false);
        panel.Init(Advert, Utility.Instance.texDic[Advert]);
        Assert.Same(Utility.Instance.texDic[Advert], panel.transform.GetChild(0).GetComponent<MeshRenderer>().material.mainTexture);

        Tap(panel);
        var tip = Tips.transform.Find("UIDaoShiTextureTips");
        Assert.True(tip.gameObject.activeSelf);
        var picture = tip.Find("RawImage").GetComponent<RawImage>();
        Assert.Equal(1400, picture.texture.width);
        // The 1400-wide picture is shown 1040 by 520, 40 less than the 1080 screen width and still
        // 2:1.
        Assert.Equal(new Vector2(1040, 520), picture.GetComponent<RectTransform>().sizeDelta);
    }

    [Fact]
    public void AdvertGetsItsPictureAndATapOpensItFullSize()
    {
        Loaded();
        Transform zone = Map.advertiseRoot.GetChild(0), board = zone.GetChild(0);
        var advert = board.GetComponent<AdvertiseController>();
        // The board shows the picture at half size, 700 by 350, and the opened UI at full size,
        // 1400 by 700.
        Assert.Equal(new Vector2(700, 350), advert.contentRawImg.GetComponent<RectTransform>().sizeDelta);
        Walk(zone.position);
        Assert.True(board.gameObject.activeSelf);

        Tap(advert);
        var ui = UIMgr.Instance.m_UIAdvertise;
        Assert.True(ui.gameObject.activeSelf);
        Assert.Equal(new Vector2(1400, 700), ui.transform.Find("BG").GetComponent<RectTransform>().sizeDelta);
        Assert.Equal(new Vector2(0, -427), ui.transform.Find("BtnBack").GetComponent<RectTransform>().anchoredPosition);
        Assert.Equal("Show", ui.GetComponent<Animator>().CurrentState);
        PlayerLoop.RunFrames(10);
        ui.transform.Find("BtnBack").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Hide", ui.GetComponent<Animator>().CurrentState);
    }

    [Fact]
    public void TexturesAreDownloadedOnceThenReadFromDisk()
    {
        Loaded();
        const string gate = "http://127.0.0.1:17101/files/gate.png";
        // Loaded already downloaded gate.png once into texDic.
        Texture2D first = Tools.Instance.texDic[gate];
        Assert.Equal(1, Requests("/files/gate.png"));
        Texture2D loaded = null;
        // Loading gate.png again makes no request, and texDic keeps the first texture.
        Tools.Instance.StartCoroutine(Tools.Instance.LoadTexture(gate, null, (image, texture) => loaded = texture));
        PlayerLoop.RunFrames(2);
        Assert.Equal(1, Requests("/files/gate.png"));
        Assert.Equal(64, loaded.width);
        Assert.Same(first, Tools.Instance.texDic[gate]);

        var utility = Utility.Instance;
        // Two loads started together write advert.png under persistentDataPath; once texDic is
        // cleared, a third load reads that file with no further request.
        utility.StartCoroutine(utility.LoadTexture(Advert));
        utility.StartCoroutine(utility.LoadTexture(Advert));
        PlayerLoop.RunFrames(2);
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "advert.png")));
        int downloads = Requests("/files/advert.png");
        utility.texDic.Clear();
        utility.StartCoroutine(utility.LoadTexture(Advert, null, (image, texture) => loaded = texture));
        PlayerLoop.RunFrames(2);
        Assert.Equal(downloads, Requests("/files/advert.png"));
        Assert.Equal(1400, loaded.width);

        // A picture whose address does not end in .png or .jpg is shown, though not cached.
        loaded = null;
        utility.StartCoroutine(utility.LoadTexture(Advert + "?v=2", null, (image, texture) => loaded = texture));
        PlayerLoop.RunFrames(2);
        Assert.Equal(1400, loaded.width);

        // Failed downloads retry a second later, and the caller waits for them.
        const string offline = "http://127.0.0.1:1/files/";
        bool done = false;
        // Then sets done only when LoadTexture ends: after 15 frames it has not, and missing.png
        // has failed once; 20 frames later it has failed twice.
        Tools.Instance.StartCoroutine(Then(Tools.Instance.LoadTexture(offline + "gate.png", null), () => done = true));
        utility.StartCoroutine(utility.LoadTexture(offline + "missing.png"));
        PlayerLoop.RunFrames(15);
        Assert.False(done);
        Assert.Equal(1, Logged(offline + "missing.png"));
        PlayerLoop.RunFrames(20);
        Assert.Equal(2, Logged(offline + "missing.png"));

        // A failed request retries at the same address.
        Tools.Instance.windowHost = "http://127.0.0.1:1";
        // With runAtWindow set, the request goes to windowHost plus the path, as the logged line
        // shows, and fails twice within 35 frames.
        GameMgr.Instance.runAtWindow = true;
        Tools.Instance.StartCoroutine(Tools.Instance.PostUrl("/ar/queryStoreId", "{}"));
        PlayerLoop.RunFrames(35);
        Assert.Equal(2, Logged("后台接口访问出错http://127.0.0.1:1/ar/queryStoreId--"));
    }

    /// <summary>
    /// Every message logged during this test, added by the handler the constructor hooks.
    /// </summary>
    readonly List<string> logged = new List<string>();

    public UiPartsTests() { Application.logMessageReceived += (line, trace, type) => logged.Add(line); }

    int Logged(string start) => logged.Count(l => l.StartsWith(start));

    /// <summary>
    /// yield return of an IEnumerator runs it as a nested coroutine, so then runs only after first
    /// has finished.
    /// </summary>
    static IEnumerator Then(IEnumerator first, Action then)
    {
        yield return first;
        then();
    }

    [Fact]
    public void PropAndMapBundlesAreCachedByTheHashOfTheirUrl()
    {
        Start().Native.enabled = false;
        PlayerLoop.RunFrames(1);
        const string prop = "http://127.0.0.1:17101/files/treasure.json", map = "http://127.0.0.1:17101/files/armap.json";
        var utility = Utility.Instance;
        int propDownloads = Requests("/files/treasure.json"), mapDownloads = Requests("/files/armap.json");
        GameObject got = null;
        // The downloaded bundle is saved in persistentDataPath under its URL's string hash code.
        utility.StartCoroutine(utility.LoadPropModle(prop, null, (prefab, item) => got = prefab));
        PlayerLoop.RunFrames(2);
        Assert.Equal("Treasure", got.name);
        Assert.True(File.Exists(Application.persistentDataPath + "/" + prop.GetHashCode()));
        // With modleDic cleared, the next load reads the prop from disk within one frame, so only
        // one download was made.
        utility.modleDic.Clear();
        got = null;
        utility.StartCoroutine(utility.LoadPropModle(prop, null, (prefab, item) => got = prefab));
        PlayerLoop.RunFrames(1);
        Assert.Equal("Treasure", got.name);
        Assert.Equal(propDownloads + 1, Requests("/files/treasure.json"));

        // The map is placed under modleMapMgr turned 180 degrees about z; a second load keeps that
        // rotation and downloads nothing more.
        utility.StartCoroutine(utility.LoadGround(map));
        PlayerLoop.RunFrames(2);
        Assert.NotNull(utility.modleMapMgr.transform.Find("ShopsRoot/ShopCoffee"));
        Assert.Equal(Quaternion.Euler(0, 0, 180), utility.modleMapMgr.transform.rotation);
        utility.StartCoroutine(utility.LoadGround(map));
        PlayerLoop.RunFrames(1);
        Assert.Equal(Quaternion.Euler(0, 0, 180), utility.modleMapMgr.transform.rotation);
        Assert.Equal(mapDownloads + 1, Requests("/files/armap.json"));

        // Leaving unloads the bundles; the props they held are loaded anew afterwards.
        utility.UnityCancle();
        got = null;
        utility.StartCoroutine(utility.LoadPropModle(prop, null, (prefab, item) => got = prefab));
        PlayerLoop.RunFrames(1);
        Assert.True(got != null);

        // Failed downloads retry a second later, and the caller waits for them.
        bool done = false;
        // Within 15 frames, each kind of failure on port 1 is logged once, and the prop caller is
        // still waiting.
        utility.StartCoroutine(Then(utility.LoadPropModle("http://127.0.0.1:1/files/treasure.json", null), () => done = true));
        utility.StartCoroutine(utility.LoadGround("http://127.0.0.1:1/files/armap.json"));
        PlayerLoop.RunFrames(15);
        Assert.False(done);
        Assert.Equal(1, Logged("网络加载道具模型失败！"));
        Assert.Equal(1, Logged("网络加载地图模型失败！"));
    }
}
