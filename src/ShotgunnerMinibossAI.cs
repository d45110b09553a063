/*
 * Drives a miniboss that alternates between attacking a player and retreating to heal. OnStart
 * creates the miniboss dome and heads for the average player position. In the default case, while
 * the agent's allowAttack flag is set, it re-picks the best-weighted player and paths to it. It
 * starts AttackPrimary once within engageRadius with a clear shot. While the flag is clear, it
 * looks for an evade point, walks there and heals. The Running case keeps attacking and slows near
 * the target until the attack ends.
 */
using UnityEngine;
using gardador.AI;
using gardador.Pathfinding;

public class ShotgunnerMinibossAI : AIJob
{
    private ShooterAI agent;
    private PathfindingAgent pathFinder;
    private Miniboss miniboss;
    private PlayerController currentTarget;
    /// <summary>
    /// Last result of AttackPrimary. The Running case keeps attacking; any other value runs the
    /// default case.
    /// </summary>
    AIJobStatus attackState;

    /// <summary>
    /// Set after a successful attack and only read while allowAttack is false, where it starts the
    /// search for a retreat point.
    /// </summary>
    bool needsEvadePoint;
    Vector3 evadePoint;
    int fovLayer;

    Vector3 oldPosition;

    protected internal override void OnStart()
    {
        agent = transform.GetComponent<ShooterAI>();
        pathFinder = transform.GetComponent<PathfindingAgent>();
        miniboss = transform.GetComponent<Miniboss>();
        base.OnStart();
        pathFinder.RequestPath(Game.Instance.AveragePlayerPosition());
        agent.currentMovementSpeed = 1f;
        fovLayer = (1 << LayerMask.NameToLayer("AIPathfindingBlock")) | (1 << LayerMask.NameToLayer("BuildingCollider"));
        attackState = AIJobStatus.Success;
        // The dome is created once here, and TryPickEvadePoint centres retreat points on it while
        // it exists.
        miniboss.CreateDome();
    }

    protected internal override void OnUpdate ()
    {
        UpdateTurning();

        switch(attackState)
        {
        default:
            {
                if(agent.allowAttack) {
                    agent.currentMovementSpeed = agent.runSpeed;
                    needsEvadePoint = false;
                    PickTarget();
                    if(currentTarget != null){
                        miniboss.StopHealing();
                        // While attacks are allowed, a path to the target is requested every frame
                        // with no throttle.
                        pathFinder.RequestPath(currentTarget.transform.position, false,false,3.0f);
                        if(Vector3.Distance(transform.position, currentTarget.transform.position) < agent.engageRadius && agent.hasClearShot(currentTarget.transform)) {
                            attackState = agent.AttackPrimary(currentTarget.transform);         
                        }
                    }
                } else {
                    if(needsEvadePoint) {
                        debugStatus = "Searching evade point";
                        // On a failed pick needsEvadePoint stays set, so the search repeats next
                        // frame.
                        if(TryPickEvadePoint()) {
                            pathFinder.RequestPath(evadePoint);
                            agent.currentMovementSpeed = agent.runSpeed;
                            needsEvadePoint = false;
                            miniboss.StopHealing();
                        }
                    }
                    else {
                        debugStatus = "Evading";
                        if(Vector3.Distance(transform.position, evadePoint) < 1f)
                        {
                            // Heals only while standing within 1 unit of the evade point; a false
                            // return resumes walking, toward a new evade point.
                            if(miniboss.HealSelf(deltaTime)) {
                                agent.currentMovementSpeed = 0;
                            } else {
                                agent.currentMovementSpeed = agent.walkSpeed;
                                miniboss.StopHealing();
                                // If no new point is found the old one is kept, so while the boss
                                // stays within 1 unit of it HealSelf is called again next frame.
                                if(TryPickEvadePoint()) {
                                    pathFinder.RequestPath(evadePoint);
                                    miniboss.StopHealing();
                                }
                            }
                        } else {
                            // Outside 1 unit, the path to the evade point is re-requested every
                            // frame.
                            pathFinder.RequestPath(evadePoint, false, false, 1f);
                        }
                    }
                }
            }
            break;
        case AIJobStatus.Running:
            {
                pathFinder.RequestPath(currentTarget.transform.position, false, false, agent.engageRadius);
                debugStatus = "Attacking";
                float toTargetDist = Vector3.Distance(transform.position, currentTarget.transform.position);
                // Inside 85 percent of engageRadius the speed drops by 2 per second, e.g. from a
                // runSpeed of 6 to 0 in 3 seconds. Farther out it runs.
                if(toTargetDist < agent.engageRadius * 0.85f) {
                    agent.currentMovementSpeed = Mathf.MoveTowards(agent.currentMovementSpeed, 0.0f,Time.deltaTime*2);
                }
                else if(toTargetDist > agent.engageRadius){
                    agent.currentMovementSpeed = agent.runSpeed;
                }
                else {
                    agent.currentMovementSpeed = agent.runSpeed;
                }
                attackState = agent.AttackPrimary(currentTarget.transform);
                // Success ends the attack and flags a retreat. Failure returns to the default case
                // without one.
                if(attackState == AIJobStatus.Success) {
                    agent.currentMovementSpeed = agent.runSpeed;
                    needsEvadePoint = true;            
                }
            }
            break;
        }

        base.OnUpdate();
        // Without a target the boss keeps running speed, whatever the cases set.
        if(null == currentTarget) {
            agent.currentMovementSpeed = agent.runSpeed;
        }
    }

