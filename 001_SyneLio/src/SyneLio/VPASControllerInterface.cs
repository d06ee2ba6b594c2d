/*
 * Exposes the positioning SDK through one scene singleton. Setters turn the caller's mode enums
 * and server paths into values in GlobalDataBundles, and the Controller property builds the
 * localisation-only or the tracker controller from vpasMode on first use, handing it the stored
 * track and video handlers. In tracker mode Update drives TrackFrame every Unity frame; otherwise
 * the caller feeds frames through TrackFrame, which drops them until an InitBaiduVPAS overload has
 * run. Around each frame the server reply count is compared, and a change fires the loc handler
 * with the controller's status and Unity-space camera pose. ResetVPAS discards the controller so
 * the next call builds a fresh one.
 */
using System;
using UnityEngine;

namespace SyneLio
{
    /// <summary>
    /// Entry point of the positioning SDK: takes the modes and server addresses, creates the
    /// localisation-only or the tracker controller from GlobalDataBundles.vpasMode and forwards to
    /// it. Loc handlers hear each server reply once it is applied to the pose.
    /// </summary>
    public class VPASControllerInterface : ARSingleton<VPASControllerInterface>
    {
        /// <summary>
        /// Two enum sets per setting exist side by side; each setter overload maps its own set onto
        /// the GlobalDataBundles values.
        /// </summary>
        public enum VPASMode { CURSOR, ARFoundation }
        public enum VPASMODE { VPASMODE_SERVER, VPASMODE_ARDECT }
        public enum CameraMode { EXTERNAL_CAMERA, ARFoundation }
        public enum CAMERAMODE { CAMERAMODE_BACK, CAMERAMODE_METERING }
        public enum BackgroundMode { CAMERA_FRAME, CameraFrame }
        public enum BACKGROUNDMODE { BACKGROUNDMODE_AR_CORE, BACKGROUNDMODE_LOCALVIDEO }
        public enum ScreenOrientation { LANDSCAPE_RIGHT, Portrait }
        public enum SCREENORIENTATION { SCREENORIENTATION_PORTRAIT }
        public enum TrackerType { VPAS }

        /// <summary>Hands the track events of the delegate-based handler on.</summary>
        private class TrackEventAdapter : IVPASTrackEventHandler
        {
            private readonly VPASTrackEventHandler handler;
            public TrackEventAdapter(VPASTrackEventHandler handler) { this.handler = handler; }
            /// <summary>
            /// Uses ?.Invoke so that a handler with only some delegates set skips the missing ones
            /// instead of throwing.
            /// </summary>
            public void OnVPASTrackSuccess(Matrix4x4 rotationMatrix, Vector4 translationVec4) { handler.OnVPASTrackSuccess?.Invoke(rotationMatrix, translationVec4); }
            public void OnVPASTrackFailed() { handler.OnVPASTrackFailed?.Invoke(); }
        }

        private BaseVPASController controller;
        private IVPASLocEventHandler locEventHandler;
        private IVPASTrackEventHandler trackEventHandler;
        private IVideoDecodeEventHandler videoDecodeEventHandler;
        /// <summary>
        /// Set by every InitBaiduVPAS overload and cleared by ResetVPAS; TrackFrame drops frames
        /// while it is false.
        /// </summary>
        private bool initialised;

        private void Awake()
        {
            // Records the platform globally; any runtime not listed, standalone desktop builds
            // included, is recorded as UNITY_EDITOR.
            switch (Application.platform)
            {
                case RuntimePlatform.Android: ARGlobalDefs.platform = ARGlobalDefs.PLATFORM.ANDROID; break;
                case RuntimePlatform.IPhonePlayer: ARGlobalDefs.platform = ARGlobalDefs.PLATFORM.IOS; break;
                case RuntimePlatform.WindowsEditor: ARGlobalDefs.platform = ARGlobalDefs.PLATFORM.UNITY_EDITOR_WIN; break;
                case RuntimePlatform.OSXEditor: ARGlobalDefs.platform = ARGlobalDefs.PLATFORM.UNITY_EDITOR_OSX; break;
                default: ARGlobalDefs.platform = ARGlobalDefs.PLATFORM.UNITY_EDITOR; break;
            }
        }

