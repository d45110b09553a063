namespace Selnoto.PVP
{
	/// <summary>
	/// PVP and FFA are the same free-for-all: the HUD and the game name it PVP, the lobby card FFA.
	/// </summary>
	public enum PVPGameType
	{
		PVP,
		Team,
		FFA = PVP,
	}
}
