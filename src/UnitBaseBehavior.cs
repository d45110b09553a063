/*
 * Core targeting and movement job for an enemy unit. Each active update picks the highest-weighted
 * active player, raycasts for line of sight, picks a path destination and requests a path, sets
 * the facing, and adds a melee or gun attack job while the target is within engageRadius. The
 * steps share currentTarget, the current and previous visibility flags, pathfinderTargetPosition,
 * forcePath and stationaryTime, so their order in OnUpdate matters. A unit that barely moves for
 * over 2 s is treated as stuck and forced to repath.
 */
using System;
using gardador.AI;
using gardador.Pathfinding;
using UnityEngine;
using Random = UnityEngine.Random;

public class UnitBaseBehavior : AIJob
{
    public AIAgent agent;
    public gardador.Pathfinding.PathfindingAgent pathFinder;

    private PlayerController currentTarget;
    /// <summary>
    /// Scratch slot that ChooseTarget fills before it commits to currentTarget.
    /// </summary>
    private PlayerController nextTarget;

    private Vector3 pathfinderTargetPosition;
    /// <summary>
    /// The target's position at the end of the last update, read by targetHasMoved.
    /// </summary>
    private Vector3 latestTargetPoint;
    private bool isTargetVisible;
    /// <summary>
    /// Copied from isTargetVisible at the end of each update, so TrySolveTargetPosition can spot
    /// the change from visible to hidden.
    /// </summary>
    private bool wasTargetVisible;
    /// <summary>
    /// ChooseTarget only retargets while this is Success, and UpdateTurning faces the target while
    /// it is Running.
    /// </summary>
    private AIJobStatus attackState;
    /// <summary>
    /// Stuck detection: each update that moves less than 0.3 adds deltaTime to stationaryTime, and
    /// more than 2 s of it forces a repath.
    /// </summary>
    private float stationaryDistanceThreshold = 0.3f;
    private Vector3 lastPosition;
    private float stationaryTime;
    private float stationaryTimeThreshold = 2.0f;
    private bool pathUpdatedOK;
    private float lastTargetPositionUpdateTime;
    /// <summary>
    /// When set, the next path request uses a stopping distance of -1 instead of one based on
    /// engagement; a queued request clears it.
    /// </summary>
    private bool forcePath;
    /// <summary>
    /// Only pathfinding-block and building colliders block sight; players and other agents do not.
    /// </summary>
    private int fovLayer;
    private RaycastHit hitInfo;
    private Vector3 oldPosition;

    protected internal override void OnStart()
    {
        attackState = AIJobStatus.Success;
        // Sets this job's frequency to 0.5.
        frequency = 0.5f;
        fovLayer = 1 << LayerMask.NameToLayer("AIPathfindingBlock") | 1 << LayerMask.NameToLayer("BuildingCollider");

        agent = transform.GetComponent<AIAgent>();
        pathFinder = transform.GetComponent<gardador.Pathfinding.PathfindingAgent>();
        pathfinderTargetPosition = Vector3.zero;
        base.OnStart();
    }

    protected internal override void OnUpdate()
    {
        if (transform.gameObject.activeSelf)
        {
            // Order matters: visibility is tested against the newly chosen target, and pathing,
            // turning and attacking all use both.
            ChooseTarget();
            TestTargetAtFOV();
            UpdatePath();
            UpdateTurning();
            UpdateAttack();


            if (Vector3.Distance(lastPosition, transform.position) < stationaryDistanceThreshold)
            {
                stationaryTime += deltaTime;
            }
            else
            {
                stationaryTime = 0;
            }

            lastPosition = transform.position;

            if (null != currentTarget)
            {
                latestTargetPoint = currentTarget.transform.position;
            }

            wasTargetVisible = isTargetVisible;
        }

        base.OnUpdate();
    }

    /// <summary>
    /// Picks the most suitable target.
    /// </summary>
    /// <returns>
    /// True if target path needs to be requested again
    /// </returns>
    private bool ChooseTarget()
    {
        if (attackState != AIJobStatus.Success)
        {
            return false;
        }

        bool updated = false;
        nextTarget = currentTarget;

        float nextTargetWeight = null == currentTarget ? -1 : CalculateTargetWeight(currentTarget);

        for (int i = 0; i < Game.Instance.players.Count; i++)
        {
            var player = Game.Instance.players[i];

            if (player.isActive == false)
            {
                continue;
            }

            float tmpTargetWeight = CalculateTargetWeight(player);

            if (tmpTargetWeight > nextTargetWeight)
            {
                nextTargetWeight = tmpTargetWeight;
                nextTarget = Game.Instance.players[i];
                updated = true;
                pathUpdatedOK = false;
            }
        }

        currentTarget = nextTarget;

        return updated;
    }

