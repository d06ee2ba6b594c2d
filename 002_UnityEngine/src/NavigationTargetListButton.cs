/*
 * A list button that starts navigation to its target GameObject. A click enables the target's
 * first child, passes the target's transform to LinePath.SetLinePathDestination and updates the
 * stop-navigation button. Indoors (runAtWindow) this happens directly; outdoors only when
 * signalIndex is above zero, and otherwise a hand-scan video is shown instead. In every case the
 * navigation panel state is updated afterwards.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NavigationTargetListButton : MonoBehaviour
{
    //对应的跳转目标
    public GameObject target;

    /// <summary>
    /// /这里是设置按键目的地text的代码，有需要自己更改
    /// </summary>
    [SerializeField]
    Text m_Text;

    /// <summary>
    /// //这里是设置按键目的地图标的代码，有需要自己更改
    /// </summary>
    [SerializeField]
    RawImage m_Image;




    Button m_button;
    private void Awake()
    {
        // Overwrites any serialized m_Text with the first Text found on this object or its
        // children.
        m_Text = GetComponentInChildren<Text>();
        m_button = GetComponent<Button>();
    }
    private void Start()
    {
        m_button.onClick.AddListener(OnBtnClicked);
    }
    public string targetName;

    public void SetText(string text)
    {
        targetName = text;
        if (m_Text != null)
        {
            m_Text.text = targetName;
        }
    }


    public void SetIcon(string url)
    {
        // Looks for a RawImage on this object only, replacing the serialized one; if the url is
        // not in texDic the icon stays unchanged.
        m_Image = GetComponent<RawImage>();
        if (m_Image != null && Tools.Instance.texDic.ContainsKey(url))
        {
            m_Image.texture = Tools.Instance.texDic[url];
        }
    }

    public void SetTarget(GameObject go)
    {
        // Hides the previous target's first child before switching, so that child is not left
        // enabled.
        if(target!=null)
        {
            target.transform.GetChild(0).gameObject.SetActive(false);
        }
        
        target = go;

    }





    public void OnPointerClick(PointerEventData pointerEventData)
    {
        
    }


    void OnBtnClicked()
    {
        if (GameMgr.Instance.runAtWindow) //在室内启动路径寻路
        {
            target.transform.GetChild(0).gameObject.SetActive(true);
            LinePath.Instance.SetLinePathDestination(target.transform);
            UIMgr.Instance.m_UINavigation.SetBtnStopNavigationState(true);
            UIMgr.Instance.m_UINavigation.SetBtnStopNavigationText(targetName);
        }
        else//在室外启动GPS寻路
        {
            if (GameMgr.Instance.signalIndex > 0)
            {
                target.transform.GetChild(0).gameObject.SetActive(true);
                LinePath.Instance.SetLinePathDestination(target.transform);
                UIMgr.Instance.m_UINavigation.SetBtnStopNavigationState(true);
                UIMgr.Instance.m_UINavigation.SetBtnStopNavigationText(targetName);
            }
            else//无信号，播放动画
            {
                UIMgr.Instance.ShowHandScanVideo("请移动手机扫描四周，\n发现机场AR新体验！", 0.5f);
            }
        }

        UIMgr.Instance.m_UINavigation.SetNavigationPanelState();
    }
}
