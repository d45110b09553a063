/*
 * Builds the city's cell grid, then prepares it for play. GenerateLayout starts with a random walk
 * for the main street. It adds branches, then keeps growing helper street cells off active cells
 * until their total meets the level's depot and fuel objective count. It ends by reclassifying
 * helpers and plazas. The preset builders (core, death squad arena, tutorial) stamp a preset's
 * blocks onto the grid around its middle, link active orthogonal neighbours, and return the cells
 * open to street connections. InitializePathfinding then reads the finished grid to place
 * waypoints and create the pathfinding service. The tutorial helpers look up cells whose
 * layoutBlock carries tutorial flags, so they must run after a tutorial layout has assigned those
 * blocks.
 */
using UnityEngine;
using System.Collections;
using gardador.Pathfinding;
using System;
using System.Linq;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using MapGenerator.Locales;

namespace MapGenerator
{
    public partial class CityGenerator : MonoBehaviour
    {
        /// <summary>
        /// Written as a coroutine, but the only yield is the final yield break, so the whole body
        /// runs during the first MoveNext step.
        /// </summary>
        IEnumerator InitializePathfinding()
        {
            Debug.Log("CityGenerator::InitializePathfinding");

            // The bounds start at the opposite extremes, so the first active cell replaces all
            // four. World Z is collected into the Y bounds, and the int casts truncate fractional
            // positions.
            int minX = int.MaxValue;
            int minY = int.MaxValue;
            int maxY = int.MinValue;
            int maxX = int.MinValue;
            for (int i = 0; i < cellLength; i++)
            {
                int x = X(i);
                int y = Y(i);

                if (cells[x, y].isActive)
                {
                    minX = (int)(Mathf.Min(minX, cells[x, y].position.x));
                    minY = (int)(Mathf.Min(minY, cells[x, y].position.z));
                    maxX = (int)(Mathf.Max(maxX, cells[x, y].position.x));
                    maxY = (int)(Mathf.Max(maxY, cells[x, y].position.z));
                }
            }

            // Each active cell gets two waypoints, one at centerPont and one at position, both
            // raised 0.2 units. Cells that are null or inactive get none.
            PathfindingService.PathfindingWaypointNode wpn = null;
            for (int y = 0; y < cells.GetLength(1); y++)
            {
                for (int x = 0; x < cells.GetLength(0); x++)
                {
                    if (cells[x, y] != null)
                    {
                        if (cells[x, y].isActive)
                        {
                            wpn = new PathfindingService.PathfindingWaypointNode();
                            wpn.worldPosition = (cells[x, y].centerPont) + Vector3.up * 0.2f;
                            wpn.rootCell = cells[x, y];
                            cells[x, y].AddWaypointNode(wpn);
                            cells[x, y].GetNeighbors();
                            wpn.mainWaypoint = true;

                            // High ground cell waypoint
                            wpn = new PathfindingService.PathfindingWaypointNode();
                            // The second waypoint uses position rather than centerPont; the two
                            // are separate fields of the cell.
                            wpn.worldPosition = cells[x, y].position + Vector3.up * 0.2f;
                            wpn.rootCell = cells[x, y];
                            cells[x, y].AddWaypointNode(wpn);
                            wpn.mainWaypoint = true;
                        }
                    }
                }
            }

            // Adds one waypoint per active wall of every building zone, placed beside the wall's
            // midpoint rather than on a cell centre.
            for (int i = 0; i < buildingZones.Count; i++)
            {
                for (int j = 0; j < buildingZones[i].corners.Length; j++)
                {
                    if (buildingZones[i].activeWalls[j])
                    {
                        // Wraps the last corner back to the first so the final wall closes the
                        // polygon. With four corners, j = 3 gives jj = (4 + 4) % 4 = 0.
                        int jj = ((j + 1) + buildingZones[i].corners.Length) % buildingZones[i].corners.Length;

                        // Crossing up with the wall direction gives a horizontal perpendicular.
                        // For a wall running along +X, (0,1,0) × (1,0,0) = (0,0,-1), so the
                        // waypoint shifts toward -Z. Which side that is depends on the corner
                        // order.
                        Vector3 direction = Vector3.Cross(Vector3.up, (buildingZones[i].corners[jj] - buildingZones[i].corners[j]).normalized);
                        wpn = new PathfindingService.PathfindingWaypointNode();
                        // The midpoint of the wall, pushed 0.5 units along the perpendicular and
                        // raised 0.2 like the cell waypoints.
                        wpn.worldPosition = Vector3.Lerp(buildingZones[i].corners[j], buildingZones[i].corners[jj], 0.5f) + direction.normalized * 0.5f + Vector3.up * 0.2f;
                        // The owning cell is found from the waypoint's world position, not from
                        // the zone, so the offset point decides which cell receives the node.
                        wpn.rootCell = GetCellAt(wpn.worldPosition);
                        wpn.rootCell.AddWaypointNode(wpn);
                    }
                }
            }


            // In the test bench, waypoints are still built, but map size and the service object
            // are left untouched.
            if (!CityGenerator.TESTBENCH)
            {
                Debug.Log("Initializing pathfinding..");
                // The map size is the extent of active cell positions in world units. For example,
                // minX 10 and maxX 90 give 80.
                int cell_lx = (int)Mathf.Abs(maxX - minX);
                int cell_ly = (int)Mathf.Abs(maxY - minY);
                map_size_x = cell_lx;
                map_size_z = cell_ly;

                if (spawnArea != null)
                {
                    Debug.Log("Spawn area found. Initializing pathfinding");
                    GameObject serviceObject = new GameObject("Pathfinding Service");
                    // The service object is placed one CELL_SIZE before the smallest active X and
                    // Z.
                    serviceObject.transform.position = new Vector3(minX - CELL_SIZE, 0, minY - CELL_SIZE);
                    pathService = serviceObject.AddComponent<PathfindingService>();
                }
                else
                {
                    // Without a spawn area no service object is created, and pathService is not
                    // assigned here.
                    Debug.LogError("There is no player spawn point");
                }
            }

            yield break;
        }

