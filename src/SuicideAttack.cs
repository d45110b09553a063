/*
 * AI job that chases a target, asks for a path toward it at most every 0.15 s when the target's
 * position is walkable, and calls the owner's AttackPrimary once within explodeDistance, taking
 * the result as the job status. Each update it also turns the agent toward its displacement since
 * the previous update.
 */
using UnityEngine;
using gardador.AI;
using gardador.Pathfinding;

public class SuicideAttack : AIJob
{
    public Transform attackTarget;
    float lastPathingTime;
    PathfindingAgent pathFinder;
    public float explodeDistance = 3f;
    AIAgent agent;
    Vector3 deltaPosition;

    protected internal override void OnStart()
    {
        // lastPathingTime holds the next time a path may be requested, so starting it 10 s in the
        // past makes the first update request a path straight away.
        lastPathingTime = Time.time - 10.0f;
        pathFinder = owner.GetComponent<PathfindingAgent>();
        agent = owner.GetComponent<AIAgent>();
        base.OnStart();
    }

    protected internal override void OnUpdate()
    {
        if (Time.time > lastPathingTime)
        {
            lastPathingTime = Time.time + 0.15f;
            var pp = attackTarget.position;

            // The stopping distance is two thirds of explodeDistance (3 gives 1.98), so the agent
            // comes to rest inside the range that triggers the attack.
            if (PathfindingService.IsWalkable(pp))
                pathFinder.RequestPath(pp, false, false, explodeDistance * 0.66f);
        }

        if ((transform.position - attackTarget.position).magnitude <= explodeDistance)
        {
            // The owner must be a NombotAI; the attack's result becomes this job's status.
            status = (owner as NombotAI).AttackPrimary(attackTarget);
        }

        // Look at the direction it is going unless the movement direction is zero
        if (Time.deltaTime > 0)
        {
            Vector3 dir = (transform.position - deltaPosition);
            agent.SetLookDirection((transform.position - deltaPosition), 0.5f);
        }

        // Remembers this position so the next update can measure the displacement; before the
        // first update it is the zero vector.
        deltaPosition = transform.position;

        base.OnUpdate();
    }

    /// <summary>
    /// Checks line of sight on the flattened direction. A negative maxDist means the full distance;
    /// a target beyond maxDist fails early. The ray starts 0.5 above the agent, only player and
    /// pathfinding-block layers count, and the result is true only if the first hit's collider
    /// transform is attackTarget itself.
    /// </summary>
    private bool IsTargetVisible(float maxDist = -1)
    {
        var dir = (attackTarget.position - transform.position);
        dir.y = 0;

        if (maxDist < 0)
        {
            maxDist = dir.magnitude;
        }
        else if (maxDist * maxDist < dir.sqrMagnitude)
        {
            return false;
        }

        RaycastHit hitInfo;
        if (null != agent && Physics.Raycast(transform.position + Vector3.up * 0.5f, dir, out hitInfo, maxDist,
                1 << LayerMask.NameToLayer("PlayerCharacter") | 1 << LayerMask.NameToLayer("AIPathfindingBlock")))
        {
            if (attackTarget == hitInfo.collider.transform)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        return false;
    }
}
