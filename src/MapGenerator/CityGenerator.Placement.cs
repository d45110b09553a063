/*
 * Fills a generated city grid with gameplay objects and scenery: the goal's mega gate and gate
 * generators, a vote pillar ringed by four turrets, energy stations, street decals, park and
 * empty-zone props, street-lining props, and street and plaza props. Most methods walk the shared
 * cells grid, either through a flat index split by X and Y or through nested loops. They read
 * per-cell flags, the cell's biome from activeBiomes, and generator widths such as streetWidth,
 * sidewalkWidth and wallDistance. Most scenery positions come from SolveCurve followed by
 * GetPoint, along the curve between a cell and two consecutive neighbours, shifted sideways by a
 * deviation. Candidates are instantiated first, then destroyed if a random rate, a wall raycast or
 * TestSpacing rejects them.
 */
namespace MapGenerator
{
    using UnityEngine;
    using System.Collections.Generic;


    public partial class CityGenerator : MonoBehaviour
    {
        /// <summary>
        /// Puts the mega gate on the goal cell and gate generators on random non-goal cells. Gate
        /// levels also get the static generator counters and the objective set. Cells used here get
        /// disallowGate, which energy stations and decals placed later can read.
        /// </summary>
        private void GenerateGateGenerators()
        {
            MegaGate megaGate = Instantiate(megaGatePrefab);
            // The gate radius is half the street width in world units. For example, with CELL_SIZE
            // 10 and streetWidth 4 it is 20.
            megaGate.radius = CityGenerator.CELL_SIZE * streetWidth * 0.5f;
            // Candidate cells are active, not the start and not the goal. Any cell already picked
            // is removed from this list, so no cell gets two generators.
            List<Cell> gateSpawnCells = new List<Cell>();
            int gateCount = 0;
            int x, y;

            for (int i = 0; i < cellLength; i++)
            {
                x = X(i);
                y = Y(i);
                // With several goal cells, the last one in index order decides where the mega gate
                // ends up. With none, the gate keeps its instantiated position.
                if (cells[x, y].isGoal)
                {
                    cells[x, y].disallowGate = true;
                    megaGate.transform.position = cells[x, y].centerPont;
                }
                else if (cells[x, y].isActive && !cells[x, y].isStart)
                {
                    gateSpawnCells.Add(cells[x, y]);
                }
            }
            // Tutorial levels skip random placement entirely. They use the layout block flagged
            // tutorialGateGenerator instead.
            if (Session.current.currentLevel.isTutorialLevel)
            {
                for (int i = 0; i < cellLength; i++)
                {
                    x = X(i);
                    y = Y(i);
                    if (cells[x, y].layoutBlock != null && cells[x, y].layoutBlock.tutorialGateGenerator)
                    {
                        GateGenerator gateGenerator = Instantiate(gateGeneratorPrefab, cells[x, y].centerPont, Quaternion.identity);
                        // Half the street width, clamped to 4..8. For example, streetWidth 6 gives
                        // 3, which is raised to 4, and streetWidth 20 gives 10, which is capped at
                        // 8.
                        gateGenerator.domeRadius = Mathf.Clamp(streetWidth * 0.5f, 4f, 8f);
                        gateGenerator.CreateSpacer();
                        // Moves down one unit and back up, so the net position is unchanged.
                        gateGenerator.transform.Translate(0f, -1f, 0f);
                        gateGenerator.transform.Translate(0f, 1f, 0f);
                        gateCount++;
                        // The tutorial keeps a reference to the generator it uses.
                        Singleton<Tutorial>.Instance.tutorialGenerator = gateGenerator;
                        // Returning after the first flagged cell means at most one tutorial
                        // generator is made. The counters and objective at the end of the else
                        // branch are not touched.
                        return;
                    }
                }
            }
            else
            {
                // Levels that are not of the Gate type get only the mega gate.
                if (Session.current.currentLevel.difficultyInfo.levelType != LevelType.Gate) return;
                int count = Session.current.currentLevel.difficultyInfo.gateGeneratorCount;
                for (int i = 0; i < count; i++)
                {
                    // Each outer iteration places at most one generator. The inner loop keeps
                    // drawing until it places one or the candidate list runs out.
                    bool done = false;
                    while (!done)
                    {
                        // Once the list is empty, every remaining outer iteration ends here at
                        // once, so gateCount can be lower than count.
                        if (gateSpawnCells.Count <= 0)
                        {
                            done = true;
                            break;
                        }
                        Cell pickedCell = gateSpawnCells[UnityEngine.Random.Range(0, gateSpawnCells.Count)];
                        // A cell next to the goal is passed over and dropped from the list (kept,
                        // it was picked forever once only such cells were left).
                        if (!pickedCell.NeighborIsGoal)
                        {
                            // place stuff
                            GateGenerator gateGenerator = Instantiate(gateGeneratorPrefab, pickedCell.centerPont, Quaternion.identity);
                            gateGenerator.domeRadius = Mathf.Clamp(streetWidth * 0.5f, 4f, 8f);

                            gateGenerator.CreateSpacer();
                            gateGenerator.transform.Translate(0f, -1f, 0f);
                            gateGenerator.transform.Translate(0f, 1f, 0f);

                            // gateCount counts only generators actually placed. It is what
                            // GATEGENERATORCOUNT is set to below.
                            gateCount++;

                            // remove from spawn
                            gateSpawnCells.Remove(pickedCell);
                            pickedCell.disallowGate = true;
                            done = true;
                        }
                        else gateSpawnCells.Remove(pickedCell);
                    }
                }
                // The counters are reset before GenerateObjective runs, so the objective sees this
                // level's numbers.
                GateGenerator.DESTROYEDGENERATORCOUNT = 0;
                GateGenerator.GATEGENERATORCOUNT = gateCount;
                GateGenerator.GenerateObjective();
            }
        }

