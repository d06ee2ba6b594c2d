/*
 * Two holder classes each pair a success callback, which receives a Matrix4x4 and a Vector4, with
 * a failure callback that takes no arguments. One holder is for localization results and the other
 * is for tracking results.
 */
using System;
using UnityEngine;

public class VPASLocEventHandler
{
    public Action<Matrix4x4, Vector4> OnVPASLocSuccess;
    public Action OnVPASLocFailed;

    public VPASLocEventHandler(Action<Matrix4x4, Vector4> locSuccess, Action locFailed)
    {
        // The fields start null, so += here just stores the given delegate.
        OnVPASLocSuccess += locSuccess;
        OnVPASLocFailed += locFailed;
    }
}

public class VPASTrackEventHandler
{
    public Action<Matrix4x4, Vector4> OnVPASTrackSuccess;
    public Action OnVPASTrackFailed;

    public VPASTrackEventHandler(Action<Matrix4x4, Vector4> trackSuccess, Action trackFailed)
    {
        OnVPASTrackSuccess += trackSuccess;
        OnVPASTrackFailed += trackFailed;
    }
}
