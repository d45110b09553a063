/*
 * Runs an enemy's attack loop: each frame it updates facing, re-weighs players through PickTarget
 * and counts down the attack cooldown, then acts on attackState. The default case travels to a
 * walkable point near the target from which the target is visible. It starts AttackPrimary once
 * within engageRadius and off cooldown. While the attack reports Running the agent stands still
 * and keeps attacking; any other result resumes running toward a fresh point.
 */
using UnityEngine;
using gardador.AI;
using gardador.Pathfinding;

public class RangedAI : AIJob
{
    private ShooterAI agent;
    private PathfindingAgent pathFinder;
    private PlayerController currentTarget;
    /// <summary>
    /// Last result of AttackPrimary. It starts as Success, and Success and Failure both fall into
    /// the default case.
    /// </summary>
    AIJobStatus attackState;

    bool needsEvadePoint;
    bool needsAttackPoint;
    /// <summary>
    /// Also holds the attack point picked by TryPickTargetPoint, which is what the default case
    /// paths to.
    /// </summary>
    Vector3 evadePoint;
    int fovLayer;

    /// <summary>
    /// Seconds left before another attack may start. It is set to 5 after a failed attack and
    /// counted down each frame.
    /// </summary>
    float dontAttemptAttack = 0;

    Vector3 oldPosition;

    protected internal override void OnStart()
    {
        agent = transform.GetComponent<ShooterAI>();
        pathFinder = transform.GetComponent<PathfindingAgent>();
        base.OnStart();
        pathFinder.RequestPath(Game.Instance.AveragePlayerPosition());
        agent.currentMovementSpeed = 1f;
        fovLayer = (1 << LayerMask.NameToLayer("AIPathfindingBlock")) | (1 << LayerMask.NameToLayer("BuildingCollider"));
        attackState = AIJobStatus.Success;
        agent.currentMovementSpeed = agent.runSpeed;
        needsAttackPoint = true;
    }

    protected internal override void OnUpdate ()
    {
        UpdateTurning();
        PickTarget();
        dontAttemptAttack = Mathf.Max(0, dontAttemptAttack - deltaTime);

        switch(attackState)
        {
            default:
            {
                if(needsAttackPoint)
                {
                    if(TryPickTargetPoint()) {
                        pathFinder.RequestPath(evadePoint, false, false, 2.0f);
                        needsAttackPoint = false;
                    }
                }
                else if(currentTarget != null)
                {
                    float distToTarget = Vector3.Distance(transform.position, currentTarget.transform.position);
                    if(distToTarget < agent.engageRadius && dontAttemptAttack <= 0) {
                        attackState = agent.AttackPrimary(currentTarget.transform);    
                        agent.currentMovementSpeed = 0;
                        if (attackState == AIJobStatus.Failure) {
                            agent.currentMovementSpeed = agent.runSpeed;
                            pathFinder.RequestPath(evadePoint, false, false, 2.0f);
                            dontAttemptAttack = 5f;
                        }
                    }
                    else {
                        agent.currentMovementSpeed = agent.runSpeed;                
                        // A new point is requested on arriving within 2 units of the current one,
                        // or when the target is out of range.
                        if(Vector3.Distance(transform.position, evadePoint) < 2.0f || distToTarget > agent.engageRadius) {
                            needsAttackPoint = true;    
                        }
                    }
                }
                else
                {
                    needsAttackPoint = true;
                }
            } break;
            case AIJobStatus.Running:
            {
                agent.currentMovementSpeed = 0;
                // currentTarget is non-null here: entering Running needs a target, and PickTarget
                // never replaces a target with null.
                attackState = agent.AttackPrimary(currentTarget.transform);
                if(attackState != AIJobStatus.Running) {
                    agent.currentMovementSpeed = agent.runSpeed;
                    needsAttackPoint = true;
                }
            } break;
        }

        base.OnUpdate();
    }

    /// <summary>
    /// Picks a walkable point 50 to 100 percent of detectRadius from the average player position.
    /// It is kept when hidden from the target, or anyway on a 25 percent roll.
    /// </summary>
    bool TryPickEvadePoint()
    {
        Vector3 tryPoint = Game.Instance.AveragePlayerPosition()
            + new Vector3(Random.Range(-1f,1f),0,Random.Range(-1f,1f)).normalized * Random.Range(0.5f, 1f) * agent.detectRadius;
        if(PathfindingService.IsWalkable(tryPoint)) {
            if(!IsTargetVisibleFromPoint(tryPoint) || Random.value > 0.75f) {
                evadePoint = tryPoint;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The offset is not normalized and each axis spans -1 to 1, so the point can land up to about
    /// 1.41 times the factor away: engageRadius 10, offset (1,0,1) and factor 0.9 give about 12.7
    /// units. evadePoint is stored even when the point is rejected.
    /// </summary>
    bool TryPickTargetPoint()
    {
        if(null != currentTarget)
        {
            Vector3 tryPoint = currentTarget.transform.position
                + new Vector3(Random.Range(-1f,1f),0,Random.Range(-1f,1f)) * agent.engageRadius * Random.Range(0.5f, 0.9f);
            evadePoint = tryPoint;
        }
        else
        {
            Vector3 tryPoint = Game.Instance.AveragePlayerPosition();
            evadePoint = tryPoint;
        }

        return PathfindingService.IsWalkable(evadePoint) && (null == currentTarget || IsTargetVisibleFromPoint(evadePoint));
    }


    /// <summary>
    /// The current target competes with its own weight even when inactive, and a challenger must
    /// score strictly higher, so ties keep it. With no target the floor is -1.
    /// </summary>
    bool PickTarget()
	{
		bool changed = false;
        PlayerController targetCandidate = currentTarget;
		float highestWeight = (null == currentTarget) ? -1f : CalculateTargetWeight(currentTarget);
		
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
		// Closeness is scaled to engageRadius: radius 10 and a player 4 away give (1-0.4)*10 = 6,
		// and anyone at or past the radius gives 0.
		float distWeight = (1-Mathf.Clamp01((tgt.transform.position - transform.position).magnitude/agent.engageRadius)) * agent.engageRadius;
		return distWeight * tgt.distanceThreatWeight + tgt.aiThreatValue * tgt.threatWeight;
	}

    bool IsTargetVisibleFromPoint(Vector3 p) {
        if(null == currentTarget) return false;
        var dirToTarget = currentTarget.transform.position - p;
        dirToTarget.y = 0;
        // The ray starts at p; the target is visible when no blocking layer is hit.
        return !Physics.Raycast(p + Vector3.up * 0.5f, dirToTarget, dirToTarget.magnitude, fovLayer);
    }

    
	/// <summary>
	/// While attacking, the agent faces the target. Otherwise melee and suicidal types face their
	/// movement since the last call, and ranged types face the target when one exists.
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
			if(null != currentTarget) {
				Vector3 dirToTarget = currentTarget.transform.position - transform.position;
				if(dirToTarget.sqrMagnitude > 0) {
					agent.SetLookDirection(dirToTarget, 0.75f);
				} 
            } else {
                Vector3 dirToTarget = transform.position - oldPosition;
                if(dirToTarget.sqrMagnitude > 0) {
                    agent.SetLookDirection(dirToTarget, 0.75f);
                }
            }
            } break;
        }
        oldPosition = transform.position;
    }
}