        /// <summary>
        /// Places a vote pillar with four sewer turrets around it. Without a core layout the pillar
        /// goes at the centre cell. With one, it goes on the endlevelBoss layout block.
        /// </summary>
        private void PlaceVotePillar()
        {
            if (null == coreLayout)
            {
                // Integer halving picks the centre cell. For example, a 9 by 7 grid gives cells[4,
                // 3].
                Vector3 spawnLocation = cells[cells.GetLength(0) / 2, cells.GetLength(1) / 2].position;

                // instantiate pillar
                VotePillar pillar = Instantiate(Locales.LocaleManager.Instance.CurrentLocation().votePillarPrefab, spawnLocation, Quaternion.identity).GetComponentInChildren<VotePillar>();

                // The turrets sit at angles i*2π/4, which is 0°, 90°, 180° and 270°, around the
                // VotePillar component's transform. That transform is a child of the instantiated
                // prefab.
                int turretCount = 4;

                for (int i = 0; i < turretCount; i++)
                {
                    // The radius is spacing * CELL_SIZE * 0.035. For example, spacing 2 and
                    // CELL_SIZE 10 give 0.7 units, and i = 1 gives cos 0, sin 1, so the turret
                    // sits 0.7 units along +z.
                    spawnLocation = pillar.transform.position + new Vector3(Mathf.Cos((float)i * Mathf.PI * 2f / (float)turretCount), 0f, Mathf.Sin((float)i * Mathf.PI * 2f / (float)turretCount)) * levelInfo.spacing * (float)CELL_SIZE * 0.035f;

                    // Each turret sits on the ground plane whatever height the pillar has.
                    spawnLocation.y = 0f;

                    SewerTurret turret = Instantiate<SewerTurret>(sewerTurretPrefab, spawnLocation, Quaternion.identity);
                    turret.status = StaticDefence.StaticDefenceStatus.Searching;
                    turret.difficultyMultiplier = levelDifficultyInfo.staticDefenceDifficulty;
                    turret.transform.position = spawnLocation;
                    // Turrets are parented to the generator. The pillar is left unparented.
                    turret.transform.parent = transform;
                    turret.transform.Translate(0f, -1f, 0f);
                    turret.transform.Translate(0f, 1f, 0f);
                }
            }
            else
            {
                // The scan runs column by column. The break below leaves only the inner j loop.
                for (int i = 0; i < cells.GetLength(0); i++)
                {
                    for (int j = 0; j < cells.GetLength(1); j++)
                    {
                        if (cells[i, j].layoutBlock != null && cells[i, j].layoutBlock.endlevelBoss)
                        {
                            Vector3 spawnLocation = cells[i, j].position;

                            List<Cell> neighbours = cells[i, j].GetNeighbors();

                            // On a dead-end cell with a single neighbour, the pillar moves to a
                            // point GetPoint computes between the cell and that neighbour, rather
                            // than the cell's own position.
                            if (neighbours.Count == 1)
                            {
                                spawnLocation = GetPoint(cells[i, j], neighbours[0], neighbours[0], 0f, 0f, 0.5f, 1f, 0.15f, 0.85f);
                            }

                            // instantiate pillar
                            VotePillar pillar = Instantiate(Locales.LocaleManager.Instance.CurrentLocation().votePillarPrefab, spawnLocation, Quaternion.identity).GetComponentInChildren<VotePillar>();

                            int turretCount = 4;

                            for (int t = 0; t < turretCount; t++)
                            {
                                spawnLocation = pillar.transform.position + new Vector3(Mathf.Cos((float)t * Mathf.PI * 2f / (float)turretCount), 0f, Mathf.Sin((float)t * Mathf.PI * 2f / (float)turretCount)) * levelInfo.spacing * (float)CELL_SIZE * 0.035f;

                                spawnLocation.y = 0f;

                                SewerTurret turret = Instantiate(sewerTurretPrefab, spawnLocation, Quaternion.identity);
                                turret.status = StaticDefence.StaticDefenceStatus.Searching;
                                turret.difficultyMultiplier = levelDifficultyInfo.staticDefenceDifficulty;
                                turret.transform.position = spawnLocation;
                                turret.transform.parent = transform;
                                turret.transform.Translate(0f, -1f, 0f);
                                turret.transform.Translate(0f, 1f, 0f);
                            }
                            // This ends only the current column's scan. Later columns are still
                            // checked, so each column can add at most one pillar.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spawns energy stations. Without a core layout they go on random cells near the grid
        /// centre. With one, they go on every layout block flagged endlevelGenerator.
        /// </summary>
        private void GenerateEnergyStations()
        {
            List<Cell> energySpawnCells = new List<Cell>();

            int x, y;
            int count;

            if (null == coreLayout)
            {
                for (int i = 0; i < cellLength; i++)
                {
                    x = X(i);
                    y = Y(i);
                    // xDist and yDist are the column and row distances from the centre cell.
                    int xDist = Mathf.Abs(x - cells.GetLength(0) / 2);
                    int yDist = Mathf.Abs(y - cells.GetLength(1) / 2);
                    // Both distances must be 1..3, so the centre row and column are excluded. For
                    // example, on a 16-wide grid with centre 8, x must be 5..7 or 9..11.
                    bool validPosition = xDist >= 1 && xDist < 4 && yDist >= 1 && yDist < 4;
                    if (cells[x, y].isActive && !cells[x, y].isStart && validPosition)
                    {
                        energySpawnCells.Add(cells[x, y]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < cellLength; i++)
                {
                    x = X(i);
                    y = Y(i);
                    // With a core layout only the endlevelGenerator blocks qualify. Activity and
                    // start flags are not checked here.
                    if (cells[x, y].layoutBlock != null && cells[x, y].layoutBlock.endlevelGenerator)
                    {
                        energySpawnCells.Add(cells[x, y]);
                    }
                }
            }

            // The random layout uses the level's gate generator count. The core layout uses every
            // candidate, and because picks are removed, each candidate gets exactly one station.
            count = null == coreLayout ? Session.current.currentLevel.difficultyInfo.gateGeneratorCount : energySpawnCells.Count;

            // If count exceeds the candidates, the leftover iterations find the list empty and do
            // nothing.
            for (int i = 0; i < count; i++)
            {
                bool done = false;
                while (!done)
                {
                    if (energySpawnCells.Count <= 0)
                    {
                        done = true;
                        break;
                    }
                    // Random here is UnityEngine.Random. The integer Range excludes its upper
                    // bound, so the index is always valid.
                    Cell pickedCell = energySpawnCells[Random.Range(0, energySpawnCells.Count)];

                    Instantiate<EnergyStation>(energyStationPrefab, pickedCell.centerPont, Quaternion.identity);

                    // remove from spawn
                    energySpawnCells.Remove(pickedCell);
                    // Marks the cell so it is treated like a gate cell.
                    pickedCell.disallowGate = true;
                    done = true;
                }
            }
        }

        /// <summary>
        /// Scatters street decals over active cells. Each decal is instantiated, filtered by its
        /// own frequency and placement mode, positioned, scaled and kept only if TestSpacing
        /// passes. All kept decals live under one "Street decals" object parented to the generator.
        /// </summary>
        private void GenerateStreetDecals()
        {
            GameObject go = new GameObject("Street decals");
            go.transform.parent = transform;
            go.transform.position = Vector3.zero;
            go.transform.rotation = Quaternion.identity;
            int x, y;
            

            for (int i = 0; i < cellLength; i++)
            {
                x = X(i);
                y = Y(i);
                // One biome per cell: each read of biomeIndex picks again at random.
                if (cells[x, y].isActive && activeBiomes[cells[x, y].biomeIndex] is LevelBiome biome && biome.streetDecals.Length != 0)
                {
                    List<Cell> neighbours = cells[x, y].GetNeighbors();

                    // Isolated cells have no neighbour to build a curve to, so they are skipped.
                    if (neighbours.Count == 0) continue;

                    // The float draw is truncated. For example, a decalCount of (2, 5) drawing 3.7
                    // gives 3 attempts.
                    int decalCount = (int)Random.Range(biome.decalCount.x, biome.decalCount.y);
                    for (int j = 0; j < decalCount; j++)
                    {
                        StreetDecal d = Instantiate(biome.streetDecals[Random.Range(0, biome.streetDecals.Length)]);

                        // Random.value lies in 0..1, so a decal with frequency 0.3 survives about
                        // 30% of the draws. Frequency 1 always survives.
                        if (Random.value > d.frequency)
                        {
                            Destroy(d.gameObject);
                            continue;
                        }

                        d.transform.parent = go.transform;


                        // The integer Range gives a yaw of -180..179 degrees. Only the placement
                        // modes that do not set their own rotation keep it.
                        Quaternion rotation = Quaternion.Euler(0f, (float)Random.Range(-180, 180), 0f);

                        Vector3 position = Vector3.zero;

                        float fA, fB;
                        float fAlpha = Random.Range(0.1f, 0.9f);



                        // n and m are consecutive neighbours, wrapping at the end. With one
                        // neighbour both are 0, and the curve runs from the cell to that neighbour
                        // and back.
                        int n = Random.Range(0, neighbours.Count);
                        int m = (n + 1) % neighbours.Count;

                        switch (d.placementMode)
                        {
                            case LevelProp.LevelPropPlacementType.AlignToWall:
                                // AlignToWall builds the curve with zero deviation. It then casts
                                // sideways, perpendicular to the curve, to find a building wall.
                                SolveCurve(out fA, out fB, cells[x, y], neighbours[n], neighbours[m], 0.3333f, 1.5f, 1.5f);
                                position = GetPoint(cells[x, y], neighbours[n], neighbours[m], fAlpha, 0f, streetCurve, streetSteepFix, fA, fB);

                                // The point 0.01 further along the curve gives the direction of
                                // travel. Crossing Vector3.up with it yields a horizontal vector
                                // at right angles to the street.
                                Vector3 tangent = Vector3.Cross(Vector3.up, GetPoint(cells[x, y], neighbours[n], neighbours[m], fAlpha + 0.01f, 0f, streetCurve, streetSteepFix, fA, fB) - position);
                                RaycastHit hit;

                                // The ray starts 0.5 above the curve point and reaches 100 units.
                                // It only hits colliders on the BuildingCollider layer.
                                if (Physics.Raycast(new Ray(position + Vector3.up * 0.5f, tangent), out hit, 100, 1 << LayerMask.NameToLayer("BuildingCollider")))
                                {
                                    // On a hit, the decal sits 0.25 off the wall, faces along the
                                    // wall normal and is dropped to y = 0.
                                    position = hit.point + hit.normal * 0.25f;
                                    rotation = Quaternion.LookRotation(hit.normal, Vector3.up);
                                    position.y = 0;
                                }
                                else
                                {
                                    // With no wall within range the decal is discarded. The
                                    // continue moves on to the next decal attempt.
                                    Destroy(d.gameObject);
                                    continue;
                                }
                                break;
                            case LevelProp.LevelPropPlacementType.Crossroads:
                                // Crossroads decals need a junction of three or more neighbours.
                                // They are centred on the cell.
                                if (neighbours.Count < 3)
                                {
                                    Destroy(d.gameObject);
                                    continue;
                                }
                                position = cells[x, y].centerPont;
                                break;
                            default:
                                // The remaining modes draw a fresh neighbour pair and a fresh
                                // fAlpha. The values above are not used for them.
                                n = Random.Range(0, neighbours.Count);
                                m = (n + 1) % neighbours.Count;
                                // deviation is a sideways offset from the curve, scaled by the
                                // cell's spacing. It is 0 for any mode not listed below, before
                                // the decal's own offset is added.
                                float deviation = 0f;

                                switch (d.placementMode)
                                {
                                    case LevelProp.LevelPropPlacementType.Any:
                                        // Any lands anywhere from the curve out to wallDistance,
                                        // and Sidewalk lands between sidewalkWidth and
                                        // wallDistance. Street lands within streetWidth of the
                                        // curve.
                                        deviation = Random.Range(0f, wallDistance) * cells[x, y].spacing;
                                        break;
                                    case LevelProp.LevelPropPlacementType.Sidewalk:
                                        deviation = Random.Range(sidewalkWidth, wallDistance) * cells[x, y].spacing;
                                        break;
                                    case LevelProp.LevelPropPlacementType.Street:
                                        deviation = Random.Range(0f, streetWidth) * cells[x, y].spacing;
                                        break;
                                    case LevelProp.LevelPropPlacementType.AlignToStreet:
                                        // The aligned modes use a fixed offset, sidewalkWidth or
                                        // sideWalkEdgeWidth, instead of a random one.
                                        deviation = sidewalkWidth * cells[x, y].spacing;
                                        break;
                                    case LevelProp.LevelPropPlacementType.AlignToSidewalk:
                                        deviation = sideWalkEdgeWidth * cells[x, y].spacing;
                                        break;
                                }

                                // d.offset is added unscaled, after the spacing multiplication.
                                deviation += d.offset;

                                fAlpha = Random.Range(0.1f, 0.9f);

                                SolveCurve(out fA, out fB, cells[x, y], neighbours[n], neighbours[m], 0.3333f, 1.5f, 1.5f);

                                position = GetPoint(cells[x, y], neighbours[n], neighbours[m], fAlpha, deviation, streetCurve, streetSteepFix, fA, fB);

                                // The rotation faces at right angles to the curve. Its direction
                                // comes from a point 0.1 further along, at the same deviation.
                                rotation = Quaternion.LookRotation(-Vector3.Cross(Vector3.up, (position - GetPoint(cells[x, y], neighbours[n], neighbours[m], fAlpha + 0.1f, deviation, streetCurve, streetSteepFix, fA, fB)).normalized), Vector3.up);

                                break;
                        }


                        d.transform.rotation = rotation;
                        d.transform.position = position;
                        // A uniform scale is drawn between scaleRange.x and scaleRange.y.
                        d.transform.localScale = Vector3.one * Random.Range(d.scaleRange.x, d.scaleRange.y);
                        // The spacer is generated after the final transform is set, so TestSpacing
                        // checks the decal where it will stay.
                        d.GenerateSpacer();
                        if (!d.TestSpacing())
                        {
                            Destroy(d.gameObject);
                        }
                    }
                }
            }
        }

        private void FillUnusedMapAreas()
        {
        }

        /// <summary>
        /// Fills Park and Empty building zones from their biome's prop lists. Each zone gets at
        /// most twice as many attempts as it has spawn points.
        /// </summary>
        private void GenerateEmptyZoneProps()
        {
            LevelProp prefab = null;
            LevelProp propInstance = null;
            // Zones of any other type, or without spawn points, are skipped.
            for (int i = 0; i < buildingZones.Count; i++)
            {
                BuildingZone zone = buildingZones[i];
                if (zone.propSpwnPoints == null || zone.propSpwnPoints.Count == 0) continue;
                if (zone.zoneType == BuildingZone.ZoneType.Park || zone.zoneType == BuildingZone.ZoneType.Empty)
                {
                    // For example, 5 spawn points give 10 attempts, whether or not they succeed.
                    int safeBreak = zone.propSpwnPoints.Count * 2;
                    while (safeBreak > 0)
                    {
                        safeBreak--;

                        if (safeBreak < 0 || zone.propSpwnPoints == null || zone.propSpwnPoints.Count == 0) break;

                        int spwnIndex = UnityEngine.Random.Range(0, zone.propSpwnPoints.Count);

                        switch (zone.zoneType)
                        {
                            case BuildingZone.ZoneType.Park:

                                // An empty park prop list, or a null entry, wastes the attempt
                                // without instantiating anything.
                                if (zone.biome.parkProps.Length == 0) break;
                                prefab = zone.biome.parkProps[UnityEngine.Random.Range(0, zone.biome.parkProps.Length)];

                                if (null == prefab) break;

                                // make sure it fits
                                if (prefab.IsPlacementTypeOf(LevelProp.LevelPropPlacementType.ParkCenter))
                                {
                                    // Centre-type props go at the zone's average centre, facing
                                    // its average normal, and use no spawn point. The same centre
                                    // can be tried again on later attempts.
                                    propInstance = Instantiate(prefab, zone.AVGCenter, Quaternion.LookRotation(zone.AVGNormal, Vector3.up), Singleton<Game>.Instance.otherObjects);

                                    if (!propInstance.TestSpacing())
                                    {
                                        Destroy(propInstance.gameObject);
                                    }
                                }
                                else
                                {
                                    // Other props go on a random spawn point with a random yaw of
                                    // 0..359 degrees. They are parented under the game's
                                    // otherObjects.
                                    propInstance = Instantiate(prefab, zone.propSpwnPoints[spwnIndex], Quaternion.Euler(0f, (float)UnityEngine.Random.Range(0, 360), 0f), Singleton<Game>.Instance.otherObjects);

                                    if (!propInstance.TestSpacing())
                                    {
                                        Destroy(propInstance.gameObject);
                                    }
                                    else
                                    {
                                        // A spawn point is consumed only after a prop passes
                                        // spacing there. A point where a prop failed stays
                                        // available.
                                        zone.propSpwnPoints.RemoveAt(spwnIndex);
                                    }
                                }
                                break;
                            case BuildingZone.ZoneType.Empty:
                                // The Empty branch mirrors the Park branch, using emptyZoneProps
                                // and EmptyZoneCenter.
                                if (zone.biome.emptyZoneProps.Length == 0) break;
                                prefab = zone.biome.emptyZoneProps[UnityEngine.Random.Range(0, zone.biome.emptyZoneProps.Length)];

                                if (null == prefab) break;

                                // make sure it fits
                                if (prefab.IsPlacementTypeOf(LevelProp.LevelPropPlacementType.EmptyZoneCenter))
                                {
                                    propInstance = Instantiate(prefab, zone.AVGCenter, Quaternion.LookRotation(zone.AVGNormal, Vector3.up), Singleton<Game>.Instance.otherObjects);

                                    if (!propInstance.TestSpacing())
                                    {
                                        Destroy(propInstance.gameObject);
                                    }
                                }
                                else
                                {
                                    propInstance = Instantiate(prefab, zone.propSpwnPoints[spwnIndex], Quaternion.Euler(0f, (float)UnityEngine.Random.Range(0, 360), 0f), Singleton<Game>.Instance.otherObjects);

                                    if (!propInstance.TestSpacing())
                                    {
                                        Destroy(propInstance.gameObject);
                                    }
                                    else
                                    {
                                        zone.propSpwnPoints.RemoveAt(spwnIndex);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lines streets with rows of props. Each active cell draws its biome's lining settings,
        /// and the props are spaced evenly along the sidewalk edge between each consecutive
        /// neighbour pair.
        /// </summary>
        private void GenerateStreetLiningProps()
        {
            GameObject go = new GameObject("Street Lining Props");
            go.transform.parent = transform;
            LevelBiome.StreetLiningPropSettings liningSettings;
            int x, y;
            float solvecurveA, solvecurveB;
            List<Cell> neighbors;
            List<LevelProp> placed = new List<LevelProp>();
            for (int i = 0; i < cellLength; i++)
            {
                x = X(i);
                y = Y(i);
                if (cells[x, y].isActive)
                {
                    LevelBiome biome = activeBiomes[cells[x, y].biomeIndex];
                    // The biome-wide frequency gates the whole cell. Random.value above it skips
                    // the cell.
                    if (biome.streetLiningProps.Length == 0 || UnityEngine.Random.value > biome.streetLiningPropFrequency)
                    {
                        continue;
                    }
                    liningSettings = null;
                    // Up to four settings are drawn. The first one whose minimumStreetWidth fits
                    // the cell's spacing and passes its own frequency draw is used. If none does,
                    // liningSettings ends null and the cell is skipped.
                    for (int p = 0; p < 4; p++)
                    {
                        liningSettings = biome.streetLiningProps[Random.Range(0, biome.streetLiningProps.Length)];
                        if ((!(cells[x, y].spacing < liningSettings.minimumStreetWidth)) && (!(UnityEngine.Random.value > liningSettings.frequency)))
                        {
                            break;
                        }
                        else
                        {
                            liningSettings = null;
                        }
                    }
                    if (liningSettings != null)
                    {
                        neighbors = cells[x, y].GetNeighbors();
                        for (int j = 0; j < neighbors.Count; j++)
                        {
                            // k wraps, so the last neighbour pairs with the first and every side
                            // of the cell is covered.
                            int k = (j + 1) % neighbors.Count;
                            SolveCurve(out solvecurveA, out solvecurveB, cells[x, y], neighbors[j], neighbors[k], 0.3333f, 1.5f, 1.5f);
                            // The curve length at the sidewalk edge offset, divided by the
                            // settings' spacing and truncated, gives the prop count. For example,
                            // length 25 and spacing 4 give 6 props.
                            int amountToPlace = (int)(GetLength(cells[x, y], neighbors[j], neighbors[k], sideWalkEdgeWidth * cells[x, y].spacing + liningSettings.positionOffset, 0.5f, 1f, 32, solvecurveA, solvecurveB) / liningSettings.spacing);
                            for (int l = 0; l < amountToPlace; l++)
                            {
                                // amount runs 0, 1/n, …, (n-1)/n along the curve. With 6 props the
                                // last sits at 5/6, not at the end.
                                float amount = (float)l / (float)amountToPlace;
                                if (liningSettings.propObjects.Length != 0)
                                {
                                    LevelProp prefab = liningSettings.propObjects[Random.Range(0, liningSettings.propObjects.Length)];
                                    // A null prefab skips only that slot.
                                    if (prefab == null)
                                        continue;
                                    // The props sit at the same sideways offset used to measure
                                    // the length, so they follow the measured curve.
                                    LevelProp prop = Instantiate(prefab, GetPoint(cells[x, y], neighbors[j], neighbors[k], amount, (sideWalkEdgeWidth * cells[x, y].spacing) + liningSettings.positionOffset, 0.5f, 1f, solvecurveA, solvecurveB), Quaternion.Euler(0f, (float)Random.Range(0, 360), 0f));
                                    // Props that fail spacing are destroyed. Those that pass are
                                    // kept under the "Street Lining Props" object.
                                    if (prop.TestSpacing())
                                    {
                                        placed.Add(prop);
                                        prop.transform.parent = go.transform;
                                    }
                                    else
                                    {
                                        Destroy(prop.gameObject);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places random biome props on active Street and Plaza cells. Each cell targets a random
        /// count, and each attempt draws a prop and a placement type that must both agree before
        /// the prop is positioned and spacing-tested.
        /// </summary>
        private void GenerateProps()
        {
            // The container is created before the tutorial check, so it exists even when no props
            // are placed.
            GameObject go = new GameObject("Props");
            go.transform.parent = transform;
            float solvecurveA, solvecurveB;

            List<LevelProp> placed = new List<LevelProp>();

            // check tutorial exception
            if (Singleton<Tutorial>.Exists) return;
            int x, y;
            List<Cell> neighbours;
            // Cells whose type is neither Street nor Plaza get no props here.
            for (int i = 0; i < cellLength; i++)
            {
                x = X(i);
                y = Y(i);
                if (cells[x, y].isActive)
                {
                    switch (cells[x, y].cellType)
                    {
                        case Cell.CellType.Street:

                            neighbours = cells[x, y].GetNeighbors();
                            // A cell needs two or more neighbours. The continue here skips to the
                            // next cell.
                            if (neighbours.Count <= 1) continue;
                            int biomeIndex = cells[x, y].biomeIndex;
                            // The integer Range excludes its upper bound. For example,
                            // maxPropsPerNode 5 gives 1..4 props.
                            int propCount = UnityEngine.Random.Range(1, levelInfo.maxPropsPerNode);
                            int attemptCount = 0;
                            // An empty prop list sets the target to 0 so the while loop is never
                            // entered.
                            if (activeBiomes[biomeIndex].props.Length == 0)
                                propCount = 0;
                            while (propCount > 0)
                            {
                                int index = UnityEngine.Random.Range(0, activeBiomes[biomeIndex].props.Length);
                                LevelProp prefab = activeBiomes[biomeIndex].props[index];
                                // A null prefab uses up one of the cell's prop slots.
                                if (null == prefab)
                                {
                                    propCount--;
                                    continue;
                                }

                                LevelProp propInstance = Instantiate<LevelProp>(prefab);

                                // The placement type is drawn independently of the prefab and
                                // recorded on the instance as placementCriteria.
                                int indexRand = LevelProp.GetStreetPropPlacementType();
                                LevelProp.LevelPropPlacementType checkVal = (LevelProp.LevelPropPlacementType)indexRand;

                                propInstance.placementCriteria = indexRand;

                                // The randomly drawn placement type must be fully contained in the
                                // prefab's placementType flags, or the prefab keeps the default
                                // Any. Any bit missing from the prefab rejects it.
                                if (!propInstance.IsPlacementTypeOf(checkVal))
                                {
                                    Destroy(propInstance.gameObject);
                                    continue;
                                }

                                // be sure to check the rate as well, even if the placement type matches.
                                if (UnityEngine.Random.value > propInstance.spawnRate)
                                {
                                    Destroy(propInstance.gameObject);
                                    continue;
                                }

                                Vector3 position = Vector3.zero;
                                Quaternion rotation = Quaternion.identity;
                                int n = UnityEngine.Random.Range(0, neighbours.Count);
                                int m = (n + 1) % neighbours.Count;
                                float fAlpha = UnityEngine.Random.Range(0.1f, 0.9f);

                                float deviation = 0f;

                                // Placement failures here use DestroyImmediate. That way the
                                // propInstance checks below already see the object as destroyed,
                                // which would not be so with the deferred Destroy.
                                switch (checkVal)
                                {
                                    case LevelProp.LevelPropPlacementType.AlignToWall:
                                        SolveCurve(out solvecurveA, out solvecurveB, cells[x, y], neighbours[n], neighbours[m], 0.3333f, 1.5f, 1.5f);
                                        position = GetPoint(cells[x, y], neighbours[n], neighbours[m], fAlpha, 0f, streetCurve, streetSteepFix, solvecurveA, solvecurveB);

                                        Vector3 tangent = Vector3.Cross(Vector3.up, GetPoint(cells[x, y], neighbours[n], neighbours[m], fAlpha + 0.01f, 0f, streetCurve, streetSteepFix, solvecurveA, solvecurveB) - position);
                                        RaycastHit hit;

                                        // As with decals, the prop is pushed 0.25 off the first
                                        // BuildingCollider wall within 100 units, faces its normal
                                        // and sits at y = 0.
                                        if (Physics.Raycast(new Ray(position + Vector3.up * 0.5f, tangent), out hit, 100, 1 << LayerMask.NameToLayer("BuildingCollider")))
                                        {
                                            position = hit.point + hit.normal * 0.25f;
                                            rotation = Quaternion.LookRotation(hit.normal, Vector3.up);
                                            position.y = 0;
                                        }
                                        else
                                        {
                                            DestroyImmediate(propInstance.gameObject);
                                        }

                                        break;
                                    case LevelProp.LevelPropPlacementType.Crossroads:
                                        // Street cells never keep Crossroads props.
                                        DestroyImmediate(propInstance.gameObject);
                                        break;
                                    default:

                                        // Every light inside a prop placed in the default modes is
                                        // switched off, and its bounce intensity is zeroed.
                                        Light[] lights = propInstance.GetComponentsInChildren<Light>();
                                        for (int j = 0; j < lights.Length; j++)
                                        {
                                            lights[j].bounceIntensity = 0;
                                            lights[j].enabled = false;
                                        }

                                        // A fresh neighbour pair and fAlpha are drawn, as in the
                                        // decal code.
                                        n = UnityEngine.Random.Range(0, neighbours.Count);
                                        m = (n + 1) % neighbours.Count;

                                        deviation = 0f;

                                        switch (checkVal)
                                        {
                                            case LevelProp.LevelPropPlacementType.Any:
                                                // Any and Street draw their offset within the
                                                // already spacing-scaled width. Sidewalk scales the
                                                // drawn width afterwards.
                                                deviation = UnityEngine.Random.Range(0f, (wallDistance * cells[x, y].spacing));
                                                break;
                                            case LevelProp.LevelPropPlacementType.Sidewalk:
                                                deviation = UnityEngine.Random.Range(sidewalkWidth, wallDistance) * cells[x, y].spacing;
                                                break;
                                            case LevelProp.LevelPropPlacementType.Street:
                                                deviation = UnityEngine.Random.Range(0f, streetWidth * cells[x, y].spacing);
                                                break;
                                            case LevelProp.LevelPropPlacementType.AlignToStreet:
                                                deviation = sidewalkWidth * cells[x, y].spacing;
                                                break;
                                            case LevelProp.LevelPropPlacementType.AlignToSidewalk:
                                                // Here AlignToSidewalk uses sidewalkWidth minus
                                                // sideWalkEdgeWidth. The decal code uses
                                                // sideWalkEdgeWidth alone.
                                                deviation = (sidewalkWidth - sideWalkEdgeWidth) * cells[x, y].spacing;
                                                break;
                                            case LevelProp.LevelPropPlacementType.SidewalkCenter:
                                                // SidewalkCenter sits half a sidewalk in from
                                                // wallDistance. For example, wallDistance 3 and
                                                // sidewalkWidth 1 give 2.5 times spacing.
                                                deviation = (wallDistance - sidewalkWidth * 0.5f) * cells[x, y].spacing;
                                                break;
                                        }

                                        fAlpha = UnityEngine.Random.Range(0.1f, 0.9f);

                                        SolveCurve(out solvecurveA, out solvecurveB, cells[x, y], neighbours[n], neighbours[m], 0.3333f, 1.5f, 1.5f);

                                        position = GetPoint(cells[x, y], neighbours[n], neighbours[m], fAlpha, deviation, streetCurve, streetSteepFix, solvecurveA, solvecurveB);

                                        rotation = Quaternion.LookRotation(-Vector3.Cross(Vector3.up, (position - GetPoint(cells[x, y], neighbours[n], neighbours[m], fAlpha + 0.1f, deviation, streetCurve, streetSteepFix, solvecurveA, solvecurveB)).normalized), Vector3.up);

                                        break;
                                }

                                // A prop that survived placement uses up a slot, whether or not it
                                // then passes spacing.
                                if (propInstance)
                                {
                                    propInstance.transform.rotation = rotation;
                                    propInstance.transform.position = position;


                                    // final test
                                    if (!propInstance.TestSpacing())
                                    {
                                        DestroyImmediate(propInstance.gameObject);
                                    }

                                    // This is true only if the spacing test passed, because
                                    // DestroyImmediate makes the reference compare as null at
                                    // once.
                                    if (propInstance)
                                    {
                                        placed.Add(propInstance);
                                        propInstance.transform.parent = go.transform;
                                        // The prop is raised 0.01 along its own up axis after it
                                        // is parented.
                                        propInstance.transform.Translate(new Vector3(0f, 0.01f, 0f));
                                    }
                                    propCount--;
                                }
                                else
                                {
                                    // Only placement-switch failures count here. After nine of
                                    // them, the slot is given up and the counter restarts.
                                    attemptCount++;
                                    if (attemptCount > 8)
                                    {
                                        propCount--;
                                        attemptCount = 0;
                                    }
                                }
                            }
                            break;

                        // Plaza cells run the same loop, but only AlignToWall and Crossroads props
                        // survive.
                        case Cell.CellType.Plaza:

                            neighbours = cells[x, y].GetNeighbors();
                            if (neighbours.Count <= 1) continue;
                            int biomeIndex2 = cells[x, y].biomeIndex;
                            int propCount2 = UnityEngine.Random.Range(1, levelInfo.maxPropsPerNode);
                            int attemptCount2 = 0;
                            if (activeBiomes[biomeIndex2].props.Length == 0)
                                propCount2 = 0;
                            while (propCount2 > 0)
                            {
                                int index = UnityEngine.Random.Range(0, activeBiomes[biomeIndex2].props.Length);
                                LevelProp prefab = activeBiomes[biomeIndex2].props[index];
                                if (null == prefab)
                                {
                                    propCount2--;
                                    continue;
                                }

                                LevelProp propInstance = Instantiate<LevelProp>(prefab);

                                int indexRand = LevelProp.GetStreetPropPlacementType();
                                LevelProp.LevelPropPlacementType checkVal = (LevelProp.LevelPropPlacementType)indexRand;

                                propInstance.placementCriteria = indexRand;

                                if (!propInstance.IsPlacementTypeOf(checkVal))
                                {
                                    Destroy(propInstance.gameObject);
                                    continue;
                                }

                                // be sure to check the rate as well, even if the placement type matches.
                                if (UnityEngine.Random.value > propInstance.spawnRate)
                                {
                                    Destroy(propInstance.gameObject);
                                    continue;
                                }

                                Vector3 position = Vector3.zero;
                                Quaternion rotation = Quaternion.identity;
                                int n = UnityEngine.Random.Range(0, neighbours.Count);
                                int m = (n + 1) % neighbours.Count;
                                float fAlpha = UnityEngine.Random.Range(0.1f, 0.9f);

                                switch (checkVal)
                                {
                                    case LevelProp.LevelPropPlacementType.AlignToWall:
                                        SolveCurve(out solvecurveA, out solvecurveB, cells[x, y], neighbours[n], neighbours[m], 0.3333f, 1.5f, 1.5f);
                                        position = GetPoint(cells[x, y], neighbours[n], neighbours[m], fAlpha, 0f, streetCurve, streetSteepFix, solvecurveA, solvecurveB);

                                        Vector3 tangent = Vector3.Cross(Vector3.up, GetPoint(cells[x, y], neighbours[n], neighbours[m], fAlpha + 0.01f, 0f, streetCurve, streetSteepFix, solvecurveA, solvecurveB) - position);
                                        RaycastHit hit;

                                        if (Physics.Raycast(new Ray(position + Vector3.up * 0.5f, tangent), out hit, 100, 1 << LayerMask.NameToLayer("BuildingCollider")))
                                        {
                                            position = hit.point + hit.normal * 0.25f;
                                            rotation = Quaternion.LookRotation(hit.normal, Vector3.up);
                                            position.y = 0;
                                        }
                                        else
                                        {
                                            DestroyImmediate(propInstance.gameObject);
                                        }

                                        break;
                                    case LevelProp.LevelPropPlacementType.Crossroads:
                                        // Crossroads props go at the cell centre with identity
                                        // rotation.
                                        position = cells[x, y].centerPont;
                                        break;
                                    default:
                                        // Every other placement type is rejected on plazas.
                                        DestroyImmediate(propInstance.gameObject);
                                        break;
                                }

                                if (propInstance)
                                {
                                    propInstance.transform.rotation = rotation;
                                    propInstance.transform.position = position;


                                    // final test
                                    if (!propInstance.TestSpacing())
                                    {
                                        DestroyImmediate(propInstance.gameObject);
                                    }

                                    if (propInstance)
                                    {
                                        placed.Add(propInstance);
                                        propInstance.transform.parent = go.transform;
                                        propInstance.transform.Translate(new Vector3(0f, 0.01f, 0f));
                                    }
                                    propCount2--;
                                }
                                else
                                {
                                    // As on streets, nine placement failures in a row give up one
                                    // slot.
                                    attemptCount2++;
                                    if (attemptCount2 > 8)
                                    {
                                        propCount2--;
                                        attemptCount2 = 0;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }
    }
}