    /// <summary>
    /// Candidates lie 50 to 100 percent of evadeDistance from the dome, or from the average player
    /// position when there is no dome; that is 4 to 8 units for a distance of 8. A candidate is
    /// kept when hidden from the target, or anyway on a 25 percent roll.
    /// </summary>
    bool TryPickEvadePoint()
    {
        if(miniboss.dome) {
            var tryPoint = (miniboss.dome.transform.position
                + new Vector3(Random.Range(-1f,1f),0,Random.Range(-1f,1f)).normalized * Random.Range(0.5f, 1f) * miniboss.evadeDistance);
            if(PathfindingService.IsWalkable(tryPoint)) {
                if(!IsTargetVisibleFromPoint(tryPoint) || Random.value > 0.75f) {
                    evadePoint = tryPoint;
                    return true;
                }
            }
        } else {
            var tryPoint = (Game.Instance.AveragePlayerPosition()
                + new Vector3(Random.Range(-1f,1f),0,Random.Range(-1f,1f)).normalized * Random.Range(0.5f, 1f) * miniboss.evadeDistance);
            if(PathfindingService.IsWalkable(tryPoint)) {
                if(!IsTargetVisibleFromPoint(tryPoint) || Random.value > 0.75f) {
                    evadePoint = tryPoint;
                    return true;
                }
            }
        }

        return false;
    }

    bool PickTarget()
	{
		bool changed = false;
        // An inactive current target is dropped before comparison, so currentTarget becomes null
        // when no player is active. Ties still keep the current one.
        PlayerController targetCandidate = (null != currentTarget && currentTarget.isActive) ? currentTarget : null;
		float highestWeight = (null == targetCandidate) ? -1f : CalculateTargetWeight(targetCandidate);
		
		for (int i=0; i<Game.Instance.players.Count; ++i) {
			if (!Game.Instance.players[i].isActive) continue;
			 
			var calculatedWeight = CalculateTargetWeight(Game.Instance.players[i]);

			if(calculatedWeight > highestWeight) {
				highestWeight = calculatedWeight;
				targetCandidate = 	Game.Instance.players[i];
				changed = true;
			}
		}
        currentTarget = targetCandidate;

        return changed;
	}

    float CalculateTargetWeight(PlayerController tgt)
	{
		// engageRadius 8 and a player 2 away give a closeness of (1-0.25)*8 = 6 before the
		// player's threat terms are added.
		float distWeight = (1-Mathf.Clamp01((tgt.transform.position - transform.position).magnitude/agent.engageRadius)) * agent.engageRadius;
		return distWeight * tgt.distanceThreatWeight + tgt.aiThreatValue * tgt.threatWeight;
	}

    bool IsTargetVisibleFromPoint(Vector3 p) {
        if(null == currentTarget) return false;
        var dirToTarget = currentTarget.transform.position - p;
        dirToTarget.y = 0;
        // The ray is flattened and as long as the horizontal distance, so only fovLayer geometry
        // between the point and the target hides it.
        return !Physics.Raycast(p + Vector3.up * 0.5f, dirToTarget, dirToTarget.magnitude, fovLayer);
    }

    
	/// <summary>
	/// Ranged types face their movement while the target is beyond engageRadius and face the target
	/// inside it: radius 5 and a target 7 away compare 49 with 25, so movement wins.
	/// </summary>
	void UpdateTurning()
    {
        if(attackState == AIJobStatus.Running) {
            agent.SetLookDirection(currentTarget.transform.position - transform.position, 0.8f);
            oldPosition = transform.position;
            return;
        }

		switch(agent.combatType) {
			case AIAgent.CombatType.Melee:
			case AIAgent.CombatType.Suicidal: {
				Vector3 dirToTarget = transform.position - oldPosition;
				if(dirToTarget.sqrMagnitude > 0) {
					agent.SetLookDirection(dirToTarget, 0.81f);
				}
            } break;
			case AIAgent.CombatType.Ranged: {
                if(currentTarget) {
                    var toTarget = currentTarget.transform.position - transform.position;
                    if(toTarget.sqrMagnitude > agent.engageRadius * agent.engageRadius) {
			            Vector3 dirToTarget = transform.position - oldPosition;
			            if(dirToTarget.sqrMagnitude > 0) {
			            	agent.SetLookDirection(dirToTarget, 0.81f);
			            }
                    } else {
                        agent.SetLookDirection(currentTarget.transform.position - transform.position, 0.8f);
                    }
                }
                else {
                    Vector3 dirToTarget = transform.position - oldPosition;
                    if(dirToTarget.sqrMagnitude > 0) {
                        agent.SetLookDirection(dirToTarget, 0.81f);
                    }
                }
            } break;
        }
        oldPosition = transform.position;
    }
}