    /// <summary>
    /// The score is (1 − clamp01(distance / engageRadius)) × engageRadius × distanceThreatWeight +
    /// aiThreatValue × threatWeight. With engageRadius 5, distance 2, distanceThreatWeight 1,
    /// aiThreatValue 3 and threatWeight 0.5 the score is 0.6 × 5 + 1.5 = 4.5; beyond engageRadius
    /// only the threat term is left.
    /// </summary>
    private float CalculateTargetWeight(PlayerController tgt)
    {
        return (1 - Mathf.Clamp01((tgt.transform.position - transform.position).magnitude / agent.engageRadius)) * agent.engageRadius *
            tgt.distanceThreatWeight +
            tgt.aiThreatValue * tgt.threatWeight;
    }

    /// <summary>
    /// True with no target, or when the target is more than 0.5 away from where it stood at the end
    /// of the last update.
    /// </summary>
    private bool targetHasMoved
    {
        get
        {
            if (null == currentTarget)
            {
                return true;
            }

            return Vector3.Distance(latestTargetPoint, currentTarget.transform.position) > 0.5f;
        }
    }

    /// <summary>
    /// A path is requested only when TrySolveTargetPosition accepts a destination and that point is
    /// walkable. With a forced path or a hidden target the stopping distance is -1; otherwise it is
    /// max(2, 0.75 × engageRadius), so 5 gives 3.75 and 2 gives 2.
    /// </summary>
    private void UpdatePath()
    {
        if (pathFinder.pathSize <= 0)
        {
            pathUpdatedOK = false;
        }

        if (TrySolveTargetPosition(agent.engageRadius) && PathfindingService.IsWalkable(pathfinderTargetPosition))
        {
            var s = pathFinder.RequestPath(
                pathfinderTargetPosition,
                false, false,
                forcePath || !isTargetVisible
                    ? -1
                    : Mathf.Max(2, agent.engageRadius * 0.75f));

            if (s == PathfindingAgent.PathRequestResult.RequestQueuedSuccess)
            {
                pathUpdatedOK = true;
                forcePath = false;
            }
        }
    }

    /// <summary>
    /// Acts only on the change from hidden to visible, and then points the destination at the
    /// target's current position.
    /// </summary>
    private void OnTargetBecameVisible()
    {
        if (isTargetVisible)
        {
            return;
        }

        isTargetVisible = true;

        pathfinderTargetPosition = currentTarget.transform.position;
    }

    private void OnTargetBecameInvisible()
    {
        if (!isTargetVisible)
        {
            return;
        }

        isTargetVisible = false;
    }

