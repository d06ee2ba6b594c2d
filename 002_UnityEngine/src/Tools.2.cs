/*
 * Acts as the scene's single access point for talking to the Android host, calling the backend API
 * and loading remote textures and asset bundles. Native calls pass a command name and a string
 * payload to the current activity's UnityCallNative method. Each backend query wraps its request
 * with GameMgr's header in a RequestBaseDTO, posts it through PostUrl and hands the parsed
 * resultData to the caller. Textures are cached on disk under persistentDataPath and in texDic,
 * both keyed by URL. LoadGround creates the map and stores its ModleMapMgr, which pausing,
 * JumpNative and UnityCancle then hide.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using SyneLio;
using DG.Tweening;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Tools : MonoBehaviour
{
    /// <summary>
    /// Keeps the first texture loaded for each URL; later loads of the same URL are handed to their
    /// callback but never replace this entry.
    /// </summary>
    public Dictionary<string, Texture2D> texDic = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Set in Awake and ending in "/", so cache file paths are this folder plus the URL's hash
    /// code, for example ".../-12345" for a hash of -12345.
    /// </summary>
    string pathTexture;
    /// <summary>
    /// Set in Awake, so the last Tools to wake becomes the instance.
    /// </summary>
    public static Tools Instance;
    
    public Dictionary<string, GameObject> propDic = new Dictionary<string, GameObject>();
    /// <summary>
    /// Null until LoadGround succeeds; each later successful LoadGround overwrites it with the
    /// newest map.
    /// </summary>
    [HideInInspector] public ModleMapMgr modleMapMgr;
    //Windows状态下的平台接口地址
    public string windowHost = "http://192.168.1.119:17101";


    void Awake()
    {
        // Other scripts reach this object through Instance, so any of them that use it in their
        // own Awake depend on this one having run first.
        Instance = this;
        // Unity lets persistentDataPath be read from Awake on, not from a field initializer.
        pathTexture = Application.persistentDataPath + "/";

    }

    private void OnApplicationPause(bool pause)
    {
        // These first three steps run on both pause and resume, so coming back to the foreground
        // also hides the map on device, calls StoreLost and runs GameUIPause.
        if (!GameMgr.Instance.runAtWindow)
        {
            //暂停进入后台活着显示桌面
            if (modleMapMgr != null)
            {
                modleMapMgr.gameObject.SetActive(false);
            }
        }

        if (StoreMgr.Instance != null)
        {
            StoreMgr.Instance.StoreLost();
        }

        if (UIMgr.Instance != null)
        {
            UIMgr.Instance.GameUIPause();
        }

        // Unity passes true when the app goes to the background and false when it returns to the
        // foreground.
        if (pause)//进入后台
        {

            if (VPASControllerInterface.Instance != null)
            {
                VPASControllerInterface.Instance.PauseRequestVPASServer();
            }

            Debug.LogError("Unity--------pause");
        }
        else//进入前台
        {
            if (UIMgr.Instance != null)
            {
                // On return the user is shown a rescan hint, passing 0.5f along with the text.
                UIMgr.Instance.ShowHandScanVideo("信号丢失了，请重新扫描一下周边环境，扫描店铺更容易找回信号哦~", 0.5f);
            }

            if (VPASControllerInterface.Instance != null)
            {
                VPASControllerInterface.Instance.ResumeRequestVPASServer();
            }

            Debug.LogError("Unity--------Resume");
        }
    }

    private void OnApplicationQuit()
    {
        // Passing true also destroys objects already loaded from the bundles, not only the bundle
        // data.
        AssetBundle.UnloadAllAssetBundles(true);
        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();    //垃圾收集器线程完成执行，实现内存回收
        // The second collection picks up objects whose finalizers ran during
        // WaitForPendingFinalizers.
        GC.Collect();
        Debug.LogError("Unity---------Quit");
    }

    /// <summary>
    /// unity请求跳转原生页面
    /// </summary>
    /// <param name="action"></param>
    public void JumpNative(string pageName,string url,System.Action action = null)
    {
        // The native page receives the page name and URL as one JSON string.
        string data = JsonUtility.ToJson(new AREntity() { pageName = pageName,url = url});

        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

        // Expects LoadGround to have set modleMapMgr; the map is hidden before the native page
        // takes over.
        modleMapMgr.gameObject.SetActive(false);

        jo.Call("UnityCallNative", new object[2] { "jumpNative",data});
    }

    /// <summary>
    /// Unity请求原生环境 进入unity时调用
    /// </summary>
    public void UnityCallNativeEn(System.Action action = null)
    {
        // Only Android sends a message; on iOS and every other platform the switch does nothing.
        RuntimePlatform platform = Application.platform;
        switch (platform)
        {
            case RuntimePlatform.IPhonePlayer:
                break;
            //android平台
            case RuntimePlatform.Android:
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                jo.Call("UnityCallNative", new object[2] { "unityCallEn", "" });
                break;
        }

        Debug.LogError("Unity请求原生环境");
        // The callback runs right after the message is sent, on every platform, without waiting
        // for any reply.
        if (action != null)
        {
            action();
        }
    }

    public void UnityCallNativeBarHeight(System.Action action = null)
    {
        RuntimePlatform platform = Application.platform;
        switch (platform)
        {
            case RuntimePlatform.IPhonePlayer:
                break;
            //android平台
            case RuntimePlatform.Android:
                // Sends the bar-height request with an empty payload; only Android sends it.
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                jo.Call("UnityCallNative", new object[2] { "unityCallBarHeight", "" });
                break;
        }

        Debug.LogError("Unity请求BarHeight");
    }

    public void UnityCallNativeHeader(System.Action action = null)
    {
        // A null action makes the whole call do nothing, so nothing is sent to the native side.
        if (action != null)
        {
            // In the desktop window there is no native host, so the action runs at once with the
            // header already held by GameMgr.
            if (GameMgr.Instance.runAtWindow)
            {
                action();
            }
            else
            {
                // Builds the Unix epoch in local time, so the subtraction below gives local
                // milliseconds since the epoch.
                System.DateTime KStartTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1)); // 当地时区
                // The key is a random float in [-1, 1] followed by the millisecond count as text;
                // a float of 0.5 and 12345.6 ms give "0.512345.6".
                string hash = UnityEngine.Random.Range(-1f, 1f) + (System.DateTime.Now - KStartTime).TotalMilliseconds.ToString();
                // Dictionary.Add throws on a duplicate key, so a repeated hash stops this call
                // before the native request is sent.
                GameMgr.Instance.actionDic.Add(hash, action);
                Debug.LogError("Unity请求NativeHeader+hash:" + hash);
                // The hash is sent to the native side so the stored action can be found again by
                // that key.
                string data = JsonUtility.ToJson(new HeaderRequestData() { hash = hash });
                switch (Application.platform)
                {
                    // On iOS the action is stored in actionDic but no request is sent.
                    case RuntimePlatform.IPhonePlayer:
                        break;
                    //android平台
                    case RuntimePlatform.Android:
                        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                        jo.Call("UnityCallNative", new object[2] { "unityCallHeader", data });
                        break;

                }
            }
        }
    }

    /// <summary>
    /// Unity地图数据进入时，进入原生保存地图数据
    /// </summary>
    public void UnityArMapData()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                break;
            //android平台
            case RuntimePlatform.Android:
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                // Only Android is told to save the map data; the payload is empty.
                jo.Call("UnityCallNative", new object[2] { "unityArMapData", "" });
                break;

        }

        Debug.LogError("Unity请求Native进入AR的保存数据");
    }

    /// <summary>
    /// Unity向原生发送请求
    /// </summary>
    /// <param name="data"></param>
    public void UnityCallNativeCommen(string data)
    {
        Debug.LogError("Unity向Native发送消息：" + data);
        // No platform check is made here, unlike the other native calls; the message goes straight
        // to the Android activity.
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("UnityCallNative", new object[2] { "commenCallNative", data });
    }

    /// <summary>
    /// 退出Unity
    /// </summary>
    public void UnityCancle()
    {
        // DOTween keeps its runtime on a root object named "[DOTween]"; destroying it stops its
        // tweens before Unity is left.
        GameObject dotween = GameObject.Find("[DOTween]");
        if (dotween != null)
        {
            Destroy(dotween);
        }

        // Map is hidden and all bundle assets freed before telling the native host to close Unity.
        // Before the map has loaded there is none to hide.
        if (modleMapMgr != null)
        {
            modleMapMgr.gameObject.SetActive(false);
        }
        // The order is: hide the map, free bundle assets and memory, then tell the native host to
        // close Unity.
        AssetBundle.UnloadAllAssetBundles(true);
        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();    //垃圾收集器线程完成执行，实现内存回收
        GC.Collect();

        RuntimePlatform platform = Application.platform;
        switch (platform)
        {
            case RuntimePlatform.IPhonePlayer:
                break;
            //android平台
            case RuntimePlatform.Android:
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                jo.Call("UnityCallNative", new object[2] { "unityCancle", "" });
                break;
        }
    }


    /// <summary>
    /// 原生显示Toast
    /// </summary>
    /// <param name="message"></param>
    private void _ShowAndroidToastMessage(string message)
    {
        // Toasts are an Android widget, so other platforms return without showing anything.
        if (Application.platform != RuntimePlatform.Android)
            return;

        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        if (unityActivity != null)
        {
            AndroidJavaClass toastClass = new AndroidJavaClass("android.widget.Toast");
            // Android only lets a Toast be created on its UI thread, so the work is posted there
            // from Unity's thread.
            unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                // A duration of 0 is Android's Toast.LENGTH_SHORT.
                AndroidJavaObject toastObject = toastClass.CallStatic<AndroidJavaObject>("makeText", unityActivity, message, 0);
                toastObject.Call("show");
            }));
        }
    }

    #region 获取平台数据
    /// <summary>
    /// 根据机场三字码和楼层查询机场模型列表查询模型列表
    /// </summary>
    /// <param name="airportCode"></param>
    /// <param name="floor"></param>
    /// <param name="action"></param>
    public void QueryModelListByAirport(string airportCode, string floor, System.Action<ModelListByAirport> action = null)
    {
        // The airport code and floor go into the request body beside GameMgr's current header.
        QueryModelListByAirportRequest request = new QueryModelListByAirportRequest();
        request.airportCode = airportCode;
        request.floor = floor;
        string data = JsonUtility.ToJson(new RequestBaseDTO<QueryModelListByAirportRequest>() { header = GameMgr.Instance.header, request = request });
        // The callback only runs on a response; PostUrl retries network errors forever, so action
        // may be called much later or never.
        StartCoroutine(PostUrl(GalneDexConfig.queryModelListByAirportURL, data, (string responseJson) => {
            // Parses the whole envelope and passes only resultData on; the logged JSON below shows
            // the full response.
            ResultBaseDTO<ModelListByAirport> result = JsonUtility.FromJson<ResultBaseDTO<ModelListByAirport>>(responseJson);
            Debug.LogError("查询机场模型返回结果：" + responseJson);
            if (action != null)
            {
                action(result.resultData);
            }
        }));
    }

    /// <summary>
    /// 根据机场模型查询模型场景列表
    /// </summary>
    /// <param name="modelId"></param>
    /// <param name="action"></param>
    public void QuerySceneListByModel(int modelId, System.Action<SceneListByModel> action = null)
    {
        QuerySceneListByModelRequest request = new QuerySceneListByModelRequest();
        // The model id identifies the airport model whose scenes are listed.
        request.modelId = modelId;
        string data = JsonUtility.ToJson(new RequestBaseDTO<QuerySceneListByModelRequest>() { header = GameMgr.Instance.header, request = request });
        StartCoroutine(PostUrl(GalneDexConfig.querySceneListByModelURL, data, (string responseJson) => {
            ResultBaseDTO<SceneListByModel> result = JsonUtility.FromJson<ResultBaseDTO<SceneListByModel>>(responseJson);
            Debug.LogError("查询场景返回数据：" + responseJson);
            if (action != null)
            {
                action(result.resultData);
            }
        }));
    }

    /// <summary>
    /// 查询某个优惠券是否可用
    /// </summary>
    /// <param name="couponId"></param>
    /// <returns></returns>
    public void QueryCouponAvailable(int sceneId,int couponId,System.Action<CouponAvailable> action = null)
    {
        QueryCouponAvailableRequest request = new QueryCouponAvailableRequest();
        // Both the scene and the coupon id are sent, so availability is checked per scene.
        request.sceneId = sceneId;
        request.couponId = couponId;
        string data = JsonUtility.ToJson(new RequestBaseDTO<QueryCouponAvailableRequest>() { header = GameMgr.Instance.header, request = request });
        StartCoroutine(PostUrl(GalneDexConfig.queryCouponAvailable, data, (string responseJson) => {
            ResultBaseDTO<CouponAvailable> result = JsonUtility.FromJson<ResultBaseDTO<CouponAvailable>>(responseJson);
            Debug.LogError("查询优惠券是否可用返回数据" + responseJson);
            if (action != null)
            {
                action(result.resultData);
            }
        }));
    }

    /// <summary>
    /// 领取优惠券
    /// </summary>
    /// <param name="action"></param>
    public void GainCoupon(int sceneId,List<int> couponIds,System.Action<GainCoupon> action = null)
    {
        GainCouponRequest request = new GainCouponRequest();
        request.sceneId = sceneId;
        // All coupon ids are claimed in one request for the given scene.
        request.couponIds = couponIds;
        string data = JsonUtility.ToJson(new RequestBaseDTO<GainCouponRequest>() { header = GameMgr.Instance.header, request = request });
        // Logs the full request JSON, header included, before sending.
        Debug.LogError(data);
        StartCoroutine(PostUrl(GalneDexConfig.gainCouponURL, data, (string responseJson) => {
            ResultBaseDTO<GainCoupon> result = JsonUtility.FromJson<ResultBaseDTO<GainCoupon>>(responseJson);
            Debug.LogError("领券接口返回结果：" + responseJson);
            if (action != null)
            {
                action(result.resultData);
            }
        }));
    }

    /// <summary>
    /// 根据原生传来的唯一标识查询对应的StoreID
    /// </summary>
    /// <param name="storeController"></param>
    /// <param name="action"></param>
    public void QueryStoreId(StoreController storeController, System.Action<StoreController,QueryStoreID> action = null)
    {
        // The request is built only inside the header callback, so GameMgr.header is read after
        // the native side has had a chance to refresh it; in the desktop window it runs at once.
        UnityCallNativeHeader(() =>
        {
            QueryStoreIdRequest request = new QueryStoreIdRequest();
            // The store is looked up by its GameObject name.
            request.objectId = storeController.gameObject.name;
            string data = JsonUtility.ToJson(new RequestBaseDTO<QueryStoreIdRequest>() { header = GameMgr.Instance.header, request = request });
            StartCoroutine(PostUrl(GalneDexConfig.queryStoreIdURL, data, (string responseJson) => {
                ResultBaseDTO<QueryStoreID> result = JsonUtility.FromJson<ResultBaseDTO<QueryStoreID>>(responseJson);
                Debug.LogError("查询店铺ID返回结果" + responseJson);
                if (action != null)
                {
                    // The same StoreController is passed back, so a caller with several lookups in
                    // flight can tell which store each result belongs to.
                    action(storeController,result.resultData);
                }
            }));
        });

    }

    /// <summary>
    /// 根据StoreId查询店铺信息
    /// </summary>
    /// <param name="storeId"></param>
    /// <param name="action"></param>
    public void QueryStoreInfo(int storeId, System.Action<StoreInfo> action = null)
    {
        // Same flow as QueryStoreId: nothing is sent until the header callback runs.
        UnityCallNativeHeader(() =>
        {
            QueryStoreInfoRequest request = new QueryStoreInfoRequest();
            request.storeId = storeId;
            string data = JsonUtility.ToJson(new RequestBaseDTO<QueryStoreInfoRequest>() { header = GameMgr.Instance.header, request = request });
            StartCoroutine(PostUrl(GalneDexConfig.queryStoreInfoURL, data, (string responseJson) => {
                ResultBaseDTO<StoreInfo> result = JsonUtility.FromJson<ResultBaseDTO<StoreInfo>>(responseJson);
                Debug.LogError("查询店铺详情返回结果" + responseJson);
                if (action != null)
                {
                    action(result.resultData);
                }
            }));
        });

    }

    /// <summary>
    /// Unity网络请求接口
    /// </summary>
    /// <param name="url"></param>
    /// <param name="postData"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    public IEnumerator PostUrl(string url, string postData, System.Action<string> action = null)
    {
        // Keeps the URL without its host so a retry can add the host again instead of doubling it.
        string path = url;
        if (GameMgr.Instance.runAtWindow)
        {
            // The inspector's host is used only when running in the editor window; on device the host
            // and port come from GameMgr and the config.
            url = windowHost + url;
        }
        else
        {
            // On device the address is GameMgr's apiUrl, then the config's port text, then the
            // endpoint path.
            url = GameMgr.Instance.apiUrl + GalneDexConfig.PORT_17101 + url;
        }


        Debug.LogError("请求后台参数:" + url + "--" + postData);
        using (UnityWebRequest webRequest = new UnityWebRequest(url, "POST"))
        {
            // The JSON body is sent as raw UTF-8 bytes, and the header below marks it as JSON.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(postData);
            webRequest.uploadHandler = (UploadHandler)new UploadHandlerRaw(bytes);
            webRequest.downloadHandler = (DownloadHandler)new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");
            //发送请求
            yield return webRequest.SendWebRequest();
            //检查错误
            if (webRequest.isNetworkError)
            {
                Debug.LogError("后台接口访问出错" + url + "--" + webRequest.error);
                //如果是在Android平台上的，调用
                if (Application.platform == RuntimePlatform.Android)
                {
                    _ShowAndroidToastMessage(webRequest.error);
                }
                // Network errors retry a second later and without limit, showing a toast each time;
                // the retry takes the path as given, since url already carries the host prefix.
                yield return new WaitForSeconds(1);
                // The retry is a separate coroutine, so a caller that yielded on this PostUrl
                // resumes after the first failure, not when the retry succeeds.
                StartCoroutine(PostUrl(path, postData, action));
            }
            else//否则返回获得的数据
            {
                Debug.LogError("获取后台返回数据" + url + "--" + webRequest.downloadHandler.text);
                if (action != null)
                {
                    // action gets the raw response text; parsing is left to the caller.
                    action(webRequest.downloadHandler.text);
                }
            }
        }
    }
    
    /// <summary>
    /// 通用加载Texture
    /// </summary>
    /// <param name="url"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    public IEnumerator LoadTexture(string url, RawImage rawImage, System.Action<RawImage, Texture2D> action = null)
    {
        // url must not be null, since Trim is called on it; empty or blank URLs do nothing and
        // action is never called.
        if (!string.IsNullOrEmpty(url.Trim()))
        {
            // The cache file name is the URL's hash code, so only a URL that was downloaded and
            // re-encoded earlier finds a file here.
            if (!System.IO.File.Exists(pathTexture + url.GetHashCode()))
            {
                yield return LoadNetWorkTexture(url, rawImage, action);
            }
            else
            {
                yield return LoadLocalTexture(url, rawImage, action);
            }
        }
    }
    
    /// <summary>
    /// 加载本地文件
    /// </summary>
    /// <param name="url"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    IEnumerator LoadLocalTexture(string url, RawImage rawImage, System.Action<RawImage, Texture2D> action = null)
    {
        string relativepath = "file:///" + pathTexture + url.GetHashCode();
        WWW www = new WWW(relativepath);
        yield return www;
        if (string.IsNullOrEmpty(www.error) && www.isDone)
        {
            Texture2D tex2D = www.texture;
            Debug.LogError("本地缓存图片加载成功:" + url);
            // When the URL is already in texDic the stored texture stays and the new one is only
            // passed to action.
            if (!texDic.ContainsKey(url))
            {
                texDic.Add(url, tex2D);
            }
            if (action != null)
            {
                action(rawImage, tex2D);
            }
        }
        else
        {
            Debug.Log(www.error);
            // On a failed local read the image is downloaded again; this is started, not yielded,
            // so LoadTexture's caller resumes before the download ends.
            StartCoroutine(LoadNetWorkTexture(url, rawImage, action));
        }
    }
    
    /// <summary>
    /// 网络加载Texture
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    IEnumerator LoadNetWorkTexture(string url, RawImage rawImage, System.Action<RawImage, Texture2D> action = null)
    {
        // 创建UnityWebRequest对象
        using UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(url);
        // 创建DownloadHandlerTexture
        DownloadHandlerTexture downloadHandlerTexture = new DownloadHandlerTexture(true);
        // The asset-bundle request is given a texture download handler; passing true keeps the
        // texture readable, which EncodeToPNG and EncodeToJPG require.
        request.downloadHandler = downloadHandlerTexture;
        // 发送请求
        yield return request.SendWebRequest();
        // 请求完成
        if (request.isDone)
        {
            // 判断是否有错误
            if (!request.isNetworkError)
            {
                // 获取到返回的Texture
                Texture2D tex2D = downloadHandlerTexture.texture;
                byte[] pngDatas = null;
                // Only URLs ending in lowercase ".png" or ".jpg" are re-encoded and cached; any
                // other image still loads but is downloaded again on every LoadTexture call.
                if (url.EndsWith(".png"))
                {
                    pngDatas = tex2D.EncodeToPNG();
                }
                else if (url.EndsWith(".jpg"))
                {
                    pngDatas = tex2D.EncodeToJPG();
                }
                // 缓存目录不存在则创建
                if (!System.IO.Directory.Exists(pathTexture))
                {
                    // The cache folder is created on first use.
                    System.IO.Directory.CreateDirectory(pathTexture);
                }
                string filepath = pathTexture + url.GetHashCode();
                Debug.Log("---------" + filepath);
                if (pngDatas != null)
                {
                    // Writing under the hash name lets LoadTexture find this file on the next call
                    // for the same URL.
                    System.IO.File.WriteAllBytes(filepath, pngDatas);
                }
                Debug.LogError("网络图片加载成功:" + url);
                if (!texDic.ContainsKey(url))
                {
                    texDic.Add(url, tex2D);
                }
                if (action != null)
                {
                    action(rawImage, tex2D);
                }
            }
            else
            {
                Debug.Log(request.error);
                // Network failures retry a second later with no limit, and the caller waits.
                yield return new WaitForSeconds(1);
                // The retry is yielded rather than started, so the caller's coroutine waits until
                // a download succeeds.
                yield return LoadNetWorkTexture(url, rawImage, action);
            }
        }
    }

    /// <summary>
    /// 加载道具模型
    /// </summary>
    /// <param name="url"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    public IEnumerator LoadPropModle(string url, SceneListItem item, System.Action<GameObject, SceneListItem> action = null)
    {
        // An empty URL ends at once and action is never called.
        if (string.IsNullOrEmpty(url))
        {
            yield break;
        }

        Debug.LogError(url);
        using UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(url);
        yield return request.SendWebRequest();
        if (request.isDone)
        {
            if (!request.isNetworkError)
            {
                AssetBundle ab = DownloadHandlerAssetBundle.GetContent(request);
                if (ab == null)
                {
                    // A missing bundle is only logged; unlike a network error, it is not retried.
                    Debug.LogError("加载道具模型失败！");
                }
                else
                {
                    // The asset name is the bundle name's text after the first '/' up to the next
                    // '.', so "props/cup.unity3d" loads "cup"; a bundle name with no '/' throws
                    // here.
                    string abName = ab.name.Split('/')[1].Split('.')[0];
                    GameObject propGame = ab.LoadAsset(abName) as GameObject;
                    if (action != null)
                    {
                        action(propGame, item);
                    }
                    // Unload(false) frees the bundle but keeps the loaded prefab usable; it runs
                    // after action, so the caller has the prefab first.
                    ab.Unload(false);
                    Debug.LogError(abName + "成功读取");
                }
            }
            else
            {
                Debug.LogError("网络加载道具模型失败！");
                //失败后继续加载
                // Waits a second first, so an offline device does not retry every frame.
                yield return new WaitForSeconds(1);
                // Yielding the retry keeps the caller waiting until the model loads.
                yield return LoadPropModle(url, item, action);
            }
        }
    }

    /// <summary>
    /// //加载地图Bundle
    /// </summary>
    /// <returns></returns>
    public IEnumerator LoadGround(string url,System.Action action = null)
    {
        if (string.IsNullOrEmpty(url))
        {
            yield break;
        }
        using UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(url);
        yield return request.SendWebRequest();
        if (request.isDone)
        {
            if (!request.isNetworkError)
            {
                AssetBundle ab = DownloadHandlerAssetBundle.GetContent(request);
                if (ab == null)
                {
                    Debug.LogError("网络加载地图模型失败！" + url);
                }
                else
                {
                    // The map prefab must be named "ground" inside the bundle; each success
                    // instantiates a new copy.
                    GameObject go = GameObject.Instantiate(ab.LoadAsset("ground") as GameObject);
                    // The map is turned 180 degrees about the Z axis.
                    go.transform.rotation = Quaternion.Euler(0, 0, 180);
                    // The new ModleMapMgr is stored before action runs, so the callback and later
                    // pause, jump and quit handling can reach the map.
                    modleMapMgr = go.AddComponent<ModleMapMgr>();
                    modleMapMgr.Init();
                    ab.Unload(false);
                    Debug.LogError("地形成功读取"+ modleMapMgr.name);
                    if (action != null)
                    {
                        action();
                    }
                }
            }
            else
            {
                Debug.LogError("网络加载地图模型失败！");
                //失败后继续加载
                // Waits a second first, so an offline device does not retry every frame.
                yield return new WaitForSeconds(1);
                // The retry is a separate coroutine, so a caller that yielded on LoadGround
                // resumes after the first failure, and action runs later from the retry.
                StartCoroutine(LoadGround(url,action));
            }
        }
    }

    #endregion
}
