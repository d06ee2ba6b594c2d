/*
 * Builds the shop mini game screens and the activity panel by hand, with the panels, buttons and
 * child names their managers use. It then plays each one through button clicks, drag and pointer
 * events, and counted frames. UI, Btn, Hidden and Screen make the shared pieces. Activity sets up
 * ActivityMgr with one button and one MiniGameController per shop and makes the first shop
 * current, so a win on any screen here is marked on shops[0]. The knife, puzzle and red package
 * tests check winning, losing, replay and exit against the coupon server and GameMgr's coupon
 * list. The loot box, particle and Bezier tests need no scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The shop mini games and the activity, on screens built as the scene holds them.</summary>
public class MiniGameTests : GameTest
{
    /// <summary>
    /// Every element gets a RectTransform, and components are added in the order given, so Btn's
    /// Image exists before its Button.
    /// </summary>
    static GameObject UI(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    static Button Btn(string name, Transform parent) => UI(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
    static GameObject Hidden(string name, Transform parent) { var go = UI(name, parent); go.SetActive(false); return go; }

    /// <summary>The panels and buttons every game screen has.</summary>
    static T Screen<T>(GameObject root) where T : GameMgrBase
    {
        var game = root.AddComponent<T>();
        // An existing GameContent child is reused, so a screen built beforehand keeps its own
        // content; otherwise a hidden one is made.
        game.gameContent = root.transform.Find("GameContent")?.gameObject ?? Hidden("GameContent", root.transform);
        game.gameInfoPanel = Hidden("InfoPanel", root.transform);
        game.successEndPanel = Hidden("SuccessPanel", root.transform);
        game.failedEndPanel = Hidden("FailedPanel", root.transform);
        game.btnBegin = Btn("BtnBegin", root.transform);
        game.btnClose1 = Btn("BtnClose1", root.transform);
        return game;
    }

    /// <summary>
    /// The activity is rebuilt in each test, and shops keeps the booth controllers in the same
    /// order as the activity's buttons.
    /// </summary>
    ActivityMgr activity;
    readonly List<MiniGameController> shops = new List<MiniGameController>();

    void Activity(int shopCount = 2)
    {
        var root = UI("Activity", null);
        root.SetActive(false);
        activity = root.AddComponent<ActivityMgr>();
        activity.activityContent = Hidden("ActivityContent", root.transform);
        // Index 0 is the compound button's sprite while some shops are unwon; index 1 is used once
        // all are won.
        activity.compoundSprites = new[] { new Sprite { name = "not yet" }, new Sprite { name = "all won" } };
        for (int i = 0; i < shopCount; i++)
        {
            var button = Btn("Shop" + i, root.transform);
            UI("Name", button.transform);
            // Each shop button has Name as child 0 and NotWon as child 1; the activity tests read
            // the NotWon marker by index.
            UI("NotWon", button.transform);
            activity.btnShopList.Add(button);
            var shop = new GameObject("Booth" + i).AddComponent<MiniGameController>();
            new GameObject("Marker").transform.SetParent(shop.transform, false);
            shops.Add(shop);
            activity.miniGameList.Add(shop);
        }
        activity.btnClose = Btn("BtnClose", root.transform);
        activity.btnCompound = Btn("BtnCompound", root.transform);
        activity.btnPackage = Btn("BtnPackage", root.transform);
        activity.btnClose2 = Btn("BtnClose2", root.transform);
        activity.btnUse = Btn("BtnUse", root.transform);
        activity.redPackagePanel = Hidden("RedPackagePanel", root.transform);
        // The red packet panel's children are Closed, which holds the Animator, at index 0 and
        // Opened at index 1, and the tests reach them by index.
        UI("Closed", activity.redPackagePanel.transform, typeof(Animator));
        UI("Opened", activity.redPackagePanel.transform);
        activity.redPackageText = UI("RedPackageText", root.transform, typeof(Text)).GetComponent<Text>();
        // Scene id 300 makes the saved activity key activityState300.
        activity.sceneId = 300;
        activity.currentMiniGameController = shops[0];
        root.SetActive(true);
        PlayerLoop.RunFrames(1);
    }

    [Fact]
    public void GameFlowShowsBeginsClosesAndMovesOn()
    {
        Loaded();
        Activity();
        var game = Screen<GameMgrBase>(UI("Game", null));
        PlayerLoop.RunFrames(1);

        UIMgr.Instance.m_UINavigation.SetNavigationTarget(shops[1].transform, "Booth1");
        // While the activity is already playing, GameShow does nothing; otherwise it shows the
        // info panel, marks the activity playing and hides the main content.
        activity.isPlaying = true;
        game.GameShow();
        Assert.False(game.gameInfoPanel.activeSelf);
        activity.isPlaying = false;
        game.GameShow();
        Assert.True(game.gameInfoPanel.activeSelf);
        Assert.True(activity.isPlaying);
        Assert.False(UIMgr.Instance.m_content.gameObject.activeSelf);

        Tips.SetGainCouponTipsState(true, "x");
        // The coupon tip is given 10 frames after being shown, so the Hide state seen after Begin
        // comes from Begin itself.
        PlayerLoop.RunFrames(10);
        // Begin sets isBegin, clears the navigation target, hides the coupon tip and swaps the
        // info panel for the game content.
        game.btnBegin.onClick.Invoke();
        Assert.True(game.isBegin);
        Assert.Null(UIMgr.Instance.m_UINavigation.navigationTarget);
        Assert.Equal("Hide", Tips.m_UIGainCouponTips.GetComponent<Animator>().CurrentState);
        Assert.False(game.gameInfoPanel.activeSelf);
        Assert.True(game.gameContent.activeSelf);

        game.gameInfoPanel.SetActive(true);
        // Close1 hides the info panel, ends the game and shows the main content again.
        game.btnClose1.onClick.Invoke();
        Assert.False(game.gameInfoPanel.activeSelf);
        Assert.False(game.isBegin);
        Assert.True(UIMgr.Instance.m_content.gameObject.activeSelf);

        game.successEndPanel.SetActive(true);
        game.failedEndPanel.SetActive(true);
        // GameRePlay hides both end panels.
        game.GameRePlay();
        Assert.False(game.successEndPanel.activeSelf || game.failedEndPanel.activeSelf);
        game.successEndPanel.SetActive(true);
        UIMgr.Instance.SetContentUIState(false);
        activity.isPlaying = true;
        // GameClose2 hides the game content and the end panel, shows the main content and ends the
        // activity's playing state.
        game.GameClose2();
        Assert.False(game.gameContent.activeSelf || game.successEndPanel.activeSelf);
        Assert.True(UIMgr.Instance.m_content.gameObject.activeSelf);
        Assert.False(activity.isPlaying);

        game.gameContent.SetActive(true);
        // NextGameLevel hides this game and shows the mini game list.
        game.NextGameLevel();
        Assert.False(game.gameContent.activeSelf);
        Assert.True(MiniGameMgr.Instance.transform.Find("MiniGameContent").gameObject.activeSelf);
    }

    KnifeGameMgr Knives(float rotateSpeed)
    {
        var root = UI("KnifeGame", null);
        var game = Screen<KnifeGameMgr>(root);
        game.circle = UI("Circle", game.gameContent.transform, typeof(Circle)).GetComponent<Circle>();
        game.circle.transform.localPosition = new Vector3(0, 400, 0);
        game.circle.totalKnife = 3;
        game.circle.rotateSpeed = rotateSpeed;
        game.knifeRoot = UI("KnifeRoot", game.gameContent.transform).GetComponent<RectTransform>();
        game.knifeRoot.localPosition = new Vector3(0, -600, 0);
        var prefab = UI("Knife", null, typeof(Knife));
        prefab.tag = "Knife";
        game.knifePrefab = prefab.GetComponent<Knife>();
        game.btnLaunch = Btn("BtnLaunch", root.transform);
        game.resultText = UI("Result", game.successEndPanel.transform, typeof(Text)).GetComponent<Text>();
        game.sceneId = 203;
        game.couponIdList = new List<int> { 104 };
        PlayerLoop.RunFrames(1);
        // Four frames after Begin the first knife is waiting at the root.
        game.btnBegin.onClick.Invoke();
        PlayerLoop.RunFrames(4);
        return game;
    }

    [Fact]
    public void KnivesThatStickWinTheCouponAndAKnifeOnAKnifeLoses()
    {
        var s = Loaded();
        Activity();
        // Removing coupon 104 first shows that the win adds it back to couponDic from the server.
        s.Game.couponDic.Remove(104);
        var game = Knives(90);
        for (int i = 0; i < 3; i++)
        {
            // Each launch is followed by a new knife, named Knife1 to Knife3, as the root's last
            // child; 15 frames let a thrown knife reach the circle and stick.
            Assert.Equal("Knife" + (i + 1), game.knifeRoot.GetChild(game.knifeRoot.childCount - 1).name);
            game.btnLaunch.onClick.Invoke();
            PlayerLoop.RunFrames(15);
        }
        Assert.Equal(3, game.circle.hitedKnife.Count);
        // The three stuck knives are parented to the circle, so they turn with it.
        Assert.All(game.circle.hitedKnife, k => Assert.Same(game.circle.transform, k.transform.parent));
        // Two frames after the third hit the round is won: the result text holds coupon 104's
        // name, the server recorded the gain and the current shop is marked won.
        PlayerLoop.RunFrames(2);
        Assert.True(game.successEndPanel.activeSelf);
        Assert.Equal("餐厅代金券", game.resultText.text);
        Assert.Contains(104, Server.Gained);
        Assert.True(s.Game.couponDic.ContainsKey(104));
        Assert.True(shops[0].gameSucceed);
        string queried = null;
        // QueryCouponInfo answers through its callback after a couple of frames, returning the
        // same coupon name.
        Utility.Instance.QueryCouponInfo(104, coupon => queried = coupon.couponName);
        PlayerLoop.RunFrames(2);
        Assert.Equal("餐厅代金券", queried);

        game.GameRePlay();
        PlayerLoop.RunFrames(1);
        // GameRePlay removes the stuck knives from the circle.
        Assert.Empty(game.circle.GetComponentsInChildren<Knife>());
        Assert.False(game.successEndPanel.activeSelf);
        // With the circle stopped, the second knife hits the first at the same spot: isGameOver is
        // set at once, while the failed panel appears only after more than 13 further frames.
        game.circle.rotateSpeed = 0;
        PlayerLoop.RunFrames(4);
        game.btnLaunch.onClick.Invoke();
        PlayerLoop.RunFrames(15);
        game.btnLaunch.onClick.Invoke();
        PlayerLoop.RunFrames(13);
        Assert.True(game.isGameOver);
        Assert.False(game.failedEndPanel.activeSelf);
        PlayerLoop.RunFrames(12);
        Assert.True(game.failedEndPanel.activeSelf);

        game.GameClose2();
        PlayerLoop.RunFrames(1);
        // GameClose2 destroys every knife, inactive ones included, and hides the content.
        Assert.Empty(game.GetComponentsInChildren<Knife>(true));
        Assert.False(game.gameContent.activeSelf);
    }

    void Drag(PuzzleItem item, Vector2 to)
    {
        var data = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(item.gameObject, data, ExecuteEvents.beginDragHandler);
        // The drop point is given relative to the screen centre: half the screen size is added to
        // the anchored target to turn it into a mouse position.
        Input.mousePosition = (Vector3)to + new Vector3(UnityEngine.Screen.width, UnityEngine.Screen.height) * 0.5f;
        ExecuteEvents.Execute(item.gameObject, data, ExecuteEvents.dragHandler);
        ExecuteEvents.Execute(item.gameObject, data, ExecuteEvents.endDragHandler);
        // Ten frames let the dropped tile settle before the next assert.
        PlayerLoop.RunFrames(10);
    }

    [Fact]
    public void PuzzleSwapsTilesUntilTheShuffleIsMatched()
    {
        Loaded();
        Activity();
        var root = UI("Puzzle", null);
        var game = Screen<PuzzleGameMgr>(root);
        // Three tiles sit at x = -200, 0 and 200, with itemIndex 0, 1 and 2 in list order.
        game.itemList = Enumerable.Range(0, 3).Select(i =>
        {
            var tile = UI("Tile" + i, game.gameContent.transform, typeof(Canvas), typeof(Image), typeof(PuzzleItem));
            tile.GetComponent<RectTransform>().anchoredPosition = new Vector2(-200 + 200 * i, 0);
            return tile.GetComponent<PuzzleItem>();
        }).ToList();
        game.sprites = new[] { new Sprite { name = "a" }, new Sprite { name = "b" }, new Sprite { name = "c" } };
        game.resultText = UI("Result", game.successEndPanel.transform, typeof(Text)).GetComponent<Text>();
        game.sceneId = 204;
        game.couponIdList = new List<int> { 105 };
        PlayerLoop.RunFrames(1);
        game.btnBegin.onClick.Invoke();
        // Begin shuffles the sprites: the spriteIndex values form a permutation of 0 to 2, and
        // each tile shows the sprite at its spriteIndex.
        var shuffle = game.itemList.Select(t => t.spriteIndex).ToList();
        Assert.Equal(new[] { 0, 1, 2 }, shuffle.OrderBy(x => x));
        Assert.All(game.itemList, t => Assert.Same(game.sprites[t.spriteIndex], t.GetComponent<Image>().sprite));

        // A drop 800 above every tile is not a swap, so tile 0 returns to its slot with its index
        // unchanged.
        Drag(game.itemList[0], new Vector2(0, 800));
        Assert.Equal(new Vector2(-200, 0), game.itemList[0].rect.anchoredPosition);
        Assert.Equal(0, game.itemList[0].itemIndex);

        // For each slot k the tile whose itemIndex equals shuffle[k] is dropped 30 to the right of
        // slot k's tile, which swaps their indices. With shuffle [2, 0, 1] and indices [0, 1, 2],
        // k = 0 gives [2, 1, 0], k = 1 gives [2, 0, 1], and k = 2 needs no drop.
        for (int k = 0; k < 3; k++)
        {
            var holder = game.itemList.First(t => t.itemIndex == shuffle[k]);
            if (holder != game.itemList[k]) Drag(holder, game.itemList[k].rect.anchoredPosition + new Vector2(30, 0));
        }
        Assert.Equal(shuffle, game.itemList.Select(t => t.itemIndex));
        // Once the order matches, the success panel shows the coupon text within 25 frames and the
        // current shop is marked won.
        PlayerLoop.RunFrames(25);
        Assert.True(game.successEndPanel.activeSelf);
        Assert.Equal("贵宾室体验券", game.resultText.text);
        Assert.True(shops[0].gameSucceed);

        // Reset puts the indices back to 0, 1 and 2.
        game.Reset();
        Assert.Equal(new[] { 0, 1, 2 }, game.itemList.Select(t => t.itemIndex));
    }

    [Fact]
    public void RedPackageGameCountsDownDropsAndEndsWithItsCount()
    {
        Loaded();
        Activity();
        // The red package screen is built inactive with its own GameContent and named children: a
        // generator holding an inactive template tagged RedPackage, a player with finger and
        // effect text, a root for the drops, and the timer text and slider.
        var root = UI("RedPackageGame", null, typeof(Image));
        root.SetActive(false);
        var content = UI("GameContent", root.transform);
        content.SetActive(false);
        var generator = UI("RedPackageGenerator", content.transform);
        var drop = UI("RedPackagePrefab", generator.transform, typeof(Image), typeof(Rigidbody2D), typeof(BoxCollider2D));
        drop.tag = "RedPackage";
        drop.SetActive(false);
        var player = UI("MiniGamePlayer", content.transform, typeof(BoxCollider2D), typeof(Rigidbody2D));
        Hidden("FingerImage", player.transform);
        Hidden("Fx_Text", player.transform).AddComponent<Text>();
        UI("RedPackageRoot", content.transform);
        UI("TimeText", content.transform, typeof(Text));
        UI("TimeSlider", content.transform, typeof(Slider));
        var game = Screen<RedPackageGameMgr>(root);
        game.resultText = UI("Result", game.successEndPanel.transform, typeof(Text)).GetComponent<Text>();
        // A 5-second round paying coupon 105.
        game.gameDuration = 5;
        game.couponIdList = new List<int> { 105 };
        root.SetActive(true);
        PlayerLoop.RunFrames(1);

        game.btnBegin.onClick.Invoke();
        var countdown = content.transform.Find("TimeText").GetComponent<Text>();
        // Twenty frames after Begin the countdown reads 3, and it is hidden by 110 frames.
        PlayerLoop.RunFrames(20);
        Assert.Equal("3", countdown.text);
        PlayerLoop.RunFrames(90);
        Assert.False(countdown.gameObject.activeSelf);
        PlayerLoop.RunFrames(30);
        // Partway through the round red packages have dropped under RedPackageRoot and the time
        // slider reads between 0.7 and 0.85.
        Assert.True(content.transform.Find("RedPackageRoot").GetComponentsInChildren<MiniGameRedPackage>().Length > 0);
        Assert.InRange(content.transform.Find("TimeSlider").GetComponent<Slider>().value, 0.7f, 0.85f);
        PlayerLoop.RunFrames(130);
        // When time runs out the success panel shows the count of coupons gained, the content
        // hides and the current shop is marked won.
        Assert.True(game.successEndPanel.activeSelf);
        Assert.Equal("获得" + game.gainCouponCount + "张优惠券", game.resultText.text);
        Assert.False(content.activeSelf);
        Assert.True(shops[0].gameSucceed);

        // GameRePlay hides the success panel, shows the content and starts the countdown over.
        game.GameRePlay();
        Assert.False(game.successEndPanel.activeSelf);
        Assert.True(content.activeSelf);
        PlayerLoop.RunFrames(20);
        Assert.Equal("3", countdown.text);
        // A round cut short by disabling the game leaves no clock running into the next one.
        PlayerLoop.RunFrames(130);
        // The game is deactivated mid-round for 60 frames and then begun again; after 100 frames
        // the countdown reads 1 and no success panel has appeared.
        root.SetActive(false);
        PlayerLoop.RunFrames(60);
        root.SetActive(true);
        game.btnBegin.onClick.Invoke();
        PlayerLoop.RunFrames(100);
        Assert.False(game.successEndPanel.activeSelf);
        Assert.Equal("1", countdown.text);
        // Exit hides the content and clears isBegin.
        game.Exit();
        Assert.False(content.activeSelf);
        Assert.False(game.isBegin);
    }

    [Fact]
    public void ActivityMarksWinsNavigatesAndOpensTheRedPacketOnce()
    {
        var s = Loaded();
        Activity();
        shops[0].gameSucceed = true;
        // With only shop 0 won, its button turns white with NotWon hidden, shop 1 keeps its
        // marker, and the compound button shows the not-yet sprite.
        activity.ActivityPanelShow();
        Assert.True(activity.isPlaying);
        Assert.Equal(Color.white, activity.btnShopList[0].GetComponent<Image>().color);
        Assert.False(activity.btnShopList[0].transform.GetChild(1).gameObject.activeSelf);
        Assert.True(activity.btnShopList[1].transform.GetChild(1).gameObject.activeSelf);
        Assert.Same(activity.compoundSprites[0], activity.btnCompound.GetComponent<Image>().sprite);
        // The compound button does nothing until every shop is won.
        activity.btnCompound.onClick.Invoke();
        Assert.False(activity.redPackagePanel.activeSelf);

        // A shop button does nothing while canNavigation is false; once it is true the button
        // hides the activity and sets both the navigation target and the line path to that shop.
        activity.btnShopList[1].onClick.Invoke();
        Assert.True(activity.activityContent.activeSelf);
        s.Game.canNavigation = true;
        activity.btnShopList[1].onClick.Invoke();
        Assert.False(activity.activityContent.activeSelf);
        Assert.Same(shops[1].transform, UIMgr.Instance.m_UINavigation.navigationTarget);
        Assert.Same(shops[1].transform, LinePath.Instance.m_target);

        shops[1].gameSucceed = true;
        activity.ActivityPanelShow();
        Assert.Same(activity.compoundSprites[1], activity.btnCompound.GetComponent<Image>().sprite);
        // Once every shop is won, compound opens the red packet panel, plays Show on Closed and
        // saves 1 under activityState300.
        activity.btnCompound.onClick.Invoke();
        Assert.True(activity.redPackagePanel.activeSelf);
        Assert.Equal("Show", activity.redPackagePanel.transform.GetChild(0).GetComponent<Animator>().CurrentState);
        Assert.Equal(1, PlayerPrefs.GetInt("activityState300"));
        activity.btnClose2.onClick.Invoke();
        Assert.False(activity.redPackagePanel.activeSelf);
        // Compound reopens the panel after Close2, even with the state already saved.
        activity.btnCompound.onClick.Invoke();

        activity.couponIdList = new List<int> { 107 };
        // Opening the packet shows Opened at once but its text only after about 20 frames, once
        // the coupon lookup has answered.
        activity.btnPackage.onClick.Invoke();
        Assert.True(activity.redPackagePanel.transform.GetChild(1).gameObject.activeSelf);
        PlayerLoop.RunFrames(2);
        Assert.False(activity.redPackageText.gameObject.activeSelf);
        PlayerLoop.RunFrames(18);
        Assert.True(activity.redPackageText.gameObject.activeSelf);
        Assert.Equal("集齐五店活动红包", activity.redPackageText.text);
        // Use closes the red packet panel.
        activity.btnUse.onClick.Invoke();
        Assert.False(activity.redPackagePanel.activeSelf);

        activity.btnCompound.onClick.Invoke();
        activity.couponIdList = new List<int> { 101 };
        // A different coupon id gives a different packet text.
        activity.btnPackage.onClick.Invoke();
        Assert.Equal("已领完", activity.redPackageText.text);
    }

    LootBox Box(OpeningMethods method, List<Loot> loot)
    {
        var box = new GameObject("LootBox", typeof(BoxCollider), typeof(Animator)).AddComponent<LootBox>();
        box.openingMethod = method;
        box.boxContents = loot;
        box.closeOnExit = true;
        PlayerLoop.RunFrames(1);
        return box;
    }

    [Fact]
    public void LootBoxOpensOnceByItsMethodAndDropsWhatItsChancesAllow()
    {
        GameObject sure = new GameObject("Sure"), never = new GameObject("Never");
        GameObject[] dropped = null;
        // A chance of 1 always drops and 0 never does; the closed box is set to bounce.
        var box = Box(OpeningMethods.OpenOnTouch, new List<Loot> { new Loot { loot = sure, dropChance = 1 }, new Loot { loot = never, dropChance = 0 }, new Loot { loot = sure, dropChance = 1 } });
        Assert.True(box.GetComponent<Animator>().GetBool("bounce"));
        box.OnBoxOpen += items => dropped = items;
        // Touch opening drops both sure items in list order and empties the contents.
        box.gameObject.SendMessage("OnMouseDown");
        Assert.True(box.isOpen);
        Assert.Equal(new[] { sure, sure }, dropped);
        Assert.Empty(box.boxContents);
        // A second touch leaves the box open; after Close, Open again drops an empty array, since
        // the contents were used up.
        box.gameObject.SendMessage("OnMouseDown");
        Assert.Equal("Open", box.GetComponent<Animator>().CurrentState);
        box.Close();
        Assert.Equal("Close", box.GetComponent<Animator>().CurrentState);
        box.Open();
        Assert.Empty(dropped);

        var player = new GameObject("Walker", typeof(BoxCollider), typeof(Rigidbody));
        player.tag = "Player";
        player.transform.position = new Vector3(10, 0, 0);
        var contact = Box(OpeningMethods.OpenOnContact, new List<Loot>());
        var key = Box(OpeningMethods.OpenOnKeyPress, new List<Loot>());
        key.transform.position = new Vector3(5, 0, 0);
        // A contact box ignores touch and opens only when the tagged player overlaps it, then
        // closes once the player moves away.
        contact.gameObject.SendMessage("OnMouseDown");
        Assert.False(contact.isOpen);
        player.transform.position = new Vector3(0.5f, 0, 0);
        PlayerLoop.RunFrames(1);
        Assert.True(contact.isOpen);
        player.transform.position = new Vector3(5.5f, 0, 0);
        PlayerLoop.RunFrames(1);
        Assert.False(contact.isOpen);
        // Pressing the first box's key leaves the key-press box closed here.
        Input.PressKey(box.keyCode);
        PlayerLoop.RunFrames(1);
        Assert.False(key.isOpen);
    }

    [Fact]
    public void ParticlesFollowThePointsAndDieAfterTheLast()
    {
        var go = new GameObject("Trail", typeof(ParticleSystem), typeof(MeshRenderer));
        var move = go.AddComponent<ParticleMove>();
        move.speed = 2;
        move.points = new List<Vector3> { Vector3.zero, new Vector3(0, 1, 0), new Vector3(0, 1, 3) };
        var system = go.GetComponent<ParticleSystem>();
        // The three particles share a start lifetime of 3 with 2.5, 1.5 and 0.5 remaining, which
        // places them at different stages along the three points.
        system.SetParticles(new[]
        {
            new ParticleSystem.Particle { startLifetime = 3, remainingLifetime = 2.5f },
            new ParticleSystem.Particle { startLifetime = 3, remainingLifetime = 1.5f },
            new ParticleSystem.Particle { startLifetime = 3, remainingLifetime = 0.5f },
        }, 3);
        PlayerLoop.RunFrames(1);
        Assert.True(system.isPlaying);
        var live = new ParticleSystem.Particle[10];
        // After one frame two particles remain, and the nearly spent one is gone; the other two
        // move along a segment's vector times speed: (0, 1, 0) × 2 = (0, 2, 0) and (0, 0, 3) × 2 =
        // (0, 0, 6).
        Assert.Equal(2, system.GetParticles(live));
        Assert.Equal(new Vector3(0, 2, 0), live[0].velocity);
        Assert.Equal(new Vector3(0, 0, 6), live[1].velocity);
        Assert.Equal(ParticleSystemShapeType.MeshRenderer, system.shape.shapeType);
    }

    [Fact]
    public void BezierCurvesBlendTheirPoints()
    {
        Vector3 a = Vector3.zero, b = new Vector3(1, 2, 0), c = new Vector3(2, 0, 0), d = new Vector3(3, 2, 0);
        // At t = 0.5 the linear point is the midpoint (0.5, 1, 0), the quadratic one is 0.25a +
        // 0.5b + 0.25c = (1, 1, 0), and the cubic one is 0.125a + 0.375b + 0.375c + 0.125d = (1.5,
        // 1, 0).
        Assert.Equal(new Vector3(0.5f, 1, 0), BezierUtils.BezierPoint(a, b, 0.5f));
        Assert.Equal(new Vector3(1, 1, 0), BezierUtils.BezierPoint(a, b, c, 0.5f));
        Assert.Equal(new Vector3(1.5f, 1, 0), BezierUtils.BezierPoint(a, b, c, d, 0.5f));
        // The list overload gives the same point as the fixed-degree one, and a single-point list
        // returns that point for any t.
        Assert.Equal(BezierUtils.BezierPoint(a, b, c, d, 0.25f), BezierUtils.BezierPoint(0.25f, new List<Vector3> { a, b, c, d }));
        Assert.Equal(a, BezierUtils.BezierPoint(0.7f, new List<Vector3> { a }));
        // Four samples of the quadratic curve end exactly at c, the list overload yields the same
        // samples, and a count of 0 gives an empty array.
        var list = BezierUtils.GetBeizerPointList(a, b, c, 4);
        Assert.Equal(4, list.Length);
        Assert.Equal(c, list[3]);
        Assert.Equal(BezierUtils.GetBeizerPointList(a, b, c, 4), BezierUtils.GetBeizerPointList(4, new List<Vector3> { a, b, c }));
        Assert.Empty(BezierUtils.GetBeizerPointList(a, b, c, 0));
    }
}
