/*
 * Groups navigation targets by category in one static dictionary that all instances share; each
 * instance holds its own category, which defaults to Locations.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 导航目标的脚本
/// 导航目标可以是地点，面包店、咖啡店这样的
/// </summary>
public class NavigationTargets
{
    //协议类别，添加了类别之后 还要修改里面的NavigationTargetsDict
    public enum NavigationCategory { People, Locations }
    public NavigationCategory navigationCategories = NavigationCategory.Locations;

    //导航目标字典,该字典试 地图上的不同标识
    public static Dictionary<NavigationCategory, List<GameObject>> NavigationTargetsDict = new Dictionary<NavigationCategory, List<GameObject>>();
}
