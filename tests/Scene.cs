/*
 * Puts every scene test on a known start: the constructor quiets console output, sets both AR
 * session states, clears granted permissions and the quit flag, sets a 1080 by 1920 screen and
 * resets the player loop, and Dispose resets the loop again. Tests run one at a time because they
 * all share these static settings.
 */
using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on an empty scene of the stand-in engine.</summary>
public abstract class SceneTest : IDisposable
{
    protected SceneTest()
    {
        // Logging stays on at Log level so tests can count logged lines, but nothing is echoed to
        // the console.
        Debug.WriteToConsole = false;
        Debug.unityLogger.logEnabled = true;
        Debug.unityLogger.filterLogType = LogType.Log;
        GoogleARCore.Session.Status = GoogleARCore.SessionStatus.Tracking;
        UnityEngine.XR.ARFoundation.ARSession.state = UnityEngine.XR.ARFoundation.ARSessionState.None;
        UnityEngine.Android.Permission.Granted.Clear();
        Application.QuitRequested = false;
        Screen.width = 1080;
        Screen.height = 1920;
        PlayerLoop.Reset();
    }

    public virtual void Dispose()
    {
        PlayerLoop.Reset();
    }

    /// <summary>Vectors computed in floats, compared as Unity's == does.</summary>
    protected static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(expected == actual, "expected " + expected.ToString("F4") + ", got " + actual.ToString("F4"));

    protected static T Make<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        // With false, the new object keeps its default local pose under the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }
}
