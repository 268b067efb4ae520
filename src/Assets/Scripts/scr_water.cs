/*
 * Builds and animates a water surface mesh from NumPoints columns. Each column has a top vertex
 * whose height follows scrolling Perlin noise and a bottom vertex at -Height. CreateMesh sizes and
 * triangulates the mesh once. UpdateMeshVertices then rewrites the positions and UVs every frame
 * from arrays it reuses.
 */
using UnityEngine;
using System.Collections.Generic;

public class scr_water : MonoBehaviour
{
    public int NumPoints = 70;

    public float Width = 10;
    public float Height = 10;

    public float UScale = 1;

    public Material WaterMaterial;

    #region UNITY

    // Use this for initialization
    void Start()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
        if (_meshRenderer == null)
        {
            _meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }

        _meshFilter = GetComponent<MeshFilter>();
        if (_meshFilter == null)
        {
            _meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        _meshFilter.sharedMesh = CreateMesh();

        _meshRenderer.material = WaterMaterial;
    }

    // Update is called once per frame
    void Update()
    {
        if (_meshFilter != null)
        {
            UpdateMeshVertices(_meshFilter.sharedMesh);
        }
    }

    #endregion

    #region HELPERS

    private Mesh CreateMesh()
    {
        Mesh mesh = new Mesh();
        // Indices 0 to NumPoints-1 form the top row; index i + NumPoints sits directly below index
        // i.
        mesh.vertices = new Vector3[NumPoints * 2];

        mesh.uv = new Vector2[NumPoints * 2];

        UpdateMeshVertices(mesh);

        mesh.subMeshCount = 1; //the amount of material section this mesh has

        List<int> indicies = new List<int>();

        // Each gap between columns gets two triangles, so 70 points give 69 × 6 = 414 indices.
        for (int i = 0; i < NumPoints - 1; i++)
        {
            indicies.Add(i);
            indicies.Add(i + 1);
            indicies.Add(i + 1 + NumPoints);

            indicies.Add(i + 1 + NumPoints);
            indicies.Add(i + NumPoints);
            indicies.Add(i);
        }

        mesh.SetTriangles(indicies.ToArray(), 0);

        mesh.MarkDynamic();
        mesh.RecalculateBounds();
        return mesh;
    }

    private void UpdateMeshVertices(Mesh mesh)
    {
        // The arrays are sized on the first call and reused, so their length stays fixed after
        // that.
        if (_verts == null)
        {
            _verts = new Vector3[NumPoints * 2];
        } 
        
        if (_uvs == null)
        {
            _uvs = new Vector2[NumPoints * 2];
        }

        // NumPoints must be at least 2, or the step divides by zero.
        float step = Width / (NumPoints - 1);

        for (int i = 0; i < NumPoints; i++)
        {
            float x = i * step;
            // PerlinNoise returns about 0 to 1, so waves rise up to 0.3. The time terms drift the
            // pattern, and x / 1.5 sets the wavelength.
            float y = Mathf.PerlinNoise((x / 1.5f) - Time.time / 1.25f, 1.5f + Time.time / 1.5f) * 0.3f;

            _verts[i] = new Vector3(x, y, 0);
            // U repeats along x through UScale; V is 0 on the top row and 1 on the bottom row.
            _uvs[i] = new Vector2(x * UScale, 0);

            _verts[i + NumPoints] = new Vector3(x, -Height, 0);
            _uvs[i + NumPoints] = new Vector2(x * UScale, 1);
        }

        mesh.vertices = _verts;
        mesh.uv = _uvs;
    }

    #endregion

    #region VARS

    private MeshFilter _meshFilter;
    private MeshRenderer _meshRenderer;

    private Vector3[] _verts;
    private Vector2[] _uvs;

    #endregion
}
