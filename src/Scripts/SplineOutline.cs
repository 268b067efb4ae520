/*
 * Data types for outlining splines: per-material mesh buffers, point intervals, interpolated
 * render points and an outline built from intervals.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Assets.Common.Source;

/// <summary>
/// Triangles, vertices, UVs and colors gathered for one material; Style stays -1 until assigned.
/// </summary>
internal class SFSplineMesh
{
    public Material Material = null;
    public List<int> Tris = new List<int>();
    public List<Vector3> Verts = new List<Vector3>();
    public List<Vector2> Uvs = new List<Vector2>();
    public List<Color> Colors = new List<Color>();
    public int Style = -1;
}

public class SFPair<T1, T2>
{
    public T1 First = default(T1);

    public T2 Second = default(T2);

    public SFPair(T1 first, T2 second)
    {
        First = first;
        Second = second;
    }
}

/// <summary>
/// A span that runs from StartPoint by StartAmount to EndPoint by EndAmount.
/// </summary>
[Serializable]
public class SFSplineInterval
{
    /// <summary>
    /// Start point
    /// </summary>
    public int StartPoint;

    /// <summary>
    /// Start amount
    /// </summary>
    public float StartAmount = 0.0f;

    /// <summary>
    /// End point
    /// </summary>
    public int EndPoint;

    /// <summary>
    /// End amount
    /// </summary>
    public float EndAmount = 0.0f;

    public void Print()
    {
        SFDebug.Log("interval " + StartPoint + "," + StartAmount + " - " + EndPoint + "," + EndAmount);
    }
}

public class SFSplineRenderPoint
{
    /// <summary>
    /// Segment
    /// </summary>
    public int Segment;

    /// <summary>
    /// Alpha
    /// </summary>
    public float Alpha;

    /// <summary>
    /// Position
    /// </summary>
    public Vector3 Pos = Vector3.zero;

    /// <summary>
    /// Normal
    /// </summary>
    public Vector3 Normal = Vector3.zero;

    /// <summary>
    /// Position, normal and alpha are interpolated by a, and the segment is taken from p1. The
    /// normal is renormalized because a blend of unit vectors is shorter. For example, (1, 0, 0)
    /// and (0, 1, 0) at 0.5 become about (0.707, 0.707, 0), while opposite normals blend to zero
    /// and stay zero.
    /// </summary>
    public static SFSplineRenderPoint Lerp(SFSplineRenderPoint p1, SFSplineRenderPoint p2, float a)
    {
        SFSplineRenderPoint res = new SFSplineRenderPoint();
        res.Pos = Vector3.Lerp(p1.Pos, p2.Pos, a);
        res.Normal = Vector3.Lerp(p1.Normal, p2.Normal, a);
        res.Normal.Normalize();
        res.Segment = p1.Segment;
        res.Alpha = Mathf.Lerp(p1.Alpha, p2.Alpha, a);
        return res;
    }
}
/// <summary>
/// Serializable list of intervals; it is empty by default.
/// </summary>
[Serializable]
public class SFSplineOutline
{
    /// <summary>
    /// Intervals
    /// </summary>
    public SFSplineInterval[] Intervals = new SFSplineInterval[0];
}
