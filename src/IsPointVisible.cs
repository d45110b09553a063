using UnityEngine;
using gardador.AI;

/// <summary>
/// checks whether targetPoint is in line of sight of the agent (returns success or failure)
/// </summary>
public class IsPointVisible : AIJob
{
	public Transform targetPoint;

	protected internal override void OnUpdate()
	{
		// assuming FOV angle of 360deg
		var dist = Vector3.Distance(transform.position, targetPoint.position);
		// Reports Failure only when a blocking layer is hit, so success means nothing blocks
		// the line to the point.
		if (Physics.Raycast(
			transform.position + new Vector3(0.0f, 0.25f, 0.0f),
			targetPoint.position - transform.position, dist,
			1 << LayerMask.NameToLayer("AIPathfindingBlock")))
		{
			status = AIJobStatus.Failure;
		}
		base.OnUpdate();
	}
}