        /// <summary>
        /// Turns on renderers for every building. Tutorial triggers are created only on tutorial
        /// levels, since they rely on tutorial block flags.
        /// </summary>
        public void OnGameStart()
        {
            for (int i = 0; i < buildings.Count; i++)
            {
                buildings[i].SetRenderers(true);
            }
            if (Session.current.currentLevel.isTutorialLevel)
            {
                GenerateTutorialTriggers();
            }
        }

        /// <summary>
        /// Removes generated content so generation can run again, then clears the run flags.
        /// </summary>
        public void Cleanup()
        {
            // Without includeInactive this returns only active objects, and it includes this
            // object's own Transform, which the name and identity tests below skip.
            Transform[] tt = GetComponentsInChildren<Transform>();
            for (int i = 0; i < tt.Length; i++)
            {
                // Destroying a parent also destroys its children, so later array entries can
                // already be gone; Unity's bool conversion reports them as false.
                if (tt[i])
                {
                    // Only the object named "Navigation" itself is kept by name. Its children are
                    // separate entries with other names, so they are destroyed.
                    if (tt[i].gameObject.name != "Navigation" && tt[i].gameObject != sunLight.gameObject && tt[i].gameObject != gameObject)
                    {
                        DestroyImmediate(tt[i].gameObject);
                    }
                }
            }
            // The goal and spawn areas are destroyed separately, each only if it still exists.
            if (goalArea)
            {
                DestroyImmediate(goalArea.gameObject);
            }
            if (spawnArea)
            {
                DestroyImmediate(spawnArea.gameObject);
            }

            // Resets the run flags and clears current, so the next run starts from scratch.
            generatorSuccess = false;
            overallSuccess = false;
            current = null;
            started = false;
        }