        private void Update()
        {
            // Reads the field rather than Controller, so no controller is created here; only the
            // tracker controller is driven per Unity frame, while the other waits for the caller's
            // TrackFrame.
            if (controller is VPASControllerWithVO)
            {
                // The reply count is taken before the frame so that ReportLoc can tell whether a
                // server reply arrived during it.
                int replies = HttpTaskUtility.Replies;
                controller.TrackFrame();
                ReportLoc(replies);
            }
        }

        private void OnDestroy()
        {
            // This class derives from plain ARSingleton, not ARSingleton_Des, so the singleton
            // does not mark its object DontDestroyOnLoad; destroying the object resets the
            // controller.
            ResetVPAS();
        }

        /// <summary>The controller for the current mode, made on first use.</summary>
        private BaseVPASController Controller
        {
            get
            {
                if (controller == null)
                {
                    // The mode is read only here, so changing vpasMode afterwards has no effect
                    // until ResetVPAS discards this controller.
                    controller = GlobalDataBundles.vpasMode == GlobalDataBundles.VPASMODE.WITHTRACKING
                        ? (BaseVPASController)new VPASControllerWithVO()
                        : new VPASControllerOnlyLoc();
                    // Handlers registered before the controller existed are handed over now;
                    // AwakeVPAS runs last, once per controller.
                    controller.vPASTrackEventHandler = trackEventHandler;
                    controller.videoDecodeEventHandler = videoDecodeEventHandler;
                    controller.AwakeVPAS();
                }
                return controller;
            }
        }

        #region Modes
        /// <summary>
        /// Both overloads select the localisation-only controller; like every mode setter, they
        /// must run before the controller is first made.
        /// </summary>
        public void SetVPASMode(VPASMode mode) { GlobalDataBundles.vpasMode = GlobalDataBundles.VPASMODE.ONLYLOC; }
        public void SetVPASMode(VPASMODE mode) { GlobalDataBundles.vpasMode = GlobalDataBundles.VPASMODE.ONLYLOC; }

        /// <summary>Callers that hand in their own frames need no device camera.</summary>
        public void SetCameraMode(CameraMode mode) { GlobalDataBundles.cameraMode = GlobalDataBundles.CAMERAMODE.NODEVICECAMERA; }

        /// <summary>The metering camera reads the local video through the native decoder.</summary>
        public void SetCameraMode(CAMERAMODE mode)
        {
            GlobalDataBundles.cameraMode = mode == CAMERAMODE.CAMERAMODE_METERING
                ? GlobalDataBundles.CAMERAMODE.WITHDEVICECAMERA
                : GlobalDataBundles.CAMERAMODE.NODEVICECAMERA;
        }

        /// <summary>The AR framework draws the camera frame itself.</summary>
        public void SetBackgroundMode(BackgroundMode mode) { GlobalDataBundles.backgroundMode = GlobalDataBundles.BACKGROUNDMODE.WITHOUTBACKGROUND; }

        /// <summary>A local video is drawn on the background plane by the SDK.</summary>
        public void SetBackgroundMode(BACKGROUNDMODE mode)
        {
            GlobalDataBundles.backgroundMode = mode == BACKGROUNDMODE.BACKGROUNDMODE_LOCALVIDEO
                ? GlobalDataBundles.BACKGROUNDMODE.WITHBACKGROUND
                : GlobalDataBundles.BACKGROUNDMODE.WITHOUTBACKGROUND;
        }

