/*
 * Holds one HUD entry with a player or team index, a score caption and an alive or dead status
 * that PVPHUD reads before it allows loadout changes. The On methods are called from outside to
 * update the score text and the status. Each frame the entry hides itself once its PVP player is
 * inactive, or once its team is not found in the team ruleset.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPHUDPlayerSlot : MonoBehaviour {

    public PVPHUDPlayerStatus status;
    public int playerIndex;
    public Image background;
    public Text scoreCaption;
    public GameObject statsView;

    public enum PVPHUDPlayerStatus {
        Alive, Dead
    }

    // Use this for initialization
    void Start() {
        statsView.SetActive(true);
        
        scoreCaption.text = "0";
        // Every slot starts Alive with a score of 0 until the On callbacks change it.
        status = PVPHUDPlayerStatus.Alive;
    }

    // Update is called once per frame
    void Update() {
        var type = Selnoto.PVP.PVPDatabase.CurrentRuleset.gameType;
        switch (type) {
            case Selnoto.PVP.PVPGameType.PVP:
                // In PVP mode playerIndex is used as a position in PlayersManager's slot list.
                if(!PlayersManager.Instance.playerSlots[playerIndex].isActive) {
                    gameObject.SetActive(false);
                }
                break;

            case Selnoto.PVP.PVPGameType.Team:
                var ruleset = Selnoto.PVP.PVPDatabase.CurrentRuleset as Selnoto.PVP.TeamGameRuleset;
                // In Team mode playerIndex is treated as a team index, so a slot hides when
                // GetTeamByIndex finds no such team.
                if (null != ruleset && null == ruleset.GetTeamByIndex(playerIndex)) {
                    gameObject.SetActive(false);
                }
                break;
        }
    }

    public void OnPlayerScored(int newScore) {
        scoreCaption.text = newScore.ToString();
    }

    public void OnPlayerDied() {
        status = PVPHUDPlayerStatus.Dead;
    }

    public void OnPlayerRespawned() {
        status = PVPHUDPlayerStatus.Alive;
    }

}
