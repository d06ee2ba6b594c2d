/*
 * A coupon tip panel that, on top of UITips, finds an optional BtnEnter child in Awake, hooks its
 * click in Start and unhooks it on destroy; show, hide and exit defer to UITips.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGainCouponTips : UITips
{
    public Button m_BtnEnter;

    public override void Awake()
    {
        base.Awake();
        // Find returns null when the child is absent, so the button stays optional and later steps
        // check for null.
        Transform tempTransform = transform.Find("BtnEnter");
        if (tempTransform != null)
        {
            m_BtnEnter = tempTransform.GetComponent<Button>();
        }
    }

    public override void Start()
    {
        base.Start();
        if (m_BtnEnter != null)
        {
            m_BtnEnter.onClick.AddListener(OnBtnEnterClick);
        }
    }

    private void OnDestroy()
    {
        if (m_BtnEnter != null)
            m_BtnEnter.onClick.RemoveListener(OnBtnEnterClick);
    }

    void OnBtnEnterClick()
    {
    }

    public override void Show(string content, System.Action action = null)
    {
        base.Show(content, action);
    }

    public override void OnBtnExitClick()
    {
        base.OnBtnExitClick();
    }

    public override void Hide(System.Action action = null)
    {
        base.Hide(action);
    }
}
