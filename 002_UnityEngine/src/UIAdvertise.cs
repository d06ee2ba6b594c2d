/*
 * Drives an animated advert panel. Awake finds the BG raw image and the first child button, and a
 * click on that button hides the panel. SetAdvertiseTexture sizes the image to the texture, places
 * the button under it, then plays Show. Show and Hide share isMove, which blocks both until the
 * coroutine clears it 0.3 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAdvertise : MonoBehaviour
{
    RawImage m_advertiseRawImage;
    Button m_btnBack;

    public bool isMove;

    protected Animator m_animator;
    private void Awake()
    {
        m_animator = GetComponent<Animator>();

        if (m_advertiseRawImage == null)
            m_advertiseRawImage = transform.Find("BG").gameObject.GetComponent<RawImage>();

        if (m_btnBack == null)
        {
            m_btnBack = transform.GetComponentInChildren<Button>();
            m_btnBack.onClick.AddListener(OnBtnBackClick);
        }
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Init()
    {
        m_animator = GetComponent<Animator>();
    }

    public void SetAdvertiseTexture(Texture texture)
    {
        if (texture != null)
        {
            m_advertiseRawImage.texture = texture;
            m_advertiseRawImage.SetNativeSize();

            // Places the button half the texture height plus 77 units below the anchor, so a
            // 400-high texture gives y = -200 - 77 = -277.
            m_btnBack.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -m_advertiseRawImage.texture.height * 0.5f - 77f);
        }

        Show();
    }

    void OnBtnBackClick()
    {
        Hide();
    }

    public void Show()
    {
        if (isMove)
            return;

        isMove = true;

        m_animator.Play("Show");

        StartCoroutine(AnimationCallBack());
    }

    public void Hide()
    {
        if (isMove)
            return;

        isMove = true;

        m_animator.Play("Hide");

        StartCoroutine(AnimationCallBack());
    }

    // 等待一定時間後再執行
    public IEnumerator AnimationCallBack()
    {
        yield return new WaitForSeconds(0.3f);

        isMove = false;
        
    }
}
