using UnityEngine;

/// <summary>
/// Uses UITips behaviour unchanged.
/// </summary>
public class UIScanTips : UITips
{
    // Start is called before the first frame update
    public override void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
