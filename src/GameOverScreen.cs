/// <summary>
/// On Continue, turns off interaction, plays the quit sound and exits to the loadout menu.
/// </summary>
public class GameOverScreen : MenuView
{
    protected override void OnUpdate()
    {
        if(input.GetButtonDown("Continue"))
        {
            SetInteractable(false);
            MenuSounds.Play(MenuSounds.Event.Quit);
            Singleton<Game>.Instance.ExitToMenu("LoadoutMenu");
        }
    }
}
