using UnityEngine;

/// <summary>
/// 与web通信的数据格式
/// </summary>
[System.Serializable]
public class WebData
{
    /// <summary>
    /// 方法名
    /// </summary>
    public string methodName;

    /// <summary>
    /// 提交的参数
    /// </summary>
    public string param;

    /// <summary>
    /// 这个web数据对应请求的hash
    /// </summary>
    public string hash;
}
