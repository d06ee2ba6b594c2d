/*
 * Declares native bindings for a visual positioning library on three targets, plus a small routing
 * layer over them. IosPlugins binds functions linked into the iOS app. MacOSPlugins binds the same
 * calls from a desktop library used in the editor. LibCameraManager drives an Android camera
 * object and a few Android native functions. VPASBundleData picks the binding for the current
 * platform to turn request data into a pb buffer, sends the bytes through HttpTaskUtility, and
 * decodes a pb reply into ParsedVPSPbData, keeping the last decoded poses in two 12-float arrays.
 * URLUtils joins a changeable server prefix with fixed paths.
 */
using System;
using System.Runtime.InteropServices;
using AOT;

/// <summary>
/// Every extern here is resolved from "__Internal", meaning code linked into the iOS app binary
/// rather than a separate dynamic library; signatures, struct layouts and enum numbers must match
/// the native side exactly, because a mismatch is not caught at compile time.
/// </summary>
public class IosPlugins : SyneLio.ARSingleton_Des<IosPlugins>
{
    /// <summary>
    /// data arrives as a raw native pointer, so a handler has to copy size bytes out with Marshal
    /// before treating them as managed data.
    /// </summary>
    public delegate void CallBack(IntPtr data, int trackID, int size);
   
    public delegate void GetLocationCallBack(IntPtr data, int size);

    /// <summary>
    /// A delegate handed to register_function_callback must stay referenced from managed code for
    /// as long as native code may invoke it; these singleton fields give it a place to live.
    /// </summary>
    public CallBack callback;
    public GetLocationCallBack getLocationCallBack;

    /// <summary>
    /// The string parameter is marshaled from a native char pointer into a managed string before
    /// the handler runs.
    /// </summary>
    public delegate void CallBackAIP(string info);

    #region IosPlugin9 Function 

    [DllImport("__Internal")]
    public static extern void test_ios();

    [DllImport("__Internal")]
    public static extern bool start_camera();

    [DllImport("__Internal")]
    public static extern void stop_camera();

    /// <summary>
    /// The struct comes back by value, so GlobalDataBundles.CameraFrameData must have the same
    /// field order and sizes as its native counterpart.
    /// </summary>
    [DllImport("__Internal")]
    public static extern GlobalDataBundles.CameraFrameData get_frame_data();

    [DllImport("__Internal")]
    public static extern int get_frame_count();

    /// <summary>
    /// The string is marshaled as a null-terminated ANSI char pointer by default; the length is
    /// passed alongside it as a separate argument.
    /// </summary>
    [DllImport("__Internal")]
    public static extern void set_phone_type(string phoneType, int length);

    [DllImport("__Internal")]
    public static extern void set_session_id(string sessionID, int length);

    [DllImport("__Internal")]
    public static extern void set_user_id(string userID, int length);

    [DllImport("__Internal")]
    public static extern void set_version(string version, int length);

    [DllImport("__Internal")]
    public static extern GlobalDataBundles.VPASReturnData track_frame(double timestamp);

    #endregion
    #region Ios需要的函数

    [DllImport("__Internal")]
    public static extern void init_tracker();

    /// <summary>
    /// cameraIntrinsics is a raw pointer, so the caller must allocate or pin that memory and keep
    /// it valid for the duration of the call.
    /// </summary>
    [DllImport("__Internal")]
    public static extern void init_tracker_with_camera(IntPtr cameraIntrinsics);
    
    
    /// <summary>
    /// The delegate is marshaled to a native function pointer; under AOT compilation the target
    /// needs to be a static method marked MonoPInvokeCallback, as LogMessageFromCpp shows below.
    /// </summary>
    [DllImport("__Internal")]
    public static extern bool register_function_callback(CallBack callback);

    [DllImport("__Internal")]
    public static extern bool register_function_callback_getlocation(GetLocationCallBack callback);

