/*
 * Each public method asks Tools to make one native call, then writes a label naming that call into
 * the text field, so the request is visible on screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class Test : MonoBehaviour
{
    public Text text;
    public string jsonData;

    // Start is called before the first frame update
    void Start()
    {




    }

    private void LoadARMapCallBack()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }


    public void unityArMapData()
    {
        Tools.Instance.UnityArMapData();
        text.text = "请求原生unityArMapData";
    }

    public void unityCancle()
    {
        Tools.Instance.UnityCancle();
        text.text = "请求原生unityCancle";
    }

    public void unityCallHeader()
    {
        // Only this call passes a callback, which logs when the header arrives; the En and
        // BarHeight calls pass null.
        Tools.Instance.UnityCallNativeHeader(() =>
        {
            Debug.LogError("获取到原生Header");
        }
        );
        text.text = "请求原生unityCallHeader";
    }
    public void unityCallEn()
    {
        Tools.Instance.UnityCallNativeEn(null);
        text.text = "请求原生unityCallEn";
    }
    public void unityCallBarHeight()
    {
        Tools.Instance.UnityCallNativeBarHeight(null);
        text.text = "请求原生unityCallBarHeight";
    }
}