        void GenerateLayout()
        {
            // The walk starts at (size, size). For horizontal directions, X is offset by (size / 2
            // - 1) times the direction's integer value; for example, size 10 gives 4 times that
            // value. For any other direction the offset is zero.
            int startX = levelInfo.size + ((levelInfo.size / 2 - 1) * ((levelInfo.preferredDirection == LevelInfo.MapPreferredDirection.LeftToRight || (levelInfo.preferredDirection == LevelInfo.MapPreferredDirection.RightToLeft)) ? (int)levelInfo.preferredDirection : 0));
            // This is the vertical counterpart. The vertical directions are ±11, so dividing by 11
            // gives the same ±1 step, and it applies only to the vertical directions.
            int startY = levelInfo.size + ((levelInfo.size / 2 - 1) * ((levelInfo.preferredDirection == LevelInfo.MapPreferredDirection.BottomToTop || (levelInfo.preferredDirection == LevelInfo.MapPreferredDirection.TopToBottom)) ? (int)levelInfo.preferredDirection / 11 : 0));

            // Only the four named directions set a step. Any other value leaves both at zero, and
            // DrunkardWalk then falls back to dirY = 1.
            int dirX = levelInfo.preferredDirection == LevelInfo.MapPreferredDirection.LeftToRight ? 1 : levelInfo.preferredDirection == LevelInfo.MapPreferredDirection.RightToLeft ? -1 : 0;
            int dirY = levelInfo.preferredDirection == LevelInfo.MapPreferredDirection.BottomToTop ? -1 : levelInfo.preferredDirection == LevelInfo.MapPreferredDirection.TopToBottom ? 1 : 0;

            // The main street runs size steps from the start cell. Runs last one or two cells with
            // a turn check of 100, and isMain marks the first cell as start and rootCell.
            List<Cell> mainCell = DrunkardWalk(startX, startY, dirX, dirY, levelInfo.size, 100, 0, 1, 2, true);

            // The branch count is capped at the main street's size. For example, branchCount 15
            // with size 10 gives 10 branches.
            int numBranches = Mathf.Clamp(levelInfo.branchCount, 0, levelInfo.size);
            for (int i = 0; i < numBranches; i++)
            {
                CreateBranch(mainCell, true);
            }
            // The special counter lives outside the loop, so helpers created by earlier passes
            // count toward the target. Each pass also sees the previous pass's helpers as
            // expandable.
            int special = 0;
            while (true)
            {
                List<Cell> expandable = new List<Cell>();
                for (int i = 0; i < cellLength; i++)
                {
                    int x = X(i);
                    int y = Y(i);
                    if (cells[x, y].isActive)
                    {
                        if (!cells[x, y].isStart)
                        {
                            if (!cells[x, y].isGoal)
                            {
                                // Every active cell except start and goal is reset to Street on
                                // each pass.
                                cells[x, y].cellType = Cell.CellType.Street;
                                // Only cells with fewer than four neighbours can grow. The inner
                                // loop then checks each null connection slot.
                                if (cells[x, y].GetNeighbors().Count < 4)
                                {
                                    expandable.Add(cells[x, y]);
                                }
                            }
                        }
                    }
                }

                UnityEngine.Debug.Log("Expandable cells count = " + expandable.Count);

                // The target is the combined count of depot and fuel objectives in the current
                // level data.
                var levelObjectives = Session.current.currentLevel.levelData.CountObjectives(LevelObjectiveType.Depot) + Session.current.currentLevel.levelData.CountObjectives(LevelObjectiveType.Fuel);

                Debug.Log("Map data needs " + levelObjectives + " special cells");


                for (int i = 0; i < expandable.Count; i++)
                {
                    int x = expandable[i].x;
                    int y = expandable[i].y;
                    // Connection slots map to offsets: 0 is x-1, 2 is x+1, 1 is y-1 and 3 is y+1.
                    for (int j = 0; j < cells[x, y].connections.Length; j++)
                    {
                        if (cells[x, y].connections[j] == null)
                        {
                            int xx = x + (j == 2 ? 1 : j == 0 ? -1 : 0);
                            int yy = y + (j == 3 ? 1 : j == 1 ? -1 : 0);
                            // The new cell must stay two cells away from the low edges and more
                            // than two below GetLength(0) on both axes. For a 40-wide grid, xx
                            // runs 2..37.
                            if (xx > 1 && yy > 1 && xx < cells.GetLength(0) - 2 && yy < cells.GetLength(0) - 2
                                && !cells[xx, yy].isActive)
                            {
                                cells[xx, yy].isActive = true;
                                cells[xx, yy].spacing = 1;
                                cells[xx, yy].isHelper = true;
                                cells[xx, yy].cellType = Cell.CellType.Street;
                                // Every SetConnection call here is made on the cell lying at the
                                // argument's position plus (dx, dy). For slot 0, the cell at x
                                // sits one step right of the new cell at x-1, giving (1, 0).
                                cells[x, y].SetConnection(cells[xx, yy], j == 0 ? 1 : j == 2 ? -1 : 0, j == 1 ? 1 : j == 3 ? -1 : 0);
                                special++;
                            }
                        }
                    }
                }

                // Another pass runs until the running total of helpers reaches the objective
                // count.
                if (special < levelObjectives)
                {
                    UnityEngine.Debug.Log($"{special} helper cells created. {levelObjectives} helper cells needed. Retrying..");
                    continue;
                }

                break;


            }


            // Rolls helper and street cells toward Unknown. A helper with 2 neighbours becomes
            // Unknown when the roll exceeds 0.5, about half the time. A non-helper with 4
            // neighbours needs a roll below 0.05.
            for (int i = 0; i < cellLength; i++)
            {
                int x = X(i);
                int y = Y(i);
                if (cells[x, y].isHelper)
                {
                    if (UnityEngine.Random.value > cells[x, y].GetNeighbors().Count * 0.25f)
                    {
                        cells[x, y].cellType = Cell.CellType.Unknown;
                    }
                }
                else
                {
                    if (UnityEngine.Random.value < cells[x, y].GetNeighbors().Count * 0.0125f)
                    {
                        cells[x, y].cellType = Cell.CellType.Unknown;
                    }
                }

                // Whatever the rolls chose, any cell typed Unknown leaves this step as Street, so
                // no cell ends this loop as Unknown.
                if (cells[x, y].cellType == Cell.CellType.Unknown)
                {
                    cells[x, y].cellType = Cell.CellType.Street;
                }

                // For a two-neighbour cell, the absolute dot product of the directions to its
                // neighbours tells straight from bent. Opposite neighbours give |-1| = 1 and
                // become helpers; a corner gives 0 and stays as is.
                if (cells[x, y].GetNeighbors().Count == 2 && !cells[x, y].isHelper && !cells[x, y].isGoal && !cells[x, y].isStart)
                {
                    List<Cell> neighs = cells[x, y].GetNeighbors();
                    Vector3 diff0 = (neighs[0].position - cells[x, y].position).normalized;
                    Vector3 diff1 = (neighs[1].position - cells[x, y].position).normalized;

                    float hp = Mathf.Abs(Vector3.Dot(diff0, diff1));
                    if (hp > 0.5f)
                    {
                        cells[x, y].isHelper = true;
                    }
                }
                else if (cells[x, y].GetNeighbors().Count == 1 && !cells[x, y].isHelper && !cells[x, y].isGoal && !cells[x, y].isStart)
                {
                    // Dead ends with one neighbour also become helpers, unless they are start or
                    // goal. Helpers are the pool that GetCellForDepot draws from.
                    cells[x, y].isHelper = true;
                }
            }

            for (int i = 0; i < cellLength; i++)
            {
                int x = X(i);
                int y = Y(i);
                // Only Street cells with at most one neighbour can become plazas.
                if (cells[x, y].cellType == Cell.CellType.Street && cells[x, y].GetNeighbors().Count <= 1)
                {
                    float random = UnityEngine.Random.value;

                    // The chance comes from the cell's biome. For example, plazaFrequency 0.3
                    // turns about 30% of such dead ends into plazas.
                    if (random <= activeBiomes[cells[x, y].biomeIndex].plazaFrequency)
                    {
                        cells[x, y].cellType = Cell.CellType.Plaza;
                    }
                }
            }
        }

