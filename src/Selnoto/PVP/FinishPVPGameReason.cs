/*
 * Lists the two reasons a PVP game finishes: the score limit or the time limit.
 */
namespace Selnoto.PVP
{
	public enum FinishPVPGameReason
	{
		ScoreLimitExceeded,
		TimeLimitExceeded,
	}
}
