/*
 * Obtains an access token through a platform plugin, then posts a signed device and app profile to
 * a launch endpoint and reports the outcome through two UnityEvents. GetToken picks
 * AndroidGetToken, a direct plugin call, or IosGetToken, where native callbacks write the static
 * access_token while a coroutine waits on it. OfficialPostLogin takes such a token, fills the
 * shared profile for the current platform, serialises it with JsonUtility and sends it as a POST
 * body. Only HTTP 200 with "success" in the body invokes OnReqeustSucceed; every other outcome
 * invokes OnRequestFailed.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using UnityEngine.Events;
using System;
using UnityEngine.UI;
using System.Linq;
using SyneLio;
using UnityEngine.SceneManagement;
using AOT;

public class ARLoginRequest : ARSingleton_Des<ARLoginRequest>
{

    /// <summary>
    /// The platform fill methods mutate this in place and GenerationJson serialises it.
    /// sdk_version_code, ar_key and ar_type are never assigned in this class, so they keep their
    /// default value.
    /// </summary>
    private JsonData profile = new JsonData();


    private ErrorInfo errorinfo = new ErrorInfo();


    /// <summary>
    /// Static so the static native callbacks can write it. IosGetToken waits until it is non-empty,
    /// and nothing clears it, so a second iOS fetch returns the previous value at once.
    /// </summary>
    private static string access_token;


    [HideInInspector]
    //请求成功后执行的事件
    public UnityEvent OnReqeustSucceed = new UnityEvent();
    //请求失败后执行的事件
    [HideInInspector]
    public UnityEvent OnRequestFailed = new UnityEvent();




    //服务器URL
    private string url = "https://aip.baidubce.com/rpc/2.0/brain/v1/ar/launchar";



    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }


    private void iOSRequestData(string appid, string function)
    {
        // The timestamp is whole seconds from the 1970 epoch to UTC now plus eight hours. For
        // example, one day after the epoch in UTC gives 86400 + 28800 = 115200. The int cast
        // truncates any fractional second.
        TimeSpan now = new TimeSpan(DateTime.UtcNow.AddHours(8).Ticks);
        TimeSpan start = new TimeSpan(new DateTime(1970, 1, 1).Ticks);
        TimeSpan cha = now.Subtract(start).Duration();

        string timestamp = ((int)cha.TotalSeconds).ToString();

        string secretKey = "<SECRET_KEY>";


        // The sign is the lowercase hex MD5 of appid, secret and timestamp joined with no
        // separator; changing the order or the timestamp format changes the signature.
        string data = GetMD5Hash(appid + secretKey + timestamp);


        profile.os_type = "ios";
        profile.aip_app_id = appid;
        profile.sdk_version_name = "2.0";
        //打桩
        profile.sdk_type = "unity";


        //打桩
        profile.function_type = function;
        profile.device_id = SystemInfo.deviceModel;
        profile.user_id = "10101";
        profile.timestamp = timestamp;
        //设备以外情况会导致得到是空
        profile.os_version = SystemInfo.operatingSystem;
        profile.sign = data;
        profile.is_aip = "3";
    }

    /// <summary>
    /// Matches iOSRequestData field for field except os_type, so edits to one normally belong in
    /// both.
    /// </summary>
    private void AndriodRequestData(string appid, string function)
    {
        TimeSpan now = new TimeSpan(DateTime.UtcNow.AddHours(8).Ticks);
        TimeSpan start = new TimeSpan(new DateTime(1970, 1, 1).Ticks);
        TimeSpan cha = now.Subtract(start).Duration();
        string timestamp = ((int)cha.TotalSeconds).ToString();

        string secretKey = "<SECRET_KEY>";

        string data = GetMD5Hash(appid + secretKey + timestamp);

        profile.os_type = "android";
        profile.aip_app_id = appid;
        profile.sdk_version_name = "2.0";
        //打桩
        profile.sdk_type = "unity";


        //打桩
        profile.function_type = function;
        profile.device_id = SystemInfo.deviceModel;

        profile.user_id = "10101";
        profile.timestamp = timestamp;
        profile.os_version = SystemInfo.operatingSystem;
        profile.sign = data;
        profile.is_aip = "3";
    }

    /// <summary>
    /// Produces a 32-character lowercase hex string with two digits per byte; str starts null, and
    /// concatenating null with a string yields just that string.
    /// </summary>
    private string GetMD5Hash(string text)
    {
        System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
        byte[] data = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text));

        string str = null;
        for (int i = 0; i < data.Length; i++)
        {
            str = str + data[i].ToString("x2");
        }
        return str;

    }


    //获取Token
    public void GetToken(string APIKey, string secretKey, Action<string> call)
    {
        // On a platform that is neither Android nor iOS, neither branch runs and call is never
        // invoked.
        if (ARGlobalDefs.IsAndroidPlatform())
        {
            AndroidGetToken(call);
        }
        else if (ARGlobalDefs.IsIosPlatform())
        {
            StartCoroutine(IosGetToken(call));
        }
    }


    //发送请求
    public IEnumerator OfficialPostLogin(string token, string function, string appid, string APIKey, string secretKey)
    {
        if (string.IsNullOrEmpty(token))
        {
            OnRequestFailed.Invoke();
            yield break;
        }

        // Everything after the first hyphen is replaced by appid; for example, "abc-old-x" with
        // appid "42" becomes "abc-42".
        if (token.Contains('-'))
            token = token.Split('-')[0] + "-" + appid;

        // On any other platform the profile is not refilled, so whatever it already holds is sent.
        if (ARGlobalDefs.IsIosPlatform())
            iOSRequestData(appid, function);
        else if (ARGlobalDefs.IsAndroidPlatform())
            AndriodRequestData(appid, function);


        string json = null;



        //生成JSon


        json = GenerationJson();




        ARDebugBAR.Log("accesstoken received");

        ARDebugBAR.Log("json: " + json);
        //服务器URL


        string serverUrl = url + "?access_token=" + token;

        // Put is used to create the request with the JSON as its upload body, and the method is
        // switched to POST before sending.
        UnityWebRequest uwr = UnityWebRequest.Put(serverUrl, json);



        uwr.method = "POST";
        uwr.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded;charset=UTF-8");
        yield return uwr.SendWebRequest();



        // Only status 200 counts as a reply; for other codes errorinfo keeps its previous value.
        if (uwr.responseCode == 200)
        {
            string text = uwr.downloadHandler.text;

            // A plain substring match decides success. Any other body is parsed as ErrorInfo and
            // logged.
            if (text.Contains("success"))
            {
                OnReqeustSucceed.Invoke();
            }
            else
            {
                errorinfo = GetErrorInfoFromString(text);
                OnRequestFailed.Invoke();
            }

            ARDebugBAR.Log("text: " + text);
        }
        else
        {
            OnRequestFailed.Invoke();
            ARDebugBAR.Log("error: " + uwr.error);
        }
    }



    public void AndroidGetToken(Action<string> call)
    {
        // The plugin returns the token synchronously, so call runs before this method returns.
        access_token = ARPluginInterface.Instance.AndroidGetToken();
        call(access_token);
    }

    public IEnumerator IosGetToken(Action<string> call)
    {
        string licensePath = Application.streamingAssetsPath + "/iOS/aip.license";

        IosPlugins.InitPathDll(licensePath);
        IosPlugins.SetAuthHostDll("https://verify.baidubce.com");
        IosPlugins.GetTokenWithSuccessHandlerDll(GetSuccess, GetFail);


        // GetFail also stores a non-empty "error=..." string, so the wait ends on failure too, and
        // call receives that string instead of a token.
        yield return new WaitUntil(() => !string.IsNullOrEmpty(access_token));


        call(access_token);
    }

    public delegate void CallBackAIP(string info);

    /// <summary>
    /// The attribute lets AOT compilation emit an entry the native plugin can call; such callbacks
    /// must be static.
    /// </summary>
    [MonoPInvokeCallback(typeof(CallBackAIP))]
    private static void GetSuccess(string token)
    {
        access_token = token;
        return;
    }


    [MonoPInvokeCallback(typeof(CallBackAIP))]
    private static void GetFail(string error)
    {
        access_token = "error=" + error;
        Debug.Log("ios error: " + error);
    }

    //生成JSON
    private string GenerationJson()
    {
        string json = JsonUtility.ToJson(profile);

        return json;
    }


    // 解析
    private ErrorInfo GetErrorInfoFromString(string json)
    {
        ErrorInfo Info = JsonUtility.FromJson<ErrorInfo>(json);

        ARDebugBAR.Log("errorNum:" + Info.error_code + " errorMsg:" + Info.error_msg);

        return Info;
    }

    #region profile
    /// <summary>
    /// Field names become the JSON keys JsonUtility writes, so renaming a field changes the request
    /// body.
    /// </summary>
    public struct JsonData
    {

        public string sdk_version_name;
        public string sdk_version_code;
        public string sdk_type;
        public string os_type;
        public string device_id;
        public string function_type;
        public string os_version;
        public string user_id;
        public string aip_app_id;
        public string sign;
        public string timestamp;
        public string ar_key;
        public string ar_type;
        public string is_aip;
    }

    /// <summary>
    /// JsonUtility fills these by matching the response's key names; keys that do not match leave
    /// fields unset.
    /// </summary>
    public struct ErrorInfo
    {
        public string log_id;
        public string error_code;
        public string error_msg;
    }
    #endregion
}
