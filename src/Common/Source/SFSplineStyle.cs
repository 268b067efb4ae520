/*
 * Serializable settings for one outline style: middle and cap materials, cap lengths and U
 * offsets, UV scaling, a sorting offset and cross-section profile points.
 */
using UnityEngine;
using System;

[Serializable]
public class SFSplineStyle
{
    public int SortingOrder;

    public string Name="Default";
    public Material MidMaterial;

    public Material LeftMaterial;
    public float LeftLength=1.0f;
    public float LeftUOffset;
    public Material RightMaterial;
    public float RightLength=1.0f;
    public float RightUOffset;

    public float UScale=1.0f;
    public float VOffset;
    public float VScale=1.0f;

    public Vector3[] Points=new[] {new Vector3( 0, 0, 0 ), new Vector3( 0, 0.2f, 0 )};
}
