/*
 * Builds a scrollable list of buttons, one per target in NavigationTargets.NavigationTargetsDict,
 * and relays a chosen target to LinePath while a stop button shows the target's name. Init has to
 * run first: it finds the child objects by name, takes the navigation button from UIMgr and hooks
 * up the click listeners, which OnDestroy later removes. ShowNavigationPanel opens the panel and
 * fills the list only on its first call, because a non-empty m_Buttons means the list is already
 * built. SetNavigationTarget stores the target, passes it to LinePath and shows the stop button.
 * OnBtnStopNavigationClick clears the target, stops LinePath if it exists and hides the stop
 * button.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UINavigation : MonoBehaviour
{
    private GameObject uITargetBtnPrefab;
    private RectTransform connentRoot;
    private Button btnStopNavigation;
    private GameObject navigationPanel;
    /// <summary>
    /// Holds the clones made by GenerateNavigationTargetButton; while it has any entries the list
    /// is not rebuilt.
    /// </summary>
    private List<GameObject> m_Buttons = new List<GameObject>();
    /// <summary>
    /// Set by SetNavigationTarget and reset to null when navigation stops.
    /// </summary>
    public Transform navigationTarget;

    public Sprite[] targetIcons;
    private Button m_BtnNavigation;
    private Button m_BtnBack;

    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// 初始化
    /// </summary>
    public void Init()
    {
        // transform.Find searches only below this object by name or path; if a name is not found,
        // the .gameObject or GetComponent call on the result throws.
        uITargetBtnPrefab = transform.Find("UITargetBtnPrefab").gameObject;
        navigationPanel = transform.Find("NavigationPanel").gameObject;
        // The buttons are parented to the ScrollRect's content RectTransform, whose height
        // GenerateNavigationTargetButton sets.
        connentRoot = navigationPanel.transform.Find("Scroll View").gameObject.GetComponent<ScrollRect>().content;
        m_BtnBack = navigationPanel.transform.Find("BtnBack").GetComponent<Button>();
        btnStopNavigation = transform.Find("StopNavigationButton").GetComponent<Button>();
        // The navigation button is UIMgr's, looked up before this Init runs.
        m_BtnNavigation = UIMgr.Instance.m_BtnNavigation;
        m_BtnBack.onClick.AddListener(OnBtnBackClick);
        btnStopNavigation.onClick.AddListener(OnBtnStopNavigationClick);
    }

    void OnDestroy()
    {
        // Expects Init to have assigned both buttons.
        m_BtnBack.onClick.RemoveListener(OnBtnBackClick);
        btnStopNavigation.onClick.RemoveListener(OnBtnStopNavigationClick);
    }


    /// <summary>
    /// 停止导航
    /// </summary>
    public void OnBtnStopNavigationClick()
    {
        navigationTarget = null;
        // Stopping works without a LinePath instance; the stop button is hidden in both cases.
        if (LinePath.Instance != null)
        {
            LinePath.Instance.StopNavigation();
        }
        SetBtnStopNavigationState(false);
    }

    /// <summary>
    /// 关闭导航框
    /// </summary>
    void OnBtnBackClick()
    {
        navigationPanel.SetActive(false);
    }


    /// <summary>
    /// 显示导航选择框
    /// </summary>
    public void ShowNavigationPanel()
    {

        navigationPanel.SetActive(true);
        GenerateNavigationTargetButton();

    }

    /// <summary>
    /// 隐藏
    /// </summary>
    public void HideNavigationPanel()
    {
        // Unlike OnBtnBackClick, which only closes the panel, this also cancels any active
        // navigation.
        OnBtnStopNavigationClick();
        navigationPanel.SetActive(false);
    }

    /// <summary>
    /// 设置导航按钮状态
    /// </summary>
    /// <param name="state"></param>
    public void SetBtnNavigationState(bool state)
    {
        m_BtnNavigation.gameObject.SetActive(state);
    }

    /// <summary>
    /// 导航到指定目标
    /// </summary>
    public void SetNavigationTarget(Transform target, string targetName)
    {
        navigationTarget = target;
        // LinePath.Instance has to exist here, because it receives the destination.
        LinePath.Instance.SetLinePathDestination(target);
        SetBtnStopNavigationState(true);
        SetBtnStopNavigationText(targetName);
    }

    public void SetNavigationPanelState()
    {
        // activeInHierarchy is also false when a parent is inactive, and in that case the panel is
        // switched on.
        if (navigationPanel.activeInHierarchy)
        {
            navigationPanel.SetActive(false);
        }
        else
        {
            navigationPanel.SetActive(true);
        }
    }

    /// <summary>
    /// 设置停止导航按钮文字
    /// </summary>
    /// <param name="value"></param>
    public void SetBtnStopNavigationText(string value)
    {

        // Writes to the first Text found on the stop button or under it.
        btnStopNavigation.GetComponentInChildren<Text>().text = value;
    }

    /// <summary>
    /// 设置停止导航按钮状态
    /// </summary>
    /// <param name="visible"></param>
    public void SetBtnStopNavigationState(bool visible)
    {
        btnStopNavigation.gameObject.SetActive(visible);

    }

    /// <summary>
    /// 生成所有导航场景中的可导航按钮
    /// </summary>
    public void GenerateNavigationTargetButton()
    {
        // The first build is kept, so targets added to NavigationTargetsDict later do not appear
        // until DestroyButtons empties m_Buttons.
        if (m_Buttons.Count > 0)
        {
            return;
        }
        // Content height grows one screen-height step per 12 buttons, e.g. 13 targets give
        // 13/12+1 = 2 steps of 0.3296146 of the screen height.
        Vector2 size = new Vector2(connentRoot.sizeDelta.x, 0.3296146f * Screen.height * (NavigationTargets.NavigationTargetsDict.Values.Sum(targets => targets.Count) / 12 + 1));
        connentRoot.sizeDelta = size;
        //遍历所有导航场景中类型
        foreach (var typeCategory in NavigationTargets.NavigationTargetsDict)
        {
            //遍历该场景中类型下的所有可导航目标
            foreach (var item in typeCategory.Value)
            {
                //实例化一个导航按钮
                IsNavigationTarget isTarget = item.GetComponent<IsNavigationTarget>();
                string iTargetName = isTarget.targetName;
                // The clone copies the template's active state, so it is switched on explicitly.
                GameObject go = Instantiate(uITargetBtnPrefab, connentRoot);
                m_Buttons.Add(go);
                go.SetActive(true);
                go.name = "button " + iTargetName;
                NavigationTargetListButton btn = go.GetComponent<NavigationTargetListButton>();
                // Each button gets the name, the icon URL and the target transform it stands for.
                btn.SetText(iTargetName);
                btn.SetIcon(isTarget.textureURL);
                btn.SetTarget(item);
            }
        }

    }

    void DestroyButtons()
    {
        foreach (var btn in m_Buttons)
        {
            Destroy(btn);
        }
        // Emptying the list lets the next GenerateNavigationTargetButton build the buttons again.
        m_Buttons.Clear();
    }

    void ScrollToTop()
    {
        // In ScrollRect, (0, 1) is the top-left, so the list shows its first rows; this uses the
        // first ScrollRect found under this object.
        transform.GetComponentInChildren<ScrollRect>().normalizedPosition = new Vector2(0, 1);
    }

}
