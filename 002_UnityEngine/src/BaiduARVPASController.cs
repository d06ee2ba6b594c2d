/*
 * Sets the global AR platform to Baidu as soon as this controller wakes.
 */
using SyneLio;
using UnityEngine;

public class BaiduARVPASController : VPASControllerInterface
{
    private void Awake()
    {
        ARGlobalDefs.platform = ARGlobalDefs.PLATFORM.BAIDU; 
    }
}
