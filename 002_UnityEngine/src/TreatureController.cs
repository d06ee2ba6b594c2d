/*
 * A clickable prop that, on its first pointer press, plays the "Open" animation, requests coupons
 * for its inherited sceneId and couponList through the native header call, and shows either a tip
 * listing the granted coupon names or an empty-result tip. Init deactivates it, and Hide
 * deactivates the parent object after two seconds; Hide is also passed as the empty tip's
 * callback.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Video;

public class TreatureController : PropControllerBase, IPointerDownHandler
{
    private string postHeaderJson;
    private Animator m_animator;
    private void Awake()
    {
        m_animator =  GetComponent<Animator>();
    }

    public override  void Init()
    {
        base.Init();
        gameObject.SetActive(false);
    }


    /// <summary>
    /// Set on the first press and never cleared here, so later presses return early and the coupon
    /// request is sent at most once per instance.
    /// </summary>
    bool isClick=false;
    public void OnPointerDown(PointerEventData eventData)
    {
        if (isClick)
        {
            return;
        }

        isClick = true;
        m_animator.Play("Open");
        
        Tools.Instance.UnityCallNativeHeader(() => {
            Tools.Instance.GainCoupon(sceneId,couponList, (resultData) =>
            {
            
                string text = "";
                for (int i = 0; i< resultData.gainResultList.Count; i++)
                {
                    if (resultData.gainResultList[i].gainResult== "success")
                    {
                        string couponName=GameMgr.Instance.couponDic[resultData.gainResultList[i].couponId].couponName;
                        // Names longer than 15 characters keep only their first 15, so a
                        // 20-character name loses its last five.
                        if (couponName.Length>15)
                        {
                            couponName = couponName.Substring(0, 15);
                        }
                        text+= couponName + "\n";
                    
                        Debug.LogError("领券成功：---"+ resultData.gainResultList[i].couponId) ;
                    
                    }else
                    {
                        Debug.LogError("领券失败：---" + resultData.gainResultList[i].couponId);
                    
                    }
                }
            
                // text stays empty when no result is "success", including an empty result list, so
                // the empty tip is shown instead.
                if (!string.IsNullOrEmpty(text))
                {
                    UIMgr.Instance.m_UITipsMgr.SetGainCouponTipsState(true,text,null);
                }
                else
                {
                    UIMgr.Instance.m_UITipsMgr.SetNoCouponTipsState(true,"哇啊，空空如也！",Hide);
                }
            
            });
        });
        // Scheduled right after the request is started and does not wait for its result.
        Invoke("Hide",2f);
        
    }

    private void Hide()
    {
        transform.parent.gameObject.SetActive(false);
    }

    public override void EnterPropArea()
    {
        base.EnterPropArea();
    }

    public override void ExitPropArea()
    {
        base.ExitPropArea();
    }
}
