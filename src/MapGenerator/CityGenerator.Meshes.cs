/*
 * Turns the active cells of the generator's grid into procedural ground meshes. BuildMeshes first
 * copies the properties of three biome materials into numbered slots of the shared street,
 * sidewalk and sidewalk-edge materials and sets their wetness from rain, then gathers the active
 * cells. Each Street cell takes its street neighbours in consecutive pairs. For each pair it
 * builds a road-edge strip, a road fill and a sidewalk-edge strip, and outside lab-map biomes also
 * sidelines, lane lines and random crosswalks. Park cells get fill meshes only. A last pass over
 * the whole grid lays flat sidewalk quads under a new meshRoot on every active cell and on
 * inactive cells next to one; strip shapes come from SolveCurve, CalculateSpacing and GetPoint,
 * and vertex colours from CalculateVertexWeight.
 */
namespace MapGenerator
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    public partial class CityGenerator : MonoBehaviour
    {
        /// <summary>
        /// Needs activeBiomes to hold at least three entries, because slots 0 to 2 are read
        /// directly; entries past the third are only logged. startPosition and endPosition serve
        /// only as arguments to CalculateVertexWeight for every vertex. Each mesh is a
        /// ProceduralMesh on a new GameObject, filled between BeginEditMesh and EndEditMesh.
        /// Street, park and lane meshes are parented to this object, crosswalks to
        /// Game.Instance.otherObjects, and the per-cell quads to meshRoot.
        /// </summary>
        private void BuildMeshes(Vector3 startPosition, Vector3 endPosition)
        {
            // Logs the name of every active biome, including any beyond the three whose properties
            // are copied below.
            for (int i = 0; i < this.activeBiomes.Length; i++)
            {
                Debug.Log("Biome " + i + " = " + this.activeBiomes[i].name);
            }
            // The street material holds three sets of properties suffixed 0, 1 and 2. Each set is
            // read from the same-named unsuffixed property of the matching biome's street
            // material, so biome i always fills slot i. Textures, texture scales, mask and decal
            // data, mask scale, glossiness, metallic and colour are all copied this way.
            this.streetMaterial.SetTexture("_Tex0", this.activeBiomes[0].streetMaterial.GetTexture("_Tex"));
            this.streetMaterial.SetTexture("_Tex1", this.activeBiomes[1].streetMaterial.GetTexture("_Tex"));
            this.streetMaterial.SetTexture("_Tex2", this.activeBiomes[2].streetMaterial.GetTexture("_Tex"));
            this.streetMaterial.SetTextureScale("_Tex0", this.activeBiomes[0].streetMaterial.GetTextureScale("_Tex"));
            this.streetMaterial.SetTextureScale("_Tex1", this.activeBiomes[1].streetMaterial.GetTextureScale("_Tex"));
            this.streetMaterial.SetTextureScale("_Tex2", this.activeBiomes[2].streetMaterial.GetTextureScale("_Tex"));
            this.streetMaterial.SetTexture("_Normal0", this.activeBiomes[0].streetMaterial.GetTexture("_Normal"));
            this.streetMaterial.SetTexture("_Normal1", this.activeBiomes[1].streetMaterial.GetTexture("_Normal"));
            this.streetMaterial.SetTexture("_Normal2", this.activeBiomes[2].streetMaterial.GetTexture("_Normal"));
            this.streetMaterial.SetTexture("_Mask0", this.activeBiomes[0].streetMaterial.GetTexture("_Mask"));
            this.streetMaterial.SetTexture("_Mask1", this.activeBiomes[1].streetMaterial.GetTexture("_Mask"));
            this.streetMaterial.SetTexture("_Mask2", this.activeBiomes[2].streetMaterial.GetTexture("_Mask"));
            this.streetMaterial.SetTextureScale("_Mask0", this.activeBiomes[0].streetMaterial.GetTextureScale("_Mask"));
            this.streetMaterial.SetTextureScale("_Mask1", this.activeBiomes[1].streetMaterial.GetTextureScale("_Mask"));
            this.streetMaterial.SetTextureScale("_Mask2", this.activeBiomes[2].streetMaterial.GetTextureScale("_Mask"));
            this.streetMaterial.SetTexture("_Decal0", this.activeBiomes[0].streetMaterial.GetTexture("_Decal"));
            this.streetMaterial.SetTexture("_Decal1", this.activeBiomes[1].streetMaterial.GetTexture("_Decal"));
            this.streetMaterial.SetTexture("_Decal2", this.activeBiomes[2].streetMaterial.GetTexture("_Decal"));
            this.streetMaterial.SetTextureScale("_Decal0", this.activeBiomes[0].streetMaterial.GetTextureScale("_Decal"));
            this.streetMaterial.SetTextureScale("_Decal1", this.activeBiomes[1].streetMaterial.GetTextureScale("_Decal"));
            this.streetMaterial.SetTextureScale("_Decal2", this.activeBiomes[2].streetMaterial.GetTextureScale("_Decal"));
            this.streetMaterial.SetFloat("_MaskScale0", this.activeBiomes[0].streetMaterial.GetFloat("_MaskScale"));
            this.streetMaterial.SetFloat("_MaskScale1", this.activeBiomes[1].streetMaterial.GetFloat("_MaskScale"));
            this.streetMaterial.SetFloat("_MaskScale2", this.activeBiomes[2].streetMaterial.GetFloat("_MaskScale"));
            this.streetMaterial.SetFloat("_Glossiness0", this.activeBiomes[0].streetMaterial.GetFloat("_Glossiness"));
            this.streetMaterial.SetFloat("_Glossiness1", this.activeBiomes[1].streetMaterial.GetFloat("_Glossiness"));
            this.streetMaterial.SetFloat("_Glossiness2", this.activeBiomes[2].streetMaterial.GetFloat("_Glossiness"));
            this.streetMaterial.SetFloat("_Metallic0", this.activeBiomes[0].streetMaterial.GetFloat("_Metallic"));
            this.streetMaterial.SetFloat("_Metallic1", this.activeBiomes[1].streetMaterial.GetFloat("_Metallic"));
            this.streetMaterial.SetFloat("_Metallic2", this.activeBiomes[2].streetMaterial.GetFloat("_Metallic"));
            this.streetMaterial.SetColor("_Color0", this.activeBiomes[0].streetMaterial.GetColor("_Color"));
            this.streetMaterial.SetColor("_Color1", this.activeBiomes[1].streetMaterial.GetColor("_Color"));
            this.streetMaterial.SetColor("_Color2", this.activeBiomes[2].streetMaterial.GetColor("_Color"));
            // The sidewalk material is filled the same way from each biome's sidewalkMaterial. The
            // property order differs from the street block, which changes nothing because every
            // call sets a distinct property.
            this.sideWalkMaterial.SetTexture("_Tex0", this.activeBiomes[0].sidewalkMaterial.GetTexture("_Tex"));
            this.sideWalkMaterial.SetTexture("_Tex1", this.activeBiomes[1].sidewalkMaterial.GetTexture("_Tex"));
            this.sideWalkMaterial.SetTexture("_Tex2", this.activeBiomes[2].sidewalkMaterial.GetTexture("_Tex"));
            this.sideWalkMaterial.SetTexture("_Normal0", this.activeBiomes[0].sidewalkMaterial.GetTexture("_Normal"));
            this.sideWalkMaterial.SetTexture("_Normal1", this.activeBiomes[1].sidewalkMaterial.GetTexture("_Normal"));
            this.sideWalkMaterial.SetTexture("_Normal2", this.activeBiomes[2].sidewalkMaterial.GetTexture("_Normal"));
            this.sideWalkMaterial.SetTextureScale("_Tex0", this.activeBiomes[0].sidewalkMaterial.GetTextureScale("_Tex"));
            this.sideWalkMaterial.SetTextureScale("_Tex1", this.activeBiomes[1].sidewalkMaterial.GetTextureScale("_Tex"));
            this.sideWalkMaterial.SetTextureScale("_Tex2", this.activeBiomes[2].sidewalkMaterial.GetTextureScale("_Tex"));
            this.sideWalkMaterial.SetFloat("_Glossiness0", this.activeBiomes[0].sidewalkMaterial.GetFloat("_Glossiness"));
            this.sideWalkMaterial.SetFloat("_Glossiness1", this.activeBiomes[1].sidewalkMaterial.GetFloat("_Glossiness"));
            this.sideWalkMaterial.SetFloat("_Glossiness2", this.activeBiomes[2].sidewalkMaterial.GetFloat("_Glossiness"));
            this.sideWalkMaterial.SetFloat("_Metallic0", this.activeBiomes[0].sidewalkMaterial.GetFloat("_Metallic"));
            this.sideWalkMaterial.SetFloat("_Metallic1", this.activeBiomes[1].sidewalkMaterial.GetFloat("_Metallic"));
            this.sideWalkMaterial.SetFloat("_Metallic2", this.activeBiomes[2].sidewalkMaterial.GetFloat("_Metallic"));
            this.sideWalkMaterial.SetColor("_Color0", this.activeBiomes[0].sidewalkMaterial.GetColor("_Color"));
            this.sideWalkMaterial.SetColor("_Color1", this.activeBiomes[1].sidewalkMaterial.GetColor("_Color"));
            this.sideWalkMaterial.SetColor("_Color2", this.activeBiomes[2].sidewalkMaterial.GetColor("_Color"));
            this.sideWalkMaterial.SetTexture("_Mask0", this.activeBiomes[0].sidewalkMaterial.GetTexture("_Mask"));
            this.sideWalkMaterial.SetTexture("_Mask1", this.activeBiomes[1].sidewalkMaterial.GetTexture("_Mask"));
            this.sideWalkMaterial.SetTexture("_Mask2", this.activeBiomes[2].sidewalkMaterial.GetTexture("_Mask"));
            this.sideWalkMaterial.SetTextureScale("_Mask0", this.activeBiomes[0].sidewalkMaterial.GetTextureScale("_Mask"));
            this.sideWalkMaterial.SetTextureScale("_Mask1", this.activeBiomes[1].sidewalkMaterial.GetTextureScale("_Mask"));
            this.sideWalkMaterial.SetTextureScale("_Mask2", this.activeBiomes[2].sidewalkMaterial.GetTextureScale("_Mask"));
            this.sideWalkMaterial.SetTexture("_Decal0", this.activeBiomes[0].sidewalkMaterial.GetTexture("_Decal"));
            this.sideWalkMaterial.SetTexture("_Decal1", this.activeBiomes[1].sidewalkMaterial.GetTexture("_Decal"));
            this.sideWalkMaterial.SetTexture("_Decal2", this.activeBiomes[2].sidewalkMaterial.GetTexture("_Decal"));
            this.sideWalkMaterial.SetTextureScale("_Decal0", this.activeBiomes[0].sidewalkMaterial.GetTextureScale("_Decal"));
            this.sideWalkMaterial.SetTextureScale("_Decal1", this.activeBiomes[1].sidewalkMaterial.GetTextureScale("_Decal"));
            this.sideWalkMaterial.SetTextureScale("_Decal2", this.activeBiomes[2].sidewalkMaterial.GetTextureScale("_Decal"));
            this.sideWalkMaterial.SetFloat("_MaskScale0", this.activeBiomes[0].sidewalkMaterial.GetFloat("_MaskScale"));
            this.sideWalkMaterial.SetFloat("_MaskScale1", this.activeBiomes[1].sidewalkMaterial.GetFloat("_MaskScale"));
            this.sideWalkMaterial.SetFloat("_MaskScale2", this.activeBiomes[2].sidewalkMaterial.GetFloat("_MaskScale"));
            // The sidewalk-edge material takes its three slots from each biome's
            // sidewalkBorderMaterial, with the same set of properties as the sidewalk.
            this.sideWalkEdgeMaterial.SetTexture("_Tex0", this.activeBiomes[0].sidewalkBorderMaterial.GetTexture("_Tex"));
            this.sideWalkEdgeMaterial.SetTexture("_Tex1", this.activeBiomes[1].sidewalkBorderMaterial.GetTexture("_Tex"));
            this.sideWalkEdgeMaterial.SetTexture("_Tex2", this.activeBiomes[2].sidewalkBorderMaterial.GetTexture("_Tex"));
            this.sideWalkEdgeMaterial.SetTexture("_Normal0", this.activeBiomes[0].sidewalkBorderMaterial.GetTexture("_Normal"));
            this.sideWalkEdgeMaterial.SetTexture("_Normal1", this.activeBiomes[1].sidewalkBorderMaterial.GetTexture("_Normal"));
            this.sideWalkEdgeMaterial.SetTexture("_Normal2", this.activeBiomes[2].sidewalkBorderMaterial.GetTexture("_Normal"));
            this.sideWalkEdgeMaterial.SetTextureScale("_Tex0", this.activeBiomes[0].sidewalkBorderMaterial.GetTextureScale("_Tex"));
            this.sideWalkEdgeMaterial.SetTextureScale("_Tex1", this.activeBiomes[1].sidewalkBorderMaterial.GetTextureScale("_Tex"));
            this.sideWalkEdgeMaterial.SetTextureScale("_Tex2", this.activeBiomes[2].sidewalkBorderMaterial.GetTextureScale("_Tex"));
            this.sideWalkEdgeMaterial.SetFloat("_Glossiness0", this.activeBiomes[0].sidewalkBorderMaterial.GetFloat("_Glossiness"));
            this.sideWalkEdgeMaterial.SetFloat("_Glossiness1", this.activeBiomes[1].sidewalkBorderMaterial.GetFloat("_Glossiness"));
            this.sideWalkEdgeMaterial.SetFloat("_Glossiness2", this.activeBiomes[2].sidewalkBorderMaterial.GetFloat("_Glossiness"));
            this.sideWalkEdgeMaterial.SetFloat("_Metallic0", this.activeBiomes[0].sidewalkBorderMaterial.GetFloat("_Metallic"));
            this.sideWalkEdgeMaterial.SetFloat("_Metallic1", this.activeBiomes[1].sidewalkBorderMaterial.GetFloat("_Metallic"));
            this.sideWalkEdgeMaterial.SetFloat("_Metallic2", this.activeBiomes[2].sidewalkBorderMaterial.GetFloat("_Metallic"));
            this.sideWalkEdgeMaterial.SetColor("_Color0", this.activeBiomes[0].sidewalkBorderMaterial.GetColor("_Color"));
            this.sideWalkEdgeMaterial.SetColor("_Color1", this.activeBiomes[1].sidewalkBorderMaterial.GetColor("_Color"));
            this.sideWalkEdgeMaterial.SetColor("_Color2", this.activeBiomes[2].sidewalkBorderMaterial.GetColor("_Color"));
            this.sideWalkEdgeMaterial.SetTexture("_Mask0", this.activeBiomes[0].sidewalkBorderMaterial.GetTexture("_Mask"));
            this.sideWalkEdgeMaterial.SetTexture("_Mask1", this.activeBiomes[1].sidewalkBorderMaterial.GetTexture("_Mask"));
            this.sideWalkEdgeMaterial.SetTexture("_Mask2", this.activeBiomes[2].sidewalkBorderMaterial.GetTexture("_Mask"));
            this.sideWalkEdgeMaterial.SetTextureScale("_Mask0", this.activeBiomes[0].sidewalkBorderMaterial.GetTextureScale("_Mask"));
            this.sideWalkEdgeMaterial.SetTextureScale("_Mask1", this.activeBiomes[1].sidewalkBorderMaterial.GetTextureScale("_Mask"));
            this.sideWalkEdgeMaterial.SetTextureScale("_Mask2", this.activeBiomes[2].sidewalkBorderMaterial.GetTextureScale("_Mask"));
            this.sideWalkEdgeMaterial.SetTexture("_Decal0", this.activeBiomes[0].sidewalkBorderMaterial.GetTexture("_Decal"));
            this.sideWalkEdgeMaterial.SetTexture("_Decal1", this.activeBiomes[1].sidewalkBorderMaterial.GetTexture("_Decal"));
            this.sideWalkEdgeMaterial.SetTexture("_Decal2", this.activeBiomes[2].sidewalkBorderMaterial.GetTexture("_Decal"));
            this.sideWalkEdgeMaterial.SetTextureScale("_Decal0", this.activeBiomes[0].sidewalkBorderMaterial.GetTextureScale("_Decal"));
            this.sideWalkEdgeMaterial.SetTextureScale("_Decal1", this.activeBiomes[1].sidewalkBorderMaterial.GetTextureScale("_Decal"));
            this.sideWalkEdgeMaterial.SetTextureScale("_Decal2", this.activeBiomes[2].sidewalkBorderMaterial.GetTextureScale("_Decal"));
            this.sideWalkEdgeMaterial.SetFloat("_MaskScale0", this.activeBiomes[0].sidewalkBorderMaterial.GetFloat("_MaskScale"));
            this.sideWalkEdgeMaterial.SetFloat("_MaskScale1", this.activeBiomes[1].sidewalkBorderMaterial.GetFloat("_MaskScale"));
            this.sideWalkEdgeMaterial.SetFloat("_MaskScale2", this.activeBiomes[2].sidewalkBorderMaterial.GetFloat("_MaskScale"));
            // All three shared materials get the same rain value as _Wet after the per-biome
            // copies, so wetness is uniform across the three biome slots.
            this.streetMaterial.SetFloat("_Wet", this.rain);
            this.sideWalkMaterial.SetFloat("_Wet", this.rain);
            this.sideWalkEdgeMaterial.SetFloat("_Wet", this.rain);
            int x;
            int y;
            // Walks the grid in the flat order given by X(i) and Y(i) for i below cellLength and
            // keeps only active cells. This list order decides the order in which the street and
            // park objects are created below.
            List<Cell> activeCells = new List<Cell>();
            for (int i = 0; i < cellLength; i++)
            {
                x = X(i);
                y = Y(i);
                if (cells[x, y].isActive)
                {
                    activeCells.Add(cells[x, y]);
                }
            }
            // foundAll, initNeighborCount and smoothSteps drive the smoothing passes that split
            // Park connections with helper cells. initNeighborCount keeps the starting cell count
            // only for the closing log message.
            bool foundAll = false;
            int initNeighborCount = activeCells.Count;
            int smoothSteps = 0;
            // Runs once per smoothing step, so the value given to smoothSteps just above decides
            // how many rounds of helper insertion happen.
            for (int step = 0; step < smoothSteps; step++)
            {
                foundAll = false;
                // A scan over the list stops as soon as one helper is added and starts again from
                // index 0, because inserting a helper rewires connections of cells already
                // visited. The pass ends only after a full scan adds nothing.
                while (!foundAll)
                {
                    foundAll = true;
                    int k = activeCells.Count;
                    for (int i = 0; i < activeCells.Count; i++)
                    {
                        // Only Park cells with at least two neighbours are candidates for
                        // splitting.
                        if (activeCells[i].cellType == Cell.CellType.Park)
                        {
                            List<Cell> neighbors = activeCells[i].GetNeighbors();
                            if (neighbors.Count >= 2)
                            {
                                
                                for (int j = 0; j < activeCells[i].connections.Length; j++)
                                {
                                    if (activeCells[i].connections[j] != null && !activeCells[i].connections[j].isHelper)
                                    {
                                        // dot stays 1 unless the cell has exactly two neighbours.
                                        // In that case it is the cosine between the directions
                                        // from each neighbour to the cell: about -1 when the
                                        // neighbours sit straight across, and 0 for a right-angle
                                        // bend.
                                        float dot = 1;
                                        if (neighbors.Count == 2)
                                        {
                                            dot = Vector3.Dot((activeCells[i].position - neighbors[0].position).normalized,
                                                              (activeCells[i].position - neighbors[1].position).normalized);
                                        }
                                        // A connection is split when the bend is not near a right
                                        // angle (absolute cosine at least 0.33) and the two cells'
                                        // spacing differ by at least 0.2. Example: spacings 1.0
                                        // and 0.7 differ by 0.3 and qualify. For cells with more
                                        // than two neighbours dot is 1, so only the spacing test
                                        // applies.
                                        if (Mathf.Abs(dot) >= 0.33f && Mathf.Abs(activeCells[i].spacing - activeCells[i].connections[j].spacing) >= 0.2f)
                                        {
                                            
                                            // On the first step any qualifying connection is
                                            // split. On later steps, both ends must have fewer
                                            // than three neighbours.
                                            if (step == 0 || (activeCells[i].GetNeighbors().Count < 3 && activeCells[i].connections[j].GetNeighbors().Count < 3))
                                            {
                                                Cell helperCell = new Cell();
                                                Vector3 direction = (activeCells[i].connections[j].position - activeCells[i].position).normalized;
                                                // Both branches of the ternary give 0.5, so the
                                                // helper sits at the midpoint between the cell and
                                                // its connection and takes that point as its centre
                                                // too.
                                                helperCell.position = Vector3.Lerp(activeCells[i].position, activeCells[i].connections[j].position, activeCells[i].spacing > activeCells[i].connections[j].spacing ? 0.5f : 0.5f);
                                                helperCell.centerPont = helperCell.position;
                                                // isHelper marks the new cell so links into it fail
                                                // the isHelper test for the rest of this step, which
                                                // keeps the same link from being split over and
                                                // over.
                                                helperCell.isHelper = true;
                                                helperCell.isActive = true;
                                                helperCell.biomeWeight = activeCells[i].biomeWeight;
                                                helperCell.biomeWeight = activeCells[i].biomeWeight;
                                                // Spacing takes the smaller of the two ends, so a
                                                // helper's spacing never exceeds either neighbour's.
                                                helperCell.spacing = Mathf.Min(activeCells[i].connections[j].spacing, activeCells[i].spacing);
                                                helperCell.cellType = Cell.CellType.Park;

                                                Cell gcell = activeCells[i].connections[j];
                                                // Connection slots are four directions, and index j
                                                // and (j + 2) % 4 are opposite. The helper points
                                                // along j to the far cell and back along the
                                                // opposite slot to this cell. Example: j = 1 links
                                                // slot 1 to the far cell and slot 3 to this cell;
                                                // the other two slots stay null.
                                                helperCell.connections = new Cell[4];
                                                helperCell.connections[j] = gcell;
                                                helperCell.connections[(j + 2) % 4] = activeCells[i];

                                                // Both original ends are rewired to the helper, so
                                                // the direct link is replaced by the chain cell,
                                                // helper, far cell. The helper is appended to the
                                                // list so later scans and mesh building include it.
                                                activeCells[i].connections[j] = helperCell;
                                                gcell.connections[(j + 2) % 4] = helperCell;
                                                activeCells.Add(helperCell);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // A changed count means this cell's loop added a helper, which forces the
                        // restart from index 0.
                        if (activeCells.Count != k)
                        {
                            foundAll = false;
                            break;
                        }
                    }

                    if (foundAll)
                    {
                        // On the last step, once a full scan adds nothing, the new total is logged
                        // against the starting count and the pass ends.
                        if(step == smoothSteps - 1)
                        {
                            Debug.Log("Smoothing the street network finished. Count = " + k + " (was " + initNeighborCount + ")");
                            break;
                        }
                    }
                }
                // Clearing every helper flag after a step lets the next step also split links that
                // lead to cells inserted earlier.
                for(int i = 0; i < activeCells.Count; i++)
                {
                    activeCells[i].isHelper = false;
                }
            }
            
            // Stores the final list, helpers included, in the class field smoothedDebugCells.
            smoothedDebugCells = activeCells;


            // uvTile scales the along-strip UV distance of the sidewalk edge and is also passed
            // twice to each cell-quad vertex.
            float uvTile = 1f;
            // meshRoot collects the per-cell sidewalk quads of the final pass. Street, park and
            // lane meshes are parented straight to this object instead.
            meshRoot = new GameObject("Meshes");
            meshRoot.transform.parent = transform;
            // Every curved strip samples divisions + 1 = 25 rows of two vertices, giving 50
            // vertices joined by 48 triangles.
            int divisions = 24;
            // The offsets below are passed as GetPoint's fifth argument and counted down from
            // halfWidth * spacing: edgeOffset is 0.05 and offsetSidewalk is 0.075. The sidelines
            // go a further offset2 (0.1) plus offset (0.025) in.
            float halfWidth = sideWalkEdgeWidth;
            float curveAOffset = 0f;
            float curveBOffset = 1f;
            float edgeOffset = 0.05f;
            float offsetSidewalk = 0.025f + edgeOffset;
            float offset = 0.025f;
            float offset2 = 0.1f;
            // Base colours for CalculateVertexWeight: white for fills, and two greys for the first
            // and second row of the edge strips.
            Color color1 = Color.white;
            Color streetEdgeColor1 = new Color(0.7f, 0.7f, 0.7f, 1f);
            Color streetEdgeColor2 = new Color(0.9f, 0.9f, 0.9f, 1f);
            // A cosine above anglethreshold (0.5, meaning less than 60 degrees between two
            // neighbour directions) makes strips use the fixed curve parameters 0.1 and 0.9
            // instead of SolveCurve's values.
            float anglethreshold = 0.5f;
            for (int i = 0; i < activeCells.Count; i++)
            {
                Cell cell = activeCells[i];
                // Both branches below replace this list with a type-filtered one. Cells of any
                // other type build nothing in this loop.
                List<Cell> neighbors = activeCells[i].GetNeighbors();
                if (cell.cellType == Cell.CellType.Street)
                {
                    // Only Street neighbours shape the road, so a street cell next to a park cell
                    // builds no strip toward the park.
                    neighbors = activeCells[i].GetNeighbors(Cell.CellType.Street);

                    // Each neighbour is paired with the next in list order, wrapping at the end,
                    // so n street neighbours give n corner pieces. With a single neighbour, j and
                    // k both point at it and dot is 1.
                    for (int j = 0; j < neighbors.Count; j++)
                    {
                        int k = (j + 1) % neighbors.Count;

                        // Cosine between the directions to the paired neighbours: about -1 for a
                        // straight road, 0 for a right angle, near 1 for a sharp fold.
                        float dot  = Vector3.Dot( (neighbors[j].position - cell.position).normalized ,(neighbors[k].position - cell.position).normalized);

                        GameObject go = new GameObject("Street Mesh");
                        MeshGenerator.ProceduralMesh mesh = go.AddComponent<MeshGenerator.ProceduralMesh>();
                        // Position is set before parenting; assigning transform.parent keeps world
                        // position, so the mesh origin stays on the cell. Every world point from
                        // GetPoint is converted into this local space by InverseTransformPoint.
                        mesh.transform.position = cell.position;
                        mesh.transform.parent = transform;
                        mesh.forceLocalSpace = false;
                        mesh.material = streetMaterial;
                        mesh.BeginEditMesh();
                        for (int i2 = 0; i2 <= divisions; i2++)
                        {
                            float f = (float)i2 / (float)divisions;
                            Vector3 vector = Vector3.zero;

                            float A = curveAOffset;
                            float B = curveBOffset;
                            // SolveCurve's arguments do not involve f, so A and B come out the
                            // same for every row of the strip.
                            SolveCurve(out A, out B, cell, neighbors[j], neighbors[k], 1f / 3f, halfWidth * 0.4f, halfWidth * 3f);
                            // && binds tighter than ||, so this is true when dot > 0.5 for any
                            // neighbour count, or when there are exactly two neighbours and dot <
                            // -0.5. Example: two neighbours straight across (dot -1) or a junction
                            // pair 45 degrees apart (dot 0.71) get A = 0.1 and B = 0.9. A two-way
                            // right-angle bend (dot 0) keeps SolveCurve's values.
                            if ((neighbors.Count != 2 && dot > anglethreshold) || (neighbors.Count == 2 && dot < -0.5f || dot > 0.5f))
                            {
                                A = 0.1f;
                                B = 0.9f;
                            }

                            // spacing is looked up per row from f, the 0-to-1 position along the
                            // pair's curve, so the width given to GetPoint can differ from row to
                            // row.
                            float spacing = CalculateSpacing(cell, neighbors[j], neighbors[k], f);

                            // This first strip lies between offsets halfWidth * spacing - 0.05 and
                            // - 0.075. Its UVs are the local x and z, so the texture is mapped
                            // from above rather than along the curve.
                            Vector3 p1 = mesh.transform.InverseTransformPoint(GetPoint(cell, neighbors[j], neighbors[k], f, halfWidth * spacing - edgeOffset, 0.5f, 1f, A, B));
                            Vector3 p2 = mesh.transform.InverseTransformPoint(GetPoint(cell, neighbors[j], neighbors[k], f, halfWidth * spacing - offsetSidewalk, 0.5f, 1f, A, B));
                            // Vertices go in pairs: the first of row i2 at index 2 * i2 and the
                            // second at 2 * i2 + 1. The triangle loop depends on this order.
                            mesh.AddVertex(p1, Vector3.up, new Vector2(p1.x, p1.z), CalculateVertexWeight(p1, startPosition, endPosition, streetEdgeColor1));
                            mesh.AddVertex(p2, Vector3.up, new Vector2(p2.x, p2.z), CalculateVertexWeight(p2, startPosition, endPosition, streetEdgeColor2));
                        }


                        // Each pair of rows becomes a quad of two triangles: (row i2 first, row
                        // i2+1 second, row i2 second) and (row i2 first, row i2+1 first, row i2+1
                        // second). Swapping two indices within a triangle flips its winding and so
                        // which side is front-facing.
                        for (int i2 = 0; i2 < divisions; i2++)
                        {
                            mesh.AddTriangles(new int[]
                            {
                                    i2 * 2,
                                    (i2 + 1) * 2 + 1,
                                    i2 * 2 + 1
                            });

                            mesh.AddTriangles(new int[]
                            {
                                    i2 * 2,
                                    (i2 + 1) * 2,
                                    (i2 + 1) * 2 + 1
                            });
                        }


                        // The next strip's indices start after the 50 vertices of the first, so
                        // offset3 is added to each of its triangle indices.
                        int offset3 = mesh.vertexBuf.Count;

                        // Dead ends and junctions (any count other than two) fill from the
                        // sidewalk-offset row toward the cell centre. Two-way cells use the j == 0
                        // branch instead.
                        if (neighbors.Count != 2)                        
                        {                           
                            for (int i2 = 0; i2 <= divisions; i2++)
                            {
                                float f = (float)i2 / (float)divisions;

                                float A = curveAOffset;
                                float B = curveBOffset;
                                SolveCurve(out A, out B, cell, neighbors[j], neighbors[k], 1f / 3f, halfWidth * 0.4f, halfWidth * 3f);
                                // Inside this branch neighbors.Count is not 2, so only dot > 0.5
                                // switches to the fixed curve parameters.
                                if (dot > anglethreshold || neighbors.Count == 2)
                                {
                                    A = 0.1f;
                                    B = 0.9f;
                                }

                                float spacing = CalculateSpacing(cell, neighbors[j], neighbors[k], f);

                                Vector3 p1 = mesh.transform.InverseTransformPoint(GetPoint(cell, neighbors[j], neighbors[k], f, halfWidth * spacing - offsetSidewalk, 0.5f, 1f, A, B));
                                Vector3 p2 = Vector3.zero;
                                // The inner row runs from the midpoint toward neighbour j, in to
                                // the cell centre, then out to the midpoint toward neighbour k, so
                                // the fill fans around the corner. Example with 24 divisions: i2 =
                                // 0 gives the j midpoint, i2 = 6 halfway from there to the centre,
                                // i2 = 12 the centre, and i2 = 24 the k midpoint.
                                if (neighbors.Count > 1)
                                {
                                    if (i2 < divisions / 2)
                                    {
                                        p2 = Vector3.Lerp(Vector3.Lerp(cell.position, neighbors[j].position, 0.5f), cell.position, ((float)i2 / (float)divisions) * 2f);
                                    }
                                    else
                                    {
                                        Vector3 m = Vector3.Lerp(cell.position, neighbors[k].position, 0.5f);
                                        p2 = Vector3.Lerp(cell.position, m, ((float)i2 - divisions / 2f) / divisions * 2f);
                                    }
                                }
                                else
                                {
                                    // With one neighbour every inner point is the midpoint toward
                                    // it, so the fill narrows to that single point.
                                    p2 = Vector3.Lerp(cell.position, neighbors[j].position, 0.5f);
                                }
                                // Either way p2 ends up in the mesh's local space. The fan points
                                // above were still world positions until this step.
                                if (neighbors.Count == 2)
                                {
                                    p2 = mesh.transform.InverseTransformPoint(GetPoint(cell, neighbors[j], neighbors[k], f, 0, 0.5f, 1f, 0.1f, 0.9f));
                                }
                                else
                                {
                                    p2 = mesh.transform.InverseTransformPoint(p2);
                                }

                                mesh.AddVertex(p1, Vector3.up, new Vector2(p1.x, p1.z), CalculateVertexWeight(p1, startPosition, endPosition, color1));
                                mesh.AddVertex(p2, Vector3.up, new Vector2(p2.x, p2.z), CalculateVertexWeight(p2, startPosition, endPosition, color1));
                            }
                            for (int i2 = 0; i2 < divisions; i2++)
                            {                                                               
                                mesh.AddTriangles(new int[]
                                {
                                    offset3 + i2 * 2,
                                    offset3 + (i2 + 1) * 2 + 1,
                                    offset3 + i2 * 2 + 1
                                });


                                mesh.AddTriangles(new int[]
                                {
                                    offset3 + i2 * 2,
                                    offset3 + (i2 + 1) * 2,
                                    offset3 + (i2 + 1) * 2 + 1
                                });
                            }
                        }
                        else if(j == 0)
                        {
                            // Two-way cells build one road fill only at j == 0, because the j == 1
                            // pair is the same two neighbours in reverse and would cover the same
                            // area again.
                            for (int i2 = 0; i2 <= divisions ; i2++)
                            {                               
                                float f = (float)i2 / (float)divisions;
                                float A = curveAOffset;
                                float B = curveBOffset;
                                // Each side uses its own curve: A and B for the j-to-k direction,
                                // and Aa and Ba solved with the neighbours swapped.
                                SolveCurve(out A, out B, cell, neighbors[j], neighbors[k], 1f / 3f, halfWidth * 0.4f, halfWidth * 3f);
                                float Aa = curveAOffset;
                                float Ba = curveBOffset;
                                SolveCurve(out Aa, out Ba, cell, neighbors[k], neighbors[j], 1f / 3f, halfWidth * 0.4f, halfWidth * 3f);
                                // Only near-straight roads (dot below -0.5, more than 120 degrees
                                // apart) switch both sides to 0.1 and 0.9.
                                if (dot < -0.5f)
                                {
                                    A = 0.1f;
                                    B = 0.9f;

                                    Aa = 0.1f;
                                    Ba = 0.9f;
                                }

                                // The opposite side is sampled at 1 - f in reversed order, so each
                                // row joins points facing each other across the cell. f stays
                                // within 0 to 1, so the Abs leaves the value unchanged.
                                float spacing1 = CalculateSpacing(cell, neighbors[j], neighbors[k], f);
                                float spacing2 = CalculateSpacing(cell, neighbors[k], neighbors[j], Mathf.Abs(1 - f));

                                // Each row sits at the sidewalk offset of its own side, so the
                                // fill spans from one side's offset row to the other's.
                                Vector3 p1 = mesh.transform.InverseTransformPoint(GetPoint(cell, neighbors[j], neighbors[k], f, halfWidth * spacing1 - offsetSidewalk,0.5f,1f,A,B));
                                Vector3 p2 = mesh.transform.InverseTransformPoint(GetPoint(cell, neighbors[k], neighbors[j], 1 - f, halfWidth * spacing2 - offsetSidewalk, 0.5f, 1f,Aa,Ba));
                                mesh.AddVertex(p1, Vector3.up, new Vector2(p1.x, p1.z), CalculateVertexWeight(p1, startPosition, endPosition, color1));
                                mesh.AddVertex(p2, Vector3.up, new Vector2(p2.x, p2.z), CalculateVertexWeight(p2, startPosition, endPosition, color1));
                            }
                            for (int i2 = 0; i2 < divisions; i2++)
                            {
                                mesh.AddTriangles(new int[]
                                {
                                    offset3 + i2 * 2,
                                    offset3 + (i2 + 1) * 2 + 1,
                                    offset3 + i2 * 2 + 1
                                });


                                mesh.AddTriangles(new int[]
                                {
                                    offset3 + i2 * 2,
                                    offset3 + (i2 + 1) * 2,
                                    offset3 + (i2 + 1) * 2 + 1
                                });
                            }
                        }
                        // Closes the road mesh with the first strip and, where built, the fill.
                        // For a two-way cell at j == 1 it holds only the strip.
                        mesh.EndEditMesh();

                        // offsetOuter accumulates along-strip distance for the edge UVs. prevPoint
                        // holds the previous second-row point to measure from.
                        float offsetOuter = 0;
                        Vector3 prevPoint = Vector3.zero;
                        // The mesh variable is reused for the sidewalk-edge strip now that the
                        // road mesh has been closed.
                        GameObject go2 = new GameObject("Sidewalk edge Mesh");
                        mesh = go2.AddComponent<MeshGenerator.ProceduralMesh>();
                        mesh.transform.position = cell.position;
                        mesh.transform.parent = transform;
                        mesh.forceLocalSpace = false;
                        mesh.material = sideWalkEdgeMaterial;
                        mesh.BeginEditMesh();
                        
                        for (int i2 = 0; i2 <= divisions ; i2++)
                        {
                            float f = (float)i2 / (float)divisions;

                            Vector3 vector = Vector3.zero;

                            float A = curveAOffset;
                            float B = curveBOffset;
                            SolveCurve(out A, out B, cell, neighbors[j], neighbors[k], 1f / 3f, halfWidth * 0.4f, halfWidth * 3f);
                            // Uses the same curve choice and spacing as the road strip, so both
                            // strips follow the same line.
                            if ((neighbors.Count != 2 && dot > anglethreshold) || (neighbors.Count == 2 && dot < -0.5f || dot > 0.5f))
                            {
                                A = 0.1f;
                                B = 0.9f;
                            }

                            float spacing = CalculateSpacing(cell, neighbors[j], neighbors[k], f);

                            // This strip runs from halfWidth * spacing down to 0.05 less, so it
                            // meets the road's first strip along the -0.05 row.
                            Vector3 p1 = mesh.transform.InverseTransformPoint(GetPoint(cell, neighbors[j], neighbors[k], f, halfWidth * spacing, 0.5f, 1f, A, B));
                            Vector3 p2 = mesh.transform.InverseTransformPoint(GetPoint(cell, neighbors[j], neighbors[k], f, halfWidth * spacing - edgeOffset, 0.5f, 1f, A, B));

                            // u grows by a tenth of the distance between consecutive second-row
                            // points, times uvTile, so the texture repeats with length instead of
                            // stretching. Example: rows 0.4 apart add 0.04 each, 0.96 over the 24
                            // steps.
                            if (i2 > 0)
                            {
                                offsetOuter += Vector3.Distance(prevPoint, p2) * uvTile * 0.1f;
                            }

                            prevPoint = p2;

                            vector = mesh.transform.InverseTransformPoint(vector);
                            // v is 1 on the first row and 0 on the second, so the texture's height
                            // spans the strip's width.
                            mesh.AddVertex(p1, Vector3.up, new Vector2(offsetOuter, 1f), CalculateVertexWeight(p1, startPosition, endPosition, streetEdgeColor1));
                            mesh.AddVertex(p2, Vector3.up,new Vector2(offsetOuter, 0f), CalculateVertexWeight(p2, startPosition, endPosition, streetEdgeColor2));
                        }
                       
                        for (int i2 = 0; i2 < divisions; i2++)
                        {
                            mesh.AddTriangles(new int[]
                            {
                                    i2 * 2,
                                    (i2 + 1) * 2 + 1,
                                    i2 * 2 + 1
                            });


                            mesh.AddTriangles(new int[]
                            {
                                    i2 * 2,
                                    (i2 + 1) * 2,
                                    (i2 + 1) * 2 + 1
                            });
                        }
                        mesh.EndEditMesh();


                        // Biomes flagged labMap get no sidelines, lanes or crosswalks.
                        if (!activeBiomes[activeCells[i].biomeIndex].labMap)
                        {
                            go2 = new GameObject("Street sidelines");
                            mesh = go2.AddComponent<MeshGenerator.ProceduralMesh>();
                            mesh.transform.position = cell.position;
                            mesh.transform.parent = transform;
                            mesh.forceLocalSpace = false;
                            // Sidelines share the biome's parkingZoneMaterial with the lane lines.
                            mesh.material = activeBiomes[activeCells[i].biomeIndex].parkingZoneMaterial;
                            mesh.BeginEditMesh();
                            for (int i2 = 0; i2 <= divisions; i2++)
                            {
                                float f = (float)i2 / (float)divisions;

                                Vector3 vector = Vector3.zero;

                                float A = curveAOffset;
                                float B = curveBOffset;
                                SolveCurve(out A, out B, cell, neighbors[j], neighbors[k], 1f / 3f, halfWidth * 0.4f, halfWidth * 3f);
                                if ((neighbors.Count != 2 && dot > anglethreshold) || (neighbors.Count == 2 && dot < -0.5f || dot > 0.5f))
                                {
                                    A = 0.1f;
                                    B = 0.9f;
                                }

                                float spacing = CalculateSpacing(cell, neighbors[j], neighbors[k], f);

                                // A band 0.025 wide between offsets halfWidth * spacing - 0.15 and
                                // - 0.175, traced with the same curve as the strips above.
                                Vector3 p1 = mesh.transform.InverseTransformPoint(GetPoint(cell, neighbors[j], neighbors[k], f, halfWidth * spacing - edgeOffset - offset2, 0.5f, 1f, A, B));
                                Vector3 p2 = mesh.transform.InverseTransformPoint(GetPoint(cell, neighbors[j], neighbors[k], f, halfWidth * spacing - edgeOffset - offset2 - offset, 0.5f, 1f, A, B));

                                vector = mesh.transform.InverseTransformPoint(vector);
                                // offsetOuter is not advanced in this loop, so every row gets the
                                // u value the edge strip finished with.
                                mesh.AddVertex(p1, Vector3.up, new Vector2(offsetOuter, 1f), CalculateVertexWeight(p1, startPosition, endPosition, streetEdgeColor1));
                                mesh.AddVertex(p2, Vector3.up,new Vector2(offsetOuter, 0f), CalculateVertexWeight(p2, startPosition, endPosition, streetEdgeColor2));
                            }

                            for (int i2 = 0; i2 < divisions; i2++)
                            {
                                mesh.AddTriangles(new int[]
                                {
                                    i2 * 2,
                                    (i2 + 1) * 2 + 1,
                                    i2 * 2 + 1
                                });


                                mesh.AddTriangles(new int[]
                                {
                                    i2 * 2,
                                    (i2 + 1) * 2,
                                    (i2 + 1) * 2 + 1
                                });
                            }
                            mesh.EndEditMesh();
                        }
                    }

                    // Lane lines need a two-way street cell whose own spacing is above 0.6. They
                    // use neighbours 0 and 1 directly.
                    if (!activeBiomes[activeCells[i].biomeIndex].labMap && neighbors.Count == 2 && activeCells[i].spacing > 0.6f)
                    {
                        float halfWidthParking = halfWidth * 0.5f;
                        int nj = 0;
                        int nk = 1;
                        // dotParking plays the role of dot for this pair. With exactly two
                        // neighbours, the test below is true only when dotParking lies outside
                        // -0.5 to 0.5.
                        float dotParking = Vector3.Dot((neighbors[nj].position - cell.position).normalized, (neighbors[nk].position - cell.position).normalized);

                        GameObject go3 = new GameObject("Lanes");
                        MeshGenerator.ProceduralMesh mesh2 = go3.AddComponent<MeshGenerator.ProceduralMesh>();
                        mesh2.transform.position = cell.position;
                        mesh2.transform.parent = transform;
                        mesh2.forceLocalSpace = false;
                        mesh2.material = activeBiomes[activeCells[i].biomeIndex].parkingZoneMaterial;
                        mesh2.BeginEditMesh();
                        // lastLaneOffset is the first vertex index of the current line: 0 for the
                        // first line, 50 for the second.
                        int lastLaneOffset = 0;
                        // u = 0 and u = 1 draw two thin lines mirrored about the curve, each
                        // between 0.0125 and 0.0425 on its own side.
                        for (int u = 0; u < 2; u++)
                        {
                            for (int i2 = 0; i2 <= divisions; i2++)
                            {
                                float f = (float)i2 / (float)divisions;
                                Vector3 vector = Vector3.zero;

                                float A = curveAOffset;
                                float B = curveBOffset;
                                SolveCurve(out A, out B, cell, neighbors[nj], neighbors[nk], 1f / 3f, halfWidth * 0.4f, halfWidth * 3f);
                                if ((neighbors.Count != 2 && dotParking > anglethreshold) || (neighbors.Count == 2 && dotParking < -0.5f || dotParking > 0.5f))
                                {
                                    A = 0.1f;
                                    B = 0.9f;
                                }

                                float spacing = CalculateSpacing(cell, neighbors[nj], neighbors[nk], f);

                                int laneDir = (u == 0) ? -1 : 1;

                                Vector3 p1 = mesh2.transform.InverseTransformPoint(GetPoint(cell, neighbors[nj], neighbors[nk], f, 0.0125f * laneDir, 0.5f, 1f, A, B));
                                Vector3 p2 = mesh2.transform.InverseTransformPoint(GetPoint(cell, neighbors[nj], neighbors[nk], f, 0.0425f * laneDir, 0.5f, 1f, A, B));

                                // The mirrored line stores each row's vertices in reverse order,
                                // so its triangles keep the same winding and face the same way as
                                // the first line's.
                                if (u == 0)
                                {
                                    mesh2.AddVertex(p1, Vector3.up, new Vector2(p1.x, p1.z), CalculateVertexWeight(p1, startPosition, endPosition, Color.white));
                                    mesh2.AddVertex(p2, Vector3.up, new Vector2(p2.x, p2.z), CalculateVertexWeight(p2, startPosition, endPosition, Color.white));
                                }
                                else
                                {
                                    mesh2.AddVertex(p2, Vector3.up, new Vector2(p2.x, p2.z), CalculateVertexWeight(p2, startPosition, endPosition, Color.white));
                                    mesh2.AddVertex(p1, Vector3.up, new Vector2(p1.x, p1.z), CalculateVertexWeight(p1, startPosition, endPosition, Color.white));
                                }
                            }
                            for (int i2 = 0; i2 < divisions; i2++)
                            {
                                mesh2.AddTriangles(new int[]
                                {
                                    lastLaneOffset + i2 * 2,
                                    lastLaneOffset + (i2 + 1) * 2 + 1,
                                    lastLaneOffset + i2 * 2 + 1
                                });


                                mesh2.AddTriangles(new int[]
                                {
                                    lastLaneOffset + i2 * 2,
                                    lastLaneOffset + (i2 + 1) * 2,
                                    lastLaneOffset + (i2 + 1) * 2 + 1
                                });
                            }

                            lastLaneOffset = mesh2.vertexBuf.Count;
                        }
                        mesh2.EndEditMesh();
                    }



                    // Crosswalks need at least two street neighbours. Each neighbour direction
                    // gets one independently with probability 0.4, so the result depends on
                    // UnityEngine.Random's state.
                    if (!activeBiomes[activeCells[i].biomeIndex].labMap && neighbors.Count > 1)
                    {
                        for(int ne = 0; ne < neighbors.Count; ne++)
                        {
                            if (Random.value < 0.4f)
                            {
                                // Placed a random 12.5 to 45 percent of the way toward the
                                // neighbour and flattened to y = 0.
                                Vector3 crossingPos = Vector3.Lerp(cell.position, neighbors[ne].position, Random.Range(0.125f, 0.45f));
                                crossingPos.y = 0f;
                                Vector3 neighborVec = (neighbors[ne].position - cell.position).normalized;
                                Vector3 crossNormal = Vector3.Cross(Vector3.up, neighborVec);
                                
                                GameObject crossingMeshGO = new GameObject("Crosswalk");
                                // Crosswalks are parented to Game.Instance.otherObjects rather
                                // than this generator, and rotated so local +z points toward the
                                // neighbour.
                                crossingMeshGO.transform.SetParent(Game.Instance.otherObjects);
                                crossingMeshGO.transform.position = crossingPos;
                                crossingMeshGO.transform.rotation = Quaternion.LookRotation(neighborVec, Vector3.up);
                                MeshGenerator.ProceduralMesh crossingMesh = crossingMeshGO.AddComponent<MeshGenerator.ProceduralMesh>();
                                crossingMesh.material = activeBiomes[activeCells[i].biomeIndex].crosswalkMaterial;
                                crossingMesh.BeginEditMesh();
                                // A local quad with x from -6 * sideWalkEdgeWidth to +6 *
                                // sideWalkEdgeWidth and z from 0 to 4. Example: a
                                // sideWalkEdgeWidth of 0.5 gives a 6-unit-wide quad with u running
                                // from 1.5 down to 0.
                                crossingMesh.AddVertex(new Vector3(-sideWalkEdgeWidth * 0.5f * 12f, 0f, 0f), Vector3.up, new Vector2(sideWalkEdgeWidth * 3f, 0f), Color.white);
                                crossingMesh.AddVertex(new Vector3(sideWalkEdgeWidth * 0.5f * 12, 0f, 0f), Vector3.up, new Vector2(0f, 0f), Color.white);
                                crossingMesh.AddVertex(new Vector3(sideWalkEdgeWidth * 0.5f * 12, 0f, 4f), Vector3.up, new Vector2(0f, 1f), Color.white);
                                crossingMesh.AddVertex(new Vector3(-sideWalkEdgeWidth * 0.5f * 12, 0f, 4f), Vector3.up, new Vector2(sideWalkEdgeWidth * 3f, 1f), Color.white);
                                // Vertices go around the quad corner by corner, so triangles
                                // (0,3,2) and (0,2,1) cover it along the 0–2 diagonal.
                                crossingMesh.AddTriangles(new int[] { 0, 3, 2, 0, 2, 1 });
                                crossingMesh.EndEditMesh();
                            }
                        }
                    }
                }

                else if (cell.cellType == Cell.CellType.Park)
                {
                    // Park cells build fills from Park neighbours only, with the street material
                    // and half the street width. They get no edge strips, lines or crosswalks.
                    neighbors = cell.GetNeighbors(Cell.CellType.Park);

                    for (int j = 0; j < neighbors.Count; j++)
                    {
                        int k = (j + 1) % neighbors.Count;
                        float dot = Vector3.Dot((neighbors[j].position - cell.position).normalized, (neighbors[k].position - cell.position).normalized);

                        GameObject go = new GameObject("Park Mesh");
                        MeshGenerator.ProceduralMesh mesh = go.AddComponent<MeshGenerator.ProceduralMesh>();
                        mesh.transform.position = cell.position;
                        mesh.transform.parent = transform;
                        mesh.forceLocalSpace = false;
                        mesh.material = streetMaterial;
                        mesh.BeginEditMesh();

                        // Same fan fill as street junctions, but this mesh holds only this strip,
                        // so its indices start at offset3 = 0.
                        if (neighbors.Count != 2)
                        {
                            for (int i2 = 0; i2 <= divisions; i2++)
                            {
                                float f = (float)i2 / (float)divisions;

                                float A = curveAOffset;
                                float B = curveBOffset;
                                SolveCurve(out A, out B, cell, neighbors[j], neighbors[k], 1f / 3f, halfWidth * 0.4f, halfWidth * 3f);
                                if (dot > anglethreshold || neighbors.Count == 2)
                                {
                                    A = 0.1f;
                                    B = 0.9f;
                                }

                                float spacing = CalculateSpacing(cell, neighbors[j], neighbors[k], f);

                                // The width is halved before the sidewalk offset is subtracted.
                                // With halfWidth * spacing = 1, the row sits at 0.425 instead of
                                // the street's 0.925.
                                Vector3 p1 = mesh.transform.InverseTransformPoint(GetPoint(cell, neighbors[j], neighbors[k], f, halfWidth * spacing * 0.5f - offsetSidewalk, 0.5f, 1f, A, B));
                                Vector3 p2 = Vector3.zero;
                                if (neighbors.Count > 1)
                                {
                                    if (i2 < divisions / 2)
                                    {
                                        p2 = Vector3.Lerp(Vector3.Lerp(cell.position, neighbors[j].position, 0.5f), cell.position, ((float)i2 / (float)divisions) * 2f);
                                    }
                                    else
                                    {
                                        Vector3 m = Vector3.Lerp(cell.position, neighbors[k].position, 0.5f);
                                        p2 = Vector3.Lerp(cell.position, m, ((float)i2 - divisions / 2f) / divisions * 2f);
                                    }
                                }
                                else
                                {
                                    p2 = Vector3.Lerp(cell.position, neighbors[j].position, 0.5f);
                                }
                                if (neighbors.Count == 2)
                                {
                                    p2 = mesh.transform.InverseTransformPoint(GetPoint(cell, neighbors[j], neighbors[k], f, 0, 0.5f, 1f, 0.1f, 0.9f));
                                }
                                else
                                {
                                    p2 = mesh.transform.InverseTransformPoint(p2);
                                }

                                // Green is the base colour passed for park vertices.
                                mesh.AddVertex(p1, Vector3.up, new Vector2(p1.x, p1.z), CalculateVertexWeight(p1, startPosition, endPosition, Color.green));
                                mesh.AddVertex(p2, Vector3.up, new Vector2(p2.x, p2.z), CalculateVertexWeight(p2, startPosition, endPosition, Color.green));
                            }

                            int offset3 = 0;
                            for (int i2 = 0; i2 < divisions; i2++)
                            {                              
                                mesh.AddTriangles(new int[]
                                {
                                    offset3 + i2 * 2,
                                    offset3 + (i2 + 1) * 2 + 1,
                                    offset3 + i2 * 2 + 1
                                });

                                mesh.AddTriangles(new int[]
                                {
                                    offset3 + i2 * 2,
                                    offset3 + (i2 + 1) * 2,
                                    offset3 + (i2 + 1) * 2 + 1
                                });
                            }
                        }
                        else if(j == 0)
                        {
                            // Two-way park cells, like streets, build their fill once at j == 0
                            // from both sides' curves.
                            for (int i2 = 0; i2 <= divisions; i2++)
                            {
                                float f = (float)i2 / (float)divisions;
                                float A = curveAOffset;
                                float B = curveBOffset;
                                SolveCurve(out A, out B, cell, neighbors[j], neighbors[k], 1f / 3f, halfWidth * 0.4f, halfWidth * 3f);
                                float Aa = curveAOffset;
                                float Ba = curveBOffset;
                                SolveCurve(out Aa, out Ba, cell, neighbors[k], neighbors[j], 1f / 3f, halfWidth * 0.4f, halfWidth * 3f);
                                if (dot < -0.5f)
                                {
                                    A = 0.1f;
                                    B = 0.9f;

                                    Aa = 0.1f;
                                    Ba = 0.9f;
                                }

                                float spacing1 = CalculateSpacing(cell, neighbors[j], neighbors[k], f);
                                float spacing2 = CalculateSpacing(cell, neighbors[k], neighbors[j], Mathf.Abs(1 - f));

                                Vector3 p1 = mesh.transform.InverseTransformPoint(GetPoint(cell, neighbors[j], neighbors[k], f, halfWidth * spacing1 * 0.5f - offsetSidewalk, 0.5f, 1f,A,B));
                                Vector3 p2 = mesh.transform.InverseTransformPoint(GetPoint(cell, neighbors[k], neighbors[j], 1 - f, halfWidth * spacing2 * 0.5f - offsetSidewalk, 0.5f, 1f,Aa,Ba));

                                mesh.AddVertex(p1, Vector3.up, new Vector2(p1.x, p1.z), CalculateVertexWeight(p1, startPosition, endPosition, Color.green));
                                mesh.AddVertex(p2, Vector3.up, new Vector2(p2.x, p2.z), CalculateVertexWeight(p2, startPosition, endPosition, Color.green));
                            }
                            int offset3 = 0;
                            for (int i2 = 0; i2 < divisions; i2++)
                            {
                                mesh.AddTriangles(new int[]
                                {
                                    offset3 + i2 * 2,
                                    offset3 + (i2 + 1) * 2 + 1,
                                    offset3 + i2 * 2 + 1
                                });


                                mesh.AddTriangles(new int[]
                                {
                                    offset3 + i2 * 2,
                                    offset3 + (i2 + 1) * 2,
                                    offset3 + (i2 + 1) * 2 + 1
                                });
                            }
                        }
                        // Closes the park mesh. For a two-way park cell at j == 1, nothing was
                        // added to it.
                        mesh.EndEditMesh();
                    }
                }
            }

            // Second pass over the full grid in the same X(i), Y(i) order, covering inactive cells
            // too. It reads the grid rather than the smoothed list, so helper cells get no quad.
            for (int i = 0; i < cellLength; i++)
            {
                x = X(i);
                y = Y(i);
                if (cells[x, y].isActive)
                {
                    // Each active cell gets a Cell_x_y parent under meshRoot that holds its
                    // sidewalk quads.
                    GameObject cellObject = new GameObject("Cell_" + x + "_" + y);
                    cellObject.transform.parent = meshRoot.transform;
                    if (cells[x,y].cellType == Cell.CellType.Street)
                    {
                        // All neighbours count here, whatever their type, and one quad is made per
                        // neighbour. A cell with three neighbours gets three identical quads; one
                        // with none gets an empty parent.
                        List<Cell> neighbors = cells[x, y].GetNeighbors();
                        // Alpha carries the cell's biomeWeight into CalculateVertexWeight, while
                        // red, green and blue stay 1.
                        color1 = new Color(1f, 1f, 1f, cells[x,y].biomeWeight);
                        curveAOffset = 0f;
                        curveBOffset = 0f;
                        for (int j = 0; j < neighbors.Count; j++)
                        {
                            int k = (j + 1) % neighbors.Count;

                            GameObject meshgo = new GameObject("Sidewalk");
                            color1 = new Color(1f, 1f, 1f, cells[x, y].biomeWeight);
                            cellObject.transform.parent = meshRoot.transform;
                            meshgo.transform.parent = cellObject.transform;
                            MeshGenerator.ProceduralMesh mesh = meshgo.AddComponent<MeshGenerator.ProceduralMesh>();
                            mesh.material = sideWalkMaterial;
                            mesh.randomizeAlphas = false;
                            mesh.BeginEditMesh();
                            // Corners go (-,-), (+,-), (+,+), (-,+) in x and z around the centre
                            // (x * CELL_SIZE, y * CELL_SIZE). Example: cell (2, 3) with CELL_SIZE
                            // 10 has centre (20, 0, 30) and corners at x,z (15, 25), (25, 25),
                            // (25, 35), (15, 35).
                            for (int v = 0; v < 4; v++)
                            {
                                Vector3 point = new Vector3((float)x, 0f, (float)y) * (float)CELL_SIZE;
                                // v % 3 == 0 holds for v = 0 and 3, the two negative-x corners. v
                                // > 1 picks the two positive-z corners.
                                float cornerSignX = (float)((v % 3 == 0) ? -1 : 1);
                                float y2 = 0f;
                                float cornerSignZ = (float)((v > 1) ? 1 : -1);
                                Vector3 vertex = point + new Vector3(cornerSignX, y2, cornerSignZ) * (float)CELL_SIZE * 0.5f;
                                // Normal calculation is switched off, and each vertex gets
                                // Vector3.up directly.
                                mesh.calculateNormals = false;
                                mesh.AddVertex(vertex, Vector3.up, uvTile, uvTile, CalculateVertexWeight(vertex, startPosition, endPosition, color1), Vector4.one, true, false);
                            }
                            // Triangles (0,3,2) and (0,2,1) split the square along its corner 0 to
                            // corner 2 diagonal.
                            mesh.AddTriangles(new int[]
                            {
                                0,
                                3,
                                2,
                                0,
                                2,
                                1
                            });
                            mesh.EndEditMesh();
                            SolveCurve(out curveAOffset, out curveBOffset, cells[x, y], neighbors[j], neighbors[k], 0.3333f, 1.5f, 1.5f);
                        }
                    }

                    else
                    {
                        // Active cells that are not streets get the same quads, one per neighbour
                        // of any type.
                        List<Cell> neighbors = cells[x, y].GetNeighbors();
                        color1 = new Color(1f, 1f, 1f, cells[x, y].biomeWeight);
                        curveAOffset = 0f;
                        curveBOffset = 0f;
                        for (int j = 0; j < neighbors.Count; j++)
                        {
                            int k = (j + 1) % neighbors.Count;

                            GameObject meshgo = new GameObject("Sidewalk");
                            color1 = new Color(1f, 1f, 1f, cells[x, y].biomeWeight);
                            cellObject.transform.parent = meshRoot.transform;
                            meshgo.transform.parent = cellObject.transform;
                            MeshGenerator.ProceduralMesh mesh = meshgo.AddComponent<MeshGenerator.ProceduralMesh>();
                            mesh.material = sideWalkMaterial;
                            mesh.randomizeAlphas = false;
                            mesh.BeginEditMesh();
                            for (int v = 0; v < 4; v++)
                            {
                                Vector3 point = new Vector3((float)x, 0f, (float)y) * (float)CELL_SIZE;
                                float cornerSignX = (float)((v % 3 == 0) ? -1 : 1);
                                float y2 = 0f;
                                float cornerSignZ = (float)((v > 1) ? 1 : -1);
                                Vector3 vertex = point + new Vector3(cornerSignX, y2, cornerSignZ) * (float)CELL_SIZE * 0.5f;
                                mesh.calculateNormals = false;
                                mesh.AddVertex(vertex, Vector3.up, uvTile, uvTile, CalculateVertexWeight(vertex, startPosition, endPosition, color1), Vector4.one, true, false);
                            }
                            mesh.AddTriangles(new int[]
                            {
                                0,
                                3,
                                2,
                                0,
                                2,
                                1
                            });
                            mesh.EndEditMesh();
                            SolveCurve(out curveAOffset, out curveBOffset, cells[x, y], neighbors[j], neighbors[k], 0.3333f, 1.5f, 1.5f);
                        }
                    }
                    // The cell object and every ProceduralMesh under it go on the Ground layer.
                    // The empty-cell quads below are not part of this step.
                    cellObject.gameObject.layer = LayerMask.NameToLayer("Ground");
                    MeshGenerator.ProceduralMesh[] componentsInChildren = cellObject.GetComponentsInChildren<MeshGenerator.ProceduralMesh>();
                    for (int n = 0; n < componentsInChildren.Length; n++)
                    {
                        componentsInChildren[n].gameObject.layer = LayerMask.NameToLayer("Ground");
                    }
                }
                else
                {
                    // An inactive cell gets a quad only when some cell in the 3 by 3 block around
                    // it is active.
                    bool hasActive2 = false;
                    for(int q = -1; q < 2; q++)
                    {
                        for (int p = -1; p < 2; p++)
                        {
                            // A neighbour index is checked only when it is at least 0 and below
                            // the grid length minus 1 on each axis. Example: in a 10 by 10 grid,
                            // indices 0 to 8 are looked at.
                            if(x + q > -1 && x + q < cells.GetLength(0) -1 && y + p > -1 && y + p < cells.GetLength(1) -1)
                            if(cells[x + q,y + p].isActive)
                            {
                                    hasActive2 = true;
                                    // break leaves only the inner loop. The outer loop keeps
                                    // scanning, but hasActive2 stays true.
                                    break;
                            }
                        }
                    }

                    if (hasActive2)
                    {
                        GameObject meshgo = new GameObject("Sidewalk");
                        // EmptyCell_x_y gets a single quad built the same way as an active cell's,
                        // coloured from its own biomeWeight.
                        GameObject cellObject2 = new GameObject("EmptyCell_" + x + "_" + y);
                        color1 = new Color(1f, 1f, 1f, cells[x, y].biomeWeight);
                        cellObject2.transform.parent = meshRoot.transform;
                        meshgo.transform.parent = cellObject2.transform;
                        MeshGenerator.ProceduralMesh mesh = meshgo.AddComponent<MeshGenerator.ProceduralMesh>();
                        mesh.material = sideWalkMaterial;
                        mesh.randomizeAlphas = false;
                        mesh.BeginEditMesh();
                        for (int v = 0; v < 4; v++)
                        {
                            Vector3 point = new Vector3((float)x, 0f, (float)y) * (float)CELL_SIZE;
                            float cornerSignX = (float)((v % 3 == 0) ? -1 : 1);
                            float y2 = 0f;
                            float cornerSignZ = (float)((v > 1) ? 1 : -1);
                            Vector3 vertex = point + new Vector3(cornerSignX, y2, cornerSignZ) * (float)CELL_SIZE * 0.5f;
                            mesh.AddVertex(vertex, Vector3.up, uvTile, uvTile, CalculateVertexWeight(vertex, startPosition, endPosition, color1), Vector4.one, true, false);
                        }
                        mesh.AddTriangles(new int[]
                        {
                                    0,
                                    3,
                                    2,
                                    0,
                                    2,
                                    1
                        });
                        mesh.EndEditMesh();
                    }
                }
            }
        }
    }
}
