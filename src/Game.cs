/*
 * Runs one level as a singleton: while Loading it seeds and configures the city generator and
 * enemy AI and prepools effects, then SignalGameStart spawns players and switches to Running.
 * During play Update ends the game when no player is alive, and the Drop methods roll difficulty
 * and database rates to spawn pickups. The run ends through LevelCompleted or GameOver, which both
 * require Running, settle fuel, experience and part changes into the save, and hand off to
 * OnPostGame for stats, analytics and achievements. FuelManager adds to the shared fuelGained and
 * reservedFuel fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


/*
 * Game singleton class
 */
public class Game : Singleton<Game>
{
	/// <summary>
	/// Only Running advances timePlayed and lets LevelCompleted or GameOver proceed; both end
	/// states count as post-game.
	/// </summary>
	public enum GameState : int
	{
		Loading,
		Running,
		GameOver,
		LevelCompleted,
		Paused,
	}
	
	// --- SETUP VARIABLES ---
	protected bool started    = false;
	public Transform playerObjects;       // The root transform for all players
	public Transform pooledObjects;       // The root transform for all pooled items
	public Transform otherObjects;
	public GameState gameState;
	/// <summary>
	/// Static, so it is not tied to one instance; StartGame resets it to zero.
	/// </summary>
	public static double timePlayed;      // Time the level has lasted
	/// <summary>
	/// Starts each match at minus the players' reserved fuel, so it measures the net gain.
	/// </summary>
	public float fuelGained;				  // Amount of fuel for this match
	public float reservedFuel;            // Amount of fuel that should be given to the players after winning.
	// -----------------------

	public PlayerController playerPrefab;          // The player object (the one the players control)
	public PickupMarker pickupMarkerPrefab;        // A marker that points to a pickupable thing
	
	/// <summary>
	/// Includes disabled holo players until RemoveHoloPlayers drops them; most counts and loops
	/// filter on enabled.
	/// </summary>
	public List<PlayerController> players = new List<PlayerController>();

	[NonSerialized]
	public GameDifficultyLevel difficulty;
	/// <summary>
	/// Product of every player's DropChange modifier, reset to 1 in InstantiatePlayers and applied
	/// in DropItem.
	/// </summary>
	public float itemDropRateMultiplier = 1.0f;

	public static bool isStarted { get { return instance.started; } }
	public static bool isRunning { get { return isStarted && Game.instance.gameState == GameState.Running; } }
	public static bool isPostGame { get { return instance.gameState == GameState.GameOver || instance.gameState == GameState.LevelCompleted; } }
	/// <summary>
	/// Pausing is blocked while paused, during post-game, with an end screen up, or while the
	/// disconnect popup is open.
	/// </summary>
	public static bool canPause { get { return instance.gameState != GameState.Paused && !isEndScreenOpen && !isPostGame && !DisconnectPopup.isOpen; } }

	public static bool isEndScreenOpen
	{
		get
		{
			// Competitive games never report an end screen as open.
			return Game.Exists && !Game.instance.isCompetitve && (EndGameScreen.instance.gameObject.activeInHierarchy || VotePillarDestroyedScreen.instance.gameObject.activeInHierarchy);
		}
	}

	public virtual bool isCompetitve { get { return false; } }
    
    
    public static float gameTime { get { return (float)timePlayed; } }


    /// <summary>
    /// Counts enabled players that are active; reaching zero triggers GameOver in Update outside
    /// competitive mode.
    /// </summary>
    public int alivePlayerCount
    {
	    get
	    {
			int alivePlayers = 0;
			foreach (PlayerController pl in players)
			{
				if (pl.enabled && pl.isActive)
				{
					alivePlayers++;
				}
			}
			return alivePlayers;
	    }
    }

    /// <summary>
    /// Uses a different test than alivePlayerCount: enabled and not disabled, regardless of
    /// isActive.
    /// </summary>
    public int activePlayerCount
    {
	    get
	    {
			int activePlayers = 0;
			foreach (PlayerController pl in players)
			{
				if (pl.enabled && !pl.isDisabled)
				{
					activePlayers++;
				}
			}
			return activePlayers;
	    }
    }

    // Use this for initialization
    void Awake()
	{	
		// Awake only logs a missing level; it does not stop startup.
		if (Session.current.currentLevel == null)
		{
			Debug.LogError("Game::Awake: Setting Level info failed.");
		}
	}

	Vector3 avgPlayerPosition;
	Vector3 lowestPlayerPosition;
	/// <summary>
	/// Applies settings, marks the game Running, then spawns players before StartGame resets timers
	/// and fuel counters.
	/// </summary>
	public virtual void SignalGameStart() {
		Settings.current.ApplyInGame();
		gameState = GameState.Running;
		GameUI.Instance.Initialize();

		InstantiatePlayers();
		StartGame();
	}

