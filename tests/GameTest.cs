using System;
using System.IO;
using Host;
using UnityEngine;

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
}
