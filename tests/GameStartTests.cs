/*
 * Drives the game's start-up through the host scene set up by GameTest. It covers the native
 * handshake or the window-mode test header, the scene-list request and the placement of targets,
 * props, adverts and shops. It goes on to environment and bar height messages, the signal level
 * fed by map locate results, localisation, pause, and the ways out through the native app. Start
 * builds the scene with positioning off, while Loaded also runs frames until the loading bar is
 * gone. Tests that need the placed map use Loaded; those that act before it use Start.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The start of the game: handshake, platform data, placement, signal, pause and back.</summary>
public class GameStartTests : GameTest
{
    [Fact]
    public void DeviceStartRunsTheHandshakeAndPlacesTheSceneList()
    {
        var s = Loaded();
        // On a device the game asks the native app in a fixed order: environment, bar height,
        // header, map data, then the header again.
        Assert.Equal(new[] { "unityCallEn", "unityCallBarHeight", "unityCallHeader", "unityArMapData", "unityCallHeader" }, s.Native.Received);
        Assert.Contains("POST /wireless/ar/querySceneListByModel", Server.Requests);
        // The coupon keys come out as 101, 102, 106, 103, 104, 105, so the test pins the order in
        // which they were added rather than a sorted order.
        Assert.Equal(new[] { 101, 102, 106, 103, 104, 105 }, s.Game.couponDic.Keys);
        Assert.True(s.Player.activeSelf);

        // Each navigation target sits at its listed local position and carries its name; each prop
        // root holds the controller for its tag, with lookPlayer off everywhere, and the treasure
        // holds coupons 102 and 106.
        Assert.Equal(new Vector3(5, 0, 20), Map.navigationTargetRoot.Find("Gate A1").localPosition);
        Assert.Equal("Gate A1", Map.navigationTargetRoot.GetChild(0).GetComponent<IsNavigationTarget>().targetName);
        var props = Map.propsRoot.Cast<Transform>().ToDictionary(t => t.tag);
        Assert.Equal(new Vector3(3, 0, 5), props["Diamand"].localPosition);
        Assert.NotNull(props["Diamand"].GetChild(0).GetComponent<DimandController>());
        Assert.NotNull(props["Treasure"].GetChild(0).GetComponent<TreatureController>());
        Assert.NotNull(props["TicketCenter"].GetChild(0).GetComponent<TicketGenerator>());
        Assert.Equal(20f, props["MiniGame"].GetChild(0).GetComponent<MiniGameController>().gameDuration);
        Assert.All(props.Values, p => Assert.False(p.GetComponent<AreaController>().lookPlayer));
        Assert.Equal(new List<int> { 102, 106 }, props["Treasure"].GetChild(0).GetComponent<TreatureController>().couponList);
        var advert = Map.advertiseRoot.GetChild(0);
        Assert.NotNull(advert.GetComponent<AreaController>());
        // The advert's first child starts hidden.
        Assert.False(advert.GetChild(0).gameObject.activeSelf);
        Assert.All(Map.transform.Find("ShopsRoot").Cast<Transform>(), shop => Assert.NotNull(shop.GetComponent<StoreController>()));

        // The loading bar reaches 1 before it hides; 20 frames later the hand-scan hint video is
        // showing.
        Assert.Equal(1f, UIMgr.Instance.loadSliderPanel.GetComponentInChildren<Slider>(true).value);
        PlayerLoop.RunFrames(20);
        Assert.True(UIMgr.Instance.m_HandScanVideo.activeSelf);
    }

    [Fact]
    public void WindowStartLoadsFromTheTestHeaderWithoutNativeCalls()
    {
        // In window mode the game reads a test header instead of asking the native app, so no
        // native call is made; model 6 and token t-1 come from that header, and the model list is
        // fetched from a different endpoint.
        var s = Loaded(window: true);
        Assert.Empty(s.Native.Received);
        Assert.Equal(6, s.Game.userARMapData.modelId);
        Assert.Equal("t-1", s.Game.header.token);
        Assert.Contains("POST /ar/queryModelListByAirport", Server.Requests);
        Assert.Equal(6, s.Game.couponDic.Count);
    }

    [Fact]
    public void EnvironmentPicksWebPathsAndAnEmptyApiUrlAsksAgain()
    {
        var s = Start();
        PlayerLoop.RunFrames(1);
        // SendEnToUnity picks the web paths from the value field: pro gives the https store path
        // and dev the test video path, while an unknown value leaves the video path at the test
        // one.
        s.Game.SendEnToUnity("{\"value\":\"pro\",\"apiUrl\":\"http://127.0.0.1:17101\"}");
        Assert.Equal(GalneDexConfig.webStorePath_Pro, s.Game.webStorePath);
        Assert.StartsWith("https://", s.Game.webStorePath);
        s.Game.SendEnToUnity("{\"value\":\"dev\",\"apiUrl\":\"http://127.0.0.1:17101\"}");
        Assert.Equal(GalneDexConfig.webVideoPath_Test, s.Game.webVideoPath);
        s.Game.SendEnToUnity("{\"value\":\"other\",\"apiUrl\":\"http://127.0.0.1:17101\"}");
        Assert.Equal(GalneDexConfig.webVideoPath_Test, s.Game.webVideoPath);
        int asked = s.Native.Received.Count(c => c == "unityCallEn");
        // An empty apiUrl makes the game ask the native app for the environment once more.
        s.Game.SendEnToUnity("{\"value\":\"dev\",\"apiUrl\":\"\"}");
        Assert.Equal(asked + 1, s.Native.Received.Count(c => c == "unityCallEn"));
        // A header reply whose hash matches no pending request throws KeyNotFoundException, so
        // replies are matched to requests by their hash.
        Assert.Throws<KeyNotFoundException>(() => s.Game.SendHeaderToUnity("{\"hash\":\"nobody asked\",\"value\":{}}"));
    }

    [Fact]
    public void BarHeightMovesTheSixControlsDown()
    {
        var s = Start();
        PlayerLoop.RunFrames(1);
        var ui = UIMgr.Instance;
        var controls = new Component[] { ui.m_SignalImage, ui.m_BtnBack, ui.m_BtnFlight, ui.m_BtnMiniGame, ui.m_BtnVideo, ui.m_BtnNavigation }
            .Select(c => c.GetComponent<RectTransform>()).ToList();
        var before = controls.Select(r => r.anchoredPosition.y).ToList();
        // The bar height is subtracted from the anchored y of the signal icon and of the five
        // buttons: a height of 40 moves each one down by 40.
        s.Game.SendBarHeightToUnity("{\"height\":40}");
        Assert.Equal(before.Select(y => y - 40), controls.Select(r => r.anchoredPosition.y));
        // SetUIButtunState(false) hides the five buttons; Skip(1) leaves the signal icon out of
        // the check.
        ui.SetUIButtunState(false);
        Assert.All(controls.Skip(1), r => Assert.False(r.gameObject.activeSelf));
    }

    [Fact]
    public void SignalRisesEveryTwoSecondsDampsAndIsLostAfterThirtySeconds()
    {
        var s = Loaded();
        var game = s.Game;
        Map.gameObject.SetActive(false);
        // Two successes within the same moment raise the signal only to 1, and the first one shows
        // the hidden map.
        game.MapLocateSucceed();
        game.MapLocateSucceed();
        Assert.Equal(1, game.signalIndex);
        Assert.True(Map.gameObject.activeSelf);
        // The test counts 60 frames as its two seconds; three more successes that far apart leave
        // the level at 3, with the icon set to signalIcons[3].
        for (int i = 0; i < 3; i++) { PlayerLoop.RunFrames(60); game.MapLocateSucceed(); }
        Assert.Equal(3, game.signalIndex);
        Assert.Same(UIMgr.Instance.signalIcons[3], UIMgr.Instance.m_SignalImage.sprite);

        // Five failures in a row bring the level down to 0.
        for (int i = 0; i < 5; i++) game.MapLocateFailed();
        Assert.Equal(0, game.signalIndex);

        PlayerLoop.RunFrames(60);
        game.MapLocateSucceed();
        Assert.Equal(1, game.signalIndex);
        // With no further results, a level of 1 falls back to 0 within 155 frames, while the map
        // stays shown.
        PlayerLoop.RunFrames(155);
        Assert.Equal(0, game.signalIndex);
        Assert.True(Map.gameObject.activeSelf);
        UIMgr.Instance.m_HandScanVideo.SetActive(false);
        // After 930 frames, 30 seconds plus one at this rate, with no success, the map is hidden
        // and the hand-scan hint shown again; the hint is switched off first so that its return
        // can be seen.
        PlayerLoop.RunFrames(30 * 30 + 30);
        Assert.False(Map.gameObject.activeSelf);
        Assert.True(UIMgr.Instance.m_HandScanVideo.activeSelf);
    }

    [Fact]
    public void LocalisationMovesTheContentCameraAndThePlayerFollows()
    {
        var s = Loaded();
        s.ARCore.ARContentDefault = null;
        s.ARCore.enabled = true;
        // Feed pumps frames until the signal rises above 0, meaning the first localisation reply
        // has come back.
        Assert.True(Feed(() => { }, () => s.Game.signalIndex > 0));
        Assert.True(s.ARContent.activeSelf);
        Assert.Equal("Show", s.ARCore.ModelBtnText.text);
        // The frame sent to the server has 1280 by 720 bytes, one byte per pixel.
        Assert.Equal(1280 * 720, Server.LastFrame.Length);
        // The device camera stands 1.5 up; the content camera takes the inverse of that pose.
        Assert.Equal(new Vector3(0, -1.5f, 0), s.ContentCamera.transform.position);
        PlayerLoop.RunFrames(1);
        // One frame later the player cube sits where the content camera is, and the agent sits at
        // its track target.
        Assert.Equal(s.ContentCamera.transform.position, s.Player.GetComponent<Player>().playerCube.position);
        Assert.Equal(s.Agent.trackTarget.localPosition, s.Agent.transform.localPosition);
    }

    [Fact]
    public void PauseHidesTheMapAndHoldsRequestsResumeShowsTheHint()
    {
        var s = Loaded();
        s.ARCore.enabled = true;
        Assert.True(Feed(() => { }, () => s.Game.signalIndex > 0));
        // Pausing hides the map, drops the signal to 0 and holds new track requests, even across
        // 25 fed frames.
        PlayerLoop.ApplicationPause(true);
        Assert.False(Map.gameObject.activeSelf);
        Assert.Equal(0, s.Game.signalIndex);
        int requests = TrackRequests();
        Feed(() => { }, () => false, 25);
        Assert.Equal(requests, TrackRequests());

        // The hint is switched off before resuming, so its return within 20 frames shows that
        // resuming brings it back.
        UIMgr.Instance.m_HandScanVideo.SetActive(false);
        PlayerLoop.ApplicationPause(false);
        Assert.True(Feed(() => { }, () => TrackRequests() > requests));
        PlayerLoop.RunFrames(20);
        Assert.True(UIMgr.Instance.m_HandScanVideo.activeSelf);
    }

    [Fact]
    public void EscapeAndTheBackButtonLeaveThroughTheNativeApp()
    {
        var s = Loaded();
        // Escape asks the native app to cancel once and hides the map; the back button then sends
        // a second cancel.
        Input.PressKey(KeyCode.Escape);
        PlayerLoop.RunFrames(1);
        Assert.Equal(1, s.Native.Received.Count(c => c == "unityCancle"));
        Assert.False(Map.gameObject.activeSelf);
        UIMgr.Instance.m_BtnBack.onClick.Invoke();
        Assert.Equal(2, s.Native.Received.Count(c => c == "unityCancle"));
    }

    [Fact]
    public void LeavingBeforeTheMapHasLoadedStillTellsTheNativeApp()
    {
        var s = Start();
        PlayerLoop.RunFrames(1);
        // Before the map exists, the back button still sends the cancel to the native app.
        Assert.Null(Map);
        UIMgr.Instance.m_BtnBack.onClick.Invoke();
        Assert.Equal(1, s.Native.Received.Count(c => c == "unityCancle"));
    }
}
