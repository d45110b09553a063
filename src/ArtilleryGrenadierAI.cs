using UnityEngine;
using gardador.AI;
using gardador.Pathfinding;

/// <summary>
/// Job of the artillery and spear grenadiers that MasterAI spawns off-screen: runs toward the
/// nearest player until within engage radius, stands for the ArtilleryStriker's hangTime and calls
/// in an artillery strike or a dome, by the striker's beacon type, that lands after
/// artillerySummonTime. It calls again every restrikeTime seconds until the grenadier is gone.
/// </summary>
public class ArtilleryGrenadierAI : AIJob
{
    private AIAgent agent;
    private PathfindingAgent pathFinder;
    private ArtilleryStriker striker;
    private PlayerController currentTarget;

    bool isHanging;
    float hangEndTime;
    float nextStrikeTime;

    protected internal override void OnStart()
    {
        agent = owner as AIAgent;
        pathFinder = owner.GetComponent<PathfindingAgent>();
        striker = owner.GetComponentInChildren<ArtilleryStriker>();
        isHanging = false;
        nextStrikeTime = 0f;
        agent.currentMovementSpeed = agent.runSpeed;
        base.OnStart();
    }

    protected internal override void OnUpdate()
    {
        PickTarget();

        if (null == currentTarget)
        {
            agent.currentMovementSpeed = 0;
            base.OnUpdate();
            return;
        }

        Vector3 targetPosition = currentTarget.transform.position;

        if (isHanging)
        {
            // Stands still facing the target while calling in the strike.
            agent.currentMovementSpeed = 0;
            agent.SetLookDirection(targetPosition - transform.position, 0.8f);

            if (Time.time >= hangEndTime)
            {
                isHanging = false;
                nextStrikeTime = Time.time + striker.restrikeTime;
                agent.currentMovementSpeed = agent.runSpeed;
                Debug.Log("Artillery grenadier calls " + striker.beaconType + " on " + targetPosition + ", " + Vector3.Distance(transform.position, targetPosition) + " u away");

                switch (striker.beaconType)
                {
                    case ArtilleryStriker.BeaconType.Artillery:
                        MasterAI.Instance.StartArtilleryStrike(striker.artillerySummonTime);
                        break;
                    case ArtilleryStriker.BeaconType.Spear:
                        MasterAI.Instance.PlaceDome(targetPosition, striker.artillerySummonTime);
                        break;
                }
            }
        }
        else if (Vector3.Distance(transform.position, targetPosition) <= agent.engageRadius)
        {
            if (Time.time >= nextStrikeTime)
            {
                isHanging = true;
                hangEndTime = Time.time + striker.hangTime;
                agent.currentMovementSpeed = 0;
            }
            else
            {
                agent.ApplyMovementRotation();
            }
        }
        else
        {
            // Path again only once the target has moved half the engage radius from the last goal.
            agent.currentMovementSpeed = agent.runSpeed;
            pathFinder.RequestPath(targetPosition, false, false, agent.engageRadius * 0.5f);
            agent.ApplyMovementRotation();
        }

        base.OnUpdate();
    }

    /// <summary>
    /// Keeps the nearest active player as the target.
    /// </summary>
    void PickTarget()
    {
        currentTarget = null;
        float closest = float.MaxValue;

        for (int i = 0; i < Game.Instance.players.Count; ++i)
        {
            if (!Game.Instance.players[i].isActive) continue;

            float distance = Vector3.Distance(transform.position, Game.Instance.players[i].transform.position);
            if (distance < closest)
            {
                closest = distance;
                currentTarget = Game.Instance.players[i];
            }
        }
    }
}
