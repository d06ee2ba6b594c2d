/*
 * Runs visual positioning on AR Foundation, sending each frame's camera pose and the Y channel of
 * the CPU image to the shared VPASControllerInterface singleton. Awake sets the modes, stores the
 * trimmed project and resource ids in ARConfig, and caches the ARCameraManager. Start registers
 * the callbacks and server paths, then starts GetIntrinsicsCor, which picks a camera configuration
 * and waits for session tracking. It then passes the intrinsics, initializes, and sets
 * mTrackingStarted. From that point, OnBeforeRender sends a frame before every render, while track
 * successes move ARContentCamera and the session events subscribed in OnEnable keep IsTracking
 * current.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using SyneLio;
using Unity.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;

namespace BaiduAR.VPAS.HelloAR
{
    public class ARFoundationVPASController : MonoBehaviour
    {
        public Camera ARFoundationCamera;
        public Camera ARContentCamera;
        /// <summary>
        /// Chooses the camera configuration in GetIntrinsicsCor, which reads it only once.
        /// </summary>
        public ScreenResolution ARResolution;

        [Header("Model")]
        public GameObject ARContent;
        public GameObject ARContentDefault;

        [Header("UI for test")]
        public Text ModelBtnText;
        public Text FPSText;

        [Space(10)]
        [TextArea(3,3)]
        public string ResourceId;

        [TextArea(3, 3)]
        public string ProjectId;
        public string serverHost = "http://203.0.113.10:";
        /// <summary>
        /// Cached in Awake from ARFoundationCamera, which therefore needs an ARCameraManager
        /// component.
        /// </summary>
        ARCameraManager mCameraManager;
        /// <summary>
        /// Unmanaged buffer for one byte per pixel, allocated on the first frame, reused after
        /// that, and freed in OnDestroy.
        /// </summary>
        IntPtr yPlane = IntPtr.Zero;

        // Track frame variables
        private float mFPSTime = 0.0f;
        private int mFPSCount = 0;
        private float mFPS = 0.0f;
        private bool mVPASPaused = false;

        /// <summary>
        /// Pose passed to TrackFrame: entries 0 to 8 are the rotation rows in row order and entries
        /// 9 to 11 are the translation.
        /// </summary>
        private float[] mWorld2CameraArray = new float[12];
        private Matrix4x4 mInvertZM = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1));

        /// <summary>
        /// Intrinsics read once in GetIntrinsicsCor and passed to SetCameraIntrinsics.
        /// </summary>
        private int mResolutionX = 0, mResolutionY = 0;
        private float mFocalLengthX = 0.0f, mFocalLengthY = 0.0f;
        private float mPrincipalPointX = 0.0f, mPrincipalPointY = 0.0f;
        /// <summary>
        /// Stays false until initialization is done, so OnBeforeRender sends no frames before then.
        /// </summary>
        private bool mTrackingStarted = false;
        /// <summary>
        /// True only while the AR session state is SessionTracking; GetIntrinsicsCor waits on it.
        /// </summary>
        public bool IsTracking { get; protected set; }

        /// <summary>
        /// The values give configuration indices in GetIntrinsicsCor: Low is the smallest, High the
        /// largest, and Default the middle.
        /// </summary>
        public enum ScreenResolution
        {
            Default = 0,
            High = 1,
            Low = 2
        }

        private void Awake()
        {
            // Currently VPAS only support EXTERNAL_CAMERA mode and VPAS only uses Y channel data.
            ARSingleton<VPASControllerInterface>.Instance.SetVPASMode(VPASControllerInterface.VPASMode.CURSOR);
            ARSingleton<VPASControllerInterface>.Instance.SetCameraMode(VPASControllerInterface.CameraMode.EXTERNAL_CAMERA);
            ARSingleton<VPASControllerInterface>.Instance.SetBackgroundMode(VPASControllerInterface.BackgroundMode.CAMERA_FRAME);
            ARSingleton<VPASControllerInterface>.Instance.SetScreenOrientation(VPASControllerInterface.ScreenOrientation.LANDSCAPE_RIGHT);
            // Trimming removes stray whitespace or line breaks that the multi-line inspector
            // fields can leave in the ids.
            ARSynSingleton<ARConfig>.Instance.ProjectId = ProjectId.Trim();
            ARSynSingleton<ARConfig>.Instance.ResourceId = ResourceId.Trim();
            mCameraManager = ARFoundationCamera.GetComponent<ARCameraManager>();
        }

        // Use this for initialization
        void Start()
        {
            ARDebugBAR.gIsLog = true;
            // The content camera copies this camera's projection, so this far clip value also
            // applies to ARContent.
            ARFoundationCamera.farClipPlane = 200.0f;
            ARContentCamera.projectionMatrix = ARFoundationCamera.projectionMatrix;
            // Hidden until the first successful track shows it.
            ARContent.SetActive(false);
            ARSingleton<VPASControllerInterface>.Instance.RegisterVPASTrackEventHandler(new VPASTrackEventHandler(OnVPASTrackSuccess, OnVPASTrackFailed));
            // Each path begins with a port number because it is appended directly to serverHost.
            ARSingleton<VPASControllerInterface>.Instance.SetVpasServerDataForOpenMap(serverHost, "8999/vpas/resourcepoiid", "8000/ar-vps-ui/createlocatesession", "8000/ar-vps-ui/getlocation", "8000/ar-vps-ui/trackframe",
                "8000/ar-vps-ui/destroylocatesession");
            InitVPAS();
            RefreshBtn();
        }

        // Update is called once per frame
        void Update()
        {
            // Copied every frame so the content lines up with the AR camera view if the projection
            // changes.
            ARContentCamera.projectionMatrix = ARFoundationCamera.projectionMatrix;
            GetFPS();
        }

        public void OnEnable()
        {
            // Check for session state changes
            CheckTrackingState(ARSession.state);
            // OnBeforeRender runs before each render, after the camera transform for the frame has
            // been updated.
            ARSession.stateChanged += ARSessionStateChanged;
            Application.onBeforeRender += OnBeforeRender;
        }
        public void OnDisable()
        {
            // Both subscriptions are removed, so a disabled controller neither sends frames nor
            // tracks session state.
            ARSession.stateChanged -= ARSessionStateChanged;
            Application.onBeforeRender -= OnBeforeRender;
        }

        private void OnDestroy()
        {
            ARSingleton<VPASControllerInterface>.Instance.ResetVPAS();
            // The SDK only borrowed the image buffer; it is released with this controller.
            Marshal.FreeHGlobal(yPlane);
            // A zero handle is the state OnBeforeRender checks before allocating.
            yPlane = IntPtr.Zero;
        }

        /// <summary>
        /// 正矩阵计算
        /// 坐标系与齐次坐标跨境
        /// 引擎坐标系与相机坐标系跨境
        /// </summary>
        private void OnBeforeRender()
        {
            if (ARFoundationCamera != null && mTrackingStarted)
            {
                // The camera's pose is turned into a matrix and conjugated with mInvertZM to flip
                // the Z axis, in the same way as the rotation rows.
                Matrix4x4 mat = Matrix4x4.TRS(ARFoundationCamera.transform.position, ARFoundationCamera.transform.rotation, ARFoundationCamera.transform.localScale);
                Matrix4x4 glMat = mInvertZM * mat * mInvertZM;
                mWorld2CameraArray[0] = glMat.m00;
                mWorld2CameraArray[1] = glMat.m01;
                mWorld2CameraArray[2] = glMat.m02;
                mWorld2CameraArray[3] = glMat.m10;
                mWorld2CameraArray[4] = glMat.m11;
                mWorld2CameraArray[5] = glMat.m12;
                mWorld2CameraArray[6] = glMat.m20;
                mWorld2CameraArray[7] = glMat.m21;
                mWorld2CameraArray[8] = glMat.m22;
                mWorld2CameraArray[9] = glMat.m03;
                mWorld2CameraArray[10] = glMat.m13;
                mWorld2CameraArray[11] = glMat.m23;
                // If no valid CPU image is available this frame, nothing is sent, although the
                // pose array has already been updated.
                if (!mCameraManager.subsystem.TryAcquireLatestCpuImage(out var image) || !image.valid)
                {
                    Debug.Log("CameraManager.TryAcquireLatestCpuImage failed!!!");
                    return;
                }
                // Alpha8 keeps one byte per pixel, so a buffer of width × height bytes holds the
                // converted image.
                var format = TextureFormat.Alpha8;
                var conversionParams = new XRCpuImage.ConversionParams(image, format, XRCpuImage.Transformation.None);

                try
                {
                    // Allocate the native buffer if not already done
                    if (yPlane == IntPtr.Zero)
                    {
                        // The size is fixed from the first image, for example 1280 × 720 = 921600
                        // bytes.
                        yPlane = Marshal.AllocHGlobal(image.width * image.height);
                    }
                    image.Convert(conversionParams, yPlane, image.width * image.height);
                }
                finally
                {
                    // The CPU image is disposed even if conversion throws, so it is never left
                    // held; only its width and height are used after this.
                    image.Dispose();
                }
                // The image size is reported along with the buffer, which keeps its contents until
                // the next conversion overwrites it.
                ARSingleton<VPASControllerInterface>.Instance.SetCameraImageForAlgo(yPlane, image.width, image.height);
                ARSingleton<VPASControllerInterface>.Instance.TrackFrame(mWorld2CameraArray, true);
            }
        }

        void GetFPS()
        {
            mFPSTime += Time.deltaTime;
            mFPSCount++;
            if (mFPSTime >= 0.2f)
            {
                mFPS = (float)mFPSCount / mFPSTime;
                mFPSTime = 0.0f;
                mFPSCount = 0;
            }
            // Unlike RefreshBtn, this writes FPSText with no null check, so the field has to be
            // assigned.
            FPSText.text = string.Format("mFPS: {0}", mFPS.ToString("F0"));
        }

        public void OnVPASTrackSuccess(Matrix4x4 rotationMatrix, Vector4 translationVec4)
        {
            Debug.Log("VPAS is OnTrackFound... ");
            // The Vector4 is used as a position without its w component.
            ARContentCamera.transform.position = translationVec4;
            ARContentCamera.transform.rotation = rotationMatrix.rotation;

            // ARContent is switched on, and the button text refreshed, only the first time it is
            // found inactive.
            if (!ARContent.activeInHierarchy)
            {
                ARContent.SetActive(true);
                RefreshBtn();
            }
        }

        public void OnVPASTrackFailed()
        {
            Debug.Log("VPAS is OnTrackLost... ");
        }

        public void OnPauseResumeVPAS()
        {
            int result = 0;
            if (!mVPASPaused)
            {
                // Each call flips between pausing and resuming server requests.
                result = ARSingleton<VPASControllerInterface>.Instance.PauseRequestVPASServer();
                mVPASPaused = true;
            }
            else
            {
                mVPASPaused = false;
                result = ARSingleton<VPASControllerInterface>.Instance.ResumeRequestVPASServer();
            }
            Debug.Log("Pause resume vpas result = " + result);
        }

        public void OnModelBtnClick()
        {
            if (ARContentDefault != null)
            {
                ARContentDefault.SetActive(!ARContentDefault.activeInHierarchy);
                RefreshBtn();
            }
        }

        private void RefreshBtn()
        {
            if (ModelBtnText != null)
            {
                // The label shows the action the next click performs: "Hide" while
                // ARContentDefault is visible and "Show" otherwise.
                ModelBtnText.text = ARContentDefault != null && ARContentDefault.activeInHierarchy ? "Hide" : "Show";
            }
        }

        void InitVPAS()
        {
            StartCoroutine(GetIntrinsicsCor());
        }
        IEnumerator GetIntrinsicsCor()
        {
            Debug.Log("start coroutine");
            // Waits frame by frame until the subsystem reports at least one camera configuration.
            while (mCameraManager.subsystem.GetConfigurations(Allocator.Temp).Length == 0)
            {
                yield return null;
            }

            using (var configurations = mCameraManager.subsystem.GetConfigurations(Allocator.Temp))
            {
                Debug.Log("confiturations.length: " + configurations.Length);
                int minResolutionIndex = 0; int configIndex = 0;
                for (int i = 0; i < configurations.Length; ++i)
                {
                    Debug.Log("configurations[" + i + "]: " + configurations[i].width + ":" + configurations[i].height);
                }
                // The list is treated as descending when its first entry is at least as wide and
                // as tall as its last entry, and the smallest entry is then the last one.
                if (configurations.Length >= 2)
                {
                    bool sortFlag = false;
                    sortFlag = (configurations[0].width < configurations[configurations.Length - 1].width || configurations[0].height < configurations[configurations.Length - 1].height) ? false : true;
                    if (sortFlag)
                    {
                        minResolutionIndex = configurations.Length - 1;
                    }
                    else
                    {
                        minResolutionIndex = 0;
                    }

                    // Example with three ascending configurations: Low gives index 0, Default
                    // gives (3 − 1) / 2 = 1, and High gives 3 − 0 − 1 = 2. If the list is
                    // descending, Low gives 2 and High gives 0.
                    switch (ARResolution)
                    {
                        case ScreenResolution.Low:
                            configIndex = minResolutionIndex;
                            break;
                        case ScreenResolution.Default:
                            configIndex = (configurations.Length - 1) / 2;
                            break;
                        case ScreenResolution.High:
                            configIndex = configurations.Length - minResolutionIndex - 1;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // With a single configuration, every resolution setting uses index 0.
                    configIndex = minResolutionIndex;
                }
                Debug.Log("min resolution index: " + minResolutionIndex);
                Debug.Log("ARResolution: " + ARResolution.ToString());
                Debug.Log("config index: " + configIndex);
                // The configuration is set before tracking starts, so the intrinsics read below
                // belong to it.
                mCameraManager.subsystem.currentConfiguration = configurations[configIndex];
            }
            // Intrinsics are read only once the session is tracking.
            while (!IsTracking)
            {
                Debug.Log("ARSession.state: " + ARSession.state);
                yield return null;
            }
            mCameraManager.TryGetIntrinsics(out XRCameraIntrinsics intrinsics);
            Debug.Log("final get intrinsics = " + intrinsics.resolution + ":" + intrinsics.focalLength + ":" + intrinsics.principalPoint);
            mResolutionX = intrinsics.resolution.x;
            mResolutionY = intrinsics.resolution.y;
            mFocalLengthX = intrinsics.focalLength.x;
            mFocalLengthY = intrinsics.focalLength.y;
            mPrincipalPointX = intrinsics.principalPoint.x;
            mPrincipalPointY = intrinsics.principalPoint.y;
            ARSingleton<VPASControllerInterface>.Instance.SetCameraIntrinsics(mResolutionX, mResolutionY, mFocalLengthX, mFocalLengthY, mPrincipalPointX, mPrincipalPointY);
            // Initializes with -1 for both ids, after the intrinsics have been set.
            ARSingleton<VPASControllerInterface>.Instance.InitBaiduVPAS(-1, -1);
            Application.targetFrameRate = 60;
            // From this point OnBeforeRender starts sending frames.
            mTrackingStarted = true;
        }

        private void ARSessionStateChanged(ARSessionStateChangedEventArgs args)
        {
            CheckTrackingState(args.state);
        }
        private void CheckTrackingState(ARSessionState newState)
        {
            // Any state other than SessionTracking, such as initializing, counts as not tracking.
            IsTracking = (newState == ARSessionState.SessionTracking);
        }
    }
}
