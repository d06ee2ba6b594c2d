/*
 * Controls the store screen's three parts: the red packet, the store detail panel and the
 * scrolling comments. Init finds the child objects and adds the UIStoreInfo and WordGenerator
 * components, and must run before any show or hide call. The show methods pass store data in, and
 * the comment toggle both opens and closes the same WordGenerator object.
 */
using DG.Tweening;
using UnityEngine;

public class UIStore : MonoBehaviour
{
    public RedPacket m_RedPackage;
    private RectTransform m_StoreH5Panel;
    public WordGenerator wordGenerator;
    private UIStoreInfo m_uiStoreInfo;

    private StoreInfo m_storeInfo;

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
        // Adds new components on each call, so calling Init twice leaves duplicate UIStoreInfo and
        // WordGenerator components.
        m_StoreH5Panel = transform.Find("ShopH5Panel").GetComponent<RectTransform>();
        m_uiStoreInfo = m_StoreH5Panel.gameObject.AddComponent<UIStoreInfo>();
        wordGenerator = transform.Find("WordGenerator").gameObject.AddComponent<WordGenerator>();
    }

    //显示or隐藏红包
    public void ShowRedPackage(StoreController shop)
    {
        // Activating first and then calling Create relies on RedPacket.Init having run, since
        // Create uses its image, button and text.
        m_RedPackage.gameObject.SetActive(true);
        m_RedPackage.Create(shop.m_name);
    }

    public void HideRedPackage()
    {
        // Deactivating runs RedPacket.OnDisable.
        m_RedPackage.gameObject.SetActive(false);
    }

    //显示or隐藏店铺详情
    public void ShowOrHideShopH5Panel(bool visible, StoreInfo storeInfo = null,System.Action action = null)
    {
        // Returns early when the panel is already showing the same store; this also holds when
        // both storeInfo and the stored info are null.
        if (m_uiStoreInfo.m_isShow && m_storeInfo == storeInfo)
        {
            return;
        }
        else
        {
            if (visible)
            {
                m_uiStoreInfo.gameObject.SetActive(true);

                // With visible true and no storeInfo, the panel is shown with whatever content it
                // last held.
                if (storeInfo != null)
                {
                    m_storeInfo = storeInfo;
                    m_uiStoreInfo.Init(storeInfo);
                }
            }
            else
            {
                m_uiStoreInfo.Hide(storeInfo, false, null);
            }
        }

    }

    //显示or隐藏弹幕
    public void ShowOrHideShopComment(StoreController shop = null)
    {
        // The panel's active state decides the action: active means close, inactive means open.
        if (wordGenerator.gameObject.activeSelf)
        {
            wordGenerator.gameObject.SetActive(false);
        }
        else
        {
            // With no shop, an inactive panel stays closed.
            if (shop != null)
            {
                // The text is set first: activating starts the word coroutine, which reads it at once.
                wordGenerator.str = shop.comments;
                wordGenerator.gameObject.SetActive(true);
            }
        }
    }
}
