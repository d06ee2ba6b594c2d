/*
 * Exposes the native vpasplugin library to C# through P/Invoke declarations, and wraps Java helper
 * objects reached through Unity's AndroidJavaObject for authorization, video playback, camera
 * capture and tracking. The enums mirror integer codes that cross into native calls such as
 * init_query_system and track_frame_map, so their numeric values matter, not their names. The Java
 * objects live in static fields. The auth object is created in the constructor. The video, camera
 * and tracker objects exist only after InitAndroidPlugin, or, for video alone,
 * InitAndroidPluginForVideoMock, so every wrapper that calls through them must run after that.
 */
using System;
using SyneLio;
using UnityEngine;

public class AndroidPlugins : ARSingleton_Des<AndroidPlugins>
{
    /// <summary>
    /// Passed as pose_status to track_frame_map, so the native side receives the explicit numbers 0
    /// to 4, or 99.
    /// </summary>
    public enum TrackerStatus
    {
        TrackingStatusNormal = 0,
        TrackingStatusLimitedInitializing = 1,

        TrackingStatusLimitedExcessiveMotion = 2,

        TrackingStatusLimitedInsufficientFeatures = 3,

        TrackingStatusLimitedRelocalizing = 4,

        TrackingStatusLimitedUnknown = 99
    }
    /// <summary>
    /// Passed as tracker_type to init_query_system; the explicit values 0 to 5 are what the native
    /// side reads.
    /// </summary>
    public enum TrackerType
    {
        NO_TRACKER_DATA = 0,
        STANDARD_TRACKER_DATA = 1,
        VIO_ARKIT_DATA = 2,
        VIO_ARCORE_DATA = 3,
        IMU_IPHONE = 4,
        IMU_ANDROID =5,
    }
    /**
* 帧类型
*/
    public enum FrameType {
        /// <summary>
        /// No explicit values are given, so TYPE_YUV is 0 and TYPE_GRAY is 4; reordering the
        /// members changes what track_frame_map receives.
        /// </summary>
        TYPE_YUV, TYPE_RGB, TYPE_BGR, TYPE_RGBA, TYPE_GRAY
    }

    /// <summary>
    /// Numbering starts at 2, so no member has the value 0 or 1.
    /// </summary>
    public enum WorkType
    {
        WORK_LOCALIZATION = 2,
        WORK_NAVIGATION = 3,
    }
    /**
* 返回类型
*/
    public enum ReturnType
    {

        RETURN_LONGTITUDE_LATITUDE,
        RETURN_6DOF_POSE
    }

    /**
     * 传输数据类型
     */
    public enum SendTrackerType
    {
        /// <summary>
        /// Only the first member is numbered, so SEND_IMU_DATA is 2 and SEND_VIO_DATA is 3.
        /// </summary>
        SEND_NO_TRACKER_DATA = 1,
        SEND_IMU_DATA,
        SEND_VIO_DATA
    }

    /// <summary>
    /// A delegate handed to a native register function must stay referenced for as long as native
    /// code may call it, or the garbage collector can reclaim it.
    /// </summary>
    public delegate void CallBack(IntPtr data, int trackID, int size);

    public delegate void GetLocationCallBack(IntPtr data, int size);

    //发送初始化数据
    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static IntPtr send_data_unity();

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static IntPtr track_frame();

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static GlobalDataBundles.CameraFrameData decode_video_android();

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static bool get_video_end();

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static int release();

    /// <summary>
    /// The result struct is returned by value, so its layout must match the native definition field
    /// for field.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static GlobalDataBundles.VPASReturnData render_and_track_frame(double timestamp);

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static GlobalDataBundles.CameraFrameData render_frame_only_loc(double timestamp);

    /// <summary>
    /// Each setter takes the string together with a separately passed length, which the caller
    /// supplies.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static void set_phone_type(string phoneType, int length);

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static void set_session_id(string sessionID, int length);

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static void set_user_id(string userID, int length);

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static void set_version(string version, int length);

    /**
     * 注册pb解码server返回数据的回调函数
     */
    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static bool register_function_callback(CallBack callback);


    /**
     * 注册获取设备定位回调函数
     */
    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static bool register_function_callback_getlocation(GetLocationCallBack callback);

