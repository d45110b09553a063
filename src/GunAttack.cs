/*
 * Aims a ShooterAI owner at a moving target and fires each update. The job status is the shooter's
 * primary-attack result, or Failure when the owner isn't a ShooterAI.
 */
using UnityEngine;
using gardador.AI;

public class GunAttack : AIJob
{
	public Transform target;

	Vector3 lastTargetPosition;
	Vector3 smoothedDirection; // smoothed direction for more natural-looking aiming
	ShooterAI shooter;

	protected internal override void OnStart()
	{
		frequency = 0;
		lastTargetPosition = target.position;
		shooter = owner as ShooterAI;
		base.OnStart();
	}

	protected internal override void OnUpdate()
	{
		// shoot at the target
		if (!shooter)
		{
			status = AIJobStatus.Failure;
		}
		else
		{
			var targetVelocity = (target.position - lastTargetPosition) / deltaTime;
			// Leads the target by one second of its estimated motion: at 2 units per second, the
			// aim point sits 2 units ahead.
			var newDirection = target.position + targetVelocity - transform.position;
			smoothedDirection = Vector3.Lerp(smoothedDirection, newDirection, Time.deltaTime * 10.0f);
			shooter.SetLookDirection(smoothedDirection, Time.timeScale * 0.5f);
			status = shooter.AttackPrimary(target);
			// Saved for the next update's velocity estimate.
			lastTargetPosition = target.position;
		}		
		base.OnUpdate();
	}
}
