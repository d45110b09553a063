/*
 * Moves an enemy squad, or a single agent, to a solved point near a player and hands out attack
 * jobs once in range. OnStart casts the owner to EnemySquad, or to AIAgent when that fails, and
 * OnUpdate takes the matching branch. target must be set before OnStart, which reads its
 * PlayerController. Each frame a dead, disabled or inactive player triggers a random retarget, and
 * a missing or blocked targetPosition is re-solved. Path requests are throttled by
 * pathUpdateFrequency, and a direct path to the player is also requested once
 * timeSinceLastPathCast passes forcedPathTime.
 */
using UnityEngine;
using gardador.AI;
using gardador.Pathfinding;

[System.Serializable]
public class MoveToAttackPosition : AIJob
{
	public Transform target;
	[SerializeField] private PlayerController targetPlayer; 
	[SerializeField] private Vector3 targetPosition;
	private Vector3 deltaPosition;

	[SerializeField] private PathfindingAgent pathFinder;
	[SerializeField] private EnemySquad squad;
	[SerializeField] private AIAgent agent;
	/// <summary>
	/// Holds the earliest Time.time for the next throttled path request, not the time of the last
	/// one.
	/// </summary>
	[SerializeField] private float lastPathTime;

	[SerializeField] private float attackAngle;
	[SerializeField] public float attackAngleChangeSpeed;
	/// <summary>
	/// Stand-off distance for the first path: with the target at the origin and the owner at
	/// (10,0,0), OnStart requests (5,0,0).
	/// </summary>
	[SerializeField] public float attackThreshold = 5;
	
	[SerializeField] private float targetLoseTimer;
	[SerializeField] private float giveupTimer;
	public int lineWidth = 3;
	public float pathUpdateFrequency = 0.15f;

	[SerializeField] public float loseTargetTime = 10f;
	[SerializeField] private float forcedPathTime = 1f;
	[SerializeField] private float timeSinceLastPathCast;

	[SerializeField] private Vector3 lastPathcastedTargetPosition;

	private float stationaryThreshold = 1f;
	private float stationaryTimeThreshold = 5f;
	private float stationaryTime = 0;
	private Vector3 stationary_previousPosition = Vector3.zero;

	/// <summary>
	/// Adds up time while each frame moves less than stationaryThreshold from the previous frame's
	/// position, and returns true once that exceeds stationaryTimeThreshold, then starts over. The
	/// reference point moves on every call, so slow steady drift also counts.
	/// </summary>
	private bool CheckStationary() {
		if(Vector3.Distance(transform.position, stationary_previousPosition) < stationaryThreshold) {
			stationaryTime += Time.deltaTime;
			if(stationaryTime > stationaryTimeThreshold) {
				stationaryTime = 0;
				stationary_previousPosition = transform.position;
				return true;
			}
		} else {
			stationaryTime = 0;
		}
		stationary_previousPosition = transform.position;
		return false;
	}

    protected internal override void OnStart()
	{
		attackAngle = Random.Range(-180,180);
		name = "MoveToAttackPosition";
		if(null == pathFinder) {
			pathFinder = owner.GetComponent<PathfindingAgent>();
		}

		squad = owner as EnemySquad;
		
		if(null == squad) {
			agent = owner as AIAgent;
		}
		if(target != null) {
			pathFinder.RequestPath(target.position + (this.transform.position - target.position).normalized * attackThreshold);
		}
		targetPlayer = target.GetComponent<PlayerController>();
		lastPathcastedTargetPosition = transform.position;
		base.OnStart();
	}

