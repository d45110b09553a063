#pragma warning disable CS0649

using UnityEngine;
using System.Collections;
using gardador.Pathfinding;

namespace gardador.Pathfinding
{
	public class PathfindingAgent : MonoBehaviour
	{
		public enum PathRequestResult
		{
			RequestInactive = 0,
			RequestAlreadyQueued = 1,
			DestinationWithinRange = 2,
			RequestQueuedSuccess = 3
		}

		/// <summary>
		/// The movement speed of the agent
		/// </summary>
		public float movementSpeed = 10.0f;
		/// <summary>
		/// The waypoint movement speed multiplier of the agent
		/// </summary>
		public float movementSpeedMultiplier = 1.0f;

		/// <summary>
		/// The distance from the waypoint to which the agent has to be close to proceed to next waypoint
		/// </summary>
		public float waypointArriveDistance = 1.0f;

		/// <summary>
		/// The rigidbody radius
		/// </summary>
		[Tooltip("Unit's physical radius")]
		public float radius = 0.5f;

		/// <summary>
		/// The distance from which the enemy can see the players
		/// Enemies within this distance to player will always navigate to players.
		/// Mainly used for optimization purposes, but don't put this on too low or the enemies will pass the players without noticing them.
		/// </summary>
		[Tooltip("Distance from which the enemy can see the players Enemies within this distance to player will always navigate to players. Mainly used for optimization purposes, but don't put this on too low or the enemies will pass the players without noticing them.")]
		public float detectionRadius = 25.0f;

		/// <summary>
		/// Instructs the agent to skip the path and to walk directly to goal when it's visible
		/// </summary>
		[Tooltip("Instructs the agent to skip the path and to walk directly to goal when it's visible")]
		public bool goStraightToGoalWhenPossible = true;

		/// <summary>
		/// Maximum time the agent accepts the current path without trying to repath when possible
		/// </summary>
		[Tooltip("Maximum time the agent accepts the current path without trying to repath when possible")]
		public float replanTime = 1f;
		/// <summary>
		/// If false, the agent will only move when status is success. Otherwise, the agent will keep on moving while calculating the new path
		/// </summary>
		[Tooltip("If false, the agent will only move when status is success. Otherwise, the agent will keep on moving while calculating the new path")]
		public bool moveAlways = true;

		/// <summary>
		/// Detailed readout of agent state - why isn't the agent working?
		/// </summary>
		public string statusMessage;

		/// <summary>
		/// The stuck time threshold. If stuck time exceeds this, path is recalculated.
		/// </summary>
		private float stuckTimeThreshold = 1.0f;
		/// <summary>
		/// The stuck velocity threshold. The agent is considered stuck if current velocity is less than this.
		/// </summary>
		private float stuckVelocityThreshold = 0.0125f;
		/// <summary>
		/// Cached copy of pathRequest destination to check if the destination of this agent changed
		/// </summary>
		private Vector3 lastPathingTarget = new Vector3(0, 0, float.MaxValue);


		/// <summary>
		/// Reference to current path request
		/// You can use this to see if the agent has an active path and to hook events into
		/// </summary>
		public PathRequest pathRequest;
		/// <summary>
		/// The last replan time
		/// </summary>
		private float lastReplanTime;
		/// <summary>
		/// When enabled, the pathfinding for this unit prefers not to use same pathways as others
		/// </summary>
		[Tooltip("When enabled, the pathfinding for this unit prefers not to use same pathways as others")]
		public bool useTrailing;
		/// <summary>
		/// Current stuck time. If stuck time exceeds threshold, path is recalculated.
		/// </summary>
		private float stuckTimer;
		private float stuckResolveTime;

		private bool isStuck
		{
			get
			{
				return stuckResolveTime > 0;
			}
		}

		private Rigidbody rigidBody;

		/// <summary>
		/// Used for debugging purposes - current waypoint agent is trying to move to
		/// </summary>
		public Vector3 targetPoint;

		/// <summary>
		/// Used for debugging purposes - current length of the agent's path
		/// </summary>
		public int pathLength;

		/// <summary>
		/// The status of current path request active in the agent
		/// </summary>
		public PathRequest.PathRequestStatus status;
		Vector3 oldPosition;

