/*
 * While enabled, this keeps its GameObject in the shared NavigationTargets.NavigationTargetsDict
 * list for its category, and it removes it on disable. It also reports a position from its
 * collider.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IsNavigationTarget : MonoBehaviour
{
    public NavigationTargets.NavigationCategory navigationCategory = NavigationTargets.NavigationCategory.Locations;

    public string targetName;
    public string spriteName;
    public Texture targetIcon;
    public string textureURL;

    Collider m_collider;

    /// <summary>
    /// This reads m_collider, which is assigned in OnEnable. The setter discards any value.
    /// </summary>
    public Vector3 position {
        get {
            return m_collider.bounds.center;
        }
        set{}
    }

    void Start()
    {
        
    }
    private void OnDestroy()
    {
    }

    private void OnEnable()
    {
        m_collider = GetComponent<Collider>();

        // The category's list is created on first registration.
        if (!NavigationTargets.NavigationTargetsDict.ContainsKey(navigationCategory))
        {
            NavigationTargets.NavigationTargetsDict[navigationCategory] = new List<GameObject>();
        }
        // This does not check for duplicates. It relies on OnEnable and OnDisable alternating.
        NavigationTargets.NavigationTargetsDict[navigationCategory].Add(this.gameObject);

        // An empty name falls back to the GameObject's name on each enable.
        if (targetName.Equals(""))
        {
            targetName = this.gameObject.name;
        }
    }

    private void OnDisable()
    {
        if (NavigationTargets.NavigationTargetsDict.ContainsKey(navigationCategory))
        {
            NavigationTargets.NavigationTargetsDict[navigationCategory].Remove(this.gameObject);
        }
    }
}
