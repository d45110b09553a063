/*
 * Drives one player's respawn panel: it slides into view while the player is dead, shows a
 * countdown or a respawn prompt, and lets that player cycle loadouts. Other code sets isVisible
 * through OnPlayerDied and OnPlayerRespawned and feeds SetRespawnTime. A slot with no player, or
 * an inactive one, parks below view and disables itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPRespawnMenuSlot : MonoBehaviour
{
    public PlayerSlot playerSlot;
    public bool isVisible;
    public Image background;
    public Text respawnTimer;
    public Text loadoutNameView;
    public GameObject respawnPrompt;
    Color backgroundColor;

    private void Start() {
        Vector3 pos = transform.localPosition;
        pos.y = -150.0f;
        transform.localPosition = pos;

        if (playerSlot != null)
        if (playerSlot.isActive) {
            // Quarter-opacity player colour; inactive slots keep the default transparent colour,
            // but Update disables them before using it.
            backgroundColor = Singleton<Core>.Instance.playerColors[playerSlot.index].mainColor;
            backgroundColor.a = 0.25f;
        }
        if (playerSlot != null)
            respawnPrompt.GetComponent<UIButton>().overridePlayerInput = playerSlot.input;
    }

    private void Update() {
        if (playerSlot == null) {
            Vector3 pos = transform.localPosition;
            pos.y = -150.0f;
            transform.localPosition = pos;
            gameObject.SetActive(false);
            return;
        }
        if (!playerSlot.isActive) {
            Vector3 pos = transform.localPosition;
            pos.y = -150.0f;
            transform.localPosition = pos;
            gameObject.SetActive(false);
            return;
        }
        background.color = backgroundColor;

        if (isVisible) {
            // Loadout buttons respond only while the panel is up.
            if (playerSlot.input.GetButtonDown("PrevLoadout")) {
                ChangeLoadout(-1);
            }
            if (playerSlot.input.GetButtonDown("NextLoadout")) {
                ChangeLoadout(1);
            }
        }

        Vector3 targetPos = transform.localPosition;
        // Unscaled time keeps the slide moving when the game is paused or slowed; at 60 fps each
        // frame covers about a sixth of the remaining distance to 0 (shown) or -128 (hidden).
        targetPos.y = Mathf.Lerp(targetPos.y, isVisible ? 0 : -128, Time.unscaledDeltaTime * 10.0f);
        transform.localPosition = targetPos;
    }
    void ChangeLoadout(int d) {
        // The database changes first, so the name read next belongs to the new preferred loadout.
        Selnoto.PVP.PVPDatabase.ChangeLoadout(playerSlot.index, d);
        loadoutNameView.text = Selnoto.PVP.PVPDatabase.Instance.loadouts[Selnoto.PVP.PVPDatabase.preferredLoadouts[playerSlot.index]].name.ToUpper();
    }

    public void SetRespawnTime(float t) {
        // For example 3.456 shows RESPAWN IN 3.46; zero or less swaps the timer for the prompt.
        if (t > 0) {
            respawnPrompt.SetActive(false);
            respawnTimer.gameObject.SetActive(true);
            respawnTimer.text = "RESPAWN IN " + t.ToString("0.00");
        } else {
            respawnTimer.gameObject.SetActive(false);
            respawnPrompt.SetActive(true);
        }
    }

    public void OnPlayerRespawned() {
        isVisible = false;
    }
    public void OnPlayerDied() {
        isVisible = true;
    }
}
