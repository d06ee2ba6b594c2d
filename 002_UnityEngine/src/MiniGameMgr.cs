/*
 * Runs a timed coupon-catching mini game on top of the main UI. Init finds the scene objects and
 * adds the package generator and player components, so it must run before any other call.
 * GameBegin hides the main UI and starts a countdown coroutine. After the countdown, Update drains
 * the time slider over gameDuration and ends the game at zero. Ending stops play and shows a
 * coupon-count tip, whose hide action calls Exit to bring back the main UI.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class MiniGameMgr : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so that the player and the generator can reach the single manager.
    /// </summary>
    public static MiniGameMgr Instance;
    public List<int> couponIdList = new List<int>();
    public int sceneId;

    GameObject m_UIContent;
    GameObject m_MiniGameContent;
    GameObject m_BtnGameEnter;

    MiniGameRedPackageGenerator m_RedPackageGenerator;

    MiniGamePlayer m_MiniGamePlayer;

    Text m_TimeText;
    public float gameDuration = 20f;
    GameObject m_FingerImage;
    Slider m_TimeSlider;

    public int gainCouponCount;
    public float startTime;

    public bool m_isBegin;

    #region Base
    void Awake() {
        Instance = this;
    }

    void Start() {
    }


    void OnDisable()
    {
        Exit();
    }

    void Update() {
        if (m_isBegin)
        {
            // The slider shows the fraction of time left; with a duration of 20 and a start at
            // t=5, at t=15 it reads (20-15+5)/20 = 0.5.
            m_TimeSlider.value = (gameDuration - Time.time + startTime) / gameDuration;
            if (m_TimeSlider.value <= 0)
            {
                GameEnd();
            }
        }
    }

    public void Init()
    {
        // UIContent is looked up as a sibling of this object, and MiniGameContent as a child.
        m_UIContent = transform.parent.Find("UIContent").gameObject;
        m_MiniGameContent = transform.Find("MiniGameContent").gameObject;
        m_BtnGameEnter = m_UIContent.transform.Find("BtnsRoot").Find("BtnMiniGame").gameObject;

        m_RedPackageGenerator = m_MiniGameContent.transform.Find("RedPackageGenerator").gameObject.AddComponent<MiniGameRedPackageGenerator>();

        m_MiniGamePlayer = m_MiniGameContent.transform.Find("MiniGamePlayer").gameObject.AddComponent<MiniGamePlayer>();

        m_FingerImage = m_MiniGamePlayer.transform.Find("FingerImage").gameObject;
        m_TimeText = m_MiniGameContent.transform.Find("TimeText").GetComponent<Text>();
        m_TimeSlider = m_MiniGameContent.transform.Find("TimeSlider").GetComponent<Slider>();

        m_RedPackageGenerator.Init();
        m_MiniGamePlayer.Init();
    }
    #endregion

    #region Logic
    public void GameBegin()
    {
        gainCouponCount = 0;
        // The generator gets this list itself, not a copy, so later changes made here reach it.
        m_RedPackageGenerator.couponIdList = couponIdList;
        m_RedPackageGenerator.sceneId = sceneId;

        m_MiniGameContent.SetActive(true);
        m_BtnGameEnter.SetActive(false);
        StartCoroutine(Run());
        m_UIContent.SetActive(false);
    }

    void GameEnd()
    {
        m_isBegin = false;
        m_MiniGamePlayer.canMove = false;
        m_RedPackageGenerator.Stop();
        // Exit is subscribed here and unsubscribes itself, so closing the tip returns to the main
        // UI once.
        UIMgr.Instance.m_UITipsMgr.m_UIGainCouponTips.hideAction += Exit;
        UIMgr.Instance.m_UITipsMgr.SetGainCouponTipsState(true, gainCouponCount.ToString() + "张优惠券", null);
    }

    public void RePlay()
    {
        Reset();
        GameBegin();
    }
    /// <summary>
    /// 退出小游戏
    /// </summary>
    public void Exit()
    {
        Reset();

        m_UIContent.SetActive(true);
        m_MiniGameContent.SetActive(false);
        UIMgr.Instance.m_UITipsMgr.m_UIGainCouponTips.hideAction -= Exit;
    }

    void Reset()
    {
        m_isBegin = false;
        gainCouponCount = 0;
        Vector2 tempPos = m_MiniGamePlayer.GetComponent<RectTransform>().anchoredPosition;
        // Moves the player off-screen to x = -1250; Run moves it back to 0.
        tempPos.x = -1250;
        m_MiniGamePlayer.GetComponent<RectTransform>().anchoredPosition = tempPos;
        m_TimeSlider.gameObject.SetActive(false);
    }

    /// <summary>
    /// 3秒后进入小游戏
    /// </summary>
    /// <returns></returns>
    IEnumerator Run()
    {
        // The manager's own image stays on during the countdown and is turned off when play
        // starts.
        GetComponent<Image>().enabled = true;

        m_RedPackageGenerator.gameObject.SetActive(true);
        m_MiniGamePlayer.gameObject.SetActive(true);
        Vector2 tempPos = m_MiniGamePlayer.GetComponent<RectTransform>().anchoredPosition;
        tempPos.x = 0;
        m_MiniGamePlayer.GetComponent<RectTransform>().anchoredPosition = tempPos;
        yield return new WaitForSeconds(0.6f);

        m_FingerImage.SetActive(true);
        m_TimeText.gameObject.SetActive(true);
        m_TimeText.text = "3";
        yield return new WaitForSeconds(1);
        m_TimeText.text = "2";
        yield return new WaitForSeconds(1);
        m_TimeText.text = "1";
        yield return new WaitForSeconds(1);
        // Timing starts only here, after about 3.6 seconds of intro, so the countdown doesn't use
        // up gameDuration.
        m_isBegin = true;
        startTime = Time.time;
        m_MiniGamePlayer.canMove = true;
        m_FingerImage.SetActive(false);
        m_RedPackageGenerator.Play();
        m_TimeText.gameObject.SetActive(false);
        m_TimeSlider.gameObject.SetActive(true);
        GetComponent<Image>().enabled = false;
    }
    #endregion
}