	protected virtual void Update()
	{
		switch (gameState)
		{
			case GameState.Loading:
				// Guarded by the generator's static flags, so setup runs only while generation has
				// neither started nor succeeded.
				if (!MapGenerator.CityGenerator.success && !MapGenerator.CityGenerator.generatorStarted)
				{
					LevelInfo info = Session.current.currentLevel.info;
					LevelDifficultyInfo difficulty = Session.current.currentLevel.difficultyInfo;
					MapGenerator.CityGenerator cityGenerator = FindObjectOfType<MapGenerator.CityGenerator>() as MapGenerator.CityGenerator;
					MasterAI masterAI = MasterAI.Instance;

					// A replay request reuses the stored seed once and clears the flag; otherwise
					// the seed is the current millisecond, 0 to 999, stored back on the level.
					if (Core.instance.loadLastSeed)
					{
						Core.instance.loadLastSeed = false;
						info.seed = Session.current.currentLevel.seed;
					}
					else
					{
						info.seed = Session.current.currentLevel.seed = System.DateTime.Now.Millisecond;
					}

					cityGenerator.levelInfo = info;
					cityGenerator.levelDifficultyInfo = difficulty;
					masterAI.unitMinThreat = difficulty.unitMinThreat;
					masterAI.unitMaxThreat = difficulty.unitMaxThreat;
					masterAI.levelMaxThreat = difficulty.levelMaxThreat;
					masterAI.levelMaxThreatTime = difficulty.levelMaxThreatTime;
					masterAI.levelThreatIncreaseRate = difficulty.levelThreatIncreaseRate;
					masterAI.levelThreatDissipationRate = difficulty.levelThreatDissipationRate;
					// AI threat limits come from the level difficulty, and threat restarts at zero
					// each level.
					masterAI.threat = 0f;

					// Prepools every ability tier object and weapon projectile and effect prefab
					// ahead of play.
					foreach (AbilityInfo ai in Core.instance.abilityDatabase.abilities)
					{
						foreach (AbilityTierInfo ati in ai.tiers)
						{
							if (null != ati.gameObject)
							{
								Pool.Prepool(ati.gameObject);
							}
						}
					}

					foreach (WeaponInfo wi in Core.instance.weaponDatabase.items)
					{
						if (null != wi.projectilePrefab)
						{
							Pool.Prepool(wi.projectilePrefab);
							// The charge effect is prepooled only for weapons that have a
							// projectile prefab.
							Pool.Prepool(wi.chargeEffectPrefab);
						}

						if (null != wi.firingEffectPrefab)
						{
							Pool.Prepool(wi.firingEffectPrefab);
						}
					}

					// Find all giblets that are never prepooled and make sure they have at least one instance prepooled
					foreach (AIAgent enemy in MasterAI.Instance.enemyPrefabs) {
						GibletExplosion gibletExplosion = enemy.GetComponent<GibletExplosion>();
						if (null != gibletExplosion)
						{
							foreach (GibletPack pack in gibletExplosion.giblets)
							{
								foreach (Giblet giblet in pack.giblets)
								{
									foreach (GameObject obj in giblet.objects)
									{
										// Only prefabs whose pool is still empty get 10 instances,
										// so prefabs already pooled elsewhere are not grown.
										if (PoolManager.instance.GetPoolSize(obj) == 0) {
											Pool.Prepool(obj, 10);
										}
									}
								}
							}
						}
					}

					cityGenerator.Initialize(false);
				}
				break;
			default:
				// Checked every frame in any non-Loading state; GameOver ignores calls unless the
				// state is Running, so repeats do nothing.
				if (alivePlayerCount == 0 && !isCompetitve)
				{
					GameOver();
				}

				// Time advances only while Running, so paused and post-game frames are not
				// counted.
				if (gameState == GameState.Running)
					timePlayed += Time.deltaTime;
				break;
		}
	}

	void LateUpdate()
	{
		if (null != CameraController.instance)
		{
			// The group center is 2D; its y becomes world z and height is fixed at 0.
			var avg = CameraController.instance.GetGroupCenter();
			avgPlayerPosition.x = avg.x;
			avgPlayerPosition.y = 0;
			avgPlayerPosition.z = avg.y;
		}
	}

