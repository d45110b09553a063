/*
 * Connects the game's achievement definitions to Steam user stats through Steamworks.
 * PlatformManager builds the manager, and its constructor starts a coroutine. The coroutine
 * registers Steam callbacks, waits for SteamManager, then requests current stats, retrying with a
 * growing delay until they arrive. The static unlock and progress methods look up definitions in
 * PlatformManager's AchievementData, check their Steam names and write through SteamUserStats.
 * StoreStats only arms a timer. Update, called by PlatformManager each frame, counts the timer
 * down and performs one upload for all requests made in that window.
 */
using UnityEngine;
using System.Collections;
using Steamworks;

namespace PlatformSupport
{
	public class Achievement
	{
		public AchievementInfo info;
		public string id { get { return info.id; } }
		public string name { get { return info.name; } }
		public string platformId;
		public string displayName;
		public string description;
	}

	public class AchievementStatus
	{
		public Achievement achievement;
		public bool unlocked;
	}
	
	public class AchievementManager
	{
		/// <summary>
		/// Set by the constructor. Every static method below dereferences it, so they require that
		/// PlatformManager has already created the manager.
		/// </summary>
		public static AchievementManager instance { get; private set; }
		
		/// <summary>
		/// Static and set only at the end of InitializeRoutine. Until then Update does nothing, so
		/// armed stores wait.
		/// </summary>
		public static bool initialized = false;
		public static bool isSupported { get { return true; } }

		/// <summary>
		/// Held in fields so that the callback registrations stay referenced for as long as the
		/// manager exists.
		/// </summary>
		Steamworks.Callback<UserStatsReceived_t> onUserStatsReceived;
		Steamworks.Callback<UserStatsStored_t> onUserStatsStored;
		Steamworks.Callback<UserAchievementStored_t> onUserAchievementStored;

		/// <summary>
		/// Set by the progress methods and cleared by StoreStats and by Update. Setting it does not
		/// trigger an upload by itself.
		/// </summary>
		bool storeStatsRequired = false;
		bool storeStats = false;
		bool statsRequested = false;
		bool requestingStats = false;
		/// <summary>
		/// Seconds left before a pending store is sent. Update only counts it down while it is
		/// positive.
		/// </summary>
		float storeStatsTimer = 0f;
		
		public AchievementData data { get { return platformManager.achievementData; } }

		PlatformManager platformManager;

		/// <summary>
		/// Validates the definition and its Steam name, sets the achievement, then arms the default
		/// half-second store. The unlock reaches Steam from Update, not here.
		/// </summary>
		public static void UnlockAchievement(int userId, string achievementId)
		{
			AchievementInfo achievement = instance.data.GetAchievement(achievementId);
			if (achievement == null)
			{
				Debug.LogError("Invalid Achievement Id '" + achievementId + "'");
				return;
			}

			Debug.Log("Unlocking Achievement '" + achievementId + "'");

			if (string.IsNullOrEmpty(achievement.steamAPIName))
			{
				Debug.LogError("Achievement '" + achievementId + "' is missing Steam API Name");
				return;
			}

			SteamUserStats.SetAchievement(achievement.steamAPIName);
			AchievementManager.StoreStats();
		}

		/// <summary>
		/// Passes progress to Steam as-is. maxProgress is only checked to be positive and is not
		/// used to scale the value.
		/// </summary>
		public static void UpdateAchievementProgress(int userId, string achievementId, int progress)
		{
			AchievementInfo achievement = instance.data.GetAchievement(achievementId);
			if (achievement == null)
			{
				Debug.LogError("Invalid Achievement Id '" + achievementId + "'");
				return;
			}

			if (!achievement.canProgress)
			{
				Debug.LogError("Achievement '" + achievementId + "' does not have progress stat");
				return;
			}

			if (achievement.maxProgress <= 0f)
			{
				Debug.LogError("Max progress must be greater than zero in achievement '" + achievementId + "'");
				return;
			}

			AchievementStat stat = instance.data.GetStat(achievement.progressStatId);
			if (stat == null)
			{
				Debug.LogError("Invalid progress stat id '" + achievement.progressStatId + "' in achievement '" + achievementId);
				return;
			}

			if (string.IsNullOrEmpty(stat.steamAPIName))
			{
				Debug.LogError("Stat '" + stat.name + "' is missing Steam API Name");
				return;
			}

			if (string.IsNullOrEmpty(achievement.steamAPIName))
			{
				Debug.LogError("Achievement '" + achievementId + "' is missing Steam API Name");
				return;
			}
			
			SteamUserStats.SetStat(stat.steamAPIName, progress);
			// The stat changes locally only. It is uploaded with the next StoreStats call made by
			// any code path.
			instance.storeStatsRequired = true;
		}

		/// <summary>
		/// Matches the int overload step for step but calls the float SetStat overload.
		/// </summary>
		public static void UpdateAchievementProgress(int userId, string achievementId, float progress)
		{
			AchievementInfo achievement = instance.data.GetAchievement(achievementId);
			if (achievement == null)
			{
				Debug.LogError("Invalid Achievement Id '" + achievementId + "'");
				return;
			}

			if (!achievement.canProgress)
			{
				Debug.LogError("Achievement '" + achievementId + "' does not have progress stat");
				return;
			}

			if (achievement.maxProgress <= 0f)
			{
				Debug.LogError("Max progress must be greater than zero in achievement '" + achievementId + "'");
				return;
			}

			AchievementStat stat = instance.data.GetStat(achievement.progressStatId);
			if (stat == null)
			{
				Debug.LogError("Invalid progress stat id '" + achievement.progressStatId + "' in achievement '" + achievementId);
				return;
			}

			if (string.IsNullOrEmpty(stat.steamAPIName))
			{
				Debug.LogError("Stat '" + stat.name + "' is missing Steam API Name");
				return;
			}

			if (string.IsNullOrEmpty(achievement.steamAPIName))
			{
				Debug.LogError("Achievement '" + achievementId + "' is missing Steam API Name");
				return;
			}
			
			SteamUserStats.SetStat(stat.steamAPIName, progress);
			instance.storeStatsRequired = true;
		}
		
