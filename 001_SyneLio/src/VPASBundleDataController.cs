/*
 * Holds one visual positioning request bundle and one device data bundle as a singleton, fills
 * their pointer fields with unmanaged copies of fixed arrays and of GlobalDataBundles values, and
 * passes them through VPASBundleData.Instance.PBEncode. The result goes to the one registered
 * VPASCallback. InitDataBundle or InitDataBundleWhenReady must run before the bundles are used.
 * Both request methods are gated by CheckInitSuccess, which reads and sets the same success flag
 * that the login handlers write.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using SyneLio;
using UnityEngine;
using Debug = SyneLio.ARDebugBAR;
using Time = SyneLio.ARTime;
using System.Collections;
using System.Diagnostics;
using System;
using SyneLio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace SyneLio
{
/**
 * VPAS模块Bundle数据处理工具类
 * @brief 包含VPAS模块主要用到的各种数据，包括数据的传入传出。
 
 * @see pb
 */
public class VPASBundleDataController : ARSingleton_Des<VPASBundleDataController>
{
    /**
     * Bundle VPAS入参数据
     * @brief 下发时序定位请求参数集合 
     */ 	
    public GlobalDataBundles.VPASRequestData VPSRequestData;

    /**
     * Bundle VPAS设备数据
     * @brief Bundle VPAS设备数据集合 
     */ 
    public GlobalDataBundles.DeviceData DeviceData;

    /**
     * VPAS回调的接口
     * @brief 实时状态下VPAS功能的回调 
     
     * @see VPASBundle 
     * @see ParsedVPSPbData 
     */ 
    public interface VPASCallback
    {
        /**
         * VPAS功能回调
         
         * @see GlobalDataBundles.ParsedVPSPbData 
         */ 
        void OnVPASCallback(GlobalDataBundles.ParsedVPSPbData parsedVPAS);
    }
    /// <summary>
    /// Stays null until SetVPASCallback is called, and both request methods skip delivery while it
    /// is null, so encoding still happens but no one receives the result.
    /// </summary>
    private VPASCallback m_vpasCallback;
    
    /**
     * 设置VPAS回调接口对象
     * @param vpasCallback  实现VPASCallback接口的对象
     
     * @see VPASCallback
     * @see vpasCallback 
     */ 
    public void SetVPASCallback(VPASCallback vpasCallback)
    {
        // Replaces any earlier callback, since only one is kept; passing null stops delivery.
        m_vpasCallback = vpasCallback; 
    }
    
    /**
     * Bundle VPAS配置服务 
     * @brief 进行VPAS服务的配置 
     */ 
    private float[] m_CameraDistort = new[] { 0.1929039117f, -1.010305616f, 0.001436401505f, -0.0005551535771f, 2.078629788f };
    /// <summary>
    /// Source array for VPSRequestData.CameraPose: 12 floats, copied as 48 bytes.
    /// </summary>
    private float[] m_Imu1 = new []{-1f, -1f, -1f, 0f, 0f, 0f, -2f, -2f, -2f, -4f, -4f, -4f};
    /// <summary>
    /// Source array for VPSRequestData.Imu, also 12 floats copied as 48 bytes.
    /// </summary>
    private float[] m_Imu2 = new[]{-2f, -2f, -2f, 0f, 0f, 0f, -3f, -3f, -3f, -4f, -4f, -4f};
    private int[] m_Imu3 = new int[]{1,2,3,4,5};
    private float[] m_Imu4 = new[]{0f, 1f, 2f, 3f, 4f, 5f, 6f, 7f, 8f, 9f };
    private float[] m_Imu =new float[]{0f, 0f, 1f, 0f, 1f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f};
    private string m_PhoneType = "Android";
    /// <summary>
    /// Default only; both init methods overwrite it with GlobalDataBundles.SESSIONID.
    /// </summary>
    private string m_Session = "11111";
    private string m_UserId = "10101";
    private float[] m_Gps = new float[]{30.6435f, 104.069f, 500};
    private float[] m_GravityDirection = new float[] {0,0,1};
    private string m_Version = "1.9";
    private int m_ImageWidth = 1280;
    private int m_ImageHeight = 720;
    /// <summary>
    /// Written by CheckInitSuccess and by the login success and failure handlers, and read as the
    /// gate for requests on platforms not listed in CheckInitSuccess.
    /// </summary>
    private bool m_RequestPostVPASSucceed = false;//AR后台请求成功回调
    private string m_APPID = "YOUR_APP_ID"; 
    
