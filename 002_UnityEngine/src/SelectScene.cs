/*
 * On startup, loads an AR scene chosen by platform: iOS gets the ARKit scene, and Android gets
 * AREngine when the device model contains HUAWEI, ARCore otherwise.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SelectScene : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Other platforms match no case, so no scene is loaded.
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                SceneManager.LoadScene("GalnedexAR/Scenes/HongQiao_ARKit");
                break;
            case RuntimePlatform.Android:
                if (SystemInfo.deviceModel.Contains("HUAWEI"))//检测手机是否是华为手机
                {
                    SceneManager.LoadScene("GalnedexAR/Scenes/HongQiao_AREngine");

                }
                else
                {
                    SceneManager.LoadScene("GalnedexAR/Scenes/HongQiao_ARCore");

                }
                break;


        }
        // Logs the device model at error level on every platform.
        Debug.LogError(SystemInfo.deviceModel);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