	/// <summary>
	/// Also called from SignalGameStart after players exist; slot fuel is updated here and
	/// subtracted from fuelGained, e.g. reserves of 10 and 5 start it at -15.
	/// </summary>
	public void StartGame() {
		// Show cursor for KBM.
		CCursor.SetCursor(CCursor.Type.Crosshair, true);

		started = true;
		gameState = GameState.Running;
		if (MapGenerator.CityGenerator.current != null) MapGenerator.CityGenerator.current.OnGameStart();
		timePlayed = 0;
		fuelGained = 0;
		reservedFuel = 0;

		foreach (PlayerSlot slot in PlayersManager.GetActiveSlots())
		{
			slot.info.UpdateFuelConsumption();
			fuelGained -= slot.info.reservedFuel;
		}

		DisconnectPopup.CheckGamepads();
	}

	public PlayerController GetRandomAlivePlayer()
	{
		// Alive here means not disabled and active; returns null when nobody qualifies, otherwise
		// a uniform random pick.
		List<PlayerController> alivePlayers = new List<PlayerController>();
		for (int i = 0; i < players.Count; i++)
		{
			if (!players[i].isDisabled && players[i].isActive)
			{
				alivePlayers.Add(players[i]);
			}
		}
		if (alivePlayers.Count == 0) {
			return null;
		}

		return alivePlayers[UnityEngine.Random.Range(0, alivePlayers.Count)];
	}

	public PlayerController[] GetPlayersInRange(Vector2 position, float range) {
		var playersInRange = new List<PlayerController>();
		// Compares squared distances to avoid a square root; range 5 accepts sqrMagnitude up to
		// 25.
		float sqrRange = range * range;
		foreach (var player in players)
		{
			if (!player.isDisabled && player.isActive && (player.position - position).sqrMagnitude <= sqrRange)
			{
				playersInRange.Add(player);
			}
		}
		return playersInRange.ToArray();
	}

	public void TeleportToGroup(PlayerController player) {
		Vector3 average = Vector3.zero;
		int others = 0;
		// Averages world positions of every other listed player, with no enabled or active filter.
		foreach (PlayerController p in players) {
			if (p != player) {
				average += p.transform.position;
				others++;
			}
		}
		// Divides by the number of other players; with none, the player stays where it is.
		if (others == 0) {
			return;
		}
		average /= others;

		player.transform.position = average;
	}

	public void InstantiatePlayers()
	{
		// Difficulty is cached here and read later by DropItem.
		difficulty = ChapterDatabase.GetDifficultyInfo();

		PlayerSlot[] slots = PlayersManager.GetActiveSlots();

		// reset end of level bonus
		itemDropRateMultiplier = 1.0f;

		foreach (PlayerSlot slot in slots)
		{
			// Each active slot gets a fresh player under playerObjects, linked both ways with its
			// slot info, and respawned.
			PlayerController player = Instantiate(playerPrefab, playerObjects);
			slot.info.playerController = player;
			player.SetInfo(slot.info);
			players.Add(player);
			player.Respawn();

			// Set bonus drop chance
			var item = slot.info.GetAbility("DropChange");
			if (item != null) {
				// Modifiers multiply across players, e.g. two with 1.2 give 1.44.
				itemDropRateMultiplier *= item.tierInfo.modifier;
			}
		}

		CameraController.instance.ResetPosition();
	}

	public GameObject DropItem()
	{
		// First gate: dropChange times the bonus multiplier; values of 1 or more always pass.
		if (UnityEngine.Random.value <= (difficulty.dropChange * itemDropRateMultiplier))
		{
			// Second roll is weighted across the three rates; with health 0.2, fuel 0.3, weapon
			// 0.5 a roll of 0.35 misses health (0.2) but falls within 0.5, so fuel drops.
			float roll = (difficulty.healthDropRate + difficulty.fuelDropRate + difficulty.weaponDropRate) * UnityEngine.Random.value;
			float rollLimit = 0f;
			if (roll <= rollLimit + difficulty.healthDropRate)
			{
				GameObject obj = Pool.Instantiate(PartDatabase.Instance.powerUps[0].model);
				obj.GetComponent<PowerUp>().info = PartDatabase.Instance.powerUps[0];
				return obj;
			}
			rollLimit += difficulty.healthDropRate;

			if (roll <= rollLimit + difficulty.fuelDropRate)
			{
				GameObject obj = Pool.Instantiate(PartDatabase.Instance.powerUps[2].model);
				obj.GetComponent<PowerUp>().info = PartDatabase.Instance.powerUps[2];
				return obj;
			}
			rollLimit += difficulty.fuelDropRate;

			if (roll <= rollLimit + difficulty.weaponDropRate)
			{
				// Weapons are picked among unlocked ones by their dropRate weights; a zero total
				// or no unlocked weapon drops nothing.
				WeaponInfo[] weapons = WeaponDatabase.Instance.GetArray(Part.Filter.Unlocked);
				if (weapons.Length == 0) // there are no unlocked weapons to drop
					return null;

				float totalDropRate = 0f;
				foreach (WeaponInfo weapon in weapons) {
					totalDropRate += weapon.dropRate;
				}

				if (totalDropRate == 0f)
					return null;

				roll = totalDropRate * UnityEngine.Random.value;
				rollLimit = 0f;
				WeaponInfo selectedWeapon = null;

				foreach (WeaponInfo weapon in weapons) {
					// Strict less-than, so a weapon with dropRate 0 is never selected.
					if (roll < rollLimit + weapon.dropRate) {
						selectedWeapon = weapon;
						break;
					}
					rollLimit += weapon.dropRate;
				}

				if (null != selectedWeapon)
				{
					// The random boolean passed to Create is a coin flip.
					Component component = WeaponDatabase.Create(selectedWeapon.index, (UnityEngine.Random.value < 0.5f));
					PickUp.Attach(component.gameObject);
					return component.gameObject;
				}
			}
		}

		return null;
	}

