/*
 * Base for match rules. It holds the result and HUD prefabs, per-player stats and the winner
 * record, and announces the final seconds of a timed match. Subclasses fill playerStats and
 * winnerInfo. PVPGame calls Initialize once after building its players, then OnPlayerScored for
 * each kill and OnTimeLimitExceeded when time runs out; UpdateResultScreen hides the HUD and
 * passes the ruleset to the result screen.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Selnoto.PVP
{
	public enum PVPGameEndResult
	{
		Loss,
		Tie,
		Victory
	}

	public class PVPMatchWinnerInfo
	{
		public PVPGameEndResult endResult;
		public int intScore;
		public float floatScore;
		/// <summary>
		/// Every name sharing the best score; more than one name means a tie.
		/// </summary>
		public List<string> names = new List<string>();
	}

	public class PVPPlayerStats
	{
		public PlayerInfo player;
		public int kills;
		public int deaths;

		public float KD
		{
			// With no deaths the ratio is the kill count.
			get { return deaths == 0 ? (float)kills : (float)kills / (float)deaths; }
		}
	}

	public class PVPRuleset : MonoBehaviour
	{
		public PVPGameType gameType;
		public PVPGame.PVPGameMode gameMode;
		public string gameModeName = "Unnamed";

		[HideInInspector]
		public PVPGame game;

		public PVPResultScreen resultScreen;
		public PVPHUD hud;

		public PVPPlayerStats[] playerStats;
		/// <summary>
		/// Only counts below this are announced, so starting at 4 lets 3, 2 and 1 through once
		/// each.
		/// </summary>
		protected int minScoreAnnounced = 4;

		internal PVPMatchWinnerInfo winnerInfo;
		private int lastSeconds;

		public virtual void Initialize(PVPGame game)
		{
			// Reset here so that a new match announces again.
			minScoreAnnounced = 4;
			this.game = game;
		}

		protected virtual void Update()
		{
			if (Singleton<Game>.Exists && Singleton<Game>.Instance.gameState == Game.GameState.Running)
			{
				if (PVPDatabase.gameModifiers.timeLimit > 0f)
				{
					int seconds = (int)game.elapsedTime;
					// Runs once per whole second of elapsedTime. With a 60 s limit, once elapsed
					// time passes 49 the time left truncates to 10 and "10 SECONDS LEFT" shows; 5
					// down to 1 follow.
					if (seconds != lastSeconds)
					{
						int timeleft = (int)(game.modifiers.timeLimit - game.elapsedTime);
						if (timeleft == 10)
						{
							PVPScreenAnnouncer.instance.Announce("10 SECONDS LEFT", 0.25f);
						}
						else if (timeleft <= 5 && timeleft > 0)
						{
							PVPScreenAnnouncer.instance.Announce(timeleft.ToString(), 0.25f);
						}
					}
					lastSeconds = seconds;
				}
			}
		}

		public virtual void OnPlayerScored(PlayerController killer, PlayerController target)
		{ }

		public virtual void OnTimeLimitExceeded()
		{ }

		public int maxTeams;

		protected virtual void UpdateWinnerInfo()
		{}

		public virtual void UpdateResultScreen()
		{
			hud.gameObject.SetActive(false);
			resultScreen.SetStats(this);
		}
	}
}
