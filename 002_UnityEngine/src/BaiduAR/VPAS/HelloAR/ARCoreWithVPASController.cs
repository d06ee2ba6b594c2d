/*
 * Runs an ARCore visual-positioning demo that feeds the device pose and camera image to VPAS every
 * frame and reacts to VPAS locate and track results. Awake sets the VPAS modes and the ids in
 * ARConfig. Start then registers this object as both locate and track handler, passes the service
 * endpoints and initialises VPAS. Update turns the first-person camera pose into a 12-float array,
 * passes the camera's Y plane and calls TrackFrame. A locate success reveals ARContent and raises
 * the success count, and a track success moves ARContentCamera to the returned pose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GoogleARCore;
using SyneLio;

namespace BaiduAR.VPAS.HelloAR
{
    public class ARCoreWithVPASController : MonoBehaviour, IVPASLocEventHandler, IVPASTrackEventHandler
    {
        public Camera FirstPersonCamera;
        [Header("UI for test")]
        public Text ModelBtnText;
        public Text FPSText;
        public Text LocStatusText;
        public Text LocTimesText;
        public Text LogText;

        public Camera ARContentCamera;
        public GameObject ARContent;
        public GameObject ARContentDefault;
        private bool m_IsQuitting = false;
        bool m_UseHighResCPUTexture = true;
        private ARCoreSession.OnChooseCameraConfigurationDelegate m_OnChoseCameraConfiguration;

        [Header("Resource Config")]
        [Space(10)]
        [TextArea(3,3)] public string resourceId;
        [TextArea(3, 3)] public string projectId;
        /// <summary>
        /// Ends in a colon; each service path passed with it in Start begins with a port number.
        /// </summary>
        public string serverHost = "http://203.0.113.10:";

        /// <summary>
        /// FPSTime and FPSCount accumulate over a window in GetFPS; FPS holds the rate of the last
        /// finished window.
        /// </summary>
        private float FPSTime;
        private int FPSCount;
        private float FPS;
        public ARCoreSession ARSessionManager;
        /// <summary>
        /// Set by the first camera-configuration callback, so the size logging there runs only
        /// once.
        /// </summary>
        private bool m_Resolutioninitialized = false;

        /// <summary>
        /// Starts false, so the first OnPauseResumeVPAS call pauses and the next one resumes.
        /// </summary>
        private bool VPASPaused = false;

        /// <summary>
        /// ARCoreSession callback that returns index 1 when high-res CPU texture is wanted and at
        /// least two configurations exist, otherwise 0. With three configurations it returns 1, not
        /// the last index. On the first call the list must be non-empty, since element 0 and the
        /// last element are read.
        /// </summary>
        private int _ChooseCameraConfiguration(List<CameraConfig> supportedConfigurations)
        {
            if (!m_Resolutioninitialized)
            {
                Debug.Log("supportedConfigurations count = " + supportedConfigurations.Count);
                var lowResConfigIndex = 0;
                var highResConfigIndex = supportedConfigurations.Count - 1;
                var lowResSize = supportedConfigurations[lowResConfigIndex].ImageSize;
                var highResSize = supportedConfigurations[highResConfigIndex].ImageSize;

                m_Resolutioninitialized = true;
            }
            if (m_UseHighResCPUTexture && (supportedConfigurations.Count > 1))
            {
                Debug.Log("----> m_UseHighResCPUTexture = true ");
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Number of locate successes since Start, shown by RefreshText.
        /// </summary>
        private int locTimes = 0;
        /// <summary>
        /// ShowLog copies a log line to LogText only when the line contains this prefix.
        /// </summary>
        private string sign = "Sign: ";
        /// <summary>
        /// Subscribes ShowLog before anything is logged, so later lines can reach LogText.
        /// projectId and resourceId must be non-null because Trim is called on them.
        /// </summary>
        public void Awake()
        {
            Application.logMessageReceived += ShowLog;
            if (LogText)
            {
                // Clears any text set in the scene, so the panel holds only captured lines.
                LogText.text = null;
            }
            // Caps the frame rate at 30, which also caps how often Update sends frames to VPAS.
            Application.targetFrameRate = 30;
            VPASControllerInterface.Instance.SetVPASMode(VPASControllerInterface.VPASMODE.VPASMODE_SERVER);
            VPASControllerInterface.Instance.SetBackgroundMode(VPASControllerInterface.BACKGROUNDMODE.BACKGROUNDMODE_AR_CORE);
            VPASControllerInterface.Instance.SetCameraMode(VPASControllerInterface.CAMERAMODE.CAMERAMODE_BACK);
            VPASControllerInterface.Instance.SetScreenOrientation(VPASControllerInterface.SCREENORIENTATION.SCREENORIENTATION_PORTRAIT);
            ARConfig.Instance.ProjectId = projectId.Trim();
            ARConfig.Instance.ResourceId = resourceId.Trim();
        }

        /// <summary>
        /// Registers the camera-configuration callback before the session is enabled, so it is in
        /// place when the session starts. ARContent stays hidden until the first locate success.
        /// </summary>
        private void Start()
        {
            m_OnChoseCameraConfiguration = _ChooseCameraConfiguration;
            ARSessionManager.RegisterChooseCameraConfigurationCallback(m_OnChoseCameraConfiguration);
            ARSessionManager.enabled = true;
            ARDebugBAR.IsLog = true;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            ARContent.SetActive(false);
            VPASControllerInterface.Instance.RegisterVPASLocEventHandler(this);
            VPASControllerInterface.Instance.RegisterVPASTrackEventHandler(this);

            //8999端口
            string resourcePlaceService = "8999/vpas/resourcepoiid";

            //8000端口
            string createLocateSessionService = "8000/ar-vps-ui/createlocatesession";
            string getLocationService = "8000/ar-vps-ui/getlocation";
            string trackFrameService = "8000/ar-vps-ui/trackframe";
            string destroyLocateSessionService = "8000/ar-vps-ui/destroylocatesession";

            // Passes one resource path on port 8999 and four locate-session paths on port 8000.
            VPASControllerInterface.Instance.SetVpasServerDataForOpenMap(serverHost, resourcePlaceService, createLocateSessionService, getLocationService, trackFrameService, destroyLocateSessionService);

            VPASControllerInterface.Instance.InitBaiduVPAS();
            // Resets the count and syncs the button and count labels with the starting state.
            locTimes = 0;
            RefreshBtn();
            RefreshText();
        }

        /// <summary>
        /// Checks session errors, builds the pose array, passes the camera image and then calls
        /// TrackFrame, in that order each frame.
        /// </summary>
        public void Update()
        {
            _QuitOnConnectionErrors();
            _UpdateApplicationLifecycle();

            //坐标变换
            Matrix4x4 T_device_world = Matrix4x4.TRS(FirstPersonCamera.transform.position, FirstPersonCamera.transform.rotation, Vector3.one);
            Matrix4x4 Flip_Z_axis = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1)); //图像左手坐标系变换为右手坐标系
            // Conjugating by a Z flip (F·T·F) moves the pose into a right-handed frame. The
            // rotation entries that mix z with x or y change sign, and the z translation is
            // negated: a camera at (1, 2, 3) gives (1, 2, -3).
            Matrix4x4 ftemp = Flip_Z_axis * T_device_world * Flip_Z_axis;
            // Row-major packing: slots 0-8 hold the three rotation rows and 9-11 hold the
            // translation m03, m13 and m23.
            currentVIOPoseArray[0] = ftemp.m00;
            currentVIOPoseArray[1] = ftemp.m01;
            currentVIOPoseArray[2] = ftemp.m02;
            currentVIOPoseArray[3] = ftemp.m10;
            currentVIOPoseArray[4] = ftemp.m11;
            currentVIOPoseArray[5] = ftemp.m12;
            currentVIOPoseArray[6] = ftemp.m20;
            currentVIOPoseArray[7] = ftemp.m21;
            currentVIOPoseArray[8] = ftemp.m22;
            currentVIOPoseArray[9] = ftemp.m03;
            currentVIOPoseArray[10] = ftemp.m13;
            currentVIOPoseArray[11] = ftemp.m23;

            #region
            //CPU texture.
            using (CameraImageBytes image = Frame.CameraImage.AcquireCameraImageBytes())
            {
                {
                    // With no CPU image this frame, the method returns here, so neither TrackFrame
                    // nor the FPS counter runs.
                    if (!image.IsAvailable)
                    {
                        return;
                    }
                }
                {
                    Debug.Log("image size = " + image.Width + ":" + image.Height);
                    // Only the luminance (Y) plane is passed, together with its width and height.
                    VPASControllerInterface.Instance.SetCameraImageForAlgo(image.Y, image.Width, image.Height);
                }
            }
            #endregion

            VPASControllerInterface.Instance.TrackFrame(currentVIOPoseArray, true);
            GetFPS();
        }

        /// <summary>
        /// Filled in place every frame and sent with TrackFrame.
        /// </summary>
        private float[] currentVIOPoseArray = new float[12];

        private void _UpdateApplicationLifecycle()
        {
            
        }


        /// <summary>
        /// m_IsQuitting makes the check one-shot: after the first permission or fatal error, later
        /// frames return at once, so only one toast and one delayed quit are scheduled.
        /// </summary>
        private void _QuitOnConnectionErrors()
        {
            if (m_IsQuitting)
            {
                return;
            }

            // Quit if ARCore was unable to connect and give Unity some time for the toast to
            // appear.
            if (Session.Status == SessionStatus.ErrorPermissionNotGranted)
            {
                _ShowAndroidToastMessage("请打开相机权限");
                m_IsQuitting = true;
                // Invoke looks up _DoQuit by name, so renaming that method stops the delayed quit.
                Invoke("_DoQuit", 2);
            }
            else if (Session.Status == SessionStatus.FatalError)
            {
                _ShowAndroidToastMessage("该机型暂不支持AR功能");
                m_IsQuitting = true;
                Invoke("_DoQuit", 2);
            }
        }

        /// <summary>
        /// Shows an Android toast through JNI; makeText and show run inside runOnUiThread on the
        /// current activity. The 0 argument is Toast.LENGTH_SHORT.
        /// </summary>
        private void _ShowAndroidToastMessage(string message)
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            if (unityActivity != null)
            {
                AndroidJavaClass toastClass = new AndroidJavaClass("android.widget.Toast");
                unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    AndroidJavaObject toastObject = toastClass.CallStatic<AndroidJavaObject>("makeText", unityActivity, message, 0);
                    toastObject.Call("show");
                }));
            }
        }

        void _DoQuit()
        {
            Application.Quit();
        }
        /// <summary>
        /// Averages over windows of at least 0.2 s: 7 frames in 0.21 s give 7 / 0.21 ≈ 33.3, shown
        /// as "FPS: 33". The label is rewritten every call and keeps the last window's value in
        /// between.
        /// </summary>
        void GetFPS()
        {
            FPSTime += Time.deltaTime;
            FPSCount++;
            if (FPSTime >= 0.2f)
            {
                FPS = FPSCount / FPSTime;
                FPSTime = 0f;
                FPSCount = 0;
            }
            FPSText.text = string.Format("FPS: {0}", FPS.ToString("F0"));
        }

        //Track
        public void OnVPASTrackSuccess(Matrix4x4 rotationMatrix, Vector4 translationVec4)
        {
            // Moves only ARContentCamera, using x, y and z of the vector (w is ignored) and the
            // matrix's rotation.
            Debug.Log("VPAS is OnTrackFound... ");
            ARContentCamera.transform.position = new Vector3(translationVec4.x, translationVec4.y, translationVec4.z);
            ARContentCamera.transform.rotation = rotationMatrix.rotation;
        }

        /// <summary>
        /// Only logs; the content camera keeps its last tracked pose.
        /// </summary>
        public void OnVPASTrackFailed()
        {
            Debug.Log("VPAS is OnTrackLost... ");
        }

        //Loc
        public void OnVPASLocSuccess(Matrix4x4 rotationMatrix, Vector4 translationVec4)
        {
            // The pose arguments are not used here. GameMgr is notified only when its instance
            // exists.
            Debug.Log("VPAS Loc Success... ");
            ARContent.SetActive(true);
            locTimes++;
            RefreshText();
            RefreshBtn();
            LocStatusText.text = "locate success";
            if(GameMgr.Instance != null)
            {
                GameMgr.Instance.MapLocateSucceed();
            }
        }

        /// <summary>
        /// Leaves ARContent and the success count as they are, so content shown after an earlier
        /// success stays visible.
        /// </summary>
        public void OnVPASLocFailed()
        {
            Debug.Log("VPAS Loc Fail... ");
            RefreshBtn();
            LocStatusText.text = "locate failed";
        }

        /// <summary>
        /// VPASPaused flips whatever value ret holds; ret is only logged.
        /// </summary>
        public void OnPauseResumeVPAS()
        {
            int ret = 0;
            if (!VPASPaused)
            {
                //暂停与视觉定位后台的通信
                ret = VPASControllerInterface.Instance.PauseRequestVPASServer();
                VPASPaused = true;
            }
            else
            {
                //开启与视觉定位后台的通信
                VPASPaused = false;
                ret = VPASControllerInterface.Instance.ResumeRequestVPASServer();
            }
            Debug.Log("Pause resume vpas result = " + ret);
        }

        /// <summary>
        /// Does nothing when ARContentDefault is unassigned.
        /// </summary>
        public void OnModelBtnClick()
        {
            if (ARContentDefault != null)
            {
                ARContentDefault.SetActive(!ARContentDefault.activeInHierarchy);
                RefreshBtn();
            }
        }

        /// <summary>
        /// Shows "Hide" while ARContentDefault is active in the hierarchy, and "Show" otherwise,
        /// including when it is unassigned.
        /// </summary>
        private void RefreshBtn()
        {
            ModelBtnText.text = ARContentDefault != null && ARContentDefault.activeInHierarchy ? "Hide" : "Show";
        }

        private void RefreshText()
        {
            LocTimesText.text = string.Format("locate success times: {0}", locTimes.ToString());
        }

        /// <summary>
        /// Removes the handler from the static log event, which would otherwise keep calling into
        /// this destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            Application.logMessageReceived -= ShowLog;
        }

        /// <summary>
        /// Appends every matching line of any LogType, and the text keeps growing.
        /// </summary>
        private void ShowLog(string condition, string stackTrace, LogType type)
        {
            if (condition.Contains(sign) && LogText)
            {
                LogText.text += condition + "\n";
            }
        }
    }
}
