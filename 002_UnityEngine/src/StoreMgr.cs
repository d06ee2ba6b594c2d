/*
 * Singleton that shows a found store's details. Cached details show at once; otherwise it fetches
 * the id, then the details, through Tools, caching them by id. StoreLost hides the panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoreMgr : MonoBehaviour
{
    public static StoreMgr Instance;

    public Dictionary<int, StoreInfo> storeInfoDic = new Dictionary<int, StoreInfo>();
    [HideInInspector]
    public StoreController currentStore;
    void Awake()
    {
        // Set in Awake so other scripts can use Instance from their Start; a second StoreMgr would
        // replace it.
        Instance = this;
    }
    void Start()
    {

    }

    void Update()
    {

    }

    //找到了Store
    public void FoundStore(StoreController storeController)
    {
        currentStore = storeController;

        UIMgr.Instance.HideHandScanVideo();
        //判断是不是有请求地点数据
        if (storeInfoDic.ContainsKey(storeController.storeId))//已有此数据
        {
            //从原来的数据中获取数据
            UIMgr.Instance.m_UIStore.ShowOrHideShopH5Panel(true, storeInfoDic[storeController.storeId], null);
            return;
        }
        //没有则请求此地点数据
        //先请求商店数据 再请求商店详情数据
        Tools.Instance.QueryStoreId(storeController, (StoreController store, QueryStoreID resultData1) =>
        {
            // The queried id is written back to the controller, so a later FoundStore for it
            // checks the cache under that id.
            int id = resultData1.storeId;
            store.storeId = id;
            //去请求商店详情
            Tools.Instance.QueryStoreInfo(id, (StoreInfo storeInfo) =>
            {
                //请求地点详情
                storeInfoDic[int.Parse(storeInfo.storeId)] = storeInfo;
                // The cache key is parsed from storeInfo.storeId, so a non-numeric id throws
                // before this runs.
                UIMgr.Instance.m_UIStore.ShowOrHideShopH5Panel(true, storeInfo, null);
            });
        });
    }

    //丢失了Store
    public void StoreLost()
    {
        //小心因为热更的原因延迟销毁 UIMgr.Instance 为空
        if (UIMgr.Instance != null && UIMgr.Instance.m_UIStore != null)
        {
            UIMgr.Instance.m_UIStore.ShowOrHideShopH5Panel(false, null, null);
        }
    }
}