    /// <summary>
    /// Returns a native pointer rather than a managed string, so callers convert it themselves, for
    /// example with Marshal.PtrToStringAnsi.
    /// </summary>
    [DllImport("__Internal")]
    public static extern IntPtr get_version();

    #endregion


    #region Ios 2.0
    [DllImport("__Internal")]
    public static extern int init_auth(string licensePath);

    /// <summary>
    /// size tells native code how many bytes of pbBuffer to read, so it must not exceed
    /// pbBuffer.Length.
    /// </summary>
    [DllImport("__Internal")]
    public static extern GlobalDataBundles.VPASResultDataList pb_decode(byte[] pbBuffer, int trackID, int size);

    /// <summary>
    /// The returned PbBuffer points at native memory; PBEncode below copies PbBufferLength bytes
    /// out of it and then releases PbBufferData with Marshal.FreeHGlobal.
    /// </summary>
    [DllImport("__Internal")]
    public static extern GlobalDataBundles.PbBuffer pb_encode(GlobalDataBundles.VPASRequestData vpsRequestData, GlobalDataBundles.DeviceData deviceData);
    /// <summary>
    /// Writes its result into a caller-supplied PbBuffer through the ref parameter instead of
    /// returning it.
    /// </summary>
    [DllImport("__Internal")]
    public static extern void pb_encode2(GlobalDataBundles.VPASRequestData vpsRequestData, GlobalDataBundles.DeviceData deviceData, ref GlobalDataBundles.PbBuffer pbBuffer);

    /// <summary>
    /// pb字符串解析，只用于定位
    /// </summary>
    /// <param name="pbBuffer"></param>
    /// <param name="size"></param>
    /// <param name="parsedVPSData"></param>
    /// <returns></returns>
    [DllImport("__Internal")]
    public static extern bool pb_decode_only_loc(byte[] pbBuffer, int size, ref GlobalDataBundles.ParsedVPSPbData parsedVPSData);
    
    /// <summary>
    /// Two overloads accept the same pixels either as a managed array or as a native pointer; both
    /// return a native pointer to the rotated image.
    /// </summary>
    [DllImport("__Internal")]
    public static extern IntPtr rotate_image(byte[] imageData, int width, int height, int degree);
    [DllImport("__Internal")]
    public static extern IntPtr rotate_image(IntPtr imageData, int width, int height, int degree);
    [DllImport("__Internal")]
    public static extern IntPtr resize_image(byte[] source, int src_width, int src_height, int dst_width, int dst_height);
    [DllImport("__Internal", EntryPoint = "test_save_image")]
    private static extern void test_save_image(IntPtr imageData, int width, int height);
    
    [DllImport("__Internal")]
    public static extern int get_location_data(byte[] pbBuffer, int size);
    
    [DllImport("__Internal")]
    public static extern GlobalDataBundles.VPASPoseResult get_pose();

    #endregion

    #region 6.0

    /// <summary>
    /// The enum parameters cross as their int values: work_type is 2 or 3, return_type is 0 or 1,
    /// and tracker_type is 0 through 5.
    /// </summary>
    [DllImport("__Internal")]
    public static extern int init_query_system(int frame_width, int frame_height, IntPtr camera_intrinsic,
        IntPtr camera_distort, WorkType work_type, TrackerType tracker_type, string config_dir,
        ReturnType return_type, int tracker_fps);

    /// <summary>
    /// frame_data is read according to frametype (0 is YUV up to 4 for gray), and pose_status
    /// crosses as its TrackerStatus number, for example 99 for unknown.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "track_frame_map")]
    public static extern int track_frame_map(IntPtr frame_data, double timestamp, IntPtr imu,
        IntPtr vio, TrackerStatus pose_status, IntPtr magnet, int querytype, FrameType frametype);

    [DllImport("__Internal")]
    public static extern int reset_lib();

    [DllImport("__Internal")]
    public static extern int release_lib();


    #endregion

    #region vps release 2.0
   
        [DllImport("__Internal")]
        public static extern int pause_vpas_loc();