        public void SetScreenOrientation(ScreenOrientation orientation)
        {
            // Portrait maps to PORTRAIT and LANDSCAPE_RIGHT maps to LANDSCAPE.
            GlobalDataBundles.screenOrientation = orientation == ScreenOrientation.Portrait
                ? GlobalDataBundles.SCREENORIENTATION.PORTRAIT
                : GlobalDataBundles.SCREENORIENTATION.LANDSCAPE;
        }

        public void SetScreenOrientation(SCREENORIENTATION orientation) { GlobalDataBundles.screenOrientation = GlobalDataBundles.SCREENORIENTATION.PORTRAIT; }

        /// <summary>Its only caller feeds AR Engine frames and poses.</summary>
        public void SetTrackerType(TrackerType type) { GlobalDataBundles.trackerType = GlobalDataBundles.TRACKERTYPE.ARENGINE; }
        #endregion

        #region Server
        /// <summary>
        /// Each URL is the host and the service path joined with no separator, so exactly one of
        /// them must carry the slash, as in "host/" + "track" or "host" + "/track".
        /// </summary>
        public void SetVpasServerData(string host, string resourcePoiService, string trackFrameService, string createSessionService, string destroySessionService)
        {
            GlobalDataBundles.VpasGenMapIdUrl = host + resourcePoiService;
            GlobalDataBundles.VpasTrackFrameUrl = host + trackFrameService;
            GlobalDataBundles.VpasCreateSessionUrl = host + createSessionService;
            GlobalDataBundles.VpasDestroySessionUrl = host + destroySessionService;
        }

        /// <summary>
        /// Unlike the other overloads, this one also sets the get-location URL.
        /// </summary>
        public void SetVpasServerDataForOpenMap(string host, string resourcePlaceService, string createLocateSessionService, string getLocationService, string trackFrameService, string destroyLocateSessionService)
        {
            GlobalDataBundles.VpasGenMapIdUrl = host + resourcePlaceService;
            GlobalDataBundles.VpasCreateSessionUrl = host + createLocateSessionService;
            GlobalDataBundles.VpasGetLocationUrl = host + getLocationService;
            GlobalDataBundles.VpasTrackFrameUrl = host + trackFrameService;
            GlobalDataBundles.VpasDestroySessionUrl = host + destroyLocateSessionService;
        }

        /// <summary>
        /// Leaves VpasGenMapIdUrl and VpasGetLocationUrl as earlier calls set them.
        /// </summary>
        public void SetVpasServerDataForOpenMap(string host, string createSessionService, string trackFrameService, string destroySessionService)
        {
            GlobalDataBundles.VpasCreateSessionUrl = host + createSessionService;
            GlobalDataBundles.VpasTrackFrameUrl = host + trackFrameService;
            GlobalDataBundles.VpasDestroySessionUrl = host + destroySessionService;
        }

