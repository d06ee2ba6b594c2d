/*
 * Builds and coordinates the main screen UI. Init finds children under Canvas, attaches the panel
 * components, calls their Init methods and wires the bottom buttons. It also starts a loading bar
 * that Update advances over time; when the bar fills, the loading panel hides and the hand-scan
 * video with its scan tip appears half a second later. The remaining methods toggle buttons, the
 * signal icon and tip panels for the rest of the game, mostly reached through the static Instance
 * set in Awake.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIMgr : MonoBehaviour
{
    public static UIMgr Instance;

    /// <summary>
    /// Indexed by signal level; Init and ReFreshSignalIcon index it directly, so an index past the
    /// array's length throws.
    /// </summary>
    public Sprite[] signalIcons = new Sprite[4];

    public UIStore m_UIStore;
    public UITipsMgr m_UITipsMgr;
    public MiniGameMgr m_MiniGameMgr;
    public UINavigation m_UINavigation;
    public UITicket m_UITicket;
    public UIAdvertise m_UIAdvertise;

    public GameObject loadSliderPanel;

    public Image m_SignalImage;

    public Button m_BtnVideo;
    public Button m_BtnFlight;
    public Button m_BtnMiniGame;
    public Button m_BtnBack;
    public Button m_BtnNavigation;

    public GameObject m_HandScanVideo;

    GameObject m_SignalContent;


    /// <summary>
    /// Root of the main UI under Canvas/UIContent; most lookups in Init start from it and
    /// SetContentUIState toggles it.
    /// </summary>
    public Transform m_content;

    Slider m_loadSlider;

    /// <summary>
    /// Loading-bar state read by Update: whether it is animating, the Time.time it started, and the
    /// target at which Update stops advancing it.
    /// </summary>
    bool m_sliderLoad = false;
    float m_sliderLoadTime = 0f;
    float m_sliderLoadValue = 0f;

    public void Init()
    {
        m_content = transform.Find("Canvas").Find("UIContent");

        // Components are added at run time, so the scene only needs objects with these exact
        // names; a missing one makes Find return null and Init throws.
        m_MiniGameMgr = transform.Find("Canvas").Find("MiniGameMgr").gameObject.AddComponent<MiniGameMgr>();
        m_UIStore = m_content.Find("UIShop").gameObject.AddComponent<UIStore>();
        m_UITicket = m_content.Find("UITicket").gameObject.AddComponent<UITicket>();
        m_UIAdvertise = m_content.Find("UIAdvertise").gameObject.AddComponent<UIAdvertise>();
        m_UITipsMgr = transform.Find("Canvas").Find("UITipsMgr").gameObject.AddComponent<UITipsMgr>();
        m_UINavigation = m_content.Find("UINavigation").gameObject.AddComponent<UINavigation>();
        m_SignalImage = m_content.Find("SignalImage").GetComponent<Image>();

        Transform btnsRoot = m_content.Find("BtnsRoot");
        m_BtnVideo = btnsRoot.Find("BtnVideo").GetComponent<Button>();
        m_BtnFlight = btnsRoot.Find("BtnFlight").GetComponent<Button>();
        m_BtnMiniGame = btnsRoot.Find("BtnMiniGame").GetComponent<Button>();
        m_BtnBack = btnsRoot.Find("BtnBack").GetComponent<Button>();
        m_BtnNavigation = btnsRoot.Find("BtnNavigation").GetComponent<Button>();

        // The hand-scan video object sits under the tips manager, so this lookup needs m_UITipsMgr
        // to be set first.
        m_HandScanVideo = m_UITipsMgr.transform.Find("UIHandScanVideoTips").gameObject;

        loadSliderPanel = m_content.transform.Find("LoadSlider").gameObject;
        m_loadSlider = loadSliderPanel.GetComponentInChildren<Slider>();

        // The loading panel is shown here and hidden by Update once the slider reaches 1.
        loadSliderPanel.SetActive(true);
        // Child Init calls run only after every lookup above has filled its field.
        m_MiniGameMgr.Init();
        m_UIStore.Init();
        m_UITipsMgr.Init();

        m_UINavigation.Init();
        
        m_UITicket.Init();
        m_UIAdvertise.Init();

        m_BtnNavigation.onClick.AddListener(ShowNavigationPanel);
        m_BtnVideo.onClick.AddListener(OnBtnVideoClick);
        m_BtnFlight.onClick.AddListener(OnBtnFlightClick);
        m_BtnMiniGame.onClick.AddListener(OnBtnMiniGameClick);
        m_BtnBack.onClick.AddListener(OnBtnBackClick);
        m_BtnNavigation.onClick.AddListener(ShowNavigationPanel);

        // Starts at signal level 0, the same level GameUIPause resets to.
        m_SignalImage.sprite = signalIcons[0]; 

        // Starts the bar toward 0.5; see Update for how the value grows.
        SetSliderLoadValue(0.5f);

        // When running in a window, the top widgets shift down by 50 units.
        if (GameMgr.Instance.runAtWindow)
        {
            SetBarHeight(50f);
        }
    }

    /// <summary>
    /// Restarts the bar from 0 with a new target and the current time as its start; Update then
    /// uses a faster formula when the target is below 1.
    /// </summary>
    public void SetSliderLoadValue(float value)
    {
        m_sliderLoadValue = value;
        m_loadSlider.value = 0f;
        m_sliderLoad = true;
        m_sliderLoadTime = Time.time;
    }

    private void OnDestroy()
    {
        m_BtnNavigation.onClick.RemoveListener(ShowNavigationPanel);
        m_BtnVideo.onClick.RemoveListener(OnBtnVideoClick);
        m_BtnFlight.onClick.RemoveListener(OnBtnFlightClick);
        m_BtnMiniGame.onClick.RemoveListener(OnBtnMiniGameClick);
        m_BtnBack.onClick.RemoveListener(OnBtnBackClick);
        m_BtnNavigation.onClick.RemoveListener(ShowNavigationPanel);
    }

    void ShowNavigationPanel()
    {
        m_UINavigation.ShowNavigationPanel();
    }

    void HideNavigationPanel()
    {
        m_UINavigation.HideNavigationPanel();
    }

    void OnBtnBackClick()
    {
        Tools.Instance.UnityCancle();
    }

    /// <summary>
    /// Starts the game through the static MiniGameMgr.Instance rather than the m_MiniGameMgr field,
    /// then hides every tip panel that is active.
    /// </summary>
    public void OnBtnMiniGameClick()
    {
        StoreMgr.Instance.StoreLost();
        MiniGameMgr.Instance.GameBegin();
       
        m_UITipsMgr.SetAllTipsHide();
    }

    void OnBtnFlightClick()
    {
    }

    void OnBtnVideoClick()
    {
    }

    private void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (m_sliderLoad)
        {
            // With target 0.5 the bar grows at (t - start) / 2, reaching 0.5 about one second in;
            // once it passes the target this branch stops, and the bar waits until
            // SetSliderLoadValue raises the target.
            if(m_loadSlider.value <= m_sliderLoadValue)
            {
                if (m_sliderLoadValue >= 1f)
                {
                    // For a target of 1 or more, the first frame jumps the bar to 0.5 and it then
                    // gains a quarter per second, so it fills 2 seconds after the new start time.
                    m_loadSlider.value = 0.5f + (Time.time - m_sliderLoadTime) / 4f;
                }
                else
                {
                    m_loadSlider.value = (Time.time - m_sliderLoadTime) / 2f;
                }

                // Reaching 1 ends loading for good: the flag clears, the panel hides and the
                // hand-scan video shows after a 0.5-second delay.
                if (m_loadSlider.value >= 1f)
                {
                    m_sliderLoad = false;
                    loadSliderPanel.SetActive(false);
                    ShowHandScanVideo("请移动手机扫描四周，\n发现机场AR新体验！",0.5f);
                }
            }
        }
    }

    /// <summary>
    /// Shows or hides the main content UI (buttons, signal, panels).
    /// </summary>
    public void SetContentUIState(bool state)
    {
        m_content.gameObject.SetActive(state);
    }

    /// <summary>
    /// Hides the mini-game button and navigation panel, resets the shared signal index to 0, stops
    /// LinePath navigation only if its instance exists, and shows the level-0 icon.
    /// </summary>
    public void GameUIPause()
    {
        HideMiniGame();

        HideNavigationPanel();

        GameMgr.Instance.signalIndex = 0;
        if(LinePath.Instance != null)
            LinePath.Instance.StopNavigation();

        ReFreshSignalIcon(GameMgr.Instance.signalIndex);
        
    }

    public void SetBarHeight(float height)
    {
        // Subtracts from each widget's anchored y, so the shift accumulates: two calls with 50
        // move the widgets down by 100.
        m_SignalImage.GetComponent<RectTransform>().anchoredPosition -= Vector2.up * height;
        m_BtnBack.GetComponent<RectTransform>().anchoredPosition -= Vector2.up * height;
        m_BtnFlight.GetComponent<RectTransform>().anchoredPosition -= Vector2.up * height;
        m_BtnMiniGame.GetComponent<RectTransform>().anchoredPosition -= Vector2.up * height;
        m_BtnVideo.GetComponent<RectTransform>().anchoredPosition -= Vector2.up * height;
        m_BtnNavigation.GetComponent<RectTransform>().anchoredPosition -= Vector2.up * height;
    }

    public void ReFreshSignalIcon(int value)
    {
        m_SignalImage.sprite = signalIcons[value];
    }

    public void SetUIButtunState(bool state)
    {
        m_BtnBack.gameObject.SetActive(state);
        m_BtnFlight.gameObject.SetActive(state);
        m_BtnMiniGame.gameObject.SetActive(state);
        // The navigation button is toggled through UINavigation rather than directly.
        m_UINavigation.SetBtnNavigationState(state);
        m_BtnVideo.gameObject.SetActive(state);
    }

    /// <summary>
    /// Showing activates the scan tip object first so its coroutine can start; hiding only plays
    /// Hide and leaves the object active. A null content keeps the previous text, since SetContent
    /// ignores null.
    /// </summary>
    public void SetUIScanTipsState(bool visible, string content = null)
    {
        if (visible)
        {
            m_UITipsMgr.SetScanTipsState(visible);
            m_UITipsMgr.m_UIScanTips.Show(content);
        }
        else
        {
            m_UITipsMgr.m_UIScanTips.Hide();
        }
    }

    /// <summary>
    /// A coroutine, so it has to be started with StartCoroutine; it hides the scan tip after the
    /// delay.
    /// </summary>
    public IEnumerator HideScanTips(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        m_UITipsMgr.m_UIScanTips.Hide();
    }

    public void ShowHandScanVideo(string connet,float waitTime = 0f)
    {
        // activeSelf is checked at call time, but the object only changes after waitTime.
        if (!m_HandScanVideo.gameObject.activeSelf)
            StartCoroutine(SetHandScanVideoState(true, waitTime,connet));
    }

    public void HideHandScanVideo()
    {
        if (m_HandScanVideo.gameObject.activeSelf)
            StartCoroutine(SetHandScanVideoState(false, 0f, null));
    }

    /// <summary>
    /// Waits, then toggles the video object and mirrors it on the scan tip: showing passes the
    /// text, and hiding passes null.
    /// </summary>
    public IEnumerator SetHandScanVideoState(bool visible,float waitTime,string connet = null)
    {
        yield return new WaitForSeconds(waitTime);
        m_HandScanVideo.gameObject.SetActive(visible);
        if (visible)
        {
            SetUIScanTipsState(visible,connet);
        }
        else
        {
            SetUIScanTipsState(visible, null);
        }
    }

    public void ShowMiniGame()
    {
        m_BtnMiniGame.gameObject.SetActive(true);
    }

    public void HideMiniGame()
    {
        m_BtnMiniGame.gameObject.SetActive(false);
    }

    public void ShowUITicketPanel(TicketController ticketController)
    {
        m_UITicket.gameObject.SetActive(true);
        m_UITicket.SetContent(ticketController);
        m_UITicket.Show();
    }
}
