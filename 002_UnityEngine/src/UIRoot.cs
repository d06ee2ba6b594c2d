using UnityEngine;

/// <summary>
/// Holds the UI root so other scripts can reach it without a search.
/// </summary>
public class UIRoot : MonoBehaviour
{
    /// <summary>
    /// Null until Awake runs; with several UIRoot objects the last to wake wins.
    /// </summary>
    public static Transform uiRoot;

    private void Awake()
    {
        uiRoot = this.transform;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }


}
