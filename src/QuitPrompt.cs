/// <summary>
/// Handles the in-game quit confirmation. Quit ends the game and exits to the competitive setup or
/// the level menu. Back closes the prompt and re-pauses. The prompt closes while a disconnect popup
/// is open.
/// </summary>
public class QuitPrompt : MenuView
{
    public UIButton quitButton;
    public UIButton backButton;

    protected override void OnInitialize()
    {
        quitButton.onClick += (b)=>{
            Game.Instance.gameState = Game.GameState.GameOver;
            if(Game.Instance.isCompetitve)
                Game.Instance.ExitToMenu("CompetitiveSetup");
            else
            {
                // Outside competitive mode, post-game handling runs and the session is saved
                // before exiting to LevelMenu.
                SetInteractable(false);
                Game.Instance.OnPostGame();
                Session.current.Save();
                Game.Instance.ExitToMenu("LevelMenu");
            }
        };

        backButton.onClick += (b)=>{
            Hide();
            GameUI.Instance.Pause(true);
        };
    }

    protected override void OnUpdate()
    {
        if(Core.skipInputFrame)
            return;

        if(DisconnectPopup.isOpen)
            Hide(); 
    }
}
