/*
 * Holds one spline control point: its position, two Bézier handles stored as offsets from it, a
 * corner or tangent type, and per-style flags, scales, offsets and U factors indexed by style.
 */
using UnityEngine;
using System;

[Serializable]
public class SFSplinePoint
{
    /// <summary>
    /// Handles are passed as offsets from pos, not as positions.
    /// </summary>
    public SFSplinePoint( Vector3 pos, Vector3 left, Vector3 right, bool isCorner )
    {
        PointType=( isCorner ? EPointType.Corner : EPointType.Tangent );
        Pos=pos;
        _leftPos=left;
        _rightPos=right;
    }

    /// <summary>
    /// Handles are read and written in the same space as Pos but stored relative to it, so moving
    /// Pos carries both handles along.
    /// </summary>
    public Vector3 LeftPos
    {
        get { return Pos+_leftPos; }
        set { _leftPos=value-Pos; }
    }

    public Vector3 RightPos
    {
        get { return Pos+_rightPos; }
        set { _rightPos=value-Pos; }
    }

    /// <summary>
    /// Setters grow their array to fit the style index. Getters return defaults past the end: scale
    /// 1, offset 0, U factor 1, flag off.
    /// </summary>
    public void SetScale( int style, float scale )
    {
        if( style>=Scales.Length )
            Array.Resize( ref Scales, style+1 );
        Scales[ style ]=scale;
    }

    public float GetScale( int style )
    {
        if( Scales==null || style>=Scales.Length )
            return 1.0f;
        return Scales[ style ];
    }

    public void SetOffset( int style, float offset )
    {
        if( style>=Offsets.Length )
            Array.Resize( ref Offsets, style+1 );
        Offsets[ style ]=offset;
    }

    public float GetOffset( int style )
    {
        if( style>=Offsets.Length )
            return 0.0f;
        return Offsets[ style ];
    }

    public void SetUOffset( int style, float uoffset )
    {
        if( style>=UOffsets.Length )
            Array.Resize( ref UOffsets, style+1 );
        UOffsets[ style ]=uoffset;
    }

    public float GetUOffset( int style )
    {
        if( style>=UOffsets.Length )
            return 1.0f;
        return UOffsets[ style ];
    }

    public void SetStyle( int style, bool value )
    {
        if( style>=Styles.Length )
            Array.Resize( ref Styles, style+1 );

        Styles[ style ]=value;
    }

    public bool GetStyle( int style )
    {
        if( style>=Styles.Length )
            return false;

        return Styles[ style ];
    }

    public bool[] Styles = new bool[ 0 ];
    public float[] Scales = new float[ 0 ];
    public float[] Offsets = new float[ 0 ];
    public float[] UOffsets = new float[ 0 ];

    public Vector3 Pos;

    public Vector3 _leftPos = new Vector3( -1, 0, 0 );
    public Vector3 _rightPos = new Vector3( 1, 0, 0 );

    public bool IsSegmentSelected;
    public bool IsPointSelected;

    public EPointType PointType;
}
