using UnityEngine;

/// <summary>
/// Uses UITips behaviour unchanged.
/// </summary>
public class UIEnterTips : UITips
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
