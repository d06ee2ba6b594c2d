/*
 * Holds static settings and helpers shared across a visual-positioning client: camera intrinsics,
 * mode selections, endpoint strings, session flags, and structs of pointers and sizes. Every
 * static field is shared by all code in the process and has no locking, so a change made by one
 * caller is seen by every other reader. GetProjectMatrix turns the intrinsics array and the two
 * private clip values into a projection matrix. ReadPoseInFile turns a text file of poses into
 * matrices. The remaining helpers return timestamps, make Android platform calls, map iPhone
 * identifiers to names and append lines to files.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using System.Globalization;

public class GlobalDataBundles
{
    public static int MapId = -1;
    public static string SESSIONID = "session id";

    /// <summary>
    /// The parameterless GetProjectMatrix uses dt and du where its overload uses far and near, so
    /// dt (1000) acts as the far plane and du (0.3) as the near plane.
    /// </summary>
    private static float dt = 1000.0f;
    private static float du = 0.3f;
    public static float AdjustWidth = 1280;
    public static float AdjustHeight = 720;
    public static string PhoneType = "Android";
    public static int RequestVPASTimeInterval = 500;
    /// <summary>
    /// Scales by (1, -1, 1) with no rotation or translation, so multiplying by it only negates Y.
    /// Applying it twice gives back the original.
    /// </summary>
    public static Matrix4x4 InvertYM = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, -1, 1));
    public static bool IsMockVideo = false;
    /// <summary>
    /// Null until something assigns it; ReadPoseInFile returns a list of the same element type.
    /// </summary>
    public static List<Matrix4x4> AllMockVioPoses;
    public static bool UseCustomCameraIntrinsics = false;
    /// <summary>
    /// Returns one matrix per line of the file, in file order. Tokens are split on single spaces
    /// and parsed with the invariant culture, so decimals must use '.'. A token that is not a
    /// number makes float.Parse throw, and the exception leaves the method.
    /// </summary>
    public static List<Matrix4x4> ReadPoseInFile(string filePath)
    {
        List<Matrix4x4> result = new List<Matrix4x4>();

        Matrix4x4 invert_z = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1));
        using StreamReader poseReader = new StreamReader(filePath);
        string one_line;
        // The using declaration disposes the reader when the method exits, including when a parse
        // throws part-way through.
        while ((one_line = poseReader.ReadLine()) != null)
        {
            string[] current_pose_str = one_line.Split(' ');
            // Lines with fewer than 14 tokens, blank lines included, add an identity matrix
            // instead of being skipped, so result[i] always matches line i. Two spaces in a row
            // produce an empty token, which shifts the positions and can make a later parse fail.
            if (current_pose_str.Length < 14)
            {
                result.Add(Matrix4x4.identity);
                continue;
            }
            Matrix4x4 current_pose = Matrix4x4.identity;
            // Tokens 2–10 fill the 3x3 block row by row, and tokens 11–13 fill the last column.
            // Tokens 0 and 1 are ignored, and row 3 keeps (0,0,0,1) from identity. For example, "a
            // b 1 0 0 0 1 0 0 0 1 5 6 7" gives identity rotation with translation (5,6,7).
            current_pose.SetRow(0, new Vector4(float.Parse(current_pose_str[2], CultureInfo.InvariantCulture), float.Parse(current_pose_str[3], CultureInfo.InvariantCulture), float.Parse(current_pose_str[4], CultureInfo.InvariantCulture), float.Parse(current_pose_str[11], CultureInfo.InvariantCulture)));
            current_pose.SetRow(1, new Vector4(float.Parse(current_pose_str[5], CultureInfo.InvariantCulture), float.Parse(current_pose_str[6], CultureInfo.InvariantCulture), float.Parse(current_pose_str[7], CultureInfo.InvariantCulture), float.Parse(current_pose_str[12], CultureInfo.InvariantCulture)));
            current_pose.SetRow(2, new Vector4(float.Parse(current_pose_str[8], CultureInfo.InvariantCulture), float.Parse(current_pose_str[9], CultureInfo.InvariantCulture), float.Parse(current_pose_str[10], CultureInfo.InvariantCulture), float.Parse(current_pose_str[13], CultureInfo.InvariantCulture)));
            result.Add(current_pose);
        }
        return result;
    }

    /// <summary>
    /// These enums carry explicit integer values, so renumbering or reordering a member changes the
    /// integer that code receiving the value will see.
    /// </summary>
    public enum WorkType
    {
        WORK_LOCALIZATION = 2,
        WORK_NAVIGATION = 3,
    };

    public enum ReturnType
    {
        RETURN_LONGTITUDE_LATITUDE = 0,
        RETURN_6DOF_POSE = 1,
    };

    public enum FrameType
    {
        TYPE_YUV = 0,
        TYPE_RGB = 1,
        TYPE_BGR = 2,
        TYPE_RGBA = 3,
        TYPE_GRAY = 4
    };

    public enum TrackerType
    {
        NO_TRACKER_DATA = 0,
        STANDARD_TRACKER_DATA = 1,
        VIO_ARKIT_DATA = 2,
        VIO_ARCORE_DATA = 3,
        IMU_IPHONE = 4,
        IMU_ANDROID = 5
    };

    public enum SendTrackerType
    {
        SEND_NO_TRACKER_DATA = 1,
        SEND_IMU_DATA = 2,
        SEND_VIO_DATA = 3,
    };

    /// <summary>
    /// Values skip from 4 to 99, so a cast from an integer between 5 and 98 yields an unnamed
    /// value.
    /// </summary>
    public enum TrackerStatus
    {
        TrackingStatusNormal = 0, /** tracking is functioning normally */
        TrackingStatusLimitedInitializing = 1, /** tracking is initializing */
        TrackingStatusLimitedExcessiveMotion = 2, /** excessive motion causing tracking quality degradation */
        TrackingStatusLimitedInsufficientFeatures = 3, /** insufficient features causing tracking quality degradation */
        TrackingStatusLimitedRelocalizing = 4, /** Relocalizing after treacking was lost */
        TrackingStatusLimitedUnknown = 99  /** tracking is limited for other reasons */
    };

    /// <summary>
    /// These structs hold only IntPtr fields and plain values. They do not allocate or free the
    /// memory behind the pointers, and where a Size field follows a pointer, it carries that
    /// pointer's length.
    /// </summary>
    public struct CameraFrameData
    {
        public IntPtr FrameDataY;
        public IntPtr FrameDataUV;
        public IntPtr FrameDataForPreview;
        public IntPtr FrameDataForAlgo;
        public int FrameID;
    };

    public struct ParsedVPSPbData
    {
        public bool VPSStatus;
        public IntPtr VPSPose;
        public IntPtr TrackerPose;
        public float Scale;
        public int FrameId;
    };

    public struct VPASRequestData
    {
        public int MethodType;
        public int TrackerType;
        public int FrameId;
        public double Timestamp;
        public IntPtr CameraIntrinsics;
        public IntPtr CameraDistort;
        public bool TrackerStatus;
        public IntPtr CameraPose;
        public IntPtr Imu;
        public IntPtr Frame;
        public int FrameWidth;
        public int FrameHeight;
        public int FrameChannels;
        public IntPtr PointIndices;
        public IntPtr Points2d;
        public IntPtr Points3d;
        public bool RequestCorrespondence;
    };

    public struct VPASReturnData
    {
        public IntPtr FrameDataY;
        public IntPtr FrameDataUV;
        public IntPtr FrameData;
        public IntPtr Pose;
        public int TrackStatus;
    };

    public struct VPASPoseResult
    {
        public IntPtr pose;
        public int status;
    };

    public struct VPASResultDataList
    {
        public int Num;
        public IntPtr Pose;
        public IntPtr Status;
        public IntPtr MapTag;
        public int MapTagSize;
        public IntPtr BuildingId;
        public int BuildingIdSize;
        public IntPtr FloorId;
        public int FloorIdSize;
    }

    public struct VPASLocationDataList
    {
        public int Num;
        public IntPtr MapTag;
        public int MapTagSize;
        public IntPtr BuildingId;
        public int BuildingIdSize;
        public IntPtr FloorId;
        public int FloorIdSize;
        public IntPtr SessionId;
        public int SessionIdSize;
    }

    public struct DeviceData
    {
        public string PhoneType;
        public string Session;
        public string UserId;
        public string Version;
        public IntPtr Gps;
        public IntPtr GravityDirection;
    };

    public struct PbBuffer
    {
        public IntPtr PbBufferData;
        public int PbBufferLength;
    }

    /// <summary>
    /// Unlike the static state around them, these two delegate fields belong to an instance, so
    /// they are set per GlobalDataBundles object.
    /// </summary>
    public delegate void CallBack(IntPtr data, int trackID, int size);
    public delegate void GetLocationCallBack(IntPtr data, int size);
    public CallBack callback;
    public GetLocationCallBack getLocationCallBack;

    /// <summary>
    /// Session and send-state flags are plain static fields that start false, false and true, and
    /// any code can change them.
    /// </summary>
    public static bool IfCreateSessionSuccess = false;
    public static bool ServerReturnSuccess = false;
    public static bool FirstTimeSend = true;

    public static bool UseRealCamera = true;
    public static bool IS_DEBUG = true;
    public static bool WithVO = true;

    public enum VPASMODE
    {
        WITHTRACKING,
        ONLYLOC,
        MAP,
    }

    public enum TRACKERTYPE
    {
        ARKIT,
        ARCORE,
        ARENGINE,
    }

    public enum BACKGROUNDMODE
    {
        WITHBACKGROUND,
        WITHOUTBACKGROUND,
    }

    public enum CAMERAMODE
    {
        WITHDEVICECAMERA,
        NODEVICECAMERA,
    }

    public enum SCREENORIENTATION
    {
        LANDSCAPE,
        PORTRAIT,
    }

    public enum VERSION
    {
        OPEN,
        MAP,
    }

    /// <summary>
    /// Defaults selected at startup; each can be overwritten at run time like any other static
    /// field.
    /// </summary>
    public static VPASMODE vpasMode = VPASMODE.WITHTRACKING;
    public static TRACKERTYPE trackerType = TRACKERTYPE.ARCORE;
    public static BACKGROUNDMODE backgroundMode = BACKGROUNDMODE.WITHBACKGROUND;
    public static CAMERAMODE cameraMode = CAMERAMODE.WITHDEVICECAMERA;
    public static SCREENORIENTATION screenOrientation = SCREENORIENTATION.LANDSCAPE;
    public static VERSION version = VERSION.OPEN;

    public static double Lng = 116.340253;
    public static double Lat = 40.036554;


    /// <summary>
    /// Starts as an empty list rather than null, so callers can add to it without a null check.
    /// </summary>
    public static List<string> AllLocMapSessionIds = new List<string>();

    public enum ReturnValid
    {
        VALID,
        INVALID
    };

    /// <summary>
    /// Row-major 3x3 intrinsics. GetProjectMatrix reads index 0 as fx, 2 as cx, 4 as fy and 5 as
    /// cy, and ignores the rest.
    /// </summary>
    public static float[] CameraIntrinsics = { 1200, 0, 640, 0, 1200, 360, 0, 0, 1 };

    /// <summary>
    /// Endpoint strings are mutable statics, so they can be reassigned before a request is built.
    /// </summary>
    public static string VpasTrackFrameUrl = "http://203.0.113.10:8000/ar-vps-ui/trackframe";
    public static string VpasGetLocationUrl = "http://203.0.113.10:8000/ar-vps-ui/getlocation";
    public static string VpasCreateSessionUrl =
        "http://203.0.113.10:8000/ar-vps-ui/createsession";
    public static string VpasDestroySessionUrl =
        "http://203.0.113.10:8000/ar-vps-ui/sessiondestory";
    public static string VpasGenMapIdUrl =
        "http://203.0.113.10:8999/vpas/resourcepoiid";
    public static string VpasGetCameraIntrinsicsUrl =
        "http://203.0.113.10:8000/ar-vps-ui/getcameraparams";

    /// <summary>
    /// Returns milliseconds since the Unix epoch in UTC when bflag is true, otherwise seconds.
    /// Convert.ToInt64 rounds to the nearest integer instead of truncating, so 1.6 s becomes 2.
    /// </summary>
    public static long GetTimeStamp(bool bflag = true)
    {
        TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
        long result = 0;
        if (bflag)
        {
            result = Convert.ToInt64(ts.TotalMilliseconds);
        }
        else
        {
            result = Convert.ToInt64(ts.TotalSeconds);
        }
        return result;
    }

    /// <summary>
    /// Builds the projection from the static intrinsics. fx/cx equals 2·fx/width only when the
    /// principal point sits at the image centre; with the defaults, m00 = 1200/640 = 1.875 and m11
    /// = 1200/360 ≈ 3.333.
    /// </summary>
    public static Matrix4x4 GetProjectMatrix()
    {
        Matrix4x4 result = new Matrix4x4();
        result.m00 = CameraIntrinsics[0] / CameraIntrinsics[2];
        result.m01 = 0;
        result.m02 = 0;
        result.m03 = 0;

        result.m10 = 0;
        result.m11 = CameraIntrinsics[4] / CameraIntrinsics[5];
        result.m12 = 0;
        result.m13 = 0;

        result.m20 = 0;
        result.m21 = 0;
        // With far 1000 and near 0.3, m22 = 1000.3 / −999.7 ≈ −1.0006 and m32 = 600 / −999.7 ≈
        // −0.6002.
        result.m22 = (dt + du) / (du - dt);
        result.m23 = -1;

        result.m30 = 0;
        result.m31 = 0;
        result.m32 = 2 * dt * du / (du - dt);
        result.m33 = 0;

        // The -1 and the depth term are written transposed, into m23 and m32. Transposing moves -1
        // into m32, the bottom row, which is where Unity's column-vector convention expects it.
        Matrix4x4 resultTrans = result.transpose;

        return resultTrans;
    }

    /// <summary>
    /// Uses the same formula as the parameterless version, but takes every value as an argument.
    /// The parameter order is far before near, and passing equal far and near divides by zero,
    /// giving infinite or NaN entries.
    /// </summary>
    public static Matrix4x4 GetProjectMatrix(float fx, float fy, float cx, float cy, float far, float near)
    {
        Matrix4x4 result = new Matrix4x4();
        result.m00 = fx / cx;
        result.m01 = 0;
        result.m02 = 0;
        result.m03 = 0;

        result.m10 = 0;
        result.m11 = fy / cy;
        result.m12 = 0;
        result.m13 = 0;

        result.m20 = 0;
        result.m21 = 0;
        result.m22 = (far + near) / (near - far);
        result.m23 = -1;

        result.m30 = 0;
        result.m31 = 0;
        result.m32 = 2 * far * near / (near - far);
        result.m33 = 0;

        Matrix4x4 resultTrans = result.transpose;
        return resultTrans;
    }
    /// <summary>
    /// Calls Android's Environment through JNI, so it works only in an Android player and returns
    /// that directory's absolute path.
    /// </summary>
    public static string GetAndroidSDCardPath()
    {
        AndroidJavaObject AJC = new AndroidJavaObject("android.os.Environment");
        AndroidJavaObject SDCardPath = AJC.CallStatic<AndroidJavaObject>("getExternalStorageDirectory");
        return SDCardPath.Call<string>("getAbsolutePath");
    }
    public static void ShowAndroidToastMessage(string message)
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        // Returns without showing anything when no activity is available.
        if (currentActivity == null)
            return;
        AndroidJavaClass toast = new AndroidJavaClass("android.widget.Toast");
        // The toast is created and shown inside runOnUiThread because Android requires a toast to
        // be made on a thread with a looper.
        currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            // The duration argument 0 is Android's Toast.LENGTH_SHORT.
            AndroidJavaObject toastInstance = toast.CallStatic<AndroidJavaObject>("makeText", currentActivity, message, 0);
            toastInstance.Call("show");
        }));
    }

    public static string getSystemDeviceModel()
    {
        return SystemInfo.deviceModel;
    }
    public static string GetSystemDeviceName()
    {
        return SystemInfo.deviceName;
    }
    /// <summary>
    /// Builds a new map on each call, keyed by the hardware identifier string. Identifiers not
    /// listed are absent, so use TryGetValue. Adding a key twice would throw.
    /// </summary>
    public static Dictionary<string, string> GenerateIphoneDeviceModel()
    {
        Dictionary<string, string> deviceModelMap =
                new Dictionary<string, string>();

        deviceModelMap.Add("iPhone8,1", "iPhone 6s"); // 6s
        deviceModelMap.Add("iPhone8,2", "iPhone 6splus");// 6s Plus
        deviceModelMap.Add("iPhone9,1", "iPhone 7"); // 7
        deviceModelMap.Add("iPhone9,3", "iPhone 7");// 7
        deviceModelMap.Add("iPhone9,2", "iPhone 7plus"); // 7 Plus
        deviceModelMap.Add("iPhone9,4", "iPhone 7plus"); // 7 Plus
        deviceModelMap.Add("iPhone10,1", "iPhone 8"); // 8
        deviceModelMap.Add("iPhone10,4", "iPhone 8"); // 8
        deviceModelMap.Add("iPhone10,2", "iPhone 8plus"); // 8 Plus
        deviceModelMap.Add("iPhone10,5", "iPhone 8plus"); // 8 Plus
        deviceModelMap.Add("iPhone10,3", "iPhone X");// X
        deviceModelMap.Add("iPhone10,6", "iPhone X");// X
        deviceModelMap.Add("iPhone11,2", "iPhone XS");// XS
        deviceModelMap.Add("iPhone11,4", "iPhone XSMax");// XS Max
        deviceModelMap.Add("iPhone11,6", "iPhone XSMax");// XS Max
        deviceModelMap.Add("iPhone11,8", "iPhone XR"); // XR
        deviceModelMap.Add("iPhone12,1", "iPhone 11");// 11
        deviceModelMap.Add("iPhone12,3", "iPhone 11 Pro"); // 11 Pro
        deviceModelMap.Add("iPhone12,5", "iPhone 11 Pro Max"); // 11 Pro Max
        deviceModelMap.Add("iPhone12,8", "iPhone SE2"); // SE2
        return deviceModelMap;
    }

    /// <summary>
    /// Opens the file in append mode, which creates it if missing, and writes data plus a newline
    /// as UTF-8.
    /// </summary>
    public static void FileWrite(string path, string data)
    {
        try
        {

            FileStream fs_VO = new FileStream(path, FileMode.Append, FileAccess.Write);
            StreamWriter sw_VO = new StreamWriter(fs_VO, System.Text.Encoding.UTF8);
            sw_VO.WriteLine(data);
            sw_VO.Close();
            fs_VO.Close();

        }
        catch (Exception e)
        {
            // Errors are logged and swallowed, so the caller cannot tell whether the line was
            // written.
            Debug.LogError(e);
        }
    }
}
