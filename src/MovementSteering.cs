using UnityEngine;
using gardador.AI;

/// <summary>
/// WIP. Wrpped existing 'Move Steering' into a behaviour
/// </summary>
public class MovementSteering : AIJob
{
	Vector3 oldPosition;

	AIAgent agent;

	/// <summary>
	/// Called just before OnUpdate
	/// </summary>
	protected internal override void OnStart()
	{
		agent = owner as AIAgent;
		base.OnStart();
	}

	/// <summary>
	/// Called on every frame this job is active
	/// </summary>
	protected internal override void OnUpdate()
	{
		// Speed in units per second since the last update. On the first update oldPosition is
		// still zero, so the speed is taken from the world origin.
		var velocity = (transform.position - oldPosition) / deltaTime;
		// Ignores speeds below about 0.32 units per second, since 0.1 is the squared speed, so the
		// agent does not jitter while near standstill.
		if (velocity.sqrMagnitude > 0.1f)
		{
			agent.SetLookDirection(velocity.normalized, 0.5f);
		}
		oldPosition = transform.position;
		base.OnUpdate();
	}
}
