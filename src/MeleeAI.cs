using UnityEngine;
using gardador;
using gardador.AI;
using gardador.Pathfinding;

/// <summary>
/// Melee agent that chases the highest-weight active player, attacks when in range, and heads
/// toward players when attacks are not allowed.
/// </summary>
public class MeleeAI : AIJob
{
	private AIAgent agent;
	private PathfindingAgent pathFinder;
    private PlayerController currentTarget;
	private AIJobStatus attackState;
	private int fovLayer;
	private Vector3 oldPosition;

	protected internal override void OnStart()
	{
		agent = transform.GetComponent<AIAgent>();
		pathFinder = agent.GetComponent<PathfindingAgent>();
		currentTarget = null;
		attackState = AIJobStatus.Success;
		agent.currentMovementSpeed = agent.runSpeed;
		// Used only by IsTargetVisibleFromPoint.
		fovLayer = (1 << LayerMask.NameToLayer("AIPathfindingBlock")) | (1 << LayerMask.NameToLayer("BuildingCollider"));
		base.OnStart();
	}

	protected internal override void OnUpdate()
	{
		if(AIJobStatus.Running != attackState)
		{
			if(agent.allowAttack)
			{
				PickTarget();
				if(null != currentTarget)
				{
					// request path to range of target
					if(Vector3.Distance(transform.position, currentTarget.transform.position) <= agent.engageRadius)
					{
						// in range, attempt to attack
						attackState = agent.AttackPrimary(currentTarget.transform);
						// and face the target by SETTING SPEED TO 0!!!!!!
						agent.currentMovementSpeed = 0;
					}
					else
					{
						// out of attackrange, attempt to go into it
						pathFinder.RequestPath(currentTarget.transform.position + new Vector3(Random.Range(-1.0f, 1.0f), 0, Random.Range(-1.0f, 1.0f)) * agent.engageRadius, emergency: false, ignoreEmergencyThreshold: false, engageRadius: agent.engageRadius);
						// Moves speed toward runSpeed in steps of deltaTime * 10 instead of
						// switching at once.
						agent.currentMovementSpeed = Mathf.Lerp(agent.currentMovementSpeed, agent.runSpeed, deltaTime * 10);
					}
				}
				else
				{
					// pick hot target
					PickTarget();
				}
			}
			else
			{
				if(null != currentTarget)
				{
					// The random offset is up to half the engage radius on each axis and is not
					// normalized, so it is not a fixed distance.
					pathFinder.RequestPath(currentTarget.transform.position + new Vector3(Random.Range(-1.0f, 1.0f), 0, Random.Range(-1.0f, 1.0f)) * (agent.engageRadius * 0.5f), emergency: false, ignoreEmergencyThreshold: false, engageRadius: agent.engageRadius);
					agent.currentMovementSpeed = Mathf.Lerp(agent.currentMovementSpeed, agent.runSpeed, deltaTime * 10);
				}
				else
				{
					pathFinder.RequestPath(Game.Instance.AveragePlayerPosition(), false, false, agent.engageRadius);
					agent.currentMovementSpeed = Mathf.Lerp(agent.currentMovementSpeed, agent.runSpeed, deltaTime * 10);
				}
			}
		}
		else
		{
			// currentTarget is only set together with a Running attack state, so it is assumed
			// non-null here.
			attackState = agent.AttackPrimary(currentTarget.transform);
			// make the agent move around a little bit for more hostile demonstration
			pathFinder.RequestPath(currentTarget.transform.position, emergency: false, ignoreEmergencyThreshold: false, engageRadius: agent.engageRadius);
			if(AIJobStatus.Running != attackState)
			{
				// fire was done, check out other threats
				PickTarget();
				// After an attack ends the agent walks, and the next update picks up speed from
				// there.
				agent.currentMovementSpeed = agent.walkSpeed;
			}
		}
		base.OnUpdate();
		// Runs after attackState is updated this frame, so facing matches the current attack
		// state.
		UpdateTurning();
	}

	private bool PickTarget()
	{
		// iterate over the existing targets and find the one that generates the highest value
		bool pickedDifferentPlayer = false;
		var pickedPlayer = (null != currentTarget && currentTarget.isActive) ? currentTarget : null;
		// Holds the best weight found so far despite its name; seeding with the current target
		// keeps it on ties.
		float minValue = (null == pickedPlayer) ? -1 : CalculateTargetWeight(pickedPlayer);
		for(int i = 0; i < Game.Instance.players.Count; i++)
		{
			if(Game.Instance.players[i].isActive)
			{
				float w = CalculateTargetWeight(Game.Instance.players[i]);
				if(w > minValue)
				{
					minValue = w;
					pickedPlayer = Game.Instance.players[i];
					pickedDifferentPlayer = true;
				}
			}
		}
		currentTarget = pickedPlayer;
		return pickedDifferentPlayer;
	}

	private float CalculateTargetWeight(PlayerController tgt)
	{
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
		// As in the miniboss, the ray starts at p and returns true when nothing blocks it.
		return !Physics.Raycast(p + Vector3.up * 0.5f, dir, dir.magnitude, fovLayer);
	}

	// when this happens, the agent might face the opposite direction to his target,
	// so this method is here to handle that malfunction :)
	void UpdateTurning()
	{
		if(attackState == AIJobStatus.Running)
		{
			// while we are attacking, face the target
			agent.SetLookDirection(currentTarget.transform.position - transform.position, 0.8f);
			oldPosition = transform.position;
		}
		else
		{
			Vector3 lookDir;
			switch(agent.combatType)
			{
				case AIAgent.CombatType.Ranged:
				{
					if(currentTarget)
					{
						lookDir = currentTarget.transform.position - transform.position;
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
						if(lookDir.sqrMagnitude > 0.0f)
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
