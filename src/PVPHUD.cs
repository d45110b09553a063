/*
 * Builds the row of score slots at Start from the current ruleset's game type, and lets dead PVP
 * players cycle loadouts with the shoulder buttons. In PVP mode the first slot is cloned into
 * every other array entry, and the slots alternate between the left and right parents. In Team
 * mode the array is replaced by one clone per team and the original template is destroyed.
 * playerIndex on each slot holds a player index or a team index depending on the mode, and
 * GetSlotByIndex looks slots up by it.
 */
using UnityEngine;
using Selnoto.PVP;
using UnityEngine.UI;

public class PVPHUD : MonoBehaviour {
    public PVPHUDPlayerSlot[] playerSlots;
    public RectTransform leftParent;
    public RectTransform rightParent;

    /// <summary>
    /// Searches by the stored playerIndex, not by array position, and returns null when no slot
    /// matches.
    /// </summary>
    public PVPHUDPlayerSlot GetSlotByIndex(int index) {
        for(int i = 0; i < playerSlots.Length; i++) {
            if(playerSlots[i].playerIndex == index) {
                return playerSlots[i];
            }
        }
        return null;
    }

    void Start() {
        var type = Selnoto.PVP.PVPDatabase.CurrentRuleset.gameType;
        switch (type) {
            case PVPGameType.PVP:
                // Starts at 1 because entry 0 is the template, so the array length set in the
                // inspector fixes how many slots exist.
                for(int i=1;i<playerSlots.Length;i++) {
                    playerSlots[i] = Instantiate<PVPHUDPlayerSlot>(playerSlots[0]);
                    playerSlots[i].transform.SetParent(playerSlots[0].transform.parent);
                    playerSlots[i].transform.localPosition = new Vector3(i * 240 , 0, 0);
                    playerSlots[i].transform.localScale = Vector3.one;
                }
                for(int i = 0; i < playerSlots.Length; i++) {
                    // Even indices go left and odd indices go right: with four slots, 0 and 2 are
                    // left and 1 and 3 are right.
                    playerSlots[i].transform.SetParent(i % 2 == 0 ? leftParent : rightParent);
                    playerSlots[i].transform.localScale = Vector3.one;
                    // An index past the end of playerColors or of PlayersManager's slot list
                    // throws here, and the catch hides that slot instead.
                    try {
                        var color = Core.Instance.playerColors[i].mainColor;
                        color.a = 0.25f;
                        playerSlots[i].background.color = color;
                        playerSlots[i].playerIndex = PlayersManager.Instance.playerSlots[i].index;
                    }
                    catch {
                        playerSlots[i].gameObject.SetActive(false);
                    }
                }
                break;

            case PVPGameType.Team:
                // A Team game whose ruleset is not a TeamGameRuleset leaves the slots as they are.
                var ruleset = Selnoto.PVP.PVPDatabase.CurrentRuleset as TeamGameRuleset;
                if(null != ruleset) {
                    var firstPlayerSlot = playerSlots[0];
                    // The template is held in firstPlayerSlot before the array is replaced, so it
                    // can still be cloned and then destroyed.
                    playerSlots = new PVPHUDPlayerSlot[ruleset.teams.Count];
                    for(int i = 0; i < ruleset.teams.Count; i++) {
                        playerSlots[i] = Instantiate<PVPHUDPlayerSlot>(firstPlayerSlot);
                        playerSlots[i].transform.SetParent(firstPlayerSlot.transform.parent);
                        playerSlots[i].transform.SetParent(i % 2 == 0 ? leftParent : rightParent);
                        playerSlots[i].transform.localScale = Vector3.one;
                        // The color and the stored index come from the team's own index, not from
                        // the loop position.
                        var color = Core.Instance.teamColors[ruleset.teams[i].index].mainColor;
                        color.a = 0.25f;
                        playerSlots[i].background.color = color;
                        playerSlots[i].playerIndex = ruleset.teams[i].index;
                    }
                    Destroy(firstPlayerSlot.gameObject);
                }
                break;
        }
    }

    void Update() {
        var type = Selnoto.PVP.PVPDatabase.CurrentRuleset.gameType;
        switch (type) {
            case PVPGameType.PVP:
                // Loops up to maxPlayers, so playerSlots needs at least that many entries; the
                // Count check guards only the PlayersManager list.
                for(int i = 0; i < PlayersManager.maxPlayers; i++) {
                    if(playerSlots[i].status == PVPHUDPlayerSlot.PVPHUDPlayerStatus.Dead && i < PlayersManager.Instance.playerSlots.Count && PlayersManager.Instance.playerSlots[i].isActive) {
                        // The left shoulder steps the loadout by +1 and the right shoulder by -1,
                        // and only while this HUD slot is marked Dead.
                        if(PlayersManager.Instance.playerSlots[i].input.GetButtonDown(RWAction.UILeftShoulder)) {
                            PVPDatabase.ChangeLoadout(i, 1);
                        }
                        if (PlayersManager.Instance.playerSlots[i].input.GetButtonDown(RWAction.UIRightShoulder)) {
                            PVPDatabase.ChangeLoadout(i, -1);;
                        }
                    }
                }
                break;
        }
    }
}
