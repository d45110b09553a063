/*
 * Places street gates and static turret defences on the city's cell grid, using building colliders
 * already in the scene. GenerateGates handles tutorial levels by building only the gates that
 * tutorial layout blocks flag, and places nothing on core or death squad levels. On other levels
 * it adds end gates on cells bordering the goal, then fills up to a minimum gate count, then adds
 * random gates in rings of even Manhattan distance around the goal until the maximum is reached.
 * Each accepted ordinary gate sets disallowGate on its cell and on all of that cell's neighbours,
 * so gates stay apart. GenerateTurrets rolls, cell by cell, for either a wall turret found by
 * raycasting against building faces or a ground sewer turret.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace MapGenerator
{
    public partial class CityGenerator : MonoBehaviour
    {
        /// <summary>
        /// Every gate is instantiated from gatePrefab and reparented under a new Gates object,
        /// which is created even on level types that then return with no gates. Each gate's two end
        /// points come from SolveCurve and GetPoint, evaluated on the street curves that run from
        /// the gate's cell through two different pairs of its neighbours.
        /// </summary>
        void GenerateGates() {
            GameObject gateParent = new GameObject("Gates");
            gateParent.transform.parent = transform;

            // These out values are overwritten by each SolveCurve call just before the matching
            // GetPoint reads them. Each pair must be solved for the same cell and neighbour order
            // that GetPoint then receives.
            float angle0, angle1;

            // Tutorial levels get only the gates their layout blocks ask for and then return, so
            // none of the end gate, minimum or ring logic below runs for them.
            if (Session.current.currentLevel.isTutorialLevel) {

                for (int i = 0; i < cellLength; i++) {
                    int x = X(i);
                    int y = Y(i);

                    if (cells[x, y].layoutBlock != null && cells[x, y].layoutBlock.tutorialGate) {
                        // Only neighbours 0 and 1 are used, so a flagged tutorial cell needs at
                        // least two neighbours or the indexing throws.
                        List<Cell> neighbors = cells[x, y].GetNeighbors();
                        CityGenerator.GateInfo gateInfo = new CityGenerator.GateInfo(cells[x, y], this);
                        gateInfo.isEndGate = false;
                        gateInfo.openTime = 2;
                        gateInfo.threatTime = levelDifficultyInfo.endGateThreatTime;
                        StreetGate streetGate = Instantiate<StreetGate>(gatePrefab, gateInfo.position, Quaternion.LookRotation(gateInfo.direction, Vector3.up));
                        streetGate.info = gateInfo;
                        int index = 0;
                        int nextIndex = 1;
                        streetGate.transform.parent = gateParent.transform;
                        // point0 is solved with the neighbours in order (0, 1) and point1 with the
                        // order reversed (1, 0), both at parameter 0.5, so both ends come from the
                        // same neighbour pair.
                        SolveCurve(out angle0, out angle1, cells[x, y], neighbors[index], neighbors[nextIndex], 0.3333f, 1.5f, 1.5f);
                        streetGate.point0 = GetPoint(cells[x, y], neighbors[index], neighbors[nextIndex], 0.5f,
                            wallDistance, streetCurve, streetSteepFix, angle0, angle1);
                        SolveCurve(out angle0, out angle1, cells[x, y], neighbors[nextIndex], neighbors[index], 0.3333f, 1.5f, 1.5f);
                        streetGate.point1 = GetPoint(cells[x, y], neighbors[nextIndex], neighbors[index], 0.5f,
                            wallDistance, streetCurve, streetSteepFix, angle0, angle1);
                        streetGate.CreateSpacer();
                        Tutorial.Instance.tutorialGate = streetGate;
                        streetGate.SetIndestructible(true);
                    }
                    // The two checks are independent, so a cell carrying both flags gets two
                    // gates. This one opens faster (openTime 1) and samples the curves at 0.25 and
                    // 0.75 instead of 0.5. It is flagged isControlledByTutorial and stored as the
                    // tutorial's starterGate.
                    if (cells[x, y].layoutBlock != null && cells[x, y].layoutBlock.tutorialExtControlGate) {
                        List<Cell> neighbors = cells[x, y].GetNeighbors();
                        CityGenerator.GateInfo gateInfo = new CityGenerator.GateInfo(cells[x, y], this);
                        gateInfo.isEndGate = false;
                        gateInfo.openTime = 1;
                        gateInfo.threatTime = levelDifficultyInfo.endGateThreatTime;
                        StreetGate streetGate = Instantiate<StreetGate>(gatePrefab, gateInfo.position, Quaternion.LookRotation(gateInfo.direction, Vector3.up));
                        streetGate.info = gateInfo;
                        int index = 0;
                        int nextIndex = 1;
                        streetGate.transform.parent = gateParent.transform;
                        SolveCurve(out angle0, out angle1, cells[x, y], neighbors[index], neighbors[nextIndex], 0.3333f, 1.5f, 1.5f);
                        streetGate.point0 = GetPoint(cells[x, y], neighbors[index], neighbors[nextIndex], 0.25f,
                            wallDistance, streetCurve, streetSteepFix, angle0, angle1);
                        SolveCurve(out angle0, out angle1, cells[x, y], neighbors[nextIndex], neighbors[index], 0.3333f, 1.5f, 1.5f);
                        streetGate.point1 = GetPoint(cells[x, y], neighbors[nextIndex], neighbors[index], 0.75f,
                            wallDistance, streetCurve, streetSteepFix, angle0, angle1);
                        streetGate.CreateSpacer();
                        streetGate.isControlledByTutorial = true;
                        Tutorial.Instance.starterGate = streetGate;
                        streetGate.SetIndestructible(true);
                    }

                }
                return;
            }
            
            // Threat bounds for perks come from the session's current level, while every other
            // gate setting is read from levelDifficultyInfo.
            LevelDifficultyInfo difficulty = Session.current.currentLevel.difficultyInfo;

            // Core and death squad levels get no gates at all; the Gates parent created above
            // stays empty.
            if (Session.current.currentLevel.isCoreLevel || Session.current.currentLevel.isDeathSquadLevel) {
                return;
            }


            // gateC counts only ordinary gates that survive the spacing check. End gates are not
            // counted, so minGates and maxGates limit only the gates added after the end gates.
            int gateC = 0;
            Cell goal = null;
            Cell start = null;
            List<Cell> interiorCells = new List<Cell>();
            int targetDistance = 0;

            // A single pass finds the goal and the start and collects the candidate cells. If
            // several active cells carry the goal or start flag, the last one in index order wins.
            // Start and special cells never become candidates. The goal itself is not excluded
            // here, but the minimum and ring phases filter it out through their isGoal tests.
            for (int i = 0; i < cellLength; i++) {
                int x = X(i);
                int y = Y(i);
                if (cells[x, y].isActive) {
                    if (cells[x, y].isGoal || 
                        ((Session.current.currentLevel.isCoreLevel || Session.current.currentLevel.isDeathSquadLevel) && 
                        (x == cells.GetLength(0) / 2 && y == cells.GetLength(1) / 2))) goal = cells[x, y];
                    if (cells[x, y].isStart) start = cells[x, y];
                    else if (!cells[x, y].isSpecial) {
                        interiorCells.Add(cells[x, y]);
                    }
                }
            }

            // Both start and goal must have been found, since their coordinates are read without a
            // null check. The limit is the start-to-goal Manhattan distance plus 4: start (1,1)
            // and goal (5,3) give 4 + 2 + 4 = 10.
            targetDistance = manhattanDistance(start.x, start.y, goal.x, goal.y) + 4;

            // Holds the end gates and, later, every accepted ordinary gate. Each new gate is
            // checked against all of them and destroyed if MinDistanceTo reports less than 2.
            List<StreetGate> endGates = new List<StreetGate>();
            if (levelDifficultyInfo.enableEndGate) {
                for (int i = 0; i < interiorCells.Count; i++) {
                    // A cell next to the goal gets one end gate for each goal neighbour, and is
                    // then barred from ordinary gates through disallowGate.
                    if (interiorCells[i].NeighborIsGoal) {
                        List<Cell> neighbors = interiorCells[i].GetNeighbors();

                        for (int j = 0; j < neighbors.Count; j++) {
                            if (neighbors[j].isGoal) {
                                CityGenerator.GateInfo gateInfo = new CityGenerator.GateInfo(interiorCells[i], this);
                                gateInfo.isEndGate = true;
                                gateInfo.openTime = levelDifficultyInfo.endGateOpenTime;
                                gateInfo.threatTime = levelDifficultyInfo.endGateThreatTime;
                                StreetGate streetGate = Instantiate<StreetGate>(gatePrefab, gateInfo.position, Quaternion.LookRotation(gateInfo.direction, Vector3.up));
                                streetGate.info = gateInfo;

                                int index = j;
                                // The neighbour indices wrap around: with 4 neighbours, j = 0
                                // gives next 1 and prev 3, and j = 3 gives next 0 and prev 2.
                                // point0 is solved on the (j, next) pair and point1 on the (prev,
                                // j) pair, so both ends come from curves that share neighbour j.
                                int nextIndex = (index + 1) % neighbors.Count;
                                int prevIndex = (index - 1 < 0) ? neighbors.Count - 1 : index - 1;
                                streetGate.transform.parent = gateParent.transform;
                                SolveCurve(out angle0, out angle1, interiorCells[i], neighbors[index], neighbors[nextIndex], 0.3333f, 1.5f, 1.5f);
                                streetGate.point0 = GetPoint(interiorCells[i], neighbors[index], neighbors[nextIndex], 0.5f,
                                    wallDistance, streetCurve, streetSteepFix, angle0, angle1);
                                SolveCurve(out angle0, out angle1, interiorCells[i], neighbors[prevIndex], neighbors[index], 0.3333f, 1.5f, 1.5f);
                                streetGate.point1 = GetPoint(interiorCells[i], neighbors[prevIndex], neighbors[index], 0.5f,
                                    wallDistance, streetCurve, streetSteepFix, angle0, angle1);
                                streetGate.CreateSpacer();
                                endGates.Add(streetGate);
                                interiorCells[i].disallowGate = true;
                            }
                        }
                    }
                }
            }

			Debug.Log("Gate limit = " + targetDistance);

            int minDistance = 2;
            int maxGates = levelDifficultyInfo.maxGates;
            int minGates = levelDifficultyInfo.minGates;

            // An empty or inverted range pulls minGates below maxGates. For example, max 3 and min
            // 3 become min 2, and max 0 gives min 0, which skips the minimum phase entirely.
            if (maxGates <= minGates)
                minGates = Mathf.Max(0, maxGates - 1);

            // Minimum phase: the candidates are swept with no probability roll until minGates
            // gates exist. failSafe is tested after it is incremented, so at most 64 sweeps run
            // before the phase gives up short of the minimum.
            int failSafe = 0;
            while (gateC < minGates) {
                failSafe++;
                if (failSafe > 64) break;

                for (int i = 0; i < interiorCells.Count; i++) {
                    // A candidate must be active and must not be the goal, the start, already a
                    // gate or special. It also must not border a special cell or have been barred
                    // by an earlier gate.
                    if (
                        interiorCells[i].isActive &&
                        !interiorCells[i].isGoal && !interiorCells[i].isStart &&
                        !interiorCells[i].isGate && !interiorCells[i].isSpecial

						&& !interiorCells[i].neighborIsSpecial
						&& !interiorCells[i].disallowGate
                        ) {

						if (interiorCells[i].isSpecial || interiorCells[i].neighborIsSpecial)
						{
							gateC++;
							continue;
						}

                        List<CityGenerator.Cell> neighbors = interiorCells[i].GetNeighbors();
                        // Each neighbour j is tried in turn, and a gate needs j and both of its
                        // wrap-around neighbours to be free of disallowGate. There is no break
                        // after a success, but a placed gate bars all of this cell's neighbours,
                        // so every remaining j fails the check and the cell gets at most one gate.
                        for (int j = 0; j < neighbors.Count; j++) {
                            int index = j;
                            int nextIndex = (index + 1) % neighbors.Count;
                            int prevIndex = (index - 1 < 0) ? neighbors.Count - 1 : index - 1;

                            if (!neighbors[index].disallowGate &&
                                !neighbors[nextIndex].disallowGate &&
                                !neighbors[prevIndex].disallowGate) {

                                CityGenerator.GateInfo gateInfo = new CityGenerator.GateInfo(interiorCells[i], this);
                                gateInfo.isEndGate = false;
                                gateInfo.openTime = levelDifficultyInfo.gateOpenTime;
                                gateInfo.threatTime = levelDifficultyInfo.gateThreatTime;
                                StreetGate streetGate = Instantiate<StreetGate>(gatePrefab, gateInfo.position, Quaternion.LookRotation(gateInfo.direction, Vector3.up));
                                streetGate.info = gateInfo;
                                
                                streetGate.transform.parent = gateParent.transform;
                                SolveCurve(out angle0, out angle1, interiorCells[i], neighbors[index], neighbors[nextIndex], 0.3333f, 1.5f, 1.5f);
                                streetGate.point0 = GetPoint(interiorCells[i], neighbors[index], neighbors[nextIndex], 0.5f,
                                    wallDistance, streetCurve, streetSteepFix, angle0, angle1);
                                SolveCurve(out angle0, out angle1, interiorCells[i], neighbors[prevIndex], neighbors[index], 0.3333f, 1.5f, 1.5f);
                                streetGate.point1 = GetPoint(interiorCells[i], neighbors[prevIndex], neighbors[index], 0.5f,
                                    wallDistance, streetCurve, streetSteepFix, angle0, angle1);

                                // DestroyImmediate makes the gate compare equal to null at once,
                                // which the following if (streetGate) relies on. A rejected gate
                                // sets no flags, so the loop goes on to try the next neighbour.
                                for (int k = 0; k < endGates.Count; k++) {
                                    if (endGates[k].MinDistanceTo(streetGate) < 2) {
                                        DestroyImmediate(streetGate.gameObject);
                                        break;
                                    }
                                }

                                // An accepted gate counts toward gateC, joins the spacing list,
                                // and bars its cell and all of that cell's neighbours from later
                                // gates.
                                if (streetGate) {
                                    gateC++;
                                    streetGate.CreateSpacer();
                                    endGates.Add(streetGate);
                                    // bad gate generation can split the map, this is to stop it
                                    interiorCells[i].isGate = true;
                                    interiorCells[i].disallowGate = true;
                                    for (int k = 0; k < neighbors.Count; k++) {
                                        neighbors[k].disallowGate = true;
                                    }

                                    // perkRate is the chance of adding one perk. Up to 8 random
                                    // draws look for a perk whose threatValue lies inside the
                                    // level's unit threat range. The break after the switch stops
                                    // the draws at the first in-range perk, whatever its case
                                    // places. In this phase the Minefield case places nothing.
                                    if (UnityEngine.Random.value < streetGate.perkRate) {
                                        int attempts = 8;
                                        while (attempts-- > 0) {
                                            StreetGate.GatePerk perk = streetGate.perks[UnityEngine.Random.Range(0, streetGate.perks.Length)];
                                            if (perk.threatValue < difficulty.unitMinThreat || perk.threatValue > difficulty.unitMaxThreat)
                                                continue;
                                            switch (perk.perkType) {
                                                case StreetGate.GatePerk.GatePerkType.Minefield:
                                                    break;
                                                case StreetGate.GatePerk.GatePerkType.SewerTurret:
                                                    // Four turrets are spawned at point0 on the ground
                                                    // plane, parented to the gate and stored in its
                                                    // turrets array. Nothing is placed when the
                                                    // difficulty-based prefab is null.
                                                    SewerTurret prefab = sewerTurretPrefabBasedOnDifficulty;
                                                    if (null != prefab) {
                                                        streetGate.turrets = new Transform[4];
                                                        for (int p=0; p < 4; p++) {
                                                            Vector3 pos = streetGate.point0;
                                                            pos.y = 0;
                                                            SewerTurret turret = Instantiate<SewerTurret>(prefab, pos, Quaternion.identity);
                                                            turret.status = StaticDefence.StaticDefenceStatus.Searching;
                                                            turret.difficultyMultiplier = levelDifficultyInfo.staticDefenceDifficulty;
                                                            streetGate.turrets[p] = turret.transform;
                                                            turret.transform.parent = streetGate.transform;
                                                        }
                                                        attempts = 0;
                                                    }
                                                    break;
                                                case StreetGate.GatePerk.GatePerkType.WallTurret:
                                                    // Wall turrets need at least one prefab from the
                                                    // location.
                                                    if (null == location.wallTurretPrefabs || location.wallTurretPrefabs.Count <= 0) break;
                                                    Vector3 mid = Vector3.Lerp(streetGate.point0, streetGate.point1, 0.5f);
                                                    Vector3 dir = (streetGate.point0 - streetGate.point1).normalized;
                                                    Vector3 t = Vector3.Cross(Vector3.up, dir);
                                                    RaycastHit hit;
                                                    // Each ray starts 1 unit above the gate's midpoint,
                                                    // offset 4 units sideways along t, the horizontal
                                                    // perpendicular to the gate. k = 0 and 1 use +t, and
                                                    // k = 2 and 3 use -t. Even k cast toward point1 and
                                                    // odd k toward point0. Every ray that hits a
                                                    // building face within 20 units can spawn a turret,
                                                    // so up to four may be placed.
                                                    int numAngle = 4;
                                                    for (int k = 0; k < numAngle; k++) {
                                                        Ray ray = new Ray(mid + Vector3.up + t*4*((k<(numAngle/2))?1:-1), dir*((k%2==0)?-1:1));
                                                        if (Physics.Raycast(ray, out hit, 20f, 1 << LayerMask.NameToLayer("BuildingCollider"))) {
                                                            BuildingFace face = hit.collider.gameObject.GetComponentInParent<BuildingFace>();
                                                            if (face != null) {
                                                                WallTurret turret = Instantiate<WallTurret>(location.wallTurretPrefabs[UnityEngine.Random.Range(0, location.wallTurretPrefabs.Count)], Game.Instance.otherObjects);
                                                                Vector3 pos = hit.point;
                                                                pos.y = 0;
                                                                turret.transform.position = pos;
                                                                // The turret is grounded at the hit point and faces
                                                                // along the hit surface's normal.
                                                                turret.transform.rotation = Quaternion.LookRotation(hit.normal, Vector3.up);
                                                                turret.gameObject.name = "Perk_WallTurret";

                                                                // A turret whose forward vector has a positive world
                                                                // z component is removed, and the next ray is tried.
                                                                // Destroy takes effect at the end of the frame, not
                                                                // immediately.
                                                                if (Vector3.Dot(turret.transform.forward, new Vector3(0, 0, 1)) > 0) {
                                                                    Destroy(turret.gameObject);
                                                                    continue;
                                                                }
                                                                        

                                                                // Clears every building prop within 2 units of the
                                                                // turret's grounded position.
                                                                Collider [] props = Physics.OverlapSphere(turret.transform.position, 2, 1 << LayerMask.NameToLayer("BuildingProp"));
                                                                for (int p=0; p < props.Length; p++) {
                                                                    if (props[p].gameObject != turret.gameObject && props[p].gameObject) {
                                                                        Destroy(props[p].gameObject);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    break;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Checked after each candidate, so the minimum phase stops as soon as enough
                    // gates exist, even partway through a sweep.
                    if (gateC >= minGates) break;
                }
            }

            // Ring phase: minDistance starts at 2 and steps by 2, and only candidates at exactly
            // that Manhattan distance from the goal qualify. Cells at odd distances never get ring
            // gates. With targetDistance 10 the sweeps cover distances 2, 4, 6 and 8.
            failSafe = 0;

			while (minDistance < targetDistance)
			{
				// Each sweep raises both minDistance and failSafe, so this loop ends after at most
				// 65 sweeps, or once maxGates is reached.
				if (failSafe > 64 || minDistance >= targetDistance || gateC >= maxGates)
					break;

				for (int i = 0; i < interiorCells.Count; i++)
				{
					int locDif = manhattanDistance(goal.x, goal.y, interiorCells[i].x, interiorCells[i].y);
					if (
						interiorCells[i].isActive &&
						!interiorCells[i].isGoal && !interiorCells[i].isStart &&
						!interiorCells[i].isGate &&
						locDif == minDistance &&
						!interiorCells[i].isSpecial
						&& !interiorCells[i].neighborIsSpecial
						&& !interiorCells[i].disallowGate
						)
					{
						List<Cell> neighbors = interiorCells[i].GetNeighbors();
						for (int j = 0; j < neighbors.Count; j++)
						{
							// Each neighbour is rolled separately. Random.Range(0, 100) yields an
							// integer from 0 to 99, so a gateProbability of 30 passes 30 percent
							// of rolls, and 100 or more always passes.
							if (UnityEngine.Random.Range(0, 100) < levelDifficultyInfo.gateProbability)
							{
								int index = j;
								int nextIndex = (index + 1) % neighbors.Count;
								int prevIndex = (index - 1 < 0) ? neighbors.Count - 1 : index - 1;

								if (!neighbors[index].disallowGate &&
								!neighbors[nextIndex].disallowGate &&
								!neighbors[prevIndex].disallowGate)
								{
									CityGenerator.GateInfo gateInfo = new CityGenerator.GateInfo(interiorCells[i], this);
									gateInfo.isEndGate = false;
									gateInfo.openTime = levelDifficultyInfo.gateOpenTime;
									gateInfo.threatTime = levelDifficultyInfo.gateThreatTime;
									StreetGate streetGate = Instantiate<StreetGate>(gatePrefab, gateInfo.position, Quaternion.LookRotation(gateInfo.direction, Vector3.up));
									streetGate.info = gateInfo;
									streetGate.transform.parent = gateParent.transform;
									SolveCurve(out angle0, out angle1, interiorCells[i], neighbors[index], neighbors[nextIndex], 0.3333f, 1.5f, 1.5f);
									streetGate.point0 = GetPoint(interiorCells[i], neighbors[index], neighbors[nextIndex], 0.5f,
										wallDistance, streetCurve, streetSteepFix, angle0, angle1);
									SolveCurve(out angle0, out angle1, interiorCells[i], neighbors[prevIndex], neighbors[index], 0.3333f, 1.5f, 1.5f);
									streetGate.point1 = GetPoint(interiorCells[i], neighbors[prevIndex], neighbors[index], 0.5f,
										wallDistance, streetCurve, streetSteepFix, angle0, angle1);

									// Same spacing rule as the minimum phase; a rejected gate lets
									// the loop roll for the next neighbour.
									for (int k = 0; k < endGates.Count; k++)
									{
										if (endGates[k].MinDistanceTo(streetGate) < 2)
										{
											DestroyImmediate(streetGate.gameObject);
											break;
										}
									}

									if (streetGate)
									{
										gateC++;
										endGates.Add(streetGate);
										streetGate.CreateSpacer();
										interiorCells[i].isGate = true;
										interiorCells[i].disallowGate = true;
										for (int k = 0; k < neighbors.Count; k++)
										{
											neighbors[k].disallowGate = true;
										}
                                        if (UnityEngine.Random.value < streetGate.perkRate) {
                                            int attempts = 8;
                                            while (attempts-- > 0) {
                                                StreetGate.GatePerk perk = streetGate.perks[UnityEngine.Random.Range(0, streetGate.perks.Length)];
                                                // Unlike the minimum phase, a perk with a
                                                // threatValue of -1 or less skips the threat range
                                                // test, so it can be picked at any difficulty.
                                                if (perk.threatValue > -1 && (perk.threatValue < difficulty.unitMinThreat || perk.threatValue > difficulty.unitMaxThreat))
                                                    continue;
                                                switch (perk.perkType) {
                                                    case StreetGate.GatePerk.GatePerkType.Minefield:
														// Lays mineRings × minesPerRing × 2 mines, one set
														// at each end of the gate, so two rings of three
														// mines give 12. Each mine is offset from its end
														// along a random direction in the half plane facing
														// the other end, at radius 2 + 3p: 2 units for ring
														// 0, 5 for ring 1, 8 for ring 2.
														for (int p = 0; p < perk.mineRings; p++)
														{
															for (int q = 0; q < perk.minesPerRing; q++)
															{
																for (int r = 0; r < 2; r++)
																{
																	Vector3 minePos = (r == 0) ? streetGate.point0 : streetGate.point1;
																	Quaternion rot = Quaternion.LookRotation((r == 0) ? streetGate.point1 - streetGate.point0 : streetGate.point0 - streetGate.point1, Vector3.up);
																	Vector3 offset = new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 0, UnityEngine.Random.Range(0f, 1f)).normalized;
																	minePos += rot * offset * (2 + p * 3);

																	// Mines come from the pool, keep their world
																	// position under otherObjects, get every field set
																	// before Plant is called, and are recorded in the
																	// gate's mines list.
																	Mine mine = Pool.Instantiate<Mine>(minePrefab);
                                                                    mine.transform.SetParent(Game.Instance.otherObjects, true);
																	mine.ignoreEnemies = true;
																	mine.transform.position = minePos;
																	mine.damage = perk.mineDamage;
                                                                    mine.lifetime = -1;
																	mine.player = null;
																	mine.Plant();

																	streetGate.mines.Add(mine);
																}
															}
														}
														break;
                                                    case StreetGate.GatePerk.GatePerkType.SewerTurret:
                                                        SewerTurret prefab = sewerTurretPrefabBasedOnDifficulty;
                                                        if (null != prefab) {
                                                            streetGate.turrets = new Transform[4];
                                                            for (int p = 0; p < 4; p++) {
                                                                Vector3 pos = streetGate.point0;
                                                                pos.y = 0;
                                                                SewerTurret turret = Instantiate<SewerTurret>(prefab, pos, Quaternion.identity);
                                                                turret.status = StaticDefence.StaticDefenceStatus.Searching;
                                                                turret.difficultyMultiplier = levelDifficultyInfo.staticDefenceDifficulty;
                                                                streetGate.turrets[p] = turret.transform;
                                                                turret.transform.parent = streetGate.transform;
                                                            }
                                                            attempts = 0;
                                                        }
                                                        break;
                                                    case StreetGate.GatePerk.GatePerkType.WallTurret:
                                                        if (null == location.wallTurretPrefabs || location.wallTurretPrefabs.Count <= 0) break;
                                                        Vector3 mid = Vector3.Lerp(streetGate.point0, streetGate.point1, 0.5f);
                                                        Vector3 dir = (streetGate.point0 - streetGate.point1).normalized;
                                                        Vector3 t = Vector3.Cross(Vector3.up, dir);
                                                        RaycastHit hit;
                                                        int numAngle = 4;
                                                        for (int k = 0; k < numAngle; k++) {
                                                            Ray ray = new Ray(mid + Vector3.up + t*4*((k<(numAngle/2))?1:-1), dir*((k%2==0)?-1:1));
                                                            if (Physics.Raycast(ray, out hit, 20f, 1 << LayerMask.NameToLayer("BuildingCollider"))) {
                                                                BuildingFace face = hit.collider.gameObject.GetComponentInParent<BuildingFace>();
                                                                if (face != null) {
                                                                    WallTurret turret = Instantiate<WallTurret>(location.wallTurretPrefabs[UnityEngine.Random.Range(0, location.wallTurretPrefabs.Count)], Game.Instance.otherObjects);
                                                                    Vector3 pos = hit.point;
                                                                    pos.y = 0;
                                                                    turret.transform.position = pos;
                                                                    turret.transform.rotation = Quaternion.LookRotation(hit.normal, Vector3.up);
                                                                    turret.gameObject.name = "Perk_WallTurret";
                                                                    
                                                                    if (Vector3.Dot(turret.transform.forward, new Vector3(0, 0, 1)) > 0) {
                                                                        Destroy(turret.gameObject);
                                                                        continue;
                                                                    }

                                                                    Collider [] props = Physics.OverlapSphere(turret.transform.position, 2, 1 << LayerMask.NameToLayer("BuildingProp"));
                                                                    for (int p=0; p < props.Length; p++) {
                                                                        if (props[p].gameObject != turret.gameObject && props[p].gameObject) {
                                                                            Destroy(props[p].gameObject);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        break;
                                                }
                                                break;
                                            }
                                        }
                                        // A successful gate ends this cell's neighbour loop. The
                                        // cell and its neighbours are already barred, so later
                                        // sweeps skip them.
                                        break;
									}
								}

							}
						}
					}

					// Stops the sweep once maxGates is reached; the check at the top of the while
					// loop then ends the phase.
					if (gateC >= maxGates) break;
				}

				minDistance += 2;
				failSafe++;
			}


			Debug.Log(gateC + " gates generated");
		}

        /// <summary>
        /// Visits every active cell other than the start and the goal, and may place one static
        /// defence in each. A cell qualifies when a RandomPercent roll on staticDefenceFrequency
        /// passes or its layout block's turretProbability roll passes. The latter, alwaysChance,
        /// also lifts the need for more than one neighbour. Tutorial levels get no turrets.
        /// </summary>
        void GenerateTurrets() {

            if (Session.current.currentLevel.isTutorialLevel) {
                return;
            }

            LevelDifficultyInfo difficulty = Session.current.currentLevel.difficultyInfo;

            Debug.Log("Generating turrets. Probability = " + levelDifficultyInfo.staticDefenceFrequency +
                ", difficulty = " + levelDifficultyInfo.staticDefenceDifficulty);
            GameObject turretParent = new GameObject("Turrets");
            turretParent.transform.parent = transform;

            for (int i = 0; i < cellLength; i++) {
                int x = X(i);
                int y = Y(i);

                if (cells[x, y].isActive && !cells[x, y].isStart && !cells[x, y].isGoal) {

                    bool alwaysChance = false;
                    if (cells[x, y].layoutBlock != null) {
                        if (UnityEngine.Random.value < cells[x, y].layoutBlock.turretProbability) {
                            alwaysChance = true;
                        }
                    }

                    // The non-short-circuit | evaluates RandomPercent even when alwaysChance is
                    // already true, so RandomPercent is called for every visited cell.
                    if (RandomPercent((int)levelDifficultyInfo.staticDefenceFrequency) | alwaysChance) {
                        List<CityGenerator.Cell> neighbors = cells[x, y].GetNeighbors();

                        // With alwaysChance, a cell still needs at least one neighbour for the
                        // indexing below. With a single neighbour, index and nextIndex are both 0.
                        if (neighbors.Count > 1 | alwaysChance) {
                            // Integer Random.Range excludes its upper bound, so both values are
                            // valid indices. They are drawn independently and may be equal.
                            int index = (int)UnityEngine.Random.Range(0, neighbors.Count);
                            int nextIndex = (int)UnityEngine.Random.Range(0, neighbors.Count);

                            float dist = UnityEngine.Random.Range(0.33f, 0.66f);
                            float angle0, angle1;
                            SolveCurve(out angle0, out angle1, cells[x, y], neighbors[index], neighbors[nextIndex], 0.3333f, 1.5f, 1.5f);
                            // The candidate point lies 33 to 66 percent of the way along the
                            // curve, offset sideways by up to 0.75 sidewalk widths in either
                            // direction. Only the sewer turret branch uses it.
                            Vector3 position = GetPoint(cells[x, y], neighbors[index], neighbors[nextIndex], dist, UnityEngine.Random.Range(-0.75f, 0.75f) * sidewalkWidth,
                                streetCurve, streetSteepFix, angle0, angle1);

                            // A sphere of radius castSize is cast straight down from 10 units
                            // above the candidate point.
                            Ray ray = new Ray(position + new Vector3(0, 10, 0), new Vector3(0, -1, 0));
                            float castSize = 1;

                            // Half the time, when the location has wall turret prefabs, a wall
                            // turret is tried instead. The two branches are exclusive, so if no
                            // wall turret is placed, this cell gets no sewer turret either.
                            if (location.wallTurretPrefabs.Count > 0 && UnityEngine.Random.value < 0.5f) {
                                for (int l = 0; l < 8; l++) {
                                    // Eight random horizontal directions are cast from just above
                                    // the cell centre, out to 1000 units, against building
                                    // colliders. Only faces that still hold wall turret hints are
                                    // used.
                                    Vector3 rDir = UnityEngine.Random.onUnitSphere;
                                    rDir.y = 0;
                                    RaycastHit hit;
                                    if (Physics.Raycast(new Ray(cells[x, y].centerPont + Vector3.up * 0.5f, rDir),
                                        out hit, 1000, 1 << LayerMask.NameToLayer("BuildingCollider"))) {
                                        BuildingFace face = hit.collider.gameObject.GetComponentInParent<BuildingFace>();
                                        if (face && null != face.wallTurretHints && face.wallTurretHints.Count > 0) {
                                            int hintIndex = UnityEngine.Random.Range(0, face.wallTurretHints.Count);
                                            WallTurret turret = Instantiate<WallTurret>(location.wallTurretPrefabs[UnityEngine.Random.Range(0, location.wallTurretPrefabs.Count)], Game.Instance.otherObjects);
											// The turret is posed at the hint, raised 0.05 and
											// pushed 0.01 along the hint's forward.
											turret.transform.position = face.wallTurretHints[hintIndex].position + Vector3.up * 0.05f + face.wallTurretHints[hintIndex].forward * 0.01f;
											turret.transform.rotation = face.wallTurretHints[hintIndex].rotation;
                                            // An accepted turret consumes its hint so no later
                                            // turret reuses it, clears building props within
                                            // radius 2, and sets l to 9 to end the direction loop.
                                            // A turret above the threat limit is destroyed, and
                                            // another direction is tried.
                                            if (turret.threatValue <= difficulty.unitMaxThreat) {
                                                face.wallTurretHints.RemoveAt(hintIndex);
                                                Collider [] props = Physics.OverlapSphere(turret.transform.position, 2, 1 << LayerMask.NameToLayer("BuildingProp"));
                                                for (int p=0; p < props.Length; p++) {
                                                    if (props[p].gameObject != turret.gameObject && props[p].gameObject) {
                                                        Destroy(props[p].gameObject);
                                                    }
                                                }
                                                l = 9;
                                            }
                                            else {
                                                Destroy(turret.gameObject);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (Physics.SphereCastAll(ray, castSize).Length == 1) {
                                // Reached only when the sphere cast hits exactly one collider. Up
                                // to 8 sewer turrets are instantiated in turn. The first within
                                // unitMaxThreat is kept, configured and parented under Turrets;
                                // each one over the limit is destroyed before the next try.
                                int ct = 8;
                                while (ct > 0) {

                                    SewerTurret turret = Instantiate<SewerTurret>(sewerTurretPrefab, position, Quaternion.identity);
                                    if (turret.threatValue <= difficulty.unitMaxThreat) {
                                        turret.status = StaticDefence.StaticDefenceStatus.Searching;
                                        turret.difficultyMultiplier = levelDifficultyInfo.staticDefenceDifficulty;

                                        turret.transform.position = position;
                                        turret.transform.parent = turretParent.transform;
                                        // The downward and upward translations by castSize cancel
                                        // out, leaving the turret at position.
                                        turret.transform.Translate(0, -1 * castSize, 0);
                                        turret.transform.Translate(0, 1 * castSize, 0);
                                        break;
                                    }
                                    else {
                                        ct--;
                                        Destroy(turret.gameObject);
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
