/*
 * Procedurally builds a level at startup. Start calls Generate, which fills a length×length grid
 * of LevelNodes. A random walk marks street cells, and empty cells around them become buildings.
 * Generate then sets world positions, computes corner points, averages the corners that cells
 * share, and emits one mesh per cell, in that order. The nested StreetNode, AreaNode and
 * BuildingNode types build street quads and connecting strips, group ground patches into buildings
 * with rounded outlines, and support flood-fill labelling. CreateBorders casts rays down over the
 * level and fills every spot without ground with a black box.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using MeshGenerator;

public class Level : MonoBehaviour {

    /// <summary>
    /// Street cell on the XZ plane: position.y becomes world z in Position3D, and x and y index a
    /// StreetNode[,] grid. The neighbors and aligned arrays are indexed by direction: 0 is +z, 1 is
    /// +x, 2 is -z and 3 is -x. corners stays null until UpdateCorners runs.
    /// </summary>
    internal class StreetNode {
        public Vector2 position;
        public StreetNode[] neighbors;
        public StreetNode[] aligned;
        public Vector3[] corners;
        public int x;
        public int y;

        public Vector3 Position3D { get { return new Vector3(position.x, 0f, position.y); } }

        /// <summary>
        /// -1 means unlabelled; FloodFillStreetNodes treats -1 as unvisited and writes the block ID
        /// here.
        /// </summary>
        public int buildingBlockID = -1;

        public StreetNode(float x, float y) {
            this.position = new Vector2(x, y);
            this.neighbors = new StreetNode[4];
            aligned = new StreetNode[4];
        }

        /// <summary>
        /// Corner i ends up between direction i and direction i+1. Each direction is a vector of
        /// length streetSpacing, aimed at a linked neighbour, else at the grid cell on that side,
        /// else along the bare axis.
        /// </summary>
        public void UpdateCorners(StreetNode[,] data, float streetSpacing) {
            Vector3 pos = new Vector3(position.x, 0f, position.y);
            this.corners = new Vector3[] {
                pos + new Vector3(0.5f, 0, 0.5f).normalized * streetSpacing,
                pos + new Vector3(0.5f, 0, -0.5f).normalized * streetSpacing,
                pos + new Vector3(-0.5f, 0, -0.5f).normalized * streetSpacing,
                pos + new Vector3(-0.5f, 0, 0.5f).normalized * streetSpacing
        };
            for(int i = 0; i < 4; i++) {
                // Wraps 3 to 0, so corner 3 lies between -x and +z.
                int nexti = (i == 3) ? 0 : i + 1;

                // Axis default for direction i, scaled to streetSpacing: 0 gives +z, 1 gives +x, 2
                // gives -z, 3 gives -x.
                Vector3 dir = new Vector3((i == 3) ? -1 : ((i == 1) ? 1 : 0), 0f, ((i == 2) ? -1 : ((i == 0) ? 1 : 0))).normalized * streetSpacing;

                Vector3 nextEdge = new Vector3((nexti == 3) ? -1 : ((nexti == 1) ? 1 : 0), 0f, ((nexti == 2) ? -1 : ((nexti == 0) ? 1 : 0))).normalized * streetSpacing;
                

                // A linked neighbour bends the direction toward it. Example: delta (3,4) with
                // streetSpacing 2 gives (1.2, 0, 1.6).
                if (neighbors[i] != null) {
                    Vector2 delta = neighbors[i].position - position;
                    dir = (new Vector3(delta.x, 0, delta.y)).normalized * streetSpacing;
                }
                else {
                    // Without a link, the grid cell one step away is used. An out-of-range index
                    // or a null cell throws, the exception is swallowed, and the axis default
                    // stays.
                    try {
                        StreetNode newNeighbor = data[x + ((i == 0 || i == 2) ? 0 : ((i == 1) ? 1 : -1)), y + ((i == 1 || i == 3) ? 0 : ((i == 0) ? 1 : -1))];
                        Vector2 delta = newNeighbor.position - position;
                        dir = (new Vector3(delta.x, 0, delta.y)).normalized * streetSpacing;
                    } catch {

                    }
                }

                // Same lookup for the following direction, so both sides of the corner are bent
                // the same way.
                if(neighbors[nexti] != null) {
                    Vector2 delta = neighbors[nexti].position - position;
                    nextEdge = (new Vector3(delta.x, 0, delta.y)).normalized * streetSpacing;
                }else{
                    try {
                        StreetNode newNeighbor = data[x + ((nexti == 0 || nexti == 2) ? 0 : ((nexti == 1) ? 1 : -1)), y + ((nexti == 1 || nexti == 3) ? 0 : ((nexti == 0) ? 1 : -1))];
                        Vector2 delta = newNeighbor.position - position;
                        nextEdge = (new Vector3(delta.x, 0, delta.y)).normalized * streetSpacing;
                    } catch {

                    }
                    
                }

                // The corner is the mean of the two direction vectors. With axis defaults and
                // streetSpacing 2, corner 0 is pos + (1,0,1), about 1.41 from the centre.
                this.corners[i] = pos + ((dir + nextEdge) * 0.5f) ;
            }
        }

        /// <summary>
        /// True when any direction has a linked neighbour; it decides materials here and building
        /// validity in Compile.
        /// </summary>
        public bool hasNeighbors { get { for(int i = 0; i < neighbors.Length; i++) { if (neighbors[i] != null) return true; } return false; } }
        /// <summary>
        /// True when some aligned node has a linked neighbour of its own; aligned entries of
        /// aligned nodes are not followed.
        /// </summary>
        public bool alignedHasNeighbors { get { for (int i = 0; i < aligned.Length; i++) { if (aligned[i] != null) if (aligned[i].hasNeighbors) return true; } return false; } }

        /// <summary>
        /// Reads corners from this node and from every linked or aligned node, so UpdateCorners
        /// must have run on all of them first. Nodes with neither kind of connection produce
        /// nothing.
        /// </summary>
        public void CreateMeshes(Transform parent, LevelBiome[] biomes) {
            if (!this.alignedHasNeighbors && !hasNeighbors)
                return;
            GameObject obj = new GameObject("StreetNode");
            obj.transform.position = Position3D;
            obj.transform.parent = parent;
            obj.layer = LayerMask.NameToLayer("AIPathfindingWalkable");

            MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
            // A node reached only through aligned nodes gets a quad with no material assigned.
            if (hasNeighbors)
                renderer.sharedMaterial = biomes[0].streetMaterial;
            MeshFilter filter = obj.AddComponent<MeshFilter>();

            Vector3[] vertices = new Vector3[4];
            Vector2[] uvs = new Vector2[4];

            for(int i = 0; i < 4; i++) {
                vertices[i] = obj.transform.InverseTransformPoint(corners[i]);
                // UVs use world XZ, so a texture continues across neighbouring pieces without
                // seams in its mapping.
                uvs[i] = new Vector2(corners[i].x, corners[i].z);
            }

            int[] triangles = new int[] {
                0, 1, 2, 0, 2, 3
            };

            Mesh m = new Mesh();
            m.name = "streetnode";
            m.vertices = vertices;
            m.triangles = triangles;
            m.uv = uvs;
            m.RecalculateBounds();
            m.RecalculateNormals();
            filter.mesh = m;
            // The collider shares the quad mesh and sits on the walkable layer set above.
            MeshCollider collider = obj.AddComponent<MeshCollider>();
            collider.sharedMesh = m;

            bool startBorder = false;
            for(int i = 0; i < 4; i++) {
                if(neighbors[i] != null) {
                    // iNext is the direction pointing back from the neighbour. For i = 0 (+z),
                    // iNext is 2: this node's corners 3 and 0 face +z, and the neighbour's corners
                    // 2 and 1 face -z. Corner 3 is paired with 2 and corner 0 with 1, so the strip
                    // is not twisted.
                    int iNext = (i + 2) % 4;

                    obj = new GameObject("StreetConnectionNode");
                    obj.transform.position = Position3D;
                    obj.transform.parent = parent;
                    obj.layer = LayerMask.NameToLayer("AIPathfindingWalkable");

                    renderer = obj.AddComponent<MeshRenderer>();
                    renderer.sharedMaterial = biomes[0].streetMaterial;
                    filter = obj.AddComponent<MeshFilter>();

                    vertices = new Vector3[4];
                    uvs = new Vector2[4];

                    // Lerp at 0.5 stops the strip halfway to the neighbour's facing edge. When
                    // both nodes link to each other, their strips meet in the middle.
                    Vector3[] corns = new Vector3[] {
                        corners[(i + 3) % 4],
                        Vector3.Lerp(corners[(i + 3) % 4], neighbors[i].corners[(iNext + 4) % 4], 0.5f),
                        Vector3.Lerp(corners[(i + 4) % 4], neighbors[i].corners[(iNext + 3) % 4], 0.5f),
                        corners[(i + 4) % 4]
                    };

                    for (int j = 0; j < 4; j++) {
                        vertices[j] = obj.transform.InverseTransformPoint(corns[j]);
                        uvs[j] = new Vector2(corns[j].x, corns[j].z);
                    }

                    triangles = new int[] {
                        0, 1, 2, 0, 2, 3
                    };

                    Mesh m2 = new Mesh();
                    m2.vertices = vertices;
                    m2.triangles = triangles;
                    m2.uv = uvs;
                    m2.RecalculateBounds();
                    m2.RecalculateNormals();
                    filter.mesh = m2;
                    MeshCollider bcollider = obj.AddComponent<MeshCollider>();
                }else if(aligned[i] != null) {
                    int iNext = (i + 2) % 4;

                    obj = new GameObject("StreetConnectionNode");
                    obj.transform.position = Position3D;
                    obj.transform.parent = parent;
                    obj.layer = LayerMask.NameToLayer("AIPathfindingWalkable");

                    renderer = obj.AddComponent<MeshRenderer>();
                    filter = obj.AddComponent<MeshFilter>();

                    vertices = new Vector3[4];
                    uvs = new Vector2[4];

                    Vector3[] corns = new Vector3[] {
                        corners[(i + 3) % 4],
                        Vector3.Lerp(corners[(i + 3) % 4], aligned[i].corners[(iNext + 4) % 4], 0.5f),
                        Vector3.Lerp(corners[(i + 4) % 4], aligned[i].corners[(iNext + 3) % 4], 0.5f),
                        corners[(i + 4) % 4]
                    };

                    for (int j = 0; j < 4; j++) {
                        vertices[j] = obj.transform.InverseTransformPoint(corns[j]);
                        uvs[j] = new Vector2(corns[j].x, corns[j].z);
                    }

                    triangles = new int[] {
                        0, 1, 2, 0, 2, 3
                    };

                    Mesh m2 = new Mesh();
                    m2.vertices = vertices;
                    m2.triangles = triangles;
                    m2.uv = uvs;
                    m2.RecalculateBounds();
                    m2.RecalculateNormals();
                    filter.mesh = m2;
                    MeshCollider bcollider = obj.AddComponent<MeshCollider>();
                }
            }
            // Runs only when startBorder is true. It builds the corner quad at ground level and a
            // copy raised 10 units, and triangulates only those two faces.
            if (startBorder) {
                GameObject bordObj = new GameObject("Border");
                bordObj.transform.parent = parent;
                MeshFilter bfilter = bordObj.AddComponent<MeshFilter>();
                MeshRenderer rend = bordObj.AddComponent<MeshRenderer>();
                bordObj.transform.position = Position3D;
                bordObj.transform.parent = parent;
                Mesh borderMesh = new Mesh();
                Vector3[] points = new Vector3[] {
                    bordObj.transform.InverseTransformPoint(corners[0]),
                    bordObj.transform.InverseTransformPoint(corners[1]),
                    bordObj.transform.InverseTransformPoint(corners[2]),
                    bordObj.transform.InverseTransformPoint(corners[3])
                };

                borderMesh.vertices = new Vector3[] {
                    points[0], points[1], points[2], points[3],
                    points[0] + Vector3.up * 10, points[1] + Vector3.up * 10, points[2] + Vector3.up * 10, points[3] + Vector3.up * 10,
                 };

                borderMesh.triangles = new int[] {
                    0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7
                };

                borderMesh.RecalculateBounds();
                borderMesh.RecalculateNormals();

                bfilter.mesh = borderMesh;

            }
        }

    }

    /// <summary>
    /// Groups AreaNodes into one building; bounds becomes its world-space outline once Compile
    /// runs.
    /// </summary>
    public class BuildingNode {
        public int ID;
        internal List<AreaNode> areaNodes;

        public List<Vector3> bounds;

        public BuildingNode() {
            ID = -1;
            bounds = new List<Vector3>();
            this.areaNodes = new List<AreaNode>();
        }

        /// <summary>
        /// Steps run in a fixed order: validity check, outline, one mesh per area, corner rounding,
        /// then the building object. The random draws come after the early return, so invalid
        /// buildings consume no random values.
        /// </summary>
        public void Compile(System.Random random, LevelBiome[] biomes, Transform parent) {
            bool valid = false;
            // break leaves only the inner loop. An empty areaNodes list leaves valid false, so
            // areaNodes[0] below is never read on an empty list.
            foreach(AreaNode node in areaNodes) {
                for (int i = 0; i < node.relatedStreetNodes.Length; i++) {
                    if (node.relatedStreetNodes[i] != null && node.relatedStreetNodes[i].hasNeighbors) {
                        valid = true;
                        break;
                    }
                }
            }

            if (!valid)
                return;

            // Only the first two areas are merged, which matches ConnectAreas adding at most one
            // area beside the root per call.
            if(areaNodes.Count > 1) {
                AreaNode a = areaNodes[0];
                AreaNode b = areaNodes[1];

                int startIdx = 0;

                // startIdx is the direction from a to b. If b is not among a's neighbours, the
                // loop ends at 4, which behaves like 0 in the modulo below.
                for (startIdx = 0; startIdx < 4; startIdx++) {
                    if (a.neighbors[startIdx] == b)
                        break;
                }
                

                // b's four points are spliced in after a's point startIdx+1. Example with startIdx
                // 1: a0, a1, a2, b1, b2, b3, b0, a3, which is eight points.
                for (int i = 0; i < 4; i++) {
                    bounds.Add(a.points[i]);
                    if(i == (startIdx + 1) % 4) {
                        for (int j = 0; j < 4; j++) {
                            int jdx = (startIdx + j) % 4;

                            bounds.Add(b.points[jdx]);
                        }
                    }
                }

                
            }else {
                // Copies the list, so RoundCorners replaces bounds without touching the area's own
                // points.
                bounds = new List<Vector3>(areaNodes[0].points);
            }

            foreach(AreaNode area in areaNodes) {
                GameObject areaObj = new GameObject("Area node");
                ProceduralMesh mesh = areaObj.AddComponent<ProceduralMesh>();

                //get center of area
                Vector3 areaCenter = Vector3.zero;
                // The centroid uses every point, but only points 0 to 3 become vertices below, so
                // each area needs at least four points.
                for (int i = 0; i < area.points.Count; i++)
                    areaCenter += area.points[i];
                areaCenter /= area.points.Count;

                areaObj.transform.position = areaCenter;
                areaObj.transform.parent = parent;

                mesh.BeginEditMesh();

                for (int i = 0; i < 4; i++) {
                    // Local position, upward normal, world-XZ UV and yellow vertex colour for each
                    // corner.
                    mesh.AddVertex(areaObj.transform.InverseTransformPoint(area.points[i]), Vector3.up, new Vector2(area.points[i].x, area.points[i].z), Color.yellow);
                }

                mesh.AddTriangles(new int[] { 0, 1, 2, 0, 2, 3 });

                mesh.EndEditMesh();

                areaObj.AddComponent<MeshCollider>();
            }

            // Triples the outline's point count; the building centre below is taken from the
            // rounded outline.
            RoundCorners();

            Vector3 buildingCenter = Vector3.zero;

            for (int i = 0; i < this.bounds.Count; i++)
                buildingCenter += this.bounds[i];
            buildingCenter /= this.bounds.Count;

            GameObject buildingObj = new GameObject("Building");
            buildingObj.transform.position = buildingCenter;
            buildingObj.transform.parent = parent;

            // Next(3,8) yields 3 to 7. About one draw in seven then sets the height to 0, and no
            // walls are created.
            int height = random.Next(3, 8);
            if (random.Next() % 7 == 0)
                height = 0;
            
            
            LevelBiome biome = biomes[0];
            Color wallColor = Color.white;
            // If middleLevelWallParts is empty, Next(0,0) returns 0.
            int wallPartCoice = random.Next(0, biome.middleLevelWallParts.Length);

            if (height > 0) {
                // One child object per outline point, named by index. An eight-point outline gives
                // 24 after rounding.
                for (int i = 0; i < bounds.Count; i++) {
                    GameObject wall = new GameObject("Wall " + i);
                    wall.transform.parent = buildingObj.transform;
                }
            }
        }

        /// <summary>
        /// Replaces each outline point with three: a point 1 unit toward the previous point, a
        /// bevel point, and a point 1 unit toward the next point. A repeated point gives a zero
        /// direction, because Unity normalizes near-zero vectors to zero.
        /// </summary>
        void RoundCorners() {
            List<Vector3> newBounds = new List<Vector3>();

            for (int i = 0; i < bounds.Count; i++) {
                int idx1 = (i == 0) ? bounds.Count - 1 : i - 1;
                int idx2 = (i + 1) % bounds.Count;

                Vector3 dir1 = (bounds[idx1] - bounds[i]).normalized;
                Vector3 dir2 = (bounds[idx2] - bounds[i]).normalized;

                newBounds.Add(bounds[i] + dir1);

                // Bevel point: 75% of the way from the corner to the midpoint of its two offsets.
                // For a corner at the origin with edges along +x and +z, the three points are
                // (1,0,0), (0.375,0,0.375) and (0,0,1).
                newBounds.Add(Vector3.Lerp(bounds[i], ((bounds[i] + dir1) + (bounds[i] + dir2)) * 0.5f, 0.75f));
                newBounds.Add(bounds[i] + dir2);
            }

            bounds = newBounds;
        }
    }

    /// <summary>
    /// Ground patch bounded by points. position is their centroid, neighbors uses the same
    /// direction order as StreetNode, and groupID -1 means not yet assigned to a building.
    /// </summary>
    internal class AreaNode {
        public List<Vector3> points;
        public Vector3 position;
        public AreaNode[] neighbors;
        public int groupID = -1;

        public StreetNode[] relatedStreetNodes;

        public AreaNode() {
            this.points = new List<Vector3>();
            relatedStreetNodes = new StreetNode[4];
        }

        /// <summary>
        /// With no points, 0/0 gives NaN components.
        /// </summary>
        public void UpdatePosition() {
            Vector3 pos = Vector3.zero;
            for (int i = 0; i < points.Count; i++)
                pos += points[i];
            pos /= points.Count;

            this.position = pos;
        }

        /// <summary>
        /// Needs UpdatePosition to have run on every node, and relatedStreetNodes[d+1] to be
        /// non-null (a null throws uncaught). A threshold of 0.8 accepts candidates within about 37
        /// degrees of the axis.
        /// </summary>
        public void FindNeighbors(List<AreaNode> nodes, float threshold = 0.8f) {
            this.neighbors = new AreaNode[4];

            for (int d = 0; d < 4; d++) {
                Vector3 dir = new Vector3((d == 1) ? 1 : ((d == 3) ? -1 : 0), 0, ((d == 0) ? 1 : ((d == 2) ? -1 : 0)));
                AreaNode closestNode = null;
                float closestDist = float.MaxValue;

                foreach(AreaNode node in nodes) {
                    if(node != this) {
                        Vector3 d3 = (node.position - this.position);
                        float dist = d3.magnitude;
                        float dot = Vector3.Dot(dir, d3.normalized);

                        // The direction after d, wrapping 3 to 0.
                        int d3Idx = (d == 3) ? 0 : d + 1;

                        bool matchBottom = false;
                        // The test does not depend on the candidate. When it is true for a
                        // direction, no candidate passes and neighbors[d] stays null.
                        if (relatedStreetNodes[d3Idx].neighbors[d3Idx] != null) {
                            matchBottom = true;
                        }

                        // Example: a candidate offset (1,0,0.5) normalizes to (0.894,0,0.447); its
                        // dot with +x is 0.894 > 0.8, so it can be picked for d = 1.
                        if (!matchBottom && dot > threshold && dist < closestDist) {
                            closestDist = dist;
                            closestNode = node;
                        }
                    }
                }

                this.neighbors[d] = closestNode;
            }
        }

        
    }

    /// <summary>
    /// One cell of the flat level map; cell index equals gridY * mapSize + gridX.
    /// </summary>
    internal class LevelNode {

        public enum LevelNodeType {
            Empty = 0,
            Edge = 1,
            Street = 2,
            Building = 3,
            OpenArea = 4
        }
        public LevelNodeType nodeType;

        /// <summary>
        /// Flat indices of the eight surrounding cells, filled by the constructor.
        /// </summary>
        public int[] neighbors;
        public Vector3 position = Vector3.zero;

        public int gridX;
        public int gridY;
        int gridSize;

        /// <summary>
        /// Added to the lattice position when Generate places the node.
        /// </summary>
        public Vector3 offset = Vector3.zero;

        /// <summary>
        /// Degrees about Y, applied to the corner offsets in CalculateCorners; Generate sets street
        /// cells to 0.
        /// </summary>
        public float rotation;

        Vector3[] cornerVertices;

        public LevelNode(int mapIndex, LevelNode[] map, int mapSize) {
            nodeType = LevelNodeType.Empty;

            int x = mapIndex % mapSize;
            int y = mapIndex / mapSize;

            this.gridX = x;
            this.gridY = y;
            // Stores the total cell count, not the side length.
            this.gridSize = mapSize * mapSize;
            // Order is upLeft, up, upRight, left, right, downLeft, down, downRight, where up is
            // one row lower. There is no bounds check, so an entry may be negative, past the end,
            // or wrapped onto the next row. Example: mapSize 8, index 9 gives 0, 1, 2, 8, 10, 16,
            // 17, 18.
            neighbors = new int[] {
                mapIndex - mapSize - 1,
                mapIndex - mapSize,
                mapIndex - mapSize + 1,
                mapIndex - 1,
                mapIndex + 1,
                mapIndex + mapSize - 1,
                mapIndex + mapSize,
                mapIndex + mapSize + 1,
            };
        }

        /// <summary>
        /// Vertex 0 is the node position, and 1 to 8 run up, upRight, right, downRight, down,
        /// downLeft, left, upLeft. Each offset defaults to half the spacing (4 units for spacing
        /// 8). It is replaced by half the distance to the neighbour when that index is valid and
        /// does not wrap to the map's other side. An invalid index throws, is caught and keeps the
        /// default. Neighbour positions are read, so every position must be set before any node
        /// runs this.
        /// </summary>
        internal void CalculateCorners(float spacing, LevelNode[] nodeArray) {
            cornerVertices = new Vector3[9];
            //floor origin
            cornerVertices[0] = Vector3.zero;

            //neighboring points
            Vector3 up = new Vector3(0, 0, -spacing * 0.5f);
            Vector3 upRight = new Vector3(spacing * 0.5f, 0, -spacing * 0.5f);
            Vector3 right = new Vector3(spacing * 0.5f, 0, 0f);
            Vector3 downRight = new Vector3(spacing * 0.5f, 0, spacing * 0.5f);
            Vector3 down = new Vector3(0, 0, spacing * 0.5f);
            Vector3 downLeft = new Vector3(-spacing * 0.5f, 0, spacing * 0.5f);
            Vector3 left = new Vector3(-spacing * 0.5f, 0, 0f);
            Vector3 upLeft = new Vector3(-spacing * 0.5f, 0, -spacing * 0.5f);
            
            try {
                up = (nodeArray[this.neighbors[1]].position - this.position) * 0.5f;
            }
            catch {

            }
            try {
                // Example: mapSize 8 at x = 7, index + 1 is x = 0 of the next row. gridY differs,
                // so right keeps its default.
                if (nodeArray[this.neighbors[4]].gridY == this.gridY)
                    right = (nodeArray[this.neighbors[4]].position - this.position) * 0.5f;
            }
            catch {

            }
            try {
                down = (nodeArray[this.neighbors[6]].position - this.position) * 0.5f;
            }
            catch {

            }
            try {
                if (nodeArray[this.neighbors[3]].gridY == this.gridY)
                    left = (nodeArray[this.neighbors[3]].position - this.position) * 0.5f;
            }
            catch {

            }

            try {
                // Diagonal steps always change the row, so they are tested on gridX instead.
                if (nodeArray[this.neighbors[2]].gridX == this.gridX + 1)
                    upRight = (nodeArray[this.neighbors[2]].position - this.position) * 0.5f;
            }
            catch {

            }
            try {
                if (nodeArray[this.neighbors[7]].gridX == this.gridX + 1)
                    downRight = (nodeArray[this.neighbors[7]].position - this.position) * 0.5f;
            }
            catch {

            }
            try {
                if (nodeArray[this.neighbors[5]].gridX == this.gridX - 1)
                    downLeft = (nodeArray[this.neighbors[5]].position - this.position) * 0.5f;
            }
            catch {

            }
            try {
                if (nodeArray[this.neighbors[0]].gridX == this.gridX - 1)
                    upLeft = (nodeArray[this.neighbors[0]].position - this.position) * 0.5f;
            }
            catch {
            }
            
            // The rotation turns only the offsets; vertex 0 stays at the node position.
            Quaternion randomRotation = Quaternion.Euler(0, this.rotation, 0f);
            //neighboring points
            cornerVertices[0] = this.position;
            cornerVertices[1] = this.position + randomRotation * up;
            cornerVertices[2] = this.position + randomRotation * upRight;
            cornerVertices[3] = this.position + randomRotation * right;
            cornerVertices[4] = this.position + randomRotation * downRight;
            cornerVertices[5] = this.position + randomRotation * down;
            cornerVertices[6] = this.position + randomRotation * downLeft;
            cornerVertices[7] = this.position + randomRotation * left;
            cornerVertices[8] = this.position + randomRotation * upLeft;
        }

        /// <summary>
        /// Vertex 8 (upLeft) is one lattice point shared by four cells: this one, the upLeft
        /// neighbour's vertex 4, the up neighbour's vertex 6 and the left neighbour's vertex 2. All
        /// four are averaged and written back. Every node must have run CalculateCorners before any
        /// node runs this.
        /// </summary>
        internal void NormalizeNodes(LevelNode[] nodeArray) {

            //normalize the floorCorners with their neighbors
            Vector3 centerCorner = this.cornerVertices[8];
            Vector3 upCorner, upLeftCorner, leftCorner;

            // The test is on array range only. A missing cell contributes this node's own vertex
            // instead: with only one real neighbour, the result is (3 × own + other) / 4.
            if(neighbors[0] > -1 && neighbors[0] < nodeArray.Length) {
                upCorner = nodeArray[neighbors[0]].cornerVertices[4];
            }else {
                upCorner = this.cornerVertices[8];
            }

            if (neighbors[1] > -1 && neighbors[1] < nodeArray.Length) {
                upLeftCorner = nodeArray[neighbors[1]].cornerVertices[6];
            }else {
                upLeftCorner = this.cornerVertices[8];
            }

            if (neighbors[3] > -1 && neighbors[3] < nodeArray.Length) {
                leftCorner = nodeArray[neighbors[3]].cornerVertices[2];
            }else {
                leftCorner = this.cornerVertices[8];
            }

            Vector3 centerCornerNormalized = NormalizePoints(centerCorner, upCorner, upLeftCorner, leftCorner);

            this.cornerVertices[8] = centerCornerNormalized;

            // Writes the shared value back so the four cells meet exactly. Negative or too-large
            // indices throw here and are skipped.
            try {
                nodeArray[neighbors[0]].cornerVertices[4] = centerCornerNormalized;
            }
            catch {

            }
            try {
                nodeArray[neighbors[1]].cornerVertices[6] = centerCornerNormalized;
            }
            catch {

            }
            try {
                nodeArray[neighbors[3]].cornerVertices[2] = centerCornerNormalized;
            }
            catch {

            }
        }

        /// <summary>
        /// Arithmetic mean; with no points the division gives NaN.
        /// </summary>
        Vector3 NormalizePoints(params Vector3[] points) {
            Vector3 sum = Vector3.zero;
            for (int i = 0; i < points.Length; i++)
                sum += points[i];

            sum /= (float)points.Length;

            return sum;
        }

        /// <summary>
        /// Converts cornerVertices in place to local space around position. It must follow every
        /// NormalizeNodes call, since those read neighbours' world-space corners. A second call
        /// would convert again.
        /// </summary>
        internal GameObject CreateMesh(float spacing, LevelNode[] nodeArray) {
            GameObject obj = new GameObject("LevelMeshPart");
            obj.transform.position = position;

            for(int i = 0; i < cornerVertices.Length; i++) {
                cornerVertices[i] = obj.transform.InverseTransformPoint(cornerVertices[i]);
            }
            

            MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
            MeshFilter mesh = obj.AddComponent<MeshFilter>();

            Mesh m = new Mesh();
            m.vertices = cornerVertices;
            // Four quads around vertex 0: upLeft/left/up, up/right/upRight, right/down/downRight
            // and left/downLeft/down.
            m.triangles = new int[] {
                8, 7, 0, 8, 0, 1,
                1, 0, 3, 1, 3, 2,
                0, 5, 4, 0, 4, 3,
                7, 6, 5, 7, 5, 0
            };
            // Nine UVs, one per vertex, all zero.
            m.uv = new Vector2[] { Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero };
            m.RecalculateBounds();
            m.RecalculateNormals();
            mesh.mesh = m;
            return obj;
        }
    }  

    /// <summary>
    /// Start passes this to Generate; the same seed repeats the same walk and random choices.
    /// </summary>
    public int seed;
    /// <summary>
    /// Side length of the LevelNode grid; the walk keeps street cells within 1 to length-2.
    /// </summary>
    public int length = 8;
    public int branchLength = 2;
    /// <summary>
    /// World distance between lattice points. It also sets the default corner offsets, the
    /// RelaxGrid threshold and the CreateBorders sampling step.
    /// </summary>
    public float spacing = 8f;
    public float positionRandomness = 1.8f;
    public float streetSpacing = 2f;

    public LevelBiome[] biomes;
    public int width;
    public int height;

    private System.Random random;

    List<StreetNode> nodes;
    List<BuildingNode> buildingNodes;
    List<AreaNode> areaNodes;
    StreetNode[,] grid;

    Color[] buildingColors = new Color[] {
        Color.red,
        Color.green,
        Color.blue,
        Color.cyan,
        Color.yellow,
        Color.magenta
    };

    public int relaxIterations = 1;
    /// <summary>
    /// Fraction of the gap each node of a close pair moves in RelaxGrid.
    /// </summary>
    public float relaxStepping = 0.25f;

    /// <summary>
    /// Phases must run in order: map creation, street walk, building marking, offsets, positions,
    /// then the corner, normalize and mesh passes, each over all nodes.
    /// </summary>
    void Generate(int seed) {
        this.random = new System.Random(seed);

        LevelNode[] nodeMap = new LevelNode[length * length];

        for (int i = 0; i < length * length; i++) {
            nodeMap[i] = new LevelNode(i, nodeMap, length);
        }

        #region grid generation

        List<int> startNodes = new List<int>();

        // centerIndex acts as the column and dir as the row, since currentIndex = centerIndex +
        // dir * length.
        int centerIndex = (length / 2);
        int dir = 1;
        int xdir = 1;
        int ydir = 0;

        int xoffset = 0;
        int yoffset = 0;

        float minBranchLength = 32;
        float maxBranchLength = 47;

        bool milestoneReached = false;

        Vector3 currentPosition = Vector3.zero;

        // Drift factor in [-0.5, 0.5), redrawn at every turn.
        float vDir = (float)(random.NextDouble() - 0.5);

        //generate random walk street path
        int safeguard = 0;
        int safeguardmax = 2048;
        while (!milestoneReached && safeguard < safeguardmax) {
            safeguard++;

            int currentIndex = (centerIndex + dir * length);

            nodeMap[currentIndex].nodeType = LevelNode.LevelNodeType.Street;
            nodeMap[currentIndex].rotation = 0;
            
            for (int i = -5; i < 5 + 1; i++) {
                for (int j = -5; j < 5 + 1; j++) {
                    if ((dir + j + i - centerIndex) < 0 || (dir + j + i - centerIndex) >= length)
                        continue;
                    float dist = Mathf.Sqrt(i - dir + j - centerIndex);
                }
            }


            currentPosition += new Vector3(xdir, 0, ydir) * positionRandomness * vDir;
            if (!startNodes.Contains(currentIndex))
                startNodes.Add(currentIndex);

            

            // xoffset counts steps since the last turn; yoffset counts all steps and is never
            // reset.
            xoffset++;
            yoffset++;

            bool break2 = false;
            // The walk stops once yoffset exceeds length. With length 8, that is after nine
            // iterations, some of which may re-mark the same cell.
            if (yoffset > length) {
                milestoneReached = true;
                break;
            }

            // A turn happens after more than 47 steps on one leg, or after more than 32 with about
            // a one-in-three draw.
            if (xoffset > maxBranchLength || (xoffset > minBranchLength && random.Next() % 3 == 0)) {
                break2 = true;
            }

            if (!break2) {
                // ydir moves the column and xdir moves the row.
                centerIndex += ydir;
                dir += xdir;
                // A step outside 1 to length-2 is undone and forces a turn. This keeps street
                // cells off the border, so all eight of their neighbour indices are in range and
                // do not wrap.
                if (centerIndex < 1 || centerIndex > length - 2) {
                    break2 = true;
                    centerIndex -= ydir;
                }
                if (dir < 1 || dir > length - 2) {
                    break2 = true;
                    dir -= xdir;
                }
            }

            if (break2) {
                // Swaps the axis: the zero component becomes -1 or 1 at random, and the other
                // becomes 0. Example: xdir 1, ydir 0 becomes xdir 0, ydir ±1.
                ydir = (ydir == 0) ? ((random.Next() % 2 == 0) ? -1 : 1) : 0;
                xdir = (xdir == 0) ? ((random.Next() % 2 == 0) ? -1 : 1) : 0;

                vDir = (float)(random.NextDouble() - 0.5);

                xoffset = 0;
            }
        }

        //mark empty nodes next to streets as buildings
        for (int i = 0; i < length * length; i++) {
            // Every empty cell touching a street, diagonals included, becomes a Building.
            if (nodeMap[i].nodeType == LevelNode.LevelNodeType.Street) {
                for (int j = 0; j < nodeMap[i].neighbors.Length; j++) {
                    if (nodeMap[i].neighbors[j] > -1 && nodeMap[i].neighbors[j] < length * length) {
                        LevelNode neighborNode = nodeMap[nodeMap[i].neighbors[j]];
                        if (neighborNode.nodeType == LevelNode.LevelNodeType.Empty)
                            neighborNode.nodeType = LevelNode.LevelNodeType.Building;
                    }
                }
            }
        }


        for (int i = 0; i < length * length; i++) {
            if(nodeMap[i].nodeType == LevelNode.LevelNodeType.Street) {
                for (int j = 0; j < nodeMap[i].neighbors.Length; j++) {
                    int neighborIdx = nodeMap[i].neighbors[j];
                    if (neighborIdx > -1 && neighborIdx < nodeMap.Length) {
                        if (nodeMap[neighborIdx].nodeType != LevelNode.LevelNodeType.Street) {
                            // Non-street neighbours take 0.8 of a street cell's offset for even
                            // neighbour indices and 0.45 for odd ones; contributions from several
                            // streets add up.
                            nodeMap[neighborIdx].offset += nodeMap[i].offset * ((j % 2 == 0) ? 0.8f : 0.45f);
                        }
                    }
                }
            }
        }
        #endregion

        #region mesh generation
        for (int i = 0; i < length * length; i++) {
            // Lattice position plus offset: gridX 3 with spacing 8 gives x = 24 before the offset.
            nodeMap[i].position = nodeMap[i].offset + new Vector3(nodeMap[i].gridX * spacing + ((float)random.NextDouble() - 0.5f) * 0, 0, nodeMap[i].gridY * spacing + ((float)random.NextDouble() - 0.5f) * 0);
        }

        for (int i = 0; i < length * length; i++) {
            // Corners read neighbour positions, so every position is set in the loop above first.
            nodeMap[i].CalculateCorners(spacing, nodeMap);
        }
        for (int i = 0; i < length * length; i++) {
            // Normalizing reads neighbours' corners, so every node's corners are computed in the
            // loop above first.
            nodeMap[i].NormalizeNodes(nodeMap);
        }

        for(int i = 0; i < length * length; i++) {
            // Converts corners to local space, so it runs only after every node is normalized.
            GameObject obj = nodeMap[i].CreateMesh(spacing, nodeMap);
            obj.transform.position = nodeMap[i].position;
        }


        #endregion
    }

    /// <summary>
    /// Reads old positions and writes into a copy, so every move in one call is based on the
    /// positions before the call.
    /// </summary>
    void RelaxGrid(LevelNode[] grid) {
        Vector3[] gridPositions = new Vector3[grid.Length];
        for (int i = 0; i < grid.Length; i++)
            gridPositions[i] = grid[i].position;

        for (int x = 1; x < length - 1; x++) {
            for (int y = 1; y < length - 1; y++) {
                for(int i = -1; i < 1 + 1; i++) {
                    for(int j = -1; j < 1 + 1; j++) {
                        // idx1 = x * length + y, so x selects the row here; only interior cells
                        // serve as idx1.
                        int idx1 = (x * length + y);
                        int idx2 = ((x + i) * length + (y + j));

                        if (idx1 <= -1 || idx2 <= -1 || idx1 >= grid.Length || idx2 >= grid.Length || idx1 == idx2) {

                        }else {
                            Vector3 delta = grid[idx2].position - grid[idx1].position;
                            Debug.Log("Delta = " + delta);
                            // Pairs closer than a quarter of the spacing (2 units at spacing 8)
                            // are pulled toward each other. With delta (1,0,0) and step 0.25, each
                            // node moves 0.25 per visit. Two interior nodes visit each other, so
                            // each moves 0.5 in total.
                            if (delta.magnitude < spacing * 0.25f) {
                                gridPositions[idx1] += delta * relaxStepping;
                                gridPositions[idx2] += delta * -relaxStepping;
                            }
                        }
                    }
                }
            }
        }
        for (int i = 0; i < grid.Length; i++)
            grid[i].position = gridPositions[i];
    }

    /// <summary>
    /// Recursively gives ID to 8-connected cells that are in range, have no street links and are
    /// still -1. Labelled cells are skipped, so the recursion ends.
    /// </summary>
    void FloodFillStreetNodes(int x, int y, int current_width, int current_height, int ID, StreetNode[,] data) {
        data[x, y].buildingBlockID = ID;
        for(int i = -1; i < 2; i++) {
            for(int j = -1; j < 2; j++) {
                if (i == 0 && j == 0)
                    continue;
                int w = current_width + Mathf.Abs(i);
                int h = current_height + Mathf.Abs(j);

                // A step with a horizontal part is allowed only while current_width ≤ 3, and one
                // with a vertical part only while current_height ≤ 3; a diagonal needs either. The
                // counts grow along each path, not over the block's extent.
                if (!((i != 0 && current_width <= 3) || (j != 0 && current_height <= 3)))
                    continue;
                if (x + i < 0 || x + i >= length || y + j < 0 || y + j >= length || data[x + i, y + j].hasNeighbors || data[x + i, y + j].buildingBlockID != -1)
                    continue;
                FloodFillStreetNodes(x + i, y + j, w, h, ID, data);
            }
        }
    }

    /// <summary>
    /// Adds root, then scans the four directions from a random start. At most one unassigned
    /// neighbour joins, and only if its axis size is below 3. root.neighbors must already be set by
    /// FindNeighbors.
    /// </summary>
    void ConnectAreas(AreaNode root, BuildingNode building, int hSize, int vSize, int ID) {
        root.groupID = ID;
        building.areaNodes.Add(root);
        
        int dir = random.Next(0, 4);

        for(int i = 0; i < 4; i++) {
            int idx = (dir + i) % 4;
            if (root.neighbors[idx] != null && root.neighbors[idx].groupID == -1) {
                // Odd directions (±x) are checked against hSize, even ones (±z) against vSize.
                int horizontal = (idx % 2 == 0) ? 0 : 1;
                int vertical = (idx % 2 == 0) ? 1 : 0;

                if(horizontal == 1) {
                    if(hSize < 3) {
                        root.neighbors[idx].groupID = ID;
                        building.areaNodes.Add(root.neighbors[idx]);
                        break;
                    }
                }else if(vertical == 1) {
                    if (vSize < 3) {
                        root.neighbors[idx].groupID = ID;
                        building.areaNodes.Add(root.neighbors[idx]);
                        break;
                    }
                }
                
            }
        }
    }
    

    /// <summary>
    /// Returns early after the first full run, so boxes are built once per component. The material
    /// is still created on every call.
    /// </summary>
    void CreateBorders() {
        occluderBlockMaterial = new Material(Shader.Find("Custom/Black"));
        if (bordersCreated)
            return;

        List<MeshCollider> sortMeshes = new List<MeshCollider>();

        foreach(MeshCollider mesh in GetComponentsInChildren<MeshCollider>()) {
            if (mesh.enabled) {
                sortMeshes.Add(mesh);
                mesh.enabled = false;
            }
        }

        foreach(MeshCollider col in sortMeshes) {
            col.enabled = true;
        }

        Debug.Log("Length = " + length);
        int multiplierBorder = 10;
        float mappedLength = 1f / (float)multiplierBorder;
        // Samples every spacing/10 units, from -spacing to (length+2) × spacing minus one step.
        // With length 8 and spacing 8, that is -8 to 79.2 in steps of 0.8.
        for(int y = -1 * multiplierBorder; y < (length + 2) * multiplierBorder; y++) {
            for(int x = -1 * multiplierBorder; x < (length + 2) * multiplierBorder; x++) {
                //trace a ray down, if it does not hit anything, fill the spot with a void block
                Ray ray = new Ray(new Vector3((float)x * spacing * mappedLength, 100, (float)y * spacing * mappedLength), new Vector3(0, -1, 0));

                // A ray from height 100 straight down with no distance limit; a hit on any
                // collider counts as ground.
                if (!Physics.Raycast(ray)) {
                    GameObject voidObj = new GameObject("void");
                    voidObj.transform.parent = this.transform;
                    voidObj.transform.position = new Vector3((float)x * spacing * mappedLength, 0, (float)y * spacing * mappedLength);
                    MeshFilter voidFilter = voidObj.AddComponent<MeshFilter>();
                    MeshRenderer voidRenderer = voidObj.AddComponent<MeshRenderer>();

                    voidRenderer.sharedMaterial = occluderBlockMaterial;
                    voidRenderer.receiveShadows = false;
                    voidRenderer.castShadows = false;

                    Mesh voidMesh = new Mesh();
                    // sizeMultiplier also scales the height, so a box is 1.2 wide and 15 tall at
                    // spacing 8.
                    float sizeMultiplier = 1.5f;
                    float heightOffset = 10;
                    float halfSize = 0.5f * spacing * mappedLength;
                    voidMesh.vertices = new Vector3[] {
                        new Vector3(-halfSize, 0, -halfSize) * sizeMultiplier,
                        new Vector3(halfSize, 0, -halfSize) * sizeMultiplier,
                        new Vector3(halfSize, 0, halfSize) * sizeMultiplier,
                        new Vector3(-halfSize, 0, halfSize) * sizeMultiplier,

                        new Vector3(-halfSize, heightOffset, -halfSize) * sizeMultiplier,
                        new Vector3(halfSize, heightOffset, -halfSize) * sizeMultiplier,
                        new Vector3(halfSize, heightOffset, halfSize) * sizeMultiplier,
                        new Vector3(-halfSize, heightOffset, halfSize) * sizeMultiplier,
                    };

                    // Four side faces and a top; no bottom face.
                    voidMesh.triangles = new int[] {
                        0, 4, 7, 0, 7, 3,
                        3, 7, 6, 3, 6, 2,
                        2, 6, 5, 2, 5, 1,
                        1, 5, 4, 1, 4, 0,
                        4, 5, 6, 4, 6, 7,
                    };

                    voidMesh.RecalculateBounds();
                    voidMesh.RecalculateNormals();
                    voidFilter.mesh = voidMesh;

                    BoxCollider voidCollider = voidObj.AddComponent<BoxCollider>();
                }
            }
        }

        bordersCreated = true;
    }
    Material occluderBlockMaterial;

    bool bordersCreated = false;

    /// <summary>
    /// Generation runs once, when the component starts.
    /// </summary>
    void Start () {
        Generate(seed);
	}
	
	void Update () {
	
	}

    void OnDrawGizmos() {
    }

}