    /**
 * 解析数据 回调函数回传解析数据
 */
    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static GlobalDataBundles.VPASResultDataList pb_decode(byte[] pbBuffer, int trackID, int size);

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static IntPtr get_version();



    /// <summary>
    /// Returns a pointer into native memory, which can feed the IntPtr overloads of resize_image,
    /// crop_image and rotate_image without copying back into a managed array.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static IntPtr convert_rgb_to_gray(byte[] rgb, int width, int height);

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static IntPtr resize_image(IntPtr source, int src_width, int src_height, int dst_width, int dst_height);

    /// <summary>
    /// When the last two arguments are omitted, 1280 and 720 are filled in at the call site.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static IntPtr crop_image(IntPtr source, int src_width, int src_height, int dst_width = 1280, int dst_height = 720);

    /// <summary>
    /// This overload passes a managed array for the duration of the call; the IntPtr overload below
    /// is for buffers already in native memory.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static IntPtr rotate_image(byte[] imageData, int width, int height, int degree);

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static IntPtr rotate_image(IntPtr imageData, int width, int height, int degree);

    /**
     * 编码 发送数据, 并获取rgb和mat的首地址
     */
    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static GlobalDataBundles.PbBuffer pb_encode(GlobalDataBundles.VPASRequestData vpsRequestData, GlobalDataBundles.DeviceData deviceData);

    /***
     * 解析VPS回包，只有定位
     */
    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static bool pb_decode_only_loc(byte[] pbBuffer, int size,
                                                   ref GlobalDataBundles.ParsedVPSPbData parsedVPSData);

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static void release_data_processor();


    //Get location data
    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static int get_location_data(byte[] pbBuffer, int size);
    
    //Localization
    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public extern static GlobalDataBundles.VPASPoseResult get_pose();

    /// <summary>
    /// The intrinsic and distortion pointers must reference unmanaged buffers that are valid during
    /// the call, and the enums are passed as their integer values.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public static extern int init_query_system(int frame_width, int frame_height, IntPtr camera_intrinsic, IntPtr camera_distort, WorkType work_type, TrackerType tracker_type, string config_dir, ReturnType return_type,int tracker_fps);

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public static extern int track_frame_map(IntPtr frame_data,double timestamp,IntPtr imu , IntPtr vio, TrackerStatus pose_status, IntPtr magnet, int querytype, FrameType frametype);

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public static extern int reset_lib();

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public static extern int release_lib();

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public static extern int pause_vpas_loc();

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public static extern int resume_vpas_loc();

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public static extern bool init_video(string videoPath);

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public static extern GlobalDataBundles.CameraFrameData decode_video();

    [System.Runtime.InteropServices.DllImport("vpasplugin")]
    public static extern void release_decoder();

    /// <summary>
    /// Static, so every instance shares it, and each construction replaces it.
    /// </summary>
    private static AndroidJavaObject authModuleObject;

    private static AndroidJavaObject nativeVideoObject;

    private static AndroidJavaObject nativECameraObject;
    private static AndroidJavaObject nativeTracker;

    /// <summary>
    /// Holds a CallBack delegate so that it stays reachable after registration with
    /// register_function_callback.
    /// </summary>
    public CallBack callback;

    public GetLocationCallBack getLocationCallBack;
            
    /// <summary>
    /// Only the auth object is created here; the video, camera and tracker objects wait for
    /// InitAndroidPlugin.
    /// </summary>
    public AndroidPlugins()
    {
        ARDebugBAR.Log("AndroidPlugins construct!!!");
        authModuleObject = new AndroidJavaObject("com.baiduar.vpasplugin.AuthModule");
    }

