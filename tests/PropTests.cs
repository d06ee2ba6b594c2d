/*
 * Tests for the scene's props, each found with Prop, entered with Walk and used with Tap. Results
 * are checked through the test server's gained set and request counts, and through the text of the
 * gain and no-coupon tips. GainFirst marks coupons as already gained so that the sold-out and
 * empty paths can be reached.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The props placed from the scene list, reached by walking into their areas.</summary>
public class PropTests : GameTest
{
    /// <summary>
    /// Runs one frame after the call so that the server's reply is applied before the test goes on.
    /// </summary>
    void GainFirst(params int[] couponIds)
    {
        Tools.Instance.GainCoupon(0, couponIds.ToList());
        PlayerLoop.RunFrames(1);
    }

    [Fact]
    public void DiamondShowsWhenAvailableAndGainsItsCouponOnTap()
    {
        Loaded();
        Transform zone = Prop("Diamand"), gem = zone.GetChild(0);
        // The gem stays hidden until the player enters the zone, which triggers one availability
        // query.
        Assert.False(gem.gameObject.activeSelf);
        Walk(zone.position);
        Assert.True(gem.gameObject.activeSelf);
        Assert.True(gem.GetComponent<MeshRenderer>().enabled);
        Assert.Equal(1, Requests("/queryCouponAvailable"));

        Tap(gem);
        // The zone hides at once on tap; the gain and its tip come two frames later.
        Assert.False(zone.gameObject.activeSelf);
        PlayerLoop.RunFrames(2);
        Assert.Contains(101, Server.Gained);
        Assert.True(Tips.m_UIGainCouponTips.gameObject.activeSelf);
        // Each gained coupon takes one line, so even a single coupon ends with a newline.
        Assert.Equal("云端咖啡全场饮品买一送一限时活\n", TipText(Tips.m_UIGainCouponTips));
    }

    [Fact]
    public void DiamondHidesItsZoneWhenGoneAndTellsSoldOut()
    {
        Loaded();
        GainFirst(101);
        Transform zone = Prop("Diamand"), gem = zone.GetChild(0);
        Walk(zone.position);
        // With coupon 101 already gained, the availability reply hides the whole zone on entry.
        Assert.False(zone.gameObject.activeSelf);

        // The zone and gem are re-shown by hand so that a tap reaches the server and gets the
        // sold-out reply.
        zone.gameObject.SetActive(true);
        gem.gameObject.SetActive(true);
        Tap(gem);
        PlayerLoop.RunFrames(2);
        Assert.True(Tips.m_UINoCouponTips.gameObject.activeSelf);
        Assert.Equal("已领完", TipText(Tips.m_UINoCouponTips));
    }

    [Fact]
    public void TreasureOpensOnceGainsEveryCouponAndHidesAfterTwoSeconds()
    {
        Loaded();
        Transform zone = Prop("Treasure"), chest = zone.GetChild(0);
        Walk(zone.position);
        Tap(chest);
        // A second tap sends no second gain request; the chest plays Open once.
        Tap(chest);
        Assert.Equal("Open", chest.GetComponent<Animator>().CurrentState);
        PlayerLoop.RunFrames(2);
        Assert.Equal(1, Requests("/gainCoupon"));
        // Both coupons are listed, one per line, in the order shown.
        Assert.Equal("书店满100减20\n停车两小时免费\n", TipText(Tips.m_UIGainCouponTips));
        Assert.True(zone.gameObject.activeSelf);
        // The zone is still shown two frames after the gain and gone 60 frames later.
        PlayerLoop.RunFrames(60);
        Assert.False(zone.gameObject.activeSelf);
    }

    [Fact]
    public void EmptyTreasureTellsSo()
    {
        Loaded();
        // With coupons 102 and 106 gained first, the chest has nothing left to give.
        GainFirst(102, 106);
        Transform zone = Prop("Treasure"), chest = zone.GetChild(0);
        Walk(zone.position);
        Tap(chest);
        PlayerLoop.RunFrames(2);
        Assert.Equal("哇啊，空空如也！", TipText(Tips.m_UINoCouponTips));
    }

    [Fact]
    public void TicketCentreDealsCardsInTurnAndTheTicketPanelGainsOne()
    {
        Loaded();
        Transform zone = Prop("TicketCenter"), machine = zone.GetChild(0), root = machine.Find("Root");
        Walk(zone.position);
        // After 40 frames, cards for coupons 103 and 104 have been dealt in that order, with the
        // first grown past half scale and moved in front of Point1.
        PlayerLoop.RunFrames(40);
        var cards = root.GetComponentsInChildren<TicketController>().ToList();
        Assert.Equal(new[] { 103, 104 }, cards.Select(c => c.couponId));
        Assert.True(cards[0].transform.localScale.x > 0.5f);
        Assert.True(cards[0].transform.position.z < machine.Find("Root/Points/Point1").position.z);

        // A touch drag from x = 100 to x = 40 turns the card root, and the same drag with the
        // mouse turns it again, so both input paths rotate it.
        Input.SetTouches(new Touch { position = new Vector2(100, 0) });
        PlayerLoop.RunFrames(1);
        Input.SetTouches(new Touch { position = new Vector2(40, 0) });
        PlayerLoop.RunFrames(1);
        Input.SetTouches();
        Assert.True(Quaternion.Angle(Quaternion.identity, root.localRotation) > 1f);
        Quaternion turned = root.localRotation;
        Input.mousePosition = new Vector3(100, 0);
        Input.PressMouse(0);
        PlayerLoop.RunFrames(1);
        Input.mousePosition = new Vector3(40, 0);
        PlayerLoop.RunFrames(1);
        Input.ReleaseMouse(0);
        Assert.True(Quaternion.Angle(turned, root.localRotation) > 1f);

        Tap(cards[0]);
        var ticket = UIMgr.Instance.m_UITicket;
        Assert.True(ticket.gameObject.activeSelf);
        Assert.Equal("免税店全场九折优惠券仅限今日使用", ticket.m_name.text);
        Assert.Equal("9折", ticket.m_price.text);
        Assert.Equal("全场通用", ticket.m_desc.text);
        // The use time is the start and end dates, each formatted yyyy-MM-dd, joined by a dash.
        Assert.Equal(TicketController.ConvertToDateTime("1767225600000").ToString("yyyy-MM-dd") + "-" + TicketController.ConvertToDateTime("1798761600000").ToString("yyyy-MM-dd"), ticket.m_useTime.text);
        ticket.m_btnGet.onClick.Invoke();
        // Twelve frames cover the gain reply and the panel closing.
        PlayerLoop.RunFrames(12);
        Assert.Contains(103, Server.Gained);
        Assert.Equal("免税店全场九折优惠券仅限今日使", TipText(Tips.m_UIGainCouponTips));
        Assert.False(ticket.gameObject.activeSelf);

        Tips.m_UIGainCouponTips.gameObject.SetActive(false);
        // Reopening the same card and getting it again now brings the sold-out tip, and Back
        // closes the panel.
        UIMgr.Instance.ShowUITicketPanel(cards[0]);
        ticket.m_btnGet.onClick.Invoke();
        PlayerLoop.RunFrames(2);
        Assert.Equal("已领完", TipText(Tips.m_UINoCouponTips));
        ticket.m_btnBack.onClick.Invoke();
        PlayerLoop.RunFrames(12);
        Assert.False(ticket.gameObject.activeSelf);

        // A coupon that is not known deals no card, and hidden cards are dealt again.
        GameMgr.Instance.couponDic.Remove(104);
        // With 104 removed from couponDic, the active cards after 720 frames all carry 103, and
        // two to six cards exist counting hidden ones.
        PlayerLoop.RunFrames(30 * 24);
        Assert.All(root.GetComponentsInChildren<TicketController>(), c => Assert.Equal(103, c.couponId));
        Assert.InRange(root.GetComponentsInChildren<TicketController>(true).Length, 2, 6);
    }

    [Fact]
    public void MiniGameCatchesItsCouponAndExitsWhenTheResultIsClosed()
    {
        Loaded();
        Transform zone = Prop("MiniGame");
        Walk(zone.position);
        var button = UIMgr.Instance.m_BtnMiniGame;
        Assert.True(button.gameObject.activeSelf);
        // Entering the zone shows the mini-game button and loads coupon 105 into its list.
        Assert.Equal(new[] { 105 }, MiniGameMgr.Instance.couponIdList);

        // A fixed seed makes the falling packages the same on every run.
        Random.InitState(7);
        button.onClick.Invoke();
        var content = MiniGameMgr.Instance.transform.Find("MiniGameContent");
        var countdown = content.Find("TimeText").GetComponent<Text>();
        // The countdown shows "3" after 20 frames and "2" after 30 more, and the game has begun 60
        // frames after that.
        PlayerLoop.RunFrames(20);
        Assert.Equal("3", countdown.text);
        PlayerLoop.RunFrames(30);
        Assert.Equal("2", countdown.text);
        PlayerLoop.RunFrames(60);
        Assert.True(MiniGameMgr.Instance.m_isBegin);

        // The player drags under the package that carries the coupon.
        var player = content.Find("MiniGamePlayer").GetComponent<RectTransform>();
        var drops = content.Find("RedPackageRoot");
        // Each frame moves the player under the first package carrying a coupon, until one is
        // caught or 700 frames pass.
        PlayerLoop.RunUntil(() =>
        {
            var carrier = drops.GetComponentsInChildren<MiniGameRedPackage>().FirstOrDefault(p => p.couponId > 0);
            if (carrier != null) player.anchoredPosition = new Vector2(carrier.GetComponent<RectTransform>().anchoredPosition.x, player.anchoredPosition.y);
            return MiniGameMgr.Instance.gainCouponCount > 0;
        }, 700);
        Assert.Equal(1, MiniGameMgr.Instance.gainCouponCount);
        // A catch floats a self-hiding label for the coupon.
        Assert.Contains(drops.GetComponentsInChildren<Text>(), t => t.text == "+贵宾室体验券" && t.GetComponent<AutoHide>() != null);

        Assert.True(PlayerLoop.RunUntil(() => Tips.m_UIGainCouponTips.gameObject.activeSelf, 700));
        Assert.Equal("1张优惠券", TipText(Tips.m_UIGainCouponTips));
        // Closing the result tip leaves the game and shows the main content again.
        Tips.m_UIGainCouponTips.OnBtnExitClick();
        PlayerLoop.RunFrames(12);
        Assert.False(content.gameObject.activeSelf);
        Assert.True(UIMgr.Instance.m_content.gameObject.activeSelf);

        // Walking 20 units to the right leaves the zone and hides the button.
        Walk(zone.position + Vector3.right * 20);
        Assert.False(button.gameObject.activeSelf);
    }
}