    /**
     * 初始化VPS数据 
     * @param width 		VPAS图像宽度
     * @param height 		VPAS图像高度 
     */
    public bool InitDataBundle(int width, int height)
    {
        // New bundle objects are created on each call, so no field set by an earlier call carries
        // over.
        VPSRequestData = new GlobalDataBundles.VPASRequestData();
        DeviceData     = new GlobalDataBundles.DeviceData();

        m_ImageWidth = width;
        m_ImageHeight = height;
        m_Session = GlobalDataBundles.SESSIONID;
        
        // Buffer size is element size times count, for example 4 bytes per float times the array
        // length. Reading index 0 means an empty intrinsics array throws here.
        VPSRequestData.CameraIntrinsics   = Marshal.AllocHGlobal(Marshal.SizeOf(GlobalDataBundles.CameraIntrinsics[0]) * GlobalDataBundles.CameraIntrinsics.Length);
        Marshal.Copy(GlobalDataBundles.CameraIntrinsics, 0, VPSRequestData.CameraIntrinsics, GlobalDataBundles.CameraIntrinsics.Length);
        // Reads index 2, so the intrinsics array needs at least three elements or this line
        // throws.
        Debug.Log("GlobalDataBundles.CameraIntrinsics = "+GlobalDataBundles.CameraIntrinsics[0]+":"+GlobalDataBundles.CameraIntrinsics[2]);
        // Five distortion floats give a 20 byte buffer.
        VPSRequestData.CameraDistort      = Marshal.AllocHGlobal(Marshal.SizeOf(m_CameraDistort[0]) * m_CameraDistort.Length);
        Marshal.Copy(m_CameraDistort, 0, VPSRequestData.CameraDistort, m_CameraDistort.Length);
        VPSRequestData.CameraPose         = Marshal.AllocHGlobal(Marshal.SizeOf(m_Imu1[0]) * m_Imu1.Length);
        Marshal.Copy(m_Imu1, 0, VPSRequestData.CameraPose, m_Imu1.Length);
        VPSRequestData.Imu  = Marshal.AllocHGlobal(Marshal.SizeOf(m_Imu2[0]) * m_Imu2.Length);
        Marshal.Copy(m_Imu2, 0, VPSRequestData.Imu, m_Imu2.Length);
        VPSRequestData.MethodType     = 1;  // 从GlobalDataBundles.LOCATINGMODE.CONTENRATE获取枚举值
        VPSRequestData.TrackerType    = 1;  // 从GlobalDataBundles.TRACKERTYPE.TYPE_ARFOUNDATION获取枚举值
        VPSRequestData.FrameId        = 0;
        // The timestamp is taken once at init and is not refreshed by anything in this class.
        VPSRequestData.Timestamp      = GlobalDataBundles.GetTimeStamp(false);
        VPSRequestData.TrackerStatus  = true;
        
        // A zeroed single-byte-per-pixel placeholder frame. For example, 1280 by 720 gives 921,600
        // bytes, which matches FrameChannels being set to 1 below.
        byte[] inputByteArray = new byte[m_ImageWidth * m_ImageHeight];
        int bytesize = Marshal.SizeOf(inputByteArray[0]) * inputByteArray.Length;
        IntPtr unmanagedPointer = Marshal.AllocHGlobal(bytesize);
        // Copies the zeroed managed bytes into unmanaged memory; the managed array is not kept.
        Marshal.Copy(inputByteArray, 0, unmanagedPointer, inputByteArray.Length);
        VPSRequestData.Frame          = unmanagedPointer;
        VPSRequestData.FrameWidth     = m_ImageWidth;
        VPSRequestData.FrameHeight    = m_ImageHeight;
        VPSRequestData.FrameChannels = 1;
        VPSRequestData.RequestCorrespondence = false;
        
        // GPS and gravity each hold three floats, so each gets a 12 byte buffer.
        DeviceData.Gps                = Marshal.AllocHGlobal(Marshal.SizeOf(m_Gps[0]) * m_Gps.Length);
        DeviceData.GravityDirection   = Marshal.AllocHGlobal(Marshal.SizeOf(m_GravityDirection[0]) * m_GravityDirection.Length);
        Marshal.Copy(m_Gps, 0, DeviceData.Gps, m_Gps.Length);
        Marshal.Copy(m_GravityDirection, 0, DeviceData.GravityDirection, m_GravityDirection.Length);

        // On iOS the phone type is looked up from the generated model table by the reported device
        // model; other platforms keep the default value.
        if (ARGlobalDefs.IsIosPlatform())
        {
            m_PhoneType            = GlobalDataBundles.GenerateIphoneDeviceModel()[GlobalDataBundles.getSystemDeviceModel()];
        }
        
        DeviceData.PhoneType          = m_PhoneType;
        DeviceData.Session            = m_Session;
        DeviceData.UserId             = m_UserId;
        DeviceData.Version            = m_Version;

        // There is no false path, so callers see failures only as exceptions.
        return true;
    }

