using UnityEngine;
using gardador.AI;
using gardador.Pathfinding;

/// <summary>
/// Miniboss job that alternates between attacking a chosen player from range and, when attacks are
/// not allowed, evading around its dome to heal and throwing shock novas at players inside
/// shocknovaRange.
/// </summary>
public class GrenadierMinibossAI : AIJob
{
	private MinibossGrenadier agent;
	private PathfindingAgent pathFinder;
	private Miniboss miniboss;
	private PlayerController currentTarget;
	private AIJobStatus attackState;
	private bool needsEvadePoint;
	private bool needsAttackPoint;
	private bool isEscaping;
	private Vector3 evadePoint;
	private Vector3 attackPoint;
	private int fovLayer;
	private float distanceToTarget;
	private Vector3 oldPosition;

	protected internal override void OnStart()
	{
		agent = transform.GetComponent<MinibossGrenadier>();
		pathFinder = transform.GetComponent<PathfindingAgent>();
		miniboss = transform.GetComponent<Miniboss>();
		base.OnStart();
		// initial request to start off in the player's general vicinity, so that the miniboss has a chance to see them first
		pathFinder.RequestPath(Game.Instance.AveragePlayerPosition());
		agent.currentMovementSpeed = agent.runSpeed;
		// Only these two layers block sight, so players and other colliders never break line of
		// sight.
		fovLayer = (1 << LayerMask.NameToLayer("AIPathfindingBlock")) | (1 << LayerMask.NameToLayer("BuildingCollider"));
		// Any status other than Running sends the first update into the target-picking branch.
		attackState = AIJobStatus.Success; // start up by picking a target if there are any around
		needsAttackPoint = true; // force initial attack point
		miniboss.CreateDome(); // the grenadier always has a dome
	}

