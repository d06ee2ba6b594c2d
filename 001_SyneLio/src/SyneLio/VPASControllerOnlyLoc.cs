/*
 * Runs a localization-only AR session. It logs in and creates a server session, then each frame
 * feeds a camera frame and a device pose into the shared request object, and turns poses returned
 * by the server into Unity camera and model matrices. A background thread paces the sending: after
 * each RequestVPASTimeInterval it checks whether TrackFrame has allowed a send and a session
 * exists, and if so it queues an action. The next TrackFrame runs that action on the main thread
 * to start the request coroutine. Results come back through OnVPASCallback, and later frames read
 * what it stored. StartVPAS must run before TrackFrame, because it registers the callback, starts
 * the thread and, in background mode, creates the textures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using System.Runtime.InteropServices;

namespace SyneLio
{
    /// <summary>
    /// Registers itself with the bundle controller in StartVPAS, so OnVPASCallback receives the
    /// parsed server results.
    /// </summary>
    public class VPASControllerOnlyLoc : BaseVPASController, SyneLio.VPASBundleDataController.VPASCallback
    {
        /// <summary>
        /// The frame that TrackFrame uses. With a device camera the platform plugin replaces it
        /// each frame; otherwise the SetCameraImage overloads point it at the owned buffers or at a
        /// caller's gray image.
        /// </summary>
        private GlobalDataBundles.CameraFrameData cameraFrameData;
        /// <summary>
        /// The planes SetCameraImage allocated and the Y size they hold. cameraFrameData may point
        /// at a plugin's or caller's frame instead, so only these are freed in DestroyVPAS.
        /// </summary>
        private IntPtr ownFrameDataY = IntPtr.Zero, ownFrameDataUV = IntPtr.Zero;
        private int ownFrameSize;
        private Thread vpsDataProcessAndPostThread;
        /// <summary>
        /// Twelve zeros, sent as the camera pose when the caller's VIO pose is not exactly 12
        /// floats long.
        /// </summary>
        private float[] emptyPose = new float[12];
        /// <summary>
        /// Handshake flag shared by two threads. TrackFrame sets it when a send is allowed, and the
        /// request thread clears it after queuing one request, so each permission yields at most
        /// one request.
        /// </summary>
        private bool canSendDataToServer = false;
        /// <summary>
        /// Latest server result: OnVPASCallback writes it and TrackFrame reads it. Its default has
        /// VPSStatus false, so tracking reports failure until a result arrives.
        /// </summary>
        private GlobalDataBundles.ParsedVPSPbData parsedVPSData = default(GlobalDataBundles.ParsedVPSPbData);
        /// <summary>
        /// Actions queued here by the request thread run in TrackFrame, at most one per frame,
        /// because the request coroutine needs a new GameObject and that must be created on the
        /// main thread. Both threads use it under a lock on the queue.
        /// </summary>
        public static readonly Queue<Action> ExecuteOnMainThread = new Queue<Action>();
        /// <summary>
        /// Scratch buffer for the 12-float tracker pose copied out of parsedVPSData.
        /// </summary>
        private float[] trackerPoseArray = new float[12];
        /// <summary>
        /// The VIO pose corrected by the latest server pose; TrackFrame recomputes it on every
        /// call.
        /// </summary>
        private Matrix4x4 updatedVIOPose = Matrix4x4.identity;

        /// <summary>
        /// Resets the send state so the first TrackFrame may send without waiting for a server
        /// reply, and starts both frame plane pointers empty.
        /// </summary>
        public override void AwakeVPAS()
        {
            base.AwakeVPAS();
            GlobalDataBundles.WithVO = false;
            GlobalDataBundles.FirstTimeSend = true;
            if (ARGlobalDefs.IsAndroidPlatform())
            {
                ARSingleton_Des<AndroidPlugins>.Instance.InitAndroidPlugin();
                ARDebugBAR.Log(" AndroidPlugins.Instance.InitTracker() ");
                ARSingleton_Des<AndroidPlugins>.Instance.InitTracker(false);
            }
            this.cameraFrameData.FrameDataY = IntPtr.Zero;
            this.cameraFrameData.FrameDataUV = IntPtr.Zero;
        }

        /// <summary>
        /// Waits for the bundle controller to report init success, then allocates imageData at
        /// three bytes per pixel of frameData's size; for example, 1280x720 gives 2764800 bytes.
        /// </summary>
        private IEnumerator WaitLoginAndInitVideo(string videoPath)
        {
            initARSuccessfully = false;
            yield return new WaitUntil(ARSingleton_Des<VPASBundleDataController>.Instance.CheckInitSuccess);
            ARDebugBAR.Log("Waiting login...");
            if (string.IsNullOrEmpty(videoPath))
            {
                ARDebugBAR.LogError("video path can not be null!");
            }
            this.imageData = new byte[((this.frameData.Width * this.frameData.Height) * 3)];
        }

        /// <summary>
        /// Clearing initARSuccessfully makes TrackFrame skip device-camera frames while this runs.
        /// OpenCamera starts only after login, and only in device-camera mode, on a new host
        /// GameObject.
        /// </summary>
        private IEnumerator WaitLoginAndOpenCamera(int cameraIndex)
        {
            initARSuccessfully = false;
            yield return new WaitUntil(ARSingleton_Des<VPASBundleDataController>.Instance.CheckInitSuccess);
            ARDebugBAR.Log("Waiting login ...");
            if (GlobalDataBundles.cameraMode == GlobalDataBundles.CAMERAMODE.WITHDEVICECAMERA)
            {
                new GameObject().AddComponent<HttpTaskUtility>().StartCoroutine(OpenCamera(cameraIndex));
            }
        }

        /// <summary>
        /// Returns 0 in every case, whether or not a thread existed.
        /// </summary>
        public override int StopRequestVPASServer()
        {
            int num = 0;
            if (this.vpsDataProcessAndPostThread != null)
            {
                // A suspended thread cannot be aborted, so a paused one is resumed first.
                if ((this.vpsDataProcessAndPostThread.ThreadState & ThreadState.Suspended) != 0) this.vpsDataProcessAndPostThread.Resume();
                this.vpsDataProcessAndPostThread.Abort();
            }
            return num;
        }

        /// <summary>
        /// Thread.Resume throws if the thread is not suspended, so call this only after
        /// PauseRequestVPASServer.
        /// </summary>
        public override int ResumeRequestVPASServer()
        {
            int num = 0;
            if (this.vpsDataProcessAndPostThread != null)
            {
                this.vpsDataProcessAndPostThread.Resume();
            }
            return num;
        }

        /// <summary>
        /// Freezes the request thread wherever it is, so no new requests get queued. TrackFrame
        /// keeps running and may still set canSendDataToServer.
        /// </summary>
        public override int PauseRequestVPASServer()
        {
            int num = 0;
            if (this.vpsDataProcessAndPostThread != null)
            {
                this.vpsDataProcessAndPostThread.Suspend();
            }
            return num;
        }

        /// <summary>
        /// Stops the request thread, then frees only the planes this object allocated and zeroes
        /// the recorded size, so a later SetCameraImage allocates new buffers instead of reusing
        /// freed ones.
        /// </summary>
        public override void DestroyVPAS()
        {
            base.DestroyVPAS();
            if (this.vpsDataProcessAndPostThread != null)
            {
                // A suspended thread cannot be aborted, so a paused one is resumed first.
                if ((this.vpsDataProcessAndPostThread.ThreadState & ThreadState.Suspended) != 0) this.vpsDataProcessAndPostThread.Resume();
                this.vpsDataProcessAndPostThread.Abort();
            }
            if (ownFrameDataY != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this.ownFrameDataY);
            }
            if (ownFrameDataUV != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this.ownFrameDataUV);
            }
            this.ownFrameDataY = this.ownFrameDataUV = IntPtr.Zero;
            this.ownFrameSize = 0;
        }

        /// <summary>
        /// Camera path: starts the session, logs in with the configured keys, then opens camera 0
        /// once login has succeeded.
        /// </summary>
        public override void InitBaiduVPAS()
        {
            base.InitBaiduVPAS();
            StartVPAS();
            ARSingleton_Des<VPASBundleDataController>.Instance.LoginBaiduAR(ARSynSingleton<ARConfig>.Instance.AppID, ARSynSingleton<ARConfig>.Instance.UserKey, ARSynSingleton<ARConfig>.Instance.SecretKey);
            new GameObject().AddComponent<HttpTaskUtility>().StartCoroutine(this.WaitLoginAndOpenCamera(0));
        }

        /// <summary>
        /// Video path. On Android, login and the wait run as they do for the camera. In the editor
        /// there is no login wait: initARSuccessfully is set at once and the native decoder opens
        /// the file, which TrackFrame then reads through decode_video.
        /// </summary>
        public override void InitBaiduVPAS(string videoPath)
        {
            base.InitBaiduVPAS(videoPath);
            StartVPAS();
            if (ARGlobalDefs.IsAndroidPlatform())
            {
                ARSingleton_Des<VPASBundleDataController>.Instance.LoginBaiduAR(ARSynSingleton<ARConfig>.Instance.AppID, ARSynSingleton<ARConfig>.Instance.UserKey, ARSynSingleton<ARConfig>.Instance.SecretKey);
                new GameObject().AddComponent<HttpTaskUtility>().StartCoroutine(this.WaitLoginAndInitVideo(videoPath));
            }
            if (ARGlobalDefs.IsEditorMacPlatform() || ARGlobalDefs.IsEditorWinPlatform())
            {
                this.initARSuccessfully = true;

                var initVideoResult = MacOSPlugins.init_video(videoPath);
                ARDebugBAR.Log("initVideoResult = " + initVideoResult);
            }
        }

        /// <summary>
        /// In this controller, only the overload that takes a VIO pose does tracking.
        /// </summary>
        public override void TrackFrame()
        {
            base.TrackFrame();
            Debug.LogError("Only LOC mode do not support this method");
        }

        /// <summary>
        /// Loops until the thread is aborted. Each pass sleeps first, so at most one request is
        /// queued per interval, and only after TrackFrame has granted one.
        /// </summary>
        private void VPSDataProcessAndPostThreadMethod()
        {
            while (true)
            {
                Thread.Sleep(GlobalDataBundles.RequestVPASTimeInterval);
                if (this.canSendDataToServer && GlobalDataBundles.IfCreateSessionSuccess)
                {
                    ARDebugBAR.Log("0000 vpsDataProcessAndPostThread ---> canSendDataToServer = " + this.canSendDataToServer + ": GlobalDataBundles.IfCreateSessionSuccess = "
                        + GlobalDataBundles.IfCreateSessionSuccess + " :session = " + GlobalDataBundles.SESSIONID);
                    lock (ExecuteOnMainThread)
                    {
                        ExecuteOnMainThread.Enqueue(delegate
                        {
                            // The delegate reads VPSRequestData and DeviceData when it runs, not
                            // when it is queued, so it sends whatever TrackFrame wrote last.
                            new GameObject().AddComponent<HttpTaskUtility>().StartCoroutine(ARSingleton_Des<VPASBundleDataController>.Instance.RequestVPASData(ARSingleton_Des<VPASBundleDataController>.Instance.VPSRequestData, ARSingleton_Des<VPASBundleDataController>.Instance.DeviceData));
                        });
                    }
                    // Cleared outside the lock. Until TrackFrame sets it again, later passes only
                    // sleep.
                    this.canSendDataToServer = false;
                }
            }
        }

        /// <summary>
        /// Byte-array input is handled entirely by the base class.
        /// </summary>
        public override void SetCameraImage(byte[] imageData)
        {
            base.SetCameraImage(imageData);
        }

        /// <summary>
        /// Copies the Y plane (width*height bytes) and the UV plane (half that) into buffers this
        /// object owns. For 1280x720 that is 921600 and 460800 bytes. The buffers are allocated on
        /// first use and again when a larger frame comes.
        /// </summary>
        public override void SetCameraImage(IntPtr yPlaneImageData, IntPtr uvPlaneImageData, int width, int height)
        {
            // The buffers only grow. The first call sees ownFrameSize 0 and allocates, and freeing
            // IntPtr.Zero then does nothing. A 640x480 frame (307200 bytes) arriving after
            // 1280x720 (921600 bytes) reuses the larger buffers.
            if (this.ownFrameSize < width * height)
            {
                Marshal.FreeHGlobal(this.ownFrameDataY);
                Marshal.FreeHGlobal(this.ownFrameDataUV);
                this.ownFrameDataY = Marshal.AllocHGlobal(width * height);
                this.ownFrameDataUV = Marshal.AllocHGlobal((width * height) >> 1);
                this.ownFrameSize = width * height;
            }
            // Points the frame at the owned copies, replacing any gray image pointer that
            // SetCameraImageForAlgo stored.
            this.cameraFrameData.FrameDataY = this.ownFrameDataY;
            this.cameraFrameData.FrameDataUV = this.ownFrameDataUV;
            unsafe
            {
                System.Buffer.MemoryCopy(yPlaneImageData.ToPointer(), this.cameraFrameData.FrameDataY.ToPointer(), width * height, width * height);
                System.Buffer.MemoryCopy(uvPlaneImageData.ToPointer(), this.cameraFrameData.FrameDataUV.ToPointer(), (width * height) >> 1, (width * height) >> 1);
            }
            // The caller's planes are freed here, so they must come from Marshal.AllocHGlobal and
            // must not be used after this call.
            Marshal.FreeHGlobal(yPlaneImageData);
            Marshal.FreeHGlobal(uvPlaneImageData);

            return;
        }

        public override void SetCameraImageForPreview(byte[] imageData, int width, int height)
        {
            base.SetCameraImageForPreview(imageData, width, height);
        }

        public override void SetCameraImageForAlgo(byte[] imageData, int width, int height)
        {
            base.SetCameraImageForAlgo(imageData, width, height);
        }

        public override void SetCameraImageForAlgo(IntPtr grayImage, int width, int height)
        {
            // Resizing needs both dimensions to differ from 1280x720. A 640x480 image is resized
            // on Android. A 1280x960 image skips the resize and is cropped to 1280x720 by the
            // second check, which receives the original size.
            bool flag = (width != 1280) && (height != 720);
            bool isAndroid = ARGlobalDefs.IsAndroidPlatform();
            if (flag && isAndroid)
            {
                grayImage = AndroidPlugins.resize_image(grayImage, width, height, 1280, 720);
            }
            bool flag2 = (width == 1280) && (height == 960);
            if (flag2 && isAndroid)
            {
                grayImage = AndroidPlugins.crop_image(grayImage, width, height, 1280, 720);
                ARDebugBAR.Log(" start crop_image 1280*960 ");
            }
            // Stores the caller's pointer, not a copy; the caller keeps owning it, and a buffer
            // allocated in SetCameraImage stays held for DestroyVPAS to free.
            cameraFrameData.FrameDataY = grayImage;
        }
        #region Track
        /// <summary>
        /// Chooses the session type in this order: a map key; otherwise the MAP version with a
        /// fixed string and position; otherwise resource and project IDs. The key and the IDs must
        /// parse as integers, or Convert and Parse throw. Missing IDs log an error and return
        /// before any of the setup below.
        /// </summary>
        public override void StartVPAS()
        {
            base.StartVPAS();
            if (ARSynSingleton<ARConfig>.Instance.ArMapKey != null)
            {
                CreateSession(Convert.ToInt32(ARSynSingleton<ARConfig>.Instance.ArMapKey), GlobalDataBundles.Lat, GlobalDataBundles.Lng);
            }
            else if (GlobalDataBundles.version == GlobalDataBundles.VERSION.MAP)
            {
                CreateSession("iOS", GlobalDataBundles.Lat, GlobalDataBundles.Lng);
            }
            else if (ARSynSingleton<ARConfig>.Instance.ResourceId == null || ARSynSingleton<ARConfig>.Instance.ProjectId == null)
            {
                ARDebugBAR.LogError("ResourceID 和 ProjectID不能为空！");
                return;
            }
            else
            {
                CreateSession(Int32.Parse(ARSynSingleton<ARConfig>.Instance.ResourceId), Int32.Parse(ARSynSingleton<ARConfig>.Instance.ProjectId), GlobalDataBundles.Lat, GlobalDataBundles.Lng);
            }

            // The bundle is sized 1280x720, the size SetCameraImageForAlgo normalizes to on
            // Android. Registering this object routes parsed results to OnVPASCallback.
            ARSingleton_Des<VPASBundleDataController>.Instance.InitDataBundle(1280, 720);
            ARSingleton_Des<VPASBundleDataController>.Instance.SetVPASCallback(this);
            Matrix4x4 projectmatrix = GlobalDataBundles.GetProjectMatrix();
            // Assigned transposed, so the layout GetProjectMatrix returns is the transpose of the
            // one Unity expects.
            Camera.main.projectionMatrix = projectmatrix.transpose;

            if (GlobalDataBundles.backgroundMode == GlobalDataBundles.BACKGROUNDMODE.WITHBACKGROUND)
            {
                // One byte per pixel for Y and a half-size two-channel texture for UV. For
                // 1280x720 that is 921600 bytes and 640x360x2 = 460800 bytes, the amounts
                // TrackFrame loads.
                yTexture = new Texture2D(frameData.Width, frameData.Height, TextureFormat.Alpha8, false);
                uvTexture = new Texture2D(frameData.Width / 2, frameData.Height / 2, TextureFormat.RG16, false);
                yTexture.filterMode = FilterMode.Point;
                uvTexture.filterMode = FilterMode.Point;
                yTexture.wrapMode = TextureWrapMode.Clamp;
                uvTexture.wrapMode = TextureWrapMode.Clamp;
            }
            if (GlobalDataBundles.version == GlobalDataBundles.VERSION.OPEN)
            {
                // Only the OPEN version gets the request thread, and it starts after the session
                // request has been made.
                vpsDataProcessAndPostThread = new Thread(new ThreadStart(this.VPSDataProcessAndPostThreadMethod));
                vpsDataProcessAndPostThread.Start();
            }
            GlobalDataBundles.WithVO = false;
            GlobalDataBundles.FirstTimeSend = true;
            if (ARGlobalDefs.IsAndroidPlatform())
            {
                ARSingleton_Des<AndroidPlugins>.Instance.InitAndroidPlugin();
                ARDebugBAR.Log(" AndroidPlugins.Instance.InitTracker() ");
                ARSingleton_Des<AndroidPlugins>.Instance.InitTracker(false);
            }
        }

        public override void TrackFrame(float[] vioPose, bool useLocPose)
        {
            base.TrackFrame(vioPose, useLocPose);
            // The dequeued action runs inside the lock, so the request thread waits on its Enqueue
            // only for as long as starting the coroutine takes.
            lock (ExecuteOnMainThread)
            {
                if (ExecuteOnMainThread.Count > 0)
                {
                    ExecuteOnMainThread.Dequeue().Invoke();
                }
            }
            // Frames are skipped until camera or video init succeeds, except without a device
            // camera, where frames come from the SetCameraImage calls.
            bool flag = initARSuccessfully || GlobalDataBundles.cameraMode == GlobalDataBundles.CAMERAMODE.NODEVICECAMERA;
            if (!flag)
            {
                Debug.Log("Camera init fail!!!");
                return;
            }
            double timestamp = GlobalDataBundles.GetTimeStamp(false);
            if (GlobalDataBundles.cameraMode == GlobalDataBundles.CAMERAMODE.WITHDEVICECAMERA)
            {
                if (ARGlobalDefs.IsAndroidPlatform())
                {
                    this.cameraFrameData = AndroidPlugins.render_frame_only_loc(timestamp);
                }
                else if (ARGlobalDefs.IsIosPlatform())
                {
                    this.cameraFrameData = IosPlugins.get_frame_data();
                }
                else if (ARGlobalDefs.IsEditorMacPlatform() || ARGlobalDefs.IsEditorWinPlatform())
                {
                    this.cameraFrameData = MacOSPlugins.decode_video();
                    // The decoder returns -2 at the end of the video. The handler is told, and the
                    // check below also skips this frame.
                    if (this.cameraFrameData.FrameID == -2)
                    {
                        videoDecodeEventHandler.OnVideoFinished();
                    }
                }
                // Frame IDs 0 and -2 count as no usable frame, so this call does no texture
                // upload, no request update and no pose update.
                if (cameraFrameData.FrameID == 0 || cameraFrameData.FrameID == -2)
                {
                    return;
                }
            }
            if (GlobalDataBundles.backgroundMode == GlobalDataBundles.BACKGROUNDMODE.WITHBACKGROUND)
            {
                backgroundPlaneMaterial.SetInt("_DrawYUV", 1);
                // The sizes come from frameData, not from the plugin's frame, so the plugin's
                // planes must be at least that large.
                yTexture.LoadRawTextureData(cameraFrameData.FrameDataY, this.frameData.Width * this.frameData.Height);
                yTexture.Apply();
                uvTexture.LoadRawTextureData(cameraFrameData.FrameDataUV, (this.frameData.Width * this.frameData.Height) >> 1);
                uvTexture.Apply();
                backgroundPlaneMaterial.SetTexture("_MainTex", yTexture);
                backgroundPlaneMaterial.SetTexture("_UVTex", uvTexture);
            }
            // FrameId takes the counter's value before the increment further down.
            ARSingleton_Des<VPASBundleDataController>.Instance.VPSRequestData.FrameId = frameData.FrameID;
            // Only the Y plane pointer goes into the request, so that plane must stay allocated
            // until the request has read it.
            ARSingleton_Des<VPASBundleDataController>.Instance.VPSRequestData.Frame = cameraFrameData.FrameDataY;
            ARSingleton_Des<VPASBundleDataController>.Instance.VPSRequestData.Timestamp = timestamp;
            // A 12-float pose is a row-major 3x3 rotation followed by a translation, the same
            // layout used below for server poses; any other length sends zeros. CameraPose must
            // hold 12 floats.
            if (vioPose.Length == 12)
            {
                Marshal.Copy(vioPose, 0, ARSingleton_Des<VPASBundleDataController>.Instance.VPSRequestData.CameraPose, vioPose.Length);
            }
            else
            {
                Marshal.Copy(this.emptyPose, 0, ARSingleton_Des<VPASBundleDataController>.Instance.VPSRequestData.CameraPose, this.emptyPose.Length);
            }
            // Gate for the request thread. The first frame after start, or any frame after
            // ServerReturnSuccess has been set, grants one send and clears the flag, so the next
            // grant waits until it is set again.
            if (GlobalDataBundles.ServerReturnSuccess || GlobalDataBundles.FirstTimeSend)
            {
                ARDebugBAR.Log("GlobalDataBundles.ServerReturnSuccess = true");
                frameData.FrameID++;
                GlobalDataBundles.FirstTimeSend = false;
                this.canSendDataToServer = true;

                GlobalDataBundles.ServerReturnSuccess = false;
            }

            // The server pose and the tracker pose returned with it are copied only on success,
            // and only when the caller asks for localization. Otherwise the earlier values stay
            // for UpdateVIOWithVPASPose.
            if (this.parsedVPSData.VPSStatus && useLocPose)
            {
                Marshal.Copy(this.parsedVPSData.VPSPose, VPASCameraPoseArray, 0, VPASCameraPoseArray.Length);
                ARDebugBAR.Log("tracker success!!!");
                VPASCameraRotateMatrix.SetRow(0, new Vector4(VPASCameraPoseArray[0], VPASCameraPoseArray[1], VPASCameraPoseArray[2], 0));
                VPASCameraRotateMatrix.SetRow(1, new Vector4(VPASCameraPoseArray[3], VPASCameraPoseArray[4], VPASCameraPoseArray[5], 0));
                VPASCameraRotateMatrix.SetRow(2, new Vector4(VPASCameraPoseArray[6], VPASCameraPoseArray[7], VPASCameraPoseArray[8], 0));
                VPASCameraRotateMatrix.SetRow(3, new Vector4(0, 0, 0, 1));
                VPASCameraTranslationVec4 = new Vector4(VPASCameraPoseArray[9], VPASCameraPoseArray[10], VPASCameraPoseArray[11], 0.0f);
                Marshal.Copy(this.parsedVPSData.TrackerPose, this.trackerPoseArray, 0, this.trackerPoseArray.Length);
                lastVIORotationMatrix.SetRow(0, new Vector4(this.trackerPoseArray[0], this.trackerPoseArray[1], this.trackerPoseArray[2], 0));
                lastVIORotationMatrix.SetRow(1, new Vector4(this.trackerPoseArray[3], this.trackerPoseArray[4], this.trackerPoseArray[5], 0));
                lastVIORotationMatrix.SetRow(2, new Vector4(this.trackerPoseArray[6], this.trackerPoseArray[7], this.trackerPoseArray[8], 0));
                lastVIORotationMatrix.SetRow(3, new Vector4(0.0f, 0.0f, 0.0f, 1.0f));
                lastVIOTranslationVec4 = new Vector4(this.trackerPoseArray[9], this.trackerPoseArray[10], this.trackerPoseArray[11], 0.0f);
                ARDebugBAR.Log("last vio pose = " + lastVIORotationMatrix + "::" + lastVIOTranslationVec4);
            }
            VPASTrackStatus = this.parsedVPSData.VPSStatus;
            // The translation is split off. matrix4x4 keeps only the rotation, so the model's
            // initial pose is rotated but not shifted, and vector4 adds the VIO translation
            // afterward. The initial pose is conjugated by invertYM on both sides.
            this.updatedVIOPose = UpdateVIOWithVPASPose(vioPose);
            Matrix4x4 matrix4x4 = this.updatedVIOPose;
            matrix4x4.m03 = 0.0f;
            matrix4x4.m13 = 0.0f;
            matrix4x4.m23 = 0.0f;
            Vector4 vector4 = new Vector4(this.updatedVIOPose.m03, this.updatedVIOPose.m13, this.updatedVIOPose.m23, 0.0f);
            ModelRotateMatrixInUnity = matrix4x4 * (invertYM * initModelPoseR * invertYM);
            // Vector4.one marks an unset initial translation, in which case the model sits at the
            // VIO translation. Otherwise the rotated initial offset is added: with an identity
            // rotation, an offset of (0,0,1,0) after invertYM and a VIO translation of (2,0,0)
            // give (2,0,1,0).
            if (initModelPoset != Vector4.one)
            {
                ModelTranslationVec4InUnity = matrix4x4 * (invertYM * initModelPoset) + vector4;
            }
            else
            {
                ModelTranslationVec4InUnity = vector4;
            }
            // The camera pose is the inverse of the model pose. The transpose inverts the rotation
            // while it is orthonormal, and the translation becomes -R^T t.
            CameraRotateMatrixInUnity = ModelRotateMatrixInUnity.transpose;
            CameraTranslationVec4InUnity = -(CameraRotateMatrixInUnity * ModelTranslationVec4InUnity);
            // The handler is optional. When one is set, each frame that gets this far reports
            // either success with the camera pose or failure.
            bool flag6 = vPASTrackEventHandler != null;
            if (flag6)
            {
                if (VPASTrackStatus)
                {
                    vPASTrackEventHandler.OnVPASTrackSuccess(CameraRotateMatrixInUnity, CameraTranslationVec4InUnity);
                }
                else
                {
                    vPASTrackEventHandler.OnVPASTrackFailed();
                }
            }
        }

        /// <summary>
        /// Stores the whole parsed result. The next TrackFrame reads it and copies the pose arrays
        /// out through its pointers.
        /// </summary>
        public void OnVPASCallback(GlobalDataBundles.ParsedVPSPbData parsedVPAS)
        {
            this.parsedVPSData = parsedVPAS;
        }
        #endregion Track

        /// <summary>
        /// These three overrides only defer to the base class.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
