using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class LoadAssetData : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// 加载数据
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    private IEnumerator LoadMapdata(string path)
    {
        // The request is disposed when the using block exits, so the downloaded bytes must be
        // copied out before then or they are lost.
        using (UnityWebRequest www = UnityWebRequest.Get(path))
        {
            yield return www.SendWebRequest();

            // A non-null error throws inside the coroutine, which stops this coroutine only; the
            // caller gets no callback.
            if (www.error != null)
            {
                //需要抛出异常
                throw new System.Exception("Download Failed" + www.error);
            }
            else
            {
                if (www.isDone)
                {
                    byte[] buffer = www.downloadHandler.data;
                }
            }
        }
    }
}