    /**
     * 等待初始化成功后再初始化VPS数据 
     * @param width 		VPAS图像宽度
     * @param height 		VPAS图像高度 
     */
    private IEnumerator InitDataBundleWhenReady(int width, int height)
    {
        // Unity's WaitUntil polls CheckInitSuccess once per frame. Unlike InitDataBundle, this
        // method does not create new bundles, so it writes into whatever VPSRequestData and
        // DeviceData already hold.
        yield return new WaitUntil(CheckInitSuccess);

        m_ImageWidth = width;
        m_ImageHeight = height;
        m_Session = GlobalDataBundles.SESSIONID;

        VPSRequestData.CameraIntrinsics   = Marshal.AllocHGlobal(Marshal.SizeOf(GlobalDataBundles.CameraIntrinsics[0]) * GlobalDataBundles.CameraIntrinsics.Length);
        Marshal.Copy(GlobalDataBundles.CameraIntrinsics, 0, VPSRequestData.CameraIntrinsics, GlobalDataBundles.CameraIntrinsics.Length);
        VPSRequestData.CameraDistort      = Marshal.AllocHGlobal(Marshal.SizeOf(m_CameraDistort[0]) * m_CameraDistort.Length);
        Marshal.Copy(m_CameraDistort, 0, VPSRequestData.CameraDistort, m_CameraDistort.Length);
        VPSRequestData.CameraPose         = Marshal.AllocHGlobal(Marshal.SizeOf(m_Imu1[0]) * m_Imu1.Length);
        Marshal.Copy(m_Imu1, 0, VPSRequestData.CameraPose, m_Imu1.Length);
        VPSRequestData.Imu  = Marshal.AllocHGlobal(Marshal.SizeOf(m_Imu2[0]) * m_Imu2.Length);
        Marshal.Copy(m_Imu2, 0, VPSRequestData.Imu, m_Imu2.Length);
        VPSRequestData.MethodType     = 1;
        VPSRequestData.TrackerType    = 1;
        VPSRequestData.FrameId        = 0;
        VPSRequestData.Timestamp      = GlobalDataBundles.GetTimeStamp(false);
        VPSRequestData.TrackerStatus  = true;

        byte[] inputByteArray = new byte[m_ImageWidth * m_ImageHeight];
        int bytesize = Marshal.SizeOf(inputByteArray[0]) * inputByteArray.Length;
        IntPtr unmanagedPointer = Marshal.AllocHGlobal(bytesize);
        Marshal.Copy(inputByteArray, 0, unmanagedPointer, inputByteArray.Length);
        VPSRequestData.Frame          = unmanagedPointer;
        VPSRequestData.FrameWidth     = m_ImageWidth;
        VPSRequestData.FrameHeight    = m_ImageHeight;
        VPSRequestData.FrameChannels = 1;
        VPSRequestData.RequestCorrespondence = false;

        DeviceData.Gps                = Marshal.AllocHGlobal(Marshal.SizeOf(m_Gps[0]) * m_Gps.Length);
        DeviceData.GravityDirection   = Marshal.AllocHGlobal(Marshal.SizeOf(m_GravityDirection[0]) * m_GravityDirection.Length);
        Marshal.Copy(m_Gps, 0, DeviceData.Gps, m_Gps.Length);
        Marshal.Copy(m_GravityDirection, 0, DeviceData.GravityDirection, m_GravityDirection.Length);

        // No iOS model lookup happens here, so PhoneType takes whatever m_PhoneType currently
        // holds.
        DeviceData.PhoneType          = m_PhoneType;
        DeviceData.Session            = m_Session;
        DeviceData.UserId             = m_UserId;
        DeviceData.Version            = m_Version;
    }
    
    /**
     * 登录BaiduAR
     * @param appID,secretKey 传入的ID、key 
     */
    public void LoginBaiduAR(string appID, string userKey, string secretKey)
    {

            Debug.Log("LoginBaiduAR ...");
            // If any of the three values is null or empty, a toast is shown and the method returns
            // before any listener is attached.
            if (string.IsNullOrEmpty(appID) || string.IsNullOrEmpty(userKey) || string.IsNullOrEmpty(secretKey))
            {
                GlobalDataBundles.ShowAndroidToastMessage("appID/userKey/secretKey 不能为空。");

                return;
            }

            // Each call adds another pair of listeners, so after two calls one success event runs
            // HandleRequestSucceed twice.
            ARSingleton_Des<ARLoginRequest>.Instance.OnReqeustSucceed.AddListener(HandleRequestSucceed);
            ARSingleton_Des<ARLoginRequest>.Instance.OnRequestFailed.AddListener(HandleRequestFailed);
            // Once a token arrives, the post-login coroutine starts on this component, with the
            // class field m_APPID passed alongside the caller's appID.
            ARSingleton_Des<ARLoginRequest>.Instance.GetToken(userKey, secretKey, token => {
                Debug.Log("LoginBaiduAR GetToken ... run delegate " + token);
                StartCoroutine(
                    ARSingleton_Des<ARLoginRequest>.Instance.OfficialPostLogin(token, m_APPID, appID, userKey,
                        secretKey));
            });
    }
    
