/// <summary>
/// Action ids under the names the pause menu and the PVP HUD use; the ids are RewiredActions'.
/// Neg is up (previous item), Pos is down (next item).
/// </summary>
public static class RWAction
{
	public const int UIVerticalNeg = RewiredActions.Up;
	public const int UIVerticalPos = RewiredActions.Down;
	public const int UILeftShoulder = RewiredActions.PrevCategory;
	public const int UIRightShoulder = RewiredActions.NextCategory;
	public const int SystemPause = RewiredActions.Pause;
	public const int SystemStart = RewiredActions.StartGame;
}
