/*
 * Drives the activity panel that tracks a set of mini-games and, once every one is won, lets the
 * player compound and open a red packet that claims coupons. ActivityPanelShow runs RefreshUI,
 * which recolours the shop buttons and sets isOver from each mini-game's gameSucceed flag.
 * CompoundRedPackage opens the packet panel only when isOver is true, and RedPackageClick then
 * claims coupons through Utility and reveals the coupon name after a delay. The public isPlaying
 * flag is shared with the mini-game managers, which set and clear it around their own panels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ActivityMgr : GameMgrBase
{
    public static ActivityMgr Instance;
    /// <summary>
    /// Paired by index with btnShopList: RefreshUI and MoveToShop ignore a button whose index has
    /// no entry here.
    /// </summary>
    public List<MiniGameController> miniGameList = new List<MiniGameController>();

    public Sprite[] compoundSprites;//0：未完成 1：已完成
    public Transform[] storesPanel; //门店面板，0、1、2、3、4
    public GameObject activityContent;//合成页面

    public List<Button> btnShopList = new List<Button>();//快闪门店按钮
    public Button btnClose;//关闭合成按钮
    public Button btnCompound;//合成按钮
    public Button btnPackage;//红包
    public Button btnClose2;
    public Button btnUse;

    public GameObject redPackagePanel;
    public Text redPackageText;

    [HideInInspector]
    public MiniGameController currentMiniGameController;

    /// <summary>
    /// GameMgrBase.GameShow returns early while this is true, so a mini-game cannot open over the
    /// activity panel or over another mini-game.
    /// </summary>
    public bool isPlaying = false;//是否已经在玩小游戏
    public bool isOver = false;//小游戏是否全部完成
    private int activityState;//1：已经合成红包
    private GameObject m_redPackage1;
    private GameObject m_redPackage2;

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {

    }

    public override void Start()
    {
        for (int i = 0; i < btnShopList.Count; i++)
        {
            // A per-iteration copy is needed because the lambda captures the variable; capturing i
            // directly would give every button the final value btnShopList.Count.
            int shopIndex = i;
            btnShopList[i].onClick.AddListener(() => MoveToShop(shopIndex));
        }
        btnCompound.onClick.AddListener(CompoundRedPackage);
        btnPackage.onClick.AddListener(RedPackageClick);
        btnClose.onClick.AddListener(ActivityPanelClose);
        btnUse.onClick.AddListener(RedPackagePanelClose);
        btnClose2.onClick.AddListener(RedPackagePanelClose);
    }

    public void RedPackagePanelClose()
    {
        // Both references are assigned by CompoundRedPackage, so it must have run before this is
        // called.
        m_redPackage1.SetActive(false);
        m_redPackage2.SetActive(false);
        redPackagePanel.SetActive(false);
    }

    /// <summary>
    /// m_redPackage1 is only assigned in CompoundRedPackage, so the packet must have been
    /// compounded first. Only the first id in couponIdList is checked against the cache, so the
    /// list must not be empty, and a cached first coupon skips the claim entirely.
    /// </summary>
    private void RedPackageClick()
    {
        m_redPackage2 = redPackagePanel.transform.GetChild(1).gameObject;
        m_redPackage1.GetComponent<Animator>().Play("Open");
        m_redPackage1.SetActive(false);
        m_redPackage2.SetActive(true);

        if (!GameMgr.Instance.couponDic.ContainsKey(couponIdList[0]))
        {
            // Each result writes the same label and starts its own ShowText, so with several
            // coupons the last result handled decides the text.
            Utility.Instance.GainCoupon(sceneId, couponIdList, (resultData) =>
            {
                for (int i = 0; i < resultData.gainResultList.Count; i++)
                {
                    if (resultData.gainResultList[i].gainResult == "success")
                    {
                        Debug.Log("领券成功：" + resultData.gainResultList[i].couponId);
                        if (GameMgr.Instance.couponDic.ContainsKey(resultData.gainResultList[i].couponId))
                        {
                            redPackageText.text = GameMgr.Instance.couponDic[resultData.gainResultList[i].couponId].couponName;
                        }
                        else
                        {
                            // ShowText is started without waiting for this lookup; the label text
                            // is set whenever its callback runs.
                            Utility.Instance.QueryCouponInfo(resultData.gainResultList[i].couponId, (coupon) =>
                            {
                                if (!GameMgr.Instance.couponDic.ContainsKey(coupon.couponId))
                                {
                                    GameMgr.Instance.couponDic.Add(coupon.couponId, coupon);
                                }
                                redPackageText.text = coupon.couponName;
                            });
                        }
                        StartCoroutine(ShowText());
                    }
                    else
                    {
                        redPackageText.text = "已领完";
                        Debug.Log("领券失败:" + resultData.gainResultList[i].couponId);
                        StartCoroutine(ShowText());
                    }
                }
            });
        }
        else
        {
            redPackageText.text = "已领完";
            StartCoroutine(ShowText());
        }
    }

    public void SetCurrentGameState()
    {
        // currentMiniGameController must be assigned before this is called; this is where a
        // mini-game is marked as won, and RefreshUI later reads that flag.
        currentMiniGameController.gameSucceed = true;
    }

    IEnumerator ShowText()
    {
        yield return new WaitForSeconds(0.6f);
        redPackageText.gameObject.SetActive(true);
    }

    void CompoundRedPackage()
    {
        activityState = PlayerPrefs.GetInt("activityState" + sceneId);

        if (isOver)
        {
            redPackageText.gameObject.SetActive(false);
            redPackagePanel.SetActive(true);
            // Child 0 plays the Show animation and child 1 is the packet revealed on click;
            // RedPackageClick and RedPackagePanelClose rely on these cached references.
            m_redPackage1 = redPackagePanel.transform.GetChild(0).gameObject;
            m_redPackage2 = redPackagePanel.transform.GetChild(1).gameObject;
            m_redPackage1.GetComponent<Animator>().Play("Show");
            m_redPackage1.SetActive(true);
            activityState = 1;
            PlayerPrefs.SetInt("activityState" + sceneId, activityState);
        }
    }

    void MoveToShop(int shopIndex)
    {
        // Clicks are ignored while GameMgr disallows navigation or when the index has no
        // mini-game; the panel is closed before navigation starts.
        if (GameMgr.Instance.canNavigation && shopIndex < miniGameList.Count)
        {
            ActivityPanelClose();
            UIMgr.Instance.m_UINavigation.SetNavigationTarget(miniGameList[shopIndex].transform, miniGameList[shopIndex].name);
        }
    }

    /// <summary>
    /// 更新UI
    /// </summary>
    void RefreshUI()
    {
        // isCompound starts true and is AND-ed with each flag, so one unfinished game makes it
        // false; for example flags true, false, true give false, and an empty miniGameList gives
        // true.
        bool isCompound = true;
        for (int i = 0; i < btnShopList.Count; i++)
        {
            if (i < miniGameList.Count)
            {
                if (miniGameList[i].gameSucceed)
                {
                    btnShopList[i].GetComponent<Image>().color = Color.white;
                }
                btnShopList[i].transform.GetChild(1).gameObject.SetActive(!miniGameList[i].gameSucceed);
                isCompound = isCompound && miniGameList[i].gameSucceed;
            }
        }
        this.isOver = isCompound;

        if (isOver)
        {
            btnCompound.GetComponent<Image>().sprite = compoundSprites[1];
        }
        else
        {
            btnCompound.GetComponent<Image>().sprite = compoundSprites[0];
        }
    }

    void Update()
    {

    }

    public void Init()
    {
    }

    public void ActivityPanelShow()
    {
        RefreshUI();
        isPlaying = true;
        activityContent.SetActive(true);
        UIMgr.Instance.SetContentUIState(false);
    }

    public void ActivityPanelClose()
    {
        isPlaying = false;
        activityContent.SetActive(false);
        UIMgr.Instance.SetContentUIState(true);
    }

}
