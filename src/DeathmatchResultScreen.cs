/*
 * Fills in the deathmatch results screen. SetStats writes the winner banner, sets up two stat tabs
 * (kills and deaths) and wires the buttons, then draws the ring chart for the selected tab. Both
 * the prev/next buttons and the category inputs in Update step the tab and redraw the chart from
 * the stored ruleset. Rematch fades out and loads the local multiplayer scene through the loading
 * scene, while exit returns to the competitive setup menu.
 */
using Selnoto.PVP;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DeathmatchResultScreen : PVPResultScreen
{
    public Text winnerNameText;
    public RingChart statsChart;
    public TabScroll statScroll;

    private PVPRuleset _ruleset;

    public UIButton rematchButton;
    public UIButton exitButton;
    public UIButton prevStatButton;
    public UIButton nextStatButton;
    
    public override void SetStats(PVPRuleset ruleset)
    {
        // No winner info leaves the banner blank, and a winner with zero score gets the taunt. One
        // name is a win and several names are a tie.
        if (ruleset.winnerInfo == null)
            winnerNameText.text = "";
        else if (ruleset.winnerInfo.intScore == 0)
            winnerNameText.text = "THAT WAS PATHETIC!";
        else if (ruleset.winnerInfo.names.Count == 1)
            winnerNameText.text = ruleset.winnerInfo.names[0] + " WINS!";
        else
        {
            winnerNameText.text = "THE GAME WAS TIED BETWEEN\n";

            for (int i = 0; i < ruleset.winnerInfo.names.Count; i++)
                winnerNameText.text += ruleset.winnerInfo.names[i] + (i == 4 ? "\n" : " ");
        }
        
        statScroll.items.Clear();
        // The stateIndex values 0 and 1 must stay in step with the cases that UpdateStatsChart
        // switches on.
        statScroll.items.Add(new TabScrollItemData
        {
            stateIndex = 0,
            title = "Kills"
        });
        statScroll.items.Add(new TabScrollItemData
        {
            stateIndex = 1,
            title = "Deaths"
        });

        rematchButton.onClick += (b) =>
        {
            // Blocks further input on this screen while the scene change starts.
            interactable = false;
            
            GameUI.Instance.menuUIFade.FadeIn(() =>
            {
                LoadingScreen.sceneToLoad = "localmultiplayer";
                SceneManager.LoadScene("loading");
            });
        };

        exitButton.onClick += (b) =>
        {
            interactable = false;

            Game.Instance.ExitToMenu("CompetitiveSetup");
        };
        
        nextStatButton.onClick += (b) =>
        {
            statScroll.Next();
            // Uses the stored `_ruleset`, which is set below before any click can arrive.
            UpdateStatsChart(_ruleset);
        };

        prevStatButton.onClick += (b) =>
        {
            statScroll.Prev();
            UpdateStatsChart(_ruleset);
        };
        
        // Drawn from the parameter because `_ruleset` has not been assigned yet at this point.
        UpdateStatsChart(ruleset);

        _ruleset = ruleset;
        
        base.SetStats(ruleset);
    }

    protected override void Update()
    {
        // Category inputs only switch tabs on the game-over screen of a competitive game.
        if (Game.Exists && Game.Instance.isCompetitve && Game.Instance.gameState == Game.GameState.GameOver)
        {
            if (CInput.GetButtonDown(RewiredActions.PrevCategory))
            {
                statScroll.Prev();
                UpdateStatsChart(_ruleset);
            }

            if (CInput.GetButtonDown(RewiredActions.NextCategory))
            {
                statScroll.Next();
                UpdateStatsChart(_ruleset);
            }
        }

        base.Update();
    }

    void UpdateStatsChart(PVPRuleset ruleset)
    {
        if (null == ruleset)
            return;

        if (null == ruleset.game)
            return;

        Color[] colors = new Color[ruleset.game.players.Count];
        Color[] colors2 = new Color[ruleset.game.players.Count];

        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = ruleset.game.players[i].info.color.mainColor;
            // Every player's secondary colour is the same light grey, 240/255 on each channel.
            colors2[i] = new Color(240.0f / 255.0f, 240.0f / 255.0f, 240.0f / 255.0f, 1.0f);
        }

        statsChart.SetColors(colors, colors2);

        int totalKills = 0;
        int totalDeaths = 0;

        float[] killsPercentage = new float[ruleset.game.players.Count];
        float[] deathsPercentage = new float[ruleset.game.players.Count];

        float[] kills = new float[ruleset.game.players.Count];
        float[] deaths = new float[ruleset.game.players.Count];

        for (int i = 0; i < ruleset.game.players.Count; i++)
        {
            // Assumes playerStats has an entry at each player index, in the same order as players.
            totalKills += ruleset.playerStats[i].kills;
            totalDeaths += ruleset.playerStats[i].deaths;

            kills[i] = ruleset.playerStats[i].kills;
            deaths[i] = ruleset.playerStats[i].deaths;
        }

        // With no kills or no deaths at all, the shares cannot be computed. The method returns
        // early and leaves the chart with whatever values it had before.
        if (totalKills == 0 || totalDeaths == 0)
            return;

        for (int i = 0; i < ruleset.game.players.Count; i++)
        {
            // Each player's share of the total. For example, kills of 3 and 1 give 0.75 and 0.25;
            // the raw counts are passed alongside them as labels.
            killsPercentage[i] = ruleset.playerStats[i].kills / (float)totalKills;
            deathsPercentage[i] = ruleset.playerStats[i].deaths / (float)totalDeaths;
        }

        // Uses targetIndex, so the chart shows the tab being moved to even while the scroll is
        // still easing.
        switch (statScroll.targetIndex)
        {
            case /*Kills*/ 0:
                statsChart.SetValuesWithAbsoluteValueLabels(killsPercentage, kills, true);
                break;
            case /*Deaths*/ 1:
                statsChart.SetValuesWithAbsoluteValueLabels(deathsPercentage, deaths, true);
                break;
        }
    }
}
