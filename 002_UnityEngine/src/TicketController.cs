/*
 * Drives one pooled coupon card. Init fills its texts from a Coupon and hooks the get button. Move
 * grows the card from zero scale while it drifts along world z, and hides it after 10 seconds. The
 * first press opens the ticket panel for the card and hides it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TicketController : MonoBehaviour, IPointerDownHandler
{
    public int couponId;
    public int sceneId;

    public TicketGenerator ticketGenerator;

    public Coupon coupon;
    RawImage m_Icon;
    Text m_name;
    Text m_type;
    Text m_price;
    Text m_desc;
    Text m_useTime;
    Text m_time;
    Text m_phone;

    Button m_btnGet;

    RectTransform root;

    Vector3 m_scale;

    Vector3 m_targetPos;

    bool m_isMove;
    bool m_isClicked;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (m_isMove)
        {
            // Scale eases toward the saved size at rate 2 per second. Position changes only on z,
            // at 0.15 per second, so in a 10-second life the card covers roughly three quarters of
            // the distance to its target depth.
            transform.localScale = Vector3.Lerp(transform.localScale, m_scale, Time.deltaTime * 2);
            transform.position = Vector3.Lerp(transform.position, new Vector3(transform.position.x, transform.position.y, m_targetPos.z), Time.deltaTime * 0.15f);
        }
    }

    public void Init(Coupon _coupon)
    {
        coupon = _coupon;
        couponId = coupon.couponId;

        root = transform.GetChild(0).Find("BG").GetComponent<RectTransform>();

        m_name = root.Find("NameText").GetComponent<Text>();
        m_name.text = coupon.couponName;

        Transform content = root.Find("Content");
        m_price = content.Find("PriceText").GetComponent<Text>();
        m_price.text = coupon.discountValue + coupon.displayUnitName;

        m_desc = content.Find("DescText").GetComponent<Text>();
        m_desc.text = coupon.subTitle1;

        m_useTime = content.Find("UseTimeText").GetComponent<Text>();
        // "yyyy-MM-dd"
        m_useTime.text = (ConvertToDateTime(coupon.startDate)).ToString("yyyy-MM-dd") + "-" + ConvertToDateTime(coupon.endDate.ToString()).ToString("yyyy-MM-dd");

        m_btnGet = root.Find("BtnGet").GetComponent<Button>();
        m_btnGet.onClick.AddListener(OnBtnGetClick);
    }

    void OnDisable()
    {
        if (m_btnGet != null)
        {
            // Init adds this listener each time a pooled card is reused, so removing it here keeps
            // one listener per Init.
            m_btnGet.onClick.RemoveListener(OnBtnGetClick);
        }
        m_isMove = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 由传入的毫秒级时间戳转换为本地时间
    /// </summary>
    /// <param name="timestamp">毫秒级时间戳</param>
    /// <returns></returns>
    public static System.DateTime ConvertToDateTime(string timestamp)
    {
        System.DateTime dt = System.DateTime.MinValue;
        System.DateTime startTime = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
        // Only the string length picks the unit: 10 characters means seconds, 13 means
        // milliseconds, and any other length returns DateTime.MinValue. Non-numeric text of those
        // lengths makes double.Parse throw.
        if (timestamp.Length == 10)
        {
            dt = startTime.AddSeconds(double.Parse(timestamp));
        }
        else if (timestamp.Length == 13)
        {
            dt = startTime.AddMilliseconds(double.Parse(timestamp));
        }
        return dt;
    }

    public void Move()
    {
        m_scale = transform.localScale;
        transform.localScale = Vector3.zero;
        m_isMove = true;
        // Update uses only the z of this target, which is 20 units lower on world z than the spawn
        // point.
        m_targetPos = transform.position - Vector3.forward * 20;
        StartCoroutine(Hide(10));
    }

    private void OnBtnGetClick()
    {
        StartCoroutine(Hide(0));
    }

    IEnumerator Hide(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        gameObject.SetActive(false);
    }

    #region 按钮
    public void OnPointerDown(PointerEventData eventData)
    {
        // Only the first press on this instance opens the panel; later presses return early.
        if (m_isClicked)
        {
            return;
        }
        m_isClicked = true;
        UIMgr.Instance.ShowUITicketPanel(this);
        StartCoroutine(Hide(0));
    }
    #endregion
}
