using UnityEngine;
/// <summary>
/// 跟踪目标脚本
/// </summary>
public class TrackTarget : MonoBehaviour
{

    public Transform target;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // A null target skips mirroring, so this object can run on its own.
        if (target != null)
        {

            // Local values are copied, so the target follows only if both share a parent space.
            target.localPosition = transform.localPosition;
            target.localRotation = transform.localRotation;
        }
    }

    /// <summary>
    /// Showing or hiding this object shows or hides the target with it.
    /// </summary>
    private void OnEnable()
    {
        if (target != null)
        {
            target.gameObject.SetActive(true);
        }
    }

    private void OnDisable()
    {
        if (target != null)
        {
            target.gameObject.SetActive(false);
        }
    }


}