		/// <summary>
		/// Repeated calls do not postpone the upload. A call at t=0 sets 0.5 s, and a call at t=0.3
		/// leaves the 0.2 s that remain, so both go out in one store. noDelay uses a tiny positive
		/// value because Update ignores a timer of exactly zero.
		/// </summary>
		public static void StoreStats(bool noDelay = false)
		{
			Debug.Log("StoreStats requested");
			instance.storeStatsRequired = false;
			instance.storeStats = true;
			if (instance.storeStatsTimer <= 0f)
				instance.storeStatsTimer = (noDelay ? 0.0001f : 0.5f);
		}

		/// <summary>
		/// Retry delay in seconds, grown after each failed attempt: 1, then 2, then 3.
		/// </summary>
		int requestRetryInterval = 1;

		public AchievementManager(PlatformManager platformManager)
		{
			instance = this;
			this.platformManager = platformManager;

			platformManager.StartCoroutine(InitializeRoutine());

		}

		IEnumerator InitializeRoutine()
		{
			// Callbacks
			onUserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
			onUserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
			onUserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
			yield return new WaitUntil(delegate ()
			{
				return SteamManager.Initialized;
			});

			// Retry requesting stats if necessary
			while (RequestStats())
			{
				// Waits for OnUserStatsReceived to clear requestingStats. The loop also ends if
				// RequestCurrentStats returns false.
				yield return new WaitWhile(delegate ()
				{
					return requestingStats;
				});
				if (statsRequested) break;
				// The post-increment waits for the current interval and then lengthens the next
				// one.
				yield return new WaitForSeconds(requestRetryInterval++);
			}

			// Reached on success and also when Steam refuses the request. In both cases the stores
			// and Update start working.
			initialized = true;

			yield return null;
		}

		public void Dispose()
		{
			if (initialized)
			{
				// Perform dispose operations
				initialized = false;
			}
		}

		public void Update()
		{
			if (!initialized) return;

			// Decrements using unscaled time, so pausing through Time.timeScale does not hold back
			// uploads.
			if (storeStatsTimer > 0f)
			{
				storeStatsTimer -= Time.unscaledDeltaTime;
				if (storeStats && storeStatsTimer <= 0f)
				{
					// Clears the timer and both flags before the upload, so a later StoreStats
					// arms a fresh delay.
					storeStatsTimer = 0f;
					storeStatsRequired = false;
					storeStats = false;
					SteamUserStats.StoreStats();
				}
			}
		}

		bool RequestStats()
		{
			// Cleared by OnUserStatsReceived. If RequestCurrentStats returns false, no callback is
			// expected and the flag stays set.
			requestingStats = true;
			return SteamUserStats.RequestCurrentStats();
		}


		/// <summary>
		/// Clears requestingStats whatever the result so that the retry loop can continue. Only an
		/// OK result for this app sets statsRequested, which ends the loop.
		/// </summary>
		private void OnUserStatsReceived(UserStatsReceived_t callback)
		{
			requestingStats = false;
			if (!SteamManager.Initialized) return;
			if (SteamUtils.GetAppID().m_AppId == callback.m_nGameID)
			{
				if (callback.m_eResult == EResult.k_EResultOK)
				{
					Debug.Log("Received stats and achievements from Steam");
					statsRequested = true;
				}
				else
				{
					Debug.Log("RequestStats - failed, " + callback.m_eResult);
				}
			}
		}

		/// <summary>
		/// Only logs failures for this app. Stats are neither re-read nor re-sent here.
		/// </summary>
		private void OnUserStatsStored(UserStatsStored_t callback)
		{
			if (SteamUtils.GetAppID().m_AppId == callback.m_nGameID && callback.m_eResult != EResult.k_EResultOK)
			{
				if (callback.m_eResult == EResult.k_EResultInvalidParam)
				{
					// One or more stats we set broke a constraint. They've been reverted,
					// and we should re-iterate the values now to keep in sync.
					Debug.Log("StoreStats - some failed to validate");
				}
				else
				{
					Debug.Log("StoreStats - failed, " + callback.m_eResult);
				}
			}
		}

		private void OnAchievementStored(UserAchievementStored_t callback)
		{
			if (SteamUtils.GetAppID().m_AppId == callback.m_nGameID)
			{
				// Steam reports zero max progress for a full unlock and a non-zero pair for a
				// progress notification.
				if (callback.m_nMaxProgress == 0)
				{
					Debug.Log("Achievement '" + callback.m_rgchAchievementName + "' unlocked!");
				}
				else
				{
					Debug.Log("Achievement '" + callback.m_rgchAchievementName + "' progress callback, (" + callback.m_nCurProgress + "," + callback.m_nMaxProgress + ")");
				}
			}
		}
	}
}
