/*
 * Provides the shared building blocks: a generic eager singleton, a switchable logger, a static
 * platform flag, and a bridge that caches Java classes and objects by class name. Logging is off
 * by default, so nothing prints, errors included, until IsLog is set. ARPluginInterface routes its
 * Java work through InitJavaClass and GetJavaObject. Repeated calls therefore reuse the cached
 * handle until ReleaseGestureData removes one. Several of its methods read the Unity player's
 * current activity and pass its application context to a Java bridge object before using it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace SyneLio
{
	/// <summary>
	/// T must have a public parameterless constructor, because the instance is built with new T().
	/// </summary>
	public class ARSynSingleton<T> where T : new()
	{
		public static T getSingleton ()
		{
			return mSingleton;
		}

	public static T Instance { get { return mSingleton; } }

    /// <summary>
    /// Initialized once per closed generic type, before first use, so getSingleton and Instance
    /// always return that same object.
    /// </summary>
    protected static T mSingleton = new T();
	}
    //BAR内部Debug类
    public class ARDebugBAR
    {
		/// <summary>
		/// False by default, so every method below, LogError included, returns without output until
		/// this is set.
		/// </summary>
		public static bool IsLog = false;
		public static bool gIsLog { get { return IsLog; } set { IsLog = value; } }
        public static void Log(object message)
        {
			if (!IsLog) {
				return;
			}
            Debug.Log(message);
        }

        public static void Log(object message, UnityEngine.Object context)
        {
			if (!IsLog) {
				return;
			}
            Debug.Log(message, context);
        }

        public static void LogWarning(object message)
        {
			if (!IsLog) {
				return;
			}
            Debug.LogWarning(message);
        }

        public static void LogError(object message)
        {
			if (!IsLog) {
				return;
			}
            // StackTrace(1) skips this method's own frame, so the trace starts at the caller.
            Debug.LogErrorFormat(message + "\n{0}", new System.Diagnostics.StackTrace(1));
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
			if (!IsLog) {
				return;
			}
            // The stack trace is appended as one extra argument, and a matching placeholder is
            // added to the format; with two args, the format gains "\n{2}" and objs[2] holds the
            // trace.
            var objs = new object[args.Length + 1];
            Array.Copy(args, objs, args.Length);
            objs[args.Length] = new System.Diagnostics.StackTrace(1);
            Debug.LogErrorFormat(format + "\n{" + args.Length + "}", objs);
        }
    }

    //全局类
    public class ARGlobalDefs
    {
        public enum PLATFORM
        {
            IOS,
            ANDROID,
            UNITY_EDITOR,
            UNITY_EDITOR_OSX,
            UNITY_EDITOR_WIN,
            BAIDU
        }
        /// <summary>
        /// Defaults to UNITY_EDITOR until set elsewhere, so IsEditorPlatform is true by default.
        /// </summary>
        public static PLATFORM platform = PLATFORM.UNITY_EDITOR;

        public static bool IsAndroidPlatform()
        {
            return platform == PLATFORM.ANDROID;
        }

        public static bool IsIosPlatform()
        {
            return platform == PLATFORM.IOS;
        }

        public static bool IsEditorPlatform()
        {
            // Matches only UNITY_EDITOR; the OSX and WIN editor values return false here.
            return platform == PLATFORM.UNITY_EDITOR;
        }

        public static bool IsEditorMacPlatform()
        {
            return platform == PLATFORM.UNITY_EDITOR_OSX;
        }

        public static bool IsEditorWinPlatform()
        {
            return platform == PLATFORM.UNITY_EDITOR_WIN;
        }
    }

    public class ARPluginInterface : ARSingleton_Des<ARPluginInterface>
    {
        private Dictionary<string, AndroidJavaClass> androidJavaClassMap = new  Dictionary<string, AndroidJavaClass>();

        private Dictionary<string, AndroidJavaObject> androidJavaObjectMap = new  Dictionary<string, AndroidJavaObject>();

/// <summary>
/// The cache key is the class name alone, so a later call with the same class name but another
/// package returns the first cached class.
/// </summary>
private AndroidJavaClass InitJavaClass (string ClassName = "BaiduARUnityBridge", string package = "com.baidu.unityar.lib") {
        if (androidJavaClassMap == null)
        {
            return null;
        }
        if (androidJavaClassMap.ContainsKey(ClassName))
        {
            return androidJavaClassMap[ClassName];
        }
        var res =  new AndroidJavaClass(package + "." + ClassName);
        androidJavaClassMap.Add(ClassName, res);
        return res;
    }

    /// <summary>
    /// Objects are built with their no-argument Java constructor and cached by class name only.
    /// Repeated calls share one Java object until its entry is removed.
    /// </summary>
    public AndroidJavaObject GetJavaObject(string ClassName = "BaiduARUnityBridge", string package = "com.baidu.unityar.lib")
    {
        if (androidJavaObjectMap == null)
        {
            return null;
        }
        if (androidJavaObjectMap.ContainsKey(ClassName))
        {
             return androidJavaObjectMap[ClassName];
        }
        AndroidJavaObject obj = new AndroidJavaObject(package + "." + ClassName);
        androidJavaObjectMap.Add(ClassName, obj);
        
        return obj;
    }

    public void TestBridge(string className, string package)
    {
        AndroidJavaClass clazz = InitJavaClass(className, package);
        clazz.CallStatic("testBridge");
    }

        /// <summary>
        /// Any failure is caught and only logged, and logging is off by default, so a failed
        /// context setup passes silently.
        /// </summary>
        private void InitContext()
        {
            try
            {
                AndroidJavaClass playerClass = InitJavaClass("UnityPlayer", "com.unity3d.player");
                AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext");
                AndroidJavaObject obj = GetJavaObject("BaiduARUnityBridge", "com.baidu.unityar.lib");
                obj.Call("initContext", context);
            }
            catch (Exception e)
            {
                ARDebugBAR.Log(e.ToString());
            }
        }

        public void InitIMU(string className, string package)
        {
            AndroidJavaObject obj = GetJavaObject(className, package);
            // InitContext runs unless the object map holds an entry named UnityPlayer; InitContext
            // itself adds UnityPlayer only to the class map.
            if (!androidJavaObjectMap.ContainsKey("UnityPlayer"))
            {
                InitContext();
            }
            obj.Call("initIMU");
        }
        public String GetUserId()
        {
            AndroidJavaObject obj = GetJavaObject("BaiduARUnityBridge", "com.baidu.unityar.lib");
            if (!androidJavaObjectMap.ContainsKey("UnityPlayer"))
            {
                InitContext();
            }
            return obj.Call<String>("getDeviceUuid");
        }
        public int InitGestureRecog(string key, string path)
        {
            // Stays -1 if no Java object is obtained; otherwise it is whatever initPaddle returns.
            int ret = -1;
            ARDebugBAR.Log("jinlai");
            AndroidJavaObject clazz = GetJavaObject("BaiduARUnityPaddle","com.baidu.unityar.paddle");
       
            if (clazz != null)
            {

                ARDebugBAR.Log("jinlai11");
                ARDebugBAR.Log("path = " + path);
                ARDebugBAR.Log("key = " + key);
                ret = clazz.Call<int>("initPaddle", path, key);
            }
            else
            {
                ARDebugBAR.Log("没有调用到");
            }
            ARDebugBAR.Log("result = " + ret);
            return ret;
        }

        public float[] GetGestureRecogData(int width, int height)
        {
            AndroidJavaObject clazz = GetJavaObject("BaiduARUnityPaddle", "com.baidu.unityar.paddle");
            ARDebugBAR.Log("open = " + DateTime.Now);
            float[] data = clazz.Call<float[]>("paddleFromPixelsBuffer", width, height);
            ARDebugBAR.Log("close = " + DateTime.Now);
            return data;
        }

        public void ReleaseGestureData()
        {

            AndroidJavaObject clazz = GetJavaObject("BaiduARUnityPaddle", "com.baidu.unityar.paddle"); ;
            bool isSuccess = clazz.Call<bool>("release");
            ARDebugBAR.Log("isSuccess = " + isSuccess);
            // Removing the entry before disposing means the next GetJavaObject call for this class
            // builds a fresh Java object instead of returning the disposed one.
            androidJavaObjectMap.Remove("BaiduARUnityPaddle");
            clazz.Dispose();

        }

        public void InvokePremission()
        {
            // The same cached UnityPlayer class supplies both the activity and its application
            // context, and both are passed to SetContext before initEvent runs.
            AndroidJavaClass playerClass = InitJavaClass("UnityPlayer", "com.unity3d.player");
            AndroidJavaObject activityContext = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject context = activityContext.Call<AndroidJavaObject>("getApplicationContext");

            // Getting the JavaClass
            AndroidJavaObject _obj = GetJavaObject("AndroidTool", "com.baidu.androidtoolmanager");

            // Calling the Init method
            _obj.Call("SetContext", context, activityContext);

            _obj.Call("initEvent");

        }

        public string AndroidGetToken()
        {

            AndroidJavaClass playerClass = InitJavaClass("UnityPlayer", "com.unity3d.player");
            AndroidJavaObject activityContext = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject context = activityContext.Call<AndroidJavaObject>("getApplicationContext");

            // Getting the JavaClass
            AndroidJavaObject _obj = GetJavaObject("AndroidTool", "com.baidu.androidtoolmanager");

            string _token = _obj.Call<string>("GetTokenAIP", context);
            // Only whether a token arrived is logged, never its value.
            ARDebugBAR.Log("token: " + (string.IsNullOrEmpty(_token) ? "empty" : "received"));
            return _token;
        }

        private AndroidJavaObject getActivity()
        {
            AndroidJavaClass playerClass = InitJavaClass("UnityPlayer", "com.unity3d.player");
            AndroidJavaObject activityContext = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
            return activityContext;
        }

        /// <summary>
        /// The same cached Java object serves this method, UnityInitPost and UnityBodyRelease, so
        /// all three act on one instance.
        /// </summary>
        public bool UnityQualcomm() {
            bool isq = false;
            AndroidJavaObject arh = GetJavaObject("BaiduARUnityHumanPose", "com.baidu.ar");
            isq = arh.Call<bool>("isQualcomm");
            return isq;
        }

        public void UnityInitPost()
        {
            AndroidJavaObject arh = GetJavaObject("BaiduARUnityHumanPose", "com.baidu.ar");
            arh.Call("unityInitPost", getActivity());
        }

        public void UnityBodyRelease()
        {
            AndroidJavaObject arh = GetJavaObject("BaiduARUnityHumanPose", "com.baidu.ar");
            arh.Call("unityARBodyRelease");
        }
    }

}
