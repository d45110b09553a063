/*
 * Draws editor gizmos for the generated cell grid, debug cells, zone data and building zones, and
 * builds the curved building lots that line the streets around each active cell. SolveCurve,
 * GetPoint, GetNormal and GetLength describe one curve: it runs from an offset point beside the
 * edge to one neighbor to an offset point beside the edge to the next neighbor.
 * GenerateBuildingZones pairs each active cell with consecutive neighbors. It cuts that curve into
 * random-width slices, turns each slice into a corner polygon with active street-facing walls,
 * picks a zone type from the cell's biome weights and appends the valid ones to the shared
 * buildingZones list. It reads cells, activeBiomes, wallDistance, wallOuterLimit and the static
 * current, so those must be set before it runs; OnDrawGizmos only reads whatever of that state
 * already exists.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace MapGenerator
{
    public partial class CityGenerator : MonoBehaviour
    {
        /// <summary>
        /// Each block is guarded by its own null check, so gizmos draw correctly at any stage of
        /// generation, even when only some of the data has been built.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (cells != null)
            {
                for (int x = 0; x < cells.GetLength(0); x++)
                {
                    for (int y = 0; y < cells.GetLength(1); y++)
                    {
                        // Active cells get a cyan outline at their grid position scaled by
                        // CELL_SIZE; inactive cells get the same outline in magenta.
                        if (cells[x, y].isActive)
                        {
                            Gizmos.color = Color.cyan;
                            Gizmos.DrawWireCube(new Vector3(x, 0, y) * CELL_SIZE, Vector3.one * CELL_SIZE);

                            Gizmos.color = Color.black;
                            Gizmos.DrawSphere(cells[x, y].centerPont, 2);

                            if (cells[x, y].waypoints != null)
                            {
                                for (int i = 0; i < cells[x, y].waypoints.Count; i++)
                                {
                                    Gizmos.color = Color.magenta;

                                    // Waypoints without connections are skipped entirely, so only
                                    // linked waypoints show a marker and faint white lines to
                                    // their targets.
                                    if (cells[x, y].waypoints[i].connections.Count > 0)
                                    {
                                        Gizmos.DrawCube(cells[x, y].waypoints[i].worldPosition, Vector3.one * 0.2f);

                                        Gizmos.color = new Color(1, 1, 1, 0.1f);
                                        for (int j = 0; j < cells[x, y].waypoints[i].connections.Count; j++)
                                        {
                                            Gizmos.DrawLine(cells[x, y].waypoints[i].worldPosition, cells[x, y].waypoints[i].connections[j].worldPosition);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Gizmos.color = Color.magenta;
                            Gizmos.DrawWireCube(new Vector3(x, 0, y) * CELL_SIZE, Vector3.one * CELL_SIZE);
                        }
                    }
                }
            }

            if (smoothedDebugCells != null)
            {
                for (int i = 0; i < smoothedDebugCells.Count; i++)
                {
                    Cell.CellType type = smoothedDebugCells[i].cellType;

                    // There is no default case, so any other cell type is drawn in whatever colour
                    // was last set.
                    switch (type)
                    {
                        case Cell.CellType.Park:
                            Gizmos.color = Color.green;
                            break;
                        case Cell.CellType.Street:
                            Gizmos.color = Color.blue;
                            break;
                        case Cell.CellType.Unknown:
                            Gizmos.color = Color.white;
                            break;
                    }
                    Gizmos.DrawSphere(smoothedDebugCells[i].position, 1);

                    List<Cell> neighbors = smoothedDebugCells[i].GetNeighbors();

                    for (int j = 0; j < neighbors.Count; j++)
                    {
                        Gizmos.DrawLine(smoothedDebugCells[i].position, neighbors[j].position);
                    }
                }
            }

            if (zoneData != null)
            {
                for (int i = 0; i < zoneData.GetLength(0); i++)
                {
                    for (int j = 0; j < zoneData.GetLength(1); j++)
                    {
                        // Entries equal to 1 or 255 are not drawn. The others cycle through
                        // zoneColors by modulo and are faded 75% toward transparent black. Each
                        // entry is one world unit, placed from the zone data offset scaled by
                        // CELL_SIZE.
                        if (zoneData[i, j] != 1 && zoneData[i, j] != 255)
                        {
                            Gizmos.color = Color.Lerp(zoneColors[zoneData[i, j] % zoneColors.Length], new Color(0, 0, 0, 0), 0.75f);

                            Gizmos.DrawWireCube(new Vector3((zoneDataOffsetX) * CELL_SIZE + i, 0, (zoneDataOffsetY) * CELL_SIZE + j), Vector3.one);
                        }
                    }
                }
            }

            if (buildingZones != null)
            {
                for (int i = 0; i < buildingZones.Count; i++)
                {
                    if (buildingZones[i].mergePoints != null)
                    {
                        for (int j = 0; j < buildingZones[i].mergePoints.Count; j++)
                        {
                            Gizmos.DrawSphere(buildingZones[i].mergePoints[j], 0.5f);
                        }
                    }

                    // The corners form a closed loop because next wraps the last corner back to
                    // index 0. Active walls use the zone's colour; inactive ones use the
                    // red-yellow midpoint.
                    for (int j = 0; j < buildingZones[i].corners.Length; j++)
                    {
                        if (buildingZones[i].activeWalls[j])
                        {
                            Gizmos.color = zoneColors[buildingZones[i].zoneID % zoneColors.Length];

                        }
                        else
                        {
                            Gizmos.color = Color.Lerp(Color.red, Color.yellow, 0.5f);
                        }

                        int next = (j + 1) % buildingZones[i].corners.Length;
                        Gizmos.DrawLine(buildingZones[i].corners[j], buildingZones[i].corners[next]);
                    }


                    // A white 20-unit vertical line marks the averaged centre and a red one marks
                    // origin, both dropped to y = 0 so they start on the ground.
                    Gizmos.color = Color.white;
                    Vector3 average = buildingZones[i].AVGCenter;
                    average.y = 0;
                    Gizmos.DrawLine(average, average + Vector3.up * 20);

                    Gizmos.color = Color.red;
                    average = buildingZones[i].origin;
                    average.y = 0;
                    Gizmos.DrawLine(average, average + Vector3.up * 20);
                }
            }
        }

        /// <summary>
        /// Picks the t-range, as fractions of the curve, over which GetPoint bends; the rest of the
        /// curve stays straight. The absolute dot product of the two neighbor directions, clamped
        /// to 0.1..1, adds up to 0.5 to curveSize. Example: source at origin, cI at (10,0,0), cJ at
        /// (0,0,10) gives dot 0 → 0.1, so curveSize 0.3333 + 0.05 = 0.3833. Both distances are 10,
        /// so normalizedStart is 0.5, sizeThreshold is 0.5 × 0.3833 ≈ 0.19, and the range is about
        /// 0.31..0.69.
        /// </summary>
        public void SolveCurve(out float startingPoint, out float endingPoint, Cell source, Cell cI, Cell cJ, float curveSize = 0.3333f, float threshold = 1.5f, float distanceThreshold = 1.5f)
        {
            Vector3 sourcePos = source.position;
            Vector3 cIPos = cI.position;
            Vector3 cJPos = cJ.position;

            Vector3 toI = cIPos - sourcePos;
            Vector3 toJ = cJPos - sourcePos;

            float angle = Mathf.Clamp(Mathf.Abs(Vector3.Dot(toI.normalized, toJ.normalized)), 0.1f, 1);


            curveSize += angle * 0.5f;
            curveSize = Mathf.Clamp01(curveSize);
            startingPoint = 0.33f;
            endingPoint = 0.66f;

            float distanceToI = Vector3.Distance(cIPos, sourcePos);
            float distanceToJ = Vector3.Distance(cJPos, sourcePos);
            float distanceBetweenIJ = Vector3.Distance(cIPos, cJPos);
            // When either neighbor or the pair is closer than its threshold, the whole 0..1 range
            // is used as curve.
            if (distanceToI < threshold || distanceToJ < threshold || distanceBetweenIJ < distanceThreshold)
            {
                startingPoint = 0;
                endingPoint = 1;
                return;
            }
            float totalDistance = distanceToI + distanceToJ;
            float normalizedStart = distanceToI / totalDistance;
            float sizeThreshold = (Mathf.Min(distanceToI, distanceToJ) / totalDistance) * curveSize;

            startingPoint = normalizedStart - sizeThreshold;
            endingPoint = normalizedStart + sizeThreshold;

        }

        /// <summary>
        /// bStart and cStart are the midpoints of the source→cI and source→cJ edges, pushed
        /// sideways by spacing × width on opposite sides. Cross(up, dir) is the horizontal
        /// perpendicular, so width sets how far the path sits from the street centre line. Callers
        /// pass the wall distance here.
        /// </summary>
        internal static Vector3 GetPoint(Cell source, Cell cI, Cell cJ, float t, float width = 0.25f, float curve = 0.5f, float steepFix = 1, float bezierStart = 0.15f, float bezierEnd = 0.85f)
        {
            Vector3 A = source.position;
            Vector3 B = cI.position;
            Vector3 C = cJ.position;
            Vector3 AToB = B - A;
            Vector3 AToC = C - A;

            Vector3 bStart = A + AToB * 0.5f + Vector3.Cross(Vector3.up, AToB.normalized) * current.levelInfo.spacing * width;
            Vector3 cStart = A + AToC * 0.5f - Vector3.Cross(Vector3.up, AToC.normalized) * current.levelInfo.spacing * width;

            Vector3 center = Vector3.Lerp(A, B, 0.5f);
            Vector3 center2 = Vector3.Lerp(A, C, 0.5f);

            // When the two offset half-edges cross, there is no straight lead-in or lead-out, so
            // the curve takes the full t-range.
            if (LinesIntersect(bStart, center, cStart, center2, out Vector3 overlap, 0.9999f))
            {
                bezierStart = 0;
                bezierEnd = 1;
            }

            Vector3 pB;
            Vector3 pC;

            // cI equals cJ when the source has a single neighbor, because (j + 1) % 1 wraps to the
            // same index. The control points are then the end points moved back toward the source
            // by 1.5 × spacing × width, which turns the path around the dead end.
            if (cI == cJ)
            {
                float steepness = Mathf.Pow(1.0f - Vector3.Dot(Vector3.Cross(-Vector3.up, AToB.normalized), AToC.normalized), 2);
                steepFix = 0;
                curve = width;
                AToB = AToB.normalized * current.levelInfo.spacing * 1.5f;
                AToC = AToC.normalized * current.levelInfo.spacing * 1.5f;

                pB = bStart - AToB * curve + AToB * curve * Mathf.Clamp01(steepness) * steepFix;
                pC = cStart - AToC * curve + AToC * curve * Mathf.Clamp01(steepness) * steepFix;

                return Bezier.GetPoint(bStart, pB, pC, cStart, t);
            }

            // left is the fraction of t given to the curved middle section; it scales how far the
            // control points sit from the corner.
            float left = bezierEnd - bezierStart;

            // Rays cast backward from bStart and cStart, toward the source, meet near the corner.
            // The control points are placed outward from that meeting point along each edge. If
            // the rays do not meet, the path is a single straight segment over the full range.
            if (LinesIntersect(bStart, bStart - AToB.normalized * 1000, cStart, cStart - AToC.normalized * 1000, out Vector3 chk, 0.9999f))
            {
                float distTo = Vector3.Distance(bStart, chk) + Vector3.Distance(cStart, chk) * 0.5f;
                pB = chk + (B - A).normalized * left * 0.5f * distTo;
                pC = chk + (C - A).normalized * left * 0.5f * distTo;
            }
            else
            {
                pB = bStart;
                pC = cStart;
                bezierStart = 0;
                bezierEnd = 1;
            }

            // t is split into three parts: a straight lerp bStart→pB before bezierStart, a
            // straight lerp pC→cStart after bezierEnd, and between them t remapped to 0..1 as ct.
            // With bezierStart 0.15, t = 0.075 is halfway from bStart to pB.
            if (t < bezierStart)
            {
                return Vector3.Lerp(bStart, pB, t / bezierStart);
            }
            else if (t > bezierEnd)
            {
                return Vector3.Lerp(pC, cStart, (t - bezierEnd) / (1 - bezierEnd));
            }


            float ct = (t - bezierStart) / (bezierEnd - bezierStart);

            AToB = AToB.normalized;
            AToC = AToC.normalized;

            Vector3 s1;
            Vector3 s2;

            // The inner handles s1 and s2 are pulled back from pB and pC toward where their
            // backward rays meet, by half the shorter distance. If the rays never meet, both
            // handles sit at the midpoint of pB and pC.
            if (LinesIntersect(pB, pB - AToB * 1000, pC, pC - AToC * 1000, out Vector3 _s, 0.9999f))
            {
                float b = Vector3.Distance(pB, _s);
                float c = Vector3.Distance(pC, _s);

                float t3 = Mathf.Min(b, c);
                s1 = pB - AToB.normalized * t3 * 0.5f;
                s2 = pC - AToC.normalized * t3 * 0.5f;
            }
            else
            {
                s1 = Vector3.Lerp(pB, pC, 0.5f);
                s2 = Vector3.Lerp(pB, pC, 0.5f);
            }

            return Bezier.GetPoint(pB, s1, s2, pC, ct);
        }

        /// <summary>
        /// Estimates the horizontal normal by finite difference with step 0.01. When t ≥ 1 it
        /// samples 0.99 and 1.0 instead of stepping past the end. The cross product is taken with
        /// the backward tangent (current minus next). The result is unit length only when that
        /// tangent is horizontal, so some callers normalize it.
        /// </summary>
        internal static Vector3 GetNormal(Cell source, Cell cI, Cell cJ, float t, float width = 0.25f, float curve = 0.5f, float steepFix = 1, float bezierStart = 0.15f, float bezierEnd = 0.85f)
        {
            Vector3 bezierVector = Vector3.zero;

            float _t = t + (t >= 1 ? -0.01f : 0);
            float nextT = _t + 0.01f;

            Vector3 dir = GetPoint(source, cI, cJ, _t, width, curve, steepFix, bezierStart, bezierEnd);
            Vector3 nextP = GetPoint(source, cI, cJ, nextT, width, curve, steepFix, bezierStart, bezierEnd);

            bezierVector = Vector3.Cross(Vector3.up, (dir - nextP).normalized);
            bezierVector.y = 0;
            return bezierVector;
        }

        /// <summary>
        /// Approximates arc length as a polyline of stepping equal-t segments. Its default
        /// bezierStart and bezierEnd are 0 and 1, not the 0.15 and 0.85 that GetPoint uses. A
        /// stepping of 0 returns 0.
        /// </summary>
        internal static float GetLength(Cell source, Cell cI, Cell cJ, float width, float curve, float steepFix = 1, int stepping = 10, float bezierStart = 0.0f, float bezierEnd = 1.0f)
        {
            float sum = 0;

            for (int i = 0; i < stepping; i++)
            {
                float t = (float)i / stepping;
                float tn = (float)(i + 1) / stepping;

                Vector3 p1 = GetPoint(source, cI, cJ, t, width, curve, steepFix, bezierStart, bezierEnd);
                Vector3 p2 = GetPoint(source, cI, cJ, tn, width, curve, steepFix, bezierStart, bezierEnd);

                sum += Vector3.Distance(p1, p2);
            }

            return sum;
        }

        /// <summary>
        /// Blends spacing from the mean of root and i at t = 0 to the mean of root and j at t = 1.
        /// Example: root 2, i 4, j 6 gives 3 and 4, so t = 0.5 returns 3.5.
        /// </summary>
        private static float CalculateSpacing(Cell root, Cell i, Cell j, float t)
        {
            t = Mathf.Clamp01(t);
            float it = Mathf.Lerp(root.spacing, i.spacing, 0.5f);
            float jt = Mathf.Lerp(root.spacing, j.spacing, 0.5f);
            return Mathf.Lerp(it, jt, t);
        }

        /// <summary>
        /// Encodes where a vertex lies between start and end in the colour's alpha: 0 at start, 1
        /// at end and 0.5 when equidistant. At start, distToOrigin is 0 and distToEnd equals the
        /// total, so weight is -1 and alpha is 0.
        /// </summary>
        private Color CalculateVertexWeight(Vector3 vertexPosition, Vector3 startPos, Vector3 endPos, Color streetMeshColor)
        {

            float weight = 0.5f;
            float totalDistance = Vector3.Distance(startPos, endPos);
            float distToOrigin = Vector3.Distance(vertexPosition, startPos);
            float distToEnd = Vector3.Distance(vertexPosition, endPos);

            weight = (distToOrigin / totalDistance) - (distToEnd / totalDistance);
            streetMeshColor.a = Mathf.Clamp(weight, -1, 1) * 0.5f + 0.5f;

            return streetMeshColor;
        }

        /// <summary>
        /// Index i maps to the corners (-,-), (+,-), (-,+), (+,+), each half a CELL_SIZE from the
        /// cell centre. Because the comparison is strict, a tie keeps the first corner found.
        /// </summary>
        private Vector3 NearestCorner(Vector3 src, int x, int y)
        {
            Vector3 nearest = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            float nearestDistance = float.MaxValue;

            for (int i = 0; i < 4; i++)
            {
                Vector3 corner = new Vector3(x, 0, y) * CELL_SIZE + new Vector3(i % 2 == 0 ? -1 : 1, 0, i / 2 == 0 ? -1 : 1) * CELL_SIZE * 0.5f;
                float distance = Vector3.Distance(src, corner);

                if (distance < nearestDistance)
                {
                    nearest = corner;
                    nearestDistance = distance;
                }
            }

            return nearest;
        }

        /// <summary>
        /// The four edges run (-,-)→(+,-)→(+,+)→(-,+)→back, and threshold enlarges the square by
        /// threshold × CELL_SIZE on every side. The ray reaches src + dir × 100, so the length of
        /// dir limits how far hits are found. Of all hits, the closest to src is returned; with no
        /// hit, overlap stays at the cell centre and the method returns false.
        /// </summary>
        private bool GetCellOverlap(int x, int y, Vector3 src, Vector3 dir, out Vector3 overlap, float threshold = 0)
        {
            Vector3 cellOrigin = new Vector3(x, 0, y) * CELL_SIZE;
            overlap = cellOrigin;

            List<Vector3> overlaps = new List<Vector3>();

            for (int i = 0; i < 4; i++)
            {
                int next = (i + 1) % 4;

                Vector3 edgeStart = cellOrigin + new Vector3(i == 0 || i == 3 ? -1 : 1, 0, i == 0 || i == 1 ? -1 : 1) * (0.5f + threshold) * CELL_SIZE;
                Vector3 edgeEnd = cellOrigin + new Vector3(next == 0 || next == 3 ? -1 : 1, 0, next == 0 || next == 1 ? -1 : 1) * (0.5f + threshold) * CELL_SIZE;

                if (LinesIntersect(src, src + dir * 100, edgeStart, edgeEnd, out Vector3 edgeOverlap, 0.9999f))
                {
                    overlaps.Add(edgeOverlap);
                }
            }

            if (overlaps.Count == 0)
                return false;

            float closest = float.MaxValue;
            for (int i = 0; i < overlaps.Count; i++)
            {
                float distance = Vector3.Distance(src, overlaps[i]);
                if (distance < closest)
                {
                    closest = distance;
                    overlap = overlaps[i];
                }
            }

            return true;
        }

        private Vector3 GetGridOverlap(Vector3 src, Vector3 dir)
        {
            return src + dir;
        }

        private void GenerateBuildingZones(Cell[,] cells)
        {
            // The special level is the one whose location ID is the last locale index; it uses
            // fixed zone counts, narrower slices, always-urban zones and extra height.
            bool specialLevel = Session.current.save.locationID == Singleton<Core>.Instance.locationDatabase.locales.Count - 1;

            buildingZones = new List<BuildingZone>();

            bool foundSpawn = false;
            // foundPlayer becomes true once a start area is placed, so at most one start area is
            // instantiated per generation.
            bool foundPlayer = false;

            for (int i = 0; i < cellLength; i++)
            {
                int x = X(i);
                int y = Y(i);
                Cell c = cells[x, y];

                if (!c.isActive)
                    continue;

                List<Cell> neighbors = c.GetNeighbors();


                // Consecutive neighbors, with wraparound, bound one corner region of the cell.
                // Each pair produces its own curve and its own run of zones.
                for (int j = 0; j < neighbors.Count; j++)
                {
                    Cell cI = neighbors[j];
                    Cell cJ = neighbors[(j + 1) % neighbors.Count];

                    LevelBiome biome = activeBiomes[c.biomeIndex];

                    float offsetWallChance = UnityEngine.Random.Range(0.1f, 0.35f);

                    // The zone count is forced to be odd. Range(3, 6) returns 3, 4 or 5, and 4 is
                    // raised to 5. The special level always uses 3. It is the number of active
                    // wall segments along each slice's street side.
                    int zoneCount = specialLevel ? 3 : UnityEngine.Random.Range(3, 6);

                    if (zoneCount % 2 == 0)
                        zoneCount += 1;

                    float additionalDistance = UnityEngine.Random.Range(-0.3f, 0.3f);

                    // Each pair gets its own random wall distance, up to 0.3 nearer to or farther
                    // from the street.
                    float cDistance = wallDistance * c.spacing + additionalDistance;

                    // The random offsetWallChance is passed as curveSize, so how much of each
                    // street side is curved varies per pair.
                    SolveCurve(out float startingPoint, out float endingPoint, c, cI, cJ, offsetWallChance, 1.5f, 1.5f);

                    float maxBuildingHeight = 15;

                    Vector3 A = GetPoint(c, cI, cJ, 0, cDistance, 0.25f, 1f, startingPoint, endingPoint);
                    Vector3 B = GetPoint(c, cI, cJ, 1, cDistance, 0.25f, 1f, startingPoint, endingPoint);

                    Vector3 ANDIR = GetNormal(c, cI, cJ, 0, cDistance, 0.5f, 1f, startingPoint, endingPoint);
                    Vector3 BNDIR = GetNormal(c, cI, cJ, 1, cDistance, 0.5f, 1f, startingPoint, endingPoint);

                    float fullLength = GetLength(c, cI, cJ, cDistance, 0.5f, 1f, 10, startingPoint, endingPoint);

                    float startingZone = 0;
                    float endingZone = 1;

                    if (specialLevel)
                    {
                        float t = UnityEngine.Random.Range(0.2f, 0.4f);
                    }

                    float penChkDist = 200;
                    bool perpOverlap = LinesIntersect(A - ANDIR * penChkDist, A + ANDIR * penChkDist, B - BNDIR * penChkDist, B + BNDIR * penChkDist, out Vector3 perpMid, 0.9999f);

                    if (!perpOverlap || Vector3.Dot((perpMid - Vector3.Lerp(A, B, 0.5f)).normalized, Vector3.Cross(Vector3.up, (B - A).normalized)) > 0)
                    {
                        perpOverlap = false;
                    }
                    else
                    {
                        perpOverlap = true;
                    }

                    // With converging normals, the zone stays 0..1, so the loop builds one lot for
                    // the whole curve and then stops. Otherwise the first slice is 10 to 25 units
                    // long.
                    if (!perpOverlap)
                    {
                        startingZone = 0;
                        endingZone = GetNextZoneWidth(fullLength, 0, 10, 25);
                    }

                    bool patched = false;

                    // Each pass builds one lot polygon covering the fraction
                    // startingZone..endingZone of the curve.
                    do
                    {
                        List<Vector3> cornerListDynamic = new List<Vector3>();

                        List<bool> activeListDynamic = new List<bool>();

                        if (c.isSpecial && !foundSpawn)
                        {
                            // patched resets for every neighbor pair, so the extra 0.5 wall
                            // distance is added once per pair, not once per slice.
                            if (!patched)
                            {
                                cDistance += 0.5f;
                                patched = true;
                            }

                            // The special building sits at the middle of the slice on the
                            // wallDistance line, not the jittered cDistance. Its rotation vector
                            // comes from a 0.01 finite-difference tangent, like GetNormal.
                            Vector3 spawnPoint = GetPoint(c, cI, cJ, Mathf.Lerp(startingZone, endingZone, 0.5f), wallDistance, 0.5f, 1f, startingPoint, endingPoint);
                            Vector3 spawnPointN = Vector3.Cross(Vector3.up, (spawnPoint - GetPoint(c, cI, cJ, Mathf.Lerp(startingZone, endingZone, 0.5f) + 0.01f, wallDistance, 0.5f, 1f, startingPoint, endingPoint)).normalized);

                            c.specialBuildingPosition = spawnPoint;
                            c.specialBuildingRotation = spawnPointN;
                        }

                        // On the special level the jitter accumulates across slices, so the wall
                        // line drifts from one lot to the next.
                        if (specialLevel)
                            cDistance += UnityEngine.Random.Range(-0.33f, 0.33f);

                        if (perpOverlap)
                        {
                            // The lot depth is capped below the convergence point by the shorter
                            // of A and B's distances to it, minus 0.1, so the back edge stays in
                            // front of where the normals meet.
                            maxBuildingHeight = Mathf.Min(
                                                          maxBuildingHeight,
                                                          Vector3.Distance(A, perpMid),
                                                          Vector3.Distance(B, perpMid)
                                                         );
                            maxBuildingHeight -= 0.1f;

                            cornerListDynamic.Add(B + BNDIR * maxBuildingHeight);
                            activeListDynamic.Add(false);

                            cornerListDynamic.Add(A + ANDIR * maxBuildingHeight);
                            activeListDynamic.Add(false);
                        }
                        else
                        {
                            // The back corners are added from the slice end toward its start, then
                            // the front corners from start to end. This keeps one winding order
                            // around the polygon.
                            for (int l = 6; l >= 0; l--)
                            {
                                float forwardScalar = Mathf.Lerp(startingZone, endingZone, l / (float)6);
                                Vector3 basePoint = GetPoint(c, cI, cJ, forwardScalar, cDistance, 0.5f, 1, startingPoint, endingPoint);
                                Vector3 basePointN = GetNormal(c, cI, cJ, forwardScalar, cDistance, 0.5f, 1, startingPoint, endingPoint).normalized;

                                cornerListDynamic.Add(basePoint + basePointN * maxBuildingHeight);
                                activeListDynamic.Add(false);
                            }
                        }

                        // The front has zoneCount + 1 points, so there are zoneCount walls. Wall
                        // k, from point k to k + 1, is active only when k < zoneCount. The back
                        // edges and the closing edge stay inactive.
                        for (int k = 0; k <= zoneCount; k++)
                        {
                            float forwardScalar = Mathf.Lerp(startingZone, endingZone, k / (float)zoneCount);

                            Vector3 basePoint = GetPoint(c, cI, cJ, forwardScalar, cDistance, 0.5f, 1, startingPoint, endingPoint);

                            cornerListDynamic.Add(basePoint);
                            activeListDynamic.Add(k < zoneCount);
                        }

                        // primaryWalls gets its own copy of the active flags.
                        // disableAllOnStreetLevel starts all false. origin sits midway between the
                        // wall line and wallOuterLimit at the slice centre.
                        BuildingZone newZone = new BuildingZone
                        {
                            corners = cornerListDynamic.ToArray(),
                            activeWalls = activeListDynamic.ToArray(),
                            primaryWalls = activeListDynamic.ToArray(),
                            disableAllOnStreetLevel = new bool[activeListDynamic.Count],
                            biome = biome,
                            origin = GetPoint(c, cI, cJ, Mathf.Lerp(startingZone, endingZone, 0.5f), wallDistance + (wallOuterLimit - wallDistance) * 0.5f, 0.5f, 1, startingPoint, endingPoint),
                            additionalHeight = specialLevel ? UnityEngine.Random.Range(2f, 4f) : 0,
                        };

                        int propPointDensity = 32;

                        // 32 prop points are scattered randomly along the slice, from 0.2 beyond
                        // the wall line out to wallOuterLimit, and flattened to ground level.
                        for (int l = 0; l < propPointDensity; l++)
                        {
                            float forwardScalar = Mathf.Lerp(startingZone, endingZone, UnityEngine.Random.value);

                            Vector3 basePoint2 = GetPoint(c, cI, cJ, forwardScalar, Mathf.Lerp(cDistance + 0.2f, wallOuterLimit, UnityEngine.Random.value), 0.5f, 1, startingPoint, endingPoint);
                            basePoint2.y = 0;

                            newZone.AddPropPoint(basePoint2);
                        }

                        // The start area uses the first active wall at least 6 units long whose
                        // outward normal Cross(up, d) = (d.z, 0, −d.x) has a z below −0.25. That
                        // means the wall runs toward +X with d.x > 0.25. The spawn sits 0.65
                        // behind the wall's midpoint, faces along that normal, and the wall is
                        // flagged to disable its street level.
                        if (c.isStart && !foundPlayer)
                        {

                            for (int k = 0; k < newZone.corners.Length; k++)
                            {
                                if (!newZone.activeWalls[k]) continue;
                                if (Vector3.Distance(newZone.corners[k], newZone.corners[(k + 1) % newZone.corners.Length]) < 6) continue;

                                Vector3 playerSpawnN = Vector3.Cross(Vector3.up, Vector3.Normalize(newZone.corners[(k + 1) % newZone.corners.Length] - newZone.corners[k]));

                                if (Vector3.Dot(playerSpawnN, new Vector3(0, 0, 1)) < -0.25f)
                                {
                                    newZone.disableAllOnStreetLevel[k] = true;
                                    foundPlayer = true;
                                    newZone.spawnZone = true;
                                    Vector3 playerSpawn = Vector3.Lerp(newZone.corners[k], newZone.corners[(k + 1) % newZone.corners.Length], 0.5f) - playerSpawnN * 0.65f;

                                    GameObject startArea = GameObject.Instantiate(startAreaPrefab, playerSpawn, Quaternion.LookRotation(playerSpawnN, Vector3.up));

                                    startArea.transform.parent = transform;
                                    break;
                                }

                            }

                        }

                        // Only lots that pass Validate are typed, shrunk and kept.
                        if (newZone.Validate())
                        {
                            bool defaultToUrban = newZone.spawnZone || specialLevel;
                            if (!defaultToUrban)
                            {
                                // One random value is compared with every biome weight. Each type
                                // whose weight exceeds it becomes a candidate, and one candidate
                                // is picked uniformly. Example: value 0.4, urban 0.5, park 0.6 and
                                // the rest 0.3 gives Urban or Park at 50% each. No candidates
                                // gives Empty.
                                float decidingFactor = UnityEngine.Random.value;
                                List<BuildingZone.ZoneType> types = new List<BuildingZone.ZoneType>();

                                if (decidingFactor < biome.urban)
                                    types.Add(BuildingZone.ZoneType.Urban);

                                if (decidingFactor < biome.industrial)
                                    types.Add(BuildingZone.ZoneType.Industrial);

                                if (decidingFactor < biome.residential)
                                    types.Add(BuildingZone.ZoneType.Residential);

                                if (decidingFactor < biome.suburban)
                                    types.Add(BuildingZone.ZoneType.Suburban);

                                if (decidingFactor < biome.emptyZone)
                                    types.Add(BuildingZone.ZoneType.Empty);

                                if (decidingFactor < biome.park)
                                    types.Add(BuildingZone.ZoneType.Park);

                                if (types.Count <= 0) newZone.zoneType = BuildingZone.ZoneType.Empty;
                                else newZone.zoneType = types[UnityEngine.Random.Range(0, types.Count)];
                            }
                            else
                            {
                                newZone.zoneType = BuildingZone.ZoneType.Urban;
                            }

                            if (!specialLevel)
                                newZone.Shrink(0.015f);

                            buildingZones.Add(newZone);
                        }

                        // The next slice starts where this one ended. Once GetNextZoneWidth
                        // returns 1, the following pass starts at 1 and the loop ends after it.
                        startingZone = endingZone;
                        if (specialLevel)
                            endingZone = GetNextZoneWidth(fullLength, startingZone, 2, 6);
                        else
                            endingZone = GetNextZoneWidth(fullLength, startingZone, 10, 15);
                    }
                    while (startingZone < 1);
                }
            }
        }




        /// <summary>
        /// Converts the current end fraction to a length, adds a random width and converts back. It
        /// returns 1 when the new end would reach the edge or leave minRealLength or less, so no
        /// sliver lot is left. Example: length 50, currentEnd 0.4 and width 12 give 32, leaving 18
        /// &gt; 10, so it returns 0.64. From 0.6 the end is 42, leaving 8, so it returns 1.
        /// </summary>
        private float GetNextZoneWidth(float edgeLength, float currentEnd, float minRealLength = 10, float maxRealLength = 15)
        {
            float current = currentEnd * edgeLength;
            float random = UnityEngine.Random.Range(minRealLength, maxRealLength);
            float end = current + random;

            if (end >= edgeLength) return 1;

            if ((edgeLength - end) <= minRealLength) return 1;

            return end / edgeLength;
        }
    }
}
