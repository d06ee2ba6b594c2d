/*
 * A tip panel that keeps the base UITips behaviour unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFlightTips : UITips
{
    public override void Init()
    {
        base.Init();
    }
}