	public GameObject DropFuel()
	{
		GameDifficultyLevel difficulty = ChapterDatabase.GetDifficultyInfo();
		// Tutorial levels always drop.
		if (UnityEngine.Random.value <= difficulty.fuelDropRate
		    || Session.current.currentLevel.isTutorialLevel)
		{
			foreach (PowerUpInfo info in PartDatabase.Instance.powerUps)
			{
				if (info.type == PowerUpInfo.Type.Fuel)
				{
					GameObject obj = Pool.Instantiate(info.model);
					obj.GetComponent<PowerUp>().info = info;
					return obj;
				}
			}
		}
		return null;
	}

	public GameObject DropHealth()
	{
		GameDifficultyLevel difficulty = ChapterDatabase.GetDifficultyInfo();
		// Same pattern as DropFuel, using the health rate and the first Health powerUp.
		if (UnityEngine.Random.value <= difficulty.healthDropRate
		    || Session.current.currentLevel.isTutorialLevel)
		{
			foreach (PowerUpInfo info in PartDatabase.Instance.powerUps)
			{
				if (info.type == PowerUpInfo.Type.Health)
				{
					GameObject obj = Pool.Instantiate(info.model);
					obj.GetComponent<PowerUp>().info = info;
					return obj;
				}
			}
		}
		return null;
	}

	public GameObject DropPowerup()
	{
		GameDifficultyLevel difficulty = ChapterDatabase.GetDifficultyInfo();
		// Like DropItem without the weapon branch or bonus multiplier, reading difficulty fresh:
		// the roll spans only health and fuel rates, so a passing gate spawns one of the two.
		if (UnityEngine.Random.value <= difficulty.dropChange)
		{
			float roll = (difficulty.healthDropRate + difficulty.fuelDropRate) * UnityEngine.Random.value;
			float rollLimit = 0f;
			if (roll <= rollLimit + difficulty.healthDropRate)
			{
				GameObject obj = Pool.Instantiate(PartDatabase.Instance.powerUps[0].model);
				obj.GetComponent<PowerUp>().info = PartDatabase.Instance.powerUps[0];
				return obj;
			}
			rollLimit += difficulty.healthDropRate;

			if (roll <= rollLimit + difficulty.fuelDropRate)
			{
				GameObject obj = Pool.Instantiate(PartDatabase.Instance.powerUps[2].model);
				obj.GetComponent<PowerUp>().info = PartDatabase.Instance.powerUps[2];
				return obj;
			}
		}
		return null;
	}

	public GameObject DropLockedWeapon()
	{
		// Ignores any chance roll: the first locked weapon in dropInfos is unlocked for the save
		// and spawned; null when all are unlocked.
		foreach (ItemDropInfo info in Core.instance.dropInfos)
		{
			if (info.item is WeaponInfo)
			{
				WeaponInfo weapon = info.item as WeaponInfo;
				if (!weapon.isUnlocked)
				{
					ItemInfo.UnlockItem(weapon, UnlockDuration.SaveGame);
					Component component = WeaponDatabase.Create(weapon.index, (UnityEngine.Random.value < 0.5f));
					PickUp.Attach(component.gameObject);
					return component.gameObject;
				}
			}
		}
		return null;
	}