    /**
     * 检查是否初始化成功
     
     * @see VPASBundle 
     */ 
    public bool CheckInitSuccess()
    {
        // On Android, iOS and both editor platforms the flag is forced true whatever the login
        // result was. On any other platform the method returns the flag last set by the login
        // handlers, which starts false.
        if (ARGlobalDefs.IsAndroidPlatform())
        {
            m_RequestPostVPASSucceed = true;
            return m_RequestPostVPASSucceed;
        }

        if (ARGlobalDefs.IsIosPlatform())
        {
            m_RequestPostVPASSucceed = true;
            return m_RequestPostVPASSucceed;
        }

        if (ARGlobalDefs.IsEditorWinPlatform())
        {
            m_RequestPostVPASSucceed = true;
            return m_RequestPostVPASSucceed;
        }
        
        if (ARGlobalDefs.IsEditorMacPlatform())
            {
                m_RequestPostVPASSucceed = true;
                return m_RequestPostVPASSucceed;
            }
        return m_RequestPostVPASSucceed;
    }

    /**
     * 处理登录请求成功
     */
    private void HandleRequestSucceed()
    {
        Debug.Log("------>  HandleLoginRequest Succeed");
        // Lets CheckInitSuccess pass on platforms outside its forced list.
        m_RequestPostVPASSucceed = true;
    }

     /**
     * 处理登录请求失败
     */
    private void HandleRequestFailed()
    {
        Debug.LogError("------>  HandleLoginRequest Failed");
        // Clears the flag, so on unlisted platforms later synchronous requests log an error and
        // coroutine requests keep waiting.
        m_RequestPostVPASSucceed = false;
    }
    
    /**
     * 同步请求VPAS 
     * @param vpsRequestData    VPAS入参 
     * @param deviceData        设备数据 
     
     * @see RequestVPASData
     */ 
    public void RequestVPASDataSync(GlobalDataBundles.VPASRequestData vpsRequestData, GlobalDataBundles.DeviceData deviceData)
    {
        // Checks once rather than waiting, so a request made before init succeeds is dropped with
        // a log line.
        if (CheckInitSuccess())
        {
            Debug.Log("Running RequestVPASData");
            // Session is overwritten with the global id before encoding, so any session value the
            // caller set is replaced.
            deviceData.Session = GlobalDataBundles.SESSIONID;
            var parsedVPAS                  = new GlobalDataBundles.ParsedVPSPbData();
            // The freshly constructed value is discarded and replaced by the PBEncode result.
            parsedVPAS = VPASBundleData.Instance.PBEncode(vpsRequestData, deviceData);
            // Encoding runs even with no callback; only delivery is skipped.
            var apiRegisterFinish = m_vpasCallback != null;
            if (apiRegisterFinish)
            {
                m_vpasCallback.OnVPASCallback(parsedVPAS);
            }
        }
        else
        {
            Debug.Log("Running RequestVPASData error!!!!!!");
        }
    }
    
    /**
     * 请求VPAS 
     * @param vpsRequestData    VPAS入参 
     * @param deviceData        设备数据 
     
     * @see RequestVPASData
     * @return null 
     */ 
    public IEnumerator RequestVPASData(GlobalDataBundles.VPASRequestData vpsRequestData, GlobalDataBundles.DeviceData deviceData)
    {
        // Suspends until CheckInitSuccess returns true. The block below is a plain scope that runs
        // once, after the wait ends.
        yield return new WaitUntil(CheckInitSuccess);
        {
            Debug.Log("Running RequestVPASData");
            // Same steps as the synchronous version: overwrite session, encode, then deliver only
            // if a callback is registered.
            deviceData.Session = GlobalDataBundles.SESSIONID;
            var parsedVPAS                  = new GlobalDataBundles.ParsedVPSPbData();
            parsedVPAS = VPASBundleData.Instance.PBEncode(vpsRequestData, deviceData);
            // With no callback the encoded result is simply dropped when the coroutine finishes.
            var apiRegisterFinish = m_vpasCallback != null;
            if (apiRegisterFinish)
            {
                m_vpasCallback.OnVPASCallback(parsedVPAS);
            }
        }
    }
    
}
}