	/// <summary>
	/// Tries one random horizontal direction from the target, scaled to range, and stores it in
	/// targetPosition only when both checks pass. On false the old point stays.
	/// </summary>
	bool TrySolveTargetPosition(float range){
		Vector3 tryPosition = target.position + new Vector3(Random.Range(-1f,1f),0,Random.Range(-1f,1f)).normalized * range;
		// Prevent acute angle relative to the player which causes spazzing
		Vector3 dirToTryPos = tryPosition - target.position;
		Vector3 dirToUs = this.transform.position - target.position;
		// A negative dot rejects points more than 90 degrees round from the owner's side: with the
		// owner east of the target, a point due west (dot -1) fails and one due north (dot 0)
		// passes.
		if(Vector3.Dot(dirToTryPos.normalized,dirToUs.normalized) < 0) {
			return false;
		}

		if(PathfindingService.IsWalkable(tryPosition)) {
			targetPosition = tryPosition;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Picks a player uniformly at random, possibly the one just dropped, so players must not be
	/// empty. The pick is checked again on the next frame.
	/// </summary>
	void ChangeTarget() {
		var players = Game.Instance.players;
		targetPlayer = players[Random.Range(0, players.Count)];
		target = targetPlayer.transform;
	}

    protected internal override void OnUpdate()
	{
		if(targetPlayer) {
			if((targetPlayer.health <= 0) || (targetPlayer.isDisabled) || (!targetPlayer.isActive)) {
				ChangeTarget();
				return;
			}
			if(agent != null && targetPlayer.isImmortal) {
				giveupTimer += Time.deltaTime;
			}
			if(giveupTimer > 2f) {
				giveupTimer = 0;
			}
		}

		if(null != squad) {
			if(squad.members.Count <= 0) {
				return;
			}
			if(!squad.isReady) {
				return;
			}
			// The first member's radii stand for the whole squad. The new point lies 10 to 90
			// percent of engageRadius from the player, e.g. 1 to 9 units for a radius of 10.
			if(!hasTargetPoint || !IsTargetVisibleFromPoint(targetPosition, squad.members[0].engageRadius)) {
				hasTargetPoint = TrySolveTargetPosition(squad.members[0].engageRadius * Random.Range(0.1f,0.9f));
			}
			squad.lineWidth = lineWidth;
			squad.movementSpeed = squad.walkSpeed * 0.85f;

			Vector3 dirEnemyToPlayer = target.position - transform.position;
			if(dirEnemyToPlayer.sqrMagnitude > 0) {
				// Turns the squad so its forward axis is perpendicular to the player direction: a
				// player due north (+z) gives forward +x. At 60 fps the lerp closes about a sixth
				// of the gap per frame.
				transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(Vector3.Cross(Vector3.up,dirEnemyToPlayer), Vector3.up), Time.deltaTime * 10f);
			}
			float distToTarget = Vector3.Distance(transform.position, targetPosition);
			if(Time.time > lastPathTime) {
				lastPathTime = Time.time + pathUpdateFrequency;
				pathFinder.RequestPath(targetPosition);
			}

			// Distance here is to the solved point, not the player. The timer is not cleared on
			// coming back into range, so separate spells outside detectRadius add up toward
			// failure.
			if(distToTarget > squad.members[0].detectRadius ) {
				targetLoseTimer += Time.deltaTime;
				if(targetLoseTimer > loseTargetTime) {
					targetLoseTimer = 0;
					status = AIJobStatus.Failure;
				}
			} else {
				if (distToTarget <= squad.members[0].engageRadius) {
					for(var i = 0; i < squad.members.Count; ++i) {
						switch(squad.members[i].combatType) {
							case AIAgent.CombatType.Melee: {
								squad.members[i].HasActiveJob(typeof(MeleeAttack));
							} break;
							case AIAgent.CombatType.Suicidal: {
								// Only suicidal members are handed a job here, and only when they
								// have no active SuicideAttack, so one is not stacked every frame.
								if(!squad.members[i].HasActiveJob(typeof(SuicideAttack))) {
									var suicideAttack = new SuicideAttack {
										attackTarget = target
									};
									squad.members[i].AssignJob(suicideAttack);
								}
							} break;
							case AIAgent.CombatType.Ranged: {
								squad.members[i].HasActiveJob(typeof(GunAttack));
							} break;
						}
					}
				}
			}
		}
		else if (null != agent) {
			if((agent.squad == null) || !agent.squad.isReady) {
				return;
			}
			
			// Also re-solves when the owner is closer than about 0.71 times engageRadius, because
			// the squared test compares against half of engageRadius squared. New points lie 50 to
			// 100 percent of the radius away.
			if(!hasTargetPoint || !IsTargetVisibleFromPoint(targetPosition, agent.engageRadius) || (transform.position - target.position).sqrMagnitude < agent.engageRadius*agent.engageRadius*0.5f) {
				hasTargetPoint = TrySolveTargetPosition(agent.engageRadius * Random.Range(0.5f,1f));
			}
			if(Vector3.Distance(targetPlayer.position, agent.transform.position) < agent.engageRadius * 0.75f) {
				// Inside 75 percent of the radius, the point is pulled toward the spot exactly
				// engageRadius from the target on the owner's side: radius 10, target at the
				// origin and owner at (6,0,0) give (10,0,0).
				targetPosition = Vector3.Lerp(targetPosition, target.position + (transform.position - target.position).normalized * agent.engageRadius, Time.deltaTime * 10.0f);
			}

			hasTargetAtSight = true;

			if(hasTargetAtSight) {
				switch(agent.combatType) {
					case AIAgent.CombatType.Suicidal: {
						var suicideAttack = new SuicideAttack {
							attackTarget = target,
							explodeDistance = 3f
						};
						
						agent.AssignJob(suicideAttack);
					} break;
					case AIAgent.CombatType.Melee: {
						agent.HasActiveJob(typeof(MeleeAttack));
					} break;
					case AIAgent.CombatType.Ranged: {
						agent.HasActiveJob(typeof(GunAttack));
					} break;
				}
			} else {
				giveupTimer += Time.deltaTime;
			}
			giveupTimer = Mathf.Clamp(giveupTimer - Time.deltaTime * 0.25f, 0, 1000);

			// Facing is set here only while neither GunAttack nor MovementSteering is active,
			// leaving those jobs in charge of rotation.
			if(!agent.HasActiveJob(typeof(GunAttack)) && !agent.HasActiveJob(typeof(MovementSteering))) {
				if(hasTargetAtSight) {
					agent.SetLookDirection(target.position - transform.position, 0.5f);
				} else if(Time.deltaTime > 0) {
					// deltaPosition is the owner position saved at the end of the previous
					// OnUpdate, so this is last frame's displacement per second. The deltaTime
					// check avoids dividing by zero.
					Vector3 computedVelocity = (transform.position - deltaPosition) / Time.deltaTime;
					agent.SetLookDirection(computedVelocity,0.5f);
				}
			}
			if(!hasTargetAtSight) {
				if(targetLoseTimer > loseTargetTime) {
					pathFinder.RequestPath(agent.squad.primaryTarget.transform.position);
					lastPathTime = Time.time + pathUpdateFrequency;
					targetLoseTimer = 0;
				}
			}

			if(Time.time > lastPathTime) {
				lastPathTime = Time.time + pathUpdateFrequency;
				var result = pathFinder.RequestPath(targetPosition);
				if(result == PathfindingAgent.PathRequestResult.RequestQueuedSuccess) {
					lastPathcastedTargetPosition = targetPosition;
					var now = System.DateTime.Now;
					debugStatus = "Last path request at " + now.Hour + ":" + now.Minute.ToString("00") + "." + now.Second.ToString();
				}

				timeSinceLastPathCast = 0;
			}
		} else {
			debugStatus = "Squad & Agent == NULL";
		}
		// The squad branch never resets this counter, so for a squad the direct path to the player
		// is requested every forcedPathTime seconds.
		timeSinceLastPathCast += Time.deltaTime;
		if(timeSinceLastPathCast > forcedPathTime) {
			timeSinceLastPathCast = 0;
			pathFinder.RequestPath(targetPlayer.transform.position);
		}
		base.OnUpdate();
		deltaPosition = this.transform.position;
	}

	protected override void OnFailed()
	{
		squad.lineWidth = 3;
		base.OnFailed();
	}

	protected override void OnSuccess()
	{
		base.OnSuccess();
	}

	/// <summary>
	/// Casts a flattened ray from half a unit above the owner and returns true only when the first
	/// collider hit sits on the target's own transform. A negative maxDist means the full distance
	/// to the target. Single agents cast against LOSMask, squads against the default raycast
	/// layers.
	/// </summary>
	bool IsTargetVisible(float maxDist = -1){
		Vector3 toTarget = target.position - transform.position;
		toTarget.y = 0;

		if(maxDist < 0) {
			maxDist = toTarget.magnitude;
		} else {
			// Beyond maxDist the answer is false with no raycast: maxDist 10 and a target 12 away
			// compare 100 against 144.
			if(maxDist * maxDist < toTarget.sqrMagnitude) {
				return false;
			}
		}

		RaycastHit hit;
		if(null != agent) {
			if(Physics.Raycast(transform.position + Vector3.up * 0.5f, toTarget, out hit, maxDist, (int)agent.LOSMask))
			{
				return (target == hit.collider.transform) ? true : false;
			}
		} else {
			if(Physics.Raycast(transform.position + Vector3.up * 0.5f, toTarget, out hit, maxDist))
			{
				return
					(target == hit.collider.transform) ? true : false;;
			}
		}
		return false;	
	}

	bool IsTargetVisibleFromPoint(Vector3 point, float maxDist = -1){
		Vector3 toTarget = target.position - point;
		toTarget.y = 0;

		if(maxDist < 0) {
			maxDist = toTarget.magnitude;
		} else {
			if(maxDist * maxDist < toTarget.sqrMagnitude) {
				return false;
			}
		}

		RaycastHit hit;
		if(null != agent) {
			if(Physics.Raycast(point + Vector3.up * 0.5f, toTarget, out hit, maxDist, (int)agent.LOSMask))
			{
				return (target == hit.collider.transform) ? true : false;
			}
		} else {
			if(Physics.Raycast(point + Vector3.up * 0.5f, toTarget, out hit, maxDist))
			{
				return
					(target == hit.collider.transform) ? true : false;;
			}
		}
		return false;	
	}

	private bool hasTargetPoint;
	private bool hasTargetAtSight;
}
