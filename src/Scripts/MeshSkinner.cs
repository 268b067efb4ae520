/*
 * Turns a mesh shown by a MeshFilter and MeshRenderer into a SkinnedMeshRenderer driven by the
 * Bones transforms; the work happens when ApplySkin is called. The source mesh is copied into a
 * new Mesh and the original destroyed. Each vertex is then weighted to nearby bones by its XY
 * distance against a per-bone radius. Bind poses come from the bones' current placement, so the
 * mesh keeps its present shape when first skinned.
 */
using System.Collections.Generic;
using QuariLor;
using UnityEngine;
using Assets.Common.Source;

public class SFMeshSkinner : MonoBehaviour
{

    /// <summary>
    /// Bones in skinned mesh
    /// </summary>
    public Transform[] Bones;

    /// <summary>
    /// Bone influences
    /// </summary>
    public float[] BoneInfluences = null;

    /// <summary>
    /// Bone falloff
    /// </summary>
    public float Falloff = 0.5f;

    /// <summary>
    /// Skeleton root transform
    /// </summary>
    public Transform RootBone = null;


    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    //  Apply skin	
    public void ApplySkin()
    {
        //  Try to find the existing mesh renderer	and static mesh then delete them if real one was found

        MeshRenderer renderer = gameObject.GetComponent<MeshRenderer>();
        // Removes the static renderer and filter first; the filter's mesh is kept as the source.
        if (renderer != null)
        {
            DestroyImmediate(renderer);
        }

        Mesh mesh = null;
        MeshFilter staticMesh = gameObject.GetComponent<MeshFilter>();
        if (staticMesh != null)
        {
            mesh = staticMesh.sharedMesh;
            DestroyImmediate(staticMesh);
        }


        //  Get or create skinned mesh

        SkinnedMeshRenderer skinnedMesh = GetComponent<SkinnedMeshRenderer>();
        if (skinnedMesh == null)
        {
            skinnedMesh = gameObject.AddComponent<SkinnedMeshRenderer>();
        }
        else
        {
            // If a SkinnedMeshRenderer already exists, its mesh is used as the source instead, so
            // ApplySkin can be run again.
            mesh = skinnedMesh.sharedMesh;
        }

        // Without a source mesh the renderer and filter are already gone and nothing more happens.
        if (mesh == null)
        {
            return;
        }

        //  Create mesh copy
        Mesh copy = new Mesh();
        // Copies geometry, UVs, normals, submesh triangles and colors into a fresh mesh before the
        // source is destroyed.
        copy.vertices = mesh.vertices;
        copy.uv = mesh.uv;
        copy.normals = mesh.normals;
        copy.subMeshCount = mesh.subMeshCount;
        for (int i = 0; i < mesh.subMeshCount; ++i)
        {
            copy.SetTriangles(mesh.GetTriangles(i), i);
        }
        copy.colors = mesh.colors;
        DestroyImmediate(mesh);
        mesh = copy;

        //  Assign mesh to the skinned mesh
        skinnedMesh.sharedMesh = mesh;

        //  Calculate bone influences
        //  Bone weights
        //  Calculate influences for every vertex
        SFDebug.Log("bone weights count=" + mesh.boneWeights.Length);

        BoneWeight[] boneWeights = new BoneWeight[mesh.vertexCount];
        for (int i = 0; i < boneWeights.Length; ++i)
        {
            Vector3 vert = mesh.vertices[i];
            // Distances are measured in world space between this vertex and each bone position.
            Vector3 pos = transform.TransformPoint(vert);

            //  Calculate this vert influences
            List<SFPair<float, int>> weights = new List<SFPair<float, int>>();
            for (int j = 0; j < Bones.Length; ++j)
            {
                // Bone radius: the larger 2D collider extent, else a 3D collider's x extent, else
                // 0.5. A BoneInfluences entry at the same index overrides all of these.
                float maxDistance = 0.5f;
                Collider2D collider = Bones[j].gameObject.GetComponent<Collider2D>();
                if (collider != null)
                    maxDistance = Mathf.Max(collider.bounds.extents.x, collider.bounds.extents.y);
                else
                {
                    Collider colliderNP = Bones[j].gameObject.GetComponent<Collider>();
                    if (colliderNP != null)
                    {
                        maxDistance = colliderNP.bounds.extents.x;
                    }
                }

                if (BoneInfluences != null && j < BoneInfluences.Length)
                    maxDistance = BoneInfluences[j];

                Vector3 delta = Bones[j].position - pos;
                // Depth is ignored, so only XY distance counts.
                delta.z = 0;
                float dist = delta.magnitude;

                // The weight falls off quadratically. For radius 1, a distance of 0.5 gives 1 -
                // 0.25 = 0.75, and any distance at or beyond the radius gives 0, which is
                // discarded.
                float w = 1 - Mathf.Pow(Mathf.Clamp(dist / maxDistance, 0, 1), 2);
                if (w > 0)
                {
                    weights.Add(new SFPair<float, int>(w, j));
                }
            }

            //  Sort weights
            weights.Sort(new SFComparerFloatInt());
            // After sorting and reversing, at most the first four entries are used, since a
            // BoneWeight holds four bones.
            weights.Reverse();

            //  Normalize weights and assign
            float total = 0;
            // Kept weights are divided by their sum so they add to 1. Raw weights 0.6 and 0.2
            // become 0.75 and 0.25.
            for (int j = 0; j < 4; ++j)
            {
                if (j >= weights.Count)
                    break;
                total += weights[j].First;
            }

            // A vertex outside every bone's radius keeps the default BoneWeight with all weights
            // zero.
            for (int j = 0; j < 4; ++j)
            {
                if (j >= weights.Count)
                    break;

                if (j == 0)
                {
                    boneWeights[i].boneIndex0 = weights[j].Second;
                    boneWeights[i].weight0 = weights[j].First / total;
                }
                else if (j == 1)
                {
                    boneWeights[i].boneIndex1 = weights[j].Second;
                    boneWeights[i].weight1 = weights[j].First / total;
                }
                else if (j == 2)
                {
                    boneWeights[i].boneIndex2 = weights[j].Second;
                    boneWeights[i].weight2 = weights[j].First / total;
                }
                else if (j == 3)
                {
                    boneWeights[i].boneIndex3 = weights[j].Second;
                    boneWeights[i].weight3 = weights[j].First / total;
                }
            }
        }

        Matrix4x4[] bindPoses = new Matrix4x4[Bones.Length];
        for (int i = 0; i < Bones.Length; ++i)
        {
            // Maps this mesh's local space into each bone's local space at the current pose; index
            // i matches the bone indices written above.
            bindPoses[i] = (Bones[i].transform.worldToLocalMatrix * transform.localToWorldMatrix);
        }

        mesh.bindposes = bindPoses;

        mesh.boneWeights = boneWeights;
        //  Recalculate bounds
        mesh.RecalculateBounds();

        // Setup skinned mesh renderer
        skinnedMesh.bones = Bones;
        skinnedMesh.sharedMesh = mesh;
        skinnedMesh.updateWhenOffscreen = true;

        SFDebug.Log("" + skinnedMesh.bones.Length);

        mesh.Optimize();
        // false keeps the mesh data readable on the CPU after upload.
        mesh.UploadMeshData(false);

    }
}
