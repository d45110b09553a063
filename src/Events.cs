/*
 * Reports gameplay events to the platform log and turns them into Steam statistics and
 * achievements. Counter-based achievements follow one pattern: read the stat, read whether each
 * linked achievement is already earned, write the increased stat, then ask
 * PlatformSupport.SteamAchievementHelper.CheckAchievement to evaluate only those not yet earned.
 * One-off achievements go straight to PlatformSupport.AchievementManager.UnlockAchievement when
 * their condition matches. Stat and achievement names are literal strings that must match the
 * names defined for the app on Steam and the constants in Achievements.
 */
using System.Diagnostics;

public static class Events
{
	/// <summary>
	/// Only logs; none of these parameters affect stats or achievements.
	/// </summary>
	public static void SendLevelStart(int userId, string SaveId, int LevelId, int LevelType, int ChapterId, string ChapterName, int Difficulty, int NumberOfPlayers, bool SameParts)
	{
		PlatformSupport.PlatformManager.Log("SendLevelStart(user: " + userId + ", SaveId: " + SaveId + ", LevelId: " + LevelId + ", LevelType: " + LevelType + ", ChapterId: " + ChapterId + ", ChapterName: " + ChapterName + ", Difficulty: " + Difficulty + ", NumberOfPlayers: " + NumberOfPlayers + ", SameParts: " + SameParts + ")");
	}

	public static void SendLevelUp(int userId, int Level)
	{
		PlatformSupport.PlatformManager.Log("SendLevelUp(user: " + userId + ", Level: " + Level + ")");
		int pStat;
		Steamworks.SteamUserStats.GetStat("MaxLevel", out pStat);
		// MaxLevel only ever rises. With a stored 5, Level 6 writes 6 and checks the four level
		// achievements, while Level 5 or lower does nothing beyond the log.
		if (Level > pStat)
		{
			// Earned flags are read before SetStat, so the checks below run only for achievements
			// that were still locked when the new level arrived.
			bool pAchieved;
			Steamworks.SteamUserStats.GetAchievement("Machine_servant", out pAchieved);
			bool pAchieved2;
			Steamworks.SteamUserStats.GetAchievement("Automata", out pAchieved2);
			bool pAchieved3;
			Steamworks.SteamUserStats.GetAchievement("Android", out pAchieved3);
			bool pAchieved4;
			Steamworks.SteamUserStats.GetAchievement("Mr_Roboto", out pAchieved4);
			Steamworks.SteamUserStats.SetStat("MaxLevel", Level);
			if (!pAchieved)
			{
				PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Machine_servant");
			}
			if (!pAchieved2)
			{
				PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Automata");
			}
			if (!pAchieved3)
			{
				PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Android");
			}
			if (!pAchieved4)
			{
				PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Mr_Roboto");
			}
		}
	}

	public static void SendPlayerDeath(int userId, DamageSource KilledBy, string KilledWith, int Difficulty)
	{
		PlatformSupport.PlatformManager.Log("SendPlayerDeath(user: " + userId + ", KilledBy: " + KilledBy + ", KilledWith: " + KilledWith + ", Difficulty: " + Difficulty + ")");
		// Only a death at difficulty 1 unlocks the "17" achievement, the value held by
		// Achievements.ach17; other difficulties just log.
		if (Difficulty == 1)
		{
			PlatformSupport.AchievementManager.UnlockAchievement(userId, "17");
		}
	}

	public static void SendGateShutdown(int userId)
	{
		// Logs the shutdown and changes no stats.
		PlatformSupport.PlatformManager.Log("SendGateShutdown(user: " + userId + ")");
	}