	public GameObject DropUnlockedPart() {
		// Only the first dropInfos entry whose dropValue is at least the roll is considered; if
		// that item is locked or neither weapon nor part, the loop ends and nothing drops.
		if (UnityEngine.Random.value <= Core.instance.itemDropRate 
		    || Session.current.currentLevel.isTutorialLevel) 
		{
			float roll = Core.instance.dropRateTotal * UnityEngine.Random.value;
			foreach (ItemDropInfo info in Core.instance.dropInfos) {
				if (roll <= info.dropValue) {
					if (info.item is WeaponInfo) {
						if (!((WeaponInfo)info.item).isUnlocked) {
							break;
						} else {
							Component component = WeaponDatabase.Create(((WeaponInfo)info.item).index, (UnityEngine.Random.value < 0.5f));
							PickUp.Attach(component.gameObject);
							return component.gameObject;
						}
					} else if (info.item is PartInfo) {
						if (!((PartInfo)info.item).isUnlocked)
						{
							break;
						}
						else
						{
							Component component = PartDatabase.Create(((PartInfo)info.item).index);
							PickUp.Attach(component.gameObject);
							return component.gameObject;
						}
					}
					else
					{
						break;
					}
				}
			}
		}
		return null;
	}

	public GameObject DropLockedPart(bool ignoreDropRate = false, bool unlockImmediately = false)
	{
		// Mirror of DropUnlockedPart for locked items. With ignoreDropRate every entry passes the
		// roll test, so the first entry alone decides: locked items spawn, unlocked ones end the
		// search with null.
		if (ignoreDropRate || UnityEngine.Random.value <= Core.instance.itemDropRate)
		{
			float roll = Core.instance.dropRateTotal * UnityEngine.Random.value;
			foreach (ItemDropInfo info in Core.instance.dropInfos)
			{
				if (ignoreDropRate || roll <= info.dropValue)
				{
					if (info.item is WeaponInfo)
					{
						if (((WeaponInfo)info.item).isUnlocked)
						{
							break;
						}
						else
						{
							// unlockImmediately unlocks for the save before spawning; otherwise
							// the item is spawned without unlocking.
							if (unlockImmediately) ItemInfo.UnlockItem((WeaponInfo)info.item, UnlockDuration.SaveGame);
							Component component = WeaponDatabase.Create(((WeaponInfo)info.item).index, (UnityEngine.Random.value < 0.5f));
							PickUp.Attach(component.gameObject);
							return component.gameObject;
						}
					}
					else if (info.item is PartInfo)
					{
						if (((PartInfo)info.item).isUnlocked)
						{
							break;
						}
						else
						{
							if (unlockImmediately) ItemInfo.UnlockItem((PartInfo)info.item, UnlockDuration.SaveGame);
							Component component = PartDatabase.Create(((PartInfo)info.item).index);
							PickUp.Attach(component.gameObject);
							return component.gameObject;
						}
					}
					else
					{
						break;
					}
				}
			}
		}
		return null;
	}

	public GameObject DropPart(ItemInfo info, bool unlockImmediately = false) {
		// Returns null for a missing info or id, or for an info that is neither weapon nor part.
		if (info == null || info.id == null) {
			return null;
		}

		// Unlocks only when asked; a locked item can still be spawned.
		if (!info.isUnlocked) {
			if (unlockImmediately) {
				ItemInfo.UnlockItem(info, UnlockDuration.SaveGame);
			}
		}

		Part newPart = null;
		if (info is WeaponInfo) {
			newPart = WeaponDatabase.Create(info.index, (UnityEngine.Random.value < 0.5f));
		}
		  else if (info is PartInfo) {
			newPart = PartDatabase.Create(info.index);
		}

		if (null != newPart) {
			PickUp.Attach(newPart.gameObject);
			return newPart.gameObject;
		}

		return null;
	}

