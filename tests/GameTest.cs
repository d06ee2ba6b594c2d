using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>Tests on the host's AR scene: the game as it starts, with its servers.</summary>
public abstract class GameTest : SdkTest
{
    protected HostScene Scene;

    protected GameTest() : base(cameras: false) { }

    /// <summary>The scene with its positioning off until a test turns it on.</summary>
    protected HostScene Start(bool window = false)
    {
        NavigationTargets.NavigationTargetsDict.Clear();
        string here = AppDomain.CurrentDomain.BaseDirectory;
        Scene = HostScene.Build(window, Path.Combine(here, "StreamingAssets"), Path.Combine(here, "data", "files"));
        Scene.ARCore.enabled = false;
        return Scene;
    }

    /// <summary>Runs frames until the scene list is placed and the loading bar is gone.</summary>
    protected HostScene Loaded(bool window = false)
    {
        Start(window);
        if (!PlayerLoop.RunUntil(() => UIMgr.Instance != null && !UIMgr.Instance.loadSliderPanel.activeSelf, 600))
            throw new Exception("the scene did not load: " + string.Join("\n", PlayerLoop.Exceptions));
        return Scene;
    }

    protected static ModleMapMgr Map => Tools.Instance.modleMapMgr;

    protected static Transform Prop(string tag) => Map.propsRoot.Cast<Transform>().First(t => t.CompareTag(tag));

    /// <summary>Moves the located camera, which the player follows, to a place and lets physics see it.</summary>
    protected void Walk(Vector3 position, int frames = 3)
    {
        Scene.ContentCamera.transform.position = position;
        PlayerLoop.RunFrames(frames);
    }

    protected static void Tap(Component target) =>
        ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);

    protected static UITipsMgr Tips => UIMgr.Instance.m_UITipsMgr;
    protected static string TipText(UITips tip) => tip.transform.Find("ContentText").GetComponent<Text>().text;
    protected static int Requests(string path) => Server.Requests.Count(r => r.EndsWith(path));
}