	/// <summary>
	/// NumOfKills is added as given, so a value of 0 leaves every kill stat unchanged while still
	/// running the achievement checks.
	/// </summary>
	public static void SendEnemyKilled(int userId, int EnemyType, string EnemyId, DamageSource KilledWithType, string KilledWith, int NumOfKills, int NumOfRicochets)
	{
		PlatformSupport.PlatformManager.Log("SendEnemyKilled(user: " + userId + ", EnemyType: " + EnemyType + ", EnemyId: " + EnemyId + ", KilledWithType: " + KilledWithType + ", KilledWith: " + KilledWith + ", NumOfKills: " + NumOfKills + ", NumOfRicochets: " + NumOfRicochets + ")");
		int pStat;
		Steamworks.SteamUserStats.GetStat("EnemyKills", out pStat);
		bool pAchieved;
		Steamworks.SteamUserStats.GetAchievement("Walk_in_a_park", out pAchieved);
		bool pAchieved2;
		Steamworks.SteamUserStats.GetAchievement("Day_at_the_docks", out pAchieved2);
		bool pAchieved3;
		Steamworks.SteamUserStats.GetAchievement("Fluxisle", out pAchieved3);
		bool pAchieved4;
		Steamworks.SteamUserStats.GetAchievement("Resistance_is_futile", out pAchieved4);
		bool pAchieved5;
		Steamworks.SteamUserStats.GetAchievement("Salvation_by_slaughter", out pAchieved5);
		// EnemyKills grows by NumOfKills on every call, so one call can credit several kills at
		// once. With a stored 40 and NumOfKills 3, the stat becomes 43 before the five kill-count
		// achievements are checked.
		Steamworks.SteamUserStats.SetStat("EnemyKills", pStat + NumOfKills);
		if (!pAchieved)
		{
			PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Walk_in_a_park");
		}
		if (!pAchieved2)
		{
			PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Day_at_the_docks");
		}
		if (!pAchieved3)
		{
			PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Fluxisle");
		}
		if (!pAchieved4)
		{
			PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Resistance_is_futile");
		}
		if (!pAchieved5)
		{
			PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Salvation_by_slaughter");
		}
		// Each weapon block matches KilledWith exactly and case-sensitively, adds NumOfKills to
		// that weapon's own stat and checks its one achievement. Since the names all differ, at
		// most one of these blocks runs per call.
		if (KilledWith == "Flechette")
		{
			int pStat2;
			Steamworks.SteamUserStats.GetStat("FlechetteKills", out pStat2);
			bool pAchieved6;
			Steamworks.SteamUserStats.GetAchievement("Mincer", out pAchieved6);
			Steamworks.SteamUserStats.SetStat("FlechetteKills", pStat2 + NumOfKills);
			if (!pAchieved6)
			{
				PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Mincer");
			}
		}
		if (KilledWith == "Bolter")
		{
			int pStat3;
			Steamworks.SteamUserStats.GetStat("BolterKills", out pStat3);
			bool pAchieved7;
			Steamworks.SteamUserStats.GetAchievement("Repairbot", out pAchieved7);
			Steamworks.SteamUserStats.SetStat("BolterKills", pStat3 + NumOfKills);
			if (!pAchieved7)
			{
				PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Repairbot");
			}
		}
		if (KilledWith == "Railgun")
		{
			int pStat4;
			Steamworks.SteamUserStats.GetStat("RailgunKills", out pStat4);
			bool pAchieved8;
			Steamworks.SteamUserStats.GetAchievement("Conductor", out pAchieved8);
			Steamworks.SteamUserStats.SetStat("RailgunKills", pStat4 + NumOfKills);
			if (!pAchieved8)
			{
				PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Conductor");
			}
		}
		if (KilledWith == "rocketLauncher")
		{
			int pStat5;
			Steamworks.SteamUserStats.GetStat("rocketLauncherKills", out pStat5);
			bool pAchieved9;
			Steamworks.SteamUserStats.GetAchievement("Broadside", out pAchieved9);
			Steamworks.SteamUserStats.SetStat("rocketLauncherKills", pStat5 + NumOfKills);
			if (!pAchieved9)
			{
				PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Broadside");
			}
		}
		if (KilledWith == "grenadeLauncher")
		{
			int pStat6;
			Steamworks.SteamUserStats.GetStat("grenadeLauncherKills", out pStat6);
			bool pAchieved10;
			Steamworks.SteamUserStats.GetAchievement("Would_you_like_a_drink", out pAchieved10);
			Steamworks.SteamUserStats.SetStat("grenadeLauncherKills", pStat6 + NumOfKills);
			if (!pAchieved10)
			{
				PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Would_you_like_a_drink");
			}
		}
		if (KilledWith == "Speargun")
		{
			int pStat7;
			Steamworks.SteamUserStats.GetStat("SpeargunKills", out pStat7);
			bool pAchieved11;
			Steamworks.SteamUserStats.GetAchievement("Nailed_it", out pAchieved11);
			Steamworks.SteamUserStats.SetStat("SpeargunKills", pStat7 + NumOfKills);
			if (!pAchieved11)
			{
				PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Nailed_it");
			}
		}
		if (KilledWith == "eBola")
		{
			int pStat8;
			Steamworks.SteamUserStats.GetStat("eBolaKills", out pStat8);
			bool pAchieved12;
			Steamworks.SteamUserStats.GetAchievement("Super_electric", out pAchieved12);
			Steamworks.SteamUserStats.SetStat("eBolaKills", pStat8 + NumOfKills);
			if (!pAchieved12)
			{
				PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Super_electric");
			}
		}
		// Shield kills count toward Pacifist only when KilledWithType is SelfWeapon; a Shield kill
		// from any other source changes no weapon stat.
		if (KilledWith == "Shield" && KilledWithType == DamageSource.SelfWeapon)
		{
			int pStat9;
			Steamworks.SteamUserStats.GetStat("ShieldRicochetKills", out pStat9);
			bool pAchieved13;
			Steamworks.SteamUserStats.GetAchievement("Pacifist", out pAchieved13);
			Steamworks.SteamUserStats.SetStat("ShieldRicochetKills", pStat9 + NumOfKills);
			if (!pAchieved13)
			{
				PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Pacifist");
			}
		}
		// Independent of the weapon: any SelfWeapon kill after 3 or more ricochets unlocks Gunkata
		// directly. Two ricochets give nothing, and three unlock it.
		if (KilledWithType == DamageSource.SelfWeapon && NumOfRicochets >= 3)
		{
			PlatformSupport.AchievementManager.UnlockAchievement(userId, "Gunkata");
		}
	}

