/*
 * Hosts a UniWebView inside targetRect, loads a page and passes messages between the page and
 * native code through Tools. InitWeb hides and destroys any existing view first; Hide nulls
 * webView before running its callback, so ShowStoreWeb then builds a fresh view. ShowStoreWeb
 * loads the URL, waits 0.5 s, slides the view in, waits 0.25 s and then calls the callback. A page
 * message with path webCallU3d is repacked as WebData JSON for
 * Tools.Instance.UnityCallNativeCommen, and SendDataToWeb passes native data back by calling the
 * page's u3dCallWeb function.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WebControllerMgr : MonoBehaviour
{

    public string webURL = "https://webapp.galnedex.example/ardemo?shopId=780";


    public RectTransform targetRect;

    //uniwebview的webview
    public UniWebView webView;



    void Awake()
    {

    }

    void Start()
    {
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



    }



    /// <summary>
    /// 初始化web
    /// </summary>
    /// <param name="url">URL</param>
    public void InitWeb(string url, System.Action action = null)
    {

        if (webView != null)
        {
            StartCoroutine(Hide(() =>
            {
                StartCoroutine(ShowStoreWeb(url, action));
            }));
        }
        else
        {
            StartCoroutine(ShowStoreWeb(url, action));
        }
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
    public IEnumerator ShowStoreWeb(string url, System.Action action)
    {

        // Setup runs only when there is no view; an existing view just loads the new URL.
        if (webView == null)
        {
            //创建WebView实例
            webView = this.gameObject.AddComponent<UniWebView>();


            // Appends two tokens to the default user agent before Load, so the page request
            // carries them.
            string userAgent = webView.GetUserAgent() + " galnedex_app galnedex_unity";
            webView.SetUserAgent(userAgent);
            webView.BackgroundColor = Color.black;
            webView.SetBackButtonEnabled(false);
            webView.SetVerticalScrollBarEnabled(false);

            // The view's frame follows targetRect.
            webView.ReferenceRectTransform = this.targetRect;
            // Every key code reported by the view leads to Tools.Instance.UnityCancle, whatever
            // the key.
            webView.OnKeyCodeReceived += GoBack;

            Debug.LogError("初始化WebView:");
            webView.OnMessageReceived += ReceivedMessage;
        }

        


        webView.Load(url, true);

        // The pauses are fixed delays and are not tied to the page finishing its load.
        yield return new WaitForSeconds(0.5f);

        Show();

        yield return new WaitForSeconds(0.25f);

        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// 返回键
    /// </summary>
    /// <param name="webView"></param>
    /// <param name="keyCode"></param>
    void GoBack(UniWebView webView, int keyCode)
    {
        Tools.Instance.UnityCancle();
    }

    /// <summary>
    /// 接收H5发送的消息
    /// </summary>
    /// <param name="webView"></param>
    /// <param name="message"></param>
    void ReceivedMessage(UniWebView webView, UniWebViewMessage message)
    {


        Debug.LogError("收到H5发送来的信息" + message.Path);

        foreach (var item in message.Args)
        {
            Debug.LogError("收到H5发送来的参数" + item.Key + item.Value);
        }

        if (message.Path == "webCallU3d")
        {
            WebData webdata = new WebData();
            // Args must contain all three keys, because the dictionary indexer throws on a missing
            // one.
            webdata.methodName = message.Args["methodName"];
            webdata.param = message.Args["param"];
            webdata.hash = message.Args["hash"];


            // Registers the https scheme on the view; Hide removes it before destroying the view.
            webView.AddUrlScheme("https");
            string jsonData = JsonUtility.ToJson(webdata);
            Tools.Instance.UnityCallNativeCommen(jsonData);

        }


    }

    /// <summary>
    /// native接收到消息后发送数据到H5端
    /// </summary>
    /// <param name="jsonData"></param>
    public void SendDataToWeb(string jsonData)
    {
        Debug.LogError("接收到Native消息，并发送数据给H5:"+ jsonData);

        // EscapeForJs keeps jsonData inside the single-quoted JavaScript string literal.
        webView.EvaluateJavaScript("u3dCallWeb('" + EscapeForJs(jsonData) + "')", (payLoad) =>
        {
            Debug.LogError("Unity发送信息到H5完毕：" + payLoad.resultCode+" "+payLoad.data);
        });


    }

    static string EscapeForJs(string value)
    {
        if (value == null)
        {
            return value;
        }
        // Backslashes are escaped first so the ones added for quotes and line breaks are not
        // doubled; for example a'b\c becomes a\'b\\c.
        return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r");
    }


    /// <summary>
    /// 显示webview
    /// </summary>
    public void Show()
    {
        if (null != webView)
        {
            // Slides in from the right over 0.25 s, the same time ShowStoreWeb waits afterwards.
            webView.Show(false, UniWebViewTransitionEdge.Right, 0.25f, () => { Debug.LogError("显示H5"); });
        }
    }

    /// <summary>
    /// 隐藏webview
    /// </summary>
    /// <param name="action"></param>
    /// <returns></returns>
    public IEnumerator Hide(System.Action action = null)
    {
        // With no view, nothing happens and the callback is not called, which is why InitWeb
        // checks webView itself.
        if (webView != null)
        {

            webView.RemoveUrlScheme("https");
            webView.Hide(false, UniWebViewTransitionEdge.Left, 0.1f);
            // Waits out the 0.1 s hide animation before destroying the component.
            yield return new WaitForSeconds(0.1f);
            Debug.LogError("隐藏H5");
            Destroy(webView);
            // Cleared before the callback so ShowStoreWeb creates a new view.
            webView = null;
            yield return new WaitForSeconds(0.02f);
            if (action != null)
            {
                action();
            }
        }




    }



}
