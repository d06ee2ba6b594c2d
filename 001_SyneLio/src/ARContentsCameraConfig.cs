/*
 * Builds a perspective projection from fixed pinhole intrinsics and clip distances, and installs
 * it on the scene object named ARContentCamera during Awake. GetProjectMatrix puts the perspective
 * terms in m23 and m32 the opposite way round from Unity's layout. Awake therefore assigns the
 * transpose.
 */
using UnityEngine;
using SyneLio;

public class ARContentsCameraConfig : ARSingleton_Des<ARContentsCameraConfig>
{
    public static int width = 1920; //视频宽度
    public static int height = 1080;//视频高度

    private static float fx = 958.5261f;
    private static float fy = 958.0419f;
    private static float cx = 641.0906f;
    private static float cy = 362.0763f;
    private static float far_clip = 1000f;
    private static float near_clip = 0.3f;

    /// <summary>
    /// X is scaled by fx/cx and y by fy/cy, so the principal point acts as the half-extent of the
    /// image. With the defaults: m00 = 958.5261/641.0906 ≈ 1.495, m22 = 1000.3/(0.3-1000) ≈
    /// -1.0006, and m32 = 600/(-999.7) ≈ -0.600.
    /// </summary>
    public static Matrix4x4 GetProjectMatrix(float fx, float fy, float cx, float cy, float width, float height, float far, float near)
    {
        Matrix4x4 Matrix4x4_tmp;
        Matrix4x4_tmp.m00 = fx / cx;
        Matrix4x4_tmp.m01 = 0f;
        Matrix4x4_tmp.m02 = 0f;
        Matrix4x4_tmp.m03 = 0f;
        Matrix4x4_tmp.m10 = 0f;
        Matrix4x4_tmp.m11 = fy / cy;
        Matrix4x4_tmp.m12 = 0f;
        Matrix4x4_tmp.m13 = 0f;
        Matrix4x4_tmp.m20 = 0f;
        Matrix4x4_tmp.m21 = 0f;
        Matrix4x4_tmp.m22 = (far + near) / (near - far);
        Matrix4x4_tmp.m23 = -1f;
        Matrix4x4_tmp.m30 = 0f;
        Matrix4x4_tmp.m31 = 0f;
        Matrix4x4_tmp.m32 = (2 * far * near) / (near - far);
        Matrix4x4_tmp.m33 = 0f;
        return Matrix4x4_tmp;
    }
    void Awake()
    {
        GameObject ARCameraObj = GameObject.Find("ARContentCamera");
        Camera ARContent_Camera = ARCameraObj.GetComponent<Camera>();
        if (ARContent_Camera != null)
        {
            Matrix4x4 ARContent_CameraProjector = GetProjectMatrix(fx, fy, cx, cy, width, height, far_clip, near_clip);
            // Transposing moves -1 into m32 and the depth term into m23, which is where Unity's
            // projectionMatrix expects them.
            ARContent_Camera.projectionMatrix = ARContent_CameraProjector.transpose;
        }
    }

    // Use this for initialization
    void Start () {
		
	}
}
