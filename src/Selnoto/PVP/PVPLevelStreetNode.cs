/*
 * Builds procedural street geometry around a graph of street nodes placed in the scene hierarchy.
 * When play starts, the node with no active street node above it takes the biome from the
 * enclosing PVPMap and copies that biome's street, sidewalk and sidewalk border properties into
 * three static materials shared by every node. It then has itself and each active descendant build
 * meshes. Each node sorts its neighbors by direction and, for every adjacent pair, builds a street
 * strip, a thin sidewalk edge strip and a sidewalk strip along curves from GetPoint. A node with
 * one neighbor gets a rounded cap when roundEnding is set, and a node with none gets nothing,
 * while OnDrawGizmos previews the same boundary curves in the editor.
 */
namespace Selnoto.PVP {
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class PVPLevelStreetNode : MonoBehaviour
{
    /// <summary>
    /// In play mode the root node overwrites this, on itself and on every active descendant, with
    /// the PVPMap's biome, so a value set here is replaced there.
    /// </summary>
    public LevelBiome biome;
    /// <summary>
    /// Full street width; half of it is the distance from a link's centerline to the outer sidewalk
    /// boundary. With 8 and the other defaults the bands run 0 to 2.58 (street), 2.58 to 2.68
    /// (edge) and 2.68 to 4.0 (sidewalk) from the centerline.
    /// </summary>
    public float width = 8.0f;
    /// <summary>
    /// The sidewalk takes this share of the half width on the outside: it starts at
    /// width*0.5*(1-sidewalkRatio), e.g. 4*(1-0.33)=2.68.
    /// </summary>
    [Range(0, 1)]
    [Tooltip("Sidewalk width relative to the width of the street area")]
    public float sidewalkRatio = 0.33f;
    /// <summary>
    /// Taken from the street side, not from the sidewalk: the edge strip lies between
    /// width*0.5*(1-sidewalkRatio)-sidewalkEdgeWidth and width*0.5*(1-sidewalkRatio).
    /// </summary>
    [Tooltip("Sidewalk edge width in world space units")]
    public float sidewalkEdgeWidth = 0.1f;

    /// <summary>
    /// Only matters for a node with exactly one neighbor. When true, BuildMeshes builds a cap
    /// around it. When false, it builds nothing there and OnDrawGizmos draws only the sphere.
    /// </summary>
    public bool roundEnding = true;

    /// <summary>
    /// Adjacency list, linked in both directions by AddNeighbor. SortNeighbors replaces it with a
    /// new, angle-ordered list with destroyed entries removed, so index order is only angular after
    /// that has run.
    /// </summary>
    [Range(0, 1)]
    public List<PVPLevelStreetNode> neighbors;

    /// <summary>
    /// Static, so every node shares these three. Only CreateMaterials sets them, from the PVPMap.
    /// BuildMeshes assigns whatever they hold when it runs, so they must be set before any node
    /// builds.
    /// </summary>
    static Material streetMaterial;
    static Material sideWalkMaterial;
    static Material sideWalkEdgeMaterial;

    /// <summary>
    /// Makes sure the list exists, so AddNeighbor on another node can append to this one right
    /// after adding the component.
    /// </summary>
    void Awake()
    {
        if (neighbors == null)
        {
            neighbors = new List<PVPLevelStreetNode>();
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        // Generation happens only in play mode, although the class also runs in edit mode.
        if (Application.isPlaying)
        {
            // The returned array includes this component, so a length of one with this at index 0
            // means no active street node sits above. Only that root drives generation; other
            // nodes wait for it to build them.
            var nodes = GetComponentsInParent<PVPLevelStreetNode>();
            if (nodes.Length == 1 && nodes[0] == this)
            {
                Debug.Log("Found a street root node. Applying biome settings to children..");
                // A PVPMap must be on this object or an ancestor; otherwise reading biome
                // dereferences null.
                biome = GetComponentInParent<PVPMap>().biome;
                // The materials are prepared before any mesh is built, because BuildMeshes reads
                // the static fields when it assigns materials.
                CreateMaterials();
                BuildMeshes();
                // Includes this node and all active descendants at any depth, so the loop skips
                // this node to avoid building its meshes twice.
                var sNodes = GetComponentsInChildren<PVPLevelStreetNode>();
                for (var i = 0; i < sNodes.Length; i++)
                {
                    if (this != sNodes[i])
                    {
                        sNodes[i].biome = biome;
                        sNodes[i].BuildMeshes();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills numbered slots 0, 1 and 2 of each shared material from the matching unnumbered
    /// property of the biome's own material. For example, the biome street material's _Tex goes
    /// into _Tex0, _Tex1 and _Tex2. Start passes no rain, so _Wet ends up 0.
    /// </summary>
    void CreateMaterials(float rain = 0)
    {
        // The static fields point at the materials the PVPMap holds, and every node reads them.
        var level = GetComponentInParent<PVPMap>();

        streetMaterial = level.streetMaterial;
        sideWalkEdgeMaterial = level.sideWalkEdgeMaterial;
        sideWalkMaterial = level.sideWalkMaterial;

        // All three entries are the same biome, so each numbered slot gets identical values.
        var biomes = new LevelBiome[3] { biome, biome, biome };

        // Material settings
        streetMaterial.SetTexture("_Tex0", biomes[0].streetMaterial.GetTexture("_Tex"));
        streetMaterial.SetTexture("_Tex1", biomes[1].streetMaterial.GetTexture("_Tex"));
        streetMaterial.SetTexture("_Tex2", biomes[2].streetMaterial.GetTexture("_Tex"));

        streetMaterial.SetTextureScale("_Tex0", biomes[0].streetMaterial.GetTextureScale("_Tex"));
        streetMaterial.SetTextureScale("_Tex1", biomes[1].streetMaterial.GetTextureScale("_Tex"));
        streetMaterial.SetTextureScale("_Tex2", biomes[2].streetMaterial.GetTextureScale("_Tex"));

        streetMaterial.SetTexture("_Normal0", biomes[0].streetMaterial.GetTexture("_Normal"));
        streetMaterial.SetTexture("_Normal1", biomes[1].streetMaterial.GetTexture("_Normal"));
        streetMaterial.SetTexture("_Normal2", biomes[2].streetMaterial.GetTexture("_Normal"));

        streetMaterial.SetTexture("_Mask0", biomes[0].streetMaterial.GetTexture("_Mask"));
        streetMaterial.SetTexture("_Mask1", biomes[1].streetMaterial.GetTexture("_Mask"));
        streetMaterial.SetTexture("_Mask2", biomes[2].streetMaterial.GetTexture("_Mask"));

        streetMaterial.SetTextureScale("_Mask0", biomes[0].streetMaterial.GetTextureScale("_Mask"));
        streetMaterial.SetTextureScale("_Mask1", biomes[1].streetMaterial.GetTextureScale("_Mask"));
        streetMaterial.SetTextureScale("_Mask2", biomes[2].streetMaterial.GetTextureScale("_Mask"));

        streetMaterial.SetTexture("_Decal0", biomes[0].streetMaterial.GetTexture("_Decal"));
        streetMaterial.SetTexture("_Decal1", biomes[1].streetMaterial.GetTexture("_Decal"));
        streetMaterial.SetTexture("_Decal2", biomes[2].streetMaterial.GetTexture("_Decal"));

        streetMaterial.SetTextureScale("_Decal0", biomes[0].streetMaterial.GetTextureScale("_Decal"));
        streetMaterial.SetTextureScale("_Decal1", biomes[1].streetMaterial.GetTextureScale("_Decal"));
        streetMaterial.SetTextureScale("_Decal2", biomes[2].streetMaterial.GetTextureScale("_Decal"));

        streetMaterial.SetFloat("_MaskScale0", biomes[0].streetMaterial.GetFloat("_MaskScale"));
        streetMaterial.SetFloat("_MaskScale1", biomes[1].streetMaterial.GetFloat("_MaskScale"));
        streetMaterial.SetFloat("_MaskScale2", biomes[2].streetMaterial.GetFloat("_MaskScale"));

        streetMaterial.SetFloat("_Glossiness0", biomes[0].streetMaterial.GetFloat("_Glossiness"));
        streetMaterial.SetFloat("_Glossiness1", biomes[1].streetMaterial.GetFloat("_Glossiness"));
        streetMaterial.SetFloat("_Glossiness2", biomes[2].streetMaterial.GetFloat("_Glossiness"));

        streetMaterial.SetFloat("_Metallic0", biomes[0].streetMaterial.GetFloat("_Metallic"));
        streetMaterial.SetFloat("_Metallic1", biomes[1].streetMaterial.GetFloat("_Metallic"));
        streetMaterial.SetFloat("_Metallic2", biomes[2].streetMaterial.GetFloat("_Metallic"));

        streetMaterial.SetColor("_Color0", biomes[0].streetMaterial.GetColor("_Color"));
        streetMaterial.SetColor("_Color1", biomes[1].streetMaterial.GetColor("_Color"));
        streetMaterial.SetColor("_Color2", biomes[2].streetMaterial.GetColor("_Color"));

        // Sidewalk slots come from the biome's sidewalkMaterial, with the same property set as the
        // street.
        sideWalkMaterial.SetTexture("_Tex0", biomes[0].sidewalkMaterial.GetTexture("_Tex"));
        sideWalkMaterial.SetTexture("_Tex1", biomes[1].sidewalkMaterial.GetTexture("_Tex"));
        sideWalkMaterial.SetTexture("_Tex2", biomes[2].sidewalkMaterial.GetTexture("_Tex"));

        sideWalkMaterial.SetTexture("_Normal0", biomes[0].sidewalkMaterial.GetTexture("_Normal"));
        sideWalkMaterial.SetTexture("_Normal1", biomes[1].sidewalkMaterial.GetTexture("_Normal"));
        sideWalkMaterial.SetTexture("_Normal2", biomes[2].sidewalkMaterial.GetTexture("_Normal"));

        sideWalkMaterial.SetTextureScale("_Tex0", biomes[0].sidewalkMaterial.GetTextureScale("_Tex"));
        sideWalkMaterial.SetTextureScale("_Tex1", biomes[1].sidewalkMaterial.GetTextureScale("_Tex"));
        sideWalkMaterial.SetTextureScale("_Tex2", biomes[2].sidewalkMaterial.GetTextureScale("_Tex"));

        sideWalkMaterial.SetFloat("_Glossiness0", biomes[0].sidewalkMaterial.GetFloat("_Glossiness"));
        sideWalkMaterial.SetFloat("_Glossiness1", biomes[1].sidewalkMaterial.GetFloat("_Glossiness"));
        sideWalkMaterial.SetFloat("_Glossiness2", biomes[2].sidewalkMaterial.GetFloat("_Glossiness"));

        sideWalkMaterial.SetFloat("_Metallic0", biomes[0].sidewalkMaterial.GetFloat("_Metallic"));
        sideWalkMaterial.SetFloat("_Metallic1", biomes[1].sidewalkMaterial.GetFloat("_Metallic"));
        sideWalkMaterial.SetFloat("_Metallic2", biomes[2].sidewalkMaterial.GetFloat("_Metallic"));

        sideWalkMaterial.SetColor("_Color0", biomes[0].sidewalkMaterial.GetColor("_Color"));
        sideWalkMaterial.SetColor("_Color1", biomes[1].sidewalkMaterial.GetColor("_Color"));
        sideWalkMaterial.SetColor("_Color2", biomes[2].sidewalkMaterial.GetColor("_Color"));

        sideWalkMaterial.SetTexture("_Mask0", biomes[0].sidewalkMaterial.GetTexture("_Mask"));
        sideWalkMaterial.SetTexture("_Mask1", biomes[1].sidewalkMaterial.GetTexture("_Mask"));
        sideWalkMaterial.SetTexture("_Mask2", biomes[2].sidewalkMaterial.GetTexture("_Mask"));

        sideWalkMaterial.SetTextureScale("_Mask0", biomes[0].sidewalkMaterial.GetTextureScale("_Mask"));
        sideWalkMaterial.SetTextureScale("_Mask1", biomes[1].sidewalkMaterial.GetTextureScale("_Mask"));
        sideWalkMaterial.SetTextureScale("_Mask2", biomes[2].sidewalkMaterial.GetTextureScale("_Mask"));

        sideWalkMaterial.SetTexture("_Decal0", biomes[0].sidewalkMaterial.GetTexture("_Decal"));
        sideWalkMaterial.SetTexture("_Decal1", biomes[1].sidewalkMaterial.GetTexture("_Decal"));
        sideWalkMaterial.SetTexture("_Decal2", biomes[2].sidewalkMaterial.GetTexture("_Decal"));

        sideWalkMaterial.SetTextureScale("_Decal0", biomes[0].sidewalkMaterial.GetTextureScale("_Decal"));
        sideWalkMaterial.SetTextureScale("_Decal1", biomes[1].sidewalkMaterial.GetTextureScale("_Decal"));
        sideWalkMaterial.SetTextureScale("_Decal2", biomes[2].sidewalkMaterial.GetTextureScale("_Decal"));

        sideWalkMaterial.SetFloat("_MaskScale0", biomes[0].sidewalkMaterial.GetFloat("_MaskScale"));
        sideWalkMaterial.SetFloat("_MaskScale1", biomes[1].sidewalkMaterial.GetFloat("_MaskScale"));
        sideWalkMaterial.SetFloat("_MaskScale2", biomes[2].sidewalkMaterial.GetFloat("_MaskScale"));

        // The edge material draws from the biome's sidewalkBorderMaterial.
        sideWalkEdgeMaterial.SetTexture("_Tex0", biomes[0].sidewalkBorderMaterial.GetTexture("_Tex"));
        sideWalkEdgeMaterial.SetTexture("_Tex1", biomes[1].sidewalkBorderMaterial.GetTexture("_Tex"));
        sideWalkEdgeMaterial.SetTexture("_Tex2", biomes[2].sidewalkBorderMaterial.GetTexture("_Tex"));

        sideWalkEdgeMaterial.SetTexture("_Normal0", biomes[0].sidewalkBorderMaterial.GetTexture("_Normal"));
        sideWalkEdgeMaterial.SetTexture("_Normal1", biomes[1].sidewalkBorderMaterial.GetTexture("_Normal"));
        sideWalkEdgeMaterial.SetTexture("_Normal2", biomes[2].sidewalkBorderMaterial.GetTexture("_Normal"));

        sideWalkEdgeMaterial.SetTextureScale("_Tex0", biomes[0].sidewalkBorderMaterial.GetTextureScale("_Tex"));
        sideWalkEdgeMaterial.SetTextureScale("_Tex1", biomes[1].sidewalkBorderMaterial.GetTextureScale("_Tex"));
        sideWalkEdgeMaterial.SetTextureScale("_Tex2", biomes[2].sidewalkBorderMaterial.GetTextureScale("_Tex"));

        sideWalkEdgeMaterial.SetFloat("_Glossiness0", biomes[0].sidewalkBorderMaterial.GetFloat("_Glossiness"));
        sideWalkEdgeMaterial.SetFloat("_Glossiness1", biomes[1].sidewalkBorderMaterial.GetFloat("_Glossiness"));
        sideWalkEdgeMaterial.SetFloat("_Glossiness2", biomes[2].sidewalkBorderMaterial.GetFloat("_Glossiness"));

        sideWalkEdgeMaterial.SetFloat("_Metallic0", biomes[0].sidewalkBorderMaterial.GetFloat("_Metallic"));
        sideWalkEdgeMaterial.SetFloat("_Metallic1", biomes[1].sidewalkBorderMaterial.GetFloat("_Metallic"));
        sideWalkEdgeMaterial.SetFloat("_Metallic2", biomes[2].sidewalkBorderMaterial.GetFloat("_Metallic"));

        sideWalkEdgeMaterial.SetColor("_Color0", biomes[0].sidewalkBorderMaterial.GetColor("_Color"));
        sideWalkEdgeMaterial.SetColor("_Color1", biomes[1].sidewalkBorderMaterial.GetColor("_Color"));
        sideWalkEdgeMaterial.SetColor("_Color2", biomes[2].sidewalkBorderMaterial.GetColor("_Color"));

        sideWalkEdgeMaterial.SetTexture("_Mask0", biomes[0].sidewalkBorderMaterial.GetTexture("_Mask"));
        sideWalkEdgeMaterial.SetTexture("_Mask1", biomes[1].sidewalkBorderMaterial.GetTexture("_Mask"));
        sideWalkEdgeMaterial.SetTexture("_Mask2", biomes[2].sidewalkBorderMaterial.GetTexture("_Mask"));

        sideWalkEdgeMaterial.SetTextureScale("_Mask0", biomes[0].sidewalkBorderMaterial.GetTextureScale("_Mask"));
        sideWalkEdgeMaterial.SetTextureScale("_Mask1", biomes[1].sidewalkBorderMaterial.GetTextureScale("_Mask"));
        sideWalkEdgeMaterial.SetTextureScale("_Mask2", biomes[2].sidewalkBorderMaterial.GetTextureScale("_Mask"));

        sideWalkEdgeMaterial.SetTexture("_Decal0", biomes[0].sidewalkBorderMaterial.GetTexture("_Decal"));
        sideWalkEdgeMaterial.SetTexture("_Decal1", biomes[1].sidewalkBorderMaterial.GetTexture("_Decal"));
        sideWalkEdgeMaterial.SetTexture("_Decal2", biomes[2].sidewalkBorderMaterial.GetTexture("_Decal"));

        sideWalkEdgeMaterial.SetTextureScale("_Decal0", biomes[0].sidewalkBorderMaterial.GetTextureScale("_Decal"));
        sideWalkEdgeMaterial.SetTextureScale("_Decal1", biomes[1].sidewalkBorderMaterial.GetTextureScale("_Decal"));
        sideWalkEdgeMaterial.SetTextureScale("_Decal2", biomes[2].sidewalkBorderMaterial.GetTextureScale("_Decal"));

        sideWalkEdgeMaterial.SetFloat("_MaskScale0", biomes[0].sidewalkBorderMaterial.GetFloat("_MaskScale"));
        sideWalkEdgeMaterial.SetFloat("_MaskScale1", biomes[1].sidewalkBorderMaterial.GetFloat("_MaskScale"));
        sideWalkEdgeMaterial.SetFloat("_MaskScale2", biomes[2].sidewalkBorderMaterial.GetFloat("_MaskScale"));

        // The wetness value goes to all three materials alike.
        streetMaterial.SetFloat("_Wet", rain);
        sideWalkMaterial.SetFloat("_Wet", rain);
        sideWalkEdgeMaterial.SetFloat("_Wet", rain);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Creates a child node 8 units away in a random horizontal direction and links the two both
    /// ways. It copies width, sidewalkEdgeWidth and sidewalkRatio, but not biome or roundEnding.
    /// For example, random offsets (0.6, 0.8) already have length 1, so the child lands at this
    /// position plus (4.8, 0, 6.4). Returns the new GameObject rather than the component.
    /// </summary>
    public GameObject AddNeighbor()
    {
        if (neighbors == null)
        {
            neighbors = new List<PVPLevelStreetNode>();
        }

        var go = new GameObject("Street node");

        var node = go.AddComponent<PVPLevelStreetNode>();
        node.width = width;
        node.sidewalkEdgeWidth = sidewalkEdgeWidth;
        node.sidewalkRatio = sidewalkRatio;

        neighbors.Add(node);
        // Relies on the new node's list existing; its Awake creates the list when it is null.
        node.neighbors.Add(this);
        // Parenting makes the new node a descendant, so the root's Start builds it too.
        node.transform.parent = transform;
        node.transform.position = transform.position + new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), 0, UnityEngine.Random.Range(-1.0f, 1.0f)).normalized * 8.0f;

        return node.gameObject;
    }

    /// <summary>
    /// Creates new child GameObjects holding ProceduralMesh geometry on each call. detail is the
    /// number of segments per curve: each strip gets detail+1 vertex pairs and 2*detail triangles.
    /// </summary>
    void BuildMeshes(int detail = 8)
    {
        // Sorting first makes neighbors[n] and neighbors[n+1] neighbors in angle, so each pair
        // bounds one wedge of street around this node.
        SortNeighbors();

        // With two or more neighbors, each adjacent pair, wrapping from last to first, gets
        // street, edge and sidewalk strips. With two neighbors, pairs (0,1) and (1,0) cover both
        // sides.
        if (neighbors.Count > 1)
        {
            for (var n = 0; n < neighbors.Count; n++)
            {
                // With three neighbors, n=2 pairs with index 0.
                var nextIndex = (n + 1) % neighbors.Count;

                var streetMeshGO = new GameObject("Street Mesh");
                var streetMesh = streetMeshGO.AddComponent<MeshGenerator.ProceduralMesh>();
                streetMesh.transform.position = transform.position;
                streetMesh.transform.parent = transform;
                streetMesh.forceLocalSpace = false;
                streetMesh.material = streetMaterial;
                streetMesh.BeginEditMesh();
                {
                    for (var i = 0; i <= detail; i++)
                    {
                        var toInverse = Vector3.zero;
                        // Outer rim of the street strip, on the curve at the street-side offset,
                        // e.g. 4*0.67-0.1=2.58 with the defaults.
                        var vertex = transform.InverseTransformPoint(GetPoint(this, neighbors[n], neighbors[nextIndex], width * 0.5f * (1.0f - sidewalkRatio) - sidewalkEdgeWidth, i / (float)detail));

                        // The inner side of the strip walks from the midpoint toward neighbor n
                        // into the node center, then out to the midpoint toward the next neighbor.
                        // With detail 8, i=0..3 covers the first leg (i=2 is halfway), i=4 is the
                        // center and i=8 is the next midpoint. detail/2 is integer division; for
                        // odd detail the second leg's t exceeds 1, which Vector3.Lerp clamps.
                        if (i < detail / 2)
                        {
                            toInverse = Vector3.Lerp(Vector3.Lerp(transform.position, neighbors[n].transform.position, 0.5f), transform.position, i / (float)detail * 2);
                        }
                        else
                        {
                            var te = Vector3.Lerp(transform.position, neighbors[nextIndex].transform.position, 0.5f);
                            toInverse = Vector3.Lerp(
                                transform.position,
                                te,
                                (i - detail / 2) / (float)detail * 2.0f);
                        }
                        var vertexB = transform.InverseTransformPoint(toInverse);

                        // Vertices come in pairs: the even index is on the curve and the odd one
                        // on the inner path. UVs are local x and z, so the texture is projected
                        // flat in node space.
                        streetMesh.AddVertex(vertex, Vector3.up, new Vector2(vertex.x, vertex.z), Color.white);
                        streetMesh.AddVertex(vertexB, Vector3.up, new Vector2(vertexB.x, vertexB.z), Color.white);
                    }

                    // Step i joins pairs i and i+1 into a quad of triangles (2i, 2i+3, 2i+1) and
                    // (2i, 2i+2, 2i+3). With detail 8 that makes 18 vertices and 16 triangles.
                    for (var i = 0; i < detail; i += 1)
                    {
                        streetMesh.AddTriangles(new int[] { i * 2, (i + 1) * 2 + 1, i * 2 + 1 });
                        streetMesh.AddTriangles(new int[] { i * 2, (i + 1) * 2, (i + 1) * 2 + 1 });
                    }
                }
                streetMesh.EndEditMesh();

                // A strip sidewalkEdgeWidth wide, between the street rim and the sidewalk's inner
                // boundary.
                var edge = new GameObject("Sidewalk Edge Mesh");
                streetMesh = edge.AddComponent<MeshGenerator.ProceduralMesh>();
                streetMesh.transform.position = transform.position;
                streetMesh.transform.parent = transform;
                streetMesh.forceLocalSpace = false;
                streetMesh.material = sideWalkEdgeMaterial;

                streetMesh.BeginEditMesh();
                {
                    for (var i = 0; i <= detail; i++)
                    {
                        var vertex = transform.InverseTransformPoint(GetPoint(this, neighbors[n], neighbors[nextIndex], width * 0.5f * (1.0f - sidewalkRatio) - sidewalkEdgeWidth, i / (float)detail));
                        var vertex2 = transform.InverseTransformPoint(GetPoint(this, neighbors[n], neighbors[nextIndex], width * 0.5f * (1.0f - sidewalkRatio), i / (float)detail));

                        // v is 1 on the outer line and 0 on the inner line. u advances 0.01 per
                        // step, so the texture runs along the edge per step, not by distance.
                        streetMesh.AddVertex(vertex2, Vector3.up, new Vector2(i * 0.01f, 1), Color.white);
                        streetMesh.AddVertex(vertex, Vector3.up, new Vector2(i * 0.01f, 0), Color.white);
                    }

                    for (var i = 0; i < detail; i += 1)
                    {
                        streetMesh.AddTriangles(new int[] { i * 2, (i + 1) * 2 + 1, i * 2 + 1 });
                        streetMesh.AddTriangles(new int[] { i * 2, (i + 1) * 2, (i + 1) * 2 + 1 });
                    }
                }
                streetMesh.EndEditMesh();

                // Spans from width*0.5*(1-sidewalkRatio) out to width*0.5, e.g. 2.68 to 4.0.
                var gos = new GameObject("Sidewalk Mesh");
                streetMesh = gos.AddComponent<MeshGenerator.ProceduralMesh>();
                streetMesh.transform.position = transform.position;
                streetMesh.transform.parent = transform;
                streetMesh.forceLocalSpace = false;
                streetMesh.material = sideWalkMaterial;
                streetMesh.BeginEditMesh();
                {
                    for (var i = 0; i <= detail; i++)
                    {
                        var vertexB = transform.InverseTransformPoint(GetPoint(this, neighbors[n], neighbors[nextIndex], width * 0.5f * (1.0f - sidewalkRatio), i / (float)detail));
                        var vertexC = transform.InverseTransformPoint(GetPoint(this, neighbors[n], neighbors[nextIndex], width * 0.5f, i / (float)detail));

                        streetMesh.AddVertex(vertexC, Vector3.up, new Vector2(vertexC.x, vertexC.z), Color.white);
                        streetMesh.AddVertex(vertexB, Vector3.up, new Vector2(vertexB.x, vertexB.z), Color.white);
                    }
                    for (var i = 0; i < detail; i += 1)
                    {
                        streetMesh.AddTriangles(new int[] { i * 2, (i + 1) * 2 + 1, i * 2 + 1 });
                        streetMesh.AddTriangles(new int[] { i * 2, (i + 1) * 2, (i + 1) * 2 + 1 });
                    }
                }
                streetMesh.EndEditMesh();
            }
            return;
        }
        else if (neighbors.Count < 1)
            return;

        // Exactly one neighbor remains here. Both curve nodes are that neighbor, so GetPoint takes
        // its cap branch and bends the curves around the far side of this node.
        if (roundEnding)
        {
            var streetMeshGO = new GameObject("Street Mesh");
            var streetMesh = streetMeshGO.AddComponent<MeshGenerator.ProceduralMesh>();
            streetMesh.transform.position = transform.position;
            streetMesh.transform.parent = transform;
            streetMesh.forceLocalSpace = false;
            streetMesh.material = streetMaterial;
            streetMesh.BeginEditMesh();
            {
                // The fan center, at the midpoint toward the neighbor, is vertex 0. The detail+1
                // curve points follow as vertices 1 to detail+1.
                var c = transform.InverseTransformPoint(Vector3.Lerp(transform.position, neighbors[0].transform.position, 0.5f));
                streetMesh.AddVertex(c, Vector3.up, new Vector2(c.x, c.z), Color.white);

                for (var i = 0; i <= detail; i++)
                {
                    var vertex = transform.InverseTransformPoint(GetPoint(this, neighbors[0], neighbors[0], width * 0.5f * (1.0f - sidewalkRatio) - sidewalkEdgeWidth, i / (float)detail));
                    streetMesh.AddVertex(vertex, Vector3.up, new Vector2(vertex.x, vertex.z), Color.white);
                }

                // Triangle i joins the center with curve vertices i and i+1; the last one, i =
                // detail, ends on vertex detail+1.
                for (var i = 0; i <= detail; i++)
                {
                    streetMesh.AddTriangles(new int[] { 0, i, i + 1 });
                }
            }
            streetMesh.EndEditMesh();

            // Same edge strip layout as the multi-neighbor case, but along the cap curve.
            var edge = new GameObject("Sidewalk Edge Mesh");
            streetMesh = edge.AddComponent<MeshGenerator.ProceduralMesh>();
            streetMesh.transform.position = transform.position;
            streetMesh.transform.parent = transform;
            streetMesh.forceLocalSpace = false;
            streetMesh.material = sideWalkEdgeMaterial;

            streetMesh.BeginEditMesh();
            {
                for (var i = 0; i <= detail; i++)
                {
                    var vertex = transform.InverseTransformPoint(GetPoint(this, neighbors[0], neighbors[0], width * 0.5f * (1.0f - sidewalkRatio) - sidewalkEdgeWidth, i / (float)detail));
                    var vertex2 = transform.InverseTransformPoint(GetPoint(this, neighbors[0], neighbors[0], width * 0.5f * (1.0f - sidewalkRatio), i / (float)detail));

                    streetMesh.AddVertex(vertex2, Vector3.up, new Vector2(i * 0.01f, 1), Color.white);
                    streetMesh.AddVertex(vertex, Vector3.up, new Vector2(i * 0.01f, 0), Color.white);
                }

                for (var i = 0; i < detail; i += 1)
                {
                    streetMesh.AddTriangles(new int[] { i * 2, (i + 1) * 2 + 1, i * 2 + 1 });
                    streetMesh.AddTriangles(new int[] { i * 2, (i + 1) * 2, (i + 1) * 2 + 1 });
                }
            }
            streetMesh.EndEditMesh();

            // Sidewalk band of the cap, from the sidewalk's inner boundary out to half the width.
            var sidewalk = new GameObject("Sidewalk Mesh");
            streetMesh = sidewalk.AddComponent<MeshGenerator.ProceduralMesh>();
            streetMesh.transform.position = transform.position;
            streetMesh.transform.parent = transform;
            streetMesh.forceLocalSpace = false;
            streetMesh.material = sideWalkMaterial;
            streetMesh.BeginEditMesh();
            {
                for (var i = 0; i <= detail; i++)
                {
                    var vertexB = transform.InverseTransformPoint(GetPoint(this, neighbors[0], neighbors[0], width * 0.5f * (1.0f - sidewalkRatio), i / (float)detail));
                    var vertexC = transform.InverseTransformPoint(GetPoint(this, neighbors[0], neighbors[0], width * 0.5f, i / (float)detail));

                    streetMesh.AddVertex(vertexC, Vector3.up, new Vector2(vertexC.x, vertexC.z), Color.white);
                    streetMesh.AddVertex(vertexB, Vector3.up, new Vector2(vertexB.x, vertexB.z), Color.white);
                }

                for (var i = 0; i < detail; i += 1)
                {
                    streetMesh.AddTriangles(new int[] { i * 2, (i + 1) * 2 + 1, i * 2 + 1 });
                    streetMesh.AddTriangles(new int[] { i * 2, (i + 1) * 2, (i + 1) * 2 + 1 });
                }
            }
            streetMesh.EndEditMesh();
        }
    }

    /// <summary>
    /// Draws a 0.25-radius sphere at the node and a line to each neighbor's midpoint. For each
    /// neighbor and the next one in list order, it also draws the three boundary curves in 8
    /// segments, matching BuildMeshes' default detail. Pairs follow the list's current order, which
    /// only SortNeighbors sorts.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.DrawSphere(transform.position, 0.25f);

        if (neighbors == null)
            return;

        // One neighbor without a round ending gets no geometry, so only the sphere is drawn.
        if (neighbors.Count <= 1 && !roundEnding)
            return;

        for (var n = 0; n < neighbors.Count; n++)
        {
            // A null or destroyed neighbor stops drawing for the rest of the list, because Unity's
            // bool conversion treats destroyed objects as false.
            if (!neighbors[n])
                return;
            var oppositePoint = Vector3.Lerp(transform.position, neighbors[n].transform.position, 0.5f);
            Gizmos.DrawLine(transform.position, oppositePoint);

            var nextIndex = (n + 1) % neighbors.Count;
            for (var i = 0; i < 8; i++)
            {
                var x = neighbors[n];
                var y = neighbors[nextIndex];
                // Outer sidewalk boundary, at half the width.
                Gizmos.DrawLine(
                     GetPoint(this, x, y, width * 0.5f, i / 8.0f),
                     GetPoint(this, x, y, width * 0.5f, (i + 1) / 8.0f)
                );

                // Boundary between sidewalk and edge.
                Gizmos.DrawLine(
                     GetPoint(this, x, y, width * 0.5f * (1.0f - sidewalkRatio), i / 8.0f),
                     GetPoint(this, x, y, width * 0.5f * (1.0f - sidewalkRatio), (i + 1) / 8.0f)
                );

                // Boundary between edge and street.
                Gizmos.DrawLine(
                     GetPoint(this, x, y, width * 0.5f * (1.0f - sidewalkRatio) - sidewalkEdgeWidth, i / 8.0f),
                     GetPoint(this, x, y, width * 0.5f * (1.0f - sidewalkRatio) - sidewalkEdgeWidth, (i + 1) / 8.0f)
                );
            }
        }
    }

    /// <summary>
    /// Removes null or destroyed entries, walking backwards so each removal leaves unvisited
    /// indices unchanged. It then replaces the list with a new one ordered by Angle of the vector
    /// from each neighbor to this node.
    /// </summary>
    void SortNeighbors()
    {
        if (neighbors == null)
        {
            neighbors = new List<PVPLevelStreetNode>();
        }

        for (var n = neighbors.Count - 1; n > -1; n--)
        {
            if (!neighbors[n])
            {
                neighbors.RemoveAt(n);
            }
        }

        // Ascending Angle means descending atan2 of (this - neighbor) in the XZ plane. For
        // example, neighbors at +x, +z, -x and -z give -360, -90, -180 and -270, so the order is
        // +x, -z, -x, +z. OrderBy is stable, so ties keep their previous order.
        neighbors = neighbors.OrderBy(PVPLevelStreetNode => Angle(transform.position - PVPLevelStreetNode.transform.position)).ToList();
    }


    /// <summary>
    /// Direction from a to b in the XZ plane as degrees in (0, 360]; 57.29578 is 180/π.
    /// </summary>
    float AngleBetween(Vector3 a, Vector3 b)
    {
        return (Mathf.Atan2(b.z - a.z, b.x - a.x) + Mathf.PI) * 57.29578f;
    }
    /// <summary>
    /// The same conversion for one vector, negated, giving degrees in [-360, 0).
    /// </summary>
    float Angle(Vector3 a)
    {
        return -(Mathf.Atan2(a.z, a.x) + Mathf.PI) * 57.29578f;
    }

    /// <summary>
    /// Returns the point at t on a curve offset by width to the side of this node's links to nodeI
    /// and nodeJ. Point a sits at the base-to-nodeI midpoint, moved width along that link's
    /// perpendicular. Point b sits at the base-to-nodeJ midpoint, moved width along the
    /// opposite-handed perpendicular of that link.
    /// </summary>
    static Vector3 GetPoint(PVPLevelStreetNode baseNode, PVPLevelStreetNode nodeI, PVPLevelStreetNode nodeJ, float width, float t)
    {
        var nj = (nodeI.transform.position - baseNode.transform.position).normalized;
        // Crossing with up gives a horizontal perpendicular; for nj=(1,0,0) it is (0,0,-1).
        var nrj = Vector3.Cross(Vector3.up, nj);

        var e = nodeJ.transform.position - baseNode.transform.position;
        var nk = (e).normalized;
        // Negating nk flips the side, so when nodeI equals nodeJ, a and b mirror each other across
        // that link, 2*width apart.
        var nrk = Vector3.Cross(Vector3.up, -nk);

        var mid = Vector3.Lerp(baseNode.transform.position, nodeI.transform.position, 0.5f);

        var a = mid + nrj * width;

        var midK = Vector3.Lerp(baseNode.transform.position, nodeJ.transform.position, 0.5f);
        var b = midK + nrk * width;
        // The default control point is halfway between a and b; it stays there if no intersection
        // is found.
        var control = Vector3.Lerp(a, b, 0.5f);
        var inter = control;
        // The branch depends on baseNode.neighbors.Count, not on whether nodeI equals nodeJ. With
        // several neighbors, if LinesIntersect reports an intersection for a, a - nj*100 and b, b
        // - nk*100, the control point moves to it. a, control and b then go to Bezier.GetPoint
        // with t.
        if (baseNode.neighbors.Count > 1)
        {
            if (MapGenerator.CityGenerator.LinesIntersect(a, a - nj * 100, b, b - nk * 100, out inter, 0.9999f))
            {
                control = inter;
            }

            return MapGenerator.Bezier.GetPoint(a, control, b, t);
        }
        else
        {
            // Cap case: ba points from the neighbor through this node and is 1.75 times width
            // long; it shifts the two inner points past a and b. For example, with a neighbor 8
            // away and width 4, the midpoint is 4 toward the neighbor, and the shifted points lie
            // 7 beyond it, 3 past the node on the far side.
            var ba = (baseNode.transform.position - baseNode.neighbors[0].transform.position).normalized * width * 1.75f;
            return MapGenerator.Bezier.GetPoint(a, a + ba, b + ba, b, t);
        }
    }
}
}