    /// <summary>
    /// Calculates target position candidate used for pathfiding.
    /// </summary>
    /// <param name="range">
    /// Preferred engagement range
    /// </param>
    /// <returns>
    /// True if target position can be trusted.
    /// </returns>
    private bool TrySolveTargetPosition(float range)
    {
        if (null == currentTarget || stationaryTime > stationaryTimeThreshold)
        {
            // no target, or we have been standing still for too long.
            debugStatus = "Confused";

            lastTargetPositionUpdateTime = Time.time;

            stationaryTime = 0;
            forcePath = true;

            if (null == currentTarget)
            {
                pathfinderTargetPosition = Game.Instance.AveragePlayerPosition();
                return true;
            }
        }

        // player is hiding - relocate when the target has moved
        if (!isTargetVisible && wasTargetVisible)
        {
            debugStatus = "Target not visible";

            if (targetHasMoved)
            {
                pathfinderTargetPosition = currentTarget.transform.position;
                lastTargetPositionUpdateTime = Time.time;
                return true;
            }
            else
            {
                return false;
            }
        }

        // if ranged, try to appropriate the preferred distance zone around the player. only do this half the time. 
        if (agent.combatType.Equals(AIAgent.CombatType.Ranged))
        {
            // Ranged units move about half the time, and only within 2–3 s of the last destination
            // update. They move only when outside [0.5, 1] × engageRadius, to a point at 0.75 ×
            // engageRadius along their current bearing from the target: with engageRadius 8 and a
            // distance of 12, that point is 6 from the target.
            if (UnityEngine.Random.value < 0.5f && Time.time < lastTargetPositionUpdateTime + 2 + UnityEngine.Random.value)
            {
                // vector from target
                Vector3 dir = transform.position - currentTarget.transform.position;

                float d = dir.magnitude;
                // is distance when shooting too low or too high?
                if (d < agent.engageRadius * 0.5f || d > agent.engageRadius)
                {
                    Vector3 p = currentTarget.transform.position + dir.normalized * (agent.engageRadius * 0.75f);

                    // A candidate point with no line of sight is rejected, but true is still
                    // returned, so the previous destination is requested again.
                    if (IsTargetVisibleFromPoint(p))
                    {
                        pathfinderTargetPosition = p;
                        lastTargetPositionUpdateTime = Time.time;
                    }

                    return true;
                }
                else
                {
                    // don't need to move the enemy
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        // we later try to offset this position back to pathfinding area
        lastTargetPositionUpdateTime = Time.time;
        debugStatus = "Searching suitable attack point";
        var dt = currentTarget.transform.position;

        // add random offset
        if (agent.combatType.Equals(AIAgent.CombatType.Ranged))
        {
            dt = dt + new Vector3(Random.Range(-1.0f, 1.0f), 0, Random.Range(-1.0f, 1.0f)).normalized * range * Random.Range(0.1f, 1.0f);
        }

        if (stationaryTime > stationaryTimeThreshold)
        {
            pathfinderTargetPosition = currentTarget.transform.position;
            forcePath = true;
            stationaryTime = 0;
            return true;
        }

        Vector3 targetPositionOk = dt - currentTarget.transform.position;
        Vector3 toUs = transform.position - currentTarget.transform.position;

        // set path either candidate or current player position

        float dot = Vector3.Dot(targetPositionOk.normalized, toUs.normalized);

        // An unwalkable candidate falls back to the target's own position and forces the path.
        bool walkable = PathfindingService.IsWalkable(dt);

        if (walkable)
        {
            pathfinderTargetPosition = dt;
        }
        else
        {
            pathfinderTargetPosition = currentTarget.transform.position;
            forcePath = true;
        }

        return true;
    }

    /// <summary>
    /// Tests if the current target is in line of sight and updates the visibility state.
    /// </summary>
    /// <returns>
    /// Always false
    /// </returns>
    private bool TestTargetAtFOV()
    {
        if (null == currentTarget)
        {
            OnTargetBecameInvisible();
            return false;
        }

        Vector3 targetDirection = currentTarget.transform.position - transform.position;
        targetDirection.y = 0;

        if (Physics.Raycast(transform.position + Vector3.up * 0.5f, targetDirection, targetDirection.magnitude, fovLayer))
        {
            // target collides with something in layer.
            OnTargetBecameInvisible();
        }
        else
        {
            // target didn't collide with anything. 
            OnTargetBecameVisible();
        }

        return false;
    }

    /// <summary>
    /// Tests if the current target is visible from the given point.
    /// </summary>
    /// <returns>
    /// True if has clear LOS
    /// </returns>
    private bool IsTargetVisibleFromPoint(Vector3 p)
    {
        if (null == currentTarget)
        {
            return false;
        }

        Vector3 targetDirection = currentTarget.transform.position - p;
        targetDirection.y = 0;

        if (Physics.Raycast(p + Vector3.up * 0.5f, targetDirection, targetDirection.magnitude, fovLayer))
        {
            // line of sight is blocked by something in layer.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Update turning
    /// </summary>
    private void UpdateTurning()
    {
        if (attackState == AIJobStatus.Running)
        {
            agent.SetLookDirection((currentTarget.transform.position - transform.position), 0.8f);
            oldPosition = transform.position;
            return;
        }

        switch (agent.combatType)
        {
            // Look at the direction it is going unless the movement direction is zero
            case AIAgent.CombatType.Suicidal:
            case AIAgent.CombatType.Melee:
            {
                Vector3 dir = (transform.position - oldPosition);
                if (dir.sqrMagnitude > 0)
                {
                    agent.SetLookDirection(dir, 0.81f);
                }
            }
                break;
            case AIAgent.CombatType.Ranged:
            {
                if (currentTarget)
                {
                    Vector3 distance = (currentTarget.transform.position - transform.position);

                    if (distance.sqrMagnitude > agent.engageRadius * agent.engageRadius)
                    {
                        // Look at the direction it is going unless the movement direction is zero
                        Vector3 dir = (transform.position - oldPosition);
                        if (dir.sqrMagnitude > 0)
                        {
                            agent.SetLookDirection(dir, 0.81f);
                        }
                    }
                    else
                    {
                        agent.SetLookDirection((currentTarget.transform.position - transform.position), 0.8f);
                    }
                }
                else
                {
                    Vector3 dir = (transform.position - oldPosition);
                    if (dir.sqrMagnitude > 0)
                    {
                        agent.SetLookDirection(dir, 0.81f);
                    }
                }
                break;
            }
        }

        // Reset for movement turning
        oldPosition = transform.position;
    }

    /// <summary>
    /// Update attack
    /// </summary>
    private void UpdateAttack()
    {
        if (null == currentTarget)
        {
            return;
        }

        if ((currentTarget.transform.position - transform.position).sqrMagnitude <= agent.engageRadius * agent.engageRadius)
        {
            switch (agent.combatType)
            {
                case AIAgent.CombatType.Melee:
                    var meleeAttack = new MeleeAttack();
                    meleeAttack.attackTarget = currentTarget.transform;
                    agent.AddJob(meleeAttack);
                    break;
                case AIAgent.CombatType.Ranged:
                    agent.AddJob(new GunAttack() { target = currentTarget.transform });
                    break;
            }
        }
    }

    /// <summary>
    /// In the editor, draws a magenta line to the current target, drawn over in yellow when the
    /// target is visible.
    /// </summary>
    public override void OnDrawGizmos()
    {
        if (null != currentTarget)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(transform.position + Vector3.up, currentTarget.transform.position + Vector3.up);
        }

        if (isTargetVisible)
        {
            if (null != currentTarget)
            {
                Gizmos.color = new Color(1.0f, 1.0f, 0.0f, 1.0f);
                Gizmos.DrawLine(transform.position + Vector3.up, currentTarget.transform.position + Vector3.up);
            }
        }

        base.OnDrawGizmos();
    }
}
