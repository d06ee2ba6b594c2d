/*
 * A singleton MonoBehaviour that sends commands to the Android host activity, posts JSON requests
 * to backend endpoints, and loads textures, prop bundles and the ground map from a per-platform
 * disk cache or the network. Awake sets Instance and localPath, and every load method builds its
 * file paths from localPath. Backend queries wrap a request with GameMgr.Instance.header, run
 * PostUrl as a coroutine, parse a ResultBaseDTO and pass resultData to the caller's callback. The
 * store queries first go through UnityCallNativeHeader. Loaded assets are kept in texDic and
 * modleDic keyed by URL, and loading a map replaces modleMapMgr, which JumpNative and UnityCancle
 * hide.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.Networking;
using System.Text;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class Utility : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently woken Utility, and null before any Awake runs.
    /// </summary>
    public static Utility Instance;//单例

    /// <summary>
    /// A directory prefix ending in a slash, because cache file names are appended to it directly.
    /// </summary>
    private string localPath;//本地缓存路径

    /// <summary>
    /// Keyed by the full URL, while the disk file is named only after the last path segment. Two
    /// URLs ending in the same file name therefore share one cached file but get separate entries
    /// here.
    /// </summary>
    public Dictionary<string, Texture2D> texDic = new Dictionary<string, Texture2D>();//纹理缓存
    /// <summary>
    /// Keyed by URL. It holds prop prefabs and the ground prefab as loaded assets, never scene
    /// instances.
    /// </summary>
    public Dictionary<string, GameObject> modleDic = new Dictionary<string, GameObject>();//模型预制件缓存

    //模型地图管理器
    public ModleMapMgr modleMapMgr;

    //Windows状态下的平台接口地址
    public string windowHost = "http://17101-test1.galnedex.example:17101";

    #region 开始环境相关流程
    //单例
    private void Awake()
    {
        Instance = this;
        // This default stays for any platform the switch does not list.
        localPath = Application.streamingAssetsPath + "/Cache/";
        //根据平台初始化本地缓存路径
        switch (Application.platform)
        {
            case RuntimePlatform.WindowsEditor:
                localPath = Application.streamingAssetsPath + "/Cache/";
                break;
            case RuntimePlatform.WindowsPlayer:
                localPath = Application.streamingAssetsPath + "/Cache/";
                break;
            case RuntimePlatform.Android:
                // Mobile builds write straight into persistentDataPath with no Cache subfolder,
                // since StreamingAssets is read-only inside an Android package.
                localPath = Application.persistentDataPath + "/";
                break;
            case RuntimePlatform.IPhonePlayer:
                localPath = Application.persistentDataPath + "/";
                break;
            case RuntimePlatform.OSXPlayer:
                localPath = Application.streamingAssetsPath + "/Cache/";
                break;
        }
    }
    //程序退出
    private void OnApplicationQuit()
    {
        // Passing true also destroys every object loaded from the bundles. The second GC.Collect
        // reclaims objects released by finalizers that ran during WaitForPendingFinalizers.
        AssetBundle.UnloadAllAssetBundles(true);
        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        Debug.LogError("Unity---------Quit");
    }

    //跳转到原生界面
    public void JumpNative(string pageName, string url, Action action = null)
    {
        // The page name and URL become the JSON payload sent to the host with the jumpNative
        // command.
        AREntity tData = new AREntity();
        tData.pageName = pageName;
        tData.url = url;
        //设置并依次发送消息给原生
        string json = JsonUtility.ToJson(tData);
        //跳原生逻辑
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        // Every message to the host goes through the activity's single UnityCallNative method as a
        // command name plus a string payload.
        AndroidJavaObject currentAct = jc.GetStatic<AndroidJavaObject>("currentActivity");
        // The map is hidden before the host is told to navigate away.
        modleMapMgr.gameObject.SetActive(false);
        currentAct.Call("UnityCallNative", new object[] { "jumpNative", json });
    }

    //Unity请求原生环境
    public void UnityCallNativeEn(Action action = null)
    {
        // Only Android sends the request. Other platforms just log and still run the callback.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                //跳原生逻辑
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentAct = jc.GetStatic<AndroidJavaObject>("currentActivity");
                currentAct.Call("UnityCallNative", new object[] { "unityCallEn", "" });
                break;
        }
        Debug.LogError("Unity请求原生环境");
        //隐藏当前环境
        if (action != null)
        {
            // The callback runs right after the request is sent, not when the host answers.
            action();
        }
    }

    //Unity请求BarHeight
    public void UnityCallNativeBarHeight(Action action = null)
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                //跳原生逻辑
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentAct = jc.GetStatic<AndroidJavaObject>("currentActivity");
                // This only sends the command; nothing in this method reads a reply.
                currentAct.Call("UnityCallNative", new object[] { "unityCallBarHeight", "" });
                break;
        }
        Debug.LogError("Unity请求BarHeight");
    }

    /// <summary>
    /// Unity请求Header
    /// </summary>
    /// <param name="action"></param>
    public void UnityCallNativeHeader(Action action = null)
    {
        // With no callback the method does nothing at all, and no request is sent.
        if (action != null)
        {
            // Without the host app, no header is requested and the callback runs at once with
            // whatever GameMgr.Instance.header already holds.
            if (GameMgr.Instance.runAtWindow)
            {
                action();
            }
            else
            {
                // startTime is the Unix epoch converted to local time, so the difference below is
                // in milliseconds since then.
                DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
                // The random float and the millisecond count are joined as text. For example,
                // -0.25 and 12345.6 give the key "-0.2512345.6". Dictionary.Add throws if the same
                // key is already present.
                string hash = UnityEngine.Random.Range(-1f, 1f) + (DateTime.Now - startTime).TotalMilliseconds.ToString();
                // The callback is stored under the key and not run here. It runs only when other
                // code takes it out of GameMgr.Instance.actionDic.
                GameMgr.Instance.actionDic.Add(hash, action);
                Debug.LogError("Unity请求NativeHeader+hash:" + hash);
                HeaderRequestData data = new HeaderRequestData();
                data.hash = hash;
                string json = JsonUtility.ToJson(data);
                switch (Application.platform)
                {
                    case RuntimePlatform.Android:
                        //跳原生逻辑
                        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        AndroidJavaObject currentAct = jc.GetStatic<AndroidJavaObject>("currentActivity");
                        // The payload carries the key inside a HeaderRequestData object, so
                        // whatever answers can name the callback it belongs to.
                        currentAct.Call("UnityCallNative", new object[] { "unityCallHeader", json });
                        break;
                }
            }
        }
    }

    //Native进入Unity读取超市排序数据
    public void UnityArMapData()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                //跳原生逻辑
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentAct = jc.GetStatic<AndroidJavaObject>("currentActivity");
                // This only sends the request to the host; nothing here receives the data.
                currentAct.Call("UnityCallNative", new object[] { "unityArMapData", "" });
                break;
        }
        Debug.LogError("Unity请求Native进入AR的保存数据");
    }

    //Unity发送消息给当前Native界面
    public void UnityCallNativeCommen(string data)
    {
        Debug.LogError("Unity向Native发送消息：" + data);
        // There is no platform switch here, so the Android bridge classes are called whenever this
        // method runs.
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentAct = jc.GetStatic<AndroidJavaObject>("currentActivity");
        currentAct.Call("UnityCallNative", new object[] { "commenCallNative", data });
    }

    //Unity隐藏环境
    public void UnityCancle()
    {
        //销毁DoTween
        GameObject doTween = GameObject.Find("[DOTween]");
        // Find returns null when no object has that name, hence the check before Destroy.
        if (doTween != null)
        {
            Destroy(doTween);
        }
        // Before the map has loaded there is none to hide.
        if (modleMapMgr != null)
        {
            // The map object is only deactivated, and modleMapMgr still points at it.
            modleMapMgr.gameObject.SetActive(false);
        }
        //隐藏当前环境
        AssetBundle.UnloadAllAssetBundles(true);
        // The cached prefabs were destroyed with their bundles, so they are loaded anew.
        modleDic.Clear();
        // Unused assets and managed memory are freed after the bundles are unloaded, so the
        // objects those bundles released can be reclaimed.
        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                //跳原生逻辑
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentAct = jc.GetStatic<AndroidJavaObject>("currentActivity");
                // The host is told only after Unity has released its resources.
                currentAct.Call("UnityCallNative", new object[] { "unityCancle", "" });
                break;
        }
    }

    //展示消息
    private void _ShowAndroidToastMessage(string message)
    {
        // Toasts exist only on Android, so other platforms return silently.
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        if (unityActivity != null)
        {
            AndroidJavaClass toastClass = new AndroidJavaClass("android.widget.Toast");
            // Android views may only be touched on the UI thread, so the toast is posted through
            // runOnUiThread.
            unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                // The last argument, 0, is Toast.LENGTH_SHORT.
                AndroidJavaObject toastObject = toastClass.CallStatic<AndroidJavaObject>(
                "makeText", unityActivity, message, 0);
                toastObject.Call("show");
            }));
        }
    }
    #endregion

    #region 调取后台接口

    //查询机场地图信息
    public void QueryModelListByAirport(string airportCode, string floor, Action<ModelListByAirport> action = null)
    {
        // Every backend query follows the same path: fill a request, wrap it with the header, post
        // it through PostUrl, parse the reply and hand resultData to the callback.
        QueryModelListByAirportRequest request = new QueryModelListByAirportRequest();
        request.airportCode = airportCode;
        request.floor = floor;
        // The header is read now, at call time. The store queries below read it inside the
        // UnityCallNativeHeader callback instead.
        string data = JsonUtility.ToJson(new RequestBaseDTO<QueryModelListByAirportRequest>() { header = GameMgr.Instance.header, request = request });
        StartCoroutine(PostUrl(GalneDexConfig.queryModelListByAirportURL, data, (responseJson) =>
        {
            // PostUrl calls this only when the request had no network error, so an HTTP error body
            // also arrives here to be parsed.
            ResultBaseDTO<ModelListByAirport> result = JsonUtility.FromJson<ResultBaseDTO<ModelListByAirport>>(responseJson);
            Debug.LogError("查询机场模型返回结果：" + responseJson);
            if (action != null)
            {
                action(result.resultData);
            }
        }));
    }

    //查询场景
    public void QuerySceneListByModel(int modelId, Action<SceneListByModel> action = null)
    {
        QuerySceneListByModelRequest request = new QuerySceneListByModelRequest();
        request.modelId = modelId;
        string data = JsonUtility.ToJson(new RequestBaseDTO<QuerySceneListByModelRequest>() { header = GameMgr.Instance.header, request = request });
        StartCoroutine(PostUrl(GalneDexConfig.querySceneListByModelURL, data, (responseJson) =>
        {
            ResultBaseDTO<SceneListByModel> result = JsonUtility.FromJson<ResultBaseDTO<SceneListByModel>>(responseJson);
            Debug.LogError("查询场景返回数据：" + responseJson);
            if (action != null)
            {
                action(result.resultData);
            }
        }));
    }

    //查询优惠券详细信息
    public void QueryCouponInfo(int couponId, Action<Coupon> action = null)
    {
        QueryCouponInfoRequest request = new QueryCouponInfoRequest();
        request.couponId = couponId;
        // The coupon ID travels in the JSON request body; the endpoint comes from the config URLs
        // like the others.
        string data = JsonUtility.ToJson(new RequestBaseDTO<QueryCouponInfoRequest>() { header = GameMgr.Instance.header, request = request });
        StartCoroutine(PostUrl(GalneDexConfig.queryCouponInfoURL, data, (responseJson) =>
        {
            ResultBaseDTO<Coupon> result = JsonUtility.FromJson<ResultBaseDTO<Coupon>>(responseJson);
            Debug.LogError("查询优惠券信息" + responseJson);
            // A coupon queried again replaces its entry.
            GameMgr.Instance.couponDic[result.resultData.couponId] = result.resultData;
            if (action != null)
            {
                action(result.resultData);
            }
        }));
    }

    //查询优惠券是否可用
    public void QueryCouponAvailable(int sceneId, int couponId, Action<CouponAvailable> action = null)
    {
        QueryCouponAvailableRequest request = new QueryCouponAvailableRequest();
        request.sceneId = sceneId;
        request.couponId = couponId;
        string data = JsonUtility.ToJson(new RequestBaseDTO<QueryCouponAvailableRequest>() { header = GameMgr.Instance.header, request = request });
        StartCoroutine(PostUrl(GalneDexConfig.queryCouponAvailable, data, (responseJson) =>
        {
            ResultBaseDTO<CouponAvailable> result = JsonUtility.FromJson<ResultBaseDTO<CouponAvailable>>(responseJson);
            Debug.LogError("查询优惠券是否可用返回数据" + responseJson);
            if (action != null)
            {
                action(result.resultData);
            }
        }));
    }

    //领取优惠券
    public void GainCoupon(int sceneId, List<int> couponIds, Action<GainCoupon> action = null)
    {
        GainCouponRequest request = new GainCouponRequest();
        request.sceneId = sceneId;
        // JsonUtility writes the List<int> as a JSON array inside the request.
        request.couponIds = couponIds;
        string data = JsonUtility.ToJson(new RequestBaseDTO<GainCouponRequest>() { header = GameMgr.Instance.header, request = request });
        Debug.LogError(data);
        StartCoroutine(PostUrl(GalneDexConfig.gainCouponURL, data, (responseJson) =>
        {
            ResultBaseDTO<GainCoupon> result = JsonUtility.FromJson<ResultBaseDTO<GainCoupon>>(responseJson);
            Debug.LogError("领券接口返回结果：" + responseJson);
            if (action != null)
            {
                action(result.resultData);
            }
        }));
    }

    //查询storeID
    public void QueryStoreId(StoreController storeController, Action<StoreController, QueryStoreID> action = null)
    {
        // The request is built inside the header callback, so it uses the header as it stands when
        // that callback runs. In Windows mode that happens immediately.
        UnityCallNativeHeader(() =>
        {
            QueryStoreIdRequest request = new QueryStoreIdRequest();
            // The store is identified by the name of its GameObject, sent as objectId.
            request.objectId = storeController.gameObject.name;
            string data = JsonUtility.ToJson(new RequestBaseDTO<QueryStoreIdRequest>() { header = GameMgr.Instance.header, request = request });
            StartCoroutine(PostUrl(GalneDexConfig.queryStoreIdURL, data, (responseJson) =>
            {
                ResultBaseDTO<QueryStoreID> result = JsonUtility.FromJson<ResultBaseDTO<QueryStoreID>>(responseJson);
                Debug.LogError("查询店铺ID返回结果" + responseJson);
                if (action != null)
                {
                    // The same StoreController is passed back so the caller can tell which store
                    // this reply belongs to.
                    action(storeController, result.resultData);
                }
            }));
        });
    }

    //查询店铺详情
    public void QueryStoreInfo(int storeId, Action<StoreInfo> action = null)
    {
        // Like QueryStoreId, this waits for the header step before building and posting the
        // request.
        UnityCallNativeHeader(() =>
        {
            QueryStoreInfoRequest request = new QueryStoreInfoRequest();
            request.storeId = storeId;
            string data = JsonUtility.ToJson(new RequestBaseDTO<QueryStoreInfoRequest>() { header = GameMgr.Instance.header, request = request });
            StartCoroutine(PostUrl(GalneDexConfig.queryStoreInfoURL, data, (responseJson) =>
            {
                ResultBaseDTO<StoreInfo> result = JsonUtility.FromJson<ResultBaseDTO<StoreInfo>>(responseJson);
                Debug.LogError("查询店铺详情返回结果" + responseJson);
                if (action != null)
                {
                    action(result.resultData);
                }
            }));
        });
    }
    #endregion

    #region 一系列的驱动函数
    //Post请求
    public IEnumerator PostUrl(string url, string postData, Action<string> action = null)
    {
        // In Windows mode, a path without "http:" gets windowHost prepended. Every other case gets
        // apiUrl plus the port prepended. For example, "/x" becomes windowHost + "/x" on Windows
        // and apiUrl + PORT_17101 + "/x" otherwise.
        if (GameMgr.Instance.runAtWindow && !url.Contains("http:"))
        {
            url = windowHost + url;
        }
        else
        {
            url = GameMgr.Instance.apiUrl + GalneDexConfig.PORT_17101 + url;
        }
        Debug.LogError("请求后台参数:" + url + "--" + postData);
        // The using block disposes the request and its handlers when the block ends.
        using (UnityWebRequest webRequest = new UnityWebRequest(url, "POST"))
        {
            // The body is sent as raw UTF-8 JSON, and the buffer handler makes the reply readable
            // as text.
            byte[] pData = Encoding.UTF8.GetBytes(postData);
            webRequest.uploadHandler = new UploadHandlerRaw(pData);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");
            yield return webRequest.SendWebRequest();
            // Only transport failures count as errors here. HTTP error statuses take the success
            // path and reach the callback.
            if (webRequest.isNetworkError)
            {
                Debug.LogError("后台接口访问出错" + url + "--" + webRequest.error);
                // On a network error the callback never runs, so callers get no reply at all.
                // Android users see a toast with the error text.
                switch (Application.platform)
                {
                    case RuntimePlatform.Android:
                        _ShowAndroidToastMessage(webRequest.error);
                        break;
                }
            }
            else
            {
                Debug.LogError("获取后台返回数据" + url + "--" + webRequest.downloadHandler.text);
                if (action != null)
                {
                    action(webRequest.downloadHandler.text);
                }
            }
        }
    }
    #endregion

    #region 纹理下载
    private string GetNameByUrl(string value)
    {
        // This returns the text after the last '/'. For example, "a/b/c.png" gives "c.png", and a
        // string with no '/' comes back whole.
        string[] strs = value.Split('/');
        return strs[strs.Length - 1];
    }

    //下载读取纹理
    public IEnumerator LoadTexture(string url, RawImage rawImage = null, Action<RawImage, Texture2D> action = null)
    {
        //获取纹理名字
        string name = GetNameByUrl(url);
        // A blank or whitespace-only URL does nothing, and no callback runs.
        if (!string.IsNullOrEmpty(url.Trim()))
        {
            // The disk check uses the file name only. A cached file is used as long as it exists,
            // whatever the network copy now holds.
            if (!File.Exists(localPath + name))
            {
                // Yielding the nested coroutine makes this one wait for the download, including
                // all of its retries.
                yield return LoadNetWorkTexture(url, rawImage, action);
            }
            else
            {
                LoadLocalTexture(url, rawImage, action);
            }
        }
    }

    //加载本地纹理
    private void LoadLocalTexture(string url, RawImage rawImage = null, Action<RawImage, Texture2D> action = null)
    {
        Texture2D texture;
        string name = GetNameByUrl(url);
        // A URL loaded before returns the same Texture2D object without touching the disk.
        if (texDic.ContainsKey(url))
        {
            texture = texDic[url];
            if (action != null)
            {
                action(rawImage, texture);//action携带两个参数：RawImage，Texture2D
            }
            return;
        }
        else
        {
            //从本地加载纹理
            texture = LoadTexture2DByIO(localPath + name);
            if (!texDic.ContainsKey(url))
            {
                texDic.Add(url, texture);
            }
            if (action != null)
            {
                action(rawImage, texture);
            }
        }
    }

    public static Texture2D LoadTexture2DByIO(string _url)
    {
        // FileMode.Open throws if the file does not exist, so callers check File.Exists first.
        FileStream fileStream = new FileStream(_url, FileMode.Open, FileAccess.Read);
        fileStream.Seek(0, SeekOrigin.Begin);
        byte[] bytes = new byte[fileStream.Length];
        fileStream.Read(bytes, 0, (int)fileStream.Length);
        fileStream.Close();
        fileStream.Dispose();
        // LoadImage replaces the texture's size and format with those of the decoded PNG or JPG
        // data.
        Texture2D texture2D = new Texture2D(1, 1);
        texture2D.LoadImage(bytes);
        return texture2D;
    }

    //加载网络纹理
    private IEnumerator LoadNetWorkTexture(string url, RawImage rawImage = null, Action<RawImage, Texture2D> action = null)
    {
        Debug.LogError(url);
        //获取纹理名字
        string texName = GetNameByUrl(url);
        //创建下载工具
        using UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(url);
        // Passing true keeps the texture readable, which the EncodeToPNG and EncodeToJPG calls
        // below require.
        DownloadHandlerTexture downloadHandlerTexture = new DownloadHandlerTexture(true);
        request.downloadHandler = downloadHandlerTexture;

        yield return request.SendWebRequest();

        if (request.isDone)
        {
            if (!request.isNetworkError)
            {
                //从下载工具中获取下载好的图片
                Texture2D tex = downloadHandlerTexture.texture;

                //通过encode方法将图片转换成字节
                byte[] bytes = null;
                // Only .png and .jpg are re-encoded and cached. Any other extension leaves bytes
                // null and nothing is written.
                if (url.EndsWith(".png"))
                {
                    // The cached file is re-encoded from the decoded texture, so it is not
                    // byte-for-byte the downloaded file.
                    bytes = tex.EncodeToPNG();
                }
                else if (url.EndsWith(".jpg"))
                {
                    bytes = tex.EncodeToJPG();
                }

                //如果本地路径不存在，直接创建
                if (!Directory.Exists(localPath))
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(localPath);
                }

                //将这个图片保存在本地
                string path = localPath + texName;
                Debug.Log("---------" + path);
                if (bytes != null)
                {
                    // The file is written under the URL's last segment, which is the name
                    // LoadTexture checks on later calls.
                    File.WriteAllBytes(path, bytes);
                }

                Debug.LogError("网络图片加载成功:" + url);
                if (!texDic.ContainsKey(url))
                {
                    // Once the texture is in texDic, later LoadLocalTexture calls for this URL
                    // skip the disk read.
                    texDic.Add(url, tex);
                }
                //回调传递值
                if (action != null)
                {
                    action(rawImage, tex);//action携带两个参数：RawImage，Texture2D
                }
            }
            else
            {
                Debug.Log(request.error);
                // Retries a second later, with no limit, while the network error persists.
                yield return new WaitForSeconds(1);
                // Each retry nests one more coroutine, and the chain unwinds only when an attempt
                // gets through without a network error.
                yield return LoadNetWorkTexture(url, rawImage, action);
            }
        }
    }
    #endregion

    #region 道具下载

    /// <summary>
    /// Entry point for prop bundles. The presence of a cache file decides between loading from disk
    /// and downloading, and a blank URL does nothing.
    /// </summary>
    public IEnumerator LoadPropModle(string url, SceneListItem item, Action<GameObject, SceneListItem> action = null)
    {
        if (!string.IsNullOrEmpty(url.Trim()))
        {
            // Bundles are cached under the decimal form of url.GetHashCode() with no extension.
            // For example, a hash of -1234567 gives the file "-1234567" in localPath.
            if (!File.Exists(localPath + url.GetHashCode()))
            {
                yield return LoadNetWorkProp(url, item, action);
            }
            else
            {
                LoadLocalProp(url, item, action);
            }
        }
    }

    //本地道具导入
    private void LoadLocalProp(string url, SceneListItem item, Action<GameObject, SceneListItem> action = null)
    {
        GameObject propModle;
        // Callers receive the shared prefab asset from modleDic, not an instance.
        if (modleDic.ContainsKey(url))
        {
            propModle = modleDic[url];
            Debug.LogError("本地Dic缓存道具加载成功:" + propModle.name);
            if (action != null)
            {
                action(propModle, item);
            }
            return;
        }
        else
        {
            //从本地加载道具资源
            AssetBundle prop = AssetBundle.LoadFromFile(localPath + url.GetHashCode());
            // Only the first asset name in the bundle is used. Reading .asset straight away makes
            // the async load finish synchronously. The bundle stays loaded, which keeps the prefab
            // alive until every bundle is unloaded.
            propModle = prop.LoadAssetAsync<GameObject>(prop.GetAllAssetNames()[0]).asset as GameObject;
            Debug.LogError("本地缓存道具加载成功:" + propModle.name);
            if (!modleDic.ContainsKey(url))
            {
                modleDic.Add(url, propModle);
            }
            if (action != null)
            {
                action(propModle, item);
            }
        }
    }

    //网络道具导入
    private IEnumerator LoadNetWorkProp(string url, SceneListItem item, Action<GameObject, SceneListItem> action = null)
    {
        if (string.IsNullOrEmpty(url))
        {
            yield return null;
        }
        // Directory.Delete without the recursive flag removes only an empty directory at the cache
        // path.
        if (Directory.Exists(localPath + url.GetHashCode()))
        {
            Directory.Delete(localPath + url.GetHashCode());
        }

        Debug.LogError(url);
        using UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.isDone)
        {
            if (!request.isNetworkError)
            {
                byte[] pABytes = request.downloadHandler.data;
                // The downloaded bundle goes to the same hash-named path that LoadPropModle
                // checks, so the next call can load it from disk.
                FileStream pFS = new FileStream(localPath + url.GetHashCode(), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                pFS.Write(pABytes, 0, pABytes.Length);
                AssetBundle prop = AssetBundle.LoadFromStream(pFS);
                string modelName = prop.GetAllAssetNames()[0];
                GameObject propModle = prop.LoadAssetAsync<GameObject>(modelName).asset as GameObject;

                if (!modleDic.ContainsKey(url))
                {
                    modleDic.Add(url, propModle);
                }

                if (action != null)
                {
                    action(propModle, item);
                }
                // Unload(false) releases the bundle but keeps the loaded prefab, which is already
                // in modleDic and has been passed to the callback.
                prop.Unload(false);

                Debug.LogError("网络道具加载成功:" + propModle.name);
                // The stream is closed only after the bundle is unloaded, because a bundle from
                // LoadFromStream reads from its stream while loaded.
                pFS.Dispose();
            }
            else
            {
                Debug.LogError("网络加载道具模型失败！");
                // Retries a second later with no limit; the caller's yield waits for the retry.
                yield return new WaitForSeconds(1);
                yield return LoadNetWorkProp(url, item, action);
            }
        }
    }
    #endregion

    #region 地图下载

    //加载地图
    public IEnumerator LoadGround(string url, Action action = null)
    {
        // This works like the prop loader, except every path instantiates the asset named "Ground"
        // and stores a new ModleMapMgr in modleMapMgr.
        if (!string.IsNullOrEmpty(url.Trim()))
        {
            if (!File.Exists(localPath + url.GetHashCode()))
            {
                yield return LoadNetWorkGround(url, action);
            }
            else
            {
                LoadLocalGround(url, action);
            }
        }
    }

    //从本地加载地图
    private void LoadLocalGround(string url, Action action = null)
    {
        if (modleDic.ContainsKey(url))
        {
            // Each call instantiates the cached prefab again, which creates another map object and
            // overwrites the previous modleMapMgr reference.
            GameObject tGroundObj = Instantiate(modleDic[url]);
            // Maps are turned 180° about Z, from cache as when freshly downloaded.
            tGroundObj.transform.rotation = Quaternion.Euler(0, 0, 180);
            modleMapMgr = tGroundObj.AddComponent<ModleMapMgr>();
            // Init runs right after AddComponent, in the same frame and before the caller's
            // callback.
            modleMapMgr.Init();
            Debug.LogError("本地缓存地形成功读取" + modleMapMgr.name);
            if (action != null)
            {
                action();
            }
            return;
        }
        else
        {
            //从本地加载道具资源
            AssetBundle prop = AssetBundle.LoadFromFile(localPath + url.GetHashCode());

            // The bundle must contain an asset named Ground, and any other assets in it are
            // ignored.
            GameObject tObj = prop.LoadAssetAsync<GameObject>("Ground").asset as GameObject;
            GameObject tGroundObj = Instantiate(tObj);

            tGroundObj.transform.rotation = Quaternion.Euler(0, 0, 180);
            modleMapMgr = tGroundObj.AddComponent<ModleMapMgr>();
            modleMapMgr.Init();

            // Unlike the network path, this branch does not add the Ground prefab to modleDic, so
            // the next call loads the file again.
            prop.Unload(false);

            Debug.LogError("本地缓存地形成功读取" + modleMapMgr.name);
            if (action != null)
            {
                action();
            }
        }
    }

    //从网络中加载地图
    private IEnumerator LoadNetWorkGround(string url, Action action = null)
    {
        if (string.IsNullOrEmpty(url))
        {
            yield return null;
        }
        if (Directory.Exists(localPath + url.GetHashCode()))
        {
            Directory.Delete(localPath + url.GetHashCode());
        }

        using UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.isDone)
        {
            if (!request.isNetworkError)
            {
                byte[] pABytes = request.downloadHandler.data;
                FileStream pFS = new FileStream(localPath + url.GetHashCode(), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                pFS.Write(pABytes, 0, pABytes.Length);
                AssetBundle prop = AssetBundle.LoadFromStream(pFS);

                GameObject tObj = prop.LoadAssetAsync<GameObject>("Ground").asset as GameObject;
                GameObject tGroundObj = Instantiate(tObj);

                tGroundObj.transform.rotation = Quaternion.Euler(0, 0, 180);
                modleMapMgr = tGroundObj.AddComponent<ModleMapMgr>();
                modleMapMgr.Init();

                prop.Unload(false);

                Debug.LogError("网络地图模型成功读取" + modleMapMgr.name);

                if (!modleDic.ContainsKey(url))
                {
                    // The prefab is cached rather than the instance, so LoadLocalGround can
                    // instantiate it again later.
                    modleDic.Add(url, tObj);
                }

                if (action != null)
                {
                    action();
                }

                pFS.Dispose();
            }
            else
            {
                Debug.LogError("网络加载地图模型失败！");
                // Retries a second later through LoadGround, which picks the cache if the file
                // appeared.
                yield return new WaitForSeconds(1);
                // Unlike the prop loader, which calls its network method again, this retry goes
                // back through LoadGround.
                yield return LoadGround(url, action);
            }
        }
    }

    #endregion
}
