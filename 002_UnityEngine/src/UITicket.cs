/*
 * A Unity UI panel that shows one coupon and lets the player claim it or close the panel. Init
 * must run first: it finds the child widgets under "BG", wires both buttons and plays the show
 * animation. SetContent then fills the texts from a TicketController and stores the scene and
 * coupon ids that the claim request sends through Tools.Instance.GainCoupon. The reply opens a
 * success or sold-out tip from UIMgr, and each way of closing goes through Hide, which plays the
 * hide animation and deactivates the object after a short delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UITicket : MonoBehaviour
{
    public RawImage m_Icon;
    public Text m_name;
    public Text m_type;
    public Text m_price;
    public Text m_desc;
    public Text m_useTime;
    public Text m_time;
    public Text m_phone;
    public Button m_btnGet;
    public Button m_btnBack;
    public bool isMove = false;

    protected Animator m_animator;
    
    private RectTransform m_root;

    private TicketController ticketController;
    private int sceneId;
    private int couponId;

    private void Awake()
    {
        m_animator = GetComponent<Animator>();
    }
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Init()
    {
        m_animator = GetComponent<Animator>();
        // Init replaces any Inspector-assigned references with children found by name, so a
        // renamed or missing child makes Find return null and the chained GetComponent call
        // throws.
        m_root = transform.Find("BG").GetComponent<RectTransform>();
        m_name = m_root.Find("NameText").GetComponent<Text>();
        Transform tran = m_root.Find("Content");//优惠券内容
        m_price = tran.Find("PriceText").GetComponent<Text>();
        m_desc = tran.Find("DescText").GetComponent<Text>();
        m_useTime = tran.Find("UseTimeText").GetComponent<Text>();
        m_btnGet = m_root.Find("BtnGet").GetComponent<Button>();
        m_btnGet.onClick.AddListener(OnBtnGetClick);
        m_btnBack = m_root.Find("BtnBack").GetComponent<Button>();
        m_btnBack.onClick.AddListener(OnBtnBackClick);
        Show();
    }

    private void OnDestroy()
    {
        m_btnGet.onClick.RemoveListener(OnBtnGetClick);
        m_btnBack.onClick.RemoveListener(OnBtnBackClick);
    }

    /// <summary>
    /// 设置优惠券内容
    /// </summary>
    public void SetContent(TicketController _ticketController)
    {
        ticketController = _ticketController;
        m_name.text = ticketController.coupon.couponName;
        m_price.text = _ticketController.coupon.discountValue + _ticketController.coupon.displayUnitName;
        m_desc.text = ticketController.coupon.subTitle1; 
        // Both dates are read as Unix timestamps by ConvertToDateTime, so a value that is neither
        // 10 nor 13 characters long comes back as DateTime.MinValue and shows as 0001-01-01.
        m_useTime.text = ConvertToDateTime(ticketController.coupon.startDate).ToString("yyyy-MM-dd") + "-" + ConvertToDateTime(_ticketController.coupon.endDate.ToString()).ToString("yyyy-MM-dd");
        sceneId = ticketController.ticketGenerator.sceneId;
        couponId = ticketController.coupon.couponId;
    }


    /// <summary>
    /// 时间戳转换为时间格式
    /// </summary>
    public static DateTime ConvertToDateTime(string timestamp)
    {
        DateTime dtDateTime = DateTime.MinValue;
        // The epoch is converted to local time first, so the result is in local time. The length
        // picks the unit: a 10-character value such as "1700000000" is added as seconds, and a
        // 13-character value as milliseconds.
        DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        if (timestamp.Length == 10)
        {
            dtDateTime = dtStart.AddSeconds(double.Parse(timestamp));
        }
        else if (timestamp.Length == 13)
        {
            dtDateTime = dtStart.AddMilliseconds(double.Parse(timestamp));
        }
        return dtDateTime;
    }


    private void OnBtnGetClick()
    {
        // The click is ignored while either result tip is already on screen, so one tip cannot be
        // stacked on another.
        if (UIMgr.Instance.m_UITipsMgr.m_UIGainCouponTips.gameObject.activeSelf || UIMgr.Instance.m_UITipsMgr.m_UINoCouponTips.gameObject.activeSelf)
            return;
        List<int> couponIds = new List<int>();
        couponIds.Add(couponId);
        Tools.Instance.GainCoupon(sceneId, couponIds,
            (resultData) =>
            {
                // Only one id is sent, so only the first result is read; an empty list shows no
                // tip.
                if (resultData.gainResultList.Count > 0)
                {
                    if (resultData.gainResultList[0].gainResult == "success")
                    {
                        string couponName = GameMgr.Instance.couponDic[resultData.gainResultList[0].couponId ].couponName;
                        // Names longer than 15 characters are cut to their first 15 before going
                        // into the tip; a 20-character name keeps characters 0 to 14.
                        if (couponName.Length > 15)
                        {
                            couponName = couponName.Substring(0,15);
                        }

                        UIMgr.Instance.m_UITipsMgr.SetGainCouponTipsState(true, couponName, () =>
                          {
                              Hide();
                          });
                        Debug.LogError("领券成功：---"+ couponId);
                    }
                    else
                    {
                        UIMgr.Instance.m_UITipsMgr.SetNoCouponTipsState(true, "已领完", () =>
                          {
                              Hide();
                          });
                        Debug.Log("领券失败：" + couponId);
                    }
                }
            });
        // The panel starts hiding as soon as the request is sent and does not wait for the reply.
        Hide();
    }
    private void OnBtnBackClick()
    {
        Hide();
    }

    public void Show()
    {
        m_animator.Play("Show");
    }

    public void Hide()
    {
        // A coroutine cannot be started on an inactive object, so Hide does nothing once the panel
        // is already hidden.
        if (this.gameObject.activeSelf)
        {
            m_animator.Play("Hide");
                StartCoroutine(AnimationCallBack());            
        }
    }

    public IEnumerator AnimationCallBack()
    {
        // The 0.3 second wait lets the Hide animation play before the object is deactivated and
        // isMove is cleared.
        yield return new WaitForSeconds(0.3f);
        isMove = false;
        this.gameObject.SetActive(false);
    }
}
