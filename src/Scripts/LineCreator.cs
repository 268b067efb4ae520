/*
 * Builds a flat ribbon mesh through a list of points, each with its own color and width, on this
 * object's MeshFilter. UpdateMesh must be called explicitly. It rebuilds triangles, UVs and the
 * material only when the mesh is new or the point count changed, and otherwise rewrites only
 * vertex positions and colors.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One ribbon sample; Width is the full ribbon width at Pos.
/// </summary>
[System.Serializable]
public class SFLinePoint
{
    /// <summary>
    /// Position
    /// </summary>
    public Vector3 Pos;

    /// <summary>
    /// Color
    /// </summary>
    public Color Color = Color.white;

    /// <summary>
    /// Width
    /// </summary>
    public float Width = 0.1f;
}

/// <summary>
/// Owns the mesh on its MeshFilter; VScale multiplies the path length written into the V texture
/// coordinate.
/// </summary>
public class SFLineCreator : MonoBehaviour
{
    /// <summary>
    /// Points
    /// </summary>
    public SFLinePoint[] Points = new SFLinePoint[0];

    /// <summary>
    /// Line material
    /// </summary>
    public Material LineMaterial = null;

    /// <summary>
    /// V scale
    /// </summary>
    public float VScale = 1;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    //  Updates mesh
    public void UpdateMesh()
    {
        //  Mesh filter
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        //  Mesh
        bool init = false;
        // Reuses the existing sharedMesh so repeated calls edit one mesh in place; MarkDynamic
        // suits frequent vertex updates.
        Mesh mesh = meshFilter.sharedMesh;
        if (mesh == null)
        {
            mesh = new Mesh();
            meshFilter.sharedMesh = mesh;
            init = true;

            mesh.MarkDynamic(); 
        }
        else if (mesh.vertexCount != Points.Length * 2)
        {
            //  the number of points changed: triangles and uvs are made anew
            mesh.Clear();
            init = true;
        }

        //  Create
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<Color> colors = new List<Color>();
        List<int> tris = new List<int>();

        float vDelta = 0;
        Vector3 tangDir = Vector3.zero;
        // Each point adds two vertices, at index 2i and 2i + 1, on either side of the path.
        for (int i = 0; i < Points.Length; ++i)
        {
            if (init)
            {
                uvs.Add(new Vector2(0, vDelta * VScale));
                uvs.Add(new Vector2(1, vDelta * VScale));
            }

            // The offset direction averages the previous segment's normal with the next one's. The
            // first point therefore uses only the next normal and the last point only the previous
            // one.
            Vector3 normDir = tangDir;

            if (i < Points.Length - 1)
            {
                // Only x and y are used, so the ribbon widens within the XY plane.
                Vector2 dir = Points[i + 1].Pos - Points[i].Pos;
                float mag = dir.magnitude;
                dir.Normalize();

                vDelta += mag;

                // Left-hand perpendicular, so a direction of (1, 0) gives a normal of (0, 1).
                Vector3 norm = new Vector3(-dir.y, dir.x, 0);
                normDir += norm;
                normDir.Normalize();
                tangDir = norm;

                // Two triangles span the quad between vertices 2i, 2i + 1, 2i + 2 and 2i + 3.
                tris.Add(i * 2);
                tris.Add(i * 2 + 1);
                tris.Add(i * 2 + 3);

                tris.Add(i * 2);
                tris.Add(i * 2 + 3);
                tris.Add(i * 2 + 2);
            }

            // With width 0.1 and normal (0, 1), the two vertices sit at Pos - (0, 0.05) and Pos +
            // (0, 0.05).
            vertices.Add(Points[i].Pos - normDir * Points[i].Width * 0.5f);
            vertices.Add(Points[i].Pos + normDir * Points[i].Width * 0.5f);
            colors.Add(Points[i].Color);
            colors.Add(Points[i].Color);
        }

        // Vertices are assigned before triangles because Unity checks triangle indices against the
        // current vertex count.
        mesh.vertices = vertices.ToArray();
        mesh.colors = colors.ToArray();

        // UVs, material, triangles, normals and bounds are written only in this branch. Moving
        // points without changing their count keeps the earlier V coordinates.
        if (init)
        {
            mesh.uv = uvs.ToArray();

            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }
            meshRenderer.sharedMaterial = LineMaterial;
            mesh.subMeshCount = 1;
            mesh.triangles = tris.ToArray();

            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }
    }
}