	public static void SendLevelEnd(int userId, string SaveId, LevelType LevelType, int ChapterId, int Difficulty, int NumberOfPlayers, EventsLevelResult Result)
	{
		PlatformSupport.PlatformManager.Log("SendLevelEnd(user: " + userId + ", SaveId: " + SaveId + ", LevelType: " + LevelType + ", ChapterId: " + ChapterId + ", Difficulty: " + Difficulty + ", NumberOfPlayers: " + NumberOfPlayers + ", Result: " + Result + ")");
		// Result and LevelType gate every stat and achievement below, so a non-victory result only
		// logs. A Core victory adds exactly 1 to CitiesCompleted, however many players took part.
		if (Result == EventsLevelResult.Victory && LevelType == LevelType.Core)
		{
			int pStat;
			Steamworks.SteamUserStats.GetStat("CitiesCompleted", out pStat);
			bool pAchieved;
			Steamworks.SteamUserStats.GetAchievement("Around_we_go", out pAchieved);
			Steamworks.SteamUserStats.SetStat("CitiesCompleted", pStat + 1);
			if (!pAchieved)
			{
				PlatformSupport.SteamAchievementHelper.CheckAchievement(userId, "Around_we_go");
			}
		}
		// Difficulty 0, 1 and 2 each unlock their own completion achievement on a Core victory;
		// any other difficulty value unlocks none of the three.
		if (Result == EventsLevelResult.Victory && LevelType == LevelType.Core && Difficulty == 0)
		{
			PlatformSupport.AchievementManager.UnlockAchievement(userId, "You_can_do_better");
		}
		if (Result == EventsLevelResult.Victory && LevelType == LevelType.Core && Difficulty == 1)
		{
			PlatformSupport.AchievementManager.UnlockAchievement(userId, "Defender_of_Man");
		}
		if (Result == EventsLevelResult.Victory && LevelType == LevelType.Core && Difficulty == 2)
		{
			PlatformSupport.AchievementManager.UnlockAchievement(userId, "Saviour_of_Humanity");
		}
		// Glory_for_Chaos needs exactly four players and a victory on any level type, not only
		// Core.
		if (Result == EventsLevelResult.Victory && NumberOfPlayers == 4)
		{
			PlatformSupport.AchievementManager.UnlockAchievement(userId, "Glory_for_Chaos");
		}
	}

	/// <summary>
	/// Because of ConditionalAttribute, calls to this method, argument expressions included, are
	/// left out of any build where UNITY_XBOXONE is not defined at the call site.
	/// </summary>
	[Conditional("UNITY_XBOXONE")]
	public static void SendGameProgress(int userId, float CompletionPercent)
	{
	}

	public static void SendAbilityTreeFull(int userId, string TreeName)
	{
		PlatformSupport.PlatformManager.Log("SendAbilityTreeFull(user: " + userId + ", TreeName: " + TreeName + ")");
		// TreeName is matched exactly against three names, each unlocking one achievement; any
		// other name is only logged.
		if (TreeName == "Scout")
		{
			PlatformSupport.AchievementManager.UnlockAchievement(userId, "Dangerzone");
		}
		if (TreeName == "Juggernaut")
		{
			PlatformSupport.AchievementManager.UnlockAchievement(userId, "Bullet_sponge");
		}
		if (TreeName == "Support")
		{
			PlatformSupport.AchievementManager.UnlockAchievement(userId, "Medbots");
		}
	}
}
