/*
 * Sends the owner to targetPosition with one path request in OnStart, so targetPosition must be
 * set beforehand.
 */
using UnityEngine;
using gardador.AI;
using gardador.Pathfinding;

public class MoveToPosition : AIJob
{
    public Vector3 targetPosition;
    private PathfindingAgent pathfinder;
    protected internal override void OnStart()
	{
        pathfinder = owner.GetComponent<PathfindingAgent>();
        pathfinder.RequestPath(targetPosition);
		base.OnStart();
	}

    protected internal override void OnUpdate()
	{
	    // Success once fewer than two path points remain.
	    if(pathfinder.pathSize < 2)
        {
            status = AIJobStatus.Success;
        }

		base.OnUpdate();
	}
}
