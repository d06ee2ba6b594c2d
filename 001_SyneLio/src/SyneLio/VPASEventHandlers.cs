using UnityEngine;

namespace SyneLio
{
    /// <summary>
    /// Hears the result of each positioning server reply once it is applied to the pose.
    /// </summary>
    public interface IVPASLocEventHandler
    {
        void OnVPASLocSuccess(Matrix4x4 rotationMatrix, Vector4 translationVec4);
        void OnVPASLocFailed();
    }

    /// <summary>
    /// Hears the tracked camera pose every frame.
    /// </summary>
    public interface IVPASTrackEventHandler
    {
        void OnVPASTrackSuccess(Matrix4x4 rotationMatrix, Vector4 translationVec4);
        void OnVPASTrackFailed();
    }

    public interface IVideoDecodeEventHandler
    {
        void OnVideoFinished();
    }
}
