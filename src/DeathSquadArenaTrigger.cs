/*
 * While the game runs, fires once when every player stands within radius of this object: it
 * latches isTriggered, notifies MasterAI, and then stops checking and stops drawing its gizmo.
 */
using UnityEngine;

public class DeathSquadArenaTrigger : MonoBehaviour
{

    public bool isTriggered;

    public float radius = 0f;

    private bool allPlayersInRange;

    // Update is called once per frame
    void LateUpdate()
    {
        if (!Game.isRunning)
        {
            return;
        }
        if (isTriggered)
        {
            return;
        }

        // Starts true, so an empty player list triggers at once.
        allPlayersInRange = true;

        for (int i = 0; i < Singleton<Game>.Instance.players.Count; i++)
        {
            // Compares squared lengths to avoid a square root, e.g. radius 5 is checked against
            // 25.
            if ((transform.position - Singleton<Game>.Instance.players[i].transform.position).sqrMagnitude > (radius * radius))
            {
                allPlayersInRange = false;
                break;
            }
        }

        if (allPlayersInRange)
        {
            isTriggered = true;
            MasterAI.Instance.OnDeathSquadTriggered(this);
        }
    }

    void OnDrawGizmos()
    {
        if (isTriggered)
        {
            return;
        }
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
