/*
 * Graph node for a path search, holding a position, a name, the nodes it links to and the costs a
 * search assigns to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Node
{
    // 坐标
    public Vector3 position;

    public string nodeName;

    // 下一个节点, 每个节点都能最终到达终点
    public List<Node> neighbours = new List<Node>();

    //这个点到起点的距离
    public float Cost { get; set; }
    //这个点到终点的距离
    public float HCost { get; set; }

    public float GCost { get; set; }

    //上一个节点
    public Node Parent { get; set; }

    /// <summary>寻路器权重改变:表示山路和平路和泥泞路，和障碍物</summary>
    public float FCost
    {
        get
        {
            // F is the sum of G and H, so G 3 and H 4 give 7; Cost is not part of it.
            return GCost + HCost;
        }
    }

    #region 构造函数

    /// <summary>节点构造</summary>
    /// <param name="position">位置</param>
    public Node(Vector3 position)
    {
        this.position = position;
    }

    /// <summary>节点构造</summary>
    public Node() { }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="position">节点坐标</param>
    /// <param name="neighbours">下一个节点</param>
    public Node(Vector3 position, List<Node> neighbours)
    {
        this.position = position;
        // The given list is stored as is, not copied, so later changes to it show up in this node.
        this.neighbours = neighbours;
    }

    #endregion
}
