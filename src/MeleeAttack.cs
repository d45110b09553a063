using UnityEngine;
using gardador.AI;

public class MeleeAttack : AIJob
{
	private RiotShieldAI agent;
	private EnemyController enemyController;

	public Transform attackTarget;

	Vector3 lastTargetPosition;

	/// <summary>
	/// Seconds spent out of attackRange before the job fails.
	/// </summary>
	public float loseTargetThreshold = 15;
	public float pathUpdateFrequency = 0.15f;
	float lastPathUpdateTime;

	float loseTargetTimer;

	protected internal override void OnStart()
	{
		name = "MeleeAttack";
		// Looked up only once, so a restarted job keeps its first owner.
		if (null == agent)
		{
			agent = owner as RiotShieldAI;
			enemyController = owner.GetComponent<EnemyController>();
		}
		agent.pathfindingAgent.RequestPath(attackTarget.position);
		lastPathUpdateTime = Time.time;
		lastTargetPosition = attackTarget.transform.position;
		base.OnStart();
	}

	protected internal override void OnUpdate()
	{
		// Back in range resets loseTargetTimer.
		if (Vector3.Distance(transform.position, attackTarget.position) <= agent.attackRange)
		{
			status = agent.AttackPrimary(attackTarget);
			loseTargetTimer = 0;
		}
		else
		{
			// Time out of range adds up while the target stays out of range.
			loseTargetTimer += deltaTime;
			if (loseTargetTimer > loseTargetThreshold)
			{
				status = AIJobStatus.Failure;
			}
		}

		// movement
		if (Time.time > lastPathUpdateTime)
		{
			agent.pathfindingAgent.RequestPath(attackTarget.position);
			lastPathUpdateTime = Time.time + pathUpdateFrequency;
		}

		// rotate
		lastTargetPosition = attackTarget.position;
		agent.ApplyMovementRotation();
		base.OnUpdate();
	}

	// verifies there a clear line of sight to the target.
	// If somehting is in front of the agent, filter on layer so char don't see through walls
	private bool IsTargetVisible()
	{
		Vector3 direction = attackTarget.position - transform.position;
		direction.y = 0;
		float distance = direction.magnitude;

		RaycastHit hit;
		// Any collider blocks sight, with no layer filtering.
		if (Physics.Raycast(transform.position + Vector3.up * 0.5f, direction, out hit, distance))
		{
			if (attackTarget == hit.collider.transform)
			{
				return true;
			}
			return false;
		}
		else
		{
			// Nothing was hit between them, so the target counts as visible.
			return true;
		}
	}
}
