using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The drawn route of PathMgr: a line through the agent's corners.
/// </summary>
public class NavigationPath : MonoBehaviour
{
    /// <summary>Height of the line over the floor, along the up direction given.</summary>
    public float lift = 0.05f;

    private LineRenderer m_line;

    void Awake()
    {
        m_line = GetComponent<LineRenderer>();
    }

    public void GeneratePath(List<Vector3> corners, Vector3 up)
    {
        m_line.positionCount = corners.Count;
        for (int i = 0; i < corners.Count; i++)
        {
            m_line.SetPosition(i, corners[i] + up * lift);
        }
    }
}