        /// <summary>
        /// Creates six trigger objects at cells found through layout block flags, then sets the
        /// tutorial enemy spawn point.
        /// </summary>
        void GenerateTutorialTriggers()
        {
            // Repeats the tutorial check from OnGameStart, so a direct call on a non-tutorial
            // level creates nothing.
            if (!Session.current.currentLevel.isTutorialLevel)
            {
                return;
            }

            GameObject go = new GameObject("Tutorial trigger: Controls");
            TutorialTrigger controlsTrigger = go.AddComponent<TutorialTrigger>();
            controlsTrigger.state = Tutorial.TutorialState.Controls;
            controlsTrigger.radius = 100f;
            // The layout must contain a block flagged as the tutorial spawn point. Otherwise the
            // finder returns null and reading centerPont throws.
            controlsTrigger.transform.position = FindTutorialStartCell().centerPont;

            GameObject enemiesTriggerObject = new GameObject("Tutorial trigger: Enemies");
            TutorialTrigger enemiesTrigger = enemiesTriggerObject.AddComponent<TutorialTrigger>();
            enemiesTrigger.state = Tutorial.TutorialState.Enemies;
            enemiesTrigger.radius = 100f;
            // The controls, enemies and artillery triggers share the start cell, each with radius
            // 100, so the start cell is searched three times with the same result.
            enemiesTrigger.transform.position = FindTutorialStartCell().centerPont;

            GameObject artilleryTriggerObject = new GameObject("Tutorial trigger: Artillery");
            TutorialTrigger artilleryTrigger = artilleryTriggerObject.AddComponent<TutorialTrigger>();
            artilleryTrigger.state = Tutorial.TutorialState.Artillery;
            artilleryTrigger.radius = 100f;
            artilleryTrigger.transform.position = FindTutorialStartCell().centerPont;

            GameObject carsTriggerObject = new GameObject("Tutorial trigger: Cars");
            TutorialTrigger carsTrigger = carsTriggerObject.AddComponent<TutorialTrigger>();
            carsTrigger.state = Tutorial.TutorialState.Cars;
            carsTrigger.radius = 15f;
            // The car, gate and generator triggers use smaller radii and need their own flagged
            // blocks, under the same null rule as the start cell.
            carsTrigger.transform.position = FindTutorialCarCell().centerPont;

            GameObject gateTriggerObject = new GameObject("Tutorial trigger: Gate");
            TutorialTrigger gateTrigger = gateTriggerObject.AddComponent<TutorialTrigger>();
            gateTrigger.state = Tutorial.TutorialState.Gate;
            gateTrigger.radius = 10f;
            gateTrigger.transform.position = FindTutorialGateCell().centerPont;

            GameObject generatorTriggerObject = new GameObject("Tutorial trigger: Generators");
            TutorialTrigger generatorTrigger = generatorTriggerObject.AddComponent<TutorialTrigger>();
            generatorTrigger.state = Tutorial.TutorialState.Generator;
            generatorTrigger.radius = 15f;
            generatorTrigger.transform.position = FindTutorialGeneratorCell().centerPont;

            SetTutorialEnemySpawnPoint();
        }

        /// <summary>
        /// Returns the first cell in the X(i), Y(i) scan order whose block has tutorialSpawnPoint,
        /// or null when none does. The next two finders work the same way with other flags.
        /// </summary>
        Cell FindTutorialStartCell()
        {
            for (int i = 0; i < cellLength; i++)
            {
                int x = X(i);
                int y = Y(i);
                if (cells[x, y].layoutBlock != null && cells[x, y].layoutBlock.tutorialSpawnPoint)
                {
                    return cells[x, y];
                }
            }
            return null;
        }

