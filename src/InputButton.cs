/// <summary>
/// Gameplay action ids under the names the pickups use; the ids are RewiredActions'.
/// </summary>
public static class InputButton
{
	/// <summary>
	/// Picking up parts and power-ups: the Interact button, whose glyph the pickup prompt shows.
	/// </summary>
	public const int Action = RewiredActions.Interact;
}
