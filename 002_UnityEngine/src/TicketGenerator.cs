/*
 * Deals coupon cards at each spawn point under Root once the player enters the area, and lets the
 * player spin Root by dragging sideways while the mini game has not begun. Spawn points start one
 * second apart, and each deals a card every four seconds. All points draw from couponList through
 * one shared index, so coupons are handed out in turn. Cards are pooled TicketController copies
 * that are reused once inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TicketGenerator : PropControllerBase
{
    public List<Transform> bornPoints = new List<Transform>();
    public Transform root;
    public TicketController ticketPrefab;
    public bool canRotate = false;
    public int gameDuration;
    string postHeaderJson;

    float m_speed = 10;

    List<bool> queryCouponStateList = new List<bool>();
    Dictionary<int, CouponInfo> couponInfoDic = new Dictionary<int, CouponInfo>();

    List<TicketController> ticketControllerList = new List<TicketController>();

    int couponIndex = 0;

    Vector3 m_prevPos;
    WaitForSeconds delay = new WaitForSeconds(4);
    #region 初始化
    public override void Init()
    {
        base.Init();
        root = transform.Find("Root");
        // The child named TicketController becomes the prefab for Spawn, with a fresh
        // TicketController component added to it here.
        ticketPrefab = transform.Find("TicketController").gameObject.AddComponent<TicketController>();

        // Spawn points are the children of Root's first child, taken in hierarchy order.
        for (int i = 0; i < root.GetChild(0).childCount; i++)
        {
            bornPoints.Add(root.GetChild(0).GetChild(i));
        }
        gameObject.SetActive(false);
    }

    public override void EnterPropArea()
    {
        base.EnterPropArea();
        if (couponList.Count > 0)
        {
            StartCoroutine(BeginGenerator());
            canRotate = true;

        }
    }
    public override void ExitPropArea()
    {
        canRotate = false;
        base.ExitPropArea();
    }
    #endregion
    void OnEnable()
    {

    }
    #region 旋转
    // Update is called once per frame
    public override void Update()
    {
        if (canRotate)
        {
            // 点击
            if (UIMgr.Instance.m_MiniGameMgr.m_isBegin == false)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    m_prevPos = Input.mousePosition;
                }

                if (Input.GetMouseButton(0))
                {
                    // Negative infinity marks that there is no previous sample, so the first frame
                    // of a drag records a position without rotating.
                    if (!float.IsNegativeInfinity(m_prevPos.x))
                    {
                        RotateRoot(-Input.mousePosition + m_prevPos);
                    }

                    m_prevPos = Input.mousePosition;
                }
            }

            // 触摸
            if (Input.touchCount > 0)
            {
                if (UIMgr.Instance.m_MiniGameMgr.m_isBegin == false)
                {
                    Touch touch = Input.GetTouch(0);
                    if (!float.IsNegativeInfinity(m_prevPos.x))
                    {
                        RotateRoot(-touch.position + new Vector2(m_prevPos.x, m_prevPos.y));
                    }

                    m_prevPos = touch.position;
                }

            }
            else if (!Input.GetMouseButton(0))
            {
                // Lifting every touch, with no mouse drag going on, clears the previous position.
                m_prevPos = Vector3.negativeInfinity;
            }
        }
        else
        {
            m_prevPos = Vector2.negativeInfinity;
        }
    }

    void RotateRoot(Vector2 direct)
    {
        // Only horizontal movement counts. direct is previous minus current, so moving the pointer
        // 5 pixels right gives x = -5 and an angle of -10 * deltaTime * -5, which is 50 *
        // deltaTime degrees about this object's forward axis.
        root.Rotate(transform.forward, -m_speed * Time.deltaTime * direct.x);
    }

    #endregion

    #region 生成器

    public IEnumerator BeginGenerator()
    {
        WaitForSeconds _delay = new WaitForSeconds(1f);
        foreach (Transform point in bornPoints)
        {
            StartCoroutine(Generator(point));
            yield return _delay;
        }
    }

    IEnumerator Generator(Transform point)
    {
        if (couponList.Count > 0)
        {
            List<int> tempList = new List<int>();
            foreach (int item in couponList)
            {
                tempList.Add(item);
            }

            TicketController ticket = Spawn();
            // 设置位置
            ticket.transform.position = point.position;
            ticket.transform.rotation = point.rotation;
            // A card is dealt only for a coupon that is known; otherwise its turn passes unseen.
            ticket.gameObject.SetActive(couponIndex < tempList.Count && GameMgr.Instance.couponDic.ContainsKey(tempList[couponIndex]));

            ticket.sceneId = sceneId;
            ticket.ticketGenerator = this;
            if (couponIndex < tempList.Count)
            {
                if (GameMgr.Instance.couponDic.ContainsKey(tempList[couponIndex]))
                {
                    ticket.Init(GameMgr.Instance.couponDic[tempList[couponIndex]]);
                    ticket.Move();
                }
            }

            // couponIndex is shared by every spawn point and wraps to 0 at the end of the list.
            // With 3 coupons and 2 points, the first point takes index 0, the second takes 1 a
            // second later, the first takes 2 at four seconds, and the second takes 0 at five.
            couponIndex++;
            if (couponIndex >= couponList.Count)
            {
                couponIndex = 0;
            }

            yield return delay;
            // Each round starts a fresh coroutine instead of looping, and the chain ends only when
            // couponList is empty at the start of a round.
            StartCoroutine(Generator(point));
        }
    }

    #endregion

    #region 效率优化

    TicketController Spawn()
    {
        TicketController ret = null;
        for (int i = 0; i < ticketControllerList.Count; i++)
        {
            // A card counts as free once it is inactive, which Hide and OnDisable bring about. The
            // first free card is reused; if none is free, a new copy is made under Root.
            if (ticketControllerList[i].gameObject.activeSelf == false)
            {
                ret = ticketControllerList[i];
                break;
            }
        }

        if (ret == null)
        {
            ret = Instantiate(ticketPrefab, root);
            ticketControllerList.Add(ret);
        }

        return ret;
    }

    #endregion

}
