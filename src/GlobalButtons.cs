/// <summary>
/// Menu action ids under the names some menus use; the ids are RewiredActions'.
/// </summary>
public static class GlobalButtons
{
	public const int UI_ACCEPT = RewiredActions.Continue;
	public const int UI_UP = RewiredActions.Up;
	public const int UI_DOWN = RewiredActions.Down;
}
