/*
 * Base for the mini-game managers: it holds the scene id, coupon ids and the info, game and result
 * panels, and runs the show, begin, replay and close flow that subclasses extend by calling the
 * base method first or last. GameShow sets ActivityMgr.isPlaying, and later calls return early
 * until GameClose1, GameClose2, NextGameLevel or the activity panel's close clears it. GameBegin
 * leaves navigation and tips and swaps the info panel for the game content.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameMgrBase : MonoBehaviour
{
    /// <summary>
    /// 场景ID
    /// </summary>
    public int sceneId;
    public List<int> couponIdList = new List<int>();//优惠券ID列表

    public GameObject gameContent;//小游戏UI面板
    public GameObject gameInfoPanel;//游戏说明
    public GameObject successEndPanel;//成功结算面板
    public GameObject failedEndPanel;//失败结算面板
    public Transform target;//所在门店节点
    public Button btnBegin;
    public Button btnClose1;

    private bool isPlayed;//是否已经玩过，暂时没用
    [HideInInspector]
    public bool isBegin;//游戏是否开始
    public float gameDuration = 20f;//游戏时间
    /// <summary>
    /// Stores the navigation target read in GameBegin before navigation is stopped.
    /// </summary>
    private Transform m_navigationTarget;


    public virtual void Start()
    {
        btnBegin.onClick.AddListener(GameBegin);
        btnClose1.onClick.AddListener(GameClose1);
    }

    /// <summary>
    /// Empty hook: NextGameLevel calls it, and subclasses override it to clear their own round
    /// state.
    /// </summary>
    public virtual void Reset()
    {

    }

    /// <summary>
    /// 小游戏结果界面关闭
    /// </summary>
    public virtual void GameClose2()
    {
        gameContent.SetActive(false);
        if (failedEndPanel.activeSelf)
        {
            failedEndPanel.SetActive(false);
        }
        if (successEndPanel.activeSelf)
        {
            successEndPanel.SetActive(false);
        }
        // Clearing isBegin lets the next GameShow show the info panel again.
        isBegin = false;
        UIMgr.Instance.SetContentUIState(true);
        ActivityMgr.Instance.isPlaying = false;
    }

    /// <summary>
    /// 小游戏说明界面关闭
    /// </summary>
    public virtual void GameClose1()
    {
        gameInfoPanel.SetActive(false);
        isBegin = false;
        UIMgr.Instance.SetContentUIState(true);
        ActivityMgr.Instance.isPlaying = false;
    }

    public virtual void GameRePlay()
    {
        if (failedEndPanel.activeSelf)
        {
            failedEndPanel.SetActive(false);
        }
        if (successEndPanel.activeSelf)
        {
            successEndPanel.SetActive(false);
        }
    }

    public virtual void NextGameLevel()
    {
        ActivityMgr.Instance.isPlaying = false;
        // Reset runs before the content is hidden, and the mini-game menu is reopened last.
        Reset();
        gameContent.SetActive(false);
        if (failedEndPanel.activeSelf)
        {
            failedEndPanel.SetActive(false);
        }
        if (successEndPanel.activeSelf)
        {
            successEndPanel.SetActive(false);
        }
        UIMgr.Instance.OnBtnMiniGameClick();
    }

    /// <summary>
    /// 开始
    /// </summary>
    public virtual void GameBegin()
    {
        m_navigationTarget = UIMgr.Instance.m_UINavigation.navigationTarget;
        UIMgr.Instance.m_UINavigation.OnBtnStopNavigationClick();
        StoreMgr.Instance.StoreLost();
        UIMgr.Instance.m_UITipsMgr.SetAllTipsHide();
        isBegin = true;
        gameInfoPanel.SetActive(false);
        gameContent.SetActive(true);

    }

    /// <summary>
    /// 结束
    /// </summary>
    public virtual void GameEnd()
    {

    }

    public virtual void GameShow()
    {
        if (ActivityMgr.Instance.isPlaying)
        {
            return;
        }
        // The info panel is skipped once a round has begun, and a missing info panel is tolerated
        // only here.
        if (!isBegin && gameInfoPanel != null)
        {
            gameInfoPanel.SetActive(true);
        }
        StoreMgr.Instance.StoreLost();
        UIMgr.Instance.m_UITipsMgr.SetAllTipsHide();
        UIMgr.Instance.SetContentUIState(false);
        ActivityMgr.Instance.isPlaying = true;
    }
}
