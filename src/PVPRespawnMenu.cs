/*
 * Shows one respawn slot per player: eight are cloned from the first slot, all are hidden while
 * the game isn't running, and a dead player's slot is made visible.
 */
using UnityEngine;

public class PVPRespawnMenu : MonoBehaviour
{
    public PVPRespawnMenuSlot[] respawnSlots;

    private void Awake()
    {
        // Slot 0 is the template and stays where it is; the array needs at least eight entries.
        for (int i = 0; i < 8; i++)
        {
            if (i > 0)
            {
                respawnSlots[i] = Instantiate(respawnSlots[0]);
                respawnSlots[i].transform.SetParent(respawnSlots[0].transform.parent);
                respawnSlots[i].transform.localScale = Vector3.one;
                Vector3 pos = respawnSlots[i].transform.localPosition;
                pos.y = -150;
                respawnSlots[i].transform.localPosition = pos;
            }
        }
    }

    private void Update() {
        if (Singleton<Game>.Instance.gameState != Game.GameState.Running) {
            // Zero scale hides the slots but leaves them active, so their own Update still runs.
            for (int i = 0; i < respawnSlots.Length; i++)
            {
                respawnSlots[i].transform.localScale = Vector3.zero;
            }
        } else {
            for (int i = 0; i < respawnSlots.Length; i++)
            {
                respawnSlots[i].transform.localScale = Vector3.one;
            }
        }
    }

    public void OnPlayerDead(PlayerController player) {
        respawnSlots[player.info.playerIndex].isVisible = true;
    }
}
