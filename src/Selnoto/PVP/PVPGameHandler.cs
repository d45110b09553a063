/*
 * Holds the shared PVP settings and runs a match. PVPDatabase keeps the chosen game mode, map,
 * loadouts and modifiers in static fields that outlast any one match, and reads its asset lists
 * through the Core singleton. PVPGame builds a ruleset copy and an inactive controller per player
 * slot in Awake, then places the map, HUD and traps in Start. SignalGameStart spawns the active
 * players, and each frame Update advances the clock, handles respawns and drops pickups. Kills
 * arrive through OnPlayerKilled and go to the ruleset, which calls FinishGame to freeze time and
 * show the result screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selnoto.PVP
{
	[Serializable]
	public class PVPDatabase : ScriptableObject
	{
		public List<PVPMap> maps;
		public List<PVPLoadout> loadouts;
		public List<PVPRuleset> gameModes;
		/// <summary>
		/// Index into gameModes; ChangeGameMode keeps it in range.
		/// </summary>
		public static int preferredGameMode = 0;

		/// <summary>
		/// One object shared by every match, because PVPGame.modifiers returns it, so any change
		/// carries into later matches. The initializer replaces class defaults: itemDropFrequency
		/// becomes 15 instead of 10, while trapBaseFrequency and its variation keep 10.
		/// </summary>
		public static PVPGameModifiers gameModifiers = new PVPGameModifiers
		{
			playerHealthMultiplier = 0.2f,
			friendlyFireMultiplier = 0.5f,
			enableAbilities = true,
			itemDropRate = 0.5f,
			itemDropFrequency = 15f,
			timeLimit = 0f,
			trapRate = 0.15f,
			playerScoreLimit = 10,
			respawnTime = 5f,
			teamScoreLimit = 0
		};
		
		/// <summary>
		/// One loadout index per player slot, for up to 8 slots, each starting at loadout 0.
		/// </summary>
		public static int[] preferredLoadouts = new int[8];

		public static PVPDatabase Instance
		{
			get
			{
				// Null outside play mode or before Core exists; the static helpers below use it
				// without a check.
				if (Application.isPlaying && Singleton<Core>.Exists)
					return Singleton<Core>.Instance.pvpDatabase;
				return null;
			}
		}

		public static List<PVPMap> GetMaps(PVPGame.PVPGameMode gameMode = PVPGame.PVPGameMode.Deathmatch)
		{
			var list = new List<PVPMap>();
			for (int i = 0; i < Instance.maps.Count; i++)
			{
				// Only the maps made for the given mode.
				if (gameMode == Instance.maps[i].gameMode)
				list.Add(Instance.maps[i]);
			}
			return list;
		}

		public static PVPMap selectedMap;
		public static void SelectMap(PVPMap map)
		{
			selectedMap = map;
		}
		
		public static PVPRuleset CurrentRuleset
		{
			// During a match this is the game's own ruleset copy; otherwise it is the asset picked
			// in the menu.
			get
			{
				if (Singleton<Game>.Exists)
					return ((PVPGame)Singleton<Game>.Instance).ruleset;
				return Instance.gameModes[preferredGameMode];
			}
		}
		public static void ChangeGameMode(int d)
		{
			// just wrap them around lol
			d = (int)Mathf.Sign(d);
			// With 3 modes, a step back from 0 gives 2 and a step forward from 2 gives 0.
			preferredGameMode = ((preferredGameMode + d < 0) 
				? Instance.gameModes.Count - 1
				: ((preferredGameMode + d) > (Instance.gameModes.Count - 1)) 
				? 0 : preferredGameMode + d);
			// The mode index is cast to PVPGameMode, so gameModes must be listed in the enum's
			// order. The first matching map becomes selected; a mode with no map throws here.
			SelectMap(GetMaps((PVPGame.PVPGameMode)preferredGameMode)[0]);
		}
		public static string[] GetLoadouts()
		{
			var arr = new string[Instance.loadouts.Count];
			for (int i = 0; i < Instance.loadouts.Count; i++)
				arr[i] = Instance.loadouts[i].name;
			return arr;
		}

		public static void ChangeLoadout(int index, int delta)
		{
			// Wraps by checking both ends once. With 3 loadouts, 0 minus 1 gives 2 and 2 plus 1
			// gives 0, and 2 plus 2 also gives 0. index must be below 8.
			preferredLoadouts[index] += delta;
			if (preferredLoadouts[index] < 0)
				preferredLoadouts[index] = Instance.loadouts.Count - 1;
			if (preferredLoadouts[index] > (Instance.loadouts.Count - 1))
				preferredLoadouts[index] = 0;
		}

		public static string GetLoadoutName(int index)
		{
			return Instance.loadouts[index].name;
		}
	}

	[Serializable]
	public class PVPGameModifiers
	{
		public int playerScoreLimit;
		public int teamScoreLimit;
		public float timeLimit;
		public bool enableAbilities;
		public float playerHealthMultiplier;
		public float friendlyFireMultiplier;
		public float respawnTime;
		public float itemDropRate;
		public float itemDropFrequency = 10f;
		public float trapRate;
		/// <summary>
		/// Mean seconds between trap rolls in UpdateTraps; the variation spreads each wait by up to
		/// half its value either way.
		/// </summary>
		public float trapBaseFrequency = 10f;
		public float trapBaseFrequencyVariation = 10f;
	}

	public class PVPGame : Game
	{
		public enum PVPGameMode
		{
			Deathmatch,
			TeamDeathmatch
		}
		
		/// <summary>
		/// Returns the shared static settings, not a per-game copy.
		/// </summary>
		public PVPGameModifiers modifiers
		{
			get { return PVPDatabase.gameModifiers; }
		}
		public override bool isCompetitve
		{
			get { return true; }
		}

		public PVPRuleset ruleset;

		public PVPHUD hudElement;
		public RectTransform resultScreenParent;
		public RectTransform hudParent;
		public PVPRespawnMenu respawnMenu;
		public PVPGameTimer gameTimer;
		/// <summary>
		/// Seconds after a player's respawn wait ends before that player is spawned without
		/// pressing a button.
		/// </summary>
		public float autoSpawnTime = 5f;
		public bool disableAutoSpawn;
		private int maxPlayers = 8;

		/// <summary>
		/// Per player, this counts down from respawnTime after a death and keeps going negative,
		/// bottoming out at minus autoSpawnTime.
		/// </summary>
		private float[] spawnTimers;

		private PVPSpawnpoint[] spawnpoints;
		private PVPPickupSpawnPoint[] pickupSpawnPoints;
		private PVPMap map;

		/// <summary>
		/// Indexed by each slot's own index, which can differ from its position in players.
		/// </summary>
		public PlayerSlot[] playerSlots;

		/// <summary>
		/// Grows only while timeScale is above 0, so it stops once FinishGame freezes time.
		/// </summary>
		public float elapsedTime { get; private set; }

		/// <summary>
		/// Holds the Time.time at which the next pickup roll is due.
		/// </summary>
		private float lastPickupDropTime;

		/// <summary>
		/// Throws away the HUD, the result screen, the ruleset copy, the map, the traps and the
		/// timer and trap loops, then reruns setup. Start instantiates the map again.
		/// </summary>
		public void Reset()
		{
			Destroy(hudElement.gameObject);
			Destroy(ruleset.resultScreen.gameObject);
			Destroy(ruleset.gameObject);
			// At once, so that Start's search for spawn points finds only the new map's.
			DestroyImmediate(map.gameObject);
			if (traps != null)
				foreach (PVPTrap trap in traps)
					Destroy(trap.gameObject);
			// Without this, the Start call below would run a second timer loop and trap loop
			// beside the old ones.
			StopAllCoroutines();
			Awake();
			Start();
			Singleton<CameraController>.instance.DisableBlur();
		}

		public PVPTrap[] trapPrefabs;
		private PVPTrap[] traps;

		void Awake()
		{
			elapsedTime = 0f;
			instance = this;
			playerSlots = new PlayerSlot[maxPlayers];
			spawnTimers = new float[maxPlayers];

			// A copy, so per-match state on the ruleset never touches the database asset.
			ruleset = Instantiate(PVPDatabase.Instance.gameModes[PVPDatabase.preferredGameMode]);
			
			// Controllers left from a previous Reset are destroyed before new ones are made.
			for (int i = 0; i < players.Count; i++)
				Destroy(players[i].gameObject);
			players.Clear();
			
			for (int i = 0; i < PlayersManager.instance.playerSlots.Count; i++)
			{
				var slot = PlayersManager.instance.playerSlots[i];
				// playerSlots fills by slot.index, while players fills in list order.
				playerSlots[slot.index] = slot;
				var player = Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
				slot.info.playerController = player;
				player.SetInfo(slot.info);
				players.Add(player);
				// Controllers stay inactive until SpawnPlayer places them.
				player.gameObject.SetActive(false);
			}
			// Called last because Initialize sizes its stats and teams from players.
			ruleset.Initialize(this);
		}

		public override void SignalGameStart()
		{
			gameState = GameState.Running;
			CameraController.Instance.ResetPosition();
			
			gameState = GameState.Running;
			Time.timeScale = 1f;
			started = true;

			PVPScreenAnnouncer.instance.Announce("FIGHT!", 0.5f);
			
			for (int i = 0; i < players.Count; i++)
			{
				// Only slots marked active get a body at the start; the rest stay inactive.
				if (players[i].info.slot.isActive)
					SpawnPlayer(i);
			}
			
			StartGame();
		}

		void Start()
		{
			map = Instantiate(PVPDatabase.selectedMap, Vector3.zero, Quaternion.identity);

			spawnpoints = FindObjectsOfType<PVPSpawnpoint>();
			pickupSpawnPoints = FindObjectsOfType<PVPPickupSpawnPoint>();

			// respawnSlots must hold at least as many entries as there are players.
			for (int i = 0; i < players.Count; i++)
				respawnMenu.respawnSlots[i].playerSlot = players[i].info.slot;

			// The ruleset's HUD is moved under hudParent and stretched; zero offsets make it fill
			// the parent.
			hudElement = ruleset.hud;
			hudElement.transform.SetParent(hudParent);
			hudElement.transform.localScale = Vector3.one;
			hudElement.transform.localPosition = Vector3.zero;
			(hudElement.transform as RectTransform).offsetMin = Vector2.zero;
			(hudElement.transform as RectTransform).offsetMax = Vector2.zero;

			LoadingScreen.OnLevelLoaded();

			StartCoroutine(UpdateTimerUI());
			// Below 0.01 no traps are built, traps stays null and UpdateTraps never starts.
			if (PVPDatabase.gameModifiers.trapRate >= 0.01f)
			{
				traps = new PVPTrap[trapPrefabs.Length];
				for (int i = 0; i < trapPrefabs.Length; i++)
				{
					traps[i] = Instantiate(trapPrefabs[i]);
					traps[i].Initialize();
				}
				StartCoroutine(UpdateTraps());
			}
		}

		IEnumerator UpdateTimerUI()
		{
			while (true)
			{
				gameTimer.SetTime(elapsedTime);
				// WaitForSeconds uses scaled time, so these updates stop while timeScale is 0.
				yield return new WaitForSeconds(0.25f);
			}
		}

		protected override void Update()
		{
			if ((Singleton<Game>.instance.gameState == GameState.Loading))
				Singleton<Game>.instance.gameState = GameState.Running;

			if (Time.timeScale > 0f)
			{
				elapsedTime += Time.deltaTime;

				// A time limit of 0 means no limit. The early return skips base.Update, pickup
				// drops and spawn-timer updates for this frame.
				if (modifiers.timeLimit > 0f && elapsedTime >= modifiers.timeLimit)
				{
					ruleset.OnTimeLimitExceeded();
					return;
				}

				for (int i = 0; i < players.Count; i++)
				{
					if (null == players[i])
						continue;

					// A player needs a spawn while its body is inactive (never spawned) or dead.
					if (!players[i].gameObject.activeSelf || players[i].isDead)
					{
						if (playerSlots[i].isActive)
						{
							if (!players[i].gameObject.activeSelf)
							{
								// An inactive object gets no Update of its own, so its input is
								// polled here to catch the button.
								players[i].input.Update();
							}
							// A manual respawn needs KICK and a timer at or below 0; an automatic
							// one fires once the timer reaches minus autoSpawnTime. With
							// respawnTime 5 and autoSpawnTime 5, a button spawn is allowed 5 s
							// after death and one is forced at 10 s. Timers start at 0, so before
							// the first spawn a player can join by button at once or is
							// auto-spawned after 5 s.
							if ((players[i].info.input.GetButtonDown((int)PlayerInput.Button.KICK) && spawnTimers[i] <= 0f) || (!disableAutoSpawn && (spawnTimers[i] <= (-autoSpawnTime))))
							{
								spawnTimers[i] = 0f;
								SpawnPlayer(i);
							}
						}
					}
				}
			}

			

			base.Update();

			// Runs whenever the due time has passed; DropPickup sets the next one.
			if (Time.time > lastPickupDropTime)
				DropPickup();

			for (int i = 0; i < players.Count; i++)
			{
				// The clamp lets the timer reach and hold minus autoSpawnTime, the value the
				// auto-spawn test waits for.
				spawnTimers[i] = Mathf.Max(-autoSpawnTime, (spawnTimers[i] - Time.deltaTime));
				respawnMenu.respawnSlots[PlayersManager.instance.playerSlots[i].index].SetRespawnTime(spawnTimers[i]);
			}
		}

		private void SpawnPlayer(int index)
		{
			
			var spawn = GetBestSpawnPoint();
			if (null == spawn)
				return;
			int loadoutIndex = PVPDatabase.preferredLoadouts[index];
			var loadout = Singleton<Core>.instance.pvpDatabase.loadouts[loadoutIndex];

			// Part indexes go in the order left arm, right arm, head, torso, legs.
			players[index].info.parts = new int[]{ PartDatabase.GetIndex(loadout.leftArm),PartDatabase.GetIndex(loadout.rightArm),PartDatabase.GetIndex(loadout.head),PartDatabase.GetIndex(loadout.torso),PartDatabase.GetIndex(loadout.legs)};

			players[index].transform.position = spawn.transform.position;
			players[index].ConstructModel();
			players[index].UpdateStats();
			players[index].Respawn();
			// Weapon slots 0 and 1 are activated only if they are not already active.
			if (null != players[index].weapons[0])
				if (!players[index].weapons[0].isActive)
					players[index].weapons[0].Activate(players[index]);
			if (null != players[index].weapons[1])
				if (!players[index].weapons[1].isActive)
					players[index].weapons[1].Activate(players[index]);
			respawnMenu.respawnSlots[index].OnPlayerRespawned();
			// Per-player HUD slots are updated only in PVP mode; team HUDs are left alone here.
			if (PVPDatabase.CurrentRuleset.gameType == PVPGameType.PVP)
				hudElement.playerSlots[index].OnPlayerRespawned();
		}

		public void FinishGame(FinishPVPGameReason reason, PVPMatchWinnerInfo winner = null)
		{
			// finish game

			Singleton<CameraController>.Instance.EnableBlur();
			CCursor.SetCursor(CCursor.Type.Cursor, true);

			// Freezes elapsedTime, the spawn timers and scaled-time coroutines.
			Time.timeScale = 0f;

			// A null winner still shows the result screen but announces nothing and leaves the
			// game state unchanged.
			if (winner != null)
			{
				// Only one name with a score counts as a win; any other count, or a best score of
				// 0 (a Loss), is announced as a tie.
				if (winner.names.Count == 1 && winner.endResult == PVPGameEndResult.Victory)
				{
					PVPScreenAnnouncer.instance.Announce(winner.names[0].ToUpper() + " WINS!", 1f);
				}
				else
				{
					PVPScreenAnnouncer.instance.Announce("TIE!", 0.5f);
				}
				gameState = GameState.GameOver;
			}
			
			// The result screen is stretched to fill resultScreenParent before the ruleset fills
			// it and shows it.
			if (null != resultScreenParent && null != ruleset.resultScreen)
			{
				ruleset.resultScreen.transform.SetParent(resultScreenParent);
				ruleset.resultScreen.transform.localScale = Vector3.one;
				ruleset.resultScreen.transform.localPosition = Vector3.zero;
				var rect = ruleset.resultScreen.transform as RectTransform;
				rect.offsetMax = Vector2.zero;
				rect.offsetMin = Vector2.zero;
				ruleset.UpdateResultScreen();
				ruleset.resultScreen.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Picks the spawn point farthest from the mean position of the active players. Players at
		/// x 0 and x 10 average to x 5, so a point at x 20 (15 away) beats one at z 5 near the
		/// origin (about 7.1 away). With no active player, a random point is taken. A point exactly
		/// on the average scores 0 and cannot win, so null can come back.
		/// </summary>
		private PVPSpawnpoint GetBestSpawnPoint()
		{
			Vector3 avg = Vector3.zero;
			int count = 0;
			for (int i = 0; i < players.Count; i++)
			{
				if (players[i].isActive)
				{
					count++;
					avg += players[i].transform.position;
				}
			}
			if (count == 0)
				return spawnpoints[UnityEngine.Random.Range(0, spawnpoints.Length)];
			avg /= count;
			float maxDistance = 0f;
			PVPSpawnpoint spawnpoint = null;
			for (int i = 0; i < spawnpoints.Length; i++)
			{
				var distance = Vector3.Distance(spawnpoints[i].transform.position, avg);
				if (distance > maxDistance)
				{
					maxDistance = distance;
					spawnpoint = spawnpoints[i];
				}
			}
			return spawnpoint;
		}

		/// <summary>
		/// Uses the same farthest-from-players rule but skips points still on cooldown, returning
		/// null when every point is cooling down. With no active player the random choice does not
		/// look at cooldowns.
		/// </summary>
		private PVPPickupSpawnPoint GetPickupSpawnPoint()
		{
			Vector3 avg = Vector3.zero;
			int count = 0;
			for (int i = 0; i < players.Count; i++)
			{
				if (players[i].isActive)
				{
					count++;
					avg += players[i].transform.position;
				}
			}
			if (count == 0)
				return pickupSpawnPoints[UnityEngine.Random.Range(0, pickupSpawnPoints.Length)];
			avg /= count;
			float maxDistance = 0f;
			PVPPickupSpawnPoint spawnpoint = null;
			for (int i = 0; i < pickupSpawnPoints.Length; i++)
			{
				if (pickupSpawnPoints[i].cooldownTimer > 0f)
					continue;
				var distance = Vector3.Distance(pickupSpawnPoints[i].transform.position, avg);
				if (distance > maxDistance)
				{
					maxDistance = distance;
					spawnpoint = pickupSpawnPoints[i];
				}
			}
			return spawnpoint;
		}
		
		void DropPickup()
		{
			// One roll every itemDropFrequency seconds with itemDropRate chance; with the defaults
			// 0.5 and 15, a drop is attempted half the time, every 15 s.
			if (UnityEngine.Random.value < modifiers.itemDropRate)
			{
				var point = GetPickupSpawnPoint();
				if (null != point)
				{
					var drop = DropPart();
					if (null != drop)
					{
						// The cooldown is set only when a part was actually created.
						point.cooldownTimer = 20f;
						drop.transform.position = point.transform.position;
					}
				}
			}
			// The next roll is scheduled whether or not anything dropped.
			lastPickupDropTime = Time.time + modifiers.itemDropFrequency;
		}

		/// <summary>
		/// Every death updates the respawn UI and the timer. Only kills by another player reach the
		/// ruleset, so null-killer and self kills add nothing to its stats.
		/// </summary>
		public void OnPlayerKilled(PlayerController killer, PlayerController target)
		{
			respawnMenu.OnPlayerDead(target);
			if (PVPDatabase.CurrentRuleset.gameType == PVPGameType.PVP)
				hudElement.playerSlots[target.info.playerIndex].OnPlayerDied();
			spawnTimers[target.info.playerIndex] = modifiers.respawnTime;
			if (null == killer) return;
			if (killer == target) return;
			ruleset.OnPlayerScored(killer, target);
			
			switch (PVPDatabase.CurrentRuleset.gameType)
			{
				case PVPGameType.PVP:
					hudElement.playerSlots[killer.info.playerIndex].OnPlayerScored(ruleset.playerStats[killer.info.playerIndex].kills);
					break;
				case PVPGameType.Team:
					// This cast requires the ruleset to be a TeamGameRuleset; the team's score
					// goes to the HUD slot found by teamID.
					hudElement.GetSlotByIndex(killer.info.teamID).OnPlayerScored(((TeamGameRuleset)ruleset).GetTeamByIndex(killer.info.teamID).score);
					break;
			}
		}

		public GameObject DropPart()
		{
			// The roll lies between 0 and dropRateTotal, and the first entry in dropInfos whose
			// dropValue is at least the roll is taken.
			float randomValue = Core.Instance.dropRateTotal * UnityEngine.Random.value;
			foreach (var drop in Core.Instance.dropInfos)
			{
				if (randomValue <= drop.dropValue)
				{
					if (drop.item is WeaponInfo)
					{
						// A coin flip is passed as Create's second argument, and the pickup gets a
						// lifetime of 10.
						var part = WeaponDatabase.Create(((WeaponInfo)drop.item).index, (UnityEngine.Random.value < 0.5f));
						PickUp.Attach(part.gameObject, 1f).lifetime = 10f;
						return part.gameObject;
					}
					if (drop.item is PartInfo)
					{
						var part = PartDatabase.Create(((PartInfo)drop.item).index);
						PickUp.Attach(part.gameObject, 1f).lifetime = 10f;
						return part.gameObject;
					}
					// An entry of any other item type ends the search and yields null.
					break;
				}
			}
			return null;
		}

		IEnumerator UpdateTraps()
		{
			// Each wait is trapBaseFrequency plus up to half the variation either way; with 10 and
			// 10, that is between 5 and 15 s.
			yield return new WaitForSeconds(PVPDatabase.gameModifiers.trapBaseFrequency + (UnityEngine.Random.Range(-0.5f, 0.5f) * PVPDatabase.gameModifiers.trapBaseFrequencyVariation));
			while (true)
			{
				if (UnityEngine.Random.value < PVPDatabase.gameModifiers.trapRate && traps.Length != 0)
				{
					// traps was built from trapPrefabs, so both have the same length. If the
					// chosen trap does not allow activation, the roll passes with nothing.
					var trap = traps[UnityEngine.Random.Range(0, trapPrefabs.Length)];
					if (trap.allowActivation)
						trap.Activate();
				}
				yield return new WaitForSeconds(PVPDatabase.gameModifiers.trapBaseFrequency + (UnityEngine.Random.Range(-0.5f, 0.5f) * PVPDatabase.gameModifiers.trapBaseFrequencyVariation));
			}
		}
	}

	[Serializable]
	public class PVPLoadout
	{
		/// <summary>
		/// Shown in menus through GetLoadouts; the part strings below are resolved through
		/// PartDatabase.GetIndex when a player spawns.
		/// </summary>
		public string name;
		public string head;
		public string torso;
		public string legs;
		public string leftArm;
		public string rightArm;
	}
}
