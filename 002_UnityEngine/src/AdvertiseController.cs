/*
 * Shows one advertisement image on a UI card and, when the card is pressed, opens the full
 * advertisement panel with the same texture. Init stores the key and the texture and sizes the
 * image. OnEnable later puts the texture back from the shared Tools texture dictionary, but only
 * when that dictionary holds the stored key.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AdvertiseController : MonoBehaviour , IPointerDownHandler
{
    public RawImage contentRawImg;
    public Texture contentTex;
    public Text nameText;
    public Text descText;
    public string contentName;
    public string contentDesc;
    public GameObject cube;
    public string jumpUrl;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnEnable()
    {
        if(Tools.Instance.texDic != null)
        {
            if (Tools.Instance.texDic.ContainsKey(jumpUrl))
            {
                contentRawImg.texture = (Texture)Tools.Instance.texDic[jumpUrl];
            }
        }
    }

    private void OnDisable()
    {
    }
    // Update is called once per frame
    void Update()
    {
        
    }

    public void Init(string _jumpurl, Texture tex)
    {
        jumpUrl = _jumpurl;
        contentTex = tex;
        contentRawImg.texture = contentTex;
        // Width is fixed at 700 and height follows the aspect ratio; for example, a 1400x700
        // texture gives a ratio of 2 and an image of 700x350.
        float ration = 1.0f * tex.width / tex.height;
        Vector2 size = new Vector2(700, 700 / ration);
        contentRawImg.GetComponent<RectTransform>().sizeDelta = size;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Only a card whose key is non-empty reacts to a press.
        if (string.IsNullOrEmpty(jumpUrl) == false)
        {
            Debug.Log(jumpUrl);
            UIMgr.Instance.m_UIAdvertise.gameObject.SetActive(true);
            UIMgr.Instance.m_UIAdvertise.SetAdvertiseTexture(contentTex);
        }
    }

}
