/*
 * A tips panel that shows a texture already cached in Utility.Instance.texDic under its URL and
 * sizes it to the screen. Hiding it only deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDaoShiTextureTips : UITips
{
    RawImage rawImage;

    //UI初始化
    public override void Awake()
    {
        base.Awake();
        rawImage = transform.Find("RawImage").GetComponent<RawImage>();
    }

    public override void Start()
    {
        base.Start();
    }

    private void Update()
    {
    }

    //显示UI框
    public override void Init()
    {
        base.Init();
    }

    public override void Show(string textUrl, System.Action action = null)
    {
        // The texture must already be in texDic, because the indexer throws KeyNotFoundException
        // for a URL that is not there.
        Texture texture = Utility.Instance.texDic[textUrl];
        // The RawImage is looked up again here in case Awake has not set it yet.
        if (rawImage == null)
        {
            rawImage = transform.Find("RawImage").GetComponent<RawImage>();
        }
        rawImage.texture = texture;
        Vector2 size;
        // Wide textures span the screen width minus 40 and keep their aspect ratio, using integer
        // math. For example, a 2000x1000 texture on a 1080-wide screen gives 1040x520. Square or
        // tall textures take the else branch.
        if (texture.width>texture.height)
        {
            size = new Vector2(Screen.width-40,texture.height*(Screen.width-40)/texture.width);
        }
        else
        {
            // Tall textures get half the screen height minus 20, and their width is scaled to
            // match. For example, a 600x900 texture on a 1920-high screen gives 940 high and about
            // 626.7 wide.
            size = new Vector2(texture.width*((((float)Screen.height)*0.5f-20)/texture.height), (((float)Screen.height) * 0.5f-20));
        }
        rawImage.GetComponent<RectTransform>().sizeDelta = size;
    }

    public override void Hide(System.Action action = null)
    {
        gameObject.SetActive(false);
    }
}