        [DllImport("__Internal")]
        public static extern int resume_vpas_loc();
        
       

        #endregion

    #region vps release 3.0

        [DllImport("__Internal")]
        public static extern bool init_video(string videoPath);

        [DllImport("__Internal")]
        public static extern GlobalDataBundles.CameraFrameData decode_video();

        [DllImport("__Internal")]
        public static extern void release_decoder();

        [DllImport("__Internal")]
        public static extern void InitPath_AIP(string mpath);

        [DllImport("__Internal")]
        public static extern void SetAuthHost_AIP(string host);

        [DllImport("__Internal")]
        public static extern void GetTokenWithSuccess_AIP(CallBackAIP successCallback, CallBackAIP failCallBack);
       
    #endregion

    /// <summary>
    /// These three wrappers forward their arguments unchanged; the callbacks must stay referenced
    /// until native code has called them.
    /// </summary>
    public static void GetTokenWithSuccessHandlerDll(CallBackAIP successCallback, CallBackAIP failCallBack)
    {
        GetTokenWithSuccess_AIP(successCallback, failCallBack);
    }

    public static void InitPathDll(string mpath)
    {
        InitPath_AIP(mpath);
    }

    public static void SetAuthHostDll(string host)
    {
        SetAuthHost_AIP(host);
    }

    /// <summary>
    /// Values are explicit and go to native code as ints, so renumbering any member changes what
    /// the library receives.
    /// </summary>
    public enum TrackerType
    {
        NO_TRACKER_DATA = 0,
        STANDARD_TRACKER_DATA = 1,
        VIO_ARKIT_DATA = 2,
        VIO_ARCORE_DATA = 3,
        IMU_IPHONE = 4,
        IMU_ANDROID = 5
    };

    /// <summary>
    /// Only the first value is explicit, so TYPE_RGB is 1, TYPE_BGR 2, TYPE_RGBA 3 and TYPE_GRAY 4;
    /// inserting a member shifts every later one.
    /// </summary>
    public enum FrameType
    {
        TYPE_YUV = 0,
        TYPE_RGB ,
        TYPE_BGR ,
        TYPE_RGBA ,
        TYPE_GRAY ,
    };

    /// <summary>
    /// WORK_LOCALIZATION: 定位模式，返回世界坐标、经纬度、朝向角。适用 AR 导航，AR 博物馆场景。
    /// WORK_NAVIGATION：  导航模式，尚未开放。适用原子服务场景。
    /// </summary>
    public enum WorkType
    {
        /// <summary>
        /// There are no members for 0 or 1, so default(WorkType) is 0 and matches no named value.
        /// </summary>
        WORK_LOCALIZATION = 2,
        WORK_NAVIGATION = 3
    };

    /// <summary>
    /// RETURN_LONGTITUDE_LATITUDE： 返回经纬度、朝向角，适用于定位场景。 异步调用 get_location_data
    /// RETURN_6DOF_POSE： 返回完整的变换矩阵 6DOF Pose，适用于视觉渲染场景。
    /// </summary>
    public enum ReturnType
    {
        RETURN_LONGTITUDE_LATITUDE = 0,
        RETURN_6DOF_POSE = 1
    };

    /// <summary>
    /// Numbering starts at 1, so SEND_IMU_DATA is 2 and SEND_VIO_DATA is 3.
    /// </summary>
    public enum SendTrackerType
    {
        SEND_NO_TRACKER_DATA = 1,
        SEND_IMU_DATA,
        SEND_VIO_DATA,
    }

    /// <summary>
    /// Members after the first count up implicitly from 0 to 4, and TrackingStatusLimitedUnknown
    /// jumps to 99.
    /// </summary>
    public enum TrackerStatus
    {
        TrackingStatusNormal = 0, // During normal tracking
        TrackingStatusLimitedInitializing,       // During initialization of VIO
        TrackingStatusLimitedExcessiveMotion,     // During excessive frame-to-frame camera motion
        TrackingStatusLimitedInsufficientFeatures, // During low detected feature points
        TrackingStatusLimitedRelocalizing,        // During recovery after tracking has been lost
        TrackingStatusLimitedUnknown = 99,        // Unknown
    };
}

