/*
 * Groups active players into teams by teamID for team rule sets, and finds a team by that id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace Selnoto.PVP
{
	public class PVPTeam
	{
		public int index;
		public List<PlayerController> players;
		public int score;
	}

	public class TeamGameRuleset : PVPRuleset
	{
		public List<PVPTeam> teams;

		public PVPTeam GetTeamByIndex(int index)
		{
			for (int i = 0; i < teams.Count; i++)
			{
				if (teams[i].index == index)
					return teams[i];
			}
			return null;
		}

		public override void Initialize(PVPGame game)
		{
			teams = new List<PVPTeam>();
			// The base call comes first, so game and the announcement counter are set before teams
			// are filled.
			base.Initialize(game);
			// Teams appear in the order of their first active player. A teamID with no active
			// player gets no team, and GetTeamByIndex returns null for it.
			for (int i = 0; i < game.players.Count; i++)
			{
				if (game.players[i].info.slot.isActive)
				{
					int team = game.players[i].info.teamID;
					bool foundNewTeam = true;
					for (int j = 0; j < teams.Count; j++)
					{
						if (teams[j].index == team)
						{
							foundNewTeam = false;
							teams[j].players.Add(game.players[i]);
							break;
						}
					}
					if (foundNewTeam)
					{
						teams.Add(new PVPTeam
						{
							index = team,
							players = new List<PlayerController>(),
							score = 0
						});
						teams[teams.Count - 1].players.Add(game.players[i]);
					}
				}
			}
		}
	}
}
