/*
 * Controls a pickup prop. On area entry it hides its mesh and, through a native-header call,
 * queries availability for its first coupon; the reply either reveals the mesh or hides the
 * parent. Pressing it asks to gain every coupon in couponList and shows a success or sold-out tip
 * based on the first gain result. The parent is deactivated right after the request is sent, so
 * the reply is handled by the callback while the prop is already hidden.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DimandController : PropControllerBase, IPointerDownHandler
{
    public int score;// 道具上的积分
    public Sprite scoreSprite;
    public ParticleSystem particle;
    MeshRenderer m_mesh;
    string postHeaderJson;
    Coupon coupon;
    bool isClick;
    #region 周期
    void Awake()
    {
        m_mesh = GetComponent<MeshRenderer>();
    }
    #endregion

    public override void Init()
    {
        base.Init();
        int count = couponList.Count;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Reads the current colour before swapping materials, so the new material keeps the tint the
    /// old one had.
    /// </summary>
    public void SetMaterial(Material mat)
    {
        Color color = m_mesh.material.color;
        m_mesh.material = mat;
        m_mesh.material.color = color;
    }

    void Check()
    {
        Tools.Instance.UnityCallNativeHeader(delegate ()
        {
            Tools.Instance.QueryCouponAvailable(sceneId, couponList[0], delegate (CouponAvailable couponAvailable)
            {
                // Status 1 reveals the mesh that was hidden on entry; any other status hides the
                // parent area, and this prop with it.
                if (couponAvailable.status == 1)
                {
                    GetComponent<MeshRenderer>().enabled = true;
                }
                else
                {
                    transform.parent.gameObject.SetActive(false);
                }
            });
        });
    }


    // 进入范围事件
    public override void EnterPropArea()
    {
        base.EnterPropArea();
        GetComponent<MeshRenderer>().enabled = false;
        Check();
    }


    // 离开范围事件
    public override void ExitPropArea()
    {
        base.ExitPropArea();
    }


    public void OnPointerDown(PointerEventData eventData)
    {
        Tools.Instance.UnityCallNativeHeader(delegate ()
        {
            if (couponList != null && couponList.Count > 0)
            {
                Tools.Instance.GainCoupon(sceneId, couponList, delegate (GainCoupon resultData)
                {
                    if (resultData.gainResultList.Count > 0)
                    {
                        if (resultData.gainResultList[0].gainResult == "success")
                        {
                            if (GameMgr.Instance.couponDic.ContainsKey(resultData.gainResultList[0].couponId))
                            {
                                string couponName = GameMgr.Instance.couponDic[resultData.gainResultList[0].couponId].couponName;
                                // Names longer than 15 characters are cut for the tip: a
                                // 20-character name becomes its first 15 characters plus a
                                // newline.
                                if (couponName.Length > 15)
                                {
                                    couponName = couponName.Substring(0, 15) + "\n";
                                }
                                UIMgr.Instance.m_UITipsMgr.SetGainCouponTipsState(true, couponName);
                                Debug.LogError("领券成功：---" + resultData.gainResultList[0].couponId);
                            }
                        }
                        else
                        {
                            Debug.LogError("领券失败：---" + resultData.gainResultList[0].couponId);
                            // Any result other than the exact string "success" shows the sold-out
                            // tip.
                            UIMgr.Instance.m_UITipsMgr.SetNoCouponTipsState(true, "已领完");
                        }
                    }
                });
            }
        });
        isClick = true;
        transform.parent.gameObject.SetActive(false);
    }


}