	public void LevelCompleted()
	{
		// Any state but Running returns, so calls after completion or game over do nothing.
		if (gameState != GameState.Running)
		{
			return;
		}

		RemoveHoloPlayers();
		ObjectiveManager.Instance.Cleanup();

		// Tutorials skip rewards, fuel and stats and return straight to the level menu.
		if (Session.current.currentLevel.isTutorial)
		{
			// The first tutorial played is saved to settings, so later new games skip it.
			Settings.current.tutorialMapPlayed = true;
			Settings.current.Save();
			gameState = GameState.LevelCompleted;
			Time.timeScale = 0f;
			Game.instance.ExitToMenu("LevelMenu");
			return;
		}

		// Runs first, so the CellCost check in RefundFuel compares each equipped part with info
		// that now matches it.
		ApplyPartChanges();

		RunForEachPlayer((PlayerController player) =>
		{
			var ab = player.info.GetAbility("CellGain");
			if (ab != null) {
				// Each enabled player's CellGain modifier compounds on the reserve, e.g. 100 with
				// two 1.5 modifiers becomes 225.
				reservedFuel *= ab.tierInfo.modifier;
			}
		}); 

		// The reserve is added as is, with no player scaling, followed by the part refund.
		FuelManager.AddFuel(reservedFuel, false);
		RefundFuel();

		foreach (PlayerController player in players)
		{
			// Experience collected during the level is banked and cleared.
			player.info.AddExp(player.info.collectedExp);
			player.info.collectedExp = 0;
		}

		gameState = GameState.LevelCompleted;
		Time.timeScale = 0f;
		CameraController.instance.EnableBlur();
		OnPostGame();
		// Completion is saved after OnPostGame has recorded the win.
		Session.current.save.CompleteLevel();
		Core.Instance.CheckUnlocks();
		
		if (Session.current.currentLevel.isDeathSquadLevel)
		{
			// The death squad entry for this level is removed by its index.
			Session.current.save.locationData.deathsquads.RemoveAt(Session.current.currentLevel.deathsquadIndex);
		}
		
		if (Session.current.currentLevel.isGateLevel || Session.current.currentLevel.isCoreLevel)
		{
			MetamapLayoutData layout = ChapterDatabase.GetLayoutData(Session.current.save);
			// Core levels count as full progress; gate levels use their ring's place among
			// chapters that have layers.
			float progress = 0f;
			
			if (Session.current.currentLevel.isCoreLevel)
			{
				progress = 1f;
			}
			else
			{
				int min = -1;
				int chapterCount = 0;
				
				// min is the first chapter index with any layer on its ring and chapterCount the
				// number of such chapters; with layers on rings 1 to 3 and the level on ring 2,
				// progress is (2-1+1)/3.
				for (int i = 0; i < layout.chapters.Count; i++)
				{
					for (int j = 0; j < layout.layers.Count; j++)
					{
						if (layout.layers[j].ring == i)
						{
							if (min == -1) min = i;
							chapterCount++;
							break;
						}
					}
				}
				
				progress = (float)(Session.current.currentLevel.ring - min + 1) / (float)chapterCount;
			}
			
			// Stored progress never decreases.
			Session.current.save.locationData.progress = Mathf.Max(progress, Session.current.save.locationData.progress);
			SavesManager.UpdateProgress(Session.current.save.totalProgress);
		}


		GameUI.Instance.Show("Result");
	}

	public void GameOver()
	{
		// Like LevelCompleted, only proceeds from Running, which also stops Update from calling it
		// repeatedly.
		if (gameState != GameState.Running)
		{
			return;
		}
		
		RemoveHoloPlayers();
		
		RunForEachPlayer((PlayerController player) =>
		{
			// Living enabled players are sent a delayed death event.
			if (!player.isDead)
			{
				player.SendDelayedDeathEvent();
			}
		});

		gameState = GameState.GameOver;
		OnPostGame();

        // The session is saved right away; the popup waits 1.5 seconds of scaled time through
        // Invoke, while time still runs.
        Session.current.Save();
		Invoke("ShowGameOverPopup", 1.5f);
	}

	public void ShowGameOverPopup()
	{
		Time.timeScale = 0f;
		CameraController.instance.EnableBlur();
		// With fuel left the normal result screen shows, otherwise the game-over result.
		if (Session.current.save.fuel > 0)
		{
			GameUI.Instance.Show("Result");
		}
		else
		{
			GameUI.Instance.Show("GameOverResult");
		}
	}
	
	public void Restart()
	{
		SceneManager.LoadScene("loading");
	}

	public void ExitToMenu(string targetMenu = null)
	{
		// Time stops before the fade; the menu scene loads only when the fade-in completes.
		Time.timeScale = 0f;
		MusicPlayer.instance.FadeOut(GameUI.Instance.menuUIFade.time);
		MusicPlayer.instance.ChangePlaylist("MENU");
		GameUI.Instance.menuUIFade.FadeIn(() => {
			Menu.Load("menu", targetMenu);
		});
	}
	
	public void ReserveXP()
	{
		// State is LevelCompleted while rewards are validated and is set to Running afterwards,
		// whatever it was before.
		gameState = GameState.LevelCompleted;

		foreach (PlayerController player in players)
		{
			player.reservedXP = 0f;

			foreach (RewardInfo reward in RewardDatabase.Instance.rewards)
			{
				float rewardAmount = 0f;
				if (reward.Validate(player.info.playerIndex, out rewardAmount))
				{
					// For rules other than RewardAll, validCount counts this player plus every
					// other active slot that also qualifies.
					if (reward.drawRule != RewardInfo.DrawRule.RewardAll)
					{
						int validCount = 1;
						foreach (PlayerSlot slot in PlayersManager.GetActiveSlots())
						{
							if (slot.index != player.info.playerIndex && reward.Validate(slot.index))
							{
								validCount++;
							}
						}

						// RewardNone gives nothing on a shared reward; DivideReward splits and
						// rounds, e.g. 100 over 3 players gives 33.
						if (reward.drawRule == RewardInfo.DrawRule.RewardNone && validCount > 1)
						{
							continue;
						}
						else if (reward.drawRule == RewardInfo.DrawRule.DivideReward && validCount > 1)
						{
							rewardAmount = Mathf.RoundToInt(rewardAmount / validCount);
						}
					}
					player.reservedXP += Mathf.RoundToInt(rewardAmount);
				}
			}
		}

		gameState = GameState.Running;
	}

