/*
 * Makes a button toggle the current store's comment panel and swap between two sprites to match.
 * Index 0 is shown while the panel is hidden and index 1 while it is open. Disabling the button
 * closes an open panel and resets the sprite.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIButtonComment : MonoBehaviour
{
    /// <summary>
    /// Needs exactly two entries: index 0 for panel hidden, index 1 for panel shown.
    /// </summary>
    public Sprite[] commentSprites = new Sprite[2];
    private Image m_img;
    private Button m_btn;

    private void Awake()
    {
        m_img = GetComponent<Image>();
        m_btn = GetComponent<Button>();
    }

    // Start is called before the first frame update
    void Start()
    {
        m_btn.onClick.AddListener(OnBtnClick);
    }

    private void OnDestroy()
    {
        m_btn.onClick.RemoveListener(OnBtnClick);
    }

    public void Init()
    {
        m_img = GetComponent<Image>();
        m_img.sprite = commentSprites[0];
    }

    void OnBtnClick()
    {
        // The panel's state is read before it is toggled, so an open panel gets sprite 0 because
        // the call below closes it, and a closed one gets sprite 1.
        if (UIMgr.Instance.m_UIStore.wordGenerator.gameObject.activeSelf)
        {
            m_img.sprite = commentSprites[0];
        }
        else
        {
            m_img.sprite = commentSprites[1];
        }
        // When no current store is set and the panel is closed, the panel stays closed though the
        // sprite already shows 1.
        UIMgr.Instance.m_UIStore.ShowOrHideShopComment(StoreMgr.Instance.currentStore);
    }

    private void OnDisable()
    {
        if (UIMgr.Instance.m_UIStore.wordGenerator.gameObject.activeSelf)
        {
            m_img.sprite = commentSprites[0];
            // Called with no store, which only closes the panel since it is open here.
            UIMgr.Instance.m_UIStore.ShowOrHideShopComment();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
