/*
 * Drives a tracking session in which native Android or iOS plugins track each frame and return the
 * pose and camera images. StartVPAS opens a session and sizes the background textures from
 * frameData. It then asks for the camera intrinsics, and the ct callback uses them to set the
 * projection matrices and start the native tracker. InitBaiduVPAS logs in and runs a Wating
 * coroutine that waits for login, registers the native callback and sends user data. TrackFrame
 * runs each frame once the session and initARSuccessfully are both set: it copies the 12-float
 * pose and converts it into a Unity camera pose for vPASTrackEventHandler.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;

namespace SyneLio
{
    public class VPASControllerWithVO : BaseVPASController
    {
        public override void StartVPAS()
        { 
            base.StartVPAS();
            // A map key takes priority over the ResourceId/ProjectId pair. The pair is checked
            // only when no map key is set, and a missing pair logs an error and returns before any
            // texture or tracker setup.
            if (ARSynSingleton<ARConfig>.Instance.ArMapKey != null)
            {
                CreateSession(Convert.ToInt32(ARSynSingleton<ARConfig>.Instance.ArMapKey), GlobalDataBundles.Lat, GlobalDataBundles.Lng);
            }
            else if (ARSynSingleton<ARConfig>.Instance.ResourceId == null || ARSynSingleton<ARConfig>.Instance.ProjectId == null)
            {
                ARDebugBAR.LogError("ResourceID 和 ProjectID不能为空！");
                return;
            }
            else
            {
                CreateSession(int.Parse(ARSynSingleton<ARConfig>.Instance.ResourceId), int.Parse(ARSynSingleton<ARConfig>.Instance.ProjectId), GlobalDataBundles.Lat, GlobalDataBundles.Lng);
            }

            if (GlobalDataBundles.backgroundMode == GlobalDataBundles.BACKGROUNDMODE.WITHBACKGROUND)
            {
                // The Y plane is one byte per pixel at full size, and the UV plane is interleaved
                // two-byte texels at half width and half height. For 640x480 that is 307200 Y
                // bytes and 320x240x2 = 153600 UV bytes, which matches the byte counts TrackFrame
                // loads. frameData must already hold the frame size when this runs.
                yTexture = new Texture2D(frameData.Width, frameData.Height, TextureFormat.Alpha8, false);
                uvTexture = new Texture2D(frameData.Width / 2, frameData.Height / 2, TextureFormat.RG16, false);
                yTexture.filterMode = FilterMode.Point;
                uvTexture.filterMode = FilterMode.Point;
                yTexture.wrapMode = TextureWrapMode.Clamp;
                uvTexture.wrapMode = TextureWrapMode.Clamp;
            }

            GlobalDataBundles.WithVO = true;
            GlobalDataBundles.FirstTimeSend = true;
            // The intrinsics request takes ct as its completion action, so projection and tracker
            // setup happen only after the intrinsics are fetched.
            ARSingleton_Des<HttpTaskUtility>.Instance.GetCameraIntrinsicsRaw(ct);
        }

        /// <summary>
        /// Indexes CameraIntrinsics[0], so the array must be filled and non-empty by the time this
        /// runs. The main camera gets the transpose of GetProjectMatrix, while ARContentCamera, if
        /// found, gets the matrix untransposed.
        /// </summary>
        private Action ct = () =>
        {
                Matrix4x4 projectionMatrix = GlobalDataBundles.GetProjectMatrix();
                Camera.main.projectionMatrix = projectionMatrix.transpose;
                if (ARGlobalDefs.IsAndroidPlatform())
                {
                    ARSingleton_Des<AndroidPlugins>.Instance.InitAndroidPlugin();  
                    ARDebugBAR.Log(" AndroidPlugins.Instance.InitTracker() camera intrinsic = " + GlobalDataBundles.CameraIntrinsics[0]);
                    ARSingleton_Des<AndroidPlugins>.Instance.InitTracker(true, GlobalDataBundles.CameraIntrinsics);
                }
                else if (ARGlobalDefs.IsIosPlatform())
                {
                    ARDebugBAR.Log(" IosPlugins.Instance.InitTracker() camera intrinsic = " + GlobalDataBundles.CameraIntrinsics[0]);
                    // The iOS tracker takes a raw pointer, so the intrinsics are copied into
                    // unmanaged memory sized as element size times array length.
                    IntPtr intrinsics = Marshal.AllocHGlobal(Marshal.SizeOf(GlobalDataBundles.CameraIntrinsics[0]) * GlobalDataBundles.CameraIntrinsics.Length);
                    Marshal.Copy(GlobalDataBundles.CameraIntrinsics, 0, intrinsics, GlobalDataBundles.CameraIntrinsics.Length);
                    IosPlugins.init_tracker_with_camera(intrinsics);
                }
                Camera camera = GameObject.Find("ARContentCamera")?.GetComponent<Camera>();
                if(camera)
                {
                    camera.projectionMatrix = GlobalDataBundles.GetProjectMatrix(); 
                }
        };
        /// <summary>
        /// Incremented once for each frame on which native tracking is called.
        /// </summary>
        private int count = 0;
        public override void InitBaiduVPAS()
        {          
            base.InitBaiduVPAS();
            StartVPAS();
            ARSingleton_Des<VPASBundleDataController>.Instance.LoginBaiduAR(ARSynSingleton<ARConfig>.Instance.AppID,ARSynSingleton<ARConfig>.Instance.UserKey,ARSynSingleton<ARConfig>.Instance.SecretKey);
            GameObject vpasManager = new GameObject();
            // StartCoroutine needs a MonoBehaviour, so the coroutine runs on a new GameObject that
            // hosts an HttpTaskUtility component.
            vpasManager.AddComponent<HttpTaskUtility>().StartCoroutine(Wating(0));
        }
        IEnumerator Wating(int cameraId)
        {
            initARSuccessfully = false;
            // WaitUntil polls CheckInitSuccess once per frame, so nothing below runs until login
            // reports success.
            yield return new WaitUntil(ARSingleton_Des<VPASBundleDataController>.Instance.CheckInitSuccess);
            ARDebugBAR.Log("Waiting login ...");
            vpasResultData.PoseArray = new float[12];
            vpasResultData.TrackStatus = false;
            if (ARGlobalDefs.IsAndroidPlatform())
            {
                // Holding the delegate in the plugin instance's field keeps it reachable while
                // native code calls back into TrackFrameInServer.
                ARSingleton_Des<AndroidPlugins>.Instance.callback = new AndroidPlugins.CallBack(HttpTaskUtility.TrackFrameInServer);
                AndroidPlugins.register_function_callback(ARSingleton_Des<AndroidPlugins>.Instance.callback);
            }
            else if (ARGlobalDefs.IsIosPlatform())
            {
                ARSingleton_Des<IosPlugins>.Instance.callback = new IosPlugins.CallBack(HttpTaskUtility.TrackFrameInServer);
                IosPlugins.register_function_callback(ARSingleton_Des<IosPlugins>.Instance.callback);
            }
            if (ARGlobalDefs.IsAndroidPlatform())
            {
                // Each string is passed with its own length.
                AndroidPlugins.set_phone_type(vpasUserData.PhoneType, vpasUserData.PhoneType.Length);
                AndroidPlugins.set_version(vpasUserData.AppVersion, vpasUserData.AppVersion.Length);
                AndroidPlugins.set_user_id(vpasUserData.UserID, vpasUserData.UserID.Length);
            }
            else if (ARGlobalDefs.IsIosPlatform())
            {
                IosPlugins.set_phone_type(vpasUserData.PhoneType, vpasUserData.PhoneType.Length);
                IosPlugins.set_version(vpasUserData.AppVersion, vpasUserData.AppVersion.Length);
                IosPlugins.set_user_id(vpasUserData.UserID, vpasUserData.UserID.Length);
            }
            // The camera is opened only in device-camera mode. This coroutine itself leaves
            // initARSuccessfully false, and TrackFrame skips native tracking while it is false.
            if(GlobalDataBundles.cameraMode == GlobalDataBundles.CAMERAMODE.WITHDEVICECAMERA)
            {
                GameObject vpasManager = new GameObject();
                vpasManager.AddComponent<HttpTaskUtility>().StartCoroutine(OpenCamera(cameraId));
            }
        }

        public override void InitBaiduVPAS(string videoPath)
        {
            base.InitBaiduVPAS(videoPath);
            StartVPAS();
            // Login and the video coroutine start only on Android; on other platforms only the
            // base init and StartVPAS run.
            if (ARGlobalDefs.IsAndroidPlatform())
            {
                ARSingleton_Des<VPASBundleDataController>.Instance.LoginBaiduAR(ARSynSingleton<ARConfig>.Instance.AppID, ARSynSingleton<ARConfig>.Instance.UserKey, ARSynSingleton<ARConfig>.Instance.SecretKey);
                GameObject vpasManager = new GameObject();
                vpasManager.AddComponent<HttpTaskUtility>().StartCoroutine(Wating(videoPath));
            }
        }

        IEnumerator Wating(string videoPath)
        {
            initARSuccessfully = false;
            yield return new WaitUntil(ARSingleton_Des<VPASBundleDataController>.Instance.CheckInitSuccess);
            ARDebugBAR.Log("Waiting login...");
            // An empty or null path is only logged; setup continues.
            if(string.IsNullOrEmpty(videoPath))
            {
                ARDebugBAR.LogError("video path can not be null!");
            }
            // Three bytes per pixel, so a 640x480 frame needs 921600 bytes.
            imageData = new byte[frameData.Width * frameData.Height * 3];
            vpasResultData.PoseArray = new float[12];
            vpasResultData.TrackStatus = false;
            if (ARGlobalDefs.IsAndroidPlatform())
            {
                ARSingleton_Des<AndroidPlugins>.Instance.callback = new AndroidPlugins.CallBack(HttpTaskUtility.TrackFrameInServer);
                AndroidPlugins.register_function_callback(ARSingleton_Des<AndroidPlugins>.Instance.callback);              
            }
            else if (ARGlobalDefs.IsIosPlatform())
            {
                ARSingleton_Des<IosPlugins>.Instance.callback = new IosPlugins.CallBack(HttpTaskUtility.TrackFrameInServer);
                IosPlugins.register_function_callback(ARSingleton_Des<IosPlugins>.Instance.callback);
            }
            if (ARGlobalDefs.IsAndroidPlatform())
            {
                AndroidPlugins.set_phone_type(vpasUserData.PhoneType, vpasUserData.PhoneType.Length);
                AndroidPlugins.set_version(vpasUserData.AppVersion, vpasUserData.AppVersion.Length);
                AndroidPlugins.set_user_id(vpasUserData.UserID, vpasUserData.UserID.Length);

                ARSingleton_Des<AndroidPlugins>.Instance.SetVideoPath(videoPath);
                // Tracking in TrackFrame is enabled only if the video decoder initialises.
                initARSuccessfully = ARSingleton_Des<AndroidPlugins>.Instance.InitVideoDecoder();
            }
        }

        public override void AwakeVPAS()
        {
            base.AwakeVPAS();
        }

        public override void TrackFrame()
        {
            base.TrackFrame();
            // Runs at most one queued action per call, so a backlog of N actions takes N frames to
            // drain.
            if (HttpTaskUtility.ExecuteOnMainThread.Count > 0)
            {
                HttpTaskUtility.ExecuteOnMainThread.Dequeue().Invoke();
            }

            if (GlobalDataBundles.IfCreateSessionSuccess && initARSuccessfully)
            {
                count++;
                ARDebugBAR.Log("TrackFrame GlobalDataBundles.IfCreateSessionSuccess 1111 = " + GlobalDataBundles.IfCreateSessionSuccess);
                if (ARGlobalDefs.IsAndroidPlatform())
                {
                    vpasData = AndroidPlugins.render_and_track_frame(GlobalDataBundles.GetTimeStamp(false));
                }
                else if (ARGlobalDefs.IsIosPlatform())
                {
                    vpasData = IosPlugins.track_frame(GlobalDataBundles.GetTimeStamp(false));
                }

                // A status of -2 returns at once, so neither the pose, VPASTrackStatus nor the
                // event handler is updated on that frame.
                if (vpasData.TrackStatus == -2)
                {
                    ARDebugBAR.Log("release vpsData.trackStatus = -2");
                    return;
                }

                if (GlobalDataBundles.backgroundMode == GlobalDataBundles.BACKGROUNDMODE.WITHBACKGROUND)
                {
                    backgroundPlaneMaterial.SetInt("_DrawYUV", 1);
                    // Byte counts are W*H for Y and W*H/2 for interleaved UV, the same sizes the
                    // textures were created with in StartVPAS.
                    yTexture.LoadRawTextureData(vpasData.FrameDataY, frameData.Width * frameData.Height);
                    yTexture.Apply();
                    uvTexture.LoadRawTextureData(vpasData.FrameDataUV, frameData.Width * frameData.Height >> 1);
                    uvTexture.Apply();
                    backgroundPlaneMaterial.SetTexture("_MainTex", yTexture);
                    backgroundPlaneMaterial.SetTexture("_UVTex", uvTexture);
                }

                // Pose layout: elements 0-8 are the rotation, row by row, and 9-11 are the
                // translation. Only a native status of 0 counts as tracked.
                Marshal.Copy(vpasData.Pose, vpasResultData.PoseArray, 0, 12);
                vpasResultData.TrackStatus = vpasData.TrackStatus == 0;
                ARDebugBAR.Log("GlobalDataBundles.IfCreateSessionSuccess = " + GlobalDataBundles.IfCreateSessionSuccess);
            }

            // vpasResultData keeps the last result when the tracking block above is skipped, so a
            // previous success keeps being reapplied and reported on later frames.
            if (vpasResultData.TrackStatus)
            {
                vpasResultData.PoseArray.CopyTo(VPASCameraPoseArray, 0);
                ARDebugBAR.Log("tracking with tracker success!!!");
                VPASCameraRotateMatrix.SetRow(0, new Vector4(VPASCameraPoseArray[0], VPASCameraPoseArray[1], VPASCameraPoseArray[2], 0.0f));
                VPASCameraRotateMatrix.SetRow(1, new Vector4(VPASCameraPoseArray[3], VPASCameraPoseArray[4], VPASCameraPoseArray[5], 0.0f));
                VPASCameraRotateMatrix.SetRow(2, new Vector4(VPASCameraPoseArray[6], VPASCameraPoseArray[7], VPASCameraPoseArray[8], 0.0f));
                VPASCameraRotateMatrix.SetRow(3, new Vector4(0.0f, 0.0f, 0.0f, 1.0f));

                VPASCameraTranslationVec4 = new Vector4(VPASCameraPoseArray[9], VPASCameraPoseArray[10], VPASCameraPoseArray[11], 0.0f);
                // The model rotation is the tracked rotation times the initial model rotation,
                // conjugated by invertYM on both sides.
                ModelRotateMatrixInUnity = invertYM * (VPASCameraRotateMatrix * initModelPoseR) * invertYM;
                // Vector4.one acts as a marker for "no initial model offset". In that case only
                // the tracked translation is used.
                if (initModelPoset != Vector4.one)
                    ModelTranslationVec4InUnity = invertYM * (VPASCameraRotateMatrix * initModelPoset + VPASCameraTranslationVec4);
                else
                {
                    ModelTranslationVec4InUnity = invertYM * VPASCameraTranslationVec4;
                }

                CameraRotateMatrixInUnity = ModelRotateMatrixInUnity.transpose;
                // Inverts the rigid model pose: the inverse rotation is the transpose, and the
                // inverse translation is -Rᵀt. For example, with an identity rotation and t =
                // (0,0,2,0), the camera translation is (0,0,-2,0).
                CameraTranslationVec4InUnity = -(CameraRotateMatrixInUnity * ModelTranslationVec4InUnity);
            }
            else
            {
                ARDebugBAR.Log("tracking with tracker failed!!!");
            }

            ARDebugBAR.Log("VPASTrackStatus 1 = " + VPASTrackStatus);
            VPASTrackStatus = vpasResultData.TrackStatus;
            ARDebugBAR.Log("VPASTrackStatus 2 = " + VPASTrackStatus);

            // The handler is notified on every tracked frame that reaches this point, with either
            // a failure or the camera rotation and translation.
            if (vPASTrackEventHandler != null)
            {
                if (VPASTrackStatus == false)
                {
                    vPASTrackEventHandler.OnVPASTrackFailed();
                }
                else
                {
                    vPASTrackEventHandler.OnVPASTrackSuccess(CameraRotateMatrixInUnity, CameraTranslationVec4InUnity);
                }
            }
        }

        /// <summary>
        /// This and the overrides below only forward to the base class.
        /// </summary>
        public override void DestroyVPAS()
        {
            base.DestroyVPAS();
        }

        public override string ToString()
        {
            return base.ToString();
        }
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override void SetCameraImage(byte[] imageData)
        {
            base.SetCameraImage(imageData);
        }

        public override void SetCameraImageForPreview(byte[] imageData, int width, int height)
        {
            base.SetCameraImageForPreview(imageData, width, height);
        }


        public override void SetCameraImageForAlgo(byte[] imageData, int width, int height)
        {
            base.SetCameraImageForAlgo(imageData, width, height);
        }

        public override void TrackFrame(float[] vio, bool useLocPose)
        {
            Debug.LogError("With tracker mode do not support this method");
            // Logs an error, then still calls the base method with useLocPose forced to true,
            // whatever the caller passed.
            base.TrackFrame(vio, true);
        }
    }
}
