/// <summary>
/// Deletes the run's save when shown if saving is allowed; on Continue it clears players, resets
/// the cursor and loads the menu.
/// </summary>
public class GameOverResultScreen : MenuView
{
    protected override void OnShow()
    {
        if(PlayersManager.canSave) SavesManager.DeleteSave(Session.current.save.file);
    }

    protected override void OnUpdate()
    {
        if(input.GetButtonDown("Continue"))
        {
            PlayersManager.ClearPlayers();
            CCursor.instance.type = CCursor.Type.Cursor;
            Menu.Load("menu");
        }
    }
}