	public void OnPostGame()
	{
		// Competitive matches go straight back to setup, with no stats, events or achievements.
		if (Game.instance.isCompetitve)
		{
			ExitToMenu("CompetitiveSetup");
			return;
		}

		TitleStateManager.SetState(TitleState.PostGame);

        RecordStats();

        // Reports the level end, with victory only for LevelCompleted.
        CoreUtil.Events.SendLevelEnd("Save", Session.current.currentLevel.levelType, Session.current.currentLevel.ring,
	        Session.current.difficultyLevel, PlayersManager.GetActivePlayerCount(), gameState == GameState.LevelCompleted ? EventsLevelResult.Victory : EventsLevelResult.Defeat);

        if (gameState == GameState.LevelCompleted)
        {
	        // Achievements are checked only on a win, from summed game stats and the save's
	        // no-damage and no-death flags.
	        if (StatUtil.GetGameStat(GameStat.DamageTaken, StatOperator.Sum, false) <= 0f)
	        {
		        CoreUtil.Events.SendAchievementUnlocked("Dodgy", null);
	        }
	        
	        if (StatUtil.GetGameStat(GameStat.FriendlyKills, StatOperator.Sum, false) <= 0f && StatUtil.GetGameStat(GameStat.PlayerCount, false) > 1)
	        {
		        CoreUtil.Events.SendAchievementUnlocked("Try_to_have_some_fun", null);
	        }
	        
	        // The remaining three need level type stat 2 on the last locale of the location
	        // database.
	        if (StatUtil.GetGameStat(GameStat.LevelType, false) == 2 &&  Session.current.save.locationID == Core.instance.locationDatabase.locales.Count - 1)
	        {
		        if (Session.current.save.noDamage)
		        {
			        CoreUtil.Events.SendAchievementUnlocked("Untouchable", null);
		        }
		        
		        if (Session.current.save.noDamage && StatUtil.GetGameStat(GameStat.PlayerCount, false) == 4)
		        {
			        CoreUtil.Events.SendAchievementUnlocked("How_is_that_even_possible", null);
		        }
		        
		        if (Session.current.save.difficultyLevel > 1 && Session.current.save.noDeaths && StatUtil.GetGameStat(GameStat.PlayerCount, false) > 1)
		        {
			        CoreUtil.Events.SendAchievementUnlocked("The_power_of_friendship", null);
		        }
	        }
        }
	}
	
	public void RecordStats()
	{
		// Competitive and tutorial runs leave save stats untouched; otherwise one win or loss, the
		// player count and time played are recorded.
		if (Game.instance.isCompetitve || Session.current.currentLevel.isTutorial)
		{
			return;
		}
		
		SaveData save = Session.current.save;

		if (gameState == GameState.LevelCompleted)
			save.stats.wins++;
		else
			save.stats.losses++;

		save.UpdatePlayerCount(PlayersManager.GetActivePlayerCount());
		save.stats.timePlayed += timePlayed;
		
		RunForEachPlayer((PlayerController player) =>
		{
			// Per-player stats are added into the save entry indexed by playerIndex.
			save.playerStats[player.info.playerIndex].Add(player.stats);
		});
    }

