/// <summary>
/// Action ids under the names the level menu uses; the ids are RewiredActions'.
/// </summary>
public static class Controls
{
	public static class Action
	{
		public const int Submit = RewiredActions.Continue;
	}
}
