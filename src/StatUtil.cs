/*
 * Defines the game statistics and answers queries as floats, either from the running Game and
 * player controllers or, with saveStat, from the session's save data. GetGameStat handles shared
 * stats itself and sends the rest to GetPlayerStat. GetPlayerStat reads one player's PlayerStats,
 * or combines all active players' values with Sum, Avg, Min or Max. Flags come back as 1 or 0, and
 * any request with no matching case or data source logs an error and returns 0.
 */
using UnityEngine;

/// <summary>
/// Each value is either shared, according to IsSharedStat, or per-player. GetStatType says whether
/// its float result is a 0/1 flag, a whole number or a real value.
/// </summary>
public enum GameStat
{
	LevelType, //if you make a change here, change Game.gameModeString as well
	LevelCompleted,
	TimePlayed,
	FuelGained,
	PlayerCount,
	ActivePlayers,
	AllActive,
	AlivePlayers,
	AllAlive,

	Wins,
	Losses,
	LevelsPlayed,
	MinPlayers,
	MaxPlayers,

	Active,
	Alive,

	Kills,
	PartsLost,
	Deaths,
	DamageTaken,
	Healed,

	SelfDamage,
	SelfPartsLost,
	Suicides,

	FriendlyDamage,
	FriendlyPartsLost,
	FriendlyKills,
	FriendlyHealed,

	CarsDestroyed,

	GeneratorDamage,
	GeneratorsDestroyed,
	VotePillarDamage
}

/// <summary>
/// Shared stats ignore the operator. For per-player stats, any operator other than Value combines
/// over active players and ignores playerIndex.
/// </summary>
public enum StatOperator
{
	Value,
	Sum,
	Min,
	Max,
	Avg
}

public enum StatType
{
	Bool, Int, Float
}

public static class StatUtil
{
	/// <summary>
	/// A player index of −1 means no particular player, which with Value fails for per-player
	/// stats.
	/// </summary>
	public static float GetGameStat(GameStat stat, bool saveStat = false)
	{
		return GetGameStat(stat, -1, StatOperator.Value, saveStat);
	}
	public static float GetGameStat(GameStat stat, StatOperator op, bool saveStat = false)
	{
		return GetGameStat(stat, -1, op, saveStat);
	}
	public static float GetGameStat(GameStat stat, int playerIndex, bool saveStat = false)
	{
		return GetGameStat(stat, playerIndex, StatOperator.Value, saveStat);
	}

