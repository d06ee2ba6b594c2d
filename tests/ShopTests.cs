/*
 * Drives the store panel by placing the content camera ten units along -x and looking at or away
 * from the book shop, then reads the panel's texts, pictures and height through the ShopH5Panel
 * transform. The panel's RectTransform height shows its state: 335 with the header alone, more
 * with the description open, and near zero when hidden. The other two tests cover the comment
 * button switching the word generator on and off and a hand-built red packet writing a discount
 * text and then opening its panel.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Shops found by looking at them: the store panel, its description and comments.</summary>
public class ShopTests : GameTest
{
    /// <summary>
    /// Looked up through UIMgr on every read, so each check sees the panel now under the store UI.
    /// </summary>
    static Transform Panel => UIMgr.Instance.m_UIStore.transform.Find("ShopH5Panel");
    static string PanelText(string path) => Panel.Find(path).GetComponent<Text>().text;
    static float PanelHeight => Panel.GetComponent<RectTransform>().sizeDelta.y;

    /// <summary>
    /// frames sets how long the look is held, and the shop requests follow only a look held long
    /// enough.
    /// </summary>
    void Look(float yaw, int frames)
    {
        // Straight ahead of this place stands the book shop, and behind it nothing.
        Scene.ContentCamera.transform.position = new Vector3(-10, 1.5f, 0);
        Scene.ContentCamera.transform.rotation = Quaternion.Euler(0, yaw, 0);
        PlayerLoop.RunFrames(frames);
    }

    [Fact]
    public void LookingAtAShopShowsItsInfoAndLookingAwayHidesIt()
    {
        Loaded();
        // After 55 frames no store id has been asked for yet; 40 more frames bring one store info
        // request.
        Look(0, 55);
        Assert.Equal(0, Requests("/queryStoreId"));
        Look(0, 40);
        Assert.Equal(1, Requests("/queryStoreInfo"));
        Assert.Equal("候机书屋", PanelText("Content/Name"));
        Assert.Equal("书店 | 08:00-22:00", PanelText("Content/Type"));
        Assert.Equal("08:00-22:00", PanelText("Content/Time"));
        Assert.Equal("旅行读物与文创。", PanelText("Desc/Scroll View/Content"));
        Assert.Equal("满100减20", PanelText("Content/DiscountText"));
        // Both pictures arrive at their downloaded widths, 32 for the discount icon and 128 for
        // the shop icon.
        Assert.Equal(32, Panel.Find("Content/DiscountIcon").GetComponent<RawImage>().texture.width);
        Assert.Equal(128, Panel.Find("Content/IconMask/Icon").GetComponent<RawImage>().texture.width);
        Assert.InRange(PanelHeight, 334.9f, 335.1f);

        // Each click toggles the description, and 40 frames let the height animation finish; the
        // arrow child is flipped to y scale -1 while open.
        var describe = Panel.Find("BtnShow").GetComponent<Button>();
        describe.onClick.Invoke();
        PlayerLoop.RunFrames(40);
        Assert.InRange(PanelHeight, 485.4f, 485.6f); // one line of description under the 335 header, and 110
        Assert.Equal(-1f, Panel.Find("BtnShow").GetChild(0).localScale.y);
        describe.onClick.Invoke();
        PlayerLoop.RunFrames(40);
        Assert.InRange(PanelHeight, 334.9f, 335.1f);
        // A 400-character description opens the panel to 850 instead.
        Panel.Find("Desc/Scroll View/Content").GetComponent<Text>().text = new string('字', 400);
        describe.onClick.Invoke();
        PlayerLoop.RunFrames(60);
        Assert.InRange(PanelHeight, 849.9f, 850f);
        describe.onClick.Invoke();
        PlayerLoop.RunFrames(40);

        // Looking behind for 8 * 30 + 40 = 280 frames closes the panel to zero height.
        Look(180, 8 * 30 + 40);
        Assert.InRange(PanelHeight, 0f, 0.05f);

        // Looking back for 95 frames asks for the store id once more and reopens the header.
        Look(0, 95);
        Assert.Equal(1, Requests("/queryStoreId"));
        Assert.InRange(PanelHeight, 334.9f, 335.1f);

        // Another store chosen while the panel is still opening takes its place.
        var store = UIMgr.Instance.m_UIStore;
        var books = StoreMgr.Instance.storeInfoDic.Values.Single();
        // A JSON round trip gives a separate copy, so renaming it leaves the cached books entry as
        // it was.
        var other = JsonUtility.FromJson<StoreInfo>(JsonUtility.ToJson(books));
        other.storeName = "Other";
        // The panel is closed and given 60 frames, then books and other are shown two frames
        // apart.
        store.ShowOrHideShopH5Panel(false);
        PlayerLoop.RunFrames(60);
        store.ShowOrHideShopH5Panel(true, books);
        PlayerLoop.RunFrames(2);
        store.ShowOrHideShopH5Panel(true, other);
        PlayerLoop.RunFrames(100);
        Assert.Equal("Other", PanelText("Content/Name"));
        Assert.InRange(PanelHeight, 334.9f, 335.1f);
    }

    [Fact]
    public void CommentButtonTogglesTheWordsOfTheShop()
    {
        Loaded();
        Look(0, 95);
        // A 95-frame look at the book shop makes ShopBooks the current store.
        Assert.Equal("ShopBooks", StoreMgr.Instance.currentStore.name);
        var comment = Panel.Find("BtnComment").GetComponent<UIButtonComment>();
        var words = UIMgr.Instance.m_UIStore.wordGenerator;

        // The first click shows the words and switches to sprite 1; the second hides them and goes
        // back to sprite 0.
        comment.GetComponent<Button>().onClick.Invoke();
        Assert.True(words.gameObject.activeSelf);
        Assert.Same(comment.commentSprites[1], comment.GetComponent<Image>().sprite);
        PlayerLoop.RunFrames(45);
        var shown = words.GetComponentsInChildren<Text>().Select(t => t.text).ToList();
        // Empty texts are dropped and repeats merged, and ordinal order keeps the comparison free
        // of culture rules.
        Assert.Equal(new[] { "书很全", "文创好看", "适合候机" }, shown.Where(t => t != "").Distinct().OrderBy(t => t, System.StringComparer.Ordinal));
        PlayerLoop.RunFrames(150);
        // After 150 more frames the generator holds four children, one more than the three
        // distinct words.
        Assert.Equal(1 + 3, words.transform.childCount);

        comment.GetComponent<Button>().onClick.Invoke();
        Assert.False(words.gameObject.activeSelf);
        Assert.Same(comment.commentSprites[0], comment.GetComponent<Image>().sprite);
    }

    [Fact]
    public void RedPacketWritesTheShopDiscountAndOpensItsPanel()
    {
        // Builds a red packet by hand under a parent that also holds RedPackagePanel with DescText
        // and BtnBack, the children the packet works with here.
        var parent = new GameObject("Shop", typeof(RectTransform)).transform;
        var packet = new GameObject("RedPacket", typeof(Image), typeof(Button)).AddComponent<RedPacket>();
        packet.transform.SetParent(parent, false);
        var panel = new GameObject("RedPackagePanel", typeof(RectTransform));
        panel.transform.SetParent(parent, false);
        panel.SetActive(false);
        var desc = new GameObject("DescText").AddComponent<Text>();
        desc.transform.SetParent(panel.transform, false);
        new GameObject("BtnBack", typeof(Button)).transform.SetParent(panel.transform, false);

        packet.Init();
        packet.Create("云端咖啡");
        // The regex accepts any digit from 4 to 9 after the shop name, so the test does not fix
        // the discount.
        Assert.Matches(new Regex("^云端咖啡[4-9]折优惠券$"), desc.text);
        packet.GetComponent<Button>().onClick.Invoke();
        // The click hides the packet at once, but the panel becomes active only after six frames
        // and by the ninth.
        Assert.False(packet.GetComponent<Image>().enabled);
        PlayerLoop.RunFrames(6);
        Assert.False(panel.activeSelf);
        PlayerLoop.RunFrames(3);
        Assert.True(panel.activeSelf);
    }
}
