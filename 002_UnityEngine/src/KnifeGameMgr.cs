/*
 * Runs the knife-throwing mini-game: one knife at a time is spawned under knifeRoot, and the
 * launch button throws it and schedules the next, until circle.totalKnife knives have been
 * spawned. GameSuccess and GameFailed end a round; both set isGameOver, which blocks further
 * throws, and stop the pending spawn through GameEnd. Replay, next level and close all go through
 * Clear, which empties the circle and destroys Knife-tagged children.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KnifeGameMgr : GameMgrBase
{
    public static KnifeGameMgr Instance;
    public Circle circle;
    public Knife knifePrefab;
    public RectTransform knifeRoot;
    public Button btnLaunch;//发射按钮
    public bool isGameOver;

    /// <summary>
    /// Counts knives spawned this round; with circle.totalKnife 5, knives Knife1 to Knife5 are
    /// created and the sixth GenerateKnife call spawns nothing.
    /// </summary>
    private int totalSpawnKnife;
    private Ray ray;
    private RaycastHit hit;
    private List<Knife> kniveList = new List<Knife>();
    /// <summary>
    /// The knife waiting to be thrown; it is null during the 0.1 s spawn delay, so launch presses
    /// in that window are ignored.
    /// </summary>
    private GameObject tempKnife;
    private Coroutine m_GenerateKnife;
    public Text resultText;

    void Awake()
    {
        Instance = this;
    }

    public override void Start()
    {
        base.Start();
        btnLaunch.onClick.AddListener(ThrowKnife);
    }

    void Update()
    {
    }

    /// <summary>
    /// 小游戏碰撞部分初始化
    /// </summary>
    public void GameInit()
    {
        gameContent.SetActive(true);
        // The circle's hit list and attached knives are cleared before the counter resets and the
        // first knife spawns.
        circle.hitedKnife.Clear();
        StartCoroutine(circle.RelaseAllKnife());
        totalSpawnKnife = 0;
        m_GenerateKnife = StartCoroutine(GenerateKnife());
    }

    public override void Reset()
    {
        Clear();
        base.Reset();
    }

    /// <summary>
    /// 发射飞刀
    /// </summary>
    private void ThrowKnife()
    {
        if (tempKnife != null && !isGameOver)
        {
            tempKnife.GetComponent<Knife>().ThrowKnife();
            tempKnife = null;
            // Only the latest coroutine handle is kept, and GameEnd stops that one.
            m_GenerateKnife = StartCoroutine(GenerateKnife());
        }
    }

    /// <summary>
    /// 产生飞刀
    /// </summary>
    /// <returns></returns>
    public IEnumerator GenerateKnife()
    {
        yield return new WaitForSeconds(0.1f);
        if (circle.totalKnife > totalSpawnKnife)
        {
            totalSpawnKnife++;
            tempKnife = Instantiate(knifePrefab, knifeRoot.transform.position, Quaternion.identity, knifeRoot).gameObject;
            tempKnife.transform.localScale = Vector3.one;
            tempKnife.name = "Knife" + totalSpawnKnife;
            Debug.Log(tempKnife.name);
        }
    }

    public override void GameBegin()
    {
        base.GameBegin();
        GameInit();
    }

    public override void GameEnd()
    {
        base.GameEnd();
        if (m_GenerateKnife != null)
        {
            StopCoroutine(m_GenerateKnife);
        }
    }

    private void Clear()
    {
        circle.hitedKnife.Clear();
        StartCoroutine(circle.RelaseAllKnife());
        isGameOver = false;
        // Only children tagged Knife are removed; Destroy takes effect at the end of the frame, so
        // the loop over knifeRoot is not disturbed.
        foreach (Transform item in knifeRoot.transform)
        {
            if (item.transform.tag.Equals("Knife"))
            {
                Destroy(item.gameObject);
            }
        }
    }

    public override void GameRePlay()
    {
        // Reset clears the round, the base hides the result panels, and GameInit starts a fresh
        // one.
        Reset();
        base.GameRePlay();
        isGameOver = false;
        GameInit();
    }

    public override void NextGameLevel()
    {
        Clear();
        base.NextGameLevel();
    }

    public void GameSuccess()
    {
        isGameOver = true;
        // The success panel is shown without waiting for this claim; resultText is filled when the
        // callback runs, with the cached coupon name, a looked-up name, or an empty string on
        // failure.
        Utility.Instance.GainCoupon(sceneId, couponIdList, (resultData) =>
        {
            for (int i = 0; i < resultData.gainResultList.Count; i++)
            {
                if (resultData.gainResultList[i].gainResult == "success")
                {
                    Debug.Log("领券成功：" + resultData.gainResultList[i].couponId);
                    if (GameMgr.Instance.couponDic.ContainsKey(resultData.gainResultList[i].couponId))
                    {
                        resultText.text = GameMgr.Instance.couponDic[resultData.gainResultList[i].couponId].couponName;
                    }
                    else
                    {
                        Utility.Instance.QueryCouponInfo(resultData.gainResultList[i].couponId, (coupon) =>
                        {
                            if (!GameMgr.Instance.couponDic.ContainsKey(coupon.couponId))
                            {
                                GameMgr.Instance.couponDic.Add(coupon.couponId, coupon);
                            }
                            resultText.text = coupon.couponName;
                        });
                    }
                }
                else
                {
                    Debug.Log("领券失败:" + resultData.gainResultList[i].couponId);
                    resultText.text = "";
                }
            }
        });
        successEndPanel.SetActive(true);
        //向ActivityMgr 通知小游戏完成
        if (ActivityMgr.Instance != null)
        {
            // This marks the mini-game currently held by ActivityMgr as won.
            ActivityMgr.Instance.SetCurrentGameState();
        }
        Debug.Log("Success");
        GameEnd();
    }

    /// <summary>
    /// As an iterator it must be started with StartCoroutine; spawning stops at once and the
    /// failure panel appears 0.5 s later.
    /// </summary>
    public IEnumerator GameFailed()
    {
        isGameOver = true;
        GameEnd();
        yield return new WaitForSeconds(0.5f);
        failedEndPanel.SetActive(true);
        Debug.Log("Failed");
    }

    public override void GameClose2()
    {
        Reset();
        base.GameClose2();
    }
}
