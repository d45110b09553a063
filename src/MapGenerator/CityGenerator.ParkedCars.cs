/*
 * Places parked car props along street edges of the generated cell grid and holds small helpers
 * for random rolls, pathfinding queries and cell centers. GenerateParkedCars asks SolveCurve for
 * theta and factor per edge, and GetPoint uses them to turn a fraction along that edge into world
 * positions for each car. Tutorial levels take a separate branch that fills the Tutorial
 * singleton's three-slot array and returns early. SetCellCenters averages edge midpoints into each
 * active cell's centerPont.
 */
using System.Collections.Generic;
using UnityEngine;
using gardador.Pathfinding;

namespace MapGenerator
{
    public partial class CityGenerator : MonoBehaviour
    {
        private void GenerateParkedCars()
        {
            // Every car from either branch is parented under this one object, which itself sits
            // under the generator's transform.
            GameObject carParent = new GameObject("Parked Cars");
            Transform carParentTransform = carParent.transform;
            carParentTransform.parent = transform;

            float theta;
            float factor;

            if (Session.current.currentLevel.isTutorialLevel)
            {
                // Every flagged cell writes slots 0 to 2 again, so the last flagged cell in scan
                // order owns the array.
                Singleton<Tutorial>.Instance.tutorialCars = new LevelProp[3];

                for (int i = 0; i < cellLength; i++)
                {
                    int x = X(i);
                    int y = Y(i);

                    if (cells[x, y].layoutBlock != null && cells[x, y].layoutBlock.tutorialCarSpawn)
                    {
                        int n0 = 0;
                        int n1 = 1;
                        // Uses the first two neighbors, so a flagged cell needs at least two;
                        // theta and factor from SolveCurve feed every GetPoint call on this edge.
                        List<Cell> n = cells[x, y].GetNeighbors(); SolveCurve(out theta, out factor, cells[x, y], n[n0], n[n1], 0.3333f, 1.5f, 1.5f);
                        LevelBiome biome = activeBiomes[cells[x, y].biomeIndex];

                        int count = 3;
                        for (int j = 0; j < count; j++)
                        {
                            // Splits the edge into thirds and trims 0.1 off the outer ends: j=0
                            // spans 0.1 to 0.333, j=1 spans 0.333 to 0.667, j=2 spans 0.667 to
                            // 0.9.
                            float d0 = ((float)j / (float)count) + (j == 0 ? 0.1f : 0f);
                            float d1 = ((float)(j + 1) / (float)count) + (j == 2 ? -0.1f : 0f);

                            // The middle car gets a negated sidewalk offset, putting it on the
                            // other side of the edge from the two outer cars.
                            Vector3 b0 = GetPoint(cells[x, y], n[n0], n[n1], d0, sidewalkWidth * cells[x, y].spacing * (j == 1 ? -1 : 1), 0.5f, 1f, theta, factor);
                            Vector3 b1 = GetPoint(cells[x, y], n[n0], n[n1], d1, sidewalkWidth * cells[x, y].spacing * (j == 1 ? -1 : 1), 0.5f, 1f, theta, factor);

                            // Faces the car perpendicular to the edge direction; the tiny random
                            // jitter keeps cars from lining up exactly.
                            Vector3 cd = Vector3.Cross(Vector3.up, (b1 - b0).normalized);
                            cd.x += Random.Range(-0.01f, 0.01f);
                            cd.z += Random.Range(-0.01f, 0.01f);
                            cd.Normalize();
                            LevelProp spawn = GameObject.Instantiate(biome.carProps[Random.Range(0, biome.carProps.Length)], b0, Quaternion.LookRotation(cd, Vector3.up));
                            spawn.transform.parent = carParentTransform;
                            // The enum value comes straight from j, so the first three
                            // TutorialDropType values map to slots 0, 1 and 2.
                            spawn.tutorialDropType = (LevelProp.TutorialDropType)j;
                            spawn.priority = 10000f;
                            spawn.ignoreWalls = false;
                            spawn.gameObject.name = "Tutorial car: " + spawn.tutorialDropType.ToString();
                            spawn.TestSpacing();

                            Singleton<Tutorial>.Instance.tutorialCars[j] = spawn;
                        }
                    }
                }

                return;
            }

            for (int i = 0; i < cellLength; i++)
            {
                int x = X(i);
                int y = Y(i);

                if (cells[x, y].isActive &&
                    cells[x, y].cellType == Cell.CellType.Street &&
                    cells[x, y].spacing > Singleton<Core>.Instance.locationDatabase.streetWidthCarThreshold)
                {
                    List<Cell> neighbors = cells[x, y].GetNeighbors();
                    if (neighbors.Count > 1)
                    {
                        for (int j = 0; j < neighbors.Count; j++)
                        {
                            if (neighbors[j].cellType == Cell.CellType.Street)
                            {
                                // Pairs each street neighbor with the next one, wrapping to index
                                // 0 after the last, to form one curved edge.
                                int j0 = (j + 1) % neighbors.Count;

                                SolveCurve(out theta, out factor, cells[x, y], neighbors[j], neighbors[j0], 0.3333f, 1.5f, 1.5f);
                                LevelBiome biome = activeBiomes[cells[x, y].biomeIndex];

                                // Thirty-two evenly spaced slots per edge, each filled with chance
                                // parkedCarFrequency; for k=3 the car spans 0.09375 to 0.125.
                                int count = 32;
                                for (int k = 0; k < count; k++)
                                {
                                    float d0 = ((float)k / (float)count);
                                    float d1 = ((float)(k + 1) / (float)count);
                                    if (Random.Range(0f, 1f) < biome.parkedCarFrequency)
                                    {
                                        // Subtracting 0.3 pulls the car inward from the sidewalk
                                        // line by a fixed amount.
                                        Vector3 b0 = GetPoint(cells[x, y], neighbors[j], neighbors[j0], d0, sidewalkWidth * cells[x, y].spacing - 0.3f, 0.5f, 1f, theta, factor);
                                        Vector3 b1 = GetPoint(cells[x, y], neighbors[j], neighbors[j0], d1, sidewalkWidth * cells[x, y].spacing - 0.3f, 0.5f, 1f, theta, factor);

                                        Vector3 cd = Vector3.Cross(Vector3.up, (b1 - b0).normalized);
                                        cd.x += Random.Range(-0.01f, 0.01f);
                                        cd.z += Random.Range(-0.01f, 0.01f);
                                        cd.Normalize();


                                        LevelProp spawn = GameObject.Instantiate(biome.carProps[Random.Range(0, biome.carProps.Length)], b0, Quaternion.LookRotation(cd, Vector3.up));
                                        spawn.transform.parent = carParentTransform;

                                        spawn.ignoreWalls = false;

                                        // Removes the car if TestSpacing fails; a passing car is
                                        // still dropped one time in four, and the extra roll only
                                        // happens when spacing passes.
                                        if (!spawn.TestSpacing() || Random.value < 0.25f)
                                        {
                                            GameObject.DestroyImmediate(spawn.gameObject);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void BuildOuterBorders()
        {

        }

        /// <summary>
        /// prob at or below zero always fails; Random.Range(1, 100) yields 1 to 99, so prob 100
        /// always succeeds and the default 50 succeeds on 50 of 99 rolls.
        /// </summary>
        private bool RandomPercent(int prob = 50)
        {
            if (prob <= 0) return false;
            prob = Mathf.Clamp(prob, 0, 100);
            return prob >= Random.Range(1, 100);
        }

        public bool IsWalkable(Vector3 p)
        {
            // Any exception from the pathfinding query counts as not walkable.
            try
            {
                return PathfindingService.IsWalkable(p);
            }
            catch
            {
                return false;
            }
        }

        public bool IsSpawnable(Vector3 p)
        {
            // Any exception from the pathfinding query counts as not spawnable.
            try
            {
                return PathfindingService.IsSpawnable(p);
            }
            catch
            {
                return false;
            }
        }

        private void SetCellCenters()
        {
            for (int i = 0; i < cellLength; i++)
            {
                int x = X(i);
                int y = Y(i);

                if (cells[x, y].isActive)
                {
                    List<Cell> neighbors = cells[x, y].GetNeighbors();

                    // Reset first because the center is accumulated as a running sum below.
                    cells[x, y].centerPont = Vector3.zero;
                    for (int j = 0; j < neighbors.Count; j++)
                    {
                        int j0 = (j + 1) % neighbors.Count;
                        // Takes the midpoint (fraction 0.5, zero offset) of each edge between
                        // consecutive neighbors; with four neighbors, four midpoints are summed
                        // and then divided by four.
                        cells[x, y].centerPont += GetPoint(cells[x, y], neighbors[j], neighbors[j0], 0.5f, 0f, streetCurve, streetSteepFix, 0.15f, 0.85f);
                    }
                    cells[x, y].centerPont /= (float)neighbors.Count;
                }
            }
        }
    }
}
