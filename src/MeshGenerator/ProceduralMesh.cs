/*
 * Builds a Unity mesh from vertices and triangle indices gathered in code and writes it into the
 * object's MeshFilter. Callers open an edit session with BeginEditMesh and add vertices; each
 * AddVertex returns the new vertex's index. They then add triangles that use those indices, or
 * fill the indices with AutoTriangulate, and finish with EndEditMesh. EndEditMesh runs BuildMesh,
 * which copies the buffers into arrays and applies scale, the optional transform, optional noise
 * alpha and optional normal recalculation. It then derives per-vertex tangents from positions, UVs
 * and normals.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MeshGenerator
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [ExecuteInEditMode]
    public class ProceduralMesh : MonoBehaviour
    {
        /// <summary>
        /// When true, BuildMesh passes each position through the object's transform
        /// (TransformPoint) before applying scale.
        /// </summary>
        public bool                 forceLocalSpace;

        /// <summary>
        /// Serialized so the reference to the built mesh is saved with the component; BuildMesh
        /// reassigns it from the MeshFilter on each build.
        /// </summary>
        [SerializeField]
        private Mesh                mesh;
        public Material             material;

        /// <summary>
        /// True between BeginEditMesh and EndEditMesh; the AddVertex overloads refuse to add while
        /// it is false.
        /// </summary>
        private bool                isEditingMeshData = false;

        public List<Vertex>         vertexBuf;
        /// <summary>
        /// Triangle indices, three per triangle, each pointing into vertexBuf.
        /// </summary>
        private List<int>           indexBuf;

        /// <summary>
        /// A class, so changes made through a reference taken from vertexBuf change the stored
        /// entry.
        /// </summary>
        [System.Serializable]
        public class Vertex
        {
            [UnityEngine.SerializeField]
            public Vector3 position;
            [UnityEngine.SerializeField]
            public Vector3 normal;
            [UnityEngine.SerializeField]
            public Vector2 texCoord;
            [UnityEngine.SerializeField]
            public Color   color;
            [UnityEngine.SerializeField]
            public Vector4 tangent;

            /// <summary>
            /// Defaults are the origin, a normal facing +Z, UV (0,0), opaque white and a zero
            /// tangent.
            /// </summary>
            public Vertex()
            {
                position    = Vector3.zero;
                normal      = Vector3.forward;
                texCoord    = Vector2.zero;
                color       = Color.white;
                tangent     = Vector4.zero;
            }

            /// <summary>
            /// The normal is normalized here, so callers may pass any nonzero length.
            /// </summary>
            public Vertex(Vector3 position, Vector3 normal, Vector2 texcoord, Color color)
            {
                this.position   = position;
                this.normal     = normal.normalized;
                this.texCoord   = texcoord;
                this.color      = color;
                this.tangent    = Vector4.zero;
            }

            public Vertex(Vector3 position, Vector3 normal, Vector2 texcoord, Color color, Vector4 tangent)
            {
                this.position   = position;
                this.normal     = normal.normalized;
                this.texCoord   = texcoord;
                this.color      = color;
                this.tangent    = tangent;
            }
        }

        /// <summary>
        /// Chooses whether BuildMesh assigns material through renderer.material or
        /// renderer.sharedMaterial.
        /// </summary>
        public bool useInstancedMaterial = false;

        public Renderer renderer
        {
            get
            {
                return (MeshRenderer)GetComponent<MeshRenderer>();
            }
        }

        /// <summary>
        /// A second call while a session is open returns early and keeps the vertices and indices
        /// already added.
        /// </summary>
        public void BeginEditMesh()
        {
            if (isEditingMeshData)
            {
                return;
            }
            vertexBuf = new List<Vertex>();
            indexBuf  = new List<int>();

            isEditingMeshData = true;
        }

        public int AddVertex(Vector3 position)
        {
            // Passes Vector3.one as the normal, which the Vertex constructor normalizes to about
            // (0.577, 0.577, 0.577).
            return AddVertex(position, Vector3.one, Vector2.zero, Color.white) ;
        }

        public int AddVertex(Vector3 position, Color color)
        {
            return AddVertex(position, Vector3.one, Vector2.zero, color);
        }

        public int AddVertex(Vector3 position, Vector3 normal, Vector2 texcoord, Color color)
        {
            // Outside a session this logs and returns 0 without adding a vertex.
            if (!isEditingMeshData)
            {
                Debug.LogError("ProceduralMesh: Call BeginEditMesh() prior to adding vertices to avoid weird stuff from happening");
                return 0;
            }
            // This overload stores a tangent of Vector4.one, not the constructor's zero default.
            vertexBuf.Add(new Vertex(position, normal, texcoord, color, Vector4.one));
            // The returned index is the vertex's position in the list, so the third vertex added
            // returns 2.
            return vertexBuf.Count - 1;
        }

        public int AddVertex(Vector3 position, Vector3 normal, Vector2 texcoord, Color color, Vector4 tangent)
        {
            if (!isEditingMeshData)
            {
                Debug.LogError("ProceduralMesh: Call BeginEditMesh() prior to adding vertices to avoid weird stuff from happening");
                return 0;
            }
            vertexBuf.Add(new Vertex(position, normal, texcoord, color, tangent));
            return vertexBuf.Count - 1;
        }

        /// <summary>
        /// Derives UVs by projecting the position: planar uses X and Z, otherwise X and Y, or Z and
        /// Y when rotate90 is set. For position (2,1,3) with scales 0.5 and 1, planar gives (1,3),
        /// the default gives (1,1) and rotated gives (1.5,1).
        /// </summary>
        public int AddVertex(Vector3 position, Vector3 normal, float textureXScale, float textureYScale, Color color, Vector4 tangent, bool planar = false, bool rotate90 = false)
        {
            if (!isEditingMeshData)
            {
                Debug.LogError("ProceduralMesh: Call BeginEditMesh() prior to adding vertices to avoid weird stuff from happening");
                return 0;
            }

            if ( planar == false )
            {
                Vector2 texcoord;

                if ( rotate90 == true)
                    texcoord = new Vector2( position.z * textureXScale, position.y * textureYScale );
                else
                    texcoord = new Vector2( position.x * textureXScale, position.y * textureYScale );
                vertexBuf.Add(new Vertex(position, normal, texcoord, color, tangent));
            }
            else
            {
                Vector3 temp = position;
                Vector2 texcoord = new Vector2( temp.x * textureXScale, temp.z * textureYScale );

                vertexBuf.Add(new Vertex(position, normal, texcoord, color, tangent));
            }
            return vertexBuf.Count - 1 ;
        }

        public void AddTriangles(params int[] indices)
        {
            // A count not divisible by three is logged, but the indices are still appended.
            if (indices.Length % 3 != 0)
            {
                Debug.LogError("ProceduralMesh: Trying to add triangles: index array has invalid number of indices");
            }
            indexBuf.AddRange(indices);
        }

        public void AddQuad(params int[] indices)
        {
            if (indices.Length != 4)
            {
                Debug.LogError("Quad should have 4 vertices on it, stupid!");
                return;
            }

            // Splits quad a,b,c,d along the a–c diagonal into (a,b,c) and (a,c,d), so 0,1,2,3
            // becomes 0,1,2,0,2,3 and keeps the given winding.
            AddTriangles(indices[0], indices[1], indices[2], indices[0], indices[2], indices[3]);
        }

        /// <summary>
        /// Adds offset to every index so one triangle pattern can be reused for a later block of
        /// vertices; offset 4 with 0,1,2 gives 4,5,6.
        /// </summary>
        public void AddTrianglesOffset(int offset, params int[] indices)
        {
            if (indices.Length % 3 != 0)
            {
                Debug.LogError("ProceduralMesh: Trying to add triangles: index array has invalid number of indices");
            }
            for (int i = 0; i < indices.Length; ++i)
            {
                indexBuf.Add(offset + indices[i]);
            }
        }

        // Automatically create an index buffer from the vertex positions
        public void AutoTriangulate()
        {
            // Only positions are passed, and the result replaces every index added so far in this
            // session.
            Vector3[] vertPos = new Vector3[vertexBuf.Count];
            for (int i = 0; i < vertPos.Length; ++i)
            {
                vertPos[i] = vertexBuf[i].position;
            }
            indexBuf = new List<int>(MeshHelper.Triangulate(vertPos));
        }

        public void EndEditMesh()
        {
            if (!isEditingMeshData)
            {
                return;
            }
            // The flag is cleared before building, so a second EndEditMesh returns without
            // rebuilding.
            isEditingMeshData = false;
            BuildMesh();
        }

        // Set each vertex alpha from Perlin noise over its position
        public void RandomizeAlphaValues()
        {
            // Writes straight into the stored Vertex objects; when randomizeAlphas is true,
            // BuildMesh later replaces these alphas with its own noise.
            for (int i = 0; i < vertexBuf.Count; ++i)
            {
                Vertex v = vertexBuf[i];

                v.color.a = Mathf.PerlinNoise(v.position.x, v.position.y);
            }
        }

        private void BuildMesh()
        {
            MeshFilter   meshFilter   = GetComponent<MeshFilter>();
            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();

            // With no material set, the renderer keeps whatever material it already has.
            if (material)
            {
                if (useInstancedMaterial)
                {
                    meshRenderer.material = material;
                }
                else
                {
                    meshRenderer.sharedMaterial = material;
                }
            }

            // Reuses the MeshFilter's existing mesh when there is one, so the same Mesh object is
            // refilled rather than replaced.
            mesh = meshFilter.sharedMesh;

            // Create mesh
            if (null == mesh)
                mesh = new Mesh();
            // Clearing first drops the old triangles, so a vertex array of a different size does
            // not clash with stale indices.
            mesh.Clear();

            // Fill mesh with data
            Vector3[]  verts   = new Vector3[vertexBuf.Count];
            Vector3[]  normals = new Vector3[vertexBuf.Count];
            Vector2[]  texs    = new Vector2[vertexBuf.Count];
            Color[]    colors  = new Color[vertexBuf.Count];
            Vector4[]  tangent = new Vector4[vertexBuf.Count];

            for (int i = 0; i < vertexBuf.Count; i++)
            {
                if (forceLocalSpace)
                {
                    // Scale is applied component-wise after the transform, so it acts on the
                    // transformed coordinates.
                    verts[i]   = MulV3(scale, transform.TransformPoint(vertexBuf[i].position));
                }
                else
                {
                    verts[i]   = MulV3(scale, vertexBuf[i].position);
                }


                normals[i] = vertexBuf[i].normal.normalized;
                texs[i]    = vertexBuf[i].texCoord;

                colors[i]  = vertexBuf[i].color;

                if (randomizeAlphas)
                {
                    // Alpha is the product of two noise samples over the scaled positions, each
                    // roughly 0 to 1, so the result stays roughly in 0 to 1.
                    colors[i].a = Mathf.PerlinNoise(verts[i].x * 0.25f, verts[i].z * 0.125f) * Mathf.PerlinNoise(verts[i].x * 0.15f, verts[i].y * 0.5f);
                }

                tangent[i] = vertexBuf[i].tangent;
            }

            // Vertices are set before triangles because Unity checks each triangle index against
            // the current vertex count.
            mesh.vertices = verts;
            mesh.triangles = indexBuf.ToArray();

            mesh.normals = normals;
            // Recalculation overwrites the normals just assigned with ones derived from the
            // triangles.
            if (calculateNormals)
            {
                mesh.RecalculateNormals();
            }

            mesh.uv = texs;
            mesh.colors = colors;
            // This runs after uv and normals are set because it reads both back from the mesh.
            CalculateMeshTangents(mesh);

            mesh.RecalculateBounds();

            meshFilter.sharedMesh = mesh;
        }

        /// <summary>
        /// Component-wise product: (2,3,4) and (1,0.5,2) give (2,1.5,8).
        /// </summary>
        private static Vector3 MulV3(Vector3 l, Vector3 r)
        {
            l.x *= r.x;
            l.y *= r.y;
            l.z *= r.z;

            return l;
        }

        public bool         calculateNormals    = true;
        public bool         randomizeAlphas     = true;
        public Vector3      scale               = Vector3.one;

        /// <summary>
        /// For each triangle, works out how position changes along the U and V texture directions
        /// and adds these to every corner vertex. Each vertex's summed U direction is then made
        /// perpendicular to its normal, with a handedness sign stored in w.
        /// </summary>
        private static void CalculateMeshTangents( Mesh mesh )
        {
            int[]       triangles   = mesh.triangles;
            Vector3[]   vertices    = mesh.vertices;
            Vector2[]   uv          = mesh.uv;
            Vector3[]   normals     = mesh.normals;

            //variable definitions
            int triangleCount = triangles.Length;
            int vertexCount = vertices.Length;

            Vector3[] tan1 = new Vector3[vertexCount];
            Vector3[] tan2 = new Vector3[vertexCount];

            Vector4[] tangents = new Vector4[vertexCount];

            for ( long a = 0; a < triangleCount; a += 3 )
            {
                long i1 = triangles[a];
                long i2 = triangles[a+1];
                long i3 = triangles[a+2];

                Vector3 v1 = vertices[i1];
                Vector3 v2 = vertices[i2];
                Vector3 v3 = vertices[i3];

                Vector2 w1 = uv[i1];
                Vector2 w2 = uv[i2];
                Vector2 w3 = uv[i3];

                float x1 = v2.x - v1.x;
                float x2 = v3.x - v1.x;
                float y1 = v2.y - v1.y;
                float y2 = v3.y - v1.y;
                float z1 = v2.z - v1.z;
                float z2 = v3.z - v1.z;

                float s1 = w2.x - w1.x;
                float s2 = w3.x - w1.x;
                float t1 = w2.y - w1.y;
                float t2 = w3.y - w1.y;

                // Zero when the triangle's UVs are collinear or coincide; r then becomes 0, so
                // that triangle adds nothing and no division by zero occurs.
                float denom = s1 * t2 - s2 * t1;
                float r = denom == 0 ? 0.0f : 1.0f / denom;

                Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
                Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

                // The sums are not normalized, so triangles whose positions change more per UV
                // unit weigh more at shared vertices.
                tan1[i1] += sdir;
                tan1[i2] += sdir;
                tan1[i3] += sdir;

                tan2[i1] += tdir;
                tan2[i2] += tdir;
                tan2[i3] += tdir;
            }


            for (long a = 0; a < vertexCount; ++a)
            {
                Vector3 n = normals[a];
                Vector3 t = tan1[a];

                // Normalizes n and turns t into a unit vector perpendicular to it.
                Vector3.OrthoNormalize(ref n, ref t);
                tangents[a].x = t.x;
                tangents[a].y = t.y;
                tangents[a].z = t.z;
                // w is -1 when the summed V direction points against cross(n,t), which marks
                // mirrored UVs, and 1 otherwise.
                tangents[a].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0.0F) ? -1.0F : 1.0F;
            }

            mesh.tangents = tangents;
        }
    }
}
