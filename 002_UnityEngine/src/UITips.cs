/*
 * Base for animated tip panels. Awake caches the Animator and the BtnExit and ContentText
 * children, and Start wires the exit button. Show or Hide plays the matching animation and blocks
 * further calls through isMove until AnimationCallBack clears it 0.3 seconds later. After that
 * delay the shared hideAction runs, then the per-call action.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UITips : MonoBehaviour
{
    protected Button m_BtnExit;
    Text m_ContentText;


    public System.Action hideAction;
    public bool isMove;

    protected RectTransform m_rect;
    protected Animator m_animator;

    public virtual void Awake()
    {
        m_rect = GetComponent<RectTransform>();
        m_animator = GetComponent<Animator>();
        m_BtnExit = transform.Find("BtnExit").GetComponent<Button>();
        m_ContentText = transform.Find("ContentText").GetComponent<Text>();
    }

    public virtual void Start()
    {
        m_BtnExit.onClick.AddListener(OnBtnExitClick);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public virtual void Init()
    {
        
    }

    public void SetContent(string value)
    {
        if(value != null)
            m_ContentText.text = value;
    }

    public virtual void Show(string content, System.Action action = null)
    {
        if (isMove)
            return;
        isMove = true;
        SetContent(content);

        m_animator.Play("Show");

        StartCoroutine(AnimationCallBack(action));
    }

    public virtual void Hide(System.Action action = null)
    {
        if (isMove)
            return;

        isMove = true;

        m_animator.Play("Hide");

        StartCoroutine(AnimationCallBack(action));

        // Hiding any tip also turns off the shared background, reached through the UIMgr
        // singleton.
        UIMgr.Instance.m_UITipsMgr.bg.SetActive(false);
    }

    // 等待一定時間後再執行
    public IEnumerator AnimationCallBack(System.Action action = null)
    {
        yield return new WaitForSeconds(0.3f);

        isMove = false;

        if (hideAction != null)
            hideAction();

        if (action != null)
            action();
    }

    public virtual void OnBtnExitClick()
    {
        // The panel is deactivated only after the delay; if a move is running, Hide returns and
        // the click does nothing.
        Hide(() => { gameObject.SetActive(false); });
    }
}
