/*
 * A tip panel that skips animation and only toggles its GameObject, ignoring content and callback.
 */
using UnityEngine;

public class UIHandScanVideoTips : UITips
{
    public override void Show(string content, System.Action action = null)
    {
        gameObject.SetActive(true);
    }

    public override void Hide(System.Action action = null)
    {
        gameObject.SetActive(false);
    }
}
