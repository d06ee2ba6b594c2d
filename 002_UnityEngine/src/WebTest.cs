/*
 * Test harness for the page bridge: it loads webURL into a UniWebView at start, loads any URL
 * typed into inputField, and adds a row to one scroll list for each message. h5ScrollRect receives
 * messages from the page and AndroidScrollRect receives data sent back from native code.
 * ShowStoreWeb builds a new view on every call with verbose UniWebView logging, and InitWeb
 * destroys the previous view first through Hide. Pressing Space logs the WebData JSON built from
 * the three inspector strings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WebTest : MonoBehaviour
{
    public string webURL = "https://webapp.galnedex.example/ardemo?shopId=780";


    public RectTransform targetRect;

    //uniwebview的webview
    public UniWebView webView;

    public InputField inputField;
    public Button btnEnter;
    public Button btnExit;

    public string method111;
    public string param111;
    public string hash111;



    public GameObject logPrefab;
    public ScrollRect h5ScrollRect;
    public ScrollRect AndroidScrollRect;


    void Awake()
    {

    }

    void Start()
    {


        btnEnter.onClick.AddListener(OnBtnEnterClick);
        btnExit.onClick.AddListener(OnBtnExitClick);

        inputField.text = webURL;

        // StartCoroutine runs ShowStoreWeb up to its first yield at once, so webView exists when
        // Start returns.
        InitWeb(webURL, true);


    }

    void OnBtnEnterClick()
    {
        if (!string.IsNullOrEmpty(inputField.text))
        {
            Debug.LogError("访问URL:" + inputField.text);
            // Reloads the current view rather than creating a new one.
            webView.Load(inputField.text, false);
        }
    }


    void OnEnable()
    {

    }



    void OnDisable()
    {
        ExitWeb(null);
    }

    // Update is called once per frame
    void Update()
    {
        // Example: method111 "a", param111 "b" and hash111 "c" log
        // {"methodName":"a","param":"b","hash":"c"}.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            WebData webdata = new WebData();
            webdata.methodName = method111;
            webdata.param = param111;
            webdata.hash = hash111;

            Debug.Log(JsonUtility.ToJson(webdata));
        }


    }



    /// <summary>
    /// 初始化web
    /// </summary>
    /// <param name="url">URL</param>
    /// <param name="isJump">是否为跳转后播放</param>
    public void InitWeb(string url, bool isJump, System.Action action = null)
    {

        // Hide runs its callback only after destroying the old view, so the two views never
        // overlap.
        if (webView != null)
        {
            StartCoroutine(Hide(() =>
            {
                StartCoroutine(ShowStoreWeb(url, isJump, action));
            }));
        }
        else
        {
            StartCoroutine(ShowStoreWeb(url, isJump, action));
        }
    }

    public void OnBtnExitClick()
    {

        // Asks Tools to cancel; the view is left as it is.
        Tools.Instance.UnityCancle();

    }

    public void ExitWeb(System.Action action)
    {
        if (webView == null)
        {
            return;
        }
    }


    /// <summary>
    /// 创建webview，并展示
    /// </summary>
    /// <returns></returns>
    public IEnumerator ShowStoreWeb(string url, bool isJump, System.Action action)
    {

        //创建WebView实例
        webView = this.gameObject.AddComponent<UniWebView>();


        // Sets the UniWebView logger to its most detailed level.
        UniWebViewLogger.Instance.LogLevel = UniWebViewLogger.Level.Verbose;

        string userAgent = webView.GetUserAgent() + " galnedex_app galnedex_unity";
        webView.SetUserAgent(userAgent);
        webView.BackgroundColor = Color.black;
        webView.SetBackButtonEnabled(false);
        webView.SetVerticalScrollBarEnabled(false);

        webView.ReferenceRectTransform = this.targetRect;
        // No OnKeyCodeReceived handler is attached here.
        webView.OnMessageReceived += ReceivedMessage;

        webView.Load(url, true);

        yield return new WaitForSeconds(0.5f);

        Show();

        yield return new WaitForSeconds(0.25f);

        if (action != null) action();

    }



    void ReceivedMessage(UniWebView webView, UniWebViewMessage message)
    {

        Debug.LogError("H5发送" + message.Path);

        if (message.Path == "webCallU3d")
        {
            WebData webdata = new WebData();
            // All three keys must be in Args, because the indexer throws on a missing one.
            webdata.methodName = message.Args["methodName"];
            webdata.param = message.Args["param"];
            webdata.hash = message.Args["hash"];
            string jsonData = JsonUtility.ToJson(webdata);
            Debug.LogError("Unity接收到H5消息：" + jsonData);
            // The JSON is shown in the page list before it is forwarded to native code.
            LogH5Data(jsonData);
            Tools.Instance.UnityCallNativeCommen(jsonData);

        }
    }



    /// <summary>
    /// native接收到消息后发送数据到H5端
    /// </summary>
    /// <param name="jsonData"></param>
    public void SendDataToWeb(string jsonData)
    {
        Debug.LogError("Unity接收到Native消息，并转发送消息到H5：" + jsonData);

        webView.EvaluateJavaScript("u3dCallWeb('" + EscapeForJs(jsonData) + "')", (payLoad) =>
        {
            Debug.LogError("Unity发送信息到H5完毕：" + payLoad.resultCode + " " + payLoad.data);

            // The row is added only when the completion callback fires, after the page's script
            // has run.
            LogAndroidData(jsonData);
        });


    }

    static string EscapeForJs(string value)
    {
        if (value == null)
        {
            return value;
        }
        // Backslashes go first so escapes added later are not doubled; a'b\c becomes a\'b\\c.
        return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r");
    }

    void LogH5Data(string data)
    {
        GameObject go = Instantiate(logPrefab, h5ScrollRect.content);
        go.SetActive(true);
        Vector2 size = h5ScrollRect.content.sizeDelta;
        // Height is row height times child count plus 5 per gap; Instantiate has already parented
        // the new row, so with 40-high rows the third row gives 40*3 + 2*5 = 130.
        h5ScrollRect.content.sizeDelta = new Vector2(size.x, go.GetComponent<RectTransform>().sizeDelta.y * h5ScrollRect.content.transform.childCount + (h5ScrollRect.content.transform.childCount - 1) * 5);
        go.GetComponentInChildren<Text>().text = data;
    }

    void LogAndroidData(string data)
    {
        GameObject go = Instantiate(logPrefab, AndroidScrollRect.content);
        go.SetActive(true);
        Vector2 size = AndroidScrollRect.content.sizeDelta;
        // Same sizing as the page list: rows plus 5 per gap.
        AndroidScrollRect.content.sizeDelta = new Vector2(size.x, go.GetComponent<RectTransform>().sizeDelta.y * AndroidScrollRect.content.transform.childCount+(AndroidScrollRect.content.transform.childCount-1)*5);
        go.GetComponentInChildren<Text>().text = data;
    }

    /// <summary>
    /// 显示webview
    /// </summary>
    public void Show()
    {
        if (null != webView)
        {
            webView.Show(false, UniWebViewTransitionEdge.Right, 0.25f);
        }
    }


    /// <summary>
    /// 隐藏webview
    /// </summary>
    /// <param name="action"></param>
    /// <returns></returns>
    public IEnumerator Hide(System.Action action = null)
    {
        if (webView != null)
        {
            webView.Hide(false, UniWebViewTransitionEdge.Left, 0.1f);
        }
        // Waits 0.121 s, a little longer than the 0.1 s hide animation, before removing the scheme
        // and destroying the view.
        yield return new WaitForSeconds(0.121f);
        webView.RemoveUrlScheme("https");
        yield return new WaitForSeconds(0.01f);
        Destroy(webView);
        webView = null;
        yield return new WaitForSeconds(0.02f);
        if (action != null)
        {
            action();
        }

    }



}