		[HideInInspector]
		public Vector3 currentVelocity;
		Vector3 avoidanceVector = Vector3.zero;
		Vector3 obstacleAvoidanceDirection = Vector3.zero;
		public float repulsionRadius = 2.0f;
		public float repulsionForce = 10.0f;

		PathfindingAgent[] avoidanceAgents;
		public int maxAvoidanceCount = 8;
		float obstacleAvoidanceDistance = 1.5f;
		float obstacleAvoidanceRadius = 1.5f;
		float lastAvoidanceUpdate;

		private void OnTriggerEnter(Collider c)
		{
			PathfindingAgent agent = c.GetComponent<PathfindingAgent>();

			if (agent && agent.rigidBody)
			{
				int index = -1;
				// Assumes avoidanceAgents was already allocated with maxAvoidanceCount entries;
				// OnEnable allocates it before any trigger can fire.
				for (int i = 0; i < maxAvoidanceCount; i++)
				{
					if (null == avoidanceAgents[i])
					{
						// Keeps the last free slot seen, but the loop goes on so a duplicate found
						// later cancels the insert. When all slots are full, the agent is not
						// tracked.
						index = i;
					}

					if (avoidanceAgents[i] == agent)
					{
						index = -1;
						break;
					}
				}

				if (index > -1)
				{
					avoidanceAgents[index] = agent;
				}
			}
		}

		private void OnTriggerExit(Collider c)
		{
			PathfindingAgent agent = c.GetComponent<PathfindingAgent>();
			if (agent && agent.rigidBody)
			{
				for (int i = 0; i < maxAvoidanceCount; i++)
				{
					// Clears every matching slot without breaking, so a duplicate left in the
					// array is removed as well.
					if (avoidanceAgents[i] == agent)
					{
						avoidanceAgents[i] = null;
					}
				}
			}
		}
		public float flowFieldForce = 0.5f;

		private void UpdateAvoidance()
		{
			if (avoidanceAgents == null)
			{
				avoidanceAgents = new PathfindingAgent[maxAvoidanceCount];
			}

			// Repulsion is summed at most every 0.25 seconds. Because it uses that frame's
			// Time.deltaTime, the total push depends on the frame rate at the moment of the
			// update.
			if (Time.time > lastAvoidanceUpdate)
			{
				lastAvoidanceUpdate = Time.time + 0.25f;

				for (int i = 0; i < maxAvoidanceCount; i++)
				{
					if (null != avoidanceAgents[i])
					{
						// Pooled or disabled agents never raise OnTriggerExit, so they are dropped
						// here to free their slot.
						if (!avoidanceAgents[i].gameObject.activeSelf)
						{
							avoidanceAgents[i] = null;
						}
						else
						{
							Vector3 dv = avoidanceAgents[i].transform.position - transform.position;

							// The force falls off linearly with distance. With repulsionRadius 2
							// and repulsionForce 10, a neighbour 0.5 away gives 10 * dt * 0.75,
							// and one at 2 or farther gives zero.
							float repulsionStrength = repulsionForce * Time.deltaTime * (1.0f - Mathf.Clamp(dv.magnitude / repulsionRadius, 0, 1.0f));

							// dv points toward the neighbour, so subtracting it from
							// avoidanceVector pushes this agent away, scaled by closeness.
							dv.Normalize();
							avoidanceVector -= dv * repulsionStrength;
						}
					}
				}

			}
		}

		void OnEnable()
		{
			movementSpeedMultiplier = 1.0f;
			avoidanceAgents = new PathfindingAgent[maxAvoidanceCount];
			if (pathRequest != null)
			{
				pathRequest.status = PathRequest.PathRequestStatus.Idle;
			}
			else
			{
				pathRequest = new PathRequest(gameObject);
				pathRequest.status = PathRequest.PathRequestStatus.Idle;
			}
			pathRequest.active = true;
			// A request the loader made has no owner yet, and the visibility loop started below
			// reads the owner's position.
			pathRequest.gameObject = gameObject;
			// The z value of float.MaxValue marks that there is no previous target, so any
			// distance check against it in RequestPath fails and the request goes through.
			lastPathingTarget = new Vector3(0, 0, float.MaxValue);
			targetPoint = gameObject.transform.position;
			Activate();
			// Deactivation stops the coroutine, so each activation starts it again.
			StartCoroutine(CheckNextWaypointVisibility());
		}