public class LibCameraManager : SyneLio.ARSingleton_Des<LibCameraManager>
{
    /// <summary>
    /// Static, so shared by every instance; it is null until InitAndroidPlugin runs, and OpenCamera
    /// or StopCamera called before that throws NullReferenceException.
    /// </summary>
    private static UnityEngine.AndroidJavaObject cameraInstance;

    public bool OpenCamera(int cameraIndex)
    {
        // Calls the Java method openCamera on the wrapped object through JNI and returns its bool
        // result.
        return cameraInstance.Call<bool>("openCamera", cameraIndex);
    }

    public void StopCamera()
    {
        cameraInstance.Call("stopCamera");
    }

    public void InitAndroidPlugin()
    {
        // Creates the Java object by its fully qualified class name, and its instance is what
        // OpenCamera and StopCamera call into.
        cameraInstance = new UnityEngine.AndroidJavaObject("com.baiduar.vpasunityplugin.CameraManagerThread");

        if (cameraInstance == null)
        {
            SyneLio.ARDebugBAR.Log("can not find com.baiduar.vpascore.CameraManager class");
        }

        
    }

    #region Camere 2.0

    /// <summary>
    /// These externs load from the named native library on Android rather than from "__Internal".
    /// </summary>
    [DllImport("baiduarvpas")]
    public static extern IntPtr send_data_unity();

    [DllImport("baiduarvpas")]
    public static extern bool get_video_end();

    [DllImport("baiduarvpas")]
    public static extern int release();

    #endregion

    #region Camera vps release 3.0

    [DllImport("baiduarvpas")]
    public static extern GlobalDataBundles.CameraFrameData render_and_track_frame(double timestamp);

    #endregion
}
 
public class VPASBundleData : SyneLio.ARSingleton_Des<VPASBundleData>
{

    /// <summary>
    /// Chooses the Android, iOS or editor binding; if none of the platform checks match,
    /// resultStatus stays false and the failure branch returns. length goes to native code as
    /// given, independent of value.Length.
    /// </summary>
    public GlobalDataBundles.ParsedVPSPbData PBDecode(byte[] value, int length)
    {
        SyneLio.ARDebugBAR.Log(":length = " + value.Length + "  pbDecode -----> " + value + ":length = " + value.Length);
        GlobalDataBundles.ParsedVPSPbData parsedVPSData = new GlobalDataBundles.ParsedVPSPbData();

        bool resultStatus = false;
        if (SyneLio.ARGlobalDefs.IsAndroidPlatform())
        {
            resultStatus = AndroidPlugins.pb_decode_only_loc(value, length, ref parsedVPSData);
        }
        else if (SyneLio.ARGlobalDefs.IsIosPlatform())
        {
            resultStatus = IosPlugins.pb_decode_only_loc(value, length, ref parsedVPSData);
        }
        else if (SyneLio.ARGlobalDefs.IsEditorMacPlatform() || SyneLio.ARGlobalDefs.IsEditorWinPlatform())
        {
            resultStatus = MacOSPlugins.pb_decode_only_loc(value, length, ref parsedVPSData);
        }

        // ServerReturnSuccess is set true on this path as well as on success, so it does not tell
        // the two apart; VPSStatus is what records the failed decode.
        if (!resultStatus)
        {
            parsedVPSData.VPSStatus = false;
            GlobalDataBundles.ServerReturnSuccess = true;
            return parsedVPSData;
        }

        // Copies 12 floats from each native pointer, the arrays' lengths, so each pointer must
        // reference at least 12 floats; the arrays are overwritten on every successful decode.
        Marshal.Copy(parsedVPSData.VPSPose, VPSPoseArray, 0, VPSPoseArray.Length);
        Marshal.Copy(parsedVPSData.TrackerPose, trackPoseArray, 0, trackPoseArray.Length);

        SyneLio.ARDebugBAR.Log("pbDecode parsedVPSData = " + parsedVPSData.Scale + ":" + parsedVPSData.VPSStatus.ToString() + ":" + parsedVPSData.FrameId + ":" + VPSPoseArray[0] + ":" + VPSPoseArray[1] + ":" + trackPoseArray[0] + ":" + trackPoseArray[1]);

        GlobalDataBundles.ServerReturnSuccess = true;
        return parsedVPSData;
    }

