/// <summary>
/// Action ids under the names the PVP game uses; the ids are RewiredActions'. KICK is the mech's
/// melee attack, which also respawns a dead player in PVP.
/// </summary>
public static class PlayerInput
{
	public enum Button
	{
		KICK = RewiredActions.Melee,
	}
}