		void OnDisable()
		{
			if (pathRequest != null)
			{
				Clear();
				pathRequest.active = false;
			}
		}

		public void Activate()
		{
			targetPoint = gameObject.transform.position;
			pathRequest.Validate();
			pathRequest.active = true;
			statusMessage = "Activated";
		}

		public void Clear()
		{
			pathRequest.status = PathRequest.PathRequestStatus.Idle;
			// Resetting the cached target keeps the closeness threshold in RequestPath from
			// skipping the next request after a clear.
			lastPathingTarget = new Vector3(0, 0, float.MaxValue);
			pathRequest.Clear();
			pathRequest.Invalidate();
		}

		public void Reset()
		{
			Clear();
			pathRequest = new PathRequest(gameObject);
			targetPoint = gameObject.transform.position;
			Activate();
		}
		void Start()
		{
			rigidBody = GetComponent<Rigidbody>();
			// This replaces the request built in OnEnable, which runs before Start, so any request
			// state set up between the two calls is discarded.
			pathRequest = new PathRequest(gameObject);
			pathRequest.status = PathRequest.PathRequestStatus.Idle;
			pathRequest.active = true;
			targetPoint = gameObject.transform.position;

			Activate();

			// The repulsion trigger is added only for agents with a rigidbody. OnTriggerEnter
			// likewise ignores agents without one.
			if (repulsionRadius > 0 && rigidBody)
			{
				SphereCollider repulsionCollider = gameObject.AddComponent<SphereCollider>();
				repulsionCollider.radius = repulsionRadius;
				repulsionCollider.isTrigger = true;
			}

			foreach (Collider c in GetComponents<Collider>())
			{
				if (!c.isTrigger)
				{
					if (c is CapsuleCollider)
					{
						// The arrive distance follows the solid capsule collider with 0.4 added,
						// so the inspector value is overridden. A radius of 0.5 gives 0.9.
						waypointArriveDistance = ((CapsuleCollider)c).radius + 0.4f;
					}
				}
			}

			// These flags are forced on at start and override inspector values.
			goStraightToGoalWhenPossible = true;
			moveAlways = true;
		}

		void Update()
		{
			UpdateAvoidance();
			// Runs before the null checks below, so Update throws if pathRequest is null.
			pathRequest.unitRadius = radius;

			if (moveAlways)
			{
				Move();
			}
			else
			{
				if (pathRequest != null)
				{
					status = pathRequest.status;

					switch (pathRequest.status)
					{
						default:
						case PathRequest.PathRequestStatus.Idle:
							break;
						case PathRequest.PathRequestStatus.Queued:
							break;
						case PathRequest.PathRequestStatus.Calculating:
							break;
						case PathRequest.PathRequestStatus.Success:
							Move();
							break;
						case PathRequest.PathRequestStatus.Failed:
							break;
					}
				}
			}

			if (pathRequest != null)
				pathRequest.UpdatePath();


			mapCell = MapGenerator.CityGenerator.current.GetCellAt(transform.position);
			if (mapCell != null)
			{
				currentCell.x = mapCell.x;
				currentCell.y = mapCell.y;

				cellPoint = mapCell.centerPont;
				Debug.DrawLine(transform.position + Vector3.up * 3.0f, mapCell.centerPont, Color.red);

				Vector3 nearestWaypoint = transform.position;
				// Sentinel distance: with no waypoints in the cell, nearestWaypoint stays at the
				// agent's own position.
				float closest = 1000000f;
				for (int i = 0; i < mapCell.waypoints.Count; i++)
				{
					if (Vector3.Distance(transform.position, mapCell.waypoints[i].worldPosition) < closest)
					{
						nearestWaypoint = mapCell.waypoints[i].worldPosition;
						closest = Vector3.Distance(transform.position, mapCell.waypoints[i].worldPosition);
					}
				}

				Debug.DrawLine(transform.position + Vector3.up * 3.0f, nearestWaypoint, Color.blue);
			}
			else
			{
				// (-1, -1) marks that the agent is outside every generated cell.
				currentCell = new Vector2Int(-1, -1);
			}
		}

