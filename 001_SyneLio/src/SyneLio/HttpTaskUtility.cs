using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using SyneLio;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Runs the SDK's requests to the positioning server: coroutines need a MonoBehaviour to run on,
/// and the native tracker's callback posts from its own thread.
/// </summary>
public class HttpTaskUtility : MonoBehaviour
{
    [Serializable]
    private class CameraParamsReply
    {
        public float[] intrinsics;
    }

    /// <summary>Actions that must run on the main thread; the tracker controller runs one per frame.</summary>
    public static readonly Queue<Action> ExecuteOnMainThread = new Queue<Action>();

    /// <summary>Server replies to track requests so far, answered or not.</summary>
    public static int Replies;

    /// <summary>
    /// Posts an encoded request and decodes the reply; with no reply the decoder takes its failure
    /// path.
    /// </summary>
    public GlobalDataBundles.ParsedVPSPbData TrackFrameInServer(byte[] request)
    {
        byte[] reply = Post(request) ?? new byte[0];
        Replies++;
        return VPASBundleData.Instance.PBDecode(reply, reply.Length);
    }

    /// <summary>
    /// Callback of the native tracker: posts the request it encoded and hands the reply back to it.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(AndroidPlugins.CallBack))]
    public static void TrackFrameInServer(IntPtr data, int trackID, int size)
    {
        byte[] request = new byte[size];
        Marshal.Copy(data, request, 0, size);
        byte[] reply = Post(request) ?? new byte[0];
        Replies++;
        if (ARGlobalDefs.IsAndroidPlatform())
        {
            AndroidPlugins.pb_decode(reply, trackID, reply.Length);
        }
        else if (ARGlobalDefs.IsIosPlatform())
        {
            IosPlugins.pb_decode(reply, trackID, reply.Length);
        }
    }

    private static byte[] Post(byte[] body)
    {
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GlobalDataBundles.VpasTrackFrameUrl);
            request.Method = "POST";
            request.Proxy = null;
            request.ContentType = "application/octet-stream";
            request.Timeout = HttpConstants.HTTP_CONNECT_TIMEOUT;
            request.ReadWriteTimeout = HttpConstants.HTTP_READ_TIMEOUT;
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (MemoryStream memory = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(memory);
                return memory.ToArray();
            }
        }
        catch (WebException e)
        {
            ARDebugBAR.LogError("trackframe failed: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Fetches this phone's camera intrinsics into GlobalDataBundles.CameraIntrinsics, then has the
    /// action run on the main thread.
    /// </summary>
    public void GetCameraIntrinsicsRaw(Action action)
    {
        StartCoroutine(GetCameraIntrinsics(action));
    }

    private IEnumerator GetCameraIntrinsics(Action action)
    {
        UnityWebRequest request = UnityWebRequest.Get(GlobalDataBundles.VpasGetCameraIntrinsicsUrl + "?" + ARConfigKey.PHONE_TYPE + "=" + Uri.EscapeDataString(GlobalDataBundles.PhoneType));
        yield return request.SendWebRequest();
        CameraParamsReply reply = request.isNetworkError || request.isHttpError ? null : JsonUtility.FromJson<CameraParamsReply>(request.downloadHandler.text);
        if (reply != null && reply.intrinsics != null && reply.intrinsics.Length == GlobalDataBundles.CameraIntrinsics.Length)
        {
            GlobalDataBundles.CameraIntrinsics = reply.intrinsics;
        }
        else
        {
            ARDebugBAR.LogError("getcameraparams failed, keeping the default intrinsics: " + request.error);
        }
        ExecuteOnMainThread.Enqueue(action);
    }
}
