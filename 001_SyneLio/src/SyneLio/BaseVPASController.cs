/*
 * Holds the state and steps shared by the two positioning controllers: buffers for preview and
 * algorithm images, the pose matrices that tracker and server results are written into, and the
 * server session. A session is created by posting a form asynchronously on a throwaway
 * HttpTaskUtility object. Only once the reply carries a session id is that id stored globally,
 * handed to the native plugin and IfCreateSessionSuccess set, which is the flag DestroyVPAS checks
 * before ending the session. Pausing and resuming server requests dispatch to the native plugin of
 * the running platform, and UpdateVIOWithVPASPose fuses a tracker pose with the last server pose.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace SyneLio
{
    /// <summary>
    /// Tracked pose of the tracker mode: twelve floats (row-major 3x3 rotation, then translation)
    /// and whether tracking holds.
    /// </summary>
    public class VPASResultData
    {
        public float[] PoseArray = new float[12];
        public bool TrackStatus;
    }

    /// <summary>
    /// State and steps shared by the localisation-only and the tracker controllers: frame buffers,
    /// background textures, the pose matrices, the session and the camera.
    /// </summary>
    public class BaseVPASController
    {
        /// <summary>
        /// Target of JsonUtility in PostCreateSession; the field name must match the reply's key
        /// session_id, because JsonUtility maps by field name.
        /// </summary>
        [Serializable]
        private class SessionReply
        {
            public string session_id;
        }

        /// <summary>
        /// Sized from AdjustWidth and AdjustHeight when the controller is constructed, so
        /// SetCameraIntrinsics on the interface must run before the controller is first made; later
        /// changes do not resize this buffer.
        /// </summary>
        protected FrameData frameData = new FrameData((int)GlobalDataBundles.AdjustWidth, (int)GlobalDataBundles.AdjustHeight);
        protected byte[] imageData;
        protected bool initARSuccessfully;

        protected Texture2D yTexture;
        protected Texture2D uvTexture;
        protected Material backgroundPlaneMaterial;

        public float[] VPASCameraPoseArray = new float[12];
        public Matrix4x4 VPASCameraRotateMatrix = Matrix4x4.identity;
        public Vector4 VPASCameraTranslationVec4 = Vector4.zero;
        /// <summary>
        /// Must be written together with the VPASCamera fields above: pairing a new server pose
        /// with an older tracker pose would offset every corrected pose by the motion in between.
        /// </summary>
        public Matrix4x4 lastVIORotationMatrix = Matrix4x4.identity;
        public Vector4 lastVIOTranslationVec4 = Vector4.zero;
        public bool VPASTrackStatus;

        public Matrix4x4 ModelRotateMatrixInUnity = Matrix4x4.identity;
        public Vector4 ModelTranslationVec4InUnity = Vector4.zero;
        public Matrix4x4 CameraRotateMatrixInUnity = Matrix4x4.identity;
        public Vector4 CameraTranslationVec4InUnity = Vector4.zero;

        /// <summary>
        /// Copied from the global when the controller is constructed, since Matrix4x4 is a struct;
        /// a later change to GlobalDataBundles.InvertYM does not reach this controller.
        /// </summary>
        protected Matrix4x4 invertYM = GlobalDataBundles.InvertYM;
        /// <summary>Initial model pose; Vector4.one as translation means none was set.</summary>
        public Matrix4x4 initModelPoseR = Matrix4x4.identity;
        public Vector4 initModelPoset = Vector4.one;

        public IVPASTrackEventHandler vPASTrackEventHandler;
        public IVideoDecodeEventHandler videoDecodeEventHandler;

        protected VPASResultData vpasResultData = new VPASResultData();
        protected GlobalDataBundles.VPASReturnData vpasData;
        protected VPASUserData vpasUserData;

        public virtual void AwakeVPAS()
        {
            vpasUserData = new VPASUserData(SystemInfo.deviceUniqueIdentifier, SystemInfo.deviceModel, "vpas", Application.version);
            // The background plane is found by its scene name, so renaming that object loses it;
            // Renderer.material gives this controller its own material instance, so changes to it
            // do not reach other renderers sharing the asset.
            GameObject plane = GameObject.Find("BackgroundPlane");
            Renderer planeRenderer = plane != null ? plane.GetComponent<Renderer>() : null;
            backgroundPlaneMaterial = planeRenderer != null ? planeRenderer.material : new Material();
            // Only Android has a plugin object to set up here; the iOS and macOS plugins are
            // called through static methods in this file.
            if (ARGlobalDefs.IsAndroidPlatform())
            {
                ARSingleton_Des<AndroidPlugins>.Instance.InitAndroidPlugin();
            }
        }

        public virtual void StartVPAS()
        {
            // Cleared so that DestroyVPAS posts nothing until a session created from here on
            // succeeds.
            GlobalDataBundles.IfCreateSessionSuccess = false;
        }

        public virtual void InitBaiduVPAS()
        {
            ARDebugBAR.Log("InitBaiduVPAS");
        }

        public virtual void InitBaiduVPAS(string videoPath)
        {
            ARDebugBAR.Log("InitBaiduVPAS video = " + videoPath);
        }

        /// <summary>Ends the session on the server.</summary>
        public virtual void DestroyVPAS()
        {
            // Clearing the flag before posting makes a repeated call send nothing.
            if (!GlobalDataBundles.IfCreateSessionSuccess) return;
            GlobalDataBundles.IfCreateSessionSuccess = false;
            UnityWebRequest request = new UnityWebRequest(GlobalDataBundles.VpasDestroySessionUrl, "POST");
            // The session id is URL-escaped because the body is form-encoded; an id containing '&'
            // or '=' would otherwise split into extra fields.
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(ARConfigKey.AR_VPS_SESSION_ID + "=" + Uri.EscapeDataString(GlobalDataBundles.SESSIONID)));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            // Coroutines need a MonoBehaviour and this class is not one, so the request runs on a
            // new GameObject carrying HttpTaskUtility.
            new GameObject().AddComponent<HttpTaskUtility>().StartCoroutine(Send(request));
        }

        private static IEnumerator Send(UnityWebRequest request)
        {
            yield return request.SendWebRequest();
            // Logs the reply whether or not the request failed; nothing waits on this result.
            ARDebugBAR.Log("destroy session: " + request.downloadHandler.text);
        }

        public virtual void TrackFrame()
        {
        }

        public virtual void TrackFrame(float[] vioPose, bool useLocPose)
        {
        }

        public virtual void SetCameraImage(byte[] imageData)
        {
            // Keeps the caller's array itself, not a copy, so later writes by the caller show up
            // here.
            this.imageData = imageData;
        }

        public virtual void SetCameraImage(IntPtr yPlaneImageData, IntPtr uvPlaneImageData, int width, int height)
        {
        }

        public virtual void SetCameraImageForPreview(byte[] imageData, int width, int height)
        {
            frameData.ImageForPreview = imageData;
        }

        public virtual void SetCameraImageForAlgo(byte[] imageData, int width, int height)
        {
            frameData.ImageForAlgo = imageData;
        }

        public virtual void SetCameraImageForAlgo(IntPtr grayImage, int width, int height)
        {
        }

        /// <summary>Pauses the native side's requests to the positioning server.</summary>
        public virtual int PauseRequestVPASServer()
        {
            // Any platform that is neither Android nor iOS, editors included, falls through to the
            // macOS plugin.
            if (ARGlobalDefs.IsAndroidPlatform()) return AndroidPlugins.pause_vpas_loc();
            if (ARGlobalDefs.IsIosPlatform()) return IosPlugins.pause_vpas_loc();
            return MacOSPlugins.pause_vpas_loc();
        }

        public virtual int ResumeRequestVPASServer()
        {
            if (ARGlobalDefs.IsAndroidPlatform()) return AndroidPlugins.resume_vpas_loc();
            if (ARGlobalDefs.IsIosPlatform()) return IosPlugins.resume_vpas_loc();
            return MacOSPlugins.resume_vpas_loc();
        }

        public virtual int StopRequestVPASServer()
        {
            // Stopping is the same as pausing here, so ResumeRequestVPASServer restarts requests
            // after it.
            return PauseRequestVPASServer();
        }

        #region Session
        /// <summary>Session for a map key.</summary>
        protected void CreateSession(int mapKey, double lat, double lng)
        {
            // Each overload only builds the identifying fields; the shared coordinates and
            // timestamp are added in PostCreateSession.
            PostCreateSession(ARConfigKey.AR_KEY + "=" + mapKey, lat, lng);
        }

        /// <summary>Session for the MAP version, by phone type.</summary>
        protected void CreateSession(string phoneType, double lat, double lng)
        {
            // The phone type is escaped because it is free text, such as a model name containing
            // spaces.
            PostCreateSession(ARConfigKey.PHONE_TYPE + "=" + Uri.EscapeDataString(phoneType), lat, lng);
        }

        /// <summary>Session for a resource of a project.</summary>
        protected void CreateSession(int resourceId, int projectId, double lat, double lng)
        {
            PostCreateSession(ARConfigKey.RESOURCE_DATA_ID + "=" + resourceId + "&" + ARConfigKey.PROJECT_ID + "=" + projectId, lat, lng);
        }

        private void PostCreateSession(string ids, double lat, double lng)
        {
            // Coordinates are written with the invariant culture so the decimal separator is
            // always a dot: 39.9 stays "39.9" even where the device locale would print "39,9".
            string form = ids + "&" + ARConfigKey.AR_VPS_GPS_LAT + "=" + lat.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + "&" + ARConfigKey.AR_VPS_GPS_LNG + "=" + lng.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + "&" + ARConfigKey.AR_VPS_TIMESTAMP + "=" + GlobalDataBundles.GetTimeStamp();
            // Returns before the server replies; callers can see success only later, through
            // IfCreateSessionSuccess.
            new GameObject().AddComponent<HttpTaskUtility>().StartCoroutine(PostCreateSession(form));
        }

        private IEnumerator PostCreateSession(string form)
        {
            UnityWebRequest request = new UnityWebRequest(GlobalDataBundles.VpasCreateSessionUrl, "POST");
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(form));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            yield return request.SendWebRequest();
            // On any transport or HTTP failure the flag stays false, so DestroyVPAS will not try
            // to end a session that was never created.
            if (request.isNetworkError || request.isHttpError)
            {
                ARDebugBAR.LogError("create session failed: " + request.error);
                yield break;
            }
            SessionReply reply = JsonUtility.FromJson<SessionReply>(request.downloadHandler.text);
            // A reply that parses but lacks session_id, such as an error object, is treated as a
            // failure as well.
            if (reply == null || string.IsNullOrEmpty(reply.session_id))
            {
                ARDebugBAR.LogError("create session failed: " + request.downloadHandler.text);
                yield break;
            }
            GlobalDataBundles.SESSIONID = reply.session_id;
            if (ARGlobalDefs.IsAndroidPlatform())
            {
                // The native side receives the id together with its length; in the editor only the
                // global is set.
                AndroidPlugins.set_session_id(reply.session_id, reply.session_id.Length);
            }
            else if (ARGlobalDefs.IsIosPlatform())
            {
                IosPlugins.set_session_id(reply.session_id, reply.session_id.Length);
            }
            // Set last, so anyone who sees the flag also finds SESSIONID already stored.
            GlobalDataBundles.IfCreateSessionSuccess = true;
            ARDebugBAR.Log("create session success: " + reply.session_id);
        }
        #endregion

        /// <summary>Opens the device camera of this platform; initARSuccessfully tells whether it opened.</summary>
        protected IEnumerator OpenCamera(int cameraIndex)
        {
            yield return null;
            if (ARGlobalDefs.IsAndroidPlatform())
            {
                initARSuccessfully = ARSingleton_Des<AndroidPlugins>.Instance.OpenCamera(cameraIndex);
            }
            else if (ARGlobalDefs.IsIosPlatform())
            {
                initARSuccessfully = IosPlugins.start_camera();
            }
            else
            {
                // Here initARSuccessfully is left unchanged, so it keeps its earlier value (false
                // on a new controller).
                ARDebugBAR.LogError("no device camera on this platform");
            }
        }

        /// <summary>
        /// The current tracker pose corrected by the last server pose and the tracker pose that it
        /// was computed against: server * inverse(last tracker) * current tracker. Before any server
        /// pose both are identity, so the tracker pose is returned as it is.
        /// </summary>
        protected Matrix4x4 UpdateVIOWithVPASPose(float[] vioPose)
        {
            Matrix4x4 current = Matrix4x4.identity;
            // A null or wrongly sized pose is treated as identity, so the result is the correction
            // alone.
            if (vioPose != null && vioPose.Length == 12)
            {
                // Rotation entries fill the upper-left 3x3 row by row and entries 9 to 11 go into
                // the fourth column; starting from identity keeps the bottom row 0 0 0 1.
                current.SetRow(0, new Vector4(vioPose[0], vioPose[1], vioPose[2], vioPose[9]));
                current.SetRow(1, new Vector4(vioPose[3], vioPose[4], vioPose[5], vioPose[10]));
                current.SetRow(2, new Vector4(vioPose[6], vioPose[7], vioPose[8], vioPose[11]));
            }
            // Example with identity rotations: last tracker at (1,0,0), server at (0,0,5) and
            // current tracker at (1,2,0) give T(0,0,5) * T(-1,0,0) * T(1,2,0), a translation of
            // (0,2,5), so the tracker's motion since the server fix is added onto the server pose.
            return Pose(VPASCameraRotateMatrix, VPASCameraTranslationVec4) * Pose(lastVIORotationMatrix, lastVIOTranslationVec4).inverse * current;
        }

        private static Matrix4x4 Pose(Matrix4x4 rotation, Vector4 translation)
        {
            // Replaces the fourth column and keeps the 3x3 of the rotation argument; w is forced
            // to 1 so the matrix translates points. The argument is a struct copy, so the caller's
            // matrix is not changed.
            rotation.SetColumn(3, new Vector4(translation.x, translation.y, translation.z, 1));
            return rotation;
        }
    }
}
