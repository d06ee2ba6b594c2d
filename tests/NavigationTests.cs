/*
 * Tests for the navigation feature, run through the UI manager and a stepped player loop. Targets
 * join a per-category list while enabled, and the list panel is built from them. A route starts
 * only once a signal is present, drawing a line and sending a walking guide along it. Reaching the
 * gate, pressing stop or pausing ends the route. The last tests build the path manager, pose
 * followers and direction signs by hand and check what they copy or compute each frame.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

/// <summary>Navigation: the target list, the route line and its guide, arrival and stop, and the signs.</summary>
public class NavigationTests : GameTest
{
    /// <summary>
    /// These are properties rather than fields, so each access looks the object up again in the
    /// current scene.
    /// </summary>
    static UINavigation Nav => UIMgr.Instance.m_UINavigation;
    /// <summary>
    /// The loaded scene's only registered target, as the first test's list assertion shows.
    /// </summary>
    static Transform Gate => Map.navigationTargetRoot.Find("Gate A1");
    static GameObject Panel => Nav.transform.Find("NavigationPanel").gameObject;
    static GameObject StopButton => Nav.transform.Find("StopNavigationButton").gameObject;

    /// <summary>
    /// Clicks the navigation button and runs one frame so the panel can be filled. It then returns
    /// the first entry whose name starts with "button ", which skips other buttons such as BtnBack.
    /// </summary>
    Button OpenList()
    {
        UIMgr.Instance.m_BtnNavigation.onClick.Invoke();
        PlayerLoop.RunFrames(1);
        return Panel.transform.GetComponentsInChildren<Button>().First(b => b.name.StartsWith("button "));
    }

    [Fact]
    public void TargetsRegisterWhileEnabledAndTheListIsBuiltOnce()
    {
        Loaded();
        // The same list instance is checked after each SetActive call, so the asserts show it
        // shrinking and growing in place as the target is disabled and enabled.
        var list = NavigationTargets.NavigationTargetsDict[NavigationTargets.NavigationCategory.Locations];
        Assert.Equal(new[] { Gate.gameObject }, list);
        Gate.gameObject.SetActive(false);
        Assert.Empty(list);
        Gate.gameObject.SetActive(true);
        // A prefab instance with no name set falls back to its GameObject name.
        var unnamed = Object.Instantiate(GameMgr.Instance.navigationTargetPrefab);
        Assert.Equal("NavigationTarget(Clone)", unnamed.GetComponent<IsNavigationTarget>().targetName);
        // Eleven more clones give thirteen targets in all: the gate, the unnamed clone and these
        // eleven.
        for (int i = 0; i < 11; i++) Object.Instantiate(GameMgr.Instance.navigationTargetPrefab);

        var button = OpenList();
        Assert.True(Panel.activeSelf);
        Assert.Equal("button Gate A1", button.name);
        Assert.Equal("Gate A1", button.GetComponentInChildren<Text>().text);
        Assert.Same(Tools.Instance.texDic["http://127.0.0.1:17101/files/gate.png"], button.GetComponent<RawImage>().texture);
        Assert.Same(Gate.gameObject, button.GetComponent<NavigationTargetListButton>().target);
        // Thirteen buttons take two steps of height.
        Assert.Equal(2 * 0.3296146f * Screen.height, Panel.GetComponentInChildren<ScrollRect>().content.sizeDelta.y, 2);
        // A second open still shows thirteen entries, so the list is not rebuilt or appended to.
        OpenList();
        Assert.Equal(13, Panel.GetComponentsInChildren<NavigationTargetListButton>().Length);
        Panel.transform.Find("BtnBack").GetComponent<Button>().onClick.Invoke();
        Assert.False(Panel.activeSelf);
    }

    [Fact]
    public void WithoutSignalTheListAsksForAScanAndWithSignalARouteStarts()
    {
        var s = Loaded();
        // The scan hint is switched off first so that its reappearance can only come from the list
        // click.
        UIMgr.Instance.m_HandScanVideo.SetActive(false);
        // With the default signal index, the click closes the panel without showing the gate's
        // marker child, and the scan hint returns within 20 frames.
        OpenList().onClick.Invoke();
        Assert.False(Gate.GetChild(0).gameObject.activeSelf);
        Assert.False(Panel.activeSelf);
        PlayerLoop.RunFrames(20);
        Assert.True(UIMgr.Instance.m_HandScanVideo.activeSelf);

        // With signalIndex set to 1 the same click starts a route; the camera stands 20 units
        // short of z = 10.
        s.Game.signalIndex = 1;
        s.ContentCamera.transform.position = new Vector3(-5, 0, -10);
        OpenList().onClick.Invoke();
        Assert.True(Gate.GetChild(0).gameObject.activeSelf);
        Assert.Same(Gate, s.Line.m_target);
        Assert.True(StopButton.activeSelf);
        Assert.Equal("Gate A1", StopButton.GetComponentInChildren<Text>().text);

        // The line shows the first 20 units of the way, and the guide walks to its end.
        var line = s.Line._lineRenderer;
        // The line stays hidden for at least three frames and is shown by the sixth.
        PlayerLoop.RunFrames(3);
        Assert.False(line.gameObject.activeSelf);
        PlayerLoop.RunFrames(3);
        Assert.True(line.gameObject.activeSelf);
        Assert.Equal(2, line.positionCount);
        // Worked example: from the camera at (-5, 0, -10), 20 units along +z ends at (-5, 0, 10),
        // so the line has two points and ends there.
        Near(new Vector3(-5, 0, 10), line.GetPosition(1));
        var duck = s.Line.duck;
        Assert.True(duck.gameObject.activeSelf);
        PlayerLoop.RunFrames(10);
        Near(new Vector3(-5, 0, 10), duck.destination);
        Assert.Equal("walk", duck.GetComponentInChildren<Animator>().CurrentState);
        // Allows up to 400 frames for the guide to come within 0.05 of the line's end.
        Assert.True(PlayerLoop.RunUntil(() => Vector3.Distance(duck.transform.position, new Vector3(-5, 0, 10)) <= 0.05f, 400));
        PlayerLoop.RunFrames(2);
        // At the line's end, short of the gate, the guide drops its path and keeps its tips
        // hidden.
        Assert.False(duck.hasPath);
        Assert.False(duck.GetComponent<DuckController>().Tips.activeSelf);

        // The player walks on: the line ends at the gate, the guide follows and shows its tips there.
        s.ContentCamera.transform.position = new Vector3(-5, 0, 7);
        // From z = 7 the gate is within the shown stretch, so the line ends at the gate and the
        // guide shows its tips there.
        Assert.True(PlayerLoop.RunUntil(() => duck.GetComponent<DuckController>().Tips.activeSelf, 400));
        Near(Gate.position, line.GetPosition(1));

        // The vibration count is read just before arrival so that exactly one new vibration can be
        // checked.
        int vibrations = Handheld.VibrateCount;
        s.ContentCamera.transform.position = new Vector3(-5, 0, 16);
        PlayerLoop.RunFrames(2);
        // Arrival vibrates once, then hides the stop button, the marker, the line and the guide.
        Assert.Equal(vibrations + 1, Handheld.VibrateCount);
        Assert.False(StopButton.activeSelf);
        Assert.False(Gate.GetChild(0).gameObject.activeSelf);
        Assert.False(line.gameObject.activeSelf);
        Assert.False(duck.gameObject.activeSelf);
    }

    [Fact]
    public void StopButtonAndPauseEndTheRoute()
    {
        var s = Loaded(window: true);
        s.ContentCamera.transform.position = new Vector3(-5, 0, -10);
        OpenList().onClick.Invoke();
        PlayerLoop.RunFrames(10);
        // In this setup the list click leaves navigationTarget unset.
        Assert.Null(Nav.navigationTarget);
        // Stopping clears the marker and empties the line's positions as well as hiding the
        // button.
        StopButton.GetComponent<Button>().onClick.Invoke();
        Assert.False(StopButton.activeSelf);
        Assert.False(Gate.GetChild(0).gameObject.activeSelf);
        Assert.Equal(0, s.Line._lineRenderer.positionCount);

        // SetNavigationTarget starts a route directly, without the list.
        Nav.SetNavigationTarget(Gate, "Gate A1");
        Assert.Same(Gate, Nav.navigationTarget);
        PlayerLoop.RunFrames(10);
        // Pausing the game UI clears the target and hides both the line and the guide.
        UIMgr.Instance.GameUIPause();
        Assert.Null(Nav.navigationTarget);
        Assert.False(s.Line._lineRenderer.gameObject.activeSelf);
        Assert.False(s.Line.duck.gameObject.activeSelf);

        // Stopped before the line shows, the route stays ended.
        Nav.SetNavigationTarget(Gate, "Gate A1");
        // Two frames is earlier than the line first appears, so the stop lands before the delayed
        // show.
        PlayerLoop.RunFrames(2);
        StopButton.GetComponent<Button>().onClick.Invoke();
        // After 80 more frames nothing has reappeared, so the delayed show respects a stop that
        // came first.
        PlayerLoop.RunFrames(80);
        Assert.False(s.Line._lineRenderer.gameObject.activeSelf);
        Assert.False(s.Line.duck.gameObject.activeSelf);
    }

    [Fact]
    public void PathManagerRedrawsTheRouteFromTheCornersUntilArrival()
    {
        var s = Loaded();
        // The manager stays inactive while its references are set, so its components see them when
        // it is activated further down.
        var manager = new GameObject("PathMgr");
        manager.SetActive(false);
        var agent = manager.AddComponent<NavMeshAgent>();
        var follower = manager.AddComponent<PlayerAgentController>();
        follower.ARContentCamera = s.ContentCamera.transform;
        follower.trackTarget = new GameObject("PathTrack").transform;
        var paths = manager.AddComponent<PathMgr>();
        paths.m_Agent = agent;
        // The path and guide prefabs are deactivated so that they never run themselves and serve
        // only as templates.
        var pathPrefab = new GameObject("NavigationPath", typeof(LineRenderer));
        paths.navigationPathPrefab = pathPrefab.AddComponent<NavigationPath>();
        pathPrefab.SetActive(false);
        var duck = new GameObject("PathDuck", typeof(NavMeshAgent));
        duck.SetActive(false);
        new GameObject("Model", typeof(Animator)).transform.SetParent(duck.transform, false);
        duck.AddComponent<DuckController>().Tips = new GameObject("PathTips");
        paths.duckPrefab = duck;
        s.ContentCamera.transform.position = new Vector3(-5, 0, -10);
        manager.SetActive(true);
        PlayerLoop.RunFrames(1);

        paths.SetLinePathDestination(Gate);
        PlayerLoop.RunFrames(20);
        // Only the manager's own path instance is active, because the scene's route line was never
        // started in this test.
        var line = Object.FindObjectsOfType<NavigationPath>().Single(p => p.gameObject.activeSelf).GetComponent<LineRenderer>();
        // Each corner is raised 0.05 above the ground; with no obstacles the route is the straight
        // camera-to-gate pair.
        Near(new Vector3(-5, 0.05f, -10), line.GetPosition(0));
        Near(Gate.position + Vector3.up * 0.05f, line.GetPosition(1));
        Assert.True(duck.activeSelf);

        int vibrations = Handheld.VibrateCount;
        // Four units in front of the gate counts as arrival: one vibration, the agent disabled,
        // and the line and guide hidden.
        s.ContentCamera.transform.position = Gate.position + Vector3.back * 4;
        PlayerLoop.RunFrames(2);
        Assert.Equal(vibrations + 1, Handheld.VibrateCount);
        Assert.False(agent.enabled);
        Assert.False(line.gameObject.activeSelf);
        Assert.False(duck.activeSelf);
    }

    [Fact]
    public void FollowersCopyThePoseAsWritten()
    {
        var camera = new GameObject("Camera").transform;
        camera.position = new Vector3(1, 2, 3);
        camera.rotation = Quaternion.Euler(0, 45, 0);
        var player = Make<Player>("Player");
        player.ARContentCamera = camera;
        player.playerCube = new GameObject("Cube").transform;
        player.playerNavigation = new GameObject("Arrow").transform;
        // The agent sits under a root at (10, 0, 0), so copying the camera into its local position
        // puts it at (11, 2, 3) in world space.
        var agent = Make<PlayerAgentController>("Agent", new GameObject("Root") { }.transform);
        agent.transform.parent.position = new Vector3(10, 0, 0);
        agent.ARContentCamera = camera;
        agent.trackTarget = new GameObject("Track").transform;
        var follower = Make<TrackTarget>("Follower");
        follower.target = new GameObject("Mirror").transform;
        follower.transform.localPosition = new Vector3(4, 5, 6);
        PlayerLoop.RunFrames(1);

        Assert.Equal(camera.position, player.playerCube.position);
        // The navigation arrow takes the camera position as its local position, while the cube
        // takes it as its world position.
        Assert.Equal(camera.position, player.playerNavigation.localPosition);
        Assert.Equal(camera.position, agent.transform.localPosition);
        Assert.Equal(new Vector3(11, 2, 3), agent.transform.position);
        // TrackTarget copies its own local position onto its target, and disabling it also
        // deactivates the target.
        Assert.Equal(new Vector3(4, 5, 6), follower.target.localPosition);
        follower.gameObject.SetActive(false);
        Assert.False(follower.target.gameObject.activeSelf);
    }

    /// <summary>
    /// Builds an enabled sign with a walker at the origin, a ground arrow, a UI arrow and a
    /// distance label.
    /// </summary>
    GuidSignal Sign(out RectTransform arrow)
    {
        var sign = Make<GuidSignal>("Sign");
        sign.player = new GameObject("Walker").transform;
        sign.directArrow = new GameObject("GroundArrow");
        arrow = new GameObject("Arrow", typeof(RectTransform)).GetComponent<RectTransform>();
        sign.arrowImage = arrow;
        sign.distanceText = new GameObject("Distance").AddComponent<TextMeshProUGUI>();
        return sign;
    }

    [Fact]
    public void GuideSignPointsLeftRightOrStraightAndShowsTheDistance()
    {
        var sign = Sign(out var arrow);
        sign.currentPoint = new Vector3(0, 0, 10);
        sign.nextPoint = new Vector3(-10, 0, 10);
        sign.distance = 12.9f;
        PlayerLoop.RunFrames(1);
        // The sign stands one unit above currentPoint, and the ground arrow sits one unit ahead of
        // the walker and one below.
        Assert.Equal(new Vector3(0, 1, 10), sign.transform.position);
        Assert.Equal(new Vector3(0, -1, 1), sign.directArrow.transform.position);
        // A next point toward -x puts the arrow at (75, 0) with normal scale, while +x puts it at
        // (-75, 0) mirrored by an x scale of -1.
        Assert.Equal(new Vector2(75, 0), arrow.anchoredPosition);
        Assert.Equal(new Vector3(1, 1, 1), arrow.localScale);
        // 12.9 shows as "12": the distance is cut, not rounded.
        Assert.Equal("12", sign.distanceText.text);

        sign.nextPoint = new Vector3(10, 0, 10);
        PlayerLoop.RunFrames(1);
        Assert.Equal(new Vector2(-75, 0), arrow.anchoredPosition);
        Assert.Equal(new Vector3(-1, 1, 1), arrow.localScale);
        sign.nextPoint = new Vector3(0, 0, 20);
        PlayerLoop.RunFrames(1);
        // A next point straight ahead moves the arrow to (0, -75) and turns it to 270 degrees.
        Assert.Equal(new Vector2(0, -75), arrow.anchoredPosition);
        Assert.Equal(270f, arrow.localRotation.eulerAngles.z, 1);

        sign.player.position = new Vector3(0, 0, 9.5f);
        PlayerLoop.RunFrames(1);
        // With the walker at z = 9.5 the ground arrow is at 9.5 rather than one unit further.
        Assert.Equal(new Vector3(0, -1, 9.5f), sign.directArrow.transform.position);

        var copy = Make<GuidSignalCopy>("Copy");
        var mirror = Sign(out var mirrorArrow);
        // The mirror sign is disabled so that only the copier writes its values.
        mirror.enabled = false;
        copy.target = sign.transform; copy.targetArrowImage = arrow; copy.targetDirectArrow = sign.directArrow.transform; copy.targetText = sign.distanceText;
        copy.orginal = mirror.transform; copy.orginalArrowImage = mirrorArrow; copy.orginalDirectArrow = mirror.directArrow.transform; copy.orginalText = mirror.distanceText;
        PlayerLoop.RunFrames(1);
        Assert.Equal(sign.transform.localPosition, mirror.transform.localPosition);
        Assert.Equal(arrow.anchoredPosition, mirrorArrow.anchoredPosition);
        Assert.Equal("12", mirror.distanceText.text);
    }

    [Fact]
    public void LookTowardsTargetTurnsItsTransform()
    {
        var looker = Make<LookTowardsTarget>("Looker");
        var turned = new GameObject("Turned").transform;
        // m_TransformToRotate is not public, so it is set through reflection.
        typeof(LookTowardsTarget).GetField("m_TransformToRotate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(looker, turned);
        looker.LookAt(new Vector3(10, 0, 0), Vector3.up);
        // Looking from the origin toward (10, 0, 0) turns the forward vector to +x.
        Near(new Vector3(1, 0, 0), turned.forward);
    }
}
