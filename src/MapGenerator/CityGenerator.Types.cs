/*
 * Holds the data types and geometry helpers for a city map built on a square grid of cells. Cells
 * link to up to four neighbours through `SetConnection`, and gates are placed along the curve
 * between a cell and its neighbours. Building zones are polygons in the XZ plane with per-edge
 * wall flags. `Merge` joins two overlapping zones by building a graph of their corners and edge
 * crossings, then walking its outer contour. The shared helpers cover segment crossing,
 * point-in-polygon, circle hits, grid snapping, random rectangle fills of `zoneData` and spawning
 * special buildings with turrets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;

namespace MapGenerator
{
	public partial class CityGenerator : MonoBehaviour
	{
		/// <summary>
		/// Places a gate on a cell's street, facing along the street, and marks the cell as a gate.
		/// </summary>
		public class GateInfo
		{
			public Vector3 position { get; private set; }
			public Vector3 direction { get; private set; }
			public int nodeIndex { get; private set; }
			public int spawnBlockIndex { get; internal set; }
			public bool isEndGate { get; internal set; }
			public float openTime { get; internal set; }
			public float threatTime { get; internal set; }
			internal bool isDeleted { get; set; }
			public bool isUnpassable { get; internal set; }

			internal GateInfo(Cell cell, CityGenerator generator)
			{
				var neighbors = cell.GetNeighbors();
				// Picks a random neighbour and the next one in list order, so the sampled curve
				// runs between two adjacent street links. With one neighbour, both indices are 0.
				int i = Random.Range(0, neighbors.Count);
				int j = (i + 1) % neighbors.Count;
				// The point at 0.5 is the gate position. The point at 0.51 just after it gives the
				// local tangent as `pos2 - pos`.
				Vector3 pos = GetPoint(cell, neighbors[i], neighbors[j], 0.5f, 0, generator.streetCurve, generator.streetSteepFix, 0.15f, 0.85f);
				Vector3 pos2 = GetPoint(cell, neighbors[i], neighbors[j], 0.51f, 0, generator.streetCurve, generator.streetSteepFix, 0.15f, 0.85f);
				position = pos;
				// With one neighbour the tangent sample is not used, and the gate faces from this
				// cell's centre toward that neighbour.
				if (neighbors.Count == 1)
					direction = (neighbors[0].centerPont - cell.centerPont).normalized;
				else
					direction = (pos2 - pos).normalized;
				cell.isGate = true;
			}
		}
		public class Cell
		{
			[Flags]
			public enum CellType
			{
				Unknown = 0,
				Street = 1,
				Plaza = 2,
				Park = 3,
			}
			public MapLayoutPresetBlock layoutBlock;
			public CellType cellType;
			public Vector3 specialBuildingPosition;
			public Vector3 specialBuildingRotation;
			public string specialBuildingName;
			public int specialBuildingID;

			public int distanceToGoal = -1;
			public int x, y;
			public Vector3 position;
			public float biomeWeight;
			public Cell[] connections;
			public float spacing;
			public bool isBuildingZone;
			public bool isActive {
				get; set;
			}
			public bool isSpawnable {
				// A cell can spawn only while active and when it is neither the start nor the
				// goal.
				get => isActive && !isStart && !isGoal;
			}
			public bool isStart {
				get; set;
			}
			public bool isGate {
				get; set;
			}
			public bool isSpecial {
				get; set;
			}
			public bool neighborIsSpecial {
				get
				{
					// Each read builds a new neighbour list and returns true at the first special
					// neighbour found.
					var neighbors = GetNeighbors();
					
					for (int i = 0; i < neighbors.Count; i++)
					{
						if (neighbors[i].isSpecial)
							return true;
					}
					return false;
				}
			}
			public bool disallowGate {
				get; set;
			}
			internal bool isHelper {
				get; set;
			}
			public bool NeighborIsGoal
			{
				get
				{
					var neighbors = GetNeighbors();
					for (int i = 0; i < neighbors.Count; i++)
					{
						if (neighbors[i].isGoal) return true;
					}
					return false;
				}
			}
			public bool isGoal {
				get; set;
			}
			public Vector3 centerPont {
				get;
				internal set;
			}

			private List<gardador.Pathfinding.PathfindingService.PathfindingWaypointNode> waypointNodes = new List<gardador.Pathfinding.PathfindingService.PathfindingWaypointNode>();


			/// <summary>
			/// Every read remaps biomeWeight and picks again at random, leaving biomeWeight as it is.
			/// Example: weight 0.3 becomes 0.6 and gives index 1 with probability 0.6, else 0.
			/// </summary>
			public int biomeIndex
			{
				get
				{
					// For the upper half, weight 0.8 maps to 0.6, which gives index 2 with
					// probability 0.6 and index 1 otherwise. Weight 0.5 or less never yields 2.
					int index = 0;
					float weight = biomeWeight;
					if (weight <= 0.5f)
					{
						weight *= 2f;
						index = Random.Range(0f, 1f) > weight ? 0 : 1;
					}
					else
					{
						weight = (weight - 0.5f) * 2f;
						index = Random.Range(0f, 1f) > weight ? 1 : 2;
					}
					return index;
				}
			}

			/// <summary>
			/// Links this cell and `c` both ways. Each one stores the other in the opposite slot,
			/// so `connections` must already hold four entries on both cells.
			/// </summary>
			public void SetConnection(Cell c, int xDir, int yDir)
			{
				// Maps the step to slot `index`, where `c` stores this cell. `xDir` -1 gives 0,
				// `xDir` 1 gives 2, `yDir` 1 gives 1, and any other `yDir` gives 3.
				int index = xDir != 0 ? xDir + 1 : yDir == 1 ? 1 : 3;

				int o = 0;
				// `o` is the slot opposite `index` (2↔0, 1↔3). For example, `xDir` = 1 puts `c` in
				// this cell's slot 0 and this cell in `c`'s slot 2.
				switch (index)
				{
					case (2):
						o = 0;
						break;

					case (1):
						o = 3;
						break;

					case (0):
						o = 2;
						break;

					default:
						o = 1;
						break;
				}

				connections[o] = c;
				c.connections[index] = this;
			}

			/// <summary>
			/// Returns the non-null links in slot order 0 to 3 as a new list, so callers may change
			/// it freely.
			/// </summary>
			public List<Cell> GetNeighbors()
			{
				List<Cell> neighbors = new List<Cell>();
				for (int i = 0; i < 4; i++)
				{
					if (connections[i] != null)
						neighbors.Add(connections[i]);
				}
				return neighbors;
			}

			/// <summary>
			/// Keeps only the links whose `cellType` equals `filter` exactly.
			/// </summary>
			public List<Cell> GetNeighbors(CellType filter)
			{
				List<Cell> neighbors = new List<Cell>();
				for (int i = 0; i < 4; i++)
				{
					if (connections[i] != null && connections[i].cellType == filter)
						neighbors.Add(connections[i]);
				}
				return neighbors;
			}

			public List<gardador.Pathfinding.PathfindingService.PathfindingWaypointNode> waypoints
			{
				get
				{
					return waypointNodes;
				}
			}

			/// <summary>
			/// Registers the cell in the current generator's `activeCells` the first time it gets a
			/// waypoint. Both the cell and the node are added only once.
			/// </summary>
			public void AddWaypointNode(gardador.Pathfinding.PathfindingService.PathfindingWaypointNode node)
			{
				if (!CityGenerator.current.activeCells.Contains(this))
				{
					CityGenerator.current.activeCells.Add(this);
				}

				if (!waypointNodes.Contains(node))
				{
					waypointNodes.Add(node);
				}
			}

			public void RemoveWaypointNode(gardador.Pathfinding.PathfindingService.PathfindingWaypointNode node)
			{
				
			}

		}

		/// <summary>
		/// Side length of one grid cell in world units. `TransformToWorldGrid` divides by it to
		/// find a cell index.
		/// </summary>
		public static int CELL_SIZE = 20;
		public static Vector3 MAPSPAMMER_STARTPOS = new Vector3(0, 0, 0);
		UnityEngine.Color[] zoneColors = new UnityEngine.Color[]
		{
			UnityEngine.Color.red,
			UnityEngine.Color.green,
			UnityEngine.Color.blue,
			UnityEngine.Color.cyan,
			UnityEngine.Color.magenta,
			UnityEngine.Color.yellow
		};


		/// <summary>
		/// Graph vertex used by `Merge`. Edges are kept symmetric through `Connect` and
		/// `Disconnect`, and `visited` keeps a vertex out of the contour walk.
		/// </summary>
		private class ZoneMergeVertex
		{
			public Vector3 position;
			public List<ZoneMergeVertex> edges = new List<ZoneMergeVertex>();
			public bool isIntersection;
			public BuildingZone zone;
			public bool[] visitedEdges;
			public bool visited;

			/// <summary>
			/// Adds an undirected edge, skipping either direction that already exists, so repeated
			/// calls create no duplicates.
			/// </summary>
			public void Connect(ZoneMergeVertex v)
			{
				if (!v.edges.Contains(this))
					v.edges.Add(this);
				if (!edges.Contains(v))
					edges.Add(v);
			}

			/// <summary>
			/// Removes both directions, but only when this side holds the edge.
			/// </summary>
			public void Disconnect(ZoneMergeVertex v)
			{
				if (edges.Contains(v))
				{
					edges.Remove(v);
					v.edges.Remove(this);
				}
			}

			public bool IsConnected(ZoneMergeVertex v)
			{
				return edges.Contains(v);
			}

			/// <summary>
			/// Sizes `visitedEdges` to the current edge count, so it must run after all edges are
			/// final.
			/// </summary>
			public void SetupForContour()
			{
				visitedEdges = new bool[edges.Count];
			}
		}

		private class ZoneMergeEdge
		{
			public bool visited;
			public ZoneMergeVertex a, b;
		}

		private class ZoneMergeIntersectionPoint
		{
			public ZoneMergeVertex[] points;
			public Vector3 position;
		}

		/// <summary>
		/// Brings any angle into [0, 360). For example, -30 becomes 330 and 725 becomes 5.
		/// </summary>
		static float WrapAngle(float angle)
		{
			while (angle < 0)
				angle += 360;
			while (angle >= 360)
				angle -= 360;
			return angle;
		}

		/// <summary>
		/// Unions two zone polygons. It rings each corner list into a vertex graph and splices in a
		/// vertex at each edge crossing. It drops links that pass over a nearer collinear vertex
		/// and hides corners that lie inside the other shape. It then walks the outer contour,
		/// starting near the minimum x/z corner.
		/// </summary>
		BuildingZone Merge(BuildingZone a, BuildingZone b)
		{
			List<ZoneMergeVertex> shapeA = new List<ZoneMergeVertex>();
			List<ZoneMergeVertex> shapeB = new List<ZoneMergeVertex>();
			List<ZoneMergeVertex> allPoints = new List<ZoneMergeVertex>();
			bool intersection = false;
			for (int i = 0; i < a.corners.Length; i++)
			{
				shapeA.Add(new ZoneMergeVertex() { position = a.corners[i], isIntersection = false, zone = a });
			}
			for (int i = 0; i < b.corners.Length; i++)
			{
				shapeB.Add(new ZoneMergeVertex() { position = b.corners[i], isIntersection = false, zone = b });
			}
			// Each corner connects to the next, wrapping the last one to the first, which closes
			// each shape into a ring.
			for (int i = 0; i < a.corners.Length; i++)
			{
				shapeA[i].Connect(shapeA[(i + 1) % shapeA.Count]);
			}
			for (int i = 0; i < b.corners.Length; i++)
			{
				shapeB[i].Connect(shapeB[(i + 1) % shapeB.Count]);
			}

			{
				// For each edge of A, it gathers its crossings with every edge of B. Near-parallel
				// pairs are skipped by the 0.9999 threshold.
				for (int i = 0; i < shapeA.Count; i++)
				{
					int iIndex = (i + 1) % shapeA.Count;
					allPoints.Add(shapeA[i]);
					List<ZoneMergeIntersectionPoint> iPoints = new List<ZoneMergeIntersectionPoint>();
					for (int j = 0; j < shapeB.Count; j++)
					{
						int jIndex = (j + 1) % shapeB.Count;
						if (LinesIntersect(
							shapeA[i].position, shapeA[iIndex].position, shapeB[j].position, shapeB[jIndex].position, out Vector3 intp
							, 0.9999f))
						{
							intersection = true;
							ZoneMergeIntersectionPoint iPoint = new ZoneMergeIntersectionPoint()
							{
								position = intp,
								points = new ZoneMergeVertex[] { shapeA[i], shapeA[iIndex], shapeB[j], shapeB[jIndex] }
							};
							iPoints.Add(iPoint);
						}
					}
					// Orders the crossings by distance from the edge's start, so the spliced
					// vertices chain along the edge in sequence.
					iPoints = iPoints.OrderBy((ZoneMergeIntersectionPoint) =>
					{
						return Vector3.Distance(ZoneMergeIntersectionPoint.position, shapeA[i].position);
					}).ToList();
					var cp = shapeA[i];
					for (int k = 0; k < iPoints.Count; k++)
					{
						ZoneMergeVertex zmp = new ZoneMergeVertex() { position = iPoints[k].position, isIntersection = true };
						// Cuts the original A and B edges between the four endpoints and ties the
						// new crossing vertex to all four. Overlong links are removed by the later
						// pruning pass.
						for (int o = 0; o < 4; o++)
						{
							for (int p = 0; p < 4; p++)
							{
								iPoints[k].points[o].Disconnect(iPoints[k].points[p]);
							}
							zmp.Connect(iPoints[k].points[o]);
						}
						// Chains the crossing to the previous vertex along the edge of A, starting
						// from its first corner.
						zmp.Connect(cp);
						cp = zmp;
						allPoints.Add(zmp);
					}
				}

				for (int i = 0; i < shapeB.Count; i++)
				{
					allPoints.Add(shapeB[i]);
				}
			}
			// Without any crossing, `b` is returned unchanged, even if one shape lies inside the
			// other.
			if (!intersection)
				return b;

			var aShapePoints = new Vector3[shapeB.Count];
			for(int i = 0; i < shapeB.Count; i++)
			{
				aShapePoints[i] = shapeB[i].position;
			}
			// Corners of A that lie inside B are pre-marked visited, so the contour walk never
			// steps onto them.
			for (int i = 0; i < shapeA.Count; i++)
			{
				if (AreaContains(shapeA[i].position, aShapePoints))
					shapeA[i].visited = true;
			}

            // When vertex i links to j, but also has a shorter link in the same direction (dot ≥
            // 0.999), the long link i–j is removed. This leaves each line linked only to its
            // nearest vertex.
            for (int i = 0; i < allPoints.Count; i++)
            {
				for (int j = 0; j < allPoints.Count; j++)
                {
					
					if (allPoints[i].IsConnected(allPoints[j]))
                    {
						float d = Vector3.Distance(allPoints[i].position, allPoints[j].position);
						Vector3 dir = (allPoints[j].position - allPoints[i].position).normalized;
						for (int k = 0; k < allPoints[i].edges.Count; k++)
                        {
							var d2 = Vector3.Distance(allPoints[i].position, allPoints[i].edges[k].position);
							var dot = Vector3.Dot(dir, (allPoints[i].edges[k].position - allPoints[i].position).normalized);
							if (d2 < d && dot >= 0.999f)							
							{
								allPoints[i].Disconnect(allPoints[j]);
							}
                        }
                    }
					
				}
            }

			aShapePoints = new Vector3[shapeA.Count];
			for (int i = 0; i < shapeA.Count; i++)
			{
				aShapePoints[i] = shapeA[i].position;
			}
			for (int i = 0; i < shapeB.Count; i++)
			{
				if (AreaContains(shapeB[i].position, aShapePoints))
					shapeB[i].visited = true;
			}

			// Called only after pruning, so `visitedEdges` matches the final edges.
			for(int i = 0; i < allPoints.Count; i++)
            {
				allPoints[i].SetupForContour();
            }

			//start with top left point
			float jMinX = float.MaxValue, jMinZ = float.MaxValue;
			for(int i = 0; i < allPoints.Count; i++)
            {
				jMinX = Mathf.Min(jMinX, allPoints[i].position.x);
				jMinZ = Mathf.Min(jMinZ, allPoints[i].position.z);
            }
			// The start vertex is the one nearest the bounding box's minimum x/z corner, which
			// need not be a vertex itself.
			ZoneMergeVertex ca = null;
			Vector3 cornerP = new Vector3(jMinX, 0, jMinZ);
			float minDist = float.MaxValue;
            for (int i = 0; i < allPoints.Count; i++)
            {
				var d = Vector3.Distance(allPoints[i].position, cornerP);
				if (d < minDist)
                {
					minDist = d;
					ca = allPoints[i];
                }
            }
			List<Vector3> contour = new List<Vector3>();
			ZoneMergeVertex cur = ca;
			contour.Add(cur.position);
			cur.visited = true;
			// The first heading follows the start vertex's first edge and seeds the reference
			// normal for the turn choice.
			var dir2 = (cur.edges[0].position - cur.position).normalized;
			do
            {
				ZoneMergeVertex next = null;
				// Each unvisited neighbour is scored by the dot of its direction with a normal to
				// the current heading. For a +x heading, that normal is +z.
				Vector3 fNormal = Vector3.Cross(-Vector3.up, dir2).normalized;
				float dotMax = -1000;
				for (int j = 0; j < cur.edges.Count; j++)
                {
					if (!cur.edges[j].visited)
                    {
						Vector3 dirToEdge = (cur.edges[j].position - cur.position).normalized;
						Vector3 cross = Vector3.Cross(fNormal, dirToEdge); 
						float dot = Vector3.Dot(dirToEdge, fNormal);
						// Candidates on the `cross.y <= 0` side score between 359 and 361, so they
						// always beat the others (-1 to 1). Among them, the one with the lowest
						// dot wins.
						if (cross.y <= 0)
						{
							dot = 360 - dot;
						}
						if (dot > dotMax)
						{
							dotMax = dot;
							next = cur.edges[j];
						}	
					}
                }
				// The start vertex was marked visited, so it is never chosen again. The walk ends
				// here once the current vertex has no unvisited neighbour.
				if (next == null)
					break;
				dir2 = (next.position - cur.position).normalized;
				cur = next;
				cur.visited = true;
				contour.Add(cur.position);
			} while (cur != ca);

			BuildingZone out_ = null;
			{
				// The merged zone takes `biome` and `zoneID` from `a`. Its wall flag arrays get
				// one all-false entry per contour corner, and `mergePoints` keeps every graph
				// vertex.
				out_ = new BuildingZone()
				{
					corners = contour.ToArray(),
					biome = a.biome,
					zoneID = a.zoneID,
					activeWalls = new bool[contour.Count],
					primaryWalls = new bool[contour.Count],
					disableAllOnStreetLevel = new bool[contour.Count]
				};
				out_.mergePoints = new List<Vector3>();
				for (int i = 0; i < allPoints.Count; i++)
					out_.mergePoints.Add(allPoints[i].position);
			}
			
			return out_;
		}

		/// <summary>
		/// Spawns a fuel station or supply depot by lowercase name and tags it with the objective
		/// ID. It then tries to place four turrets behind it. `rotation` is used as a facing
		/// direction vector.
		/// </summary>
		GameObject InstatiateSpecialBuilding(Vector3 position, Vector3 rotation, string name, int objectiveID)
		{
			GameObject specialBuilding = null;
			// Sets `isFuelMap` or `isGearDepotMap` to match. The fuel station is pulled back two
			// units along `rotation`.
			switch(name.ToLower())
			{
				case "fuel":
					specialBuilding = Instantiate(fuelStationPrefab, position - rotation * 2f, Quaternion.LookRotation(rotation, Vector3.up));
					specialBuilding.GetComponent<FuelStation>().objectiveID = objectiveID;
					isFuelMap = true;
					break;
				case "gear":
					specialBuilding = Instantiate(supplyDepotPrefab, position, Quaternion.LookRotation(rotation, Vector3.up));
					specialBuilding.GetComponent<SupplyDepot>().objectiveID = objectiveID;
					isGearDepotMap = true;
					break;
			}
			// Reparents under the shared container while keeping the world pose.
			specialBuilding.transform.SetParent(Game.Instance.otherObjects, true);
			specialBuilding.transform.Translate(new Vector3(0, -1, 0));
			specialBuilding.transform.Translate(new Vector3(0, 1, 1));

			var info = Session.current.currentLevel.difficultyInfo;
			//turrets
			int attempts = 8;
			for (int i = 0; i < 4; i++)
			{
				while (attempts > 0)
				{
					// The spot is centred 15 units behind the building, pushed a whole number of
					// units in the range -16..15 along a random horizontal direction.
					Vector3 spawnPosition = position - rotation * 15 + new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)).normalized * (float)Random.Range(-16, 16);
					SewerTurret sentry = UnityEngine.Object.Instantiate<SewerTurret>(sewerTurretPrefab, spawnPosition, Quaternion.identity);
					// A turret whose threat is below the level's minimum is destroyed and costs
					// one attempt.
					if (sentry.threatValue < info.unitMinThreat)
					{
						attempts--;
						UnityEngine.Object.Destroy(sentry.gameObject);
						continue;
					}
					sentry.status = StaticDefence.StaticDefenceStatus.Searching;
					sentry.difficultyMultiplier = levelDifficultyInfo.staticDefenceDifficulty;
					sentry.transform.position = spawnPosition;
					sentry.transform.parent = specialBuilding.transform;
					sentry.transform.Translate(0, -1, 0);
					sentry.transform.Translate(0, +1, 0);


					// A placement is kept when the spacing test at 5 units passes. Otherwise the
					// turret is destroyed and the slot retries.
					if (sentry.TestSpacing(spawnPosition, 5))
					{
						break;
					}
					else
					{
						UnityEngine.Object.Destroy(sentry.gameObject);
						attempts--;
					}


				}
			}
			


			return specialBuilding;
		}


		/// <summary>
		/// Even-odd ray cast on the XZ plane. It counts polygon edges crossed to the right of the
		/// point. For the square (0,0),(2,0),(2,2),(0,2), the point (1,·,1) crosses one edge and is
		/// inside.
		/// </summary>
		static bool AreaContains(Vector3 point, params Vector3[] area)
		{
			bool inside = false; int i = area.Length - 1;
			for (int j = 0; j < area.Length; j++)
			{
				// The half-open z test counts a vertex shared by two edges only once and skips
				// horizontal edges, which prevents a division by zero.
				if (area[j].z <= point.z
					&& point.z < area[i].z
					||
					area[i].z <= point.z
					&& point.z < area[j].z
					)
					if (point.x < (area[i].x - area[j].x)
						* (point.z - area[j].z) / (area[i].z - area[j].z) + area[j].x)
						inside = !inside;
				i = j;
			}
			return inside;
		}

		/// <summary>
		/// Grows a random rectangle of free (zero) cells from (x, y) in `zoneData`. It then stamps
		/// it with `zoneID`, or with `0xff` when it is at least 3×3.
		/// </summary>
		private void FillZones(byte zoneID, int rootX, int rootY, int x, int y, int maxWidth, int maxHeight)
		{
			int width = 1;
			int height = 1;

			int rx = x;
			int ry = y;

			// Extends right while cells are free and within `maxWidth`, stopping with 20% chance
			// at each step. `rx` ends one past the last free column.
			do
			{
				if (zoneData[rx, ry] != 0)
					break;
				rx++;
			}
			while ((rx - x <= maxWidth && Random.Range(0f, 1f) <= 0.8f) && zoneData[rx, ry] == 0);
			bool ok = true;
			// Adds rows while row `ry` is free across [x, rx). It stops at a blocked row, past
			// `maxHeight`, or on a 20% chance after each added row.
			do
			{
				for (int i = x; i < rx; i++)
				{
					if (zoneData[i, ry] != 0)
					{
						ok = false;
						break;
					}
				}
				if (ok)
				{
					ry++;
					if (ry - y > maxHeight || Random.Range(0f, 1f) > 0.8f)
					{
						break;
					}
				}
			} while (ok);

			//now fill;
			width = rx - x;
			height = ry - y;
			// A 2×5 rectangle counts as too small and gets `zoneID`, while a 3×3 one gets `0xff`.
			bool tooSmall = width < 3 || height < 3;
			for (int i = x; i < rx; i++)
			{
				for (int j = y; j < ry; j++)
				{
					if (tooSmall)
						zoneData[i, j] = zoneID;
					else
						zoneData[i, j] = 0xff;
				}
			}
		}

		/// <summary>
		/// Tests two segments for a crossing in the XZ plane, endpoints included. It returns the
		/// crossing with y = 0.
		/// </summary>
		public static bool LinesIntersect(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, out Vector3 intersection, float threshold = 0.9999f)
		{
			Vector3 a = p1 - p0;
			Vector3 b = p3 - p2;
			// With the default threshold, segments within about 0.8° of parallel (or antiparallel)
			// are treated as not crossing.
			if (Mathf.Abs(Vector3.Dot(a.normalized, b.normalized)) > threshold) // % is our threshold
			{
				intersection = Vector3.zero;
				return false;
			}

			float s1_x, s1_y;
			float x = p1.x - p0.x;
			float y = p1.z - p0.z;
			float x2 = p3.x - p2.x;
			float y2 = p3.z - p2.z;
			float t, u;

			float interX, interY;
			float _u;

			// 2D cross product of the two segment directions. Zero means the segments are parallel
			// in XZ.
			float det = x * y2 - x2 * y;
			if (det == 0.0f)
			{
				intersection = Vector3.zero;
				return false;
			}

			bool det_sign = det > 0.0f;

			s1_x = p0.x - p2.x;
			s1_y = p0.z - p2.z;

			// `t` and `u` are parameters along the second and first segment, scaled by `det`.
			// Comparing their signs and sizes with `det` checks that both lie in 0..1 without
			// dividing.
			t = x * s1_y - y * s1_x;
			if ((t < 0.0f) == det_sign)
			{
				//no intersection
				intersection = Vector3.zero;
				return false;
			}

			u = x2 * s1_y - y2 * s1_x;
			if ((u < 0.0f) == det_sign)
			{
				//no intersection
				intersection = Vector3.zero;
				return false;
			}
			if ((t > det) == det_sign || (u > det) == det_sign)
			{
				intersection = Vector3.zero;
				return false;
			}



			// `u / det` is the fraction along p0→p1 where the crossing lies.
			_u = u / det;
			interX = p0.x + _u * x;
			interY = p0.z + _u * y;
			intersection = new Vector3(interX, 0.0f, interY);
			return true;
		}
		/// <summary>
		/// Solves |l0 + t·d − c|² = r² in XZ and returns how many roots exist (0, 1 or 2). Unused
		/// outputs are set to NaN.
		/// </summary>
		public static int LineIntersectsCircle(Vector3 l0, Vector3 l1, Vector3 cC, float radius,
		out Vector3 intersection0, out Vector3 intersection1)
		{
			// d = l1 - l0        -- direction of the line-segment

			float dx = l1.x - l0.x;
			float dy = l1.z - l0.z;
			float a = dx * dx + dy * dy;

			float b = 2 * (dx * (l0.x - cC.x) + dy * (l0.z - cC.z));

			float c = (l0.x - cC.x) * (l0.x - cC.x) + (l0.z - cC.z) * (l0.z - cC.z) - (radius * radius);

			float det = b * b - 4 * a * c;
			// A zero-length segment or a negative discriminant yields no hits.
			if ((a <= 0.0000001) || (det < 0))
			{
				intersection0 = new Vector3(float.NaN, float.NaN, float.NaN);
				intersection1 = new Vector3(float.NaN, float.NaN, float.NaN);
				return 0;
			}
			else if (det == 0)
			{
				float time = -b / (2 * a);
				intersection0 = new Vector3(l0.x + time * dx, l0.z + time * dy);

				intersection1 = new Vector3(float.NaN, float.NaN, float.NaN);
				return 1;
			}
			else
			{
				// The roots `t` are not limited to 0..1, so the hits lie on the infinite line
				// through l0 and l1.
				float time = (-b + Mathf.Sqrt(det)) / (2 * a);
				intersection0 = new Vector3(l0.x + time * dx, l0.z + time * dy);

				time = (-b - Mathf.Sqrt(det)) / (2 * a);
				intersection1 = new Vector3(l0.x + time * dx, l0.z + time * dy);

				return 2;
			}
		}
		/// <summary>
		/// Snaps a world point to its cell's position, or returns the point unchanged outside the
		/// grid.
		/// </summary>
		public Vector3 TransformToWorldGrid(Vector3 p)
        {
			// The cast truncates toward zero. With size 20, x = 45 gives column 2 and x = -5 gives
			// column 0.
			int x = (int)(p.x / CELL_SIZE);
			int y = (int)(p.z / CELL_SIZE);
			if (x > -1 && x < cells.GetLength(0) && y > -1 && y < cells.GetLength(1))
            {
				return cells[x, y].position;
            }
			return p;
        }
		/// <summary>
		/// A zone polygon in XZ. Each per-edge array is indexed by the edge's starting corner.
		/// </summary>
		internal class BuildingZone

		{
			public enum ZoneType
			{
				Urban = 0,
				Suburban = 1,
				Residential = 2,
				Industrial = 3,
				Park = 4,
				Empty = 5
			}

			public Vector3 bezierCenter { get; set; }
			public ZoneType zoneType;
			public int zoneID;
			public bool spawnZone;
			public LevelBiome biome;
			public Vector3[] corners;
			public bool[] activeWalls;
			public bool[] disableAllOnStreetLevel;
			public bool[] primaryWalls;
			public Vector3 origin;
			public bool forceLow = false;
			public bool forceNoShrink = false;
			public bool isIntersecting = false;
			public bool isSpecial;
			public float additionalHeight;
			public List<Vector3> propSpwnPoints;
			public List<Vector3> mergePoints;
			/// <summary>
			/// Creates the list on first use.
			/// </summary>
			public void AddPropPoint(Vector3 p)
            {
				if (propSpwnPoints == null)
				{
					propSpwnPoints = new List<Vector3>();
				}
				propSpwnPoints.Add(p);
            }

			/// <summary>
			/// An edge is visible when it is flagged active, or when its normal `Cross(up, dir)`
			/// faces -z by more than `threshold`. An edge running +x has normal (0,0,-1) and is
			/// visible.
			/// </summary>
			public bool IsVisibleWall(int index, float threshold = 0.5f)
			{
				if (activeWalls[index])
					return true;
				var nextP = corners[(index + 1) % corners.Length];
				var up = Vector3.up;
				var dir = (nextP - corners[index]).normalized;
				return Vector3.Dot(Vector3.Cross(up, dir), new Vector3(0, 0, -1)) > threshold;
			}

			/// <summary>
			/// Sets `forceLow` when any active edge has a normal facing +z by more than 0.75, for
			/// example an edge running -x.
			/// </summary>
			public void SolveMaxHeight()
			{
				for (int i = 0; i < corners.Length; i++)
				{
					int tj = (i + 1) % corners.Length;
					if (activeWalls[i])
					{
						var up = Vector3.up;
						var dir = Vector3.Cross(up, (corners[tj] - corners[i]).normalized);
						if (Vector3.Dot(dir, new Vector3(0, 0, 1)) > 0.75f)
						{
							forceLow = true;
							break;
						}
					}
				}
			}

			/// <summary>
			/// Moves each corner the fraction `f` of the way to `origin`. With f = 0.1, a corner 10
			/// units out moves 1 unit in.
			/// </summary>
			public void Shrink(float f)
			{
				if (forceNoShrink)
					return;
				for(int i = 0; i < corners.Length; i++)
                {
					corners[i] = corners[i] + (origin - corners[i]) * f;
                }
			}

			public void Offset(Vector3 o)
			{
				for (int i = 0; i < corners.Length; i++)
				{
					corners[i] = corners[i] + o;
				}
			}

			/// <summary>
			/// Quick, dirty hack.
			/// </summary>
			public bool Validate(bool testSelfIntersection = true, float minArea = 0f)
			{
				return true;
			}
			/// <summary>
			/// Sums triangles from `origin` to each edge, using the distance to the edge midpoint
			/// as the height. A 2×2 square centred on `origin` gives 4×(0.5·2·1) = 4.
			/// </summary>
			public float Area()
			{
				float a = 0;
				for (int i = 0; i < corners.Length; i++)
				{
					int j = (i + 1) % corners.Length;
					float h = Vector3.Distance(corners[i], corners[j]);
					float l = Vector3.Distance(origin, Vector3.Lerp(corners[i], corners[j], 0.5f));
					a += 0.5f * h * l;
				}
				return a;
			}
			/// <summary>
			/// Returns the width of the corners along x, not a maximum coordinate.
			/// </summary>
			public float XMax()
			{
				float mn = float.MaxValue;
				float mx = float.MinValue;
				for (int i = 0; i < corners.Length; i++)
				{
					mn = Mathf.Min(corners[i].x, mn);
					mx = Mathf.Max(corners[i].x, mx);
				}
				return Mathf.Abs(mx - mn);
			}

			/// <summary>
			/// Returns the extent along z.
			/// </summary>
			public float YMax()
			{
				float mn = float.MaxValue;
				float mx = float.MinValue;
				for (int i = 0; i < corners.Length; i++)
				{
					mn = Mathf.Min(corners[i].z, mn);
					mx = Mathf.Max(corners[i].z, mx);
				}
				return Mathf.Abs(mx - mn);
			}
			public Vector3 GetBoundsCenter()
			{
				float minX = float.MaxValue;
				float maxX = float.MinValue;
				float minZ = float.MaxValue;
				float maxZ = float.MinValue;
				for (int i = 0; i < corners.Length; i++)
				{
					minX = Mathf.Min(minX, corners[i].x);
					maxX = Mathf.Max(maxX, corners[i].x);
					minZ = Mathf.Min(minZ, corners[i].z);
					maxZ = Mathf.Max(maxZ, corners[i].z);
				}
				return new Vector3(Mathf.Lerp(maxX, minX, 0.5f), 0, Mathf.Lerp(maxZ, minZ, 0.5f));
			}
			/// <summary>
			/// True when any pair of edges crosses. Near-parallel edges and a zone fully inside the
			/// other do not count.
			/// </summary>
			public bool Intersects(BuildingZone other)
			{
				if (this == other)
					return false;
				Vector3 uselessResult = Vector3.zero;
				for (int i = 0; i < corners.Length; i++)
				{
					int i1 = (i + 1) % corners.Length;
					for (int j = 0; j < other.corners.Length; j++)
					{
						int j1 = (j + 1) % other.corners.Length;
						if (LinesIntersect(corners[i], corners[i1], other.corners[j], other.corners[j1], out uselessResult, 0.9999f))
						{
							return true;
						}
					}
				}
				return false;

			}

			/// <summary>
			/// True when both points lie on the same side of line a–b, or on it. This uses the sign
			/// of their cross products.
			/// </summary>
			bool IsSameSide(Vector3 p1, Vector3 p2, Vector3 a, Vector3 b)
			{
				var cp1 = Vector3.Cross(b - a, p1 - a);
				var cp2 = Vector3.Cross(b - a, p2 - a);
				return Vector3.Dot(cp1, cp2) >= 0;
			}

			public bool Contains(Vector3 point)
			{
				return false;
			}
			
			/// <summary>
			/// Mean of the corners. It is zero when there are none.
			/// </summary>
			public Vector3 AVGCenter
			{
				get
				{
					Vector3 center = Vector3.zero;
					int count = 0;
					for (int i = 0; i < corners.Length; i++)
					{
						center += corners[i];
						count++;
					}
					if (count > 0)
						center /= count;
					return center;
				}
			}

			/// <summary>
			/// Normalised sum of `Cross(up, edge)` over the primary walls. It is zero when there
			/// are none.
			/// </summary>
			public Vector3 AVGNormal
			{
				get
				{
					Vector3 normal = Vector3.zero;
					for (int i = 0; i < corners.Length; i++)
					{
						if (primaryWalls[i])
						{
							int ni = (i + 1) % corners.Length;
							normal += Vector3.Cross(Vector3.up, (corners[ni] - corners[i]).normalized);
						}
					}
					return normal.normalized;
				}
			}

		}
	}
}
