/*
 * Runs visual positioning on top of the AR Engine camera feed through the shared
 * VPASControllerInterface singleton. Awake sets the modes and Start registers the track callbacks
 * and server paths, then starts a coroutine. The coroutine waits for the camera, derives
 * intrinsics scaled to the preview image, and then initializes with GlobalValues.PoiID and
 * GlobalValues.MapID. While tracking, each Update converts the device pose into
 * mCurrentVIOPoseArray and sends it with the preview's Y plane to TrackFrame. A successful match
 * moves ARContentCamera to the returned pose, shows ARContent and notifies GameMgr, and OnDestroy
 * resets the singleton.
 */
using System.Collections;
using SyneLio;
using HuaweiARUnitySDK;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Permission = UnityEngine.Android.Permission;

namespace BaiduAR.VPAS.HelloAR
{
    public class AREngineVPASControllerForMapId : MonoBehaviour
    {
        public Camera FirstPersonCamera;
        public Camera ARContentCamera;
        public GameObject ARContent;
        public GameObject ARContentDefault;
        public Text FPSText;
        public Text CameraPosText;
        public string serverHost = "https://dusee.baidu.com/";
        /// <summary>
        /// Preview image from ARFrame, reacquired on every pass of the coroutine and every tracked
        /// Update, and disposed in that same pass before it is replaced.
        /// </summary>
        private ARCameraImageBytes mImage;
        /// <summary>
        /// Pose passed to TrackFrame: entries 0 to 8 are the rotation rows m00 to m22 in row order,
        /// and entries 9 to 11 are the scaled translation written by Update.
        /// </summary>
        private float[] mCurrentVIOPoseArray = new float[12];
        /// <summary>
        /// Scale of (1, 1, -1); multiplying a pose by it on both sides flips the Z axis between
        /// Unity's left-handed frame and a right-handed one.
        /// </summary>
        private Matrix4x4 mInvertZM = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1));
        private float mFPSTime = 0.0f;
        private int mFPSCount = 0;
        private float mFPS = 0.0f;
        private bool mVPASPaused = false;
        /// <summary>
        /// Change in the raw pose translation since the previous tracked frame, recomputed in every
        /// tracked Update.
        /// </summary>
        private float delta_x;
        private float delta_y;
        private float delta_z;
        /// <summary>
        /// Unscaled translation of the previous tracked frame; because these start at zero, the
        /// first tracked frame's delta equals its whole position.
        /// </summary>
        private float last_x;
        private float last_y;
        private float last_z;

        public void Awake()
        {
            // Only the singleton's mode settings are made here, ahead of Start, where handlers and
            // server paths are registered and the intrinsics coroutine begins.
            Application.targetFrameRate = 30;
            ARSingleton<VPASControllerInterface>.Instance.SetVPASMode(VPASControllerInterface.VPASMode.CURSOR);
            ARSingleton<VPASControllerInterface>.Instance.SetBackgroundMode(VPASControllerInterface.BackgroundMode.CAMERA_FRAME);
            ARSingleton<VPASControllerInterface>.Instance.SetCameraMode(VPASControllerInterface.CameraMode.EXTERNAL_CAMERA);
            ARSingleton<VPASControllerInterface>.Instance.SetScreenOrientation(VPASControllerInterface.ScreenOrientation.LANDSCAPE_RIGHT);
            ARSingleton<VPASControllerInterface>.Instance.SetTrackerType(VPASControllerInterface.TrackerType.VPAS);
        }

        void Start()
        {
            ARDebugBAR.gIsLog = true;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            ARSingleton<VPASControllerInterface>.Instance.RegisterVPASTrackEventHandler(new VPASTrackEventHandler(OnVPASTrackSuccess, OnVPASTrackFailed));
            // The three paths are relative to serverHost, one each for creating a session,
            // tracking a frame and destroying the session.
            ARSingleton<VPASControllerInterface>.Instance.SetVpasServerDataForOpenMap(serverHost, "ar-vps-ui/createsession_poi_map", "ar-vps-ui/trackframe", "ar-vps-ui/sessiondestroy");
            StartCoroutine(GetIntrinsics());
            RefreshBtn();
        }
        /// <summary>
        /// Finds the intrinsics that match the preview image, calls SetCameraIntrinsics and then
        /// InitBaiduVPAS, in that order and only once all four values are non-zero.
        /// </summary>
        IEnumerator GetIntrinsics()
        {
            // Polls once per frame until the AR Engine camera texture exists.
            while (!HuaweiARUnitySDK.ARFrame.TextureIsAvailable())
            {
                Debug.Log("AREngine is getting ready");
                yield return null;
            }

            if (!Permission.HasUserAuthorizedPermission("android.permission.CAMERA"))
            {
                Debug.Log("Has no Camera Permission..");
                yield return null;
            }

            // Zero means "not found yet"; the loop below repeats until the focal lengths and both
            // principal point coordinates are all non-zero.
            float newFx = 0, newFy = 0, newCx = 0, newCy = 0;
            int imageWidth = 0, imageHeight = 0;

            if (Permission.HasUserAuthorizedPermission("android.permission.CAMERA"))
            {
                while (newFx == 0.0f || newFy == 0.0f || newCx == 0.0f || newCy == 0.0f)
                {
                    ARCameraIntrinsics intrinsics = ARFrame.ImageIntrinsics;
                    Debug.Log("ARCameraIntrinsics " + intrinsics.ARFocalLength + " : " + intrinsics.ARPrincipalPoint + ":" + intrinsics.ARImageDimensions);

                    float fl_x = intrinsics.ARFocalLength.x;
                    float fl_y = intrinsics.ARFocalLength.y;
                    float pp_x = intrinsics.ARPrincipalPoint.x;
                    float pp_y = intrinsics.ARPrincipalPoint.y;
                    float img_d_x = intrinsics.ARImageDimensions.x;
                    float img_d_y = intrinsics.ARImageDimensions.y;
                    // Longer side of the intrinsics image, used to rescale the intrinsics to the
                    // preview's longer side.
                    float dMax_model = 0.0f;
                    if (img_d_x > img_d_y)
                    {
                        dMax_model = img_d_x;
                    }
                    else
                    {
                        dMax_model = img_d_y;
                    }
                    mImage = ARFrame.AcquirPreviewImageBytes();
                    if (mImage.IsAvailable && mImage.Width > 0)
                    {
                        // Example of a landscape preview: with intrinsics for 1920×1080, focal
                        // 1000 and principal point (960, 540), and a 1440×1080 preview, alpha is
                        // 0.75. That gives fx 750, cx 720 and cy 405, and the larger principal
                        // coordinate goes to cx.
                        if (mImage.Width >= mImage.Height)
                        {
                            float alpha = mImage.Width / dMax_model;
                            newFx = fl_x * alpha;
                            newFy = fl_y * alpha;
                            newCx = pp_x;
                            newCy = pp_y;
                            if (pp_x >= pp_y)
                            {
                                newCx = pp_x * alpha;
                                newCy = pp_y * alpha;
                            }
                            else
                            {
                                newCx = pp_y * alpha;
                                newCy = pp_x * alpha;
                            }
                        }
                        else
                        {
                            // For a portrait preview, the scale uses the height, and the smaller
                            // principal coordinate goes to cx and the larger one to cy.
                            float alpha = mImage.Height / dMax_model;
                            newFx = fl_x * alpha;
                            newFy = fl_y * alpha;
                            newCx = pp_x;
                            newCy = pp_y;
                            if (pp_x >= pp_y)
                            {
                                newCx = pp_y * alpha;
                                newCy = pp_x * alpha;
                            }
                            else
                            {
                                newCx = pp_x * alpha;
                                newCy = pp_y * alpha;
                            }
                        }
                        Debug.Log("mImage size = " + mImage.Width + ":" + mImage.Height);
                        Debug.Log("cal camera intrinsics = " + newFx + ":" + newFy + ":" + newCx + ":" + newCy);
                        // Frames are already sent for tracking while the intrinsics are still
                        // being worked out, using whatever pose Update has last written.
                        ARSingleton<VPASControllerInterface>.Instance.SetCameraImageForAlgo(mImage.Y, mImage.Width, mImage.Height);
                        ARSingleton<VPASControllerInterface>.Instance.TrackFrame(mCurrentVIOPoseArray, true);
                    }
                    // Copied on every pass, so the size handed to SetCameraIntrinsics is that of
                    // the image from the final pass.
                    imageWidth = mImage.Width;
                    imageHeight = mImage.Height;
                    mImage.Dispose();
                    yield return null;
                }
                ARSingleton<VPASControllerInterface>.Instance.SetCameraIntrinsics(imageWidth, imageHeight, newFx, newFy, newCx, newCy);
                ARSingleton<VPASControllerInterface>.Instance.InitBaiduVPAS(GlobalValues.PoiID, GlobalValues.MapID);
            }
            else
            {
                Debug.Log("Has no Camera Permission..");
                yield return null;
            }
        }

        // Update is called once per frame, Matrix Scaling Focoused on
        public void Update()
        {
            // The back button is checked whatever the tracking state.
            UpdateApplicationLifecycle();
            // No pose, image or FPS update happens unless the device is tracking, although the
            // back button above is still checked.
            ARTrackable.TrackingState state = ARFrame.GetTrackingState();
            if (state != ARTrackable.TrackingState.TRACKING)
            {
                return;
            }


            Matrix4x4 mat = Matrix4x4.TRS(ARFrame.GetPose().position, ARFrame.GetPose().rotation, Vector3.one);
            // Conjugating with mInvertZM negates the Z translation and the rotation entries that
            // mix Z with X or Y; for example, translation (1, 2, 3) becomes (1, 2, -3).
            Matrix4x4 glMat = mInvertZM * mat * mInvertZM;
            mCurrentVIOPoseArray[0] = glMat.m00;
            mCurrentVIOPoseArray[1] = glMat.m01;
            mCurrentVIOPoseArray[2] = glMat.m02;
            mCurrentVIOPoseArray[3] = glMat.m10;
            mCurrentVIOPoseArray[4] = glMat.m11;
            mCurrentVIOPoseArray[5] = glMat.m12;
            mCurrentVIOPoseArray[6] = glMat.m20;
            mCurrentVIOPoseArray[7] = glMat.m21;
            mCurrentVIOPoseArray[8] = glMat.m22;
            var scale_factor = 1.0f;
            // Motion is exaggerated by 20% once ARContentCamera, which is placed by
            // OnVPASTrackSuccess, is at least 260 units from zero height.
            if(Mathf.Abs(ARContentCamera.transform.position.y)<260.0f){
                scale_factor = 1.0f;
            }
            else{
                scale_factor = 1.2f;
            }
            // Deltas come from the raw pose, so the scaling affects only each frame's own motion
            // and does not build up across frames.
            delta_x = glMat.m03 - last_x;
            delta_y = glMat.m13 - last_y;
            delta_z = glMat.m23 - last_z;

            // The translation sent is the last position plus the scaled frame motion. For
            // example, x 2.0, last x 1.9 and scale 1.2 give 1.9 + 0.1 × 1.2 = 2.02.
            mCurrentVIOPoseArray[9] = last_x + delta_x * scale_factor; 
            mCurrentVIOPoseArray[10] = last_y + delta_y * scale_factor;
            mCurrentVIOPoseArray[11] = last_z + delta_z * scale_factor;    

            // The unscaled position is stored, so the next delta is measured against the raw pose
            // and not against the value that was sent.
            last_x = glMat.m03;
            last_y = glMat.m13;
            last_z = glMat.m23;

                       #region odrawable
            // The text is optional and is skipped when unassigned.
            if (CameraPosText != null)
            {
                CameraPosText.text = string.Format("Camera position: {0}", ARContentCamera.transform.position);
            }
            #endregion

            #region odrawable

            // Unlike the coroutine, this sends the pose already built in this Update.
            mImage = ARFrame.AcquirPreviewImageBytes();
            if (mImage.IsAvailable && mImage.Width > 0)
            {
             
                ARSingleton<VPASControllerInterface>.Instance.SetCameraImageForAlgo(mImage.Y, mImage.Width, mImage.Height);
                ARSingleton<VPASControllerInterface>.Instance.TrackFrame(mCurrentVIOPoseArray, true);
            }
            // Dispose is called even when the image was unavailable, so every acquisition is
            // released.
            mImage.Dispose();
            #endregion

            GetFPS();
        }

        void OnDestroy()
        {
            // Resets the shared singleton when this controller is destroyed.
            ARSingleton<VPASControllerInterface>.Instance.ResetVPAS();
        }

        /// <summary>
        /// Allow the app to gracefully exit.
        /// </summary>
        private void UpdateApplicationLifecycle()
        {
            // Exit the app when the 'back' button is pressed.
            if (Input.GetKey(KeyCode.Escape))
            {
                // The Escape key is the Android back button.
                Application.Quit();
            }
        }

        private void GetFPS()
        {
            // Frames are counted over windows of at least 0.2 s; for example, 6 frames in 0.2 s
            // gives 30.
            mFPSTime += Time.deltaTime;
            mFPSCount++;
            if (mFPSTime >= 0.2f)
            {
                mFPS = (float)mFPSCount / mFPSTime;
                mFPSTime = 0.0f;
                mFPSCount = 0;
            }
        }

        public void OnVPASTrackSuccess(Matrix4x4 rotationMatrix, Vector4 translationVec4)
        {
            Debug.Log("VPAS is OnTrackFound... ");
            if (FPSText != null)
            {
                FPSText.text = "VPAS is OnTrackFound... ";
            }
            // The Vector4 becomes a position by dropping its w component, and the rotation is
            // taken from the matrix as a quaternion.
            ARContentCamera.transform.position = translationVec4;
            ARContentCamera.transform.rotation = rotationMatrix.rotation;

            // ARContent is switched on only the first time it is found inactive; later successes
            // only move the camera.
            if (!ARContent.activeInHierarchy)
            {
                ARContent.SetActive(true);
                RefreshBtn();
            }

            // GameMgr is notified on every success, not only the first one.
            if (GameMgr.Instance != null)
            {
                GameMgr.Instance.MapLocateSucceed();
            }
        }

        public void OnVPASTrackFailed()
        {
            if (FPSText != null)
            {
                FPSText.text = "VPAS is OnTrackLost... ";
            }
            Debug.Log("VPAS is OnTrackLost... ");
        }

        public void OnPauseResumeVPAS()
        {
            int result = 0;
            if (!mVPASPaused)
            {
                // Each call flips between pausing and resuming server requests, and the flag
                // records which of the two was requested last.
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

        }

        public void BackToMain()
        {
            // Leaving the scene destroys this controller, which triggers the reset in OnDestroy.
            SceneManager.LoadScene("MainScene");
        }
    }
}
