/*
 * Each frame copies the AR content camera's world pose onto playerCube, then copies playerCube's
 * local pose onto playerNavigation.
 */
using BaiduAR.VPAS.HelloAR;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 实现用户定位，简单说就是行人小箭头设置
/// </summary>
public class Player : MonoBehaviour

{
    public Transform ARContentCamera;
    public Transform playerCube;
    public Transform playerNavigation;

    public ARCoreWithVPASController withVPASController;
    public Text cameraPosText1;
    public Text cameraPosText2;
    public Text cameraPosText3;
    void Start()
    {


    }
    void Update()
    {
        SetPlayerPos();
    }

    /// <summary>
    /// 设置角色位置
    /// </summary>
    public void SetPlayerPos()
    {
        playerCube.rotation = ARContentCamera.rotation;
        playerCube.position = ARContentCamera.position;
        // Local values are copied, so playerNavigation matches playerCube only relative to its own
        // parent, not in world space.
        playerNavigation.localRotation = playerCube.localRotation;
        playerNavigation.localPosition = playerCube.localPosition;
    }
}