        Cell FindTutorialCarCell()
        {
            for (int i = 0; i < cellLength; i++)
            {
                int x = X(i);
                int y = Y(i);
                if (cells[x, y].layoutBlock != null && cells[x, y].layoutBlock.tutorialCarSpawn)
                {
                    return cells[x, y];
                }
            }
            return null;
        }

        Cell FindTutorialGateCell()
        {
            for (int i = 0; i < cellLength; i++)
            {
                int x = X(i);
                int y = Y(i);
                if (cells[x, y].layoutBlock != null && cells[x, y].layoutBlock.tutorialGate)
                {
                    return cells[x, y];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the cell next to the generator block, not the block's own cell: the first cell
        /// in scan order with a neighbour whose block has tutorialGateGenerator.
        /// </summary>
        Cell FindTutorialGeneratorCell()
        {
            for (int i = 0; i < cellLength; i++)
            {
                int x = X(i);
                int y = Y(i);
                List<Cell> neighbours = cells[x, y].GetNeighbors();
                for (int j = 0; j < neighbours.Count; j++)
                {
                    if (neighbours[j].layoutBlock != null && neighbours[j].layoutBlock.tutorialGateGenerator)
                    {
                        return cells[x, y];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the first flagged cell's centre on the Tutorial singleton. If no block is
        /// flagged, the stored point is left unchanged.
        /// </summary>
        void SetTutorialEnemySpawnPoint()
        {
            for (int i = 0; i < cellLength; i++)
            {
                int x = X(i);
                int y = Y(i);
                if (cells[x, y].layoutBlock != null && cells[x, y].layoutBlock.tutorialEnemySpawnPoint)
                {
                    Singleton<Tutorial>.Instance.tutorialEnemySpawnPoint = cells[x, y].centerPont;
                    return;
                }
            }
        }

        /// <summary>
        /// Picks a random helper cell and marks it special. Clearing isHelper keeps later calls
        /// from picking it again. Returns null when no helpers remain.
        /// </summary>
        Cell GetCellForDepot()
        {
            List<Cell> h = new List<Cell>(); ;
            for (int i = 0; i < cellLength; i++)
            {
                int x = X(i);
                int y = Y(i);
                if (cells[x, y].isHelper)
                {
                    h.Add(cells[x, y]);
                }
            }

            Cell c = null;
            if (h.Count > 0)
            {
                // Random.Range with ints excludes the upper bound, so the index is 0..Count-1.
                c = h[UnityEngine.Random.Range(0, h.Count)];
            }

            if (c != null)
            {
                c.isSpecial = true;
                c.isHelper = false;
            }

            return c;
        }

        /// <summary>
        /// Activates the end-level core area at the grid centre and returns the cells allowed to
        /// join streets. The fallback 3x3 block returns an empty list.
        /// </summary>
        List<Cell> GenerateCoreLevelLayout()
        {
            List<Cell> endsNeedingConnections = new List<Cell>();
            coreLayout = null;
            if (Singleton<Core>.Instance.locationDatabase.CurrentLocation().endLevelLayouts.Count > 0)
            {
                // Chooses one of the current location's end-level layouts at random. When the list
                // is empty, coreLayout stays null and the fallback below runs.
                coreLayout = Singleton<Core>.Instance.locationDatabase.CurrentLocation().endLevelLayouts[UnityEngine.Random.Range(0, LocaleManager.Instance.CurrentLocation().endLevelLayouts.Count)];
            }

            if (null == coreLayout)
            {
                // Fallback example: on a 40x40 grid the centre is (20,20), the block covers 19..21
                // on both axes, and the start cell is (21,20), one right of centre.
                int center_x = cells.GetLength(0) / 2;
                int center_y = cells.GetLength(1) / 2;

                // Spawn point block
                rootCell = cells[center_x + 1, center_y];
                // The start cell lies inside the 3x3 block, so the loops below also activate it
                // and set its spacing.
                rootCell.isActive = true;
                rootCell.isStart = true;
                cells[center_x + 0, center_y].cellType = Cell.CellType.Street;

                // 9 block core open area
                for (int i = -1; i <= 1; i++)
                {
                    // Links each cell to its left neighbour in the block. The centre keeps
                    // whatever type it had in this loop but was set to Street just above.
                    for (int j = -1; j <= 1; j++)
                    {
                        cells[center_x + j, center_y + i].isActive = true;
                        cells[center_x + j, center_y + i].spacing = 1.0f;

                        if (i != 0 || j != 0)
                        {
                            cells[center_x + j, center_y + i].cellType = Cell.CellType.Street;
                        }

                        if (j > -1)
                        {
                            cells[center_x + j, center_y + i].SetConnection(cells[center_x + j - 1, center_y + i], 1, 0);
                        }
                    }
                }

                // Second pass over the same block, linking each cell to the one below it in y.
                for (int i = -1; i <= 1; i++)
                {
                    for (int j = -1; j <= 1; j++)
                    {
                        cells[center_x + i, center_y + j].isActive = true;
                        cells[center_x + i, center_y + j].spacing = 1.0f;

                        if (j > -1)
                        {
                            cells[center_x + i, center_y + j].SetConnection(cells[center_x + i, center_y + j - 1], 0, 1);
                        }
                    }
                }
            }
            else
            {
                // The preset is read row-major, with block index x + y * width, and is centred by
                // subtracting width / 2. Width 5 maps x 0..4 to centre-2..centre+2; width 4 maps
                // it to centre-2..centre+1.
                int center_x = cells.GetLength(0) / 2;
                int center_y = cells.GetLength(1) / 2;
                for (int y = 0; y < coreLayout.height; y++)
                {
                    for (int x = 0; x < coreLayout.width; x++)
                    {
                        MapLayoutPresetBlock b = coreLayout.blocks[x + y * coreLayout.width];
                        // Closed blocks leave their grid cell untouched.
                        if (b.open)
                        {
                            Cell c = cells[center_x + (x - coreLayout.width / 2), center_y + (y - coreLayout.height / 2)];
                            c.layoutBlock = b;
                            c.spacing = b.streetSpacing;
                            c.isActive = true;
                            c.cellType = b.cellType;
                            if (b.allowStreetConnection)
                            {
                                // The list holds open cells whose block allows street connections;
                                // the caller joins streets to them.
                                endsNeedingConnections.Add(c);
                            }
                        }
                    }
                }

                // Generate connections between cells
                for (int y = 0; y < coreLayout.height; y++)
                {
                    // Links each active preset cell with its active orthogonal neighbours,
                    // including active cells just outside the preset footprint. Each pair is
                    // reached from both cells, so SetConnection runs for it in both directions.
                    for (int x = 0; x < coreLayout.width; x++)
                    {
                        int xx = center_x + (x - coreLayout.width / 2);
                        int yy = center_y + (y - coreLayout.height / 2);

                        if (cells[xx, yy].isActive)
                        {
                            for (int ky = -1; ky < 2; ky++)
                            {
                                for (int kx = -1; kx < 2; kx++)
                                {
                                    // These two tests skip the centre and the diagonals, leaving
                                    // the four orthogonal offsets.
                                    if (kx != 0 || ky != 0)
                                    {
                                        if (kx == 0 || ky == 0)
                                        {
                                            int tx = xx + kx;
                                            int ty = yy + ky;

                                            // The upper test uses length - 1, so the last row and
                                            // column are never linked here.
                                            if (tx > -1 && ty > -1 && tx < cells.GetLength(0) - 1 && ty < cells.GetLength(1) - 1)
                                            {
                                                if (cells[tx, ty].isActive)
                                                {
                                                    cells[tx, ty].SetConnection(cells[xx, yy], kx, ky);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return endsNeedingConnections;
        }

        /// <summary>
        /// Like the core layout, but every preset block is written to its cell. Closed blocks
        /// deactivate their cells, and blocks around a death squad goal point are disabled.
        /// </summary>
        List<Cell> GenerateDeathsquadLevelLayout()
        {
            List<Cell> endsNeedingConnections = new List<Cell>();
            deathSquadLayout = null;
            if (Singleton<Core>.Instance.locationDatabase.CurrentLocation().deathSquadArenaLayouts.Count > 0)
            {
                // Random pick from the location's arena layouts; the fallback 3x3 block is used
                // when the list is empty.
                deathSquadLayout = Singleton<Core>.Instance.locationDatabase.CurrentLocation().deathSquadArenaLayouts[UnityEngine.Random.Range(0, LocaleManager.Instance.CurrentLocation().deathSquadArenaLayouts.Count)];
            }

            if (null == deathSquadLayout)
            {
                int center_x = cells.GetLength(0) / 2;
                int center_y = cells.GetLength(1) / 2;

                // Spawn point block
                rootCell = cells[center_x + 1, center_y];
                rootCell.isActive = true;
                rootCell.isStart = true;
                cells[center_x + 0, center_y].cellType = Cell.CellType.Street;

                // 9 block core open area
                for (int i = -1; i <= 1; i++)
                {
                    // Same fallback 3x3 block as the core layout, with the start cell one right of
                    // centre.
                    for (int j = -1; j <= 1; j++)
                    {
                        cells[center_x + j, center_y + i].isActive = true;
                        cells[center_x + j, center_y + i].spacing = 1.0f;

                        if (i != 0 || j != 0)
                        {
                            cells[center_x + j, center_y + i].cellType = Cell.CellType.Street;
                        }

                        if (j > -1)
                        {
                            cells[center_x + j, center_y + i].SetConnection(cells[center_x + j - 1, center_y + i], 1, 0);
                        }
                    }
                }

                for (int i = -1; i <= 1; i++)
                {
                    for (int j = -1; j <= 1; j++)
                    {
                        cells[center_x + i, center_y + j].isActive = true;
                        cells[center_x + i, center_y + j].spacing = 1.0f;

                        if (j > -1)
                        {
                            cells[center_x + i, center_y + j].SetConnection(cells[center_x + i, center_y + j - 1], 0, 1);
                        }
                    }
                }
            }
            else
            {
                int center_x = cells.GetLength(0) / 2;
                int center_y = cells.GetLength(1) / 2;
                for (int y = 0; y < deathSquadLayout.height; y++)
                {
                    for (int x = 0; x < deathSquadLayout.width; x++)
                    {
                        MapLayoutPresetBlock b = deathSquadLayout.blocks[x + y * deathSquadLayout.width];
                        Cell c = cells[center_x + (x - deathSquadLayout.width / 2), center_y + (y - deathSquadLayout.height / 2)];
                        c.layoutBlock = b;
                        c.spacing = b.streetSpacing;
                        // Unlike the other presets, closed blocks also set layoutBlock, spacing
                        // and type, and mark the cell inactive.
                        c.isActive = b.open;
                        c.cellType = b.cellType;
                        // Cells are added to the list before goal points clear
                        // allowStreetConnection, so a listed cell can later have that flag turned
                        // off.
                        if (b.allowStreetConnection)
                        {
                            if (b.open)
                            {
                                endsNeedingConnections.Add(c);
                            }
                        }
                        // Disables the blocks in the 3x3 square around the goal point, including
                        // its own. During this pass, cells later in scan order have not yet
                        // received their preset block, so the pass below is needed to reach them.
                        if (b.deathSquadGoalPoint)
                        {
                            for (int ky = -1; ky < 2; ky++)
                            {
                                for (int kx = -1; kx < 2; kx++)
                                {
                                    try
                                    {
                                        // Offsets past the grid edge throw an out-of-range
                                        // exception, which the empty catch swallows so edge goal
                                        // points still work.
                                        Cell cc = cells[center_x + (x - deathSquadLayout.width / 2) + kx, center_y + (y - deathSquadLayout.height / 2) + ky];
                                        if (cc.layoutBlock != null)
                                        {
                                            cc.layoutBlock.disabled = true;
                                            cc.layoutBlock.allowStreetConnection = false;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }


                        }
                    }
                }

                // Exclude placing debris near the death squad goal point so the player has an easy way to charge at it
                for (int y = 0; y < deathSquadLayout.height; y++)
                {
                    // Runs once every cell holds its preset block and disables the open blocks
                    // around each goal point.
                    for (int x = 0; x < deathSquadLayout.width; x++)
                    {
                        MapLayoutPresetBlock b = deathSquadLayout.blocks[x + y * deathSquadLayout.width];
                        Cell c = cells[center_x + (x - deathSquadLayout.width / 2), center_y + (y - deathSquadLayout.height / 2)];
                        if (b.deathSquadGoalPoint)
                        {
                            for (int ky = -1; ky < 2; ky++)
                            {
                                for (int kx = -1; kx < 2; kx++)
                                {
                                    try
                                    {
                                        Cell cc = cells[center_x + (x - deathSquadLayout.width / 2) + kx, center_y + (y - deathSquadLayout.height / 2) + ky];
                                        if (cc.layoutBlock != null)
                                        {
                                            if (cc.layoutBlock.open)
                                            {
                                                cc.layoutBlock.disabled = true;
                                                cc.layoutBlock.allowStreetConnection = false;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }


                        }
                    }
                }

                // Generate connections between cells
                for (int y = 0; y < deathSquadLayout.height; y++)
                {
                    // Same orthogonal linking as the core preset, over the arena footprint.
                    for (int x = 0; x < deathSquadLayout.width; x++)
                    {
                        int xx = center_x + (x - deathSquadLayout.width / 2);
                        int yy = center_y + (y - deathSquadLayout.height / 2);

                        if (cells[xx, yy].isActive)
                        {
                            for (int ky = -1; ky < 2; ky++)
                            {
                                for (int kx = -1; kx < 2; kx++)
                                {
                                    if (kx != 0 || ky != 0)
                                    {
                                        if (kx == 0 || ky == 0)
                                        {
                                            int tx = xx + kx;
                                            int ty = yy + ky;

                                            if (tx > -1 && ty > -1 && tx < cells.GetLength(0) - 1 && ty < cells.GetLength(1) - 1)
                                            {
                                                if (cells[tx, ty].isActive)
                                                {
                                                    cells[tx, ty].SetConnection(cells[xx, yy], kx, ky);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return endsNeedingConnections;
        }

        /// <summary>
        /// Stamps the tutorial map from Core at the grid centre, in the same way as the core preset
        /// branch. Only open blocks activate cells. Returns the open cells that allow street
        /// connections.
        /// </summary>
        List<Cell> GenerateTutorialLevelLayout()
        {
            List<Cell> endsNeedingConnections = new List<Cell>();
            MapLayoutPreset map = Singleton<Core>.Instance.tutorialMap;
            int center_x = cells.GetLength(0) / 2;
            int center_y = cells.GetLength(1) / 2;
            for (int y = 0; y < map.height; y++)
            {
                for (int x = 0; x < map.width; x++)
                {
                    MapLayoutPresetBlock b = map.blocks[x + y * map.width];
                    if (b.open)
                    {
                        Cell c = cells[center_x + (x - map.width / 2), center_y + (y - map.height / 2)];
                        c.layoutBlock = b;
                        c.spacing = b.streetSpacing;
                        c.isActive = true;
                        c.cellType = b.cellType;
                        if (b.allowStreetConnection)
                        {
                            endsNeedingConnections.Add(c);
                        }
                    }
                }
            }

            // Generate connections between cells
            for (int y = 0; y < map.height; y++)
            {
                // Links active orthogonal neighbours; the edge bound excludes the last row and
                // column.
                for (int x = 0; x < map.width; x++)
                {
                    int xx = center_x + (x - map.width / 2);
                    int yy = center_y + (y - map.height / 2);

                    if (cells[xx, yy].isActive)
                    {
                        for (int ky = -1; ky < 2; ky++)
                        {
                            for (int kx = -1; kx < 2; kx++)
                            {
                                if (kx != 0 || ky != 0)
                                {
                                    if (kx == 0 || ky == 0)
                                    {
                                        int tx = xx + kx;
                                        int ty = yy + ky;

                                        if (tx > -1 && ty > -1 && tx < cells.GetLength(0) - 1 && ty < cells.GetLength(1) - 1)
                                        {
                                            if (cells[tx, ty].isActive)
                                            {
                                                cells[tx, ty].SetConnection(cells[xx, yy], kx, ky);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return endsNeedingConnections;
        }

        /// <summary>
        /// Only sx and sy are used: the result is the neighbour list of that one cell, and dmin and
        /// dMax are ignored.
        /// </summary>
        public List<Cell> GetSpawnPoints(int sx, int sy, int dmin, int dMax)
        {
            return cells[sx, sy].GetNeighbors();
        }

        /// <summary>
        /// Random walk that activates and connects cells and returns each visited cell once. Only
        /// moves count as steps, so at most maxSteps + 1 distinct cells come back. For example,
        /// maxSteps 10 yields up to 11.
        /// </summary>
        List<Cell> DrunkardWalk(int x, int y, int dirX, int dirY, int maxSteps, int turnProb, int connectAndBreak = 50, int minPartSize = 1, int maxPartSize = 2, bool isMain = false, float spacing = 1.0f)
        {
            HashSet<Cell> closedCells = new HashSet<Cell>();

            int curSteps = 0;
            int curPartSize = 0;

            // A diagonal request becomes horizontal, and no direction becomes dirY = 1, so every
            // move changes exactly one axis.
            if (dirX != 0 && dirY != 0)
            {
                dirY = 0;
            }

            if (dirX == 0 && dirY == 0)
            {
                dirY = 1;
            }

            // The main walk marks its first cell as start and records it as rootCell for the rest
            // of generation.
            if (isMain)
            {
                cells[x, y].isStart = true;
                rootCell = cells[x, y];
                cells[x, y].spacing = spacing;
            }

            // Being a do-while, the body runs at least once even when maxSteps is zero or less.
            do
            {
                // Spacing is filled only where it is not yet positive, so spacing set earlier by
                // presets or other walks is kept.
                if (cells[x, y].spacing <= 0)
                {
                    cells[x, y].spacing = spacing;
                }

                cells[x, y].isActive = true;
                closedCells.Add(cells[x, y]);

                int tx = x + dirX;
                int ty = y + dirY;

                // The walk keeps a one-cell margin. A blocked step only changes direction through
                // SolveNextDirection, without moving or counting a step.
                if (tx < 1 || tx > cells.GetLength(0) - 2 || ty < 1 || ty > cells.GetLength(1) - 2)
                {
                    SolveNextDirection(x, y, ref dirX, ref dirY, false);
                }
                else
                {
                    // Links the new cell back to the current one before moving; the walk can
                    // re-enter cells it visited before.
                    cells[tx, ty].SetConnection(cells[x, y], dirX, dirY);
                    cells[tx, ty].isActive = true;
                    if (cells[tx, ty].spacing <= 0)
                    {
                        cells[tx, ty].spacing = spacing;
                    }
                    closedCells.Add(cells[tx, ty]);
                    x = tx;
                    y = ty;
                    curSteps++;
                    curPartSize++;
                    // A run ends with a direction change once it reaches minPartSize and the turn
                    // roll passes, or whenever it reaches maxPartSize. The part counter then
                    // restarts.
                    if ((curPartSize >= minPartSize && RandomPercent(turnProb)) || curPartSize >= maxPartSize)
                    {
                        SolveNextDirection(x, y, ref dirX, ref dirY, isMain);
                        curPartSize = 0;
                    }
                }


            } while (curSteps < maxSteps);

            // The list is built from a HashSet, so its order does not follow the walk.
            List<Cell> result = closedCells.ToList();
            for (int i = 0; i < result.Count; i++)
            {
                if (result[i].spacing <= 0)
                {
                    result[i].spacing = spacing;
                }
            }
            return result;
        }
    }
}