    /// <summary>
    /// Converts request and device data into bytes with the platform binding, copies them into
    /// managed memory, frees the native buffer and posts the bytes; whatever TrackFrameInServer
    /// returns becomes the result.
    /// </summary>
    public GlobalDataBundles.ParsedVPSPbData PBEncode(GlobalDataBundles.VPASRequestData vpsRequestData, GlobalDataBundles.DeviceData deviceData)
    {
        SyneLio.ARDebugBAR.Log("pbEncode -----> " + vpsRequestData.FrameId + ":" + vpsRequestData.Timestamp);

        GlobalDataBundles.ParsedVPSPbData parsedVPSData = new GlobalDataBundles.ParsedVPSPbData();
        GlobalDataBundles.PbBuffer pbBuffer = new GlobalDataBundles.PbBuffer();

        if (SyneLio.ARGlobalDefs.IsAndroidPlatform())
        {
            pbBuffer = AndroidPlugins.pb_encode(vpsRequestData, deviceData);
        }

        else if (SyneLio.ARGlobalDefs.IsIosPlatform())
        {
            pbBuffer = IosPlugins.pb_encode(vpsRequestData, deviceData);
        }
        else if (SyneLio.ARGlobalDefs.IsEditorMacPlatform() || SyneLio.ARGlobalDefs.IsEditorWinPlatform())
        {
            pbBuffer = MacOSPlugins.pb_encode(vpsRequestData, deviceData);
        }

        {
            // Reads PbBufferLength / 2 UTF-16 characters only for the log line; a 10-byte buffer
            // yields 5 characters, and an odd length leaves the last byte unread.
            string pbBufferString = Marshal.PtrToStringUni(pbBuffer.PbBufferData, pbBuffer.PbBufferLength / 2);
            Int32 newlength = pbBuffer.PbBufferLength;
            // Marshal.SizeOf on an IntPtr gives the pointer size, 8 on a 64-bit process, not the
            // buffer size.
            SyneLio.ARDebugBAR.Log("pbBufferString = " + pbBufferString + ":" + newlength + ":" + Marshal.SizeOf(pbBuffer.PbBufferData));

            // The bytes are copied into a managed array before FreeHGlobal so they survive the
            // release; PbBufferData must not be read after that call.
            byte[] sendData = new byte[newlength];
            Marshal.Copy(pbBuffer.PbBufferData, sendData, 0, sendData.Length);
            Marshal.FreeHGlobal(pbBuffer.PbBufferData);


            parsedVPSData = SyneLio.ARSingleton_Des<HttpTaskUtility>.Instance.TrackFrameInServer(sendData);
        }
        return parsedVPSData;
    }

    #region Instance Fileds

    /// <summary>
    /// The array length sets how many floats PBDecode copies from each native pointer, so changing
    /// it changes the copy count.
    /// </summary>
    private float[] VPSPoseArray = new float[12];
    private float[] trackPoseArray = new float[12];

    #endregion
}
/// <summary>
/// Binds the same library API from the desktop library named vpasplugin; VPASBundleData uses these
/// when running in the Mac or Windows editor.
/// </summary>
public class MacOSPlugins : SyneLio.ARSingleton_Des<MacOSPlugins>
{
    public delegate void CallBack(System.IntPtr data, int trackID, int size);
    
