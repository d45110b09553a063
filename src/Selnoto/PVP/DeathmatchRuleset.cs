/*
 * Keeps per-player kill and death counts for a free-for-all match and ends the match when one
 * player's kills reach the score limit or the time limit runs out. It also announces the last
 * three kills on screen. Initialize builds the stats array, indexed like game.players, before the
 * base call stores the game. Both ending paths fill winnerInfo through UpdateWinnerInfo before
 * handing it to game.FinishGame.
 */
using UnityEngine;

namespace Selnoto.PVP
{
	public class DeathmatchRuleset : PVPRuleset
	{
		public override void Initialize(PVPGame game)
		{
			// One entry per player; entries for null players stay null.
			playerStats = new PVPPlayerStats[game.players.Count];
			for (int i = 0; i < game.players.Count; i++)
			{
				if (null != game.players[i])
				{
					playerStats[i] = new PVPPlayerStats
					{
						player = game.players[i].info,
						kills = 0,
						deaths = 0
					};
				}
			}
			base.Initialize(game);
		}

		public override void OnPlayerScored(PlayerController killer, PlayerController target)
		{
			if (null != killer)
			{
				// Stats are looked up by the killer's playerIndex, so that index must fall inside
				// the array built in Initialize.
				playerStats[killer.info.playerIndex].kills++;
				// A limit of 0 turns the score limit off.
				if (playerStats[killer.info.playerIndex].kills >= game.modifiers.playerScoreLimit && game.modifiers.playerScoreLimit > 0)
				{
					UpdateWinnerInfo();
					game.FinishGame(FinishPVPGameReason.ScoreLimitExceeded, winnerInfo);
				}
			
				if (game.modifiers.playerScoreLimit > 0)
				{
					// minScoreAnnounced is shared by all players, so each count is announced once
					// per match. With a limit of 10, anyone's seventh kill shows "3 KILLS LEFT"
					// and later seventh kills stay silent.
					var left = game.modifiers.playerScoreLimit - playerStats[killer.info.playerIndex].kills;
					if (left <= 3 && left > 0 && left < minScoreAnnounced)
					{
						minScoreAnnounced = left;
						PVPScreenAnnouncer.instance.Announce(left + " KILL" + (left > 1 ? "S" : "") + " LEFT", 0.25f);
					}
				}
			}
			playerStats[target.info.playerIndex].deaths++;
		}

		public override void OnTimeLimitExceeded()
		{
			UpdateWinnerInfo();
			game.FinishGame(FinishPVPGameReason.TimeLimitExceeded, winnerInfo);
		}

		protected override void UpdateWinnerInfo()
		{
			winnerInfo = new PVPMatchWinnerInfo();
			
			// best starts at 0, so if nobody scored, every stats entry lands in names and the
			// result is Loss. Kills of 3, 5 and 5 give best 5, two names and a Tie.
			int best = 0;
			for (int i = 0; i < playerStats.Length; i++)
			{
				if (null != playerStats[i] && playerStats[i].kills > best)
				{
					best = playerStats[i].kills;
					winnerInfo.intScore = best;
					winnerInfo.endResult = PVPGameEndResult.Victory;
				}
			}

			for (int i = 0; i < playerStats.Length; i++)
			{
				if (null != playerStats[i] && playerStats[i].kills == best)
					winnerInfo.names.Add(playerStats[i].player.name);
			}

			winnerInfo.endResult = best == 0 ? PVPGameEndResult.Loss
							: (winnerInfo.names.Count > 1 ? PVPGameEndResult.Tie : PVPGameEndResult.Victory);

			base.UpdateWinnerInfo();
		}

		public override void UpdateResultScreen()
		{
			base.UpdateResultScreen();
		}

		protected override void Update()
		{
			base.Update();
		}
	}
}
