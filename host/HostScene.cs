// The host example: does what Unity and the native Android app would do for the game. It sets the
// Application values, creates the AR scene's root objects with their components and inspector
// values, takes GameMgr's prefabs from the program's bundles, answers UnityCallNative as the
// native app (a frame later, by SendMessage to GameMgr) and runs frames.
using System;
using System.Collections.Generic;
using System.IO;
using BaiduAR.VPAS.HelloAR;
using GoogleARCore;
using SyneLio;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace Host
{
    /// <summary>The native Android app's side of UnityCallNative: answers one frame later.</summary>
    public class NativeApp : MonoBehaviour
    {
        /// <summary>
        /// The same header object goes into the header answer and into the window start's testData,
        /// so both starts give GameMgr identical header values.
        /// </summary>
        public static string Header = "{\"appId\":\"airport-ar\",\"channelSource\":\"app\",\"deviceId\":\"device-1\",\"token\":\"t-1\",\"uid\":\"u-1\",\"version\":\"1.0\"}";
        public string environment = "{\"value\":\"test122\",\"apiUrl\":\"http://127.0.0.1:17101\"}";
        public string arMapData = "{\"userid\":1,\"airportCode\":\"SHA\",\"floor\":\"F3\",\"modelId\":6,\"projectId\":10000053}";
        /// <summary>
        /// Spliced as a bare number into the reply, so 60 is sent as {"height":60}.
        /// </summary>
        public int barHeight = 60;
        /// <summary>
        /// Every command is recorded in arrival order, including ones that get no answer.
        /// </summary>
        public readonly List<string> Received = new List<string>();
        /// <summary>
        /// Replies wait here until the next Update, so GameMgr never gets an answer inside its own
        /// UnityCallNative call.
        /// </summary>
        readonly Queue<(string method, string json)> answers = new Queue<(string, string)>();

        void Awake()
        {
            // A single static hook, so only the NativeApp whose Awake ran last answers the
            // activity's UnityCallNative.
            AndroidStandIns.UnityCallNative = Answer;
        }

        /// <summary>
        /// Only the four known commands queue a reply; any other command is only logged and gets no
        /// answer.
        /// </summary>
        void Answer(string command, string data)
        {
            Received.Add(command);
            switch (command)
            {
                case "unityCallEn": answers.Enqueue(("SendEnToUnity", environment)); break;
                case "unityCallBarHeight": answers.Enqueue(("SendBarHeightToUnity", "{\"height\":" + barHeight + "}")); break;
                case "unityCallHeader":
                    // The hash from the request is echoed back unchanged. Neither it nor Header is
                    // escaped, so with hash "h1" the reply reads
                    // {"hash":"h1","value":{"appId":...}}.
                    string hash = JsonUtility.FromJson<HeaderRequestData>(data).hash;
                    answers.Enqueue(("SendHeaderToUnity", "{\"hash\":\"" + hash + "\",\"value\":" + Header + "}"));
                    break;
                case "unityArMapData": answers.Enqueue(("SendARDataToUnity", arMapData)); break;
                default: Debug.Log("native app: " + command + " " + data); break;
            }
        }

        void Update()
        {
            // The count is fixed before the loop. Answers queued while these messages run (GameMgr
            // calling native again) stay queued for the next frame, and the loop cannot run
            // without end.
            int n = answers.Count;
            for (int i = 0; i < n; i++)
            {
                var (method, json) = answers.Dequeue();
                // Needs GameMgr.Instance to be set by the time any answer is queued. SendMessage
                // reaches every component on the GameMgr object that has the named method.
                GameMgr.Instance.gameObject.SendMessage(method, json);
            }
        }
    }

    /// <summary>The AR scene as Unity would load it.</summary>
    public class HostScene
    {
        /// <summary>
        /// References into the built scene, so a caller can drive it or inspect it after Build
        /// returns.
        /// </summary>
        public GameMgr Game;
        public NativeApp Native;
        public ARCoreWithVPASController ARCore;
        public Camera FirstPersonCamera, ContentCamera;
        public GameObject ARContent, Player;
        public PlayerAgentController Agent;
        public LinePath Line;

        /// <summary>Device start (Android and the handshake) or window start (runAtWindow and testData).</summary>
        public static HostScene Build(bool window, string streamingAssets, string serverFiles)
        {
            // The window start runs as the editor, which uses runAtWindow and testData. The device
            // start runs as Android and gets its setup through the NativeApp handshake.
            Application.platform = window ? RuntimePlatform.WindowsEditor : RuntimePlatform.Android;
            Application.streamingAssetsPath = streamingAssets;
            // dataPath becomes the folder that holds StreamingAssets.
            Application.dataPath = Path.GetDirectoryName(streamingAssets);
            // Each run gets a new empty folder under the temp path, so files saved in an earlier
            // run are never read back.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "airport-ar-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Application.persistentDataPath);
            Screen.width = 1080;
            Screen.height = 1920;
            SystemInfo.deviceModel = "Pixel 4";
            SystemInfo.deviceName = "stand-in phone";

            var s = new HostScene();
            // The native side is made before the game objects, so its answer hook is already set
            // when they start.
            s.Native = new GameObject("NativeApp").AddComponent<NativeApp>();

            // The AR device and the content the positioning aligns.
            var device = new GameObject("ARCore Device");
            var session = device.AddComponent<ARCoreSession>();
            s.FirstPersonCamera = Child<Camera>("FirstPersonCamera", device.transform);
            s.FirstPersonCamera.transform.position = new Vector3(0, 1.5f, 0);
            s.ContentCamera = new GameObject("ARContentCamera").AddComponent<Camera>();
            // The tag makes this camera Camera.main, the first active, enabled camera tagged
            // MainCamera.
            s.ContentCamera.tag = "MainCamera";
            s.ContentCamera.gameObject.AddComponent<CameraController>();
            s.ARContent = new GameObject("ARContent");
            var contentDefault = new GameObject("ARContentDefault");
            contentDefault.transform.SetParent(s.ARContent.transform, false);

            // The player and its navigation agent, shown once the airport model list arrives.
            s.Player = new GameObject("Player");
            s.Player.SetActive(false);
            var player = s.Player.AddComponent<global::Player>();
            var cube = new GameObject("PlayerCube");
            // The cube has a Rigidbody, so its collider takes part in contact checks; two
            // colliders are compared only when at least one of them has a Rigidbody.
            cube.tag = "Player";
            cube.transform.SetParent(s.Player.transform, false);
            cube.AddComponent<BoxCollider>();
            cube.AddComponent<Rigidbody>();
            player.playerCube = cube.transform;
            player.playerNavigation = new GameObject("PlayerNavigation").transform;
            player.playerNavigation.SetParent(s.Player.transform, false);
            player.ARContentCamera = s.ContentCamera.transform;
            var agentObject = new GameObject("PlayerAgent");
            agentObject.transform.SetParent(s.Player.transform, false);
            agentObject.AddComponent<NavMeshAgent>();
            s.Agent = agentObject.AddComponent<PlayerAgentController>();
            s.Agent.ARContentCamera = s.ContentCamera.transform;
            s.Agent.trackTarget = new GameObject("TrackTarget").transform;
            s.Line = agentObject.AddComponent<LinePath>();
            var line = new GameObject("NavigationLine");
            line.transform.SetParent(s.Player.transform, false);
            // LinePath draws through a renderer on its own NavigationLine object. That object
            // starts inactive, as does the duck below.
            s.Line._lineRenderer = line.AddComponent<LineRenderer>();
            line.SetActive(false);
            var duck = new GameObject("Duck");
            duck.transform.SetParent(s.Player.transform, false);
            duck.SetActive(false);
            s.Line.duck = duck.AddComponent<NavMeshAgent>();
            var duckController = duck.AddComponent<DuckController>();
            duckController.playerAgertController = s.Agent;
            duckController.Tips = new GameObject("DuckTips");
            duckController.Tips.transform.SetParent(duck.transform, false);
            duckController.Tips.SetActive(false);
            Child<Animator>("DuckModel", duck.transform);

            // The game managers; their prefabs come from the program's bundles.
            var gameObject = new GameObject("GameMgr");
            // Built inactive so that GameMgr, Tools, Utility and StoreMgr all get their inspector
            // values before any of them runs Awake, which happens when the object is activated
            // further down.
            gameObject.SetActive(false);
            s.Game = gameObject.AddComponent<GameMgr>();
            // Same local server and port as the apiUrl in the environment the native app sends.
            gameObject.AddComponent<Tools>().windowHost = "http://127.0.0.1:17101";
            gameObject.AddComponent<Utility>().windowHost = "http://127.0.0.1:17101";
            gameObject.AddComponent<StoreMgr>();
            s.Game.uiMgrPrefab = Asset(Path.Combine(streamingAssets, "AssetBundle", "ui.galnedex"), "uimgr");
            // The target and advertise prefabs come from bundle files in the server's files
            // folder, even though those files end in .json.
            s.Game.navigationTargetPrefab = Asset(Path.Combine(serverFiles, "target.json"), "target");
            s.Game.advertisePrefab = Asset(Path.Combine(serverFiles, "advert.json"), "advertise");
            s.Game.playerObj = s.Player;
            s.Game.runAtWindow = window;
            // The window start's request asks for the same airport and floor as arMapData.
            s.Game.testData = "{\"header\":" + NativeApp.Header + ",\"request\":{\"airportCode\":\"SHA\",\"floor\":\"F3\"}}";
            // A chained assignment that sets all four fields to the empty string.
            s.Game.testName = s.Game.apiUrl = s.Game.webStorePath = s.Game.webVideoPath = "";
            s.Game.resourceId = "39";
            s.Game.projectId = "10000053";

            // The positioning: the SDK's interface and the ARCore controller that feeds it.
            new GameObject("VPASControllerInterface").AddComponent<VPASControllerInterface>();
            var arcoreObject = new GameObject("ARCoreWithVPAS");
            // Also inactive while its references are set. It is activated after GameMgr, so
            // GameMgr's Awake runs first.
            arcoreObject.SetActive(false);
            s.ARCore = arcoreObject.AddComponent<ARCoreWithVPASController>();
            s.ARCore.FirstPersonCamera = s.FirstPersonCamera;
            s.ARCore.ARContentCamera = s.ContentCamera;
            s.ARCore.ARContent = s.ARContent;
            s.ARCore.ARContentDefault = contentDefault;
            s.ARCore.ARSessionManager = session;
            s.ARCore.resourceId = "39";
            s.ARCore.projectId = "10000053";
            s.ARCore.serverHost = "http://127.0.0.1:";
            // A plain transform holding the controller's debug Text outputs; these texts are not
            // under any Canvas.
            var debug = new GameObject("DebugTexts").transform;
            s.ARCore.ModelBtnText = Child<Text>("ModelBtnText", debug);
            s.ARCore.FPSText = Child<Text>("FPSText", debug);
            s.ARCore.LocStatusText = Child<Text>("LocStatusText", debug);
            s.ARCore.LocTimesText = Child<Text>("LocTimesText", debug);
            s.ARCore.LogText = Child<Text>("LogText", debug);

            // The activation order matters: GameMgr first, then the AR controller, which may
            // expect the game managers to be ready.
            gameObject.SetActive(true);
            arcoreObject.SetActive(true);
            return s;
        }

        /// <summary>
        /// Passing false to SetParent keeps the new object's local position, rotation and scale at
        /// identity under the parent.
        /// </summary>
        static T Child<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Unload(false) frees the bundle and keeps the loaded prefab usable, so the same file can
        /// be loaded again by a later call.
        /// </summary>
        static GameObject Asset(string bundlePath, string name)
        {
            var bundle = AssetBundle.LoadFromFile(bundlePath);
            var asset = bundle.LoadAsset<GameObject>(name);
            bundle.Unload(false);
            return asset;
        }
    }
}
