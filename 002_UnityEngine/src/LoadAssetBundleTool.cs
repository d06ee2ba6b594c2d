/*
 * Opens asset bundles with the .galnedex extension and returns or instantiates assets from them.
 * Start runs Init, which fixes the cached folder through SetPath and then loads the UI bundle and
 * instantiates its uimgr prefab. LoadUISprite, LoadUIPrefab and LoadMaterial each open their
 * bundle from _localPath, take one named asset and unload the bundle again, returning null when
 * the bundle cannot be opened. CheckExistsFile uses the same folder for per-airport files.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loads the UI, sprite, prefab and material bundles (".galnedex" files). Instance always refers to
/// the most recently awakened copy.
/// </summary>
public class LoadAssetBundleTool : MonoBehaviour
{
    public static LoadAssetBundleTool Instance;

    private string _localPath;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        Init();
    }

    private void Update()
    {

    }

    /// <summary>
    /// Only the Windows editor and Android set _localPath. On other platforms it stays null, so the
    /// sprite, prefab and material loaders pass just the bundle file name. Init sets it.
    /// </summary>
    private void SetPath()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.WindowsEditor:
                _localPath = Application.persistentDataPath + "/AssetBundle/";
                break;

            case RuntimePlatform.Android:
                _localPath = "file://" + Application.persistentDataPath + "/AssetBundle/";
                break;
        }
        Debug.Log(_localPath);
    }

    /// <summary>
    /// 加载UI
    /// </summary>
    private void Init() {
        // SetPath runs before any later loader call reads _localPath; LoadUI does not use it and
        // builds its own path from the streaming assets location.
        SetPath();
        LoadUI();
    }

    public void LoadUI()
    {
        string path = null;

        // On iPhone path stays null, so LoadFromFile receives only "ui.galnedex".
        switch (Application.platform)
        {
            case RuntimePlatform.WindowsEditor:
                path = Application.streamingAssetsPath + "/AssetBundle/";
                break;

            case RuntimePlatform.Android:
                // Android reads from inside the app package through a jar:file URL to its assets
                // folder.
                path = "jar:file://" + Application.dataPath + "!/assets/AssetBundle/";

                break;
            case RuntimePlatform.IPhonePlayer:
                print("Iphone");
                break;
        }

        AssetBundle ui = AssetBundle.LoadFromFile(path + "ui.galnedex");

        if (ui == null)
        {
            Debug.Log("加载失败！");
            return;
        }

        GameObject obj = Instantiate(ui.LoadAsset<GameObject>("uimgr"));
        UIMgr uiMgr = obj.GetComponent<UIMgr>();
        uiMgr.Init();
        // Unload(false) releases the bundle but keeps the instantiated UI and the assets already
        // loaded from it.
        ui.Unload(false);
        Debug.Log("UI成功读取");
    }

    /// <summary>
    /// 加载机场地形
    /// </summary>
    private void LoadGround()
    {
        // Uses a fixed bundle path under streaming assets rather than _localPath, and returns
        // early if it cannot be opened.
        AssetBundle arMap = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/AssetBundle/" + "sha_10000053_39/armap.galnedex");

        if (arMap == null)
        {
            Debug.Log("加载地图失败！");
            return;
        }
        GameObject prefab = arMap.LoadAsset<GameObject>("ground");
        Debug.Log("prefab:" + prefab.name);
        GameObject map = Instantiate(prefab);
        Debug.Log("map:" + map.name);
        Transform comps = map.transform.Find("Planes");
        for (int i = 0; i < comps.childCount; i++)
        {
        }

        arMap.Unload(false);
        Debug.Log("地形成功读取");
    }

    /// <summary>
    /// 加载UI图片
    /// </summary>
    /// <param name="spriteName"></param>
    /// <returns></returns>
    public Sprite LoadUISprite(string spriteName)
    {
        Debug.Log(spriteName);

        // The bundle is opened on every call and unloaded before returning, so repeated calls
        // reopen it; Unload(false) keeps the returned sprite usable.
        AssetBundle uisprite = AssetBundle.LoadFromFile(_localPath+"uisprite.galnedex");
        if (uisprite == null)
        {
            Debug.Log("图片加载失败！");
            return null;
        }

        Sprite spritelFile = uisprite.LoadAsset<Sprite>(spriteName);
        uisprite.Unload(false);
        Debug.Log("图片成功读取");

        return spritelFile;
     
    }

    /// <summary>
    /// 加载预制体UI
    /// </summary>
    /// <param name="prefabName"></param>
    /// <returns></returns>
    public GameObject LoadUIPrefab(string prefabName)
    {
        Debug.Log(prefabName);

        AssetBundle uiprefab = AssetBundle.LoadFromFile(_localPath + "uiprefab.galnedex");
        if (uiprefab == null)
        {
            Debug.Log("uiprefab加载失败！");
            return null;
        }

        // As with sprites, the prefab stays usable after Unload(false), and a missing name gives
        // null from LoadAsset.
        GameObject prefabFile = uiprefab.LoadAsset<GameObject>(prefabName);
        uiprefab.Unload(false);
        Debug.Log("uiprefab成功读取");

        return prefabFile;
    }


    /// <summary>
    /// 加载虚拟物品Model
    /// </summary>
    /// <param name="prefabName"></param>
    /// <returns></returns>
    public GameObject LoadModel(string prefabName)
    {
        Debug.Log(prefabName);

        AssetBundle prefabPack = AssetBundle.LoadFromFile("http://192.168.1.57/"+prefabName + ".galnedex");
        if (prefabPack == null)
        {
            Debug.Log("Model加载失败！");
            return null;
        }

        // prefabName serves both as the bundle file name and as the asset name inside it.
        GameObject prefabFile = prefabPack.LoadAsset<GameObject>(prefabName);
        prefabPack.Unload(false);
        Debug.Log("Model成功读取");

        return prefabFile;

    }

    public Material LoadMaterial(string materialName)
    {
        Material materialFile;
        AssetBundle materialPack = AssetBundle.LoadFromFile(_localPath + "material.galnedex");
        if (materialPack == null)
        {
            Debug.Log("材质加载失败！");
            return null;
        }
        materialFile = materialPack.LoadAsset<Material>(materialName);
        materialPack.Unload(false);
        Debug.Log("材质成功读取");

        return materialFile;
    }



    void GetAirPortCode()
    {

    }


    void GetMapDataModleByAirPortCode(string airPortCode)
    {
        // The airport code is used as the file name too, and the result is discarded.
        CheckExistsFile(airPortCode, airPortCode);

    }


    bool CheckExistsFile(string airPortCode,string fileName)
    {
        // Creates the airport folder when missing, so even a check changes the disk; the return
        // value tells only whether the file itself exists.
        if (!System.IO.Directory.Exists(_localPath+"/"+ airPortCode))
        {
            System.IO.Directory.CreateDirectory(_localPath + "/" + airPortCode);
        }

        System.IO.FileInfo fi = new System.IO.FileInfo(_localPath+"/" +airPortCode +"/"+ fileName);

        return fi.Exists;
    }






}
