using UnityEngine;
using Rewired;

public class GoalArea : MonoBehaviour
{

    public float radius = 10f;
    [Tooltip("Additional radius based on player count")]
    public float playerCountAdditionalRadius = 1f;
    GameObject spacer;

    public Transform areaIndicator;

    public void CreateSpacer()
    {
        spacer = new GameObject("Spacer");
        // The spacer sphere has the base radius and sits on the PropSpacer layer until the level
        // runs.
        spacer.gameObject.layer = LayerMask.NameToLayer("PropSpacer");
        spacer.transform.parent = transform;
        spacer.transform.localPosition = Vector3.zero;

        var col = spacer.AddComponent<SphereCollider>();
        col.radius = radius;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Singleton<Game>.Instance.gameState == Game.GameState.Running)
        {
            // Handle increasing of radius if there are more players
            if (spacer)
            {
                // The spacer doubles as a once-only flag, so the radius grows a single time; with
                // 3 players, 10 + 1*2 = 12.
                radius += playerCountAdditionalRadius * (Singleton<Game>.Instance.activePlayerCount - 1);
                // The indicator is scaled to the diameter, so a unit-sized indicator is assumed.
                areaIndicator.localScale = Vector3.one * radius * 2;

                Destroy(spacer);
            }
        }

        var players = Singleton<Game>.Instance.players.ToArray();
        bool allPlayersInRange = true;
        int livingPlayers = 0;

        for (int i = 0; i < players.Length; i++)
        {
            // Disabled or dead players are ignored, so the level can finish without them.
            if (players[i].enabled && players[i].health > 0)
            {
                livingPlayers++;
                if (Vector3.Distance(transform.position, players[i].transform.position) > radius)
                {
                    allPlayersInRange = false;
                }
            }
        }

        // Needs at least one living player, so a wiped-out group is a game over, not a completion.
        // LevelCompleted is called again every frame while everyone stays inside.
        if (allPlayersInRange && livingPlayers > 0)
        {
            Singleton<Game>.Instance.LevelCompleted();
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