		public Vector2Int currentCell;
		public Vector3 cellPoint;

		void FixedUpdate()
		{
		}

		Vector3 randomMovementVec
		{
			get
			{
				Vector3 randVec = Random.insideUnitSphere;
				randVec.y = 0;
				return randVec;
			}
		}

		private float currentMovementSpeed = 0;

		Vector3 stuckResolveDirection;

		MapGenerator.CityGenerator.Cell mapCell;

		void Move()
		{
			// While a tutorial popup is shown, all movement stops, including avoidance and stuck
			// resolution, and the timers do not advance.
			if (Singleton<Tutorial>.Exists && Singleton<TutorialPopups>.Instance.isVisible)
			{
				return;
			}

			// Avoidance decays toward zero at roughly deltaTime per frame and is kept horizontal.
			avoidanceVector = Vector3.Lerp(avoidanceVector, Vector3.zero, Time.deltaTime);
			avoidanceVector.y = 0;
			// obstacleAvoidanceDirection is updated here, but only avoidanceVector is applied to
			// the transform.
			UpdateObstacleAvoidance();
			transform.Translate(avoidanceVector * Time.deltaTime, Space.World);


			// While stuckResolveTime is positive, the agent walks along stuckResolveDirection with
			// random jitter and skips path following until the time runs out.
			if (isStuck)
			{
				transform.position = Vector3.MoveTowards(transform.position, transform.position + stuckResolveDirection * 2.0f * movementSpeed + randomMovementVec, Time.deltaTime * movementSpeed);

				// Velocity comes from the position change, so it includes both the avoidance
				// translation and the move. It is later used as the heading for obstacle rays.
				currentVelocity = (transform.position - oldPosition) / Time.deltaTime;
				currentVelocity.y = 0;
				oldPosition = transform.position;

				stuckResolveTime -= Time.deltaTime;

				return;
			}

			if (pathRequest == null)
			{
				targetPoint = transform.position + (transform.forward * 2.0f);

				currentMovementSpeed = Mathf.Lerp(currentMovementSpeed, 0, Time.deltaTime * 1);
				return;
			}

			if (!pathRequest.hasPath || !pathRequest.path.isValid)
			{
				if (!pathRequest.UpdatePath())
				{
					targetPoint = transform.position + (transform.forward * 2.0f);

					// The speed still rises toward full while no path exists, so the agent is at
					// speed when a path arrives.
					currentMovementSpeed = Mathf.Lerp(currentMovementSpeed, movementSpeed, Time.deltaTime * 1);
					return;
				}
			}
			else
			{
				currentMovementSpeed = Mathf.Lerp(currentMovementSpeed, movementSpeed, Time.deltaTime * 1);
			}


			Vector3 waypoint = pathRequest.currentWaypoint;

			transform.position = Vector3.MoveTowards(transform.position, waypoint, (movementSpeed * movementSpeedMultiplier) * Time.deltaTime);

			currentVelocity = (transform.position - oldPosition) / Time.deltaTime;
			currentVelocity.y = 0;
			oldPosition = transform.position;

			pathLength = pathRequest.pathLength;
			targetPoint = pathRequest.currentWaypoint;

			// The waypoint is consumed either on arrival or after the stuck timer reaches its
			// threshold, so a blocked agent skips ahead instead of waiting.
			if (Vector3.Distance(transform.position, pathRequest.currentWaypoint) <= waypointArriveDistance || stuckTimer >= stuckTimeThreshold)
			{
				stuckTimer = 0;

				if (!pathRequest.ConsumePath(transform.position, currentVelocity))
				{
					// When consuming fails, the cached target is reset so the next RequestPath
					// with a closeness threshold is not skipped.
					lastPathingTarget = new Vector3(0, 0, float.MaxValue);
				}
			}
		}
		private void OnCollisionStay(Collision data)
		{
		}
		IEnumerator CheckNextWaypointVisibility()
		{
			while (true)
			{
				// Runs ten times a second. When the view ahead is blocked, a new path is requested
				// toward the current request's destination (to_w, in world space).
				if (IsTargetVisible() && IsWaypointVisible())
				{
					if (goStraightToGoalWhenPossible)
					{
						// When a waypoint can be skipped, it is consumed. When there is none left,
						// a replan is requested.
						if (!pathRequest.ConsumePath())
						{
							RequestPath(targetPoint);
						}

						targetPoint = pathRequest.currentWaypoint;
					}
				}
				else
				{
					RequestPath(pathRequest.to_w);
				}

				yield return new WaitForSeconds(0.1f);
			}
		}

