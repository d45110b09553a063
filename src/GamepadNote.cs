/// <summary>
/// Rumble pulse ids by number, as the player's hit, part-loss and death vibrations name them;
/// the ids are GamepadPulse's.
/// </summary>
public static class GamepadNote
{
	public const int _1 = GamepadPulse.Damage;
	public const int _2 = GamepadPulse.PartLost;
	public const int _3 = GamepadPulse.Death;
}
