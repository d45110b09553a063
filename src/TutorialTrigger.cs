using UnityEngine;

/// <summary>
/// Starts a step of the tutorial when a living player comes within radius of it, then removes
/// itself. It waits while the tutorial is not ready for its step.
/// </summary>
public class TutorialTrigger : MonoBehaviour
{
    public Tutorial.TutorialState state;
    public float radius = 10f;

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, radius);
    }

    void Update()
    {
        if (!Game.isRunning || !Tutorial.Exists)
            return;

        foreach (PlayerController player in Singleton<Game>.Instance.players)
        {
            if (player.isActive && !player.isDisabled && Vector3.Distance(player.transform.position, transform.position) <= radius)
            {
                if (Tutorial.Instance.EnterState(state))
                {
                    Destroy(gameObject);
                }
                return;
            }
        }
    }
}