		public void SeeTargetPlayer(Transform target)
		{
		}

		private void UpdateObstacleAvoidance()
		{
			// Below a speed of 1, the side rays are skipped and the last avoidance direction is
			// kept.
			if (currentVelocity.magnitude < 1)
				return;

			RaycastHit hit;

			if (Physics.Raycast(new Ray(transform.position + Vector3.up * 0.5f, currentVelocity), out hit, obstacleAvoidanceDistance, 1 << LayerMask.NameToLayer("AIPathfindingAgent")))
			{
				// Player hits damp the sidestep instead of steering around, so enemies keep
				// pressing toward players.
				if (hit.collider.GetComponent<PlayerController>())
				{
					obstacleAvoidanceDirection *= 0.1f;
					return;
				}

				Vector3 dir = Vector3.Cross(Vector3.up, currentVelocity);
				dir.y = 0;

				Ray rayRight = new Ray(transform.position + Vector3.up * 0.1f, -dir);
				Ray rayLeft = new Ray(transform.position + Vector3.up * 0.1f, dir);

				// The right ray's distance is stored as leftMult and the left ray's as rightMult.
				// The sidestep picks the side with more free room, scaled by that distance.
				float leftMult = RaycastDistanceForObstacleAvoidance(rayRight, obstacleAvoidanceDistance * currentVelocity.magnitude);
				float rightMult = RaycastDistanceForObstacleAvoidance(rayLeft, obstacleAvoidanceDistance * currentVelocity.magnitude);

				if (rightMult > leftMult)
				{
					obstacleAvoidanceDirection = Vector3.Lerp(obstacleAvoidanceDirection, dir.normalized * rightMult, Time.deltaTime * 10);
				}
				else
				{
					obstacleAvoidanceDirection = Vector3.Lerp(obstacleAvoidanceDirection, dir.normalized * -leftMult, Time.deltaTime * 10);
				}
			}
			else
			{
				obstacleAvoidanceDirection = Vector3.Lerp(obstacleAvoidanceDirection, Vector3.zero, Time.deltaTime * 10);
			}
		}