        /// <summary>Row-major K of the frames the caller will send.</summary>
        public void SetCameraIntrinsics(int width, int height, float fx, float fy, float cx, float cy)
        {
            // These values size the frame buffer when a controller is constructed, so call this
            // before the controller is first used.
            GlobalDataBundles.AdjustWidth = width;
            GlobalDataBundles.AdjustHeight = height;
            // For fx=500, fy=500, cx=320 and cy=240 this gives {500,0,320, 0,500,240, 0,0,1}.
            GlobalDataBundles.CameraIntrinsics = new float[] { fx, 0, cx, 0, fy, cy, 0, 0, 1 };
            GlobalDataBundles.UseCustomCameraIntrinsics = true;
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Kept only here: ReportLoc reads it, and the controllers never see it.
        /// </summary>
        public void RegisterVPASLocEventHandler(IVPASLocEventHandler handler) { locEventHandler = handler; }

        public void RegisterVPASTrackEventHandler(IVPASTrackEventHandler handler)
        {
            // Stored for controllers made later, and pushed into the current one if there is one.
            trackEventHandler = handler;
            if (controller != null) controller.vPASTrackEventHandler = handler;
        }

        /// <summary>
        /// Each call wraps the delegates in a new adapter that replaces any earlier track handler.
        /// </summary>
        public void RegisterVPASTrackEventHandler(VPASTrackEventHandler handler) { RegisterVPASTrackEventHandler(new TrackEventAdapter(handler)); }

        public void RegisterVideoDecodeEventHandler(IVideoDecodeEventHandler handler)
        {
            videoDecodeEventHandler = handler;
            if (controller != null) controller.videoDecodeEventHandler = handler;
        }

        /// <summary>
        /// Null clears the handler both on this object and on the current controller.
        /// </summary>
        public void UnRegisterVideoDecodeEventHandler() { RegisterVideoDecodeEventHandler(null); }
        #endregion

        #region VPAS
        /// <summary>
        /// Controller builds the controller first if needed, so mode and intrinsics settings must
        /// already be in place.
        /// </summary>
        public void InitBaiduVPAS() { Controller.InitBaiduVPAS(); initialised = true; }

        public void InitBaiduVPAS(string videoPath) { Controller.InitBaiduVPAS(videoPath); initialised = true; }

        /// <summary>A map id of 0 or more is the map key of the session; -1 gives none.</summary>
        public void InitBaiduVPAS(int poiId, int mapId)
        {
            // Any negative id leaves MapId and ArMapKey as they were; 42 sets MapId to 42 and
            // ArMapKey to "42".
            if (mapId >= 0)
            {
                GlobalDataBundles.MapId = mapId;
                ARSynSingleton<ARConfig>.Instance.ArMapKey = mapId.ToString();
            }
            Controller.InitBaiduVPAS();
            initialised = true;
        }

        /// <summary>
        /// Goes through Controller, so the first frame may create the controller.
        /// </summary>
        public void SetCameraImageForAlgo(IntPtr grayImage, int width, int height) { Controller.SetCameraImageForAlgo(grayImage, width, height); }

        /// <summary>Frames before InitBaiduVPAS have no session or request data to go with; they are dropped.</summary>
        public void TrackFrame(float[] vioPose, bool useLocPose)
        {
            if (!initialised) return;
            // Same reply-count snapshot as in Update, here taken around the caller's frame.
            int replies = HttpTaskUtility.Replies;
            Controller.TrackFrame(vioPose, useLocPose);
            ReportLoc(replies);
        }

        /// <summary>
        /// Pause and resume also go through Controller and so may create one; they reach the native
        /// plugins whether or not a session exists.
        /// </summary>
        public int PauseRequestVPASServer() { return Controller.PauseRequestVPASServer(); }

        public int ResumeRequestVPASServer() { return Controller.ResumeRequestVPASServer(); }

        /// <summary>Ends the controller and its session; the next call starts a new one.</summary>
        public void ResetVPAS()
        {
            // With no controller there is no session to end and nothing to clear.
            if (controller == null) return;
            // DestroyVPAS posts the session end only when a session was created; clearing the
            // field afterwards lets Controller build a fresh controller from the current mode.
            controller.DestroyVPAS();
            controller = null;
            initialised = false;
        }
        #endregion

        /// <summary>After a frame in which a server reply was applied, tells the loc handler.</summary>
        private void ReportLoc(int repliesBefore)
        {
            // No report without a handler, without a controller, or when no reply arrived since
            // the snapshot: a count of 5 before the frame and 6 after fires the handler once,
            // while 5 and 5 stays silent.
            if (locEventHandler == null || controller == null || HttpTaskUtility.Replies == repliesBefore) return;
            // The status and the Unity-space camera pose are read from the controller after
            // TrackFrame has returned.
            if (controller.VPASTrackStatus)
            {
                locEventHandler.OnVPASLocSuccess(controller.CameraRotateMatrixInUnity, controller.CameraTranslationVec4InUnity);
            }
            else
            {
                locEventHandler.OnVPASLocFailed();
            }
        }
    }
}
