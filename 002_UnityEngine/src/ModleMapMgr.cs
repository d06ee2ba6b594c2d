/*
 * Holds the map model's three placement roots and sets up its shops: Init looks up TargetsRoot,
 * AdvertiseRoot and PropsRoot among the direct children and adds a StoreController to every child
 * of ShopsRoot.
 */
using UnityEngine;

public class ModleMapMgr : MonoBehaviour
{
    public Transform navigationTargetRoot;
    public Transform advertiseRoot;
    public Transform propsRoot;

    private void Start()
    {
     
    }

    private void Update()
    {

    }

    /// <summary>
    /// 初始化
    /// </summary>
    public void Init()
    {
        navigationTargetRoot = transform.Find("TargetsRoot");
        advertiseRoot = transform.Find("AdvertiseRoot");
        propsRoot = transform.Find("PropsRoot");

        //找到平面层
        Transform comps = transform.Find("Planes");
        for (int i = 0; i < comps.childCount; i++)
        {
        }

        Transform stores = transform.Find("ShopsRoot");

        for (int i = 0; i < stores.childCount; i++)
        {
            stores.GetChild(i).gameObject.AddComponent<StoreController>();

        }


    }
}