		private float RaycastDistanceForObstacleAvoidance(Ray ray, float maxDistance)
		{
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, maxDistance, 1 << LayerMask.NameToLayer("AIPathfindingAgent")))
			{
				return hit.distance;
			}
			else
			{
				return maxDistance;
			}
		}

		public bool hasPath
		{
			get
			{
				return pathRequest.status == PathRequest.PathRequestStatus.Success;
			}
		}

		/// <summary>
		/// Gets the remaning path size (excluding current waypoint)
		/// </summary>
		/// <value>The size of the path.</value>
		public int pathSize
		{
			get
			{
				if (pathRequest == null)
				{
					return 0;
				}
				else if (pathRequest.path == null)
				{
					return 0;
				}
				else if (pathRequest.path.wayPoints == null)
				{
					return 0;
				}
				else
				{
					// Counts the waypoints from the current index to the end. For 10 waypoints at
					// index 3, this gives 7.
					return pathRequest.path.wayPoints.Count - pathRequest.path.waypointIndex;
				}
			}
		}

		public PathRequestResult RequestPath(Vector3 target, bool emergency = false, bool ignoreEmergencyThreshold = false, float engageRadius = -1f)
		{
			if (pathRequest == null)
			{
				throw new System.InvalidOperationException("Request cannot be null!");
			}

			pathRequest.gameObject = gameObject;

			// Requests made while the agent is disabled are refused without queuing.
			if (!pathRequest.active)
			{
				statusMessage = "Request not active";
				return PathRequestResult.RequestInactive;
			}

			// Avoids requeuing when the new target lies within the threshold of the last one. A
			// value of 0 or below always queues.
			if (engageRadius > 0)
			{
				if (Vector3.Distance(target, lastPathingTarget) < engageRadius)
				{
					return PathRequestResult.DestinationWithinRange;
				}
			}

			pathRequest.useTrailing = useTrailing;
			lastReplanTime = Time.time;

			lastPathingTarget = target;

			PathfindingService.RequestPath(transform.position, target, pathRequest);

			return PathRequestResult.RequestQueuedSuccess;
		}

		public void RequestPathForced(Vector3 target)
		{
			// Replaces the request object outright, so events hooked on the old pathRequest no
			// longer fire for this agent.
			pathRequest = new PathRequest(gameObject);
			pathRequest.status = PathRequest.PathRequestStatus.Idle;
			pathRequest.from = transform.position;
			pathRequest.to = target;
			lastReplanTime = Time.time;
			PathfindingService.RequestPath(transform.position, target, pathRequest);
		}

		void OnDrawGizmos()
		{
			// Called before the null check below, so drawing throws when pathRequest is null.
			pathRequest.DrawPath();

			Gizmos.color = Color.green;

			if (pathRequest != null && Application.isPlaying)
			{
				if (!pathRequest.isInPipeline && pathRequest.path != null)
				{
					Gizmos.DrawLine(new Vector3(transform.position.x, 0.5f, transform.position.z), new Vector3(pathRequest.currentWaypoint.x, 0.5f, pathRequest.currentWaypoint.z));

					Gizmos.color = Color.red;

					Gizmos.DrawLine(pathRequest.currentWaypoint + (Vector3.up * 0.5f), pathRequest.nextWaypoint + (Vector3.up * 0.5f));

					Gizmos.color = new Color(0, 1, 0, 1);

					Gizmos.color = Color.green;
					Gizmos.DrawCube(transform.position + Vector3.up * 3.0f, Vector3.one * 0.2f);
				}
				else
				{
					Gizmos.color = Color.red;
					Gizmos.DrawCube(transform.position + Vector3.up * 3.0f, Vector3.one * 0.2f);
				}
			}

			if (mapCell != null)
			{
				Gizmos.color = Color.black;
				Gizmos.DrawWireCube(new Vector3(mapCell.x * MapGenerator.CityGenerator.CELL_SIZE, 0.0f, mapCell.y * MapGenerator.CityGenerator.CELL_SIZE), Vector3.one * MapGenerator.CityGenerator.CELL_SIZE * 0.8f);
			}
		}

		public bool IsPointVisible(Vector3 worldPoint, float height = 0.015f, float maxDistance = 10.0f)
		{
			Vector3 target = worldPoint - transform.position;
			// Points at or beyond maxDistance are treated as not visible, so this also acts as a
			// range check.
			if (target.magnitude >= maxDistance)
			{
				return false;
			}

			target.y = 0.0f;
			// The ray starts one unit behind the agent at a fixed height, so obstacles touching
			// the agent are still hit.
			Ray ray = new Ray((new Vector3(transform.position.x, height, transform.position.z)) - target.normalized, target.normalized);

			// A cheap broad sphere test comes first. The point counts as hidden only if a thin ray
			// along the centre line is also blocked, so glancing contacts are ignored.
			if (Physics.SphereCast(ray, this.radius * 2, target.magnitude, (1 << LayerMask.NameToLayer("AIPathfindingBlock")) | (1 << LayerMask.NameToLayer("BuildingCollider"))))
			{
				if (Physics.Raycast(ray, target.magnitude, (1 << LayerMask.NameToLayer("AIPathfindingBlock")) | (1 << LayerMask.NameToLayer("BuildingCollider"))))
				{
					return false;
				}
			}

			return true;
		}

		private bool IsWaypointVisible()
		{
			return IsPointVisible(pathRequest.nextWaypoint, 0.015f, 10.0f);
		}

		private bool IsTargetVisible()
		{
			return IsPointVisible(pathRequest.currentWaypoint, 0.1f, detectionRadius);
		}
	}
}