    public delegate void GetLocationCallBack(System.IntPtr data, int size);

    public CallBack callback;
    public GetLocationCallBack getLocationCallBack;

    #region plugins9.0
    [DllImport("vpasplugin")]
    public static extern bool init_video(string videoPath);

    [DllImport("vpasplugin")]
    public static extern GlobalDataBundles.CameraFrameData decode_video();

    [DllImport("vpasplugin")]
    public static extern void release_decoder();


    #endregion
    #region 检测接口

    [DllImport("vpasplugin")]
    public static extern IntPtr get_version();

    [DllImport("vpasplugin")]
    public static extern bool register_function_callback(CallBack callback);

    [DllImport("vpasplugin")]
    public static extern bool register_function_callback_getlocation(GetLocationCallBack callback);
    
    /// <summary>
    /// Hands native code the log callback it will call with message bytes; ShowLog below supplies
    /// the long-lived delegate.
    /// </summary>
    [DllImport("vpasplugin")]
    public static extern void init_csharp_delegate(LogDelegate log);
    #endregion


    #region VPAS 2.0

    [DllImport("vpasplugin")]
    public static extern GlobalDataBundles.PbBuffer pb_encode(GlobalDataBundles.VPASRequestData vpsRequestData, GlobalDataBundles.DeviceData deviceData);


    [DllImport("vpasplugin")]
    public static extern bool pb_decode_only_loc(byte[] pbBuffer, int size, ref GlobalDataBundles.ParsedVPSPbData parsedVPSData);



    [DllImport("vpasplugin")]
    public static extern void set_phone_type(string phoneType, int length);

    [DllImport("vpasplugin")]
    public static extern void set_session_id(string sessionID, int length);

    [DllImport("vpasplugin")]
    public static extern void set_user_id(string userID, int length);

    [DllImport("vpasplugin")]
    public static extern void set_version(string version, int length);

    /// <summary>
    /// 异步返回定位数据
    /// </summary>
    /// <param name="pbBuffer"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    [DllImport("vpasplugin")]
    public static extern int get_location_data(byte[] pbBuffer, int size);

    /// <summary>
    /// Same inputs as get_location_data, but returns a VPASLocationDataList by value instead of an
    /// int.
    /// </summary>
    [DllImport("vpasplugin")]
    public static extern GlobalDataBundles.VPASLocationDataList get_location_data2(byte[] pbBuffer, int size);

    /// <summary>
    /// 重定位功能，考虑到会话时间过长的情况
    /// </summary>
    /// <param name="session"></param>
    /// <param name="size"></param>
    [DllImport("vpasplugin")]
    public static extern void set_location_data(byte[] session, int size);

    /// <summary>
    /// 异步获取6DofPose
    /// </summary>
    /// <returns></returns>
    [DllImport("vpasplugin")]
    public static extern GlobalDataBundles.VPASPoseResult get_pose();



    #endregion
    #region 6.0

    [DllImport("vpasplugin")]
    public static extern int init_query_system(int frame_width, int frame_height, IntPtr camera_intrinsic,
        IntPtr camera_distort, WorkType work_type, TrackerType tracker_type, string config_dir,
        ReturnType return_type, int tracker_fps);

    [DllImport("vpasplugin")]
    public static extern int track_frame_map(IntPtr frame_data, double timestamp, IntPtr imu,
        IntPtr vio, TrackerStatus pose_status, IntPtr magnet, int querytype, FrameType frametype);

    [DllImport("vpasplugin")]
    public static extern int reset_lib();

    [DllImport("vpasplugin")]
    public static extern int release_lib();

    

    [DllImport("vpasplugin")]
    public static extern GlobalDataBundles.VPASResultDataList pb_decode(
        byte[] pbBuffer, int trackID, int size);

    #endregion  
    #region 2.0

    [DllImport("vpasplugin")]
    public static extern int pause_vpas_loc();

    [DllImport("vpasplugin")]
    public static extern int resume_vpas_loc();

       

