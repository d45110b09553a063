/*
 * Keeps a squad member on its formation slot. Every half second it asks the squad for the slot and
 * paths there, or to the squad's own position when the slot isn't walkable.
 */
using UnityEngine;
using gardador.AI;
using gardador.Pathfinding;

public class StayInFormation : AIJob
{
	private const float UPDATE_FREQUENCY = 0.5f;
	private float lastUpdateTime;

	private PathfindingAgent pathFinder;
	private AIAgent agent;

    protected internal override void OnStart()
	{
		name = "StayInFormation";
		if(null == pathFinder) {
			pathFinder = owner.GetComponent<PathfindingAgent>();
			agent = owner as AIAgent;
		}
		// Backdated so the first OnUpdate requests a path at once.
		lastUpdateTime = Time.time - UPDATE_FREQUENCY;
		base.OnStart();
	}

    protected internal override void OnUpdate()
	{
		if(Time.time > lastUpdateTime)
		{
			var relativeTargetPosition = agent.squad.GetUnitPosition(agent);
			if(!PathfindingService.IsWalkable(relativeTargetPosition)) {
				relativeTargetPosition = agent.squad.transform.position;
			}
			pathFinder.RequestPath(relativeTargetPosition);

			lastUpdateTime = Time.time + UPDATE_FREQUENCY;
		}

		base.OnUpdate();
	}
}