	/// <summary>
	/// A non-negative index with Value reads one player; anything else aggregates. Active and Alive
	/// are answered only from live controllers; with saveStat they fall through to the error.
	/// </summary>
	static float GetPlayerStat(GameStat stat, int playerIndex, StatOperator op, bool saveStat)
	{
		if(playerIndex > -1 && op == StatOperator.Value)
		{
			if(Singleton<Game>.Exists && !saveStat)
			{
				switch(stat)
				{
				case GameStat.Active:
					return PlayersManager.GetSlot(playerIndex).info.playerController.isActive ? 1 : 0;
				case GameStat.Alive:
					return PlayersManager.GetSlot(playerIndex).info.playerController.isDead ? 0 : 1;
				}
			}

			// Save data is indexed by the same player slot. Live values come from that slot's
			// controller stats and exist only while a Game is present.
			PlayerStats target = null;
			if(saveStat)
				target = Session.current.save.playerStats[playerIndex];
			else if(Singleton<Game>.Exists)
				target = PlayersManager.GetSlot(playerIndex).info.playerController.stats;
			if(target != null)
			{
				switch(stat)
				{
				case GameStat.Kills:
					return target.kills;
				case GameStat.PartsLost:
					return target.partsLost;
				case GameStat.Deaths:
					return target.deaths;
				case GameStat.DamageTaken:
					return target.damageTaken;
				case GameStat.Healed:
					return target.healedDamage;

				case GameStat.SelfDamage:
					return target.selfDamage;
				case GameStat.SelfPartsLost:
					return target.selfPartsLost;
				case GameStat.Suicides:
					return target.suicides;

				case GameStat.FriendlyPartsLost:
					return target.friendlyPartsLost;
				case GameStat.FriendlyKills:
					return target.friendlyKills;
				case GameStat.FriendlyDamage:
					return target.friendlyDamage;
				case GameStat.FriendlyHealed:
					return target.friendlyHealed;

				case GameStat.CarsDestroyed:
					return target.carsDestroyed;
				case GameStat.GeneratorDamage:
					return target.generatorDamage;
				case GameStat.GeneratorsDestroyed:
					return target.generatorsDestroyed;
				case GameStat.VotePillarDamage:
					return target.votePillarDamage;
				}
			}
		}
		else
		{
			// Collects active slots out of exactly four, taken from save data or from live
			// PlayersManager slots.
			var players = new System.Collections.Generic.List<int>();
			if(saveStat)
			{
				for(int i = 0; i < 4; i++)
				{
					if(Session.current.save.activeSlots[i])
						players.Add(i);
				}
			}
			else if(Singleton<Game>.Exists)
			{
				for(int i = 0; i < 4; i++)
				{
					if(PlayersManager.GetSlot(i).isActive)
						players.Add(i);
				}
			}

			// The first player's value seeds the result, and each extra player is read with Value.
			// Values 3, 5 and 10 give Sum 18, Avg 6, Min 3 and Max 10. With no active players,
			// this falls through to the error.
			if(players.Count > 0)
			{
				float value = GetPlayerStat(stat, players[0], StatOperator.Value, saveStat);
				switch(op)
				{
				case StatOperator.Sum:
					for(int i = 1; i < players.Count; i++)
						value += GetPlayerStat(stat, players[i], StatOperator.Value, saveStat);
					return value;
				case StatOperator.Avg:
					for(int i = 1; i < players.Count; i++)
						value += GetPlayerStat(stat, players[i], StatOperator.Value, saveStat);
					return value / players.Count;
				case StatOperator.Min:
					for(int i = 1; i < players.Count; i++)
						value = Mathf.Min(value, GetPlayerStat(stat, players[i], StatOperator.Value, saveStat));
					return value;
				case StatOperator.Max:
					for(int i = 1; i < players.Count; i++)
						value = Mathf.Max(value, GetPlayerStat(stat, players[i], StatOperator.Value, saveStat));
					return value;
				}
			}
		}

		// Reached for a stat with no case, a missing data source, no active players, or Value
		// without a player index.
		Debug.LogError("Invalid stat request (Stat: " + stat +
			", Player: " + playerIndex +
			", Operator: " + op +
			", Save: " + saveStat + ")");
		return 0;
	}
	/// <summary>
	/// Shared stats are answered here and ignore playerIndex and op; all others go to
	/// GetPlayerStat.
	/// </summary>
	public static float GetGameStat(GameStat stat, int playerIndex, StatOperator op, bool saveStat = false)
	{
		if(!IsSharedStat(stat))
			return GetPlayerStat(stat, playerIndex, op, saveStat);

		// Always read from the current session's level, whether or not saveStat is set.
		if(stat == GameStat.LevelType)
			return (float)Session.current.currentLevel.difficultyInfo.levelType;

		// Wins, Losses, LevelsPlayed and MinPlayers exist only in save data, and there PlayerCount
		// returns the saved maximum. LevelCompleted, FuelGained and the active and alive counts
		// exist only live.
		if(saveStat)
		{
			SaveData save = Session.current.save;
			switch(stat)
			{
			case GameStat.TimePlayed:
				return (float)save.stats.timePlayed;
			case GameStat.Wins:
				return save.stats.wins;
			case GameStat.Losses:
				return save.stats.losses;
			case GameStat.LevelsPlayed:
				return save.levelsPlayed;
			case GameStat.MinPlayers:
				return save.stats.minPlayers;
			case GameStat.PlayerCount:
			case GameStat.MaxPlayers:
				return save.stats.maxPlayers;
			}
		}
		else if(Singleton<Game>.Exists)
		{
			var game = Singleton<Game>.Instance;
			switch(stat)
			{
			case GameStat.LevelCompleted:
				return game.gameState == Game.GameState.LevelCompleted ? 1 : 0;
			case GameStat.TimePlayed:
				return (float)Game.timePlayed;
			// Counts through PlayersManager, whereas ActivePlayers below counts enabled players in
			// game.players that are active.
			case GameStat.PlayerCount:
				return PlayersManager.GetActivePlayerCount();
			case GameStat.FuelGained:
				return game.fuelGained;

			case GameStat.ActivePlayers:
				int activePlayers = 0;
				// Disabled players are ignored by all four counts. AllActive and AllAlive return 1
				// when no player is enabled.
				foreach(var player in game.players)
				{
					if(player.enabled && player.isActive)
						activePlayers++;
				}
				return activePlayers;
			case GameStat.AllActive:
				foreach(var player in game.players)
				{
					if(player.enabled && !player.isActive)
						return 0;
				}
				return 1;
			case GameStat.AlivePlayers:
				int alivePlayers = 0;
				foreach(var player in game.players)
				{
					if(player.enabled && !player.isDead)
						alivePlayers++;
				}
				return alivePlayers;
			case GameStat.AllAlive:
				foreach(var player in game.players)
				{
					if(player.enabled && player.isDead)
						return 0;
				}
				return 1;
			}
		}

		Debug.LogError("Stat \"" + stat + "\" is not implemented or data source instance is missing.");
		return 0;
	}
	/// <summary>
	/// Lists the flags and whole-number stats. Every other stat, such as TimePlayed, FuelGained,
	/// damage and healing, is a float.
	/// </summary>
	public static StatType GetStatType(GameStat stat)
	{
		switch(stat)
		{
		case GameStat.LevelCompleted:
		case GameStat.Active:
		case GameStat.AllActive:
		case GameStat.Alive:
		case GameStat.AllAlive: return StatType.Bool;

		case GameStat.LevelType:
		case GameStat.PlayerCount:
		case GameStat.ActivePlayers:
		case GameStat.AlivePlayers:
		case GameStat.Kills:
		case GameStat.PartsLost:
		case GameStat.Deaths:
		case GameStat.SelfPartsLost:
		case GameStat.Suicides:
		case GameStat.FriendlyPartsLost:
		case GameStat.FriendlyKills:
		case GameStat.Wins:
		case GameStat.Losses:
		case GameStat.LevelsPlayed:
		case GameStat.MinPlayers:
		case GameStat.MaxPlayers:
		case GameStat.CarsDestroyed:
		case GameStat.GeneratorsDestroyed: return StatType.Int;
		}
		return StatType.Float;
	}
	/// <summary>
	/// True for the fourteen level- and session-wide stats. Every other stat, including Active and
	/// Alive, is read per player.
	/// </summary>
	public static bool IsSharedStat(GameStat stat)
	{
		switch(stat)
		{
		case GameStat.LevelType:
		case GameStat.LevelCompleted:
		case GameStat.TimePlayed:
		case GameStat.FuelGained:
		case GameStat.PlayerCount:
		case GameStat.ActivePlayers:
		case GameStat.AllActive:
		case GameStat.AlivePlayers:
		case GameStat.AllAlive:
		case GameStat.Wins:
		case GameStat.Losses:
		case GameStat.LevelsPlayed:
		case GameStat.MinPlayers:
		case GameStat.MaxPlayers: return true;
		}
		return false;
	}
}