    #endregion

    #region  Log 

    /// <summary>
    /// The attribute lets an AOT build generate a native entry point for this static method. The
    /// message is read as exactly iSize ANSI bytes, so native code need not null-terminate it.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(LogDelegate))]
    public static void LogMessageFromCpp(IntPtr message, int iSize)
    {
        UnityEngine.Debug.Log("SIZE = " + iSize);
        UnityEngine.Debug.Log(Marshal.PtrToStringAnsi(message, iSize));
    }

    /// <summary>
    /// The native library keeps the delegate it is given, so it is held in a static field for the
    /// life of the process; a temporary delegate could be collected while native code still calls it.
    /// </summary>
    public static void ShowLog()
    {
        MacOSPlugins.init_csharp_delegate(MacOSPlugins.logDelegate);
    }

    /// <summary>
    /// Initialized when the type is initialized, so it already exists when ShowLog first reads it.
    /// </summary>
    private static readonly LogDelegate logDelegate = MacOSPlugins.LogMessageFromCpp;

    /// <summary>
    /// Must match the native callback's signature: a char pointer followed by a byte count.
    /// </summary>
    public delegate void LogDelegate(IntPtr message, int iSize);


    #endregion

    /// <summary>
    /// These enums are separate types from the ones nested in IosPlugins with the same numbers, so
    /// a value of one needs a cast before it can be passed to the other class's externs.
    /// </summary>
    public enum TrackerType
    {
        NO_TRACKER_DATA = 0,
        STANDARD_TRACKER_DATA = 1,
        VIO_ARKIT_DATA = 2,
        VIO_ARCORE_DATA = 3,
        IMU_IPHONE = 4,
        IMU_ANDROID = 5
    };

    public enum FrameType
    {
        TYPE_YUV = 0,
        TYPE_RGB,
        TYPE_BGR,
        TYPE_RGBA,
        TYPE_GRAY,
    };

    /// <summary>
    /// WORK_LOCALIZATION: 定位模式，返回世界坐标、经纬度、朝向角。适用 AR 导航，AR 博物馆场景。
    /// WORK_NAVIGATION：  导航模式，尚未开放。适用原子服务场景。
    /// </summary>
    public enum WorkType
    {
        WORK_LOCALIZATION = 2,
        WORK_NAVIGATION = 3
    };

    /// <summary>
    /// RETURN_LONGTITUDE_LATITUDE： 返回经纬度、朝向角，适用于定位场景。 异步调用 get_location_data
    /// RETURN_6DOF_POSE： 返回完整的变换矩阵 6DOF Pose，适用于视觉渲染场景。
    /// </summary>
    public enum ReturnType
    {
        RETURN_LONGTITUDE_LATITUDE = 0,
        RETURN_6DOF_POSE = 1
    };

    public enum SendTrackerType
    {
        SEND_NO_TRACKER_DATA = 1,
        SEND_IMU_DATA,
        SEND_VIO_DATA,
    }

    public enum TrackerStatus
    {
        TrackingStatusNormal = 0, // During normal tracking
        TrackingStatusLimitedInitializing,       // During initialization of VIO
        TrackingStatusLimitedExcessiveMotion,     // During excessive frame-to-frame camera motion
        TrackingStatusLimitedInsufficientFeatures, // During low detected feature points
        TrackingStatusLimitedRelocalizing,        // During recovery after tracking has been lost
        TrackingStatusLimitedUnknown = 99,        // Unknown
    };
}

public class URLUtils
{

    // AR SDK服务域名
    public static string URL_AR_PREFIX = "https://ar-service.example";

