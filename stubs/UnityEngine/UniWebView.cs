// Stand-in for the UniWebView plug-in: no browser; the view keeps the URL it loaded and its user
// agent, delivers a message the caller hands it, records the scripts it was asked to evaluate and
// runs their callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum UniWebViewTransitionEdge { None = 0, Top, Left, Bottom, Right }

public struct UniWebViewMessage
{
    public string RawMessage { get; }
    public string Scheme { get; }
    public string Path { get; }
    public Dictionary<string, string> Args { get; }
    public UniWebViewMessage(string path, Dictionary<string, string> args)
    {
        Path = path; Args = args ?? new Dictionary<string, string>(); Scheme = "uniwebview"; RawMessage = "uniwebview://" + path;
    }
}

public class UniWebViewNativeResultPayload
{
    public string identifier;
    public string resultCode;
    public string data;
}

public class UniWebViewLogger
{
    public enum Level { Verbose = 0, Debug = 10, Info = 20, Critical = 80, Off = 99 }
    public static UniWebViewLogger Instance { get; } = new UniWebViewLogger();
    public Level LogLevel { get; set; } = Level.Critical;
}

public class UniWebView : MonoBehaviour
{
    public delegate void MessageReceivedDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate void KeyCodeReceivedDelegate(UniWebView webView, int keyCode);
    public event MessageReceivedDelegate OnMessageReceived;
    public event KeyCodeReceivedDelegate OnKeyCodeReceived;

    string userAgent = "Mozilla/5.0 (Linux; Android 10) UniWebView";
    readonly HashSet<string> schemes = new HashSet<string> { "uniwebview" };

    public string Url { get; private set; }
    public bool Shown { get; private set; }
    public readonly List<string> EvaluatedScripts = new List<string>();
    public Color BackgroundColor { get; set; } = Color.white;
    public RectTransform ReferenceRectTransform { get; set; }
    public bool BackButtonEnabled { get; private set; } = true;
    public bool VerticalScrollBarEnabled { get; private set; } = true;
    public IEnumerable<string> UrlSchemes => schemes;

    public string GetUserAgent() => userAgent;
    public void SetUserAgent(string agent) { userAgent = agent; }
    public void SetBackButtonEnabled(bool enabled) { BackButtonEnabled = enabled; }
    public void SetVerticalScrollBarEnabled(bool enabled) { VerticalScrollBarEnabled = enabled; }
    public void Load(string url, bool skipEncoding = false, string readAccessURL = null) { Url = url; }
    public bool Show(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f, Action completionHandler = null)
    { Shown = true; completionHandler?.Invoke(); return true; }
    public bool Hide(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f, Action completionHandler = null)
    { Shown = false; completionHandler?.Invoke(); return true; }
    public void AddUrlScheme(string scheme) { schemes.Add(scheme); }
    public void RemoveUrlScheme(string scheme) { schemes.Remove(scheme); }

    public void EvaluateJavaScript(string jsString, Action<UniWebViewNativeResultPayload> completionHandler = null)
    {
        EvaluatedScripts.Add(jsString);
        completionHandler?.Invoke(new UniWebViewNativeResultPayload { resultCode = "0", data = "" });
    }

    /// <summary>What the page would send: raised as OnMessageReceived.</summary>
    public void DeliverMessage(UniWebViewMessage message) => OnMessageReceived?.Invoke(this, message);
    /// <summary>A key the device would send: raised as OnKeyCodeReceived.</summary>
    public void DeliverKeyCode(int keyCode) => OnKeyCodeReceived?.Invoke(this, keyCode);
}