	// pick a point for attack around the target
	private bool PickAttackPoint()
	{
		// With no target there is nothing to place a point around, so callers never request a
		// path.
		if (null == currentTarget)
			return false;

		// Keeps the current point until an update sets needsAttackPoint again, so the path is not
		// re-requested every frame.
		if (!needsAttackPoint)
			return true;

		// The point lies 0.8 * engageRadius from the target in a random flat direction, e.g. 8
		// units for a radius of 10, just inside attack range. If both random values are zero the
		// normalized offset is zero and the point is the target's own position.
		var point = currentTarget.transform.position + new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)).normalized * agent.engageRadius * 0.8f;
		// A non-walkable point leaves needsAttackPoint set, so the next call tries a new random
		// direction.
		if (PathfindingService.IsWalkable(point))
		{
			attackPoint = point;
			needsAttackPoint = false;
			return true;
		}
		else
			return false;
	}

	protected internal override void OnUpdate()
	{
		UpdateTurning();
		// Running means an attack was started earlier; any other status means the miniboss may
		// pick a new target, evade or heal.
		if(AIJobStatus.Running != attackState)
		{
			isEscaping = false;
			if(agent.allowAttack)
			{
				// grenadier always runs
				agent.currentMovementSpeed = agent.runSpeed;
				// try to pick a target
				PickTarget();
				if(null != currentTarget)
				{
					// if we have a target, try to pick an attack point
					if(PickAttackPoint())
					{
						// stop healing when you have a target
						miniboss.StopHealing();
						// request a path to the attack point
						pathFinder.RequestPath(attackPoint, emergency: false, ignoreEmergencyThreshold: false, engageRadius: 3.0f);
					}

					// Uses the target picked this frame, even when no attack point could be found
					// for it.
					distanceToTarget = Vector3.Distance(transform.position, currentTarget.transform.position);
					if(distanceToTarget <= agent.engageRadius)
					{
						// if we are on target, stop the agent
						agent.currentMovementSpeed = 0.0f;
						// and fire away!
						attackState = agent.AttackPrimary(currentTarget.transform);
					}
					else
					{
						// otherwise, we need an attack point, and we're supposed to move there
						needsAttackPoint = true;
						agent.currentMovementSpeed = agent.runSpeed;
					}
				}
			}
			else
			{
				// Every active player inside shocknovaRange adds 0.25, so four or more such
				// players make the nova certain on each update they stay close.
				if(agent.allowSecondaryAttack)
				{
					// count up the amount of players who could get hit by the shocknova and calculate an accumulative probability for an attack
					float shocknovaChance = 0.0f;
					for(int i = 0; i < Game.Instance.players.Count; i++)
					{
						if(Game.Instance.players[i].isActive)
						{
							if((transform.position - Game.Instance.players[i].transform.position).sqrMagnitude < agent.shocknovaRange * agent.shocknovaRange)
							{
								// Being close to any player also forces an evade point, whether or
								// not the nova fires.
								shocknovaChance += 0.25f;
								needsEvadePoint = true; // but also set that we need to move :'D that would be silly if they hit us, no?
							}
						}
					}
					// randomly pick whether to fire or not
					if(Random.value <= shocknovaChance)
						agent.AttackSecondary(transform); // fire the nova!

					// .. better hope we had a target one way or another, otherwise we are going to be jogging aimlessly :)
				}
				// An evade point is only set once TryPickEvadePoint succeeds, so a failed try
				// repeats on the next update.
				if(needsEvadePoint)
				{
					// if we were instructed to evade, we need to pick a position where we are going to do so
					debugStatus = "Searching evade point";
					if(TryPickEvadePoint())
					{
						pathFinder.RequestPath(evadePoint);
						agent.currentMovementSpeed = agent.runSpeed;
						needsEvadePoint = false;
						miniboss.StopHealing();
					}
				}
				else
				{
					// Healing starts only within 1 unit of the evade point; once HealSelf returns
					// false a new evade point is requested.
					debugStatus = "Evading";
					// otherwise we've just been instructed to evade, if we don't have a target we're going to seek healing as we move :)
					if (Vector3.Distance(transform.position, evadePoint) < 1.0f)
					{
						// try to heal, if the miniboss decides it can't heal anymore, quit the loop
						if (miniboss.HealSelf(deltaTime))
						{
							// freeze position when healing
							agent.currentMovementSpeed = 0;
						}
						else
						{
							// all healed up, move on
							needsEvadePoint = true;
							agent.currentMovementSpeed = agent.runSpeed;
							miniboss.StopHealing();
						}
					}
					else
					{
						agent.currentMovementSpeed = agent.runSpeed;
					}
				}
			}
		}
		else
		{
			debugStatus = "Attacking";
			// attempt to keep the same distance from the target when we're helping a custom script force an attack
			distanceToTarget = Vector3.Distance(transform.position, currentTarget.transform.position);
			// Reaching the retreat point ends the escape, so the close-range check can trigger
			// another one.
			if(isEscaping && Vector3.Distance(transform.position, attackPoint) < 1.0f)
				isEscaping = false;
			// Too far sets needsAttackPoint, which the branch after AttackPrimary turns into a new
			// path while the attack keeps running.
			if(distanceToTarget > agent.engageRadius)
			{
				// we're too far from our target, attempt to move closer
				needsAttackPoint = true;
				agent.currentMovementSpeed = agent.runSpeed;
			}
			else if(distanceToTarget < agent.engageRadius * 0.5f && !isEscaping)
			{
				// we are too close to our target, move away
				isEscaping = true;
				// find escape point: a new one, away from where the target is now
				needsAttackPoint = true;
				if(PickAttackPoint())
					pathFinder.RequestPath(attackPoint); // let them know we need to retreat there
			}
			else
			{
				// Between half and the full engage radius the miniboss stands still unless it is
				// still retreating.
				agent.currentMovementSpeed = isEscaping ? agent.runSpeed : 0.0f;
			}
			// fire away
			attackState = agent.AttackPrimary(currentTarget.transform);
			// detect when our scripted attack has failed -- we need to evade away
			if(AIJobStatus.Running != attackState)
			{
				// Once the attack stops running, the next update goes back to the non-attacking
				// branch with both an evade point and an attack point forced.
				agent.currentMovementSpeed = agent.runSpeed;
				needsEvadePoint = true;
				needsAttackPoint = true;
			}
			// if we have run out of our attack point while we still have attack commands, pick a new one and move there
			else if(needsAttackPoint && PickAttackPoint())
			{
				needsAttackPoint = false;
				pathFinder.RequestPath(attackPoint, emergency: false, ignoreEmergencyThreshold: false, engageRadius: 2.0f);
			}
		}
		// Runs after the state logic so the no-target override below has the final say on speed
		// for this frame.
		base.OnUpdate();
		// ensure that running speed is maintained when we don't have a target
		if (null == currentTarget)
			agent.currentMovementSpeed = agent.runSpeed;
	}

	/// <summary>
	/// Picks a walkable point between 0.5 and 1.0 times evadeDistance from the dome, or from the
	/// average player position when there is no dome. A point that fails the sight test is still
	/// taken one time in four, so evading does not stall when every point is exposed.
	/// </summary>
	private bool TryPickEvadePoint()
	{
		// try to pick a location that (hopefully) doesn't have a player
		if(miniboss.dome)
		{
			var point = miniboss.dome.transform.position + new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)).normalized * Random.Range(0.5f, 1.0f) * miniboss.evadeDistance;
			if(PathfindingService.IsWalkable(point))
			{
				if(!IsTargetVisibleFromPoint(point) || Random.value > 0.75f)
				{
					evadePoint = point;
					return true;
				}
			}
		}
		else
		{
			var point = Game.Instance.AveragePlayerPosition() + new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)).normalized * Random.Range(0.5f, 1.0f) * miniboss.evadeDistance;
			if(PathfindingService.IsWalkable(point))
			{
				if(!IsTargetVisibleFromPoint(point) || Random.value > 0.75f)
				{
					evadePoint = point;
					return true;
				}
			}
		}
		return false;
	}

	// attempts to pick a target for the grenadier
	private bool PickTarget()
	{
		// Returns true only if some player outweighs the current target.
		bool pickedDifferentPlayer = false;
		var newTarget = (null != currentTarget && currentTarget.isActive) ? currentTarget : null;
		// Seeding with the current target's weight means a player must score strictly higher to
		// take over, so ties keep the current target. -1 lets any player win when there is no
		// active target.
		float best = (null == newTarget) ? -1 : CalculateTargetWeight(newTarget);
		for(int i = 0; i < Game.Instance.players.Count; i++)
		{
			if(Game.Instance.players[i].isActive)
			{
				float w = CalculateTargetWeight(Game.Instance.players[i]);
				if(w > best)
				{
					best = w;
					newTarget = Game.Instance.players[i];
					pickedDifferentPlayer = true;
				}
			}
		}
		currentTarget = newTarget;
		return pickedDifferentPlayer;
	}

	private float CalculateTargetWeight(PlayerController tgt)
	{
		// The distance part goes linearly from engageRadius * distanceThreatWeight at zero
		// distance to 0 at engageRadius and beyond. For example, radius 10, distance 4 and
		// distanceThreatWeight 1 give (1 - 0.4) * 10 = 6, added to aiThreatValue * threatWeight.
		var w = ((1.0f - Mathf.Clamp01((tgt.transform.position - transform.position).magnitude / agent.engageRadius)) * agent.engageRadius * tgt.distanceThreatWeight) +
				(tgt.aiThreatValue * tgt.threatWeight);
		return w;
	}

	private bool IsTargetVisibleFromPoint(Vector3 p)
	{
		if (null == currentTarget)
			return false;
		var dir = currentTarget.transform.position - p;
		dir.y = 0;
		// The ray starts at p; the target is visible when no blocking layer is hit.
		return !Physics.Raycast(p + Vector3.up * 0.5f, dir, dir.magnitude, fovLayer);
	}

	// when this happens, the grenadier might face the opposite direction to his target,
	// so this method is here to handle that malfunction :)
	void UpdateTurning()
	{
		if(attackState == AIJobStatus.Running)
		{
			// while we are attacking, face the target
			agent.SetLookDirection(currentTarget.transform.position - transform.position, 0.8f);
			// Stored while attacking as well, so movement-based facing has a fresh reference when
			// the attack ends.
			oldPosition = transform.position;
		}
		else
		{
			Vector3 lookDir;
			switch(agent.combatType)
			{
				// Melee agents leave facing unchanged here.
				case AIAgent.CombatType.Melee:
					break;
				case AIAgent.CombatType.Ranged:
				{
					if(currentTarget)
					{
						lookDir = currentTarget.transform.position - transform.position;
						// Beyond engage radius the agent faces along its travel; within it, it
						// faces the target.
						if(lookDir.sqrMagnitude > (agent.engageRadius * agent.engageRadius))
						{
							lookDir = transform.position - oldPosition;
							if(lookDir.sqrMagnitude > 0.0f)
								agent.SetLookDirection(lookDir, 0.81f);
						}
						else
						{
							agent.SetLookDirection(currentTarget.transform.position - transform.position, 0.8f);
						}
					}
					else
					{
						lookDir = transform.position - oldPosition;
						// Without a target, movement below a squared distance of 0.1 since the
						// last update does not turn the agent.
						if(lookDir.sqrMagnitude > 0.1f)
							agent.SetLookDirection(lookDir, 0.81f);
					}
				}
				break;
				default:
					lookDir = transform.position - oldPosition;
					if(lookDir.sqrMagnitude > 0.0f)
						agent.SetLookDirection(lookDir, 0.81f);
					break;
			}
		}
		oldPosition = transform.position;
	}
}
