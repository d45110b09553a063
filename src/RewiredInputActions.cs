/// <summary>
/// Menu action ids under the names the main menu and the loadout page use; the ids are
/// RewiredActions'. MENU_START opens the page's intro, like Help does on the ability page.
/// </summary>
public static class RewiredInputActions
{
	public const int MENU_TOP = RewiredActions.Up;
	public const int MENU_BOTTOM = RewiredActions.Down;
	public const int MENU_START = RewiredActions.Help;
	public const int MENU_ROTATE = RewiredActions.PreviewX;
}
