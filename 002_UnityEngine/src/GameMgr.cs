/*
 * Drives the AR map session: it answers messages from the native app, loads the map model for the
 * user's airport and floor, places navigation targets, adverts and props from the server's scene
 * list, and tracks signal strength. At start-up it either begins the native handshake through
 * GameInit or, with runAtWindow, takes a header from testData and loads a fixed map directly.
 * Native replies chain onward: SendEnToUnity calls Tools.UnityCallNativeHeader, SendHeaderToUnity
 * runs the pending callback stored in actionDic under the reply's hash, and SendARDataToUnity
 * triggers LoadARMap. LoadARMap loads the ground, and its callback queries the scenes, stores
 * coupons in couponDic and runs LoadSceneProp. MapLocateSucceed, MapLocateFailed and the per-frame
 * SignalDamping share signalIndex and the timing fields to raise, lower and finally drop the
 * signal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class GameMgr : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last GameMgr to wake is the one this refers to.
    /// </summary>
    public static GameMgr Instance;

    /// <summary>
    /// Keyed by a hash string; SendHeaderToUnity invokes the entry named in the native reply and
    /// then removes it, so each stored callback runs at most once.
    /// </summary>
    public Dictionary<string, Action> actionDic = new Dictionary<string, Action>();       //注册方法名体统一接口回调

    /// <summary>
    /// Filled by SaveCouponInfo and keyed by couponId; the first coupon seen for an id is kept and
    /// later duplicates are ignored.
    /// </summary>
    public Dictionary<int, Coupon> couponDic = new Dictionary<int, Coupon>();//优惠券信息字典

    public GameObject uiMgrPrefab;
    public GameObject navigationTargetPrefab;
    public GameObject advertisePrefab;

    public GameObject playerObj;

    public string testName;

    /// <summary>
    /// Set from the native AR message in SendARDataToUnity, or created empty in window mode; its
    /// modelId selects which model LoadARMap loads and which scenes LoadARMapCallBack queries.
    /// </summary>
    public UserARMapData userARMapData;

    public Header header;
    public string apiUrl;
    public string webStorePath;
    public string webVideoPath;

    //资源ID
    public string resourceId;
    public string projectId;

    #region 接口地址
    [HideInInspector]
    public string gainCouponURL;
    [HideInInspector]
    public string queryCouponAvailable;      //获取卡券是否可用接口
    [HideInInspector]
    public string queryCouponInfoURL;        //获取卡券详情
    [HideInInspector]
    public string queryModelListByAirportURL;
    [HideInInspector]
    public string querySceneListByModelURL;
    [HideInInspector]
    public string queryStoreIdURL;
    [HideInInspector]
    public string queryStoreInfoURL;
    #endregion

    /// <summary>
    /// Current signal strength as an index into UIMgr.Instance.signalIcons; raised by
    /// MapLocateSucceed up to the last icon and lowered by MapLocateFailed and SignalDamping, which
    /// both clamp it back to 0 if it goes below.
    /// </summary>
    public int signalIndex = 0;
    /// <summary>
    /// When true, Start skips the native handshake, parses testData only for its header and loads a
    /// fixed airport and floor; LoadARMap also forces modelId to 6.
    /// </summary>
    public bool runAtWindow;
    public bool canNavigation;
    //Windows状态下测试
    public Text text;
    //地图纠偏时间
    private float m_locateTime = -2;
    //----数据处理 开始----
    //定位成功时间段
    private float m_lastLocatedTime;
    /// <summary>
    /// Time at which the decaying signal first reached 0 in SignalDamping; 30 seconds later, unless
    /// a locate has cleared m_hasLost, the map is hidden and the scan prompt shown.
    /// </summary>
    private float m_lostLocatedTime;
    /// <summary>
    /// True from a successful locate until the signal decays below the lowest icon; while true,
    /// SignalDamping lowers signalIndex every 5 seconds.
    /// </summary>
    private bool m_hasLocated = false;
    /// <summary>
    /// Set when the decaying signal hits 0, cleared by MapLocateSucceed or when the 30-second loss
    /// handling runs.
    /// </summary>
    private bool m_hasLost = false;

    //----数据处理 结束----

    public string testData;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {       
        // The UI manager is created and initialised first, before either start-up path runs.
        Instantiate(uiMgrPrefab).GetComponent<UIMgr>().Init();
        if (runAtWindow)
        {
          
            userARMapData = new UserARMapData();
            // testData is parsed as a request wrapper solely to take its header.
            RequestBaseDTO<QueryModelListByAirportRequest> data = JsonUtility.FromJson<RequestBaseDTO<QueryModelListByAirportRequest>>(testData);
            header = data.header;

            LoadARMap("SHA", "F3");

        }
        else
        {
            GameInit();
        }     
    }

    private void Update()
    {
        // Runs every frame so the signal decays on schedule even when no locate events arrive.
        SignalDamping();
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Unity also reports the Android back button as Escape, so both hand control to
            // Tools.UnityCancle.
            Tools.Instance.UnityCancle();
        }
    }



    private void GameInit()
    {
        // Starts the native handshake by requesting the environment, with the bar-height request
        // passed as the follow-up callback.
        Tools.Instance.UnityCallNativeEn(() => Tools.Instance.UnityCallNativeBarHeight());
    }

    /// <summary>
    /// 接收用户数据
    /// </summary>
    /// <param name="jsondata"></param>
    public void SendARDataToUnity(string jsondata)
    {
        Debug.LogError("Unity接收到原生发送的进入AR数据：" + jsondata);
        // A null result leaves the map unloaded; otherwise the airport code and floor choose the
        // model list to query.
        userARMapData = JsonUtility.FromJson<UserARMapData>(jsondata);
        if (userARMapData != null)
        {
            LoadARMap(userARMapData.airportCode, userARMapData.floor); 
        }
    }

    /// <summary>
    /// 接收原生Header数据
    /// </summary>
    /// <param name="jsondata"></param>
    public void SendHeaderToUnity(string jsondata)
    {
        Debug.LogError("Unity接收到原生发送的Header" + jsondata);
        HeaderRequestData headerRequestData = JsonUtility.FromJson<HeaderRequestData>(jsondata);
        header = headerRequestData.value;
        Debug.LogError("接收到hash" + headerRequestData.hash);
        string hash = headerRequestData.hash;
        Debug.LogError("保存需要回调的方法方法名SendHeaderToUnity长度" + Instance.actionDic.Count+"hash:"+ hash);
        // The callback must already be registered under this hash; it runs before being removed,
        // and the counts logged before and after show the removal.
        actionDic[hash]();
        actionDic.Remove(hash);
        Debug.LogError("保存需要回调的方法方法名SendHeaderToUnity长度" + Instance.actionDic.Count + "hash:" + hash);
    }

    /// <summary>
    /// 接收h5数据
    /// </summary>
    /// <param name="jsondata"></param>
    public void SendDataToWeb(string jsondata)
    {
        Debug.LogError("接收到安卓发送给H5的数据:" + jsondata);
    }

    public void SendEnToUnity(string jsondata)
    {
        Debug.LogError("接收到原生发送给Unity的环境信息:" + jsondata);
        
       #region WEB
        NativeEnvironmentDaga nativeEnvironmentDaga= JsonUtility.FromJson<NativeEnvironmentDaga>(jsondata);
        // iPhone takes the API URL from value; Android uses value to pick test or production web
        // paths and takes the URL from apiUrl; other platforms use apiUrl directly.
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                apiUrl = nativeEnvironmentDaga.value;
                break;
            case RuntimePlatform.Android:
                if (nativeEnvironmentDaga != null)
                {
                    switch (nativeEnvironmentDaga.value)
                    {
                        // Any of the three test environment names selects the test paths; an
                        // unlisted value leaves webStorePath and webVideoPath as they were, while
                        // apiUrl is still set.
                        case "test122":
                        case "test126":
                        case "dev":
                            webStorePath = GalneDexConfig.webStorePath_Test;
                            webVideoPath = GalneDexConfig.webVideoPath_Test;
                            break;
                        case "pro":
                            webStorePath = GalneDexConfig.webStorePath_Pro;
                            webVideoPath = GalneDexConfig.webVideoPath_Pro;
                            break;
                    }

                    apiUrl = nativeEnvironmentDaga.apiUrl;
                }
                else
                {
                    Debug.LogError("获取Android环境失败");
                }
                break;
            default:
                apiUrl = nativeEnvironmentDaga.apiUrl;
                break;
        }
        #endregion

        // Without an API URL the environment request is sent again; with one, the header is
        // requested and then the AR map data, continuing the handshake.
        if (string.IsNullOrEmpty(apiUrl))
        {
            Debug.LogError("apiUrl为空");
            Tools.Instance.UnityCallNativeEn(() => Tools.Instance.UnityCallNativeBarHeight());
        }
        else
        {
            Tools.Instance.UnityCallNativeHeader(() => Tools.Instance.UnityArMapData());
        }
    }

    public void SendBarHeightToUnity(string jsondata)
    {
        Debug.LogError("接收到原生发送的BarHeight" + jsondata);
        BarHeight barHeight = JsonUtility.FromJson<BarHeight>(jsondata);
        UIMgr.Instance.SetBarHeight(barHeight.height);
    }

    private void LoadARMap(string airportCode,string floor)
    {
        // Every model in the airport's list whose modelId matches userARMapData.modelId starts a
        // ground load; if none matches, nothing loads and LoadARMapCallBack never runs, though
        // playerObj is still activated after the loop.
        Tools.Instance.QueryModelListByAirport(airportCode, floor, (modelListByAirport) => {
            for (int i = 0; i < modelListByAirport.modelList.Count; i++)
            {
                if (runAtWindow)
                {
                    // Window mode overwrites modelId with 6 on every pass, whatever it held
                    // before.
                    userARMapData.modelId = 6;
                }
                if (userARMapData.modelId == modelListByAirport.modelList[i].modelId)
                {
                    string modelUrl = modelListByAirport.modelList[i].modelUrl;
                    StartCoroutine(Tools.Instance.LoadGround(modelUrl, LoadARMapCallBack));
                }
            }
            playerObj.SetActive(true);
        });
    }

    private void InitSetting()
    {
        // Window mode fixes resourceId and projectId before the player object is shown.
        if (runAtWindow)
        {
            resourceId = "39";
            projectId = "10000053";
        }
        playerObj.SetActive(true);
    }

    /// <summary>
    /// 加载资源
    /// </summary>
    private void LoadARMapCallBack()
    {
        if (userARMapData != null)
        {
            // Runs once the ground has loaded: the header is refreshed before the scene query, and
            // an empty scene list stops here without touching couponDic or the load slider.
            Tools.Instance.UnityCallNativeHeader(() 
                =>Tools.Instance.QuerySceneListByModel(userARMapData.modelId, (sceneListByModel) => {
                 
                    if (sceneListByModel.sceneList.Count > 0)
                    {
                       SaveCouponInfo(sceneListByModel);//一次性请求模型数据，并且保存卡券信息,生成卡券造成resouceId为null的bug
                       StartCoroutine(LoadSceneProp(sceneListByModel));
                    }
            }));
       


        }
    }

    //遍历查询数据中需要逐条保存的卡券信息
    private void SaveCouponInfo(SceneListByModel resultData)
    {
        foreach (var item in resultData.sceneList)
        {
            foreach (ResourceItem resourceItem in item.resourceList)
            {
                foreach (Coupon coupon in resourceItem.couponList)
                {
                    // First occurrence wins: a couponId already in couponDic, from this call or an
                    // earlier one, is skipped rather than overwritten, so Add never meets a
                    // duplicate key.
                    if (!couponDic.ContainsKey(coupon.couponId))
                    {
                        couponDic.Add(coupon.couponId, coupon);
                    }
                }
            }         
        }
    }

    /// <summary>
    /// 加载道具
    /// </summary>
    /// <param name="resultData"></param>
    /// <returns></returns>
    private IEnumerator LoadSceneProp(SceneListByModel resultData)
    {
        // Scenes are handled one at a time, since each yield waits for that scene's coroutine, so
        // textures and models load in list order; unknown sceneType values are skipped.
        for (int i = 0; i < resultData.sceneList.Count; i++)
        {
            string sceneType = resultData.sceneList[i].sceneInfo.sceneType;
            switch (sceneType)
            {
                case "target":
                    yield return InitNavigationTarget(resultData.sceneList[i]);
                    break;
                case "props":
                    yield return InitProps(resultData.sceneList[i]);
                    break;
                case "advertise":
                    yield return InitAdvertise(resultData.sceneList[i]);
                    break;
            }
        }
        // The slider is set to full only after every scene has finished and the short wait has
        // passed.
        yield return new WaitForSeconds(0.1f);
        UIMgr.Instance.SetSliderLoadValue(1);
    }

    /// <summary>
    /// 加载导航目标
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private IEnumerator InitNavigationTarget(SceneListItem item)
    {
        // The marker is placed relative to navigationTargetRoot, with sceneInfo supplying local
        // position, Euler rotation in degrees and scale.
        GameObject target = Instantiate(navigationTargetPrefab);

        Vector3 position = new Vector3(item.sceneInfo.positionX, item.sceneInfo.positionY, item.sceneInfo.positionZ);
        Vector3 size = new Vector3(item.sceneInfo.sizeX, item.sceneInfo.sizeY, item.sceneInfo.sizeZ);

        target.transform.SetParent(Tools.Instance.modleMapMgr.navigationTargetRoot);
        target.transform.localRotation = Quaternion.Euler(item.sceneInfo.angleX, item.sceneInfo.angleY, item.sceneInfo.angleZ);
        target.transform.localPosition = position;
        target.transform.localScale = size;
        target.name = item.sceneInfo.sceneName;           
        IsNavigationTarget isNavigationTarget = target.GetComponent<IsNavigationTarget>();
         isNavigationTarget.navigationCategory = NavigationTargets.NavigationCategory.Locations;
         isNavigationTarget.targetName = item.sceneInfo.sceneName;
         isNavigationTarget.textureURL = item.sceneInfo.jumpUrl;
        // Waits for the texture load at jumpUrl, with no RawImage target, before hiding the
        // marker's first child.
        yield return Tools.Instance.LoadTexture(item.sceneInfo.jumpUrl, null);
        isNavigationTarget.transform.GetChild(0).gameObject.SetActive(false);
        Debug.LogError(target.name+ target.transform.localPosition.ToString());
    }

    /// <summary>
    /// 加载广告
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private IEnumerator InitAdvertise(SceneListItem item)
    {
        GameObject advertise = Instantiate(advertisePrefab);
        Vector3 position = new Vector3(item.sceneInfo.positionX, item.sceneInfo.positionY, item.sceneInfo.positionZ);
        Vector3 size = new Vector3(item.sceneInfo.sizeX, item.sceneInfo.sizeY, item.sceneInfo.sizeZ);

        advertise.transform.SetParent(Tools.Instance.modleMapMgr.advertiseRoot);
        advertise.transform.localRotation = Quaternion.Euler(item.sceneInfo.angleX, item.sceneInfo.angleY, item.sceneInfo.angleZ);
        advertise.transform.localPosition = position;
        advertise.transform.localScale = size;
        AreaController areaController = advertise.AddComponent<AreaController>();
        areaController.lookPlayer = false;
        AdvertiseController advertiseController = advertise.GetComponentInChildren<AdvertiseController>();
        // Once the picture texture is loaded, it is passed with jumpUrl to the AdvertiseController
        // found under this advert instance.
        yield return Tools.Instance.LoadTexture(item.sceneInfo.picture, null, (RawImage rawImage, Texture2D teuture) =>
        {
            advertiseController.Init(item.sceneInfo.jumpUrl, teuture);
        });
        advertise.transform.GetChild(0).gameObject.SetActive(false);
        Debug.LogError(advertise.name + advertise.transform.localPosition.ToString());
    }

    /// <summary>
    /// 加载道具
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private IEnumerator InitProps(SceneListItem item)
    {
        // Every 3D resource of every props entry is loaded in turn with the same item, so
        // LoadPropBackCall places all of them at that item's single position, rotation and scale.
        for (int i = 0; i < item.propsList.Count; i++)
        {
            for (int j = 0; j < item.propsList[i].threeDList.Count; j++)
            {
                yield return Tools.Instance.LoadPropModle(item.propsList[i].threeDList[j].resourceUrl, item, LoadPropBackCall);
            }
        }
    }

    /// <summary>
    /// 加载道具回调
    /// </summary>
    /// <param name="objPrefab"></param>
    /// <param name="item"></param>
    private void LoadPropBackCall(GameObject objPrefab, SceneListItem item)
    {
        GameObject obj = Instantiate(objPrefab);
        Vector3 position = new Vector3(item.sceneInfo.positionX, item.sceneInfo.positionY, item.sceneInfo.positionZ);
        Vector3 size = new Vector3(item.sceneInfo.sizeX, item.sceneInfo.sizeY, item.sceneInfo.sizeZ);

        obj.transform.SetParent(Tools.Instance.modleMapMgr.propsRoot);
        obj.transform.localRotation = Quaternion.Euler(item.sceneInfo.angleX, item.sceneInfo.angleY, item.sceneInfo.angleZ);
        obj.transform.localPosition = position;
        obj.transform.localScale = size;
        AreaController areaController = obj.AddComponent<AreaController>();
        // The instantiated prefab's tag picks the controller; any other tag gets only the
        // AreaController with its default lookPlayer.
        switch (obj.tag)
        {
            case "Diamand":
                InitDiamand(obj, item);
                areaController.lookPlayer = false;
                break;
            case "Treasure":
                InitTreature(obj, item);
                areaController.lookPlayer = false;
                break;
            case "TicketCenter":
                InitTicketCenter(obj, item);
                areaController.lookPlayer = false;
                break;
            case "MiniGame":
                InitMiniGame(obj, item);
                areaController.lookPlayer = false;
                break;
        }
        Debug.LogError(obj.name + obj.transform.localPosition.ToString());
    }

    /// <summary>
    /// 加载Diamand补给
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="item"></param>
    private void InitDiamand(GameObject obj, SceneListItem item)
    {
        // Unlike the other prop types, the diamond's first child is switched on before its
        // controller is added.
        obj.transform.GetChild(0).gameObject.SetActive(true);
        DimandController dimandController = obj.transform.GetChild(0).gameObject.AddComponent<DimandController>();
        dimandController.sceneId = item.sceneInfo.arSceneId;
        dimandController.couponCount = item.sceneInfo.num;
        if (item.resourceList != null && item.resourceList.Count > 0)
        {
            // The first resource's type stands for the whole list; each resourceId is parsed with
            // int.Parse, so a non-numeric id throws FormatException before Init is reached.
            dimandController.relationValueType = item.resourceList[0].resourceType;
            for (int i = 0; i < item.resourceList.Count; i++)
            {
                dimandController.couponList.Add(int.Parse(item.resourceList[i].resourceId));
            }
        }

        dimandController.Init();
    }

    /// <summary>
    /// 加载宝箱补给
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="item"></param>
    private void InitTreature(GameObject obj, SceneListItem item)
    {
        // Same setup as InitDiamand except that the first child is not activated here.
        TreatureController treatureController = obj.transform.GetChild(0).gameObject.AddComponent<TreatureController>();
        treatureController.sceneId = item.sceneInfo.arSceneId;
        treatureController.couponCount = item.sceneInfo.num;
        if (item.resourceList != null && item.resourceList.Count > 0)
        {
            treatureController.relationValueType = item.resourceList[0].resourceType;
            for (int i = 0; i < item.resourceList.Count; i++)
            {
                treatureController.couponList.Add(int.Parse(item.resourceList[i].resourceId));
            }
        }
        treatureController.Init();
    }

    /// <summary>
    /// 加载出票机
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="item"></param>
    private void InitTicketCenter(GameObject obj, SceneListItem item)
    {
        // Same pattern as the treasure: controller on the first child, scene id, coupon count and
        // parsed resource ids, then Init.
        TicketGenerator ticketGenerator = obj.transform.GetChild(0).gameObject.AddComponent<TicketGenerator>();
        ticketGenerator.sceneId = item.sceneInfo.arSceneId;
        ticketGenerator.couponCount = item.sceneInfo.num;
        if (item.resourceList != null && item.resourceList.Count > 0)
        {
            ticketGenerator.relationValueType = item.resourceList[0].resourceType;
            for (int i = 0; i < item.resourceList.Count; i++)
            {
                ticketGenerator.couponList.Add(int.Parse(item.resourceList[i].resourceId));
            }
        }
        ticketGenerator.Init();
    }

    /// <summary>
    /// 加载小游戏
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="item"></param>
    private void InitMiniGame(GameObject obj, SceneListItem item)
    {
        MiniGameController miniGameController = obj.transform.GetChild(0).gameObject.AddComponent<MiniGameController>();
        miniGameController.sceneId = item.sceneInfo.arSceneId;
        miniGameController.couponCount = item.sceneInfo.num;
        // Mini games additionally take their play duration from sceneInfo.
        miniGameController.gameDuration = item.sceneInfo.duration;
        if (item.resourceList != null && item.resourceList.Count > 0)
        {
            miniGameController.relationValueType = item.resourceList[0].resourceType;
            for (int i = 0; i < item.resourceList.Count; i++)
            {
                miniGameController.couponList.Add(int.Parse(item.resourceList[i].resourceId));
            }
        }
        miniGameController.Init();
    }

    /// <summary>
    /// 地图定位成功
    /// </summary>
    public void MapLocateSucceed()
    {
        // Accepts at most one success per 2 seconds; m_locateTime starts at -2, so a first call at
        // Time.time 0 gives 0 - (-2) = 2, which is not below 2, and passes.
        if (Time.time - m_locateTime < 2)
        {
            return;
        }
        m_locateTime = Time.time;
        m_hasLost = false;
        ++signalIndex;
        // Clamps to the last icon, so with 4 icons the index stops at 3.
        if (signalIndex > UIMgr.Instance.signalIcons.Length - 1)
        {
            signalIndex = UIMgr.Instance.signalIcons.Length - 1;
        }
        UIMgr.Instance.ReFreshSignalIcon(signalIndex);
        UIMgr.Instance.HideHandScanVideo();
        UIMgr.Instance.SetUIScanTipsState(false);
        m_hasLocated = true;
        // Restarts the 5-second decay window checked in SignalDamping.
        m_lastLocatedTime = Time.time;
        //显示地图
        Tools.Instance.modleMapMgr.gameObject.SetActive(true);
    }

    /// <summary>
    /// 地图定位失败
    /// </summary>
    public void MapLocateFailed()
    {
        //信号信息降级
        //信号消失时
        --signalIndex;

        // Below 0 the index is held at 0 and the located state ends, which also stops
        // SignalDamping's decay.
        if (signalIndex < 0)
        {
            signalIndex = 0;
            m_hasLocated = false;
            m_lastLocatedTime = Time.time;
        }
        if (signalIndex >= 0)
        {
            UIMgr.Instance.ReFreshSignalIcon(signalIndex);
        }
    }

    /// <summary>
    /// 信号阻挡
    /// </summary>
    private void SignalDamping()
    {
        //单帧定位信号丢失后，依赖惯性维持定位状态的额外时间。
        float damping = 5;
        float xtime = 30;//信号时间 tips提示时间
        // Worked case: signalIndex 3, last located at 10 s; the index drops to 2 at 15, 1 at 20
        // and 0 at 25, where the loss time is stored; at 30 it reaches -1, is held at 0 and
        // m_hasLocated ends; at 55, with no new success, the map is hidden.
        if (m_hasLocated && m_lastLocatedTime + damping <= Time.time)
        {
            m_lastLocatedTime = Time.time;
            --signalIndex;
            if (signalIndex >= 0)
            {
                UIMgr.Instance.ReFreshSignalIcon(signalIndex);
              
                if (signalIndex == 0)
                {
                    // Already marked lost, so the earlier loss time is kept and the rest of this
                    // frame is skipped.
                    if (m_hasLost)
                    {
                        return;
                    }
                    m_lostLocatedTime = Time.time;
                    m_hasLost = true;
                }
            }
            else
            {
                signalIndex = 0;
                m_hasLocated = false;
            }
        }

        // Loss handling runs once per loss because m_hasLost is cleared first; a MapLocateSucceed
        // within the 30 seconds clears it and prevents this.
        if (m_hasLost&& m_lostLocatedTime + xtime <= Time.time)
        {
            m_hasLost = false;
            //隐藏地图
            Tools.Instance.modleMapMgr.gameObject.SetActive(false);
            UIMgr.Instance.ShowHandScanVideo("信号丢失了，请重新扫描一下周边环境，扫描店铺更容易找回信号哦~");
            StoreMgr.Instance.StoreLost();
            UIMgr.Instance.GameUIPause();
        }
    }

}
