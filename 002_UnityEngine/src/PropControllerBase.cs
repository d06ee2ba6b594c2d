/*
 * Base component for props with overridable lifecycle hooks; by default, leaving the prop area
 * deactivates the object.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropControllerBase : MonoBehaviour
{
    public string relationValueType;
    public int couponCount;
    public List<int> couponList = new List<int>();

    /// <summary>
    /// 对应数据库中的场景ID
    /// </summary>
    public int sceneId;
    public virtual void Start()
    {
    }

    public virtual void Update()
    {

    }
    public virtual void Init()
    {

    }
    public virtual void EnterPropArea()
    {
    }

    /// <summary>
    /// Overrides that skip base.ExitPropArea keep the object active.
    /// </summary>
    public virtual void ExitPropArea()
    {
        gameObject.SetActive(false);
    }

}
