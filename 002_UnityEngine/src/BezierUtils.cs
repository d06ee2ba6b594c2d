using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class BezierUtils
{
    /// <summary>
    /// 一阶贝塞尔曲线
    /// </summary>
    /// <param name="p0">起点</param>
    /// <param name="p1">终点</param>
    /// <param name="t">时刻0.0-1.0</param>
    /// <returns></returns>
    public static Vector3 BezierPoint(Vector3 p0, Vector3 p1, float t)
    {
        // t is not clamped, so values outside 0..1 extrapolate along the line.
        return (1 - t) * p0 + t * p1;
    }
    /// <summary>
    /// 二阶贝塞尔曲线
    /// </summary>
    /// <param name="p0">起点</param>
    /// <param name="p1">控制点</param>
    /// <param name="p2">终点</param>
    /// <param name="t">时刻0.0-1.0</param>
    /// <returns></returns>
    public static Vector3 BezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        // For example, with p0=(0,0,0), p1=(1,2,0), p2=(2,0,0) and t=0.5: a=(0.5,1,0),
        // b=(1.5,1,0), and the result is (1,1,0).
        Vector3 a = (1 - t) * p0 + t * p1;
        Vector3 b = (1 - t) * p1 + t * p2;

        return (1 - t) * a + t * b;
    }
    /// <summary>
    /// 三阶贝塞尔曲线
    /// </summary>
    /// <param name="p0">起点</param>
    /// <param name="p1">控制点1</param>
    /// <param name="p2">控制点2</param>
    /// <param name="p3">终点</param>
    /// <param name="t">时刻0.0-1.0</param>
    /// <returns></returns>
    public static Vector3 BezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        Vector3 a = (1 - t) * p0 + t * p1;
        Vector3 b = (1 - t) * p1 + t * p2;
        Vector3 c = (1 - t) * p2 + t * p3;

        Vector3 d = (1 - t) * a + t * b;
        Vector3 e = (1 - t) * b + t * c;

        return (1 - t) * d + t * e;
    }
    /// <summary>
    /// 贝塞尔曲线，不限点的数量
    /// </summary>
    /// <param name="t">时刻0.0-1.0</param>
    /// <param name="p">坐标集合</param>
    /// <returns></returns>
    public static Vector3 BezierPoint(float t, List<Vector3> p)
    {
        // A single point is returned as is. An empty list throws here.
        if (p.Count < 2)
        {
            return p[0];
        }

        // Each pass blends neighbours, leaving one fewer point, so n points take n-1 levels of
        // recursion.
        List<Vector3> lt = new List<Vector3>();
        for (int i = 0; i < p.Count - 1; i++)
        {
            Vector3 a = (1 - t) * p[i] + t * p[i + 1];
            lt.Add(a);
        }

        return BezierPoint(t, lt);
    }

    /// <summary>
    /// 按曲线段数生成线的节点列表
    /// </summary>
    /// <param name="startPoint">起点</param>
    /// <param name="controlPoint">控制点</param>
    /// <param name="endPoint">终点</param>
    /// <param name="segmentNum">段数</param>
    /// 
    /// <returns>返回Vector3[]</returns>  
    public static Vector3[] GetBeizerPointList(Vector3 startPoint, Vector3 controlPoint, Vector3 endPoint, int segmentNum)
    {
        // t starts at 1/segmentNum, so the start point is left out and the last entry is the end
        // point. For example, 30 segments give 30 points. Zero segments give an empty array.
        Vector3[] path = new Vector3[segmentNum];
        for (int i = 1; i <= segmentNum; i++)
        {
            float t = i / (float)segmentNum;
            Vector3 pixel = BezierPoint(startPoint, controlPoint, endPoint, t);
            path[i - 1] = pixel;
        }
        return path;
    }

    /// <summary>
    /// 按曲线段数生成线的节点列表
    /// </summary>
    /// <param name="segmentNum">段数</param>
    /// <param name="p">集合</param>
    /// 
    /// <returns>返回Vector3[]</returns>  
    public static Vector3[] GetBeizerPointList(int segmentNum, List<Vector3> p)
    {
        // As above, the first control point is left out and the last is included.
        Vector3[] path = new Vector3[segmentNum];

        for (int i = 1; i <= segmentNum; i++)
        {
            Vector3 pixel = BezierPoint(i / (float)segmentNum, p);
            path[i - 1] = pixel;
        }
        return path;
    }
}
