/*
 * Runs a timed mini game in which a player collects red packets for coupons. Awake stores the
 * static Instance and calls Init, which finds child objects by name and adds the generator and
 * player components. GameBegin passes couponIdList and sceneId to the generator, shows the content
 * and starts the Run coroutine, which shows a 3-2-1 countdown and then starts the generator and
 * the timer. Update drains the time slider and calls GameEnd at zero. GameEnd stops play and shows
 * the coupon count. Exit and Reset move the player off to the side and hide the slider.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RedPackageGameMgr : GameMgrBase
{
    /// <summary>
    /// Assigned in Awake, so it holds the most recently awakened instance.
    /// </summary>
    public static RedPackageGameMgr Instance;

    /// <summary>
    /// 微游戏内容
    /// </summary>
    private GameObject m_MiniGameContent;

    /// <summary>
    /// 红包生成器
    /// </summary>
    private MiniGameRedPackageGenerator m_RedPackageGenerator;

    /// <summary>
    /// 微游戏玩家
    /// </summary>
    private MiniGamePlayer m_MiniGamePlayer;
    
    /// <summary>
    /// 倒计时文本
    /// </summary>
    private Text m_TimeText;

    /// <summary>
    /// 滑动提示图标
    /// </summary>
    private GameObject m_FingerImage;

    /// <summary>
    /// 时间进度条
    /// </summary>
    private Slider m_TimeSlider;

    /// <summary>
    /// 当前游戏获取的优惠券数量
    /// </summary>
    public int gainCouponCount;
    /// <summary>
    /// Init runs here, before Start, so the child references exist before any GameBegin call.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        Init(); 
    }

    public override void Start()
    {
        base.Start();
    }

    private void OnDisable()
    {
        Exit();
    }

    /// <summary>
    /// 游戏开始后初始位置
    /// </summary>
    public float startTime;
    private void Update()
    {
        // isRunning becomes true only after the countdown in Run, and GameEnd clears both flags,
        // so GameEnd is reached once per round.
        if (isBegin && isRunning)
        {
            // This is the fraction of time left since startTime. For example, with gameDuration 30
            // and 15 seconds elapsed, the value is (30 - 15) / 30 = 0.5.
            m_TimeSlider.value = (gameDuration - Time.time + startTime) / gameDuration;
            if (m_TimeSlider.value <= 0)
            {
                GameEnd();
            }
        }
    }

    public Text resultText;
    /// <summary>
    /// Each call adds new generator and player components, and a missing child name throws on
    /// .gameObject or on the later Init calls.
    /// </summary>
    public void Init()
    {
        m_MiniGameContent = transform.Find("GameContent").gameObject;
        m_RedPackageGenerator = m_MiniGameContent.transform.Find("RedPackageGenerator").gameObject.AddComponent<MiniGameRedPackageGenerator>();
        m_MiniGamePlayer = m_MiniGameContent.transform.Find("MiniGamePlayer").gameObject.AddComponent<MiniGamePlayer>();
        m_TimeText = m_MiniGameContent.transform.Find("TimeText").GetComponent<Text>();
        m_FingerImage = m_MiniGamePlayer.transform.Find("FingerImage").gameObject;
        m_TimeSlider = m_MiniGameContent.transform.Find("TimeSlider").GetComponent<Slider>();

        m_RedPackageGenerator.Init();
        m_MiniGamePlayer.Init();
    }

    public override void GameShow()
    {
        base.GameShow();
    }

    public override void GameBegin()
    {
        base.GameBegin();

        gainCouponCount = 0;
        // The generator receives the coupon list and scene for this round.
        m_RedPackageGenerator.couponIdList = couponIdList;
        m_RedPackageGenerator.sceneId = sceneId;
        m_MiniGameContent.SetActive(true);
        // Run takes about 3.6 seconds before play starts.
        StartCoroutine(Run());
    }

    public override void GameEnd()
    {
        base.GameEnd();
        successEndPanel.SetActive(true);
        isRunning = false;
        isBegin = false;
        // Exit also calls Reset and hides the game content.
        Exit();
        m_RedPackageGenerator.gameObject.SetActive(false);
        m_MiniGamePlayer.canMove = false;
        m_RedPackageGenerator.Stop();
        if (ActivityMgr.Instance != null)
        {
            ActivityMgr.Instance.SetCurrentGameState();
        }

        // The result message embeds gainCouponCount.
        resultText.text = "获得" + gainCouponCount.ToString() + "张优惠券";

    }

    public override void GameRePlay()
    {
        base.GameRePlay();
        // Reset clears the flags and the player position before GameBegin starts a new countdown.
        Reset();
        GameBegin();
    }

    public override void NextGameLevel()
    {
        base.NextGameLevel();
    }

    public override void GameClose1()
    {
        base.GameClose1();
    }

    public void Exit()
    {
        
        Reset();
        m_MiniGameContent.SetActive(false);
        // Exit detaches itself from the tips hideAction, and removing a handler that is not
        // attached does nothing.
        UIMgr.Instance.m_UITipsMgr.m_UIGainCouponTips.hideAction -= Exit;
    }

    public override void Reset()
    {
        isBegin = false;
        isRunning = false;
        gainCouponCount = 0;
        m_RedPackageGenerator.Reset();
        // Vector2 is a struct, so the changed copy must be assigned back. Run later sets x back to
        // 0.
        Vector2 newPos = m_MiniGamePlayer. GetComponent<RectTransform>().anchoredPosition;
        newPos.x = -1250;
        m_MiniGamePlayer.GetComponent<RectTransform>().anchoredPosition = newPos;
        m_TimeSlider.gameObject.SetActive(false);
    }

    private bool isRunning;

    IEnumerator Run()
    {
        // The Image on this object stays enabled only during the countdown.
        GetComponent<Image>().enabled = true;
        m_RedPackageGenerator.gameObject.SetActive(true);
        m_MiniGamePlayer.gameObject.SetActive(true);
        Vector2 newPos = m_MiniGamePlayer.GetComponent<RectTransform>().anchoredPosition;
        newPos.x = 0;
        m_MiniGamePlayer.GetComponent<RectTransform>().anchoredPosition = newPos;
        yield return new WaitForSeconds(0.6f);
        m_FingerImage.SetActive(true);

        m_TimeText.gameObject.SetActive(true);
        m_TimeText.text = "3";
        yield return new WaitForSeconds(1);
        m_TimeText.text = "2";
        yield return new WaitForSeconds(1);
        m_TimeText.text = "1";
        yield return new WaitForSeconds(1);
        isRunning = true;
        // startTime is taken after the countdown, so the slider measures only play time.
        startTime = Time.time;
        m_MiniGamePlayer.canMove = true;
        m_FingerImage.SetActive(false);
        m_RedPackageGenerator.Play();
        m_TimeText.gameObject.SetActive(false);
        m_TimeSlider.gameObject.SetActive(true);

        GetComponent<Image>().enabled = false;
    }
}
