/*
 * Moves the catcher sideways by the drag of the first touch and claims a coupon for each red
 * package it touches. A caught package with a positive coupon id is sent to Tools.GainCoupon. On
 * success, the manager's count goes up and a pooled floating text shows the coupon name. The
 * package is hidden whether or not a claim is made.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MiniGamePlayer : MonoBehaviour
{
    public float moveSpeed = 60;

    GameObject fx_TextPrefab;
    List<Text> textList = new List<Text>();

    public bool canMove;

    Vector2 pos;
    RectTransform rect;// 记录一个物体的RectTransform信息

    private Transform m_RedPackageRoot;

    float leftBar;//最左边界
    float rightBar;//最右边界

    public void Init()
    {
        fx_TextPrefab = transform.Find("Fx_Text").gameObject;
        m_RedPackageRoot = transform.parent.Find("RedPackageRoot");
    }

    private void Start()
    {
        rect = GetComponent<RectTransform>();
        // The bounds keep the catcher 150 units inside each half of the screen; for example, a
        // width of 1080 gives -390 to 390.
        rightBar = Screen.width * 0.5f - 150;
        leftBar = -rightBar;
    }

    private void Update()
    {
        if (canMove == false)
        {
            return;
        }
        if (Input.touchCount > 0)
        {
            Touch handler = Input.touches[0];
            // The touch delta is this frame's movement in pixels, which is then scaled by
            // moveSpeed and deltaTime.
            pos = handler.deltaPosition; //当手指在屏幕上移动记录差量
        }
        else
        {
            pos = Vector2.zero;//否则没有差量
        }

        // The move is applied only inside the bounds and then clamped, so a step that overshoots
        // is pulled back to the edge in the same frame.
        if (rect.anchoredPosition.x >= leftBar && rect.anchoredPosition.x <= rightBar)//控制两个边值进行移动
        {
            rect.anchoredPosition += Vector2.right * pos.x * moveSpeed * Time.deltaTime;
        }
        if (rect.anchoredPosition.x < leftBar)//如果超出左边界限制
        {
            rect.anchoredPosition = new Vector3(leftBar, rect.anchoredPosition.y);//左边界跳回
        }

        if (rect.anchoredPosition.x > rightBar)//如果超出右边界限制
        {
            rect.anchoredPosition = new Vector3(rightBar, rect.anchoredPosition.y);//右边界跳回
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Packages touched before the countdown ends, or after the game ends, are ignored and stay
        // visible.
        if (MiniGameMgr.Instance.m_isBegin == false) return;
        if (collision.gameObject.CompareTag("RedPackage") == false)
        {
            return;
        }
        var redPackage = collision.GetComponent<MiniGameRedPackage>();
        // Packages with coupon id -1 (empty slots) are caught without sending a request.
        if (redPackage.couponId > 0)
        {
            var idList = new List<int>();
            int couponId = redPackage.couponId;
            idList.Add(couponId);
            Tools.Instance.GainCoupon(redPackage.sceneId, idList, (GainCoupon resultData) =>
            {
                // Only the first result is read, since the request carries one id.
                if (resultData.gainResultList[0].gainResult == "success")
                {
                    Debug.Log("领券成功：" + resultData.gainResultList[0].couponId);
                    MiniGameMgr.Instance.gainCouponCount++;
                    var _text = Spawn();
                    if (_text != null)
                    {
                        var tempRect = _text.GetComponent<RectTransform>();
                        var tempParent = tempRect.transform.parent;
                        // The text starts above the catcher, offset by 1.8 times the catcher's
                        // height minus half the screen height.
                        tempRect.anchoredPosition = rect.anchoredPosition + Vector2.up * (rect.sizeDelta.y * 1.8f - Screen.height * 0.5f);
                        tempRect.SetParent(tempParent);
                        tempRect.gameObject.SetActive(true);
                        _text.text = "+" + GameMgr.Instance.couponDic[resultData.gainResultList[0].couponId].couponName;
                        _text.GetComponent<AutoHide>().Move();
                    }
                }
                else
                {
                    Debug.Log("领券失败：" + couponId);
                }
            });
        }
        collision.gameObject.SetActive(false);
    }

    Text Spawn()
    {
        Text _text = null;
        // Reuses the first inactive text; only when every text is active does it create a new one
        // under the package root.
        for (int i = 0; i < textList.Count; i++)
        {
            if (textList[i].gameObject.activeSelf == false)
            {
                _text = textList[i];
                break;
            }
        }

        if (_text == null)
        {
            _text = Instantiate(fx_TextPrefab).GetComponent<Text>();
            _text.gameObject.AddComponent<AutoHide>();
            _text.transform.SetParent(m_RedPackageRoot);
            textList.Add(_text);
        }
        return _text;
    }
}
