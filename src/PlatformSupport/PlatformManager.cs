/*
 * Persistent singleton component that owns the achievement data and platform settings, creates the
 * AchievementManager and drives per-frame work on the main thread. Callback(Action) lets any
 * thread queue an action. Update drains that queue, then runs timed callbacks that are due, then
 * ticks the achievement manager. It also records focus changes so that listeners and
 * timeElapsedSinceAppGainedFocus can use them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using Steamworks;
using System.Runtime.InteropServices;
using System;

namespace PlatformSupport
{
	/// <summary>
	/// Stores the account as a ulong. Implicit conversions move it to and from ulong and CSteamID
	/// without changing the value.
	/// </summary>
	public struct PlatformUserId
	{
		private ulong accountId;
		public static implicit operator ulong(PlatformUserId id) { return id.accountId; }
		public static implicit operator PlatformUserId(ulong accountId) { return new PlatformUserId(accountId); }
		public static implicit operator CSteamID(PlatformUserId id) { return (CSteamID)id.accountId; }
		public static implicit operator PlatformUserId(CSteamID accountId) { return new PlatformUserId(accountId); }
		public PlatformUserId(ulong accountId) { this.accountId = accountId; }
		public PlatformUserId(CSteamID accountId) { this.accountId = (ulong)accountId; }
	}

	public class PlatformManager : MonoBehaviour 
	{
		public AchievementData achievementData = new AchievementData();
		public PlatformManagerEditorData editor = new PlatformManagerEditorData();
		
		public SteamSettings steamSettings = new SteamSettings();
		public XboxOneSettings xboxOneSettings = new XboxOneSettings();

		public static PlatformManager instance;
		public static bool initialized = false;
		public static bool isTrial { get { return false; } }
		public static Action<bool> onAppFocusChanged;
		public static void Log(object message)
		{
			Debug.Log(message);
		}

		AchievementManager achievementManager;
		
		/// <summary>
		/// Locked on both enqueue and dequeue so that other threads can add while Update drains.
		/// </summary>
		static Queue<Action> callbackQueue = new Queue<Action>(); // Callbacks to invoke on main thread

		public static void Callback(Action callback)
		{
			lock (callbackQueue) callbackQueue.Enqueue(callback);
		}

		struct DelayedCall
		{
			public Action callback;
			public float time;
		}
		/// <summary>
		/// Unlike callbackQueue, this list is read and changed without a lock.
		/// </summary>
		static List<DelayedCall> delayedCallbacks = new List<DelayedCall>();

		public static void Callback(Action callback, float time)
		{
			// Stores an absolute due time. For example, a 2 s delay requested at unscaled time 10
			// runs on the first Update at or after 12.
			delayedCallbacks.Add(new DelayedCall() { callback = callback, time = Time.unscaledTime + time });
		}

		public static void Coroutine(IEnumerator routine)
		{
			instance.StartCoroutine(routine);
		}

		private static float lastFocusGainedTime = 0f;
		public static bool hasFocus = true;
		/// <summary>
		/// Returns the amount of time since the last time the focus was gained. If not focused, returns 0.0f.
		/// </summary>
		public static float timeElapsedSinceAppGainedFocus
		{
			get
			{
				// For example, if focus was regained at 10 s and the time is now 12.5 s, this
				// returns 2.5.
				return (!hasFocus) ? 0f : (Time.unscaledTime - lastFocusGainedTime);
			}
		}

		void Awake()
		{
			// Handle singleton instance
			if (instance != null && instance != this)
			{
				Destroy(this.gameObject);
				return;
			}
			instance = this;
			DontDestroyOnLoad(gameObject);

			// Manager setup
			achievementManager = new AchievementManager(this);
			lastFocusGainedTime = Time.unscaledTime;

			StartCoroutine(InitializeRoutine());
		}

		public static System.Guid guid;

		IEnumerator InitializeRoutine()
		{
			// Create a guid for unique identification
			guid = Guid.NewGuid();

			yield return new WaitUntil(delegate ()
			{
				return SteamManager.Initialized;
			});

			// All done, set the flag
			initialized = true;

			yield return null;
		}
		void OnDestroy()
		{
			// A duplicate returns from Awake before it makes a manager of its own.
			if (achievementManager != null)
				achievementManager.Dispose();
			
			// set the flag
			if (initialized)
			{
				// perform dispose operations
				initialized = false;
			}
		}

		
		void Update()
		{
			// Only this loop dequeues, so the count can only grow between the check and the locked
			// Dequeue.
			while (callbackQueue.Count > 0)
			{
				Action callback;
				lock (callbackQueue) callback = callbackQueue.Dequeue();
				callback.Invoke();
			}
			for (int i = 0; i < delayedCallbacks.Count; ++i)
			{
				if (delayedCallbacks[i].time <= Time.unscaledTime)
				{
					delayedCallbacks[i].callback();
					// Steps i back so that the element shifted into slot i is not skipped.
					delayedCallbacks.RemoveAt(i--);
				}
			}

			achievementManager.Update();
		}

		private void OnApplicationFocus(bool focusStatus)
		{
			// Only a gain of focus updates the timestamp. Losing focus makes the elapsed time read
			// 0 through hasFocus.
			if (focusStatus)
			{
				// Was unfocused, now focused again
				lastFocusGainedTime = Time.unscaledTime;
			}

			hasFocus = focusStatus;

			// invoke the events
			if (onAppFocusChanged != null) onAppFocusChanged(focusStatus);
		}
	}
}
