/*
 * Sends AR Foundation camera frames and poses to a positioning service and moves a content camera
 * to the pose it returns. Awake sets modes on the VPASControllerInterface singleton; Start
 * registers the success and failure callbacks, sets the server paths and starts a coroutine that
 * picks a camera configuration, waits for session tracking, passes the intrinsics and initializes
 * with the GlobalValues ids. Only after that coroutine sets mTrackingStarted does OnBeforeRender
 * send a 12-float pose and a one-byte-per-pixel image each frame. The success callback places
 * ARContentCamera and reveals ARContent, while ARSession state events keep IsTracking current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BaiduAR.VPAS.HelloAR;
using SyneLio;
using Unity.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;

namespace BaiduAR.VPAS.HelloAR
{
    public class ARFoundationVPASControllerForMapId : MonoBehaviour
    {
        public Camera ARFoundationCamera;
        public Camera ARContentCamera;
        public ScreenResolution ARResolution;

        [Header("Model")] public GameObject ARContent;
        public GameObject ARContentDefault;
        public UnityEngine.UI.Text FPSText;
        public UnityEngine.UI.Text CameraPosText;
        public string serverHost = "https://dusee.baidu.com/";

        private ARCameraManager mCameraManager;
        /// <summary>
        /// Unmanaged image buffer of width × height bytes, allocated on the first submitted frame,
        /// reused for later frames and freed in OnDestroy.
        /// </summary>
        private IntPtr yPlane = IntPtr.Zero;
        /// <summary>
        /// Pose sent each frame: slots 0–8 hold the upper 3×3 row by row, slots 9–11 the scaled
        /// translation.
        /// </summary>
        private float[] mWorld2CameraArray = new float[12];
        /// <summary>
        /// Multiplying by this Z flip on both sides negates m02, m12, m20, m21 and m23, converting
        /// the pose between right- and left-handed axes.
        /// </summary>
        private Matrix4x4 mInvertZM = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1));

        private int mResolutionX;
        private int mResolutionY;
        private float mFocalLengthX;
        private float mFocalLengthY;
        private float mPrincipalPointX;
        private float mPrincipalPointY;

        /// <summary>
        /// Set only as the last step of GetIntrinsicsCor, so no frame is sent before the intrinsics
        /// are passed and the SDK is initialized.
        /// </summary>
        private bool mTrackingStarted = false;

        float mFPSTime = 0.0f;
        int mFPSCount = 0;
        float mFPS = 0;

        private bool mVPASPaused = false;
        private float delta_x, delta_y, delta_z;
        /// <summary>
        /// These start at zero, so the first frame's delta is the whole translation; with rate 1.2
        /// and m03 = 5 it sends 6.
        /// </summary>
        private float last_x, last_y, last_z;

        #region monobehaviour

        void Awake()
        {
            VPASControllerInterface.Instance.SetVPASMode(VPASControllerInterface.VPASMode.ARFoundation);
            VPASControllerInterface.Instance.SetCameraMode(VPASControllerInterface.CameraMode.ARFoundation);
            VPASControllerInterface.Instance.SetBackgroundMode(VPASControllerInterface.BackgroundMode.CameraFrame);
            VPASControllerInterface.Instance.SetScreenOrientation(VPASControllerInterface.ScreenOrientation.Portrait);

            // Fetched here because both the coroutine and OnBeforeRender dereference it;
            // ARFoundationCamera must carry an ARCameraManager.
            mCameraManager = ARFoundationCamera.GetComponent<ARCameraManager>();
        }

        // Use this for initialization
        void Start()
        {
            ARDebugBAR.gIsLog = true;
            ARFoundationCamera.farClipPlane = 200;
            
            // Both cameras share one projection so content lines up with the camera image; Update
            // copies it again every frame.
            ARContentCamera.projectionMatrix = ARFoundationCamera.projectionMatrix;
            // Hidden until the first successful localization, when OnVPASTrackSuccess activates
            // it.
            ARContent.SetActive(false);
            
            // 设置定位成功或失败的回调函数
            VPASControllerInterface.Instance.RegisterVPASTrackEventHandler(new VPASTrackEventHandler(
                OnVPASTrackSuccess, OnVPASTrackFailed));

            // The three paths are given relative to serverHost and are set before InitVPAS, whose
            // coroutine later calls InitBaiduVPAS.
            VPASControllerInterface.Instance.SetVpasServerDataForOpenMap(serverHost,
                "ar-vps-ui/createsession_poi_map",
                "ar-vps-ui/trackframe",
                "ar-vps-ui/sessiondestroy");
            
            InitVPAS();

            RefreshBtn();
        }

        // Update is called once per frame
        void Update()
        {
            ARContentCamera.projectionMatrix = ARFoundationCamera.projectionMatrix;
            if (CameraPosText != null)
                CameraPosText.text = $"Camera position: {ARContentCamera.transform.position}";
        }

        public void OnEnable()
        {
            // Ask the state of the AR session.
            CheckTrackingState(ARSession.state);

            // Register as an event handler for the ARSession's state-change event.
            ARSession.stateChanged += ARSessionStateChanged;

            // Frame submission runs once per rendered frame; OnDisable removes the hook, so a
            // disabled controller sends nothing.
            Application.onBeforeRender += OnBeforeRender;
        }

        public void OnDisable()
        {
            // Deregister as an event handler for the ARSession's state-change event.
            ARSession.stateChanged -= ARSessionStateChanged;

            Application.onBeforeRender -= OnBeforeRender;
        }
        
        void OnDestroy()
        {
            VPASControllerInterface.Instance.ResetVPAS();
            // The SDK only borrowed the image buffer; it is released with this controller.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(yPlane);
            yPlane = IntPtr.Zero;
        }

        void OnBeforeRender()
        {
            // Returns until GetIntrinsicsCor has finished initialization.
            if (ARFoundationCamera == null || !mTrackingStarted)
                return;

            // get camera transform
            Matrix4x4 world2CameraRH =
                Matrix4x4.TRS(ARFoundationCamera.transform.position, ARFoundationCamera.transform.rotation,
                    ARFoundationCamera.transform.localScale);

            // covert world from righthand to lefthand coordination system 
            Matrix4x4 matrix = mInvertZM * world2CameraRH * mInvertZM;
            // Only the 3×3 rotation part is copied here; the translation column is scaled below.
            mWorld2CameraArray[0] = matrix.m00;
            mWorld2CameraArray[1] = matrix.m01;
            mWorld2CameraArray[2] = matrix.m02;
            mWorld2CameraArray[3] = matrix.m10;
            mWorld2CameraArray[4] = matrix.m11;
            mWorld2CameraArray[5] = matrix.m12;
            mWorld2CameraArray[6] = matrix.m20;
            mWorld2CameraArray[7] = matrix.m21;
            mWorld2CameraArray[8] = matrix.m22;

            float rate = 1;
            // Chosen from the content camera's height as last set by a successful localization: y
            // = 300 gives 1.2, y = -100 gives 1.
            if (Mathf.Abs(ARContentCamera.transform.position.y) < 260)
            {
                rate = 1;
            }
            else
            {
                rate = (float)1.2;
            }


             // Change in the converted translation since the previous frame.
             delta_x = matrix.m03 - last_x;
             delta_y = matrix.m13 - last_y;
             delta_z = matrix.m23 - last_z;


             // Sends the last translation plus the scaled frame delta, e.g. m03 = 10, last_x = 9,
             // rate 1.2 gives 9 + 1 * 1.2 = 10.2.
             mWorld2CameraArray[9] = last_x + delta_x * rate;
             mWorld2CameraArray[10] = last_y + delta_y * rate;
             mWorld2CameraArray[11] = last_z + delta_z * rate;


             // The raw translation is kept, not the scaled one, so the scaling does not compound
             // over frames.
             last_x = matrix.m03;
             last_y = matrix.m13;
             last_z = matrix.m23;
             

            // If no CPU image is available the frame is skipped, but last_* already holds this
            // frame's translation, so the next delta starts from here.
            if (!mCameraManager.subsystem.TryAcquireLatestCpuImage(out XRCpuImage image) || !image.valid)
            {
                Debug.Log("CameraManager.TryAcquireLatestCpuImage failed!!!");
                return;
            }

            // A single 8-bit channel gives one byte per pixel, which matches the width × height
            // buffer size.
            var format = TextureFormat.Alpha8;

            var conversionParams = new XRCpuImage.ConversionParams(image,
                format, XRCpuImage.Transformation.None);

            try
            {
                // Sized once from the first image; e.g. 640 × 480 allocates 307200 bytes.
                if (yPlane.Equals(IntPtr.Zero))
                {
                    yPlane = System.Runtime.InteropServices.Marshal.AllocHGlobal(image.width * image.height);
                }
                image.Convert(conversionParams, yPlane, image.width * image.height);
            }
            finally
            {
                // The finally block releases the native camera image even if allocation or
                // conversion throws.
                image.Dispose();
            }
            VPASControllerInterface.Instance.SetCameraImageForAlgo(yPlane, image.width, image.height);
            // The pose array and image buffer go to the SDK after the image, as a pair for this
            // frame.
            VPASControllerInterface.Instance.TrackFrame(mWorld2CameraArray, true);
        }

        private void GetFPS()
        {
            mFPSTime += Time.deltaTime;
            ++mFPSCount;
            if (mFPSTime >= 0.2f)
            {
                mFPS = mFPSCount / mFPSTime;
                mFPSTime = 0;
                mFPSCount = 0;
            }
        }

        #endregion

        #region video sample callback method

        /// <summary>
        /// VPAS tracking found event callback
        /// </summary>
        public void OnVPASTrackSuccess(Matrix4x4 rotationMatrix, Vector4 translationVec4)
        {
            Debug.Log("VPAS is OnTrackFound... ");

            if (FPSText != null)
            {
                FPSText.text = "VPAS is OnTrackFound... ";
            }

            // The Vector4 converts to a Vector3, dropping w.
            ARContentCamera.transform.position = translationVec4;
            // Takes only the rotation from the returned matrix as a quaternion.
            ARContentCamera.transform.rotation = rotationMatrix.rotation;

            // Activation happens on the first success only; later successes just move the camera.
            if (!ARContent.activeInHierarchy)
            {
                ARContent.SetActive(true);
                RefreshBtn();
            }

            // Notified on every success, not only the first.
            if (GameMgr.Instance != null)
            {
                GameMgr.Instance.MapLocateSucceed();
            }
        }

        /// <summary>
        /// VPAS tracking lost event callback
        /// </summary>
        public void OnVPASTrackFailed()
        {
            if (FPSText != null)
            {
                FPSText.text = "VPAS is OnTrackLost... ";
            }

            Debug.Log("VPAS is OnTrackLost... ");
        }

        /// <summary>
        /// 临时暂停定位请求服务
        /// </summary>
        public void OnPauseResumeVPAS()
        {
            var ret = 0;
            // Toggles between pausing and resuming; the flag flips whatever the returned code is.
            if (!mVPASPaused)
            {
                ret = VPASControllerInterface.Instance.PauseRequestVPASServer();
                mVPASPaused = true;
            }
            else
            {
                mVPASPaused = false;
                ret = VPASControllerInterface.Instance.ResumeRequestVPASServer();
            }

            Debug.Log("Pause resume vpas result = " + ret);
        }

        #endregion

        #region handle button event

        /// <summary>
        /// 点击模型按钮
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
        ///  返回主页
        /// </summary>
        public void BackToMain()
        {
            // Loads the scene at build index 0.
            SceneManager.LoadScene(0);
        }

        /// <summary>
        ///  刷新按钮
        /// </summary>
        private void RefreshBtn()
        {
        }

        #endregion

        #region start vpas

        /// <summary>
        /// VPAS初始化
        /// </summary>
        private void InitVPAS()
        {
            //获得 Intrinsics 参数并且初始化VPAS
            StartCoroutine(GetIntrinsicsCor());
        }

        /// <summary>
        /// 获取imageIntrinsic参数
        /// </summary>
        IEnumerator GetIntrinsicsCor()
        {
            Debug.Log("start coroutine");

            // Polls once per frame until the camera subsystem reports at least one configuration.
            while (mCameraManager.subsystem.GetConfigurations(Allocator.Temp).Length <= 0)
            {
                yield return null;
            }

            using (var configurations = mCameraManager.subsystem.GetConfigurations(Allocator.Temp))
            {
                Debug.Log("confiturations.length: " + configurations.Length);
                int minResolutionIndex = 0;
                int configIndex = 0;
                for (int i = 0; i < configurations.Length; ++i)
                {
                    Debug.Log("configurations[" + i + "]: " + configurations[i].width + ":" + configurations[i].height);
                }

                if (configurations.Length >= 2)
                {
                    // Compares the first and last entries to find which end is smallest:
                    // [1920×1080, 1280×720, 640×480] gives index 2, the reverse order gives 0.
                    if (configurations[0].width >= configurations[configurations.Length - 1].width &&
                        configurations[0].height >= configurations[configurations.Length - 1].height)
                    {
                        minResolutionIndex = configurations.Length - 1;
                    }
                    else
                    {
                        minResolutionIndex = 0;
                    }

                    switch (ARResolution)
                    {
                        case ScreenResolution.Low:
                            configIndex = minResolutionIndex;
                            break;
                        case ScreenResolution.Default:
                            // Middle entry: three or four configurations both give index 1.
                            configIndex = (configurations.Length - 1) / 2;
                            break;
                        case ScreenResolution.High:
                            // Opposite end from the smallest: with three entries a minimum at 2
                            // gives 0, a minimum at 0 gives 2.
                            configIndex = (configurations.Length - minResolutionIndex) - 1;
                            break;
                    }
                }
                else
                {
                    // A single configuration is always used as is, whatever ARResolution says.
                    configIndex = minResolutionIndex;
                }

                Debug.Log("min resolution index: " + minResolutionIndex);
                Debug.Log("ARResolution: " + ARResolution.ToString());
                Debug.Log("config index: " + configIndex);

                var sizeX = configurations[configIndex].width;
                var sizeY = configurations[configIndex].height;
                // Switching the configuration changes the camera resolution, so intrinsics are
                // read only afterwards.
                mCameraManager.subsystem.currentConfiguration = configurations[configIndex];
            }

            // IsTracking is updated by the session state handlers; intrinsics are read only once
            // the session is tracking.
            while (!IsTracking)
            {
                Debug.Log("ARSession.state: " + ARSession.state);
                yield return null;
            }

            mCameraManager.TryGetIntrinsics(out var intrinsics);
            Debug.Log("final get intrinsics = " + intrinsics.resolution + ":" + intrinsics.focalLength + ":" +
                      intrinsics.principalPoint);
            mResolutionX = intrinsics.resolution.x;
            mResolutionY = intrinsics.resolution.y;
            mFocalLengthX = intrinsics.focalLength.x;
            mFocalLengthY = intrinsics.focalLength.y;
            mPrincipalPointX = intrinsics.principalPoint.x;
            mPrincipalPointY = intrinsics.principalPoint.y;

            // Intrinsics are passed before InitBaiduVPAS, which takes the ids stored in
            // GlobalValues.
            VPASControllerInterface.Instance.SetCameraIntrinsics(mResolutionX, mResolutionY,
                mFocalLengthX, mFocalLengthY, mPrincipalPointX, mPrincipalPointY);

            VPASControllerInterface.Instance.InitBaiduVPAS(GlobalValues.PoiID, GlobalValues.MapID);
            Application.targetFrameRate = 60;

            // Setting this last lets OnBeforeRender start sending frames only after
            // initialization.
            mTrackingStarted = true;
        }

        #endregion

        #region AR plugin status observer

        // Does the ARSession have a tracking state?
        public bool IsTracking { get; protected set; }

        void ARSessionStateChanged(ARSessionStateChangedEventArgs args)
        {
            CheckTrackingState(args.state);
        }

        void CheckTrackingState(ARSessionState newState)
        {
            // Only SessionTracking counts; every other state, including lost or initializing,
            // clears the flag.
            IsTracking = (newState == ARSessionState.SessionTracking);
        }

        #endregion
        
        /// <summary>
        /// Low selects the smallest configuration, High the opposite end and Default the middle
        /// index.
        /// </summary>
        public enum ScreenResolution
        {
            Default,
            High,
            Low,
        }
    }
}
