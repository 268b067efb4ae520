/*
 * Builds a closed 2D shape from cubic Bézier segments between control points, then generates its
 * meshes and colliders. BuildMesh samples every segment into render points and passes them to
 * BuildOutlines. For each style, BuildOutlines picks the runs of segments flagged with that style
 * and extrudes them along their normals into strip meshes, with optional left and right caps. The
 * sampled outline is also triangulated into a fill mesh. The PolygonCollider2D is reset before
 * these steps because the fill and each outline strip append their own paths to it, and every mesh
 * object is destroyed and recreated on each rebuild.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Common.Source;
using UnityEngine;

/// <summary>
/// Orders pairs ascending by First alone; pairs with equal First compare as equal whatever their
/// Second.
/// </summary>
public class SFComparerIntInt: IComparer<SFPair<int,int>>
{
    public SFComparerIntInt()
    {
    }
    
    public int Compare(SFPair<int,int> x, SFPair<int,int> y)
    {
        if(x.First<y.First)
            return -1;
        if(x.First==y.First)
            return 0;
        return 1;
    }
}

/// <summary>
/// Same ordering as SFComparerIntInt for float keys: ascending by First, with Second ignored.
/// </summary>
public class SFComparerFloatInt: IComparer<SFPair<float,int>>
{
    public SFComparerFloatInt()
    {
    }
    
    public int Compare(SFPair<float,int> x, SFPair<float,int> y)
    {
        if(x.First<y.First)
            return -1;
        if(x.First==y.First)
            return 0;
        return 1;
    }
}

/// <summary>
/// Runs in edit mode too, so Start fetches the styles component in the editor as well as at play
/// time.
/// </summary>
[ExecuteInEditMode]
public class SFSpline : MonoBehaviour
{
    public int TriangleCount
    {
        get { return _triangleCount; }
    }

    public int VertexCount
    {
        get { return _vertexCount; }
    }

    public void Start()
    {
        // Grabs the first SFSplineStyles in the scene. BuildOutlines, BuildInterval and the
        // sorting code all dereference it, so it must be set before BuildMesh runs.
        Styles=FindObjectOfType<SFSplineStyles>();
    }

    public void BuildMesh()
    {
        if( RelaxCount==0 )
            RelaxCount=80;
        OptimizeAngle=1f;

        // Handles are recomputed before sampling so corner and tangent points feed consistent
        // control points into GetPoint.
        UpdateCorners();

        // Samples per segment; with Step 0.01 this gives 100, so each segment yields 101 render
        // points for alpha 0 through steps*Step.
        int steps=(int)( 1.0f/Step );

        RenderPoints=new List<SFSplineRenderPoint>();
        List<SFSplineRenderPoint> groupVertices=new List<SFSplineRenderPoint>();

        // create points

        for( int i=0; i<Points.Length; i++ )
        {
            // Segments wrap, so the last point joins back to Points[0] and the shape is closed.
            int next=GetNext( i );

            for( int j=0; j<=steps; j++ )
            {
                float alpha=j*Step;

                Vector3 pos=GetPoint( Points[ i ].Pos, Points[ i ].RightPos, Points[ next ].LeftPos, Points[ next ].Pos,
                                      alpha );
                Vector3 normal=GetFirstDerivative( Points[ i ].Pos, Points[ i ].RightPos, Points[ next ].LeftPos,
                                                   Points[ next ].Pos, alpha );
                // Rotates the curve tangent 90 degrees counter-clockwise in the XY plane to get
                // the side normal used for extrusion; e.g. a derivative of (1,0) gives (0,1).
                Vector3 tangentNormal=new Vector3( -normal.y, normal.x, 0 );

                tangentNormal.Normalize();

                SFSplineRenderPoint rp=new SFSplineRenderPoint();

                rp.Segment=i;
                rp.Alpha=alpha;
                rp.Normal=tangentNormal;
                rp.Pos=pos;
                rp.Pos.z=0;

                RenderPoints.Add( rp );

                // A segment's last sample lands on the next control point, which is also the first
                // sample of the following segment. It is therefore left out of the fill and
                // collider outline to avoid duplicate vertices; with 4 points and 100 steps this
                // keeps 400 of 404 samples.
                if( j<steps )
                {
                    groupVertices.Add( rp );
                }
            }
        }

        if( CreateCollision || CreateOutlineCollision )
        {
            // init collider

            PolygonCollider2D col=GetComponent<PolygonCollider2D>();

            if( col==null )
            {
                col=gameObject.AddComponent<PolygonCollider2D>();
            }
            
            // Clears old paths. BuildInterval (for outline collision) and BuildPolygonCollider
            // each append one path, so this reset must come before BuildOutlines and the fill
            // collider.
            col.pathCount=0;
        }
        else
        {
            // clear collider

            PolygonCollider2D col=gameObject.GetComponent<PolygonCollider2D>();
            if( col!=null )
            {
                DestroyImmediate( col );
            }
        }

        // create mesh interval

        List<SFSplineMesh> splineMeshes=new List<SFSplineMesh>();

        // Style strips are built first, so they precede the fill in splineMeshes; the fill is
        // appended afterwards.
        BuildOutlines( RenderPoints, splineMeshes );

        Vector3[] outlineNormals=new Vector3[ 0 ];
        // The fill and collider use the thinned outline rather than every sample; the returned
        // normals are not used here.
        groupVertices=OptimizeInterval( groupVertices, out outlineNormals );

        List<Vector2> path=new List<Vector2>();

        foreach( var sp in groupVertices )
        {
            path.Add( sp.Pos );
        }

        if( Fill )
        {
            SFSplineMesh fmesh=BuildFill( path );
            splineMeshes.Add( fmesh );
        }

        if( CreateCollision )
            BuildPolygonCollider( path.ToArray() );


        // delete old objects
        foreach( GameObject o in SplineObjects )
        {
            // Children from the previous build are removed together with their meshes; the
            // sharedMesh is destroyed explicitly because destroying a GameObject does not destroy
            // the Mesh it references.
            if( o!=null )
                DestroyImmediate( o.GetComponent<MeshFilter>().sharedMesh );
            DestroyImmediate( o );
        }

        // The root's filter and renderer are also torn down, so with Fill off this object ends up
        // with no mesh components.
        var objMesh=gameObject.GetComponent<MeshFilter>();
        if( objMesh!=null )
        {
            if( objMesh.sharedMesh!=null )
                DestroyImmediate( objMesh.sharedMesh );
            DestroyImmediate( objMesh );
        }

        var renderer=gameObject.GetComponent<MeshRenderer>();
        if( renderer!=null )
            DestroyImmediate( renderer );

        // generate mesh

        _triangleCount=0;
        List<GameObject> objects=new List<GameObject>();
        foreach( SFSplineMesh mesh in splineMeshes )
        {
            MeshFilter meshFilter;
            MeshRenderer meshRenderer;

            // for style create game object
            if( mesh.Style!=-1 )
            {
                // Each styled strip gets its own child object, placed at this object's world
                // position and rotation so that its local-space vertices line up with the fill.
                GameObject go=new GameObject();
                go.transform.position=transform.position;
                go.transform.rotation=transform.rotation;

                go.transform.parent=gameObject.transform;

                meshFilter=go.AddComponent<MeshFilter>();
                meshRenderer=go.AddComponent<MeshRenderer>();

                objects.Add(go);
            }
            else
            {
                // init mesh renderer component
                meshFilter=gameObject.GetComponent<MeshFilter>();

                // The fill (Style -1) goes on this object itself. Its components were destroyed
                // above, so they are re-added here.
                if( meshFilter==null )
                {
                    meshFilter=gameObject.AddComponent<MeshFilter>();
                }
                else if( meshFilter.sharedMesh!=null )
                {
                    DestroyImmediate( meshFilter.sharedMesh );
                }

                meshRenderer=gameObject.GetComponent<MeshRenderer>();
                if( meshRenderer==null )
                {
                    meshRenderer=gameObject.AddComponent<MeshRenderer>();
                }
            }

            Mesh splineMesh=new Mesh();
            meshFilter.sharedMesh=splineMesh;

            splineMesh.subMeshCount=1;

            splineMesh.vertices=mesh.Verts.ToArray();
            splineMesh.uv=mesh.Uvs.ToArray();
            splineMesh.colors=mesh.Colors.ToArray();
            splineMesh.SetTriangles( mesh.Tris.ToArray(), 0 );
            // Sums triangles across every generated mesh for TriangleCount.
            _triangleCount+=mesh.Tris.Count/3;
            meshRenderer.materials=new[] {mesh.Material};
            if( mesh.Style==-1 )
            {
                // Lowercase "default" is rewritten to "Default" before use, and the rewrite is
                // stored back into the field.
                if (SortingLayerName.Equals("default"))
                    SortingLayerName = "Default";

                meshRenderer.sortingLayerName=SortingLayerName;
                meshRenderer.sortingOrder=SortingOrder;
            }
            else
            {
                meshRenderer.sortingLayerName=SortingLayerName;
                // Styled strips sort relative to this spline; e.g. SortingOrder 5 with a style
                // offset of 2 gives 7.
                meshRenderer.sortingOrder=SortingOrder+Styles.Styles[ mesh.Style ].SortingOrder;
            }

            splineMesh.RecalculateNormals();
            splineMesh.RecalculateBounds();
        }

        // Becomes the list the next rebuild uses to find and destroy these children.
        SplineObjects=objects.ToArray();
    }

    /// <summary>
    /// Triangulates the outline polygon into the fill mesh with SFTriangulator. Vertices stay in
    /// local space at z 0. When TransformUv is set, UVs come from world positions scaled by
    /// FillUScale and FillVScale, so the texture stays put in world space as the object moves.
    /// </summary>
    private SFSplineMesh BuildFill( List<Vector2> pathList )
    {
        SFSplineMesh mesh=new SFSplineMesh();
        Vector2[] path=pathList.ToArray();

        SFTriangulator triangulator=new SFTriangulator( path );

        // vertices
        for( int i=0; i<path.Length; i++ )
        {
            mesh.Verts.Add( new Vector3( path[ i ].x, path[ i ].y, 0 ) );
            Vector3 uv=TransformUv ? transform.TransformPoint( path[ i ] ) : (Vector3)path[ i ];
            uv.x*=FillUScale;
            uv.y*=FillVScale;
            mesh.Uvs.Add( uv );
            mesh.Colors.Add( Color.white );
        }
        int[] indices=triangulator.Triangulate();
        // triangles
        mesh.Tris=new List<int>( indices );

        mesh.Material=FillMaterial;
        // Style -1 sends the mesh to this object's own MeshFilter rather than a child, and selects
        // the plain sorting order.
        mesh.Style=-1;

        return mesh;
    }

    /// <summary>
    /// Appends the path as one more collider path; this relies on BuildMesh having added the
    /// PolygonCollider2D and reset pathCount.
    /// </summary>
    private void BuildPolygonCollider( Vector2[] path )
    {
        PolygonCollider2D col=GetComponent<PolygonCollider2D>();
        col.pathCount++;
        col.SetPath( col.pathCount-1, path );
    }


    private void BuildEdgeCollider( Vector2[] path )
    {
        var col=gameObject.GetComponent<EdgeCollider2D>();
        if( col==null )
        {
            col=gameObject.AddComponent<EdgeCollider2D>();
        }
        col.points=path;
    }

    /// <summary>
    /// For each style, splits the render points into runs of consecutive segments whose start point
    /// carries that style flag. It then builds each run's left cap, right cap and middle strip.
    /// </summary>
    private void BuildOutlines( List<SFSplineRenderPoint> renderPoints, List<SFSplineMesh> splineMeshes )
    {
        // build intervals
        for( int i=0; i<Styles.Styles.Length; i++ )
        {
            var style=Styles.Styles[ i ];

            List<List<SFSplineRenderPoint>> intervals=new List<List<SFSplineRenderPoint>>();
            List<SFSplineRenderPoint> interval=new List<SFSplineRenderPoint>();

            int currentSegment=-1;
            for( int j=0; j<renderPoints.Count; j++ )
            {
                // one segment contains many render points
                // for click style we must find all spline render point that are
                // under this segment and create from it interval

                SFSplineRenderPoint p=renderPoints[ j ];

                // The flag belongs to the segment's start point, so a point's flag controls the
                // segment from it to the next point.
                bool select=Points[ p.Segment ].GetStyle( i );
                if( select )
                {
                    // When a run continues into a new segment, that segment's first sample is
                    // skipped because it duplicates the previous segment's last sample.
                    // currentSegment is updated just after, so the segment's remaining samples are
                    // added.
                    if( currentSegment==p.Segment || currentSegment==-1 )
                    {
                        interval.Add( p );
                    }
                }

                currentSegment=p.Segment;

                // A run closes at the first unflagged sample or at the very last sample. Runs
                // never wrap from the last segment back to the first, so a fully flagged loop
                // yields one run starting at segment 0.
                if( !select || j==renderPoints.Count-1 )
                {
                    if( interval.Count>0 )
                    {
                        intervals.Add( interval );
                        interval=new List<SFSplineRenderPoint>();
                    }

                    currentSegment=-1;
                }
            }

            // make mesh from intervals

            for( int j=0; j<intervals.Count; j++ )
            {
                Vector3[] smoothNormals=new Vector3[ 0 ];

                // left

                if( style.LeftMaterial!=null )
                {
                    // CutPiece removes the first LeftLength of curve from the run in place, so the
                    // middle strip built later begins where the left cap ends.
                    List<SFSplineRenderPoint> left=CutPiece( intervals[ j ], style.LeftLength );
                    left=OptimizeInterval( left, out smoothNormals );
                    SFSplineMesh leftMesh=BuildInterval( i, 0, left, null );
                    if( leftMesh!=null )
                        splineMeshes.Add( leftMesh );
                }

                // right

                if( style.RightMaterial!=null )
                {
                    // Reversing lets CutPiece cut from the run's end. The run is then reversed
                    // back and the piece restored to forward order, leaving the run shortened at
                    // its end.
                    intervals[ j ].Reverse();
                    List<SFSplineRenderPoint> right=CutPiece( intervals[ j ], style.RightLength );
                    intervals[ j ].Reverse();
                    right.Reverse();
                    right=OptimizeInterval( right, out smoothNormals );
                    SFSplineMesh rightMesh=BuildInterval( i, 2, right, null );
                    if( rightMesh!=null )
                        splineMeshes.Add( rightMesh );
                }

                // mid
                List<SFSplineRenderPoint> interval1=OptimizeInterval( intervals[ j ], out smoothNormals );
                // Only the middle strip receives the thinned normals; the caps pass null and use
                // each point's own normal.
                SFSplineMesh middleMesh=BuildInterval( i, 1, interval1, smoothNormals );
                if( middleMesh!=null )
                    splineMeshes.Add( middleMesh );
            }
        }
    }

    /// <summary>
    /// Extrudes the style's cross-section profile along a run: each profile point becomes a vertex
    /// at every run point, and consecutive rings are joined with quads. Type 0, 1 or 2 selects the
    /// left cap, middle or right cap material and U mapping. Returns null when there are no
    /// triangles, i.e. the run has fewer than two points.
    /// </summary>
    private SFSplineMesh BuildInterval( int styleIndex, int type, List<SFSplineRenderPoint> interval,
                                        Vector3[] smoothNormals )
    {
        SFSplineMesh mesh=new SFSplineMesh();

        SFSplineStyle style=Styles.Styles[ styleIndex ];
        float uPosition=0;
        SFSplineRenderPoint previousPoint=null;

        float fullInterval=0.0f;
        // Total polyline length of the run, used to spread cap U from 0 to 1.
        for( int i=0; i<interval.Count-1; i++ )
        {
            fullInterval+=( interval[ i+1 ].Pos-interval[ i ].Pos ).magnitude;
        }

        float currentInterval=0.0f;

        List<Vector2> endPath=new List<Vector2>();
        List<Vector2> startPath=new List<Vector2>();

        for( int i=0; i<interval.Count; i++ )
        {
            // vertices & uv

            SFSplineRenderPoint rp=interval[ i ];

            // Scale, offset and U factor are each interpolated by the sample's alpha, from the
            // segment's start point's per-style value to the next point's; e.g. scales 1 and 3 at
            // alpha 0.25 give 1.5.
            float scale=Points[ rp.Segment ].GetScale( styleIndex );
            float scaleNext=Points[ GetNext( rp.Segment ) ].GetScale( styleIndex );
            float rpscale=Mathf.Lerp( scale, scaleNext, rp.Alpha );

            float offset=Points[ rp.Segment ].GetOffset( styleIndex );
            float offsetNext=Points[ GetNext( rp.Segment ) ].GetOffset( styleIndex );
            float rpoffset=Mathf.Lerp( offset, offsetNext, rp.Alpha );

            float uoffset=Points[ rp.Segment ].GetUOffset( styleIndex );
            float uoffsetNext=Points[ GetNext( rp.Segment ) ].GetUOffset( styleIndex );
            float uroffset=Mathf.Lerp( uoffset, uoffsetNext, rp.Alpha );

            if( previousPoint!=null )
            {
                float cd=( rp.Pos-previousPoint.Pos ).magnitude;

                // Middle U advances with distance times UScale times the interpolated U factor;
                // e.g. a step of 0.5 with UScale 2 and factor 1 adds 1.
                uPosition+=cd*style.UScale*uroffset;

                currentInterval+=cd;
            }

            float totalVPosition=0;

            // Length of the profile polyline, the divisor that maps V from VOffset at the first
            // profile point to VOffset+1 at the last.
            for( int m=0; m<style.Points.Length-1; m++ )
            {
                totalVPosition+=( style.Points[ m+1 ]-style.Points[ m ] ).magnitude;
            }

            float currentVInterval=0;

            for( int j=0; j<style.Points.Length; j++ )
            {
                // add vertices
                Vector3 normal=smoothNormals==null ? rp.Normal : smoothNormals[ i ];

                Vector3 styleNormal=style.Points[ j ];

                // The profile's y is pushed along the normal, scaled and shifted by the
                // interpolated offset, while its x and z are added as fixed offsets. With the
                // default profile (0,0,0),(0,0.2,0), scale 1 and offset 0, the ring is pos and
                // pos+0.2*normal.
                mesh.Verts.Add( rp.Pos+normal*( styleNormal.y*rpscale+rpoffset )+
                                new Vector3( styleNormal.x, 0, styleNormal.z ) );

                // outside outline vertices

                if( j==0 )
                {
                    // The first and last vertex of each ring trace the strip's two edges, kept for
                    // the outline collider.
                    startPath.Add( mesh.Verts[ mesh.Verts.Count-1 ] );
                }
                else if( j==style.Points.Length-1 )
                {
                    endPath.Add( mesh.Verts[ mesh.Verts.Count-1 ] );
                }

                // Middle strips add the normal offset to U. Caps instead use the fraction of run
                // length reached (0.5 halfway), plus that side's U offset.
                float localU=uPosition+rpoffset;

                if( type==0 || type==2 )
                {
                    localU=currentInterval/fullInterval;
                }

                if( type==0 )
                {
                    localU+=style.LeftUOffset;
                }
                else if( type==2 )
                {
                    localU+=style.RightUOffset;
                }

                mesh.Uvs.Add( new Vector2( localU, 0+style.VOffset+currentVInterval/totalVPosition ) );

                if( j!=style.Points.Length-1 )
                {
                    currentVInterval+=( style.Points[ j+1 ]-style.Points[ j ] ).magnitude;
                }

                mesh.Colors.Add( Color.white );
            }

            // add triangles

            if( previousPoint!=null )
            {
                // Index of the previous ring's first vertex, since each of the two newest rings
                // holds one vertex per profile point. With a 2-point profile at the second run
                // point this is 0, giving triangles (0,1,3) and (3,2,0).
                int index=mesh.Verts.Count-style.Points.Length*2;
                for( int j=0; j<style.Points.Length-1; j++ )
                {
                    mesh.Tris.Add( index+j );
                    mesh.Tris.Add( index+1+j );
                    mesh.Tris.Add( index+style.Points.Length+1+j );

                    mesh.Tris.Add( index+style.Points.Length+1+j );
                    mesh.Tris.Add( index+style.Points.Length+j );
                    mesh.Tris.Add( index+j );
                }
            }

            previousPoint=rp;
        }

        // collider

        if( CreateOutlineCollision )
        {
            PolygonCollider2D col2=gameObject.GetComponent<PolygonCollider2D>();

            // Following one edge forward and the other backward forms a single closed loop around
            // the strip for the collider path. This uses the collider BuildMesh created when
            // CreateOutlineCollision is set.
            startPath.Reverse();
            foreach( Vector2 p in startPath )
            {
                endPath.Add( p );
            }

            col2.pathCount++;
            col2.SetPath( col2.pathCount-1, endPath.ToArray() );
        }

        if( mesh.Tris.Count==0 )
        {
            return null;
        }

        if( type==0 )
        {
            mesh.Material=style.LeftMaterial;
        }
        else if( type==1 )
        {
            mesh.Material=style.MidMaterial;
        }
        else if( type==2 )
        {
            mesh.Material=style.RightMaterial;
        }

        // return

        mesh.Style=styleIndex;

        return mesh;
    }

    /// <summary>
    /// Thins a run in two passes and returns the kept points with a matching normal array. The
    /// first pass drops interior points closer than 0.2 to the last kept point. The second drops
    /// interior points whose normal has a dot product above 0.9999 with the last kept normal, about
    /// 0.8 degrees of turn. Both passes keep the first and last points and any point whose segment
    /// differs from the last kept point's.
    /// </summary>
    private List<SFSplineRenderPoint> OptimizeInterval( List<SFSplineRenderPoint> intervalHigh,
                                                        out Vector3[] smoothNormalsResult )
    {
        List<SFSplineRenderPoint> interval=new List<SFSplineRenderPoint>();
        SFSplineRenderPoint previousPoint=null;
        for( int i=0; i<intervalHigh.Count; i++ )
        {
            if( i!=0 && i!=intervalHigh.Count-1 )
            {
                float distance=( intervalHigh[ i ].Pos-previousPoint.Pos ).magnitude;
                if( distance<0.2f && intervalHigh[ i ].Segment==previousPoint.Segment )
                {
                    continue;
                }
            }

            previousPoint=intervalHigh[ i ];
            interval.Add( intervalHigh[ i ] );
        }

        // normals

        Vector3[] finalNormals=new Vector3[ interval.Count ];

        for( int i=0; i<interval.Count; i++ )
        {
            finalNormals[ i ]=interval[ i ].Normal;
        }

        // optimize by angle

        List<SFSplineRenderPoint> optimized=new List<SFSplineRenderPoint>();
        List<Vector3> optNormals=new List<Vector3>();

        previousPoint=null;
        Vector3 normal=Vector3.zero;
        for( int i=0; i<interval.Count; i++ )
        {
            if( i!=0 && i!=interval.Count-1 )
            {
                float dot=Vector3.Dot( normal, finalNormals[ i ] );
                if( dot>0.9999f && interval[ i ].Segment==previousPoint.Segment )
                {
                    continue;
                }
            }

            previousPoint=interval[ i ];
            normal=finalNormals[ i ];
            optimized.Add( interval[ i ] );
            optNormals.Add( finalNormals[ i ] );
        }

        interval=optimized;
        smoothNormalsResult=optNormals.ToArray();

        return interval;
    }

    /// <summary>
    /// Splits off the leading part of a run that is length long along the polyline, returns it, and
    /// trims the run in place. For points at x 0, 0.6, 1.2, 1.8 and length 1, the cut falls 0.4/0.6
    /// of the way from 0.6 to 1.2. That gives a piece of 0, 0.6, 1.0 and a run of 1.0, 1.2, 1.8.
    /// </summary>
    private List<SFSplineRenderPoint> CutPiece( List<SFSplineRenderPoint> interval, float length )
    {
        List<SFSplineRenderPoint> left=new List<SFSplineRenderPoint>();
        float sum=0.0f;

        int i=0;

        for(
            i=0;
            i<interval.Count-1;
            i++ )
        {
            left.Add( interval[ i ] );

            int nextIndex=i+1;

            Vector3 ld=interval[ nextIndex ].Pos-interval[ i ].Pos;

            float csum=sum+ld.magnitude;

            if( csum>length )
            {
                float llength=( length-sum )/( csum-sum );

                SFSplineRenderPoint crp=SFSplineRenderPoint.Lerp( interval[ i ], interval[ nextIndex ], llength );
                left.Add( crp );
                break;
            }

            sum=csum;
        }

        // Removes the points now owned by the piece and puts the cut point back at the front, so
        // the cap and the remainder share that vertex. If the run is shorter than length, no cut
        // happens: the piece holds every point but the last, and the run keeps only the
        // second-to-last point.
        for( int j=0; j<=i; j++ )
        {
            interval.RemoveAt( 0 );
        }

        if( left.Count>0 )
            interval.Insert( 0, left.Last() );

        return left;
    }

    /// <summary>
    /// Cubic Bézier point with t clamped to 0..1, giving p0 at 0 and p3 at 1, with p1 and p2 acting
    /// as the handles.
    /// </summary>
    public static Vector3 GetPoint( Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t )
    {
        t=Mathf.Clamp01( t );
        float OneMinusT=1f-t;
        Vector3 ret=OneMinusT*OneMinusT*OneMinusT*
                    p0+3f*OneMinusT*OneMinusT*t*
                    p1+3f*OneMinusT*t*t*
                    p2+t*t*t*p3;
        return ret;
    }

    /// <summary>
    /// Derivative of the same curve, used as the tangent; at t 0 it equals 3*(p1-p0).
    /// </summary>
    public static Vector3 GetFirstDerivative( Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t )
    {
        t=Mathf.Clamp01( t );
        float OneMinusT=1f-t;
        return
            3f*OneMinusT*OneMinusT*( p1-p0 )+
            6f*OneMinusT*t*( p2-p1 )+
            3f*t*t*( p3-p2 );
    }

    /// <summary>
    /// Neighbours wrap around the closed loop; with 4 points, GetPrev(0) is 3 and GetNext(3) is 0.
    /// </summary>
    public int GetPrev( int index )
    {
        return index==0 ? Points.Length-1 : index-1;
    }

    public int GetNext( int index )
    {
        return index==Points.Length-1 ? 0 : index+1;
    }

    /// <summary>
    /// Adds a smooth point after splineIndex, on the segment from that point to the next. Its
    /// handles reach 20% of the way toward each neighbour, and it copies the preceding point's
    /// style flags.
    /// </summary>
    public void InsertPoint( int splineIndex, Vector3 localPos, EPointType pointType )
    {
        List<SFSplinePoint> points=new List<SFSplinePoint>( Points );
        Vector3 left=( Points[ splineIndex ].Pos-localPos )*0.2f;
        Vector3 right=( Points[ GetNext( splineIndex ) ].Pos-localPos )*0.2f;
        SFSplinePoint point=new SFSplinePoint( localPos, left, right, false );
        point.PointType=pointType;
        points.Insert( splineIndex+1, point );
        Points=points.ToArray();
        // Cloned so later edits to one point's flags do not show up in the other.
        point.Styles=(bool[])Points[ splineIndex ].Styles.Clone();
    }

    public void RemovePoint( int pointIndex )
    {
        List<SFSplinePoint> points=new List<SFSplinePoint>( Points );
        points.RemoveAt( pointIndex );
        Points=points.ToArray();
    }

    /// <summary>
    /// Corner points get handles pointing 30% of the way to each neighbour, while tangent points
    /// get handles forced to be opposite and equal in length. Other point types are left unchanged.
    /// </summary>
    public void UpdateCorners()
    {
        for( int i=0; i<Points.Length; i++ )
        {
            if( Points[ i ].PointType==EPointType.Corner )
            { 
                var next=Points[ GetNext( i ) ];
                var prev=Points[ GetPrev( i ) ];

                Points[ i ].RightPos=Points[ i ].Pos+(next.Pos-Points[i].Pos)*0.3f;
                Points[ i ].LeftPos=Points[ i ].Pos+(prev.Pos-Points[i].Pos)*0.3f;
            }
            else if( Points[ i ].PointType==EPointType.Tangent )
            {
                Vector3 left=Points[ i ].LeftPos-Points[ i ].Pos;
                Vector3 right=Points[ i ].RightPos-Points[ i ].Pos;
                // Half the difference of the two handle offsets becomes the shared direction. For
                // example, left (-1,0) and right (2,0) give (-1.5,0), so the handles become -1.5
                // and +1.5.
                Vector3 lr=left-right;
                lr*=0.5f;

                Points[ i ].LeftPos=Points[ i ].Pos+lr;
                Points[ i ].RightPos=Points[ i ].Pos-lr;
            }
        }
    }

    /// <summary>
    /// Grows Outlines on demand and fills empty slots, so any non-negative index returns an
    /// outline.
    /// </summary>
    public SFSplineOutline GetOutline( int outlineIndex )
    {
        if( outlineIndex>=Outlines.Length )
            System.Array.Resize( ref Outlines, outlineIndex+1 );

        if( Outlines[ outlineIndex ]==null )
            Outlines[ outlineIndex ]=new SFSplineOutline();

        return Outlines[ outlineIndex ];
    }

    /// <summary>
    /// Merges interval into the outline. Each existing interval that Union reports as overlapping
    /// is dropped, having been folded into interval, which Union widens in place. The others are
    /// kept, and interval is appended last.
    /// </summary>
    public void AddInterval( int outlineIndex, SFSplineInterval interval )
    {
        var outline=GetOutline( outlineIndex );

        List<SFSplineInterval> newIntervals=new List<SFSplineInterval>();

        for( int i=0; i<outline.Intervals.Length; i++ )
        {
            if( !Union( outline.Intervals[ i ], interval ) )
            {
                newIntervals.Add( outline.Intervals[ i ] );
            }
        }

        newIntervals.Add( interval );
        outline.Intervals=newIntervals.ToArray();

        SFDebug.Log( "intervals = "+outline.Intervals.Length );
    }

    /// <summary>
    /// Returns false when the intervals are disjoint; otherwise it widens i2 in place to cover both
    /// and returns true. Positions compare by point index, then by amount. An interval ending
    /// exactly where the other starts counts as overlapping.
    /// </summary>
    private bool Union( SFSplineInterval i1, SFSplineInterval i2 )
    {
        if( ComparePoints( i2.StartPoint, i2.StartAmount, i1.StartPoint, i1.StartAmount ) )
        {
            if( ComparePoints( i2.EndPoint, i2.EndAmount, i1.EndPoint, i1.EndAmount ) && !ComparePoints( i2.EndPoint, i2.EndAmount, i1.StartPoint, i1.StartAmount ) )
            {
                i2.EndPoint=i1.EndPoint;
                i2.EndAmount=i1.EndAmount;
                return true;
            }

            if( ComparePoints( i2.EndPoint, i2.EndAmount, i1.StartPoint, i1.StartAmount ) )
            {
                return false;
            }

            return true;
        }

        // if 2

        if( ComparePoints( i1.EndPoint, i1.EndAmount, i2.StartPoint, i2.StartAmount ) )
        {
            return false;
        }

        if( ComparePoints( i2.EndPoint, i2.EndAmount, i1.EndPoint, i1.EndAmount ) )
        {
            i2.StartPoint=i1.StartPoint;
            i2.StartAmount=i1.StartAmount;
            i2.EndPoint=i1.EndPoint;
            i2.EndAmount=i1.EndAmount;
            return true;
        }

        i2.StartPoint=i1.StartPoint;
        i2.StartAmount=i1.StartAmount;
        return true;
    }

    /// <summary>
    /// Strict lexicographic less-than on (point index, amount); e.g. (2, 0.9) precedes (3, 0.1),
    /// and equal positions return false.
    /// </summary>
    public bool ComparePoints( int p1, float a1, int p2, float a2 )
    {
        if( p1<p2 )
        {
            return true;
        }
        if( p2<p1 )
        {
            return false;
        }
        if( a1<a2 )
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Samples the segment at t steps of 1/40 from 0 and returns the t whose point lies nearest
    /// worldPos. Here bestDistance holds that t and position holds the distance.
    /// </summary>
    public static float FindClosestPos( Vector3 worldPos, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3 )
    {
        float bestDistance=-1;
        float position=0;

        for( float i=0.0f; i<=1.0f; i+=1.0f/40.0f )
        {
            Vector3 point=GetPoint( p0, p1, p2, p3, i );

            Vector3 length=point-worldPos;

            if( bestDistance==-1 || length.magnitude<position )
            {
                bestDistance=i;
                position=length.magnitude;
            }
        }

        return bestDistance;
    }

    /// <summary>
    /// Flags every segment with the style, then rebuilds.
    /// </summary>
    public void FillStyle( int style )
    {
        for( int i=0; i<Points.Length; i++ )
        {
            Points[ i ].SetStyle( style, true );
        }

        BuildMesh();
    }

    /// <summary>
    /// Flags only segments whose world-space chord is more horizontal (horz) or more vertical
    /// (otherwise); e.g. a chord of (3,1) counts as horizontal. Chords at exactly 45 degrees get
    /// neither flag, and existing flags are never cleared here.
    /// </summary>
    public void FillStyleDirectional( int style, bool horz )
    {
        for( int i=0; i<Points.Length; i++ )
        {
            int next=i==Points.Length-1 ? 0 : i+1;

            Vector3 a=transform.TransformPoint( Points[ i ].Pos );
            Vector3 b=transform.TransformPoint( Points[ next ].Pos );
            Vector3 ab=b-a;

            if( horz )
            {
                if( Mathf.Abs( ab.x )>Mathf.Abs( ab.y ) )
                    Points[ i ].SetStyle( style, true );
            }
            else
            {
                if( Mathf.Abs( ab.y )>Mathf.Abs( ab.x ) )
                    Points[ i ].SetStyle( style, true );
            }
        }

        BuildMesh();
    }

    /// <summary>
    /// Clears the style from every segment, then rebuilds.
    /// </summary>
    public void ClearStyle( int style )
    {
        for( int i=0; i<Points.Length; i++ )
        {
            Points[ i ].SetStyle( style, false );
        }

        BuildMesh();
    }

    /// <summary>
    /// Moves the pivot to the centre of the anchor points' bounding box, ignoring handles: the
    /// points shift by -center and the transform by +center. Handles follow because SFSplinePoint
    /// stores them relative to Pos, and since it is a class, the foreach edits the stored points.
    /// </summary>
    public void CenterPivot()
    {
        Bounds b=new Bounds( Points[ 0 ].Pos, Vector3.zero );
        foreach( var p in Points )
        {
            b.Encapsulate( p.Pos );
        }
        Vector3 center=b.center;

        foreach( var p in Points )
        {
            p.Pos-=center;
        }

        transform.position+=center;

        BuildMesh();
    }

    /// <summary>
    /// Default shape is a 3-by-3 square of four corner points, which UpdateCorners reshapes on the
    /// first build.
    /// </summary>
    [HideInInspector] public SFSplinePoint[] Points=new[]
                                  {
                                      new SFSplinePoint( new Vector3( 0.0f, 3.0f, 0.0f ), new Vector3( -1, 0, 0 ),
                                                         new Vector3( 1, 0, 0 ), true ),
                                      new SFSplinePoint( new Vector3( 3.0f, 3.0f, 0.0f ), new Vector3( -1, 0, 0 ),
                                                         new Vector3( 1, 0, 0 ), true ),
                                      new SFSplinePoint( new Vector3( 3.0f, 0.0f, 0.0f ), new Vector3( -1, 0, 0 ),
                                                         new Vector3( 1, 0, 0 ), true ),
                                      new SFSplinePoint( new Vector3( 0.0f, 0.0f, 0.0f ), new Vector3( -1, 0, 0 ),
                                                         new Vector3( 1, 0, 0 ), true ),
                                  };

    public SFSplineStyles Styles;

    public bool CreateCollision=true;
    public bool CreateOutlineCollision;
    public bool Fill=true;
    public Material FillMaterial;
    public float FillUScale=1.0f;
    public float FillVScale=1.0f;

    public int SortingOrder;
    public string SortingLayerName="Default";

    /// <summary>
    /// Parameter step within each segment; BuildMesh takes (int)(1/Step) steps per segment, so
    /// smaller values give denser curves.
    /// </summary>
    public float Step=0.01f;
    public float OptimizeAngle=0.999f;
    public float OptimizeDistance=0.1f;
    public float RelaxCount=80;

    /// <summary>
    /// Intervals edited through GetOutline and AddInterval; BuildMesh does not read them.
    /// </summary>
    public SFSplineOutline[] Outlines=new SFSplineOutline[ 0 ];

    /// <summary>
    /// Every sample from the last BuildMesh, including the end samples of each segment.
    /// </summary>
    public List<SFSplineRenderPoint> RenderPoints=new List<SFSplineRenderPoint>();

    public bool TransformUv=true;

    /// <summary>
    /// Child objects made by the last build, destroyed at the start of the next one.
    /// </summary>
    [HideInInspector] public GameObject[] SplineObjects=new GameObject[ 0 ];

    private int _triangleCount;
    private int _vertexCount;
}