    public void InitAuthModule()
    {

        // The using block disposes the Java class handle once the activity has been read from it.
        using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            // Getting the activty context of the java application 
            AndroidJavaObject activityContext = playerClass.GetStatic<AndroidJavaObject>("currentActivity");

            // With no activity, initAuth is never called, so a later GetAuthResult reports
            // whatever the Java object holds without initialization.
            if (activityContext == null)
            {
                ARDebugBAR.LogError("Could not load activity context!");
                return;
            }
        
            authModuleObject.Call("initAuth", activityContext);
        }
    }

    public int GetAuthResult()
    {

        return authModuleObject.Call<int>("getAuthResult");

    }

    /// <summary>
    /// Like the other video wrappers, this throws a NullReferenceException if InitAndroidPlugin or
    /// InitAndroidPluginForVideoMock has not run.
    /// </summary>
    public void Init()
    {
        nativeVideoObject.Call("init");
    }

    public int UpdateTexture()
    {
        return nativeVideoObject.Call<int>("updateTexture");
    }

    public bool InitVideoDecoder()
    {
        return nativeVideoObject.Call<bool>("initVideoManager");
    }

    public void SetVideoPath(string videoPath)
    {
        nativeVideoObject.Call("setVideoPath", videoPath);
    }

    public void StopThread()
    {
        nativeVideoObject.Call("stopSendFrameThread");
    }

    public byte[] GetFrameDataFromAndroid()
    {
        return nativeVideoObject.Call<byte[]>("getFrameDataFromAndroid");

    }

    #region 获取camera数据
    /// <summary>
    /// Requires the camera object created by InitAndroidPlugin; the mock-video initializer does not
    /// create it.
    /// </summary>
    public bool OpenCamera(int cameraIndex)
    {
        bool ret = nativECameraObject.Call<bool>("openCamera", cameraIndex);
        return ret;
    }

    public void StopCamera()
    {
        nativECameraObject.Call("stopCamera");
    }


    public void InitTracker(bool withVO)
    {
        nativeTracker.Call("initTracker", withVO);
    }

    /// <summary>
    /// The Java side selects its initTracker overload by argument count and types; the float array
    /// arrives as a Java float array.
    /// </summary>
    public void InitTracker(bool withVO, float[] cameraIntrinsics)
    {
        nativeTracker.Call("initTracker", withVO, cameraIntrinsics);
    }

    public void SetMockCamera()
    {
        nativeTracker.Call("setMockCamera");
    }
    #endregion
    public void RequestCameraPermission()
    {
    }

    public void RequestWriteReadSDCardPermission()
    {
        if (!ARGlobalDefs.IsAndroidPlatform())
        {
            return;
        }
    }

    //获取文件路径
    public string[] GetVideoFilePaths(string path)
    {
        string[] videoPathArray;
        // Both guards return null rather than an empty array, so callers must null-check the
        // result.
        if (string.IsNullOrEmpty(path))
        {
            ARDebugBAR.LogError("没有找到视频文件");
            return null;
        }
        if (nativeVideoObject == null)
        {
            ARDebugBAR.LogError("VideoManager 未初始化成功");
            return null;
        }

        // For example, a valid folder path yields the string array built on the Java side, passed
        // through unchanged.
        videoPathArray = nativeVideoObject.Call<string[]>("getVideoFilePaths", path);
        return videoPathArray;
    }

    //开关视频播放
    public void SetPaused(bool isPaused)
    {
        nativeVideoObject.Call("setPaused", isPaused);
    }

    /// <summary>
    /// Each call builds new video, camera and tracker objects and overwrites the static fields, so
    /// the previous Java objects are no longer referenced here.
    /// </summary>
    public void InitAndroidPlugin()
    {
        nativeVideoObject = new AndroidJavaObject("com.baiduar.vpasunityplugin.VideoManager");
        
        if (nativeVideoObject == null)
        {
            ARDebugBAR.Log("Start nativeVideoObject is null");
        }

        nativECameraObject = new AndroidJavaObject("com.baiduar.vpasunityplugin.CameraManagerThread");
       
        if (nativECameraObject == null)
        {
            ARDebugBAR.Log("can not find com.baiduar.vpasunityplugin.CameraManager class");
        }

        nativeTracker = new AndroidJavaObject("com.baiduar.vpasunityplugin.VPASManager");
       
        if (nativeTracker == null)
        {
            ARDebugBAR.Log("Can not find com.baiduar.vpasunityplugin.VPASManager");
        }

    }

    /// <summary>
    /// Only the video object is replaced here, and it comes from a different Java package than in
    /// InitAndroidPlugin; the camera and tracker fields keep their previous values.
    /// </summary>
    public void InitAndroidPluginForVideoMock()
    {
        nativeVideoObject = new AndroidJavaObject("com.baiduar.vpasplugin.VideoManager");

        if (nativeVideoObject == null)
        {
            ARDebugBAR.Log("Start nativeVideoObject is null");
        }
    }
}
