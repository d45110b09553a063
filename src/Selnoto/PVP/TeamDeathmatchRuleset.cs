/*
 * Counts kills per player and per team, ends the match when a team reaches the team score limit or
 * the time limit runs out, and lists every team tied for the best score. Stats are built before
 * the base Initialize, which forms the teams from active players.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace Selnoto.PVP
{
	public class TeamDeathmatchRuleset : TeamGameRuleset
	{
		public override void Initialize(PVPGame game)
		{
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

		protected override void Update()
		{
			base.Update();
		}

		public override void OnPlayerScored(PlayerController killer, PlayerController target)
		{
			// Friendly kills score nothing and are not counted as deaths.
			if (null != killer && killer.info.teamID == target.info.teamID)
				return;
			playerStats[target.info.playerIndex].deaths++;
			if (null != killer)
			{
				// Both the player's kills and the team's score grow; the loop stops at the first
				// team with a matching index.
				playerStats[killer.info.playerIndex].kills++;
				for (int i = 0; i < teams.Count; i++)
				{
					if (teams[i].index == killer.info.teamID)
					{
						teams[i].score++;
						if (game.modifiers.teamScoreLimit > 0)
						{
							var left = game.modifiers.teamScoreLimit - teams[i].score;
							// The same countdown as the free-for-all rules, driven by team score.
							// With a limit of 20, the team's 17th point shows "3 KILLS LEFT".
							if (left <= 3 && left > 0 && left < minScoreAnnounced)
							{
								minScoreAnnounced = left;
								PVPScreenAnnouncer.instance.Announce(left + " KILL" + (left > 1 ? "S" : "") + " LEFT", 0.25f);
							}
						}
						// A limit of 0 disables the team score limit.
						if (game.modifiers.teamScoreLimit > 0 && teams[i].score >= game.modifiers.teamScoreLimit)
						{
							UpdateWinnerInfo();
							game.FinishGame(FinishPVPGameReason.ScoreLimitExceeded, winnerInfo);
						}
						break;
					}
				}
			}
		}

		protected override void UpdateWinnerInfo()
		{
			winnerInfo = new PVPMatchWinnerInfo();
			// best starts at 0, so if no team scored, every team is listed and the result is Loss.
			// Scores of 4, 4 and 2 give two names and a Tie.
			int best = 0;
			for (int i = 0; i < teams.Count; i++)
			{
				if (teams[i].score > best)
				{
					best = teams[i].score;
					winnerInfo.intScore = best;
					winnerInfo.endResult = PVPGameEndResult.Victory;
				}
			}

			for (int i = 0; i < teams.Count; i++)
			{
				if (teams[i].score == best)
					winnerInfo.names.Add(Singleton<Core>.Instance.teamNames[teams[i].index]);
			}

			winnerInfo.endResult = ((best == 0) ? PVPGameEndResult.Loss 
				:	winnerInfo.names.Count > 1 ? PVPGameEndResult.Tie
				: PVPGameEndResult.Victory);

			base.UpdateWinnerInfo();
		}

		public override void OnTimeLimitExceeded()
		{
			UpdateWinnerInfo();

			game.FinishGame(FinishPVPGameReason.TimeLimitExceeded, winnerInfo);
		}
	}
}
