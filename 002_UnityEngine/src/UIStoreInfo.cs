/*
 * Shows one store's details in a panel that grows and shrinks as Update lerps its RectTransform
 * height. Init resolves the child widgets once, then either fills the panel directly or, if the
 * panel is open, collapses it first and fills it from the hide callback when the collapse ends.
 * Show, Hide, ShowDesc and HideDesc only set a target height and the m_isMove flag. Update moves
 * toward the target and clears the flag on arrival, so most of these calls are ignored while a
 * move runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIStoreInfo : MonoBehaviour
{
    RawImage m_storeIcon;
    RawImage m_discountIcon;

    Text m_storeName;
    Text m_storeType;
    Text m_storeTime;
    Text m_discountText;
    Text m_storeDesc;

    Button m_btnShowDesc;
    RectTransform m_rect;

    Transform m_content;

    StoreInfo m_storeInfo;

    public float moveSpeed = 8f;
    /// <summary>
    /// True from Show until Hide; Init reads it to decide whether to collapse before refilling.
    /// </summary>
    public bool m_isShow = false;
    bool m_isMove = false;
    bool m_showDesc = false;

    Vector2 m_targetSize;

    /// <summary>
    /// Run once by Update when a collapse reaches its target, then cleared.
    /// </summary>
    Action<StoreInfo> hideAction;

    void Start()
    {

    }

    void Update()
    {
        if (m_isMove)
        {
            // The factor deltaTime * moveSpeed closes a fixed share of the remaining gap each
            // frame, about 8/60 ≈ 13% at 60 fps, so the height approaches the target but never
            // quite reaches it.
            m_rect.sizeDelta = Vector2.Lerp(m_rect.sizeDelta, m_targetSize, Time.deltaTime * moveSpeed);
            // Only the height is compared, and the 0.05 threshold is what ends the move.
            if (Mathf.Abs(m_rect.sizeDelta.y - m_targetSize.y) < 0.05f)
            {
                m_isMove = false;
                if (hideAction != null)
                {
                    hideAction(m_storeInfo);
                    hideAction = null;
                }
            }
        }
    }

    public void Init(StoreInfo storeInfo)
    {
        m_storeInfo = storeInfo;
        // Each lookup runs only while its field is null, so repeated Init calls reuse the widgets
        // and add the button listener once.
        if (m_rect == null)
            m_rect = GetComponent<RectTransform>();

        if (m_content == null)
            m_content = this.transform.Find("Content");

        if (m_storeIcon == null)
            m_storeIcon = m_content.Find("IconMask").Find("Icon").gameObject.GetComponent<RawImage>();

        if (m_storeName == null)
            m_storeName = m_content.Find("Name").gameObject.GetComponent<Text>();

        if (m_storeType == null)
            m_storeType = m_content.Find("Type").gameObject.GetComponent<Text>();

        if (m_storeTime == null)
            m_storeTime = m_content.Find("Time").gameObject.GetComponent<Text>();

        if (m_discountIcon == null)
            m_discountIcon = m_content.Find("DiscountIcon").gameObject.GetComponent<RawImage>();

        if (m_discountText == null)
            m_discountText = m_content.Find("DiscountText").gameObject.GetComponent<Text>();

        if (m_storeDesc == null)
            m_storeDesc = transform.Find("Desc").Find("Scroll View").GetComponent<ScrollRect>().content.gameObject.GetComponent<Text>();

        if(m_btnShowDesc == null)
        {
            m_btnShowDesc = transform.Find("BtnShow").GetComponent<Button>();
            m_btnShowDesc.onClick.AddListener(OnBtnShowDescClick);
        }

        if (m_isShow)
        {
            // An open panel collapses first; Update passes m_storeInfo, which is this same store,
            // to the lambda, which refills the panel.
            Hide(storeInfo, true, (StoreInfo _storeInfo) => { SetStoreInfo(_storeInfo); });
        }
        else
        {
            SetStoreInfo(storeInfo);
        }
    }

    private void OnDestroy()
    {
        // Before the first Init there is no button and no listener.
        if (m_btnShowDesc != null)
        {
            m_btnShowDesc.onClick.RemoveListener(OnBtnShowDescClick);
        }
    }

    void OnBtnShowDescClick()
    {
        if (m_isMove)
            return;

        if (m_showDesc)
        {
            HideDesc();
        }
        else
        {
            ShowDesc();
        }
    }

    void SetStoreInfo(StoreInfo storeInfo)
    {
        // Uses the shared texture cache when it has the URL; otherwise a coroutine loads the
        // texture and its callback sets it later.
        if (Tools.Instance.texDic.ContainsKey(storeInfo.faceImg))
        {
            m_storeIcon.texture = Tools.Instance.texDic[storeInfo.faceImg];
        }
        else
        {
            StartCoroutine(Tools.Instance.LoadTexture(storeInfo.faceImg, m_storeIcon, (RawImage rawImage, Texture2D tex) => { rawImage.texture = tex; }));
        }

        m_storeName.text = storeInfo.storeName;
        // openTime needs at least one entry, and its first item appears in both the type line and
        // the time field.
        m_storeType.text = storeInfo.mainCategory + " | " + storeInfo.openTime[0];
        m_storeTime.text = storeInfo.openTime[0];

        // Removes every space, tab and line break, so "a b\nc" shows as "abc".
        m_storeDesc.text = storeInfo.storeDesc.Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "");

        // Only the first tag is shown; with no tags, the discount icon and text are hidden.
        if (storeInfo.tagList.Count > 0)
        {
            m_discountIcon.gameObject.SetActive(true);
            m_discountText.gameObject.SetActive(true);
            m_discountText.text = storeInfo.tagList[0].tagType;

            if (Tools.Instance.texDic.ContainsKey(storeInfo.tagList[0].tagIconUrl))
            {
                m_discountIcon.texture = Tools.Instance.texDic[storeInfo.tagList[0].tagIconUrl];
            }
            else
            {
                StartCoroutine(Tools.Instance.LoadTexture(storeInfo.tagList[0].tagIconUrl, m_discountIcon, (RawImage rawImage, Texture2D tex) => { rawImage.texture = tex; }));
            }
        }
        else
        {
            m_discountIcon.gameObject.SetActive(false);
            m_discountText.gameObject.SetActive(false);
        }

        // When reached from the hide callback, Update has already cleared m_isMove, so this expand
        // is not blocked.
        Show();
    }

    public void Show(Action action = null)
    {
        if (m_isMove)
            return;

        m_isMove = true;
        m_isShow = true;
        m_showDesc = false;
        // Resets the button's first child to unflipped scale, undoing the flip set by ShowDesc.
        m_btnShowDesc.transform.GetChild(0).localScale = new Vector3(1f, 1f, 1f);
        // The collapsed-description height is 288 + 47 = 335, and the width is kept.
        m_targetSize = new Vector2(m_rect.sizeDelta.x, (288f + 47f));
    }

    public void Hide(StoreInfo _storeInfo, bool state = false, Action<StoreInfo> action = null)
    {
        // Hide does nothing unless shown, and while moving it does nothing unless given a callback,
        // which then takes over the move; a dropped callback is never run.
        if (!m_isShow)
            return;

        if (m_isMove && action == null)
            return;

        m_isMove = true;
        m_isShow = false;
        m_btnShowDesc.transform.GetChild(0).localScale = new Vector3(1f, 1f, 1f);
        m_targetSize = new Vector2(m_rect.sizeDelta.x, 0f);
        hideAction = action;
    }

    
    void ShowDesc()
    {
        if (m_isMove)
            return;
        m_isMove = true;


        // Estimates lines at 28 characters each, with integer division plus one, at 40.5 units per
        // line: 100 characters give (3 + 1) * 40.5 = 162.
        float height = (m_storeDesc.text.Length / 28 + 1) * (27f + 13.5f);
        Vector2 size = m_storeDesc.GetComponent<RectTransform>().sizeDelta;
        m_storeDesc.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, height);

        // Flips the button's child vertically while the description is open.
        m_btnShowDesc.transform.GetChild(0).localScale = new Vector3(1f, -1f, 1f);
        // Adds the 335 base and 110 more to the description height, capped at 850 below; the 162
        // example gives 607.
        m_targetSize = new Vector2(m_rect.sizeDelta.x, height + (288f + 47f) + 110f);

        if (m_targetSize.y >= 850f)
        {
            m_targetSize.y = 850f;
        }

        m_showDesc = true;
    }

    void HideDesc()
    {
        if (m_isMove)
            return;
        m_isMove = true;

        m_btnShowDesc.transform.GetChild(0).localScale = new Vector3(1f, 1f, 1f);
        m_targetSize = new Vector2(m_rect.sizeDelta.x, 288f + 47f);

        m_showDesc = false;
    }
}
