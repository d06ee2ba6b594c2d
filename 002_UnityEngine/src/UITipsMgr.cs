/*
 * Owns the tip panels under one parent. Init attaches a component to each named child, calls its
 * Init and records it in a list so SetAllTipsHide can reach them all. The guide-picture tip is
 * added on first use. The coupon methods turn on the shared background and either activate and
 * show their panel or play its hide, and UITips.Hide turns the background off again.
 */
using System.Collections.Generic;
using UnityEngine;

public class UITipsMgr : MonoBehaviour
{
    public UIScanTips m_UIScanTips;
    public UIFlightTips m_UIFlightTips;
    public UIGainCouponTips m_UIGainCouponTips;
    public UINoCouponTips m_UINoCouponTips;
    public GameObject bg;

    UIHandScanVideoTips m_UIHandScanVideoTips;
    UIDaoShiTextureTips m_UIDaoShiTextureTips;


    /// <summary>
    /// Every panel created here is registered in this list, which SetAllTipsHide walks.
    /// </summary>
    List<UITips> tips = new List<UITips>();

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
        bg = transform.Find("BG").gameObject;

        // On an active object Unity runs Awake inside AddComponent; on an inactive one Awake waits
        // until activation, which the show paths do before calling Show.
        m_UIScanTips = transform.Find("UIScanTips").gameObject.AddComponent<UIScanTips>();
        m_UIScanTips.Init();
        tips.Add(m_UIScanTips);

        m_UIFlightTips = transform.Find("UIFlightTips").gameObject.AddComponent<UIFlightTips>();
        m_UIFlightTips.Init();
        tips.Add(m_UIFlightTips);

        m_UIGainCouponTips = transform.Find("UIGainCouponTips").gameObject.AddComponent<UIGainCouponTips>();
        m_UIGainCouponTips.Init();
        tips.Add(m_UIGainCouponTips);

        m_UINoCouponTips = transform.Find("UINoCouponTips").gameObject.AddComponent<UINoCouponTips>();
        m_UINoCouponTips.Init();
        tips.Add(m_UINoCouponTips);

        m_UIHandScanVideoTips = transform.Find("UIHandScanVideoTips").gameObject.AddComponent<UIHandScanVideoTips>();
        m_UIHandScanVideoTips.Init();
        tips.Add(m_UIHandScanVideoTips);
    }

    public void SetScanTipsState(bool state)
    {
        m_UIScanTips.gameObject.SetActive(state);
    }

    public void SetFlightTipsState(bool state)
    {
        m_UIFlightTips.gameObject.SetActive(state);
    }

    public void SetGainCouponTipsState(bool state, string content, System.Action action = null)
    {
        // The background turns on in both branches; the hide path goes through UITips.Hide, which
        // turns it off again.
        bg.SetActive(true);
        if(state)
        {
            m_UIGainCouponTips.gameObject.SetActive(state);
            m_UIGainCouponTips.Show(content, action);
        }
        else
        {
            m_UIGainCouponTips.Hide(action);
        }
    }

    public void SetNoCouponTipsState(bool state, string content, System.Action action = null)
    {
        bg.SetActive(true);
        if (state)
        {
            m_UINoCouponTips.gameObject.SetActive(state);
            m_UINoCouponTips.Show(content, action);
        }
        else
        {
            m_UINoCouponTips.Hide(action);
        }
    }

    /// <summary>
    /// Shows the guide picture of the given url, taken from Utility.texDic.
    /// </summary>
    public void ShowDaoShiTextureTips(string url)
    {
        // Created and registered on the first call only, then reused.
        if (m_UIDaoShiTextureTips == null)
        {
            m_UIDaoShiTextureTips = transform.Find("UIDaoShiTextureTips").gameObject.AddComponent<UIDaoShiTextureTips>();
            m_UIDaoShiTextureTips.Init();
            tips.Add(m_UIDaoShiTextureTips);
        }
        m_UIDaoShiTextureTips.gameObject.SetActive(true);
        m_UIDaoShiTextureTips.Show(url);
    }

    public void Setm_HandScanVideoState(bool state)
    {
        m_UIHandScanVideoTips.gameObject.SetActive(state);
    }

    /// <summary>
    /// Hides each active tip. The callback runs once per tip hidden, not once overall, and never if
    /// none is active; tips already mid-animation ignore Hide and skip their callback.
    /// </summary>
    public void SetAllTipsHide(System.Action action = null)
    {
        for (int i = 0; i < tips.Count; i++)
        {
            if (tips[i].gameObject.activeSelf)
            {
                tips[i].Hide(() => {
                    if (action != null)
                        action();
                });
            }
        }
    }
}