	public void RefundFuel() {
		if (Game.instance.isCompetitve) {
			return;
		}

		// In a tutorial the save's fuel is reset to the difficulty's starting fuel and no refund
		// is computed.
		if (Tutorial.Exists)
		{
			Session.current.save.fuel = ChapterDatabase.GetDifficultyInfo(Session.current.save.difficultyLevel).startFuel;
			return;
		}

		// Refund sums, for each alive player, the consumption of every part still equipped and,
		// with CellRecovery, a share of parts lost from their slots.
		float refund = 0f;

		for (int i = 0; i < players.Count; i++)
		{
			if (players[i].enabled && players[i].isActive)
			{
				PlayerController player = players[i];
				Ability recovery = player.info.GetAbility("CellRecovery");
				Ability cost = player.info.GetAbility("CellCost");

				// Iterates every Part.Position value but the last, by its integer index.
				for (int j = 0; j < System.Enum.GetNames(typeof(Part.Position)).Length - 1; j++)
				{
					if (player.model.HasPart((Part.Position)j))
					{
						Debug.Log("Refunding fuel for " + (Part.Position)j);
						Part part = player.model.GetPart((Part.Position)j);

						if (part == null)
						{
							Debug.LogError("Part: " + (Part.Position)j + " == NULL");
							continue;
						}

						if (part.itemInfo == null)
						{
							Debug.LogError("PartInfo: " + (Part.Position)j + " == NULL");
							continue;
						}

						float cons = part.itemInfo.fuelConsumption;
						// CellCost scales a part's consumption only when the equipped part matches
						// the one recorded in info.parts for that slot.
						if (cost != null && PartDatabase.GetByIndex(player.info.parts[j], (j < 2)).index == part.index) {
							cons *= cost.tierInfo.modifier;
						}
						refund += cons;

						// A locked part picked up from a depot is unlocked now, and depot
						// objectives elsewhere in the location that still offer it are given a
						// different random item when one is available.
						if (part.isDroppedByDepot && !part.itemInfo.isUnlocked)
						{
							string id = part.itemInfo.id;
							var objectives = Session.current.save.locations[Session.current.save.locationID].GetObjectives(LevelObjectiveType.Depot, o => o.item == id);
							foreach (LevelObjective objective in objectives)
							{
								if (!Session.current.currentLevel.levelData.objectives.Contains(objective))
								{
									string newID = Session.GetRandomItem(id);
									if (!string.IsNullOrEmpty(newID))
									{
										objective.item = newID;
									}
								}
							}

							// Unlock duration comes from the depot condition list, or the whole
							// save without one.
							UnlockConditionList conditionList = part.itemInfo.GetDepotUnlockConditionList();
							if (conditionList != null)
							{
								ItemInfo.UnlockItem(part.itemInfo, conditionList.duration);
							}
							else
							{
								ItemInfo.UnlockItem(part.itemInfo, UnlockDuration.SaveGame);
							}
						}
					}
					else if (recovery != null && player.info.parts[j] > -1)
					{
						var recoveredPart = PartDatabase.GetByIndex(player.info.parts[j], (j < 2));
						if (recoveredPart != null) {
							refund += recoveredPart.fuelConsumption * recovery.tierInfo.modifier * (cost != null ? cost.tierInfo.modifier : 1.0f);
							Debug.Log("Recovered cells for " + (Part.Position)j);
						}
					}
				}
			}
		}

		// The total is rounded to a whole number and added without player scaling.
		FuelManager.AddFuel(Mathf.RoundToInt(refund), false);
	}

	public void ApplyPartChanges()
	{
		RunForEachAlivePlayer((PlayerController player) =>
		{
			// Copies the indices of parts equipped in positions 0 to 4 into player info; empty
			// positions keep their previous entry.
			for (int j = 0; j < 5; j++)
			{
				Part part = player.model.GetPart((Part.Position)j);
				if (null != part)
				{
					player.info.parts[j] = part.index;
				}
			}
		});
	}
	
	public void RemoveHoloPlayers()
	{
		for (int i = 0; i < players.Count; i++)
		{
			if (!players[i].enabled)
			{
				// Decrementing i after RemoveAt keeps the next element from being skipped.
				players.RemoveAt(i);
				i--;
			}
		}
	}

	/// <summary>
	/// Acts on enabled players; RunForEachAlivePlayer additionally requires isActive.
	/// </summary>
	public static void RunForEachPlayer(Action<PlayerController> action)
	{
		foreach (PlayerController player in Game.instance.players)
		{
			if (player.enabled)
			{
				action.Invoke(player);
			}
		}
	}

	public static void RunForEachAlivePlayer(Action<PlayerController> action)
	{
		foreach (PlayerController player in Game.instance.players)
		{
			if (player.enabled && player.isActive)
			{
				action.Invoke(player);
			}
		}
	}

	/// <summary>
	/// Cached in LateUpdate from the camera group center, with y fixed at 0.
	/// </summary>
	public Vector3 AveragePlayerPosition() {
		return avgPlayerPosition;
	}

	public Vector3 RandomPlayerPosition() {
		if (Game.instance.players.Count == 0) {
			return Vector3.zero;
		}

		// try 8 random times
		for (int i = 0; i < 8; i++)
		{
			// Up to eight random picks look for positive healthState; then a scan in list order,
			// and finally the cached average.
			var result = UnityEngine.Random.Range(0, Game.instance.players.Count);
			if (Game.instance.players[result].healthState > 0)
			{
				return Game.instance.players[result].transform.position;
			}
		}
		
		for (int i = 0; i < Game.instance.activePlayerCount; i++)
		{
			if (Game.instance.players[i].healthState > 0)
			{
				return Game.instance.players[i].transform.position;
			}
		}
		
		// All are dead or inactive, send them average position
		return AveragePlayerPosition();
	}
	
	public Vector3 LowestPlayerPosition { get { return lowestPlayerPosition; } }
}
