/*
 * Replays a recorded AR session in Unity: a controller singleton is set to local-video background
 * mode, and the content camera is driven by poses read from text files. Awake sets the controller
 * modes and the trimmed credentials on ARConfig. Start, which Unity runs after Awake, sets the
 * server endpoints, starts the controller with the video file, loads both pose lists and registers
 * this object for video decode events. Each Update sends a fixed pose to TrackFrame and moves the
 * camera to the next fused pose; OnDestroy unregisters the handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SyneLio;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.XR.iOS;
using Random = UnityEngine.Random;

/// <summary>
/// Test Unity AR Camera Manager
/// </summary>
public class UnityARCameraManagerTestMock : MonoBehaviour, IVideoDecodeEventHandler
{
    /// <summary>
    /// Camera whose position and rotation Update overwrites every frame from the fused pose list.
    /// </summary>
    public Camera arContentCamera;

    public UnityARPlaneDetection planeDetection = UnityARPlaneDetection.Horizontal;
    private Material savedClearMaterial;

    [Header("AR Config Options")] public UnityARAlignment startAlignment;
    public UnityAREnvironmentTexturing environmentTexturing;

    [Header("Image Tracking")]
    public ARReferenceImagesSet detectionImages;
    public int maximumNumberOfTrackedImages;

    [Header("Object Tracking")] public ARReferenceObjectsSetAsset detectionObjects;

    public bool getPointCloud = true;
    public bool enableLightEstimation = true;
    public bool enableAutoFocus = true;
    private int width;
    private int height;
    private int numYBytes;
    private int numUVBytes;
    private byte[] imageDataYUV;
    private byte[] imageData;
    private byte[] imageDataUV;
    private float[] world2CameraArray = new float[12];
    private int currentFrameIndex;

    public string poseFilePath = "/Users/sampleuser/Downloads/F1/05_12_19_26_30/transform.txt";
    public string videoFilePath = "/Users/sampleuser/Downloads/F1/05_12_19_26_30/video.mp4";

    public string mockFusionPosePath = "/Users/sampleuser/Downloads/res_for1.txt";
    
    public Text debugText;

    [TextArea(3, 3)] public string appID;
    [TextArea(3, 3)] public string userKey;
    [TextArea(3, 3)] public string secretKey;
    [TextArea(3, 3)] public string resourceId;
    [TextArea(3, 3)] public string projectId;
    public GameObject arContent;
    public string serverHost = "http://203.0.113.10:";



    /// <summary>
    /// The "__Internal" entry point binds to native code linked into the app binary, as on iOS
    /// builds.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("__Internal", EntryPoint = "test_save_image")]
    private static extern void test_save_image(IntPtr source,int width,int height);
    
    private void Awake()
    {     
        // These modes are set in Awake, so they are in place before Start registers endpoints and
        // starts the controller.
        ARSingleton_Des<VPASControllerInterface>.Instance.SetVPASMode(VPASControllerInterface.VPASMODE.VPASMODE_ARDECT);
        ARSingleton_Des<VPASControllerInterface>.Instance.SetCameraMode(VPASControllerInterface.CAMERAMODE.CAMERAMODE_METERING);
        ARSingleton_Des<VPASControllerInterface>.Instance.SetBackgroundMode(VPASControllerInterface.BACKGROUNDMODE.BACKGROUNDMODE_LOCALVIDEO);
        ARConfig.Instance.AppID = appID.Trim();
        ARConfig.Instance.UserKey = userKey.Trim();
        ARConfig.Instance.SecretKey = secretKey.Trim();
        ARConfig.Instance.ProjectId = projectId.Trim();
        ARConfig.Instance.ResourceId = resourceId.Trim();
    }

    // Use this for initialization
    void Start()
    {
        ARDebugBAR.IsLog = false;
        arContent.SetActive(false);
        // serverHost ends with a colon, so each path here begins with its port number.
        ARSingleton_Des<VPASControllerInterface>.Instance.SetVpasServerData(serverHost, "8999/vpas/resourcepoiid", "8000/ar-vps-ui/trackframe","8000/ar-vps-ui/createsession","8000/ar-vps-ui/sessiondestory");
        ARSingleton_Des<VPASControllerInterface>.Instance.InitBaiduVPAS(videoFilePath);
        
        // With one pose consumed per Update, this caps replay at 60 poses per second.
        Application.targetFrameRate = 60;
        currentFrameIndex = 0;
        debugText.text = "Track Fail!";
        allPoses = ReadPoseInFile(poseFilePath);
        Debug.Log("ALLpOSE count = "+allPoses.Count);

        allFusionPoses = ReadPoseInFileForMockPose(mockFusionPosePath);
        // Registering this object lets the controller call OnVideoFinished; OnDestroy removes the
        // registration.
        ARSingleton_Des<VPASControllerInterface>.Instance.RegisterVideoDecodeEventHandler(this);
    }

    void OnDestroy()
    {
        ARSingleton_Des<VPASControllerInterface>.Instance.UnRegisterVideoDecodeEventHandler();
    }
    
    /// <summary>
    /// If the fused pose file has no lines, Count - 1 is -1, so the list lookup below throws on the
    /// first frame.
    /// </summary>
    void Update()
    {
        //打桩数据
        ARSingleton_Des<VPASControllerInterface>.Instance.TrackFrame(new float[]{1,0,0,0,1,0,0,0,1,0,0,0}, true);
        // The plane is looked up by name on every frame, and its fixed rotation is reapplied each
        // time.
        GameObject.Find("BackgroundPlane").transform.rotation = Quaternion.Euler(0,180,270);
        // One pose is consumed per Update, so playback speed follows the frame rate set in Start.
        // Past the last recorded pose the camera holds that pose.
        var frameTrackRlt = allFusionPoses[Mathf.Min(index, allFusionPoses.Count - 1)];

        // Translation is read from the fourth column, which the file readers fill from the last
        // three numbers of each line.
        arContentCamera.transform.position = new Vector3(frameTrackRlt.m03, frameTrackRlt.m13, frameTrackRlt.m23);
        // After the rotation taken from the matrix, an extra 90 degree roll about z is applied.
        arContentCamera.transform.rotation = frameTrackRlt.rotation*Quaternion.Euler(0,0,90);

        index++;




    }

    private List<Matrix4x4> allPoses;
    private List<Matrix4x4> allFusionPoses;

    private bool hasLocated;

    /// <summary>
    /// Index into allFusionPoses; it starts at 0 and is incremented once per Update with no upper
    /// bound.
    /// </summary>
    private int index;

    /// <summary>
    /// Parses one pose per line: tokens 2 to 10 fill the rotation rows and tokens 11 to 13 the
    /// translation column, while tokens 0 and 1 are skipped. Lines with fewer than 14 tokens become
    /// identity. Tokens are split on single spaces, and float.Parse throws on a token that is not a
    /// number.
    /// </summary>
    private List<Matrix4x4> ReadPoseInFile(string filePath)
    {
        List<Matrix4x4> allM = new List<Matrix4x4>();
        Matrix4x4 matrixFlip = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1));
        using StreamReader sr = new StreamReader(filePath);
        string line;
        while ((line = sr.ReadLine()) != null)
        {
            string[] allNumber = line.Split(' ');
            if (allNumber.Length < 14)
            {
                allM.Add(Matrix4x4.identity);
            }
            else
            {
                Matrix4x4 currentM = Matrix4x4.identity;

                currentM.SetRow(0, new Vector4(
                    float.Parse(allNumber[2], CultureInfo.InvariantCulture), float.Parse(allNumber[3], CultureInfo.InvariantCulture), float.Parse(allNumber[4], CultureInfo.InvariantCulture),
                    float.Parse(allNumber[11], CultureInfo.InvariantCulture)));
                currentM.SetRow(1, new Vector4(float.Parse(allNumber[5], CultureInfo.InvariantCulture), float.Parse(allNumber[6], CultureInfo.InvariantCulture),
                    float.Parse(allNumber[7], CultureInfo.InvariantCulture), float.Parse(allNumber[12], CultureInfo.InvariantCulture)));
                currentM.SetRow(2, new Vector4(float.Parse(allNumber[8], CultureInfo.InvariantCulture), float.Parse(allNumber[9], CultureInfo.InvariantCulture),
                    float.Parse(allNumber[10], CultureInfo.InvariantCulture), float.Parse(allNumber[13], CultureInfo.InvariantCulture)));

                // Conjugating with a z scale of -1 negates m02, m12, m20, m21 and m23, while m22
                // is negated twice and stays. For example, translation (1, 2, 3) becomes (1, 2,
                // -3).
                Matrix4x4 trans_m = matrixFlip * currentM * matrixFlip;
                allM.Add(trans_m);
            }
        }

        return allM;
    }

    /// <summary>
    /// Same layout as ReadPoseInFile, except there are no leading tokens: tokens 0 to 8 form the
    /// rotation and tokens 9 to 11 the translation.
    /// </summary>
    private List<Matrix4x4> ReadPoseInFileForMockPose(string filePath)
    {
        List<Matrix4x4> allM = new List<Matrix4x4>();
        Matrix4x4 matrixFlip = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, -1, 1));
        using StreamReader sr = new StreamReader(filePath);
        string line;
        while ((line = sr.ReadLine()) != null)
        {
            string[] allNumber = line.Split(' ');
            // A line starting with "0 0", or too short to hold a pose, means no pose. It still
            // takes a slot as identity, so indices stay aligned with lines.
            if (allNumber.Length < 12 || allNumber[0].Equals("0")&&allNumber[1].Equals("0"))
            {
                allM.Add(Matrix4x4.identity);
            }
            else
            {
                Matrix4x4 currentM = Matrix4x4.identity;

                currentM.SetRow(0, new Vector4(
                    float.Parse(allNumber[0], CultureInfo.InvariantCulture), float.Parse(allNumber[1], CultureInfo.InvariantCulture), float.Parse(allNumber[2], CultureInfo.InvariantCulture),
                    float.Parse(allNumber[9], CultureInfo.InvariantCulture)));
                currentM.SetRow(1, new Vector4(float.Parse(allNumber[3], CultureInfo.InvariantCulture), float.Parse(allNumber[4], CultureInfo.InvariantCulture),
                    float.Parse(allNumber[5], CultureInfo.InvariantCulture), float.Parse(allNumber[10], CultureInfo.InvariantCulture)));
                currentM.SetRow(2, new Vector4(float.Parse(allNumber[6], CultureInfo.InvariantCulture), float.Parse(allNumber[7], CultureInfo.InvariantCulture),
                    float.Parse(allNumber[8], CultureInfo.InvariantCulture), float.Parse(allNumber[11], CultureInfo.InvariantCulture)));

                // The y flip negates m01, m10, m12, m21 and m13, so translation (1, 2, 3) becomes
                // (1, -2, 3).
                Matrix4x4 trans_m = matrixFlip * currentM * matrixFlip;
                allM.Add(trans_m);
            }
        }

        return allM;
    }
    
    #region Interface

    /// <summary>
    /// Only logs; Update keeps advancing the pose index after the video ends.
    /// </summary>
    public void OnVideoFinished()
    {
        Debug.Log("OnVideoFinished!!!");
    }
    

    #endregion
}