    /// <summary>
    /// Every path starts with "/", so the prefix should have no trailing slash; a prefix ending in
    /// "x/" yields "x//artrack-bos/queryarresource".
    /// </summary>
    private static string PATH_QUERY_RESOURCE = "/artrack-bos/queryarresource";
    private static string PATH_RECOMMEND = "/artrack-bos/queryarrecommend";
    private static string PATH_UPLOAD_SHARE = "/artrack-bos/share/shareupload";
    private static string PATH_REFINE_DEVICE = "/artrack-bos/content/onlinefeature";
    private static string PATH_CLOUD_REFINE = "/artrack-bos/content/recognizeimgvis";
    private static string PATH_LOADING_IMGSERIES = "/artrack-bos/content/zipquery";
    private static string PATH_LOGO_RECOGNIZE = "/artrack-bos/content/RecognizeLogoVis";

    // VPS 相关
    private static string VPS_CAST_LIST = "/ar-vps-ui/getcaselist";
    private static string VPS_CREATE_SESSION = "/ar-vps-ui/createsession";
    private static string VPS_DESTORY_SESSION = "/ar-vps-ui/sessiondestory";
    private static string VPS_TRACK_FRAME = "/ar-vps-ui/trackframe";
    private static string VPS_CHECK_POI = "/ar-vps-ui/checkpoi";

    private static string STATISTIC = "/artrack/count_ar";
    private static string PERFORMANCE_STATISTIC = "/artrack-bos/performance/infos";
    private static string PERFORMANCE_CONTROL = "/artrack-bos/performance/items";

    /// <summary>
    /// Returns a fixed address that is not built from URL_AR_PREFIX, so setDebugServer has no
    /// effect on it.
    /// </summary>
    public static string getAipAuthUrl() 
    {
        return "https://aip.baidubce.com/rpc/2.0/brain/v1/ar/launchar";
    }

    /// <summary>
    /// Each getter concatenates at call time, so it reflects whatever prefix is current when it is
    /// called.
    /// </summary>
    public static string getVPSCastListUrl()
    {
        return URL_AR_PREFIX + VPS_CAST_LIST;
    }

    public static string getVPSSessionUrl()
    {
        return URL_AR_PREFIX + VPS_CREATE_SESSION;
    }

    public static string getVPSDestoryUrl()
    {
        return URL_AR_PREFIX + VPS_DESTORY_SESSION;
    }

    public static string getVpsTrackFrameUrl()
    {
        return URL_AR_PREFIX + VPS_TRACK_FRAME;
    }

    public static string getVpsCheckPoi()
    {
        return URL_AR_PREFIX + VPS_CHECK_POI;
    }

    public static string getQueryResourceUrl()
    {
        return URL_AR_PREFIX + PATH_QUERY_RESOURCE;
    }

    public static string getRecommendUrl()
    {
        return URL_AR_PREFIX + PATH_RECOMMEND;
    }

    public static string getShareUrl()
    {
        return URL_AR_PREFIX + PATH_UPLOAD_SHARE;
    }

    public static string getStatisticUrl()
    {
        return URL_AR_PREFIX + STATISTIC;
    }

    public static string getPerformanceStatisticUrl()
    {
        return URL_AR_PREFIX + PERFORMANCE_STATISTIC;
    }

    public static string getPerformanceControlUrl()
    {
        return URL_AR_PREFIX + PERFORMANCE_CONTROL;
    }

    public static string getDeviceRecgUrl()
    {
        return URL_AR_PREFIX + PATH_REFINE_DEVICE;
    }

    public static string getCloudRecgUrl()
    {
        return URL_AR_PREFIX + PATH_CLOUD_REFINE;
    }

    public static string getLogoUrl()
    {
        return URL_AR_PREFIX + PATH_LOGO_RECOGNIZE;
    }

    public static string getStepLoadingBatchUrl()
    {
        return URL_AR_PREFIX + PATH_LOADING_IMGSERIES;
    }

    /// <summary>
    /// Replaces the prefix for every later getter call. A null argument makes each getter return
    /// the bare path, such as "/ar-vps-ui/trackframe", because string concatenation treats null as
    /// empty.
    /// </summary>
    public static void setDebugServer(string debugServer)
    {
        URL_AR_PREFIX = debugServer;
    }
}
