using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Selnoto.PVP;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static GameBoot;

// A level from loading to results, objectives, the world map, local PVP, pool and camera.
public class FlowTests
{
	// Pool: Prepool fills the pool with the Poolable's amount of inactive spares; a recycled
	// object is handed out again before a new one is made; a delayed recycle keeps it in use until
	// its time has passed.
	[Fact]
	public void PooledObjectsAreReused()
	{
		GameBoot.Reset();
		var prefab = new GameObject("Spark");
		prefab.AddComponent<Poolable>().initialPooledAmount = 2;
		Pool.Prepool(prefab);
		Assert.Equal(2, PoolManager.instance.GetPoolSize(prefab));
		Assert.All(PoolManager.instance.GetPool(prefab), o => Assert.False(o.activeSelf));

		GameObject a = Pool.Instantiate(prefab), b = Pool.Instantiate(prefab), c = Pool.Instantiate(prefab);
		Assert.Equal(3, new[] { a, b, c }.Distinct().Count());
		Assert.True(a.activeSelf && b.activeSelf && c.activeSelf);
		Assert.Equal(3, PoolManager.instance.GetPoolSize(prefab));

		Pool.Destroy(b);
		Assert.False(b.activeSelf);
		Assert.Same(b, Pool.Instantiate(prefab));

		Pool.Destroy(c, 0.5f);
		GameBoot.Frames(20);
		Assert.True(c.activeSelf);
		GameBoot.Frames(15);
		Assert.False(c.activeSelf);
		Assert.Same(c, Pool.Instantiate(prefab));
		Assert.Equal(3, PoolManager.instance.GetPoolSize(prefab));
	}

	static T Copy<T>(T o) => (T)typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(o, null);

	/// <summary>As the loadout menu starts the level chosen on the world map: a save with the level,
	/// the current level from the chapter data (a copy made small, with the stored seed as a restart
	/// reuses it), then "loading" loads "game"; runs until the game is running.</summary>
	static LevelInfo LoadLevel(LevelType type, bool tutorial = false, params LevelObjective[] objectives)
	{
		PlayerLevel.Join(pads: 1);
		// The window boxes would make the waypoint linking take close to a minute (see CityLevel).
		Resources.Load<GameObject>("Props/WindowBox").GetComponent<LevelProp>().ignorePathfinding = true;
		SaveData save = Session.current.save = SavesManager.CreateNewSave(0, false);
		save.locations[0].levels.Add(new SaveLevel { levelType = type });
		save.locations[0].levels[0].objectives.AddRange(objectives);
		LevelInfo info = Copy(ChapterDatabase.GetLayoutData(save).chapters[0].levels[0]);
		info.size = 2;
		Session.current.currentLevel = new RENDAREN.Level { seed = 1234, info = info, ring = 0, locationID = 0, levelIndex = 0, deathsquadIndex = -1, isTutorial = tutorial };
		Session.current.currentLevel.difficultyInfo = ChapterDatabase.GetLevelDifficultyInfo(type);
		Core.Instance.loadLastSeed = true;
		Physics.gravity = Vector3.zero;   // no ground contact in the stand-in's physics
		LoadingScreen.sceneToLoad = "game";
		SceneManager.LoadScene("loading");
		Assert.True(GameBoot.RunUntil(() => Game.Exists && Game.isRunning, 60 * 30), "the level did not start:\n" + string.Join("\n", GameBoot.Log.TakeLast(15)));
		return info;
	}

	// Campaign level: "loading" loads "game", the level generates, the players are created
	// at the spawn area (and kept on the map), the game runs and its time advances.
	[Fact]
	public void LoadingGeneratesTheLevelAndStartsThePlayersAtTheSpawn()
	{
		LevelInfo info = LoadLevel(LevelType.Normal);
		Game game = Game.Instance;
		Assert.Equal("game", SceneManager.GetActiveScene().name);
		Assert.True(LoadingScreen.instance == null, "the loading screen stayed");
		Assert.True(MapGenerator.CityGenerator.success);
		Assert.Equal(1234, info.seed);
		Assert.Equal(2, game.players.Count);
		Vector3 spawn = MapGenerator.CityGenerator.current.spawnArea.transform.position;
		float radius = MapGenerator.CityGenerator.current.spawnArea.GetComponent<PlayerSpawnArea>().radius;
		Assert.All(game.players, p => Assert.InRange(Vector3.Distance(p.transform.position, spawn), 0f, radius + 0.5f));
		// The spawn circle reaches past the street on some maps: a player placed off it goes back to
		// the spawn area's centre, not to the world's origin.
		PlayerController late = Object.Instantiate(game.playerPrefab, game.playerObjects);
		late.SetInfo(game.players[0].info);
		late.teleportToGroup = false;   // (off the camera's view he would be taken to the others)
		late.Respawn();
		late.transform.position = Enumerable.Range(0, 360).Select(i => spawn + Quaternion.Euler(0, i * 10, 0) * Vector3.forward * (5f + i / 36))
			.First(p => MapGenerator.CityGenerator.current.GetCellAt(p) != null && !gardador.Pathfinding.PathfindingService.IsWalkable(p)
				&& !Physics.OverlapSphere(p, 1f).Any(c => c.GetComponent<BuildingTeleporter>()));   // (a building's teleporter takes him to the others)
		PlayerLevel.Frames(0.05f);
		Assert.Equal(spawn, late.transform.position);
		Object.Destroy(late.gameObject);
		Assert.Equal(Game.GameState.Running, game.gameState);
		double time = Game.timePlayed;
		PlayerLevel.Frames(1f);
		Assert.InRange(Game.timePlayed - time, 0.9, 1.1);
	}

	// PVP rules: a kill scores for the killer (and his team) and counts a death for the target; a
	// teammate's kill scores nothing and counts no death; a death with no killer counts only the
	// death. (Score limits off here: reaching one ends the match, see the match test.)
	[Fact]
	public void PvpRulesetsScoreKillsAndIgnoreTeamKills()
	{
		GameBoot.Boot();
		PVPDatabase.gameModifiers = new PVPGameModifiers { playerScoreLimit = 0, teamScoreLimit = 0 };
		var holder = new GameObject("Match");
		holder.SetActive(false);
		PVPGame game = holder.AddComponent<PVPGame>();
		var p = new PlayerController[4];
		for (int i = 0; i < 4; i++)
		{
			var slot = new PlayerSlot(i) { isActive = true };
			slot.info.teamID = i % 2;
			p[i] = new GameObject("P" + i).AddComponent<PlayerController>();
			p[i].gameObject.SetActive(false);
			p[i].info = slot.info;
			game.players.Add(p[i]);
		}

		var team = (TeamDeathmatchRuleset)Object.Instantiate(PVPDatabase.Instance.gameModes[(int)PVPGame.PVPGameMode.TeamDeathmatch]);
		team.Initialize(game);
		Assert.Equal(2, team.teams.Count);
		team.OnPlayerScored(p[0], p[2]);
		team.OnPlayerScored(p[0], p[1]);
		team.OnPlayerScored(null, p[3]);
		Assert.Equal(new[] { 1, 0, 0, 0 }, team.playerStats.Select(s => s.kills));
		Assert.Equal(new[] { 0, 1, 0, 1 }, team.playerStats.Select(s => s.deaths));
		Assert.Equal(1, team.GetTeamByIndex(0).score);
		Assert.Equal(0, team.GetTeamByIndex(1).score);

		var dm = (DeathmatchRuleset)Object.Instantiate(PVPDatabase.Instance.gameModes[(int)PVPGame.PVPGameMode.Deathmatch]);
		dm.Initialize(game);
		dm.OnPlayerScored(p[0], p[2]);
		dm.OnPlayerScored(p[3], p[0]);
		dm.OnPlayerScored(p[3], p[1]);
		Assert.Equal(new[] { 1, 0, 0, 2 }, dm.playerStats.Select(s => s.kills));
		Assert.Equal(new[] { 1, 1, 1, 0 }, dm.playerStats.Select(s => s.deaths));
	}

	// Jobs 2 and 3 (goal area, level end): the level completes only when the living players stand
	// in the goal area; completion adds the collected XP (once), records the win, completes the level in
	// the save, freezes time and shows the result screen.
	[Fact]
	public void ReachingTheGoalCompletesTheLevel()
	{
		PlayerController player = PlayerLevel.Start();
		player.info.collectedExp = 50;
		GameObject goal = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Level/GoalArea"), player.transform.position + new Vector3(20f, 0, 0), Quaternion.identity);
		PlayerLevel.Frames(0.2f);
		Assert.Equal(Game.GameState.Running, PlayerLevel.game.gameState);

		goal.transform.position = player.transform.position + new Vector3(2f, 0, 0);
		PlayerLevel.Frames(0.1f);
		SaveData save = Session.current.save;
		Assert.Equal(Game.GameState.LevelCompleted, PlayerLevel.game.gameState);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(50, player.info.exp);
		Assert.Equal(0, player.info.collectedExp);   // spent: the next level's completion does not add it again
		Assert.Equal(1, save.stats.wins);
		Assert.Equal(0, save.locationData.lastCompletedLevel);
		Assert.Equal(1, save.locationData.levelsCompleted);
		Assert.True(Showing("Result"));
	}

	// Game over: with every player down the game is over and the loss recorded; after the
	// delay the result screen shows, or the game-over result when no fuel is left.
	[Fact]
	public void AllPlayersDownIsGameOver()
	{
		PlayerController player = PlayerLevel.Start();
		Session.current.save.fuel = 0f;
		player.SelfDestruct(false);
		PlayerLevel.Frames(0.1f);
		Assert.Equal(Game.GameState.GameOver, PlayerLevel.game.gameState);
		Assert.Equal(1, Session.current.save.stats.losses);
		Assert.False(Showing("GameOverResult"));
		PlayerLevel.Frames(1.6f);
		Assert.True(Showing("GameOverResult"));
		Assert.False(Showing("Result"));
		Assert.Equal(0f, Time.timeScale);
	}

	// The keyboard player and a gamepad join (no campaign save in the session); then the lobby's
	// start: "loading" loads "localmultiplayer" and the match starts.
	static PVPGame StartMatch(PVPGame.PVPGameMode mode, PVPGameModifiers modifiers, int secondTeam = 1)
	{
		PlayerLevel.Join(pads: 1);
		PlayersManager.GetSlot(1).info.teamID = secondTeam;   // the lobby card's team choice
		PVPDatabase.preferredGameMode = (int)mode;
		PVPDatabase.SelectMap(PVPDatabase.GetMaps(mode)[0]);
		PVPDatabase.gameModifiers = modifiers;
		Physics.gravity = Vector3.zero;   // no ground contact in the stand-in's physics
		LoadingScreen.sceneToLoad = "localmultiplayer";
		SceneManager.LoadScene("loading");
		Assert.True(GameBoot.RunUntil(() => Game.Exists && Game.Instance is PVPGame && Game.isRunning
			&& Game.Instance.players.Count(p => p.gameObject.activeSelf && p.isActive) == 2, 600), "the match did not start");
		GameBoot.Frames(2);
		return (PVPGame)Game.Instance;
	}

	static void Kill(PlayerController target, PlayerController killer)
	{
		for (int i = 0; i < 10 && !target.isDead; i++)
		{
			target.TakeDamage(100f, DamageSource.PlayerWeapon, "Bolter", killer);
			PlayerLevel.Frames(target.invulnerabilityTime + 0.1f);
		}
		Assert.True(target.isDead, "not killed");
	}

	// PVP: the HUD shows one score per player; a deathmatch scores a kill for the killer;
	// after the respawn time the dead player's prompt names the action that respawns him (his
	// melee); the match ends when the score limit is reached (time stops, the winner is announced)
	// and the results show the winner and each player's kills, then (E) his deaths.
	[Fact]
	public void DeathmatchScoresRespawnsAndEndsOnTheScoreLimit()
	{
		PVPGame match = StartMatch(PVPGame.PVPGameMode.Deathmatch, new PVPGameModifiers
		{
			playerScoreLimit = 2, respawnTime = 1f, playerHealthMultiplier = 1f, friendlyFireMultiplier = 0.5f, itemDropFrequency = 15f,
		});
		PlayerController one = match.players[0], two = match.players[1];
		Assert.Equal(2, match.hudElement.GetComponentsInChildren<PVPHUDPlayerSlot>().Length);
		// A player out of the fixed view is left there (regrouping is co-op's; it needs a city).
		Vector3 away = two.transform.position + new Vector3(200f, 0, 0);
		two.transform.position = away;
		GameBoot.Frames(5);
		Assert.Equal(away, two.transform.position);
		Assert.DoesNotContain(GameBoot.Log, l => l.Contains("Exception"));

		Kill(two, one);
		Assert.Equal(1, match.ruleset.playerStats[0].kills);
		Assert.Equal(1, match.ruleset.playerStats[1].deaths);
		GameObject prompt = match.respawnMenu.respawnSlots[1].respawnPrompt;
		Assert.True(GameBoot.RunUntil(() => prompt.activeSelf, 60 * 2), "no respawn prompt");
		Assert.Equal("PRESS MELEE TO RESPAWN", prompt.GetComponentInChildren<Text>().text);
		Assert.False(two.gameObject.activeSelf && two.isActive);
		Pad("Right Stick Button", 2);   // the pad's Melee
		Assert.True(two.gameObject.activeSelf && two.isActive, "the dead player did not respawn");

		Kill(two, one);
		Assert.Equal(Game.GameState.GameOver, match.gameState);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(match.ruleset.resultScreen.gameObject.activeSelf);
		Assert.Equal("PLAYER 1 WINS!", PVPScreenAnnouncer.instance.announceText.text);
		var results = Assert.IsType<DeathmatchResultScreen>(match.ruleset.resultScreen);
		Assert.Equal("Player 1 WINS!", results.winnerNameText.text);
		Assert.Equal(new[] { "2", "0" }, results.statsChart.GetComponentsInChildren<Text>(true).Take(2).Select(t => t.text));
		Key("E");
		Assert.Equal("Deaths", results.statScroll.titleText.text);
		Assert.Equal(new[] { "0", "2" }, results.statsChart.GetComponentsInChildren<Text>(true).Take(2).Select(t => t.text));
	}

	// At the default PLAYER HEALTH the pad player's gamepad stays still until he is hit (the
	// low-health pulse is for health under the code's threshold); a hit gives the Damage pulse.
	[Fact]
	public void DefaultMatchRumblesThePadOnlyOnceItsPlayerIsHit()
	{
		PVPGame match = StartMatch(PVPGame.PVPGameMode.Deathmatch, PVPDatabase.gameModifiers);
		PlayerController target = match.players[1];
		Rewired.Joystick joystick = target.info.input.controllers.Joysticks[0];
		float rumble = 0f;
		for (int i = 0; i < 60 * 4; i++) { GameBoot.Frames(1); rumble = Mathf.Max(rumble, joystick.GetVibration(0), joystick.GetVibration(1)); }
		Assert.Equal(0f, rumble);
		target.TakeDamage(0.05f, DamageSource.PlayerWeapon, "Bolter", match.players[0]);
		Assert.Equal(0.6f, joystick.GetVibration(0), 3);   // the Damage pulse's power
	}

	static void Pad(string button, int frames = 10) { Joysticks.Press(PlayerLevel.pad, button); GameBoot.Frames(frames); }

	// Lobby: VERSUS on the main menu opens the lobby; a gamepad joins; the keyboard player
	// sets the game mode, the score limit, his loadout and team, the gamepad player his team; both
	// ready, and "loading" loads "localmultiplayer": the match runs with those settings.
	[Fact]
	public void LobbySetsTheMatchAndStartsIt()
	{
		GameBoot.Boot();
		// The lobby edits the modifiers object in place: this start's own copy, so the defaults the
		// next (test) start gets back stay as they are.
		PVPDatabase.gameModifiers = Copy(PVPDatabase.gameModifiers);
		int scoreLimit = PVPDatabase.gameModifiers.playerScoreLimit;   // the toggle shows this one
		Assert.True(GameBoot.RunUntil(() => GameBoot.Logged("TitleScreen::FadeOut completed")), "no title screen");
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => Object.FindObjectOfType<MainMenu>()?.isVisible == true, 120), "no main menu");
		Key("DownArrow");
		Key("Return");
		PVPSetupMenu lobby = Object.FindObjectOfType<PVPSetupMenu>();
		Assert.True(lobby.isVisible, "no lobby");
		PlayerLevel.pad = Joysticks.Attach();
		Pad("A");
		Assert.Equal(2, PlayersManager.GetActivePlayerCount());

		Key("Q");                     // to the settings: GAME MODE
		Key("RightArrow");            // team deathmatch
		Key("DownArrow");             // LEVEL
		Key("DownArrow");             // SCORE LIMIT
		Key("RightArrow");
		Key("E");                     // back to the player card
		Key("UpArrow");               // the other team
		Pad("D-Pad Right");           // the gamepad player's next loadout
		Key("Return");
		Pad("A");
		Assert.True(GameBoot.RunUntil(() => Game.Exists && Game.Instance is PVPGame && Game.isRunning
			&& Game.Instance.players.Count(p => p.gameObject.activeSelf && p.isActive) == 2, 600), "the match did not start");
		GameBoot.Frames(2);
		var match = (PVPGame)Game.Instance;
		var team = Assert.IsType<TeamDeathmatchRuleset>(match.ruleset);
		Assert.Equal("TeamArena", PVPDatabase.selectedMap.name);
		Assert.Single(Object.FindObjectsOfType<PVPMap>());
		Assert.Equal(scoreLimit + 1, PVPDatabase.gameModifiers.teamScoreLimit);
		Assert.Equal(new[] { 1, 0 }, team.teams.Select(t => t.index));
		PVPLoadout loadout = PVPDatabase.Instance.loadouts[1];
		Assert.Equal(PartDatabase.GetIndex(loadout.leftArm), match.players[1].info.parts[0]);
		Assert.NotEqual(PartDatabase.GetIndex(loadout.leftArm), match.players[0].info.parts[0]);
		Assert.DoesNotContain(GameBoot.Log, l => l.Contains("Exception"));

		// No campaign save in this session: a hit lands at the neutral difficulty.
		PlayerController target = match.players[1];
		float health = target.health;
		target.TakeDamage(0.1f, DamageSource.PlayerWeapon, "Bolter", match.players[0]);
		Assert.Equal(health - 0.1f, target.health, 3);
	}

	static MetamapHolo ShowWorldMap(int seed)
	{
		PlayerLevel.Join();
		Session.current.save = SavesManager.CreateNewSave(1, false);
		Session.current.save.locations[0].seed = seed;
		Object.FindObjectsOfType<MenuView>().First(v => v.name == "Menu").Show("LevelMenu");
		MetamapHolo map = Object.FindObjectOfType<MetamapHolo>();
		Assert.True(GameBoot.RunUntil(() => !MetamapHolo.isGenerating && map.levels.Count > 0 && Session.current.currentLevel != null, 600), "the world map was not generated");
		return map;
	}

	static string Describe(SaveLocationData location) => string.Join(";", location.levels.Select(l =>
		l.levelType + ":" + string.Join(",", l.objectives.Select(o => o.type + "/" + o.item))));

	// World map: the level menu builds the map from the save's seed: its rings of levels,
	// their types and objectives and the death squads; the same seed gives the same map; the
	// selected level becomes the session's current level.
	[Fact]
	public void WorldMapIsBuiltFromTheSaveSeed()
	{
		MetamapHolo map = ShowWorldMap(12345);
		SaveLocationData location = Session.current.save.locations[0];
		string first = Describe(location);
		Vector2[] positions = map.layers.SelectMany(l => l.levels).Select(l => l.position).ToArray();
		int squads = location.deathsquads.Count;
		Assert.True(map.layers.Count > 1 && location.levels.Count > 1, "no rings of levels");
		Assert.Equal(map.levels.Count, location.levels.Count);
		Assert.Equal(location.selectedLevel, Session.current.currentLevel.levelIndex);
		Assert.NotEmpty(map.levels.Single(l => l.isCoreLevel).nodeItem.links);   // a campaign can reach the core

		ShowWorldMap(12345);
		map = Object.FindObjectOfType<MetamapHolo>();
		Assert.Equal(first, Describe(Session.current.save.locations[0]));
		Assert.Equal(positions, map.layers.SelectMany(l => l.levels).Select(l => l.position).ToArray());
		Assert.Equal(squads, Session.current.save.locations[0].deathsquads.Count);

		ShowWorldMap(999);
		map = Object.FindObjectOfType<MetamapHolo>();
		Assert.NotEqual(positions, map.layers.SelectMany(l => l.levels).Select(l => l.position).ToArray());
	}

	// Camera: the camera follows the group's centre; two players walking apart are held at
	// the screen borders.
	[Fact]
	public void CameraFollowsTheGroupAndHoldsPlayersAtTheBorder()
	{
		PlayerController keys = PlayerLevel.Start(pads: 1);
		PlayerController pad = PlayerLevel.game.players[1];
		CameraController camera = CameraController.Instance;
		Func<PlayerController, float> screenX = p => camera.GetViewportPoint(new Vector2(p.transform.position.x, p.transform.position.z)).x;
		Joysticks.SetAxis(PlayerLevel.pad, "Left Stick X", 1f);
		PlayerLevel.Frames(2f);
		Joysticks.SetAxis(PlayerLevel.pad, "Left Stick X", 0f);
		PlayerLevel.Frames(1.5f);
		float walked = pad.transform.position.x - keys.transform.position.x;
		Assert.True(walked > 10f, "the pad player did not walk");
		Assert.InRange(camera.transform.position.x, keys.transform.position.x + walked / 2f - 0.5f, keys.transform.position.x + walked / 2f + 0.5f);

		Joysticks.SetAxis(PlayerLevel.pad, "Left Stick X", 1f);
		Keys.Hold("A", 60 * 20);
		PlayerLevel.Frames(15f);
		float right = pad.transform.position.x, left = keys.transform.position.x;
		PlayerLevel.Frames(1f);
		Assert.Equal(right, pad.transform.position.x, 1);
		Assert.Equal(left, keys.transform.position.x, 1);
		Assert.InRange(screenX(pad), 0.95f, 1.001f);
		Assert.InRange(screenX(keys), -0.001f, 0.05f);
	}

	// Gate generators: while its shield is up a generator takes no damage; destroying a
	// vent drops the shield, which comes back while vents live; the last generator destroyed
	// completes the objective. The last vent dying while the shield is down leaves it down.
	[Fact]
	public void GateGeneratorsFallOnlyWithTheirShieldDown()
	{
		PlayerController player = PlayerLevel.Start();
		MasterAI.Instance.Reset();   // as when a level starts: the director's pools and minibosses
		GateGenerator generator = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Level/GateGenerator").GetComponent<GateGenerator>(),
			player.transform.position + new Vector3(15f, 0, 0), Quaternion.identity);
		GateGenerator.DESTROYEDGENERATORCOUNT = 0;
		GateGenerator.GATEGENERATORCOUNT = 1;
		GateGenerator.GenerateObjective();
		PlayerLevel.Frames(0.1f);
		LevelDifficultyInfo difficulty = Session.current.currentLevel.difficultyInfo;
		GateGeneratorCooler[] vents = generator.GetComponentsInChildren<GateGeneratorCooler>();
		Assert.Equal(difficulty.gateGeneratorCoolingVentCount, vents.Length);
		Assert.True(vents.Length >= 2, "the test needs two vents");
		Assert.Equal(difficulty.gateGeneratorHP, generator.health);

		generator.TakeDamage(1f, player, generator.transform.position);
		Assert.Equal(difficulty.gateGeneratorHP, generator.health);
		vents[0].TakeDamage(1000f, player, vents[0].transform.position);
		Assert.False(generator.shieldDome.enabled);
		PlayerLevel.Frames(difficulty.gateGeneratorShieldOfflineTime + 0.5f);
		Assert.True(generator.shieldDome.enabled);

		for (int i = 1; i < vents.Length; i++)
			vents[i].TakeDamage(1000f, player, vents[i].transform.position);
		PlayerLevel.Frames(difficulty.gateGeneratorShieldOfflineTime + difficulty.gateGeneratorCoolerPopupFrequency + 0.5f);
		Assert.False(generator.shieldDome.enabled);

		Objective objective = ObjectiveManager.Instance.GetComponentsInChildren<Objective>(true).Single();
		Assert.NotEqual(Objective.ObjectiveStatus.Success, objective.status);
		generator.TakeDamage(difficulty.gateGeneratorHP, player, generator.transform.position);
		Assert.Equal(1, GateGenerator.DESTROYEDGENERATORCOUNT);
		Assert.Equal(Objective.ObjectiveStatus.Success, objective.status);
		Assert.Equal(1, player.stats.generatorsDestroyed);
	}

	// Fuel station: a player in range presses the action button to start the hack; staying
	// in range for the hacking time reserves the station's fuel, completes the level's fuel
	// objective and completes the level, whose fuel is then added to the save with the refund of
	// the parts' fuel.
	[Fact]
	public void HackingTheFuelStationReservesFuelAndCompletesTheLevel()
	{
		PlayerController player = PlayerLevel.Start();
		MasterAI.Instance.Reset();   // as when a level starts: the director's pools and minibosses
		LevelObjective fuelObjective = new LevelObjective { type = LevelObjectiveType.Fuel };
		Session.current.currentLevel.levelData.objectives.Add(fuelObjective);
		float fuel = Session.current.save.fuel;
		FuelStation station = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Level/FuelStation"), player.transform.position + new Vector3(2f, 0, 0), Quaternion.identity).GetComponent<FuelStation>();
		PlayerLevel.Frames(0.2f);
		Assert.Equal(Game.GameState.Running, PlayerLevel.game.gameState);

		Keys.Press("E");
		float hackingTime = Session.current.currentLevel.difficultyInfo.fuelStationHackingTime;
		PlayerLevel.Frames(hackingTime * 0.5f);
		Assert.Equal(Game.GameState.Running, PlayerLevel.game.gameState);
		PlayerLevel.Frames(hackingTime * 0.5f + 0.5f);
		Assert.True(fuelObjective.completed);
		Assert.Equal(Game.GameState.LevelCompleted, PlayerLevel.game.gameState);
		// The level's reserved fuel, and the fuel the equipped parts cost is refunded.
		float refund = Enumerable.Range(0, 5).Select(i => player.model.GetPart((Part.Position)i)).Where(p => p != null).Sum(p => p.itemInfo.fuelConsumption);
		Assert.Equal(fuel + station.fuelAmount + refund, Session.current.save.fuel, 1);
	}

	// Supply depot, mega gate: in a gate level with a depot objective the depot puts out its
	// (locked) item when the game starts; a player takes it; destroying every generator brings the
	// mega gate down; reaching the goal with the item unlocks it: the Railgun's depot condition
	// lasts forever, so the profile holds it, and the loadout's list (the unlocked arms) has it.
	// The world map's depots offer locked items only (slip: the data locked none).
	[Fact]
	public void GateFallsWithItsGeneratorsAndADepotItemKeptIsUnlocked()
	{
		LoadLevel(LevelType.Gate, false, new LevelObjective { type = LevelObjectiveType.Depot, item = "Railgun" });
		var offered = Session.GenerateDepotItemArray();
		Assert.Contains("Railgun", offered);
		Assert.All(offered, id => Assert.False(PartDatabase.GetItem(id).isUnlocked, id));
		ItemInfo railgun = PartDatabase.GetItem("Railgun");
		Assert.DoesNotContain(railgun, PartDatabase.GetArray(Part.Type.Arm));
		PlayerController one = Game.Instance.players[0];
		Part item = Object.FindObjectsOfType<Part>().Single(p => p.isDroppedByDepot);
		Assert.Same(railgun, item.itemInfo);
		Assert.InRange(Vector3.Distance(item.transform.position, Object.FindObjectOfType<SupplyDepot>().transform.position), 0f, 1.5f);
		item.transform.position = one.transform.position;   // brought to the player (walking to a pickup: CombatTests)
		PlayerLevel.Frames(0.1f);
		Keys.Hold("E", 90);
		PlayerLevel.Frames(1.5f);
		Assert.Contains(one.weapons, w => w.info == railgun);

		MegaGate gate = Object.FindObjectOfType<MegaGate>();
		GateGenerator[] generators = Object.FindObjectsOfType<GateGenerator>();
		Assert.Equal(GateGenerator.GATEGENERATORCOUNT, generators.Length);
		foreach (GateGenerator generator in generators)
		{
			GateGeneratorCooler vent = generator.GetComponentsInChildren<GateGeneratorCooler>()[0];
			vent.TakeDamage(1000f, one, vent.transform.position);
			generator.TakeDamage(generator.health, one, generator.transform.position);
		}
		Assert.True(gate);
		PlayerLevel.Frames(0.1f);
		Assert.False(gate, "the mega gate stayed");
		Assert.Equal(Objective.ObjectiveStatus.Success, ObjectiveManager.Instance.GetComponentsInChildren<Objective>(true).Single(o => o.data.id == "DESTROY_GATE_GENERATOR").status);

		Vector3 goal = MapGenerator.CityGenerator.current.goalArea.transform.position;
		foreach (PlayerController player in Game.Instance.players)
			player.transform.position = WalkableAround(goal, 1f);
		CameraController.Instance.ResetPosition();
		PlayerLevel.Frames(0.2f);
		Assert.Equal(Game.GameState.LevelCompleted, Game.Instance.gameState);
		Assert.True(railgun.isUnlocked);
		Assert.Contains("Railgun", SavesManager.userData.unlocks);
		Assert.Contains(railgun, PartDatabase.GetArray(Part.Type.Arm));
	}

	// Tutorial steps: the players walking to the tutorial's triggers run its steps in order:
	// the enemies step brings the tutorial enemies, the next waits until they are destroyed and
	// opens the starter gate, and so on to the generator step.
	[Fact]
	public void TutorialStepsRunInOrderAsThePlayersReachTheTriggers()
	{
		LoadLevel(LevelType.Tutorial, tutorial: true);
		Tutorial tutorial = Tutorial.Instance;
		TutorialTrigger[] triggers = Object.FindObjectsOfType<TutorialTrigger>().OrderBy(t => t.state).ToArray();
		Assert.Equal(Enum.GetValues<Tutorial.TutorialState>(), triggers.Select(t => t.state));
		Assert.False(tutorial.started);

		foreach (TutorialTrigger trigger in triggers)
		{
			// A trigger near the one before may have run its step already.
			if (trigger)
			{
				foreach (PlayerController player in Game.Instance.players)
					player.transform.position = WalkableAround(trigger.transform.position, 2f);
				CameraController.Instance.ResetPosition();
				PlayerLevel.Frames(0.2f);
			}
			if (trigger.state == Tutorial.TutorialState.Artillery)
			{
				// Waits for the tutorial enemies.
				Assert.Equal(Tutorial.TutorialState.Enemies, tutorial.state);
				Assert.True(MasterAI.Instance.activeEnemyCount > 0);
				Assert.True(tutorial.starterGate.barrier.activeSelf);
				foreach (EnemyController enemy in Object.FindObjectsOfType<EnemyController>())
					enemy.TakeDamage(1000f, Vector3.forward, Game.Instance.players[0], 0f);
				PlayerLevel.Frames(0.5f);
				Assert.False(tutorial.starterGate.barrier.activeSelf);
			}
			Assert.True(tutorial.state >= trigger.state, trigger.state + " not reached: " + tutorial.state);
			Assert.False(trigger);
		}
		Assert.Equal(Tutorial.TutorialState.Generator, tutorial.state);
	}

	/// <summary>A walkable point at the distance from the centre: a player moved onto a spot that is
	/// not is put back at his last good position (PlayerController.UpdateGoodPosition).</summary>
	static Vector3 WalkableAround(Vector3 centre, float distance)
	{
		for (int i = 0; i < 32; i++)
		{
			Vector3 p = centre + Quaternion.Euler(0, i * 360f / 32, 0) * Vector3.forward * distance;
			p.y = 0;
			if (gardador.Pathfinding.PathfindingService.IsWalkable(p)) return p;
		}
		throw new Exception("nothing walkable " + distance + " from " + centre);
	}

	// Energy stations, vote pillar: in the core level, with its vents destroyed a player
	// reaches an energy station's pad and is supercharged; ramming the pillar's shield drops it; the
	// pillar destroyed, the crash screen types its message, then the players fight a last
	// deathmatch whose survivor is crowned and handed to the end screen.
	[Fact]
	public void VotePillarFallsToASuperchargedRamAndTheSurvivorIsCrowned()
	{
		LoadLevel(LevelType.Core);
		PlayerController one = Game.Instance.players[0], two = Game.Instance.players[1];
		EnergyStation station = Object.FindObjectOfType<EnergyStation>();
		VotePillar pillar = VotePillar.instance;
		Assert.Equal(Objective.ObjectiveStatus.InProgress, EnergyStation.getSuperchargedObjective.status);

		foreach (GateGeneratorCooler vent in station.GetComponentsInChildren<GateGeneratorCooler>())
			vent.TakeDamage(1000f, one, vent.transform.position);
		one.transform.position = WalkableAround(station.transform.position, 1.3f);   // on the pad's edge
		two.transform.position = WalkableAround(station.transform.position, 4f);
		CameraController.Instance.ResetPosition();   // on screen: no regrouping
		PlayerLevel.Frames(0.1f);
		Assert.True(one.isSupercharged, "not supercharged at the station");
		Assert.Equal(Objective.ObjectiveStatus.Success, EnergyStation.getSuperchargedObjective.status);
		// The shield objective stays open while a player is still supercharged when another's runs out.
		two.Supercharge(10f);
		one.Supercharge(0.05f);
		PlayerLevel.Frames(0.1f);
		Assert.False(one.isSupercharged);
		Assert.Equal(Objective.ObjectiveStatus.InProgress, VotePillarShield.disableWithSuperchargeObjective.status);
		one.Supercharge(10f);
		two.Supercharge(0.05f);
		PlayerLevel.Frames(0.1f);

		Assert.True(pillar.shieldCollider.enabled);
		one.transform.position = WalkableAround(pillar.transform.position, 4.3f);    // against the shield
		two.transform.position = WalkableAround(pillar.transform.position, 7f);
		CameraController.Instance.ResetPosition();
		PlayerLevel.Frames(0.1f);
		Assert.False(pillar.shieldCollider.enabled, "the ram did not drop the shield");
		Assert.False(one.isSupercharged);
		pillar.TakeDamage(pillar.health, one, pillar.transform.position);
		Assert.True(GameBoot.RunUntil(() => VotePillarDestroyedScreen.instance.gameObject.activeSelf, 60 * 10), "no crash screen");
		Assert.True(GameBoot.RunUntil(() => !VotePillarDestroyedScreen.instance.gameObject.activeSelf, 60 * 15), "the crash screen stayed");
		Assert.Contains("FATAL ERROR: Connection to HelOS main vote pillar lost", VotePillarDestroyedScreen.instance.errorMessage);
		Assert.EndsWith("Have a nice day!", VotePillarDestroyedScreen.instance.errorMessage);

		Assert.False(GameBoot.Logged("is new overlord"));
		Kill(two, one);
		GameBoot.Frames(2);
		Assert.True(GameBoot.Logged(one.name + " is new overlord! hurrah!"));
		Assert.True(one.isImmortal);
	}

	// Ending: the end screen types its readout for the new overlord; then the level is
	// complete, the reserved reward XP given, the win recorded, the locale completed and the game
	// saved, and the next locale's level menu shows.
	[Fact]
	public void EndScreenReadoutCompletesTheLocaleAndSaves()
	{
		PlayerController player = PlayerLevel.Start();
		SaveData save = Session.current.save;
		save.isNewSave = false;   // as a save already stored: the level menu does not save it again
		player.reservedXP = 30f;  // the rewards reserved when the last deathmatch began
		var exp = player.info.exp;
		EndGameScreen.instance.BeginOutput(player);
		PlayerLevel.Frames(3f);
		Assert.Contains("bot." + player.info.name + ".cracked.nokey:", EndGameScreen.instance.text.text);
		Assert.True(GameBoot.RunUntil(() => SceneManager.GetActiveScene().name == "menu" && Object.FindObjectOfType<LevelMenu>()?.isVisible == true, 60 * 40), "not on to the level menu");
		Assert.EndsWith("HelOS city takeover complete." + new string('.', 7), EndGameScreen.instance.text.text);
		Assert.True(save.locations[0].completed);
		Assert.Equal(1, save.locationID);
		Assert.Equal(1, save.stats.wins);
		Assert.Equal(exp + 30, player.info.exp);
		Assert.True(GameBoot.RunUntil(() => GameBoot.Files("*.save").Length == 1, 300), "not saved");
	}

	// PVP: a team deathmatch ends on its time limit; both players on one team and no kill
	// is no win (it was announced as the team's win; the results say THAT WAS PATHETIC!); holding
	// Continue on the results starts a rematch: the match loads again and runs (time no longer
	// stopped) from zero.
	[Fact]
	public void TeamDeathmatchEndsOnTheTimeLimitAndRematches()
	{
		PVPGame match = StartMatch(PVPGame.PVPGameMode.TeamDeathmatch, new PVPGameModifiers
		{
			timeLimit = 3f, teamScoreLimit = 5, respawnTime = 1f, playerHealthMultiplier = 1f, itemDropFrequency = 15f,
		}, secondTeam: 0);
		Assert.Single(Assert.IsType<TeamDeathmatchRuleset>(match.ruleset).teams);
		Assert.True(GameBoot.RunUntil(() => match.gameState == Game.GameState.GameOver, 60 * 4), "the time limit did not end the match");
		Assert.Equal(0f, Time.timeScale);
		Assert.True(match.ruleset.resultScreen.gameObject.activeSelf);
		Assert.Equal("TIE!", PVPScreenAnnouncer.instance.announceText.text);
		Assert.Equal("THAT WAS PATHETIC!", Assert.IsType<DeathmatchResultScreen>(match.ruleset.resultScreen).winnerNameText.text);

		Keys.Hold("Return", 90);
		Assert.True(GameBoot.RunUntil(() => Game.Exists && Game.Instance != match && Game.isRunning, 60 * 5), "no rematch");
		PVPGame rematch = (PVPGame)Game.Instance;
		Assert.Equal(1f, Time.timeScale);
		GameBoot.Frames(30);
		Assert.InRange(rematch.elapsedTime, 0.1f, 1f);
		Assert.Equal(Game.GameState.Running, rematch.gameState);
	}

	// PVP drops: at the item drop rate a part drops on a pickup point of the arena, falls and
	// rests on its floor, and a player standing on it holding Interact takes it.
	[Fact]
	public void MatchDropsAPartOnTheArenaFloorAndAPlayerPicksItUp()
	{
		PVPGame match = StartMatch(PVPGame.PVPGameMode.Deathmatch, new PVPGameModifiers
		{
			playerScoreLimit = 5, respawnTime = 1f, playerHealthMultiplier = 1f, itemDropRate = 1f, itemDropFrequency = 1f,
		});
		Physics.gravity = new Vector3(0, -9.81f, 0);   // the players' bodies keep their height (data)
		PickUp drop = null;
		Assert.True(GameBoot.RunUntil(() => (drop = Object.FindObjectsOfType<PickUp>().FirstOrDefault(p => p.target && p.target.GetComponent<Part>())) != null, 60 * 3), "nothing dropped");
		Part part = drop.target.GetComponent<Part>();
		GameBoot.Frames(60);
		Assert.InRange(part.transform.position.y, -1f, 0.5f);   // its collider on the floor

		PlayerController one = match.players[0];
		one.transform.position = new Vector3(part.transform.position.x, one.transform.position.y, part.transform.position.z);
		GameBoot.Frames(2);
		Keys.Hold("E", 90);
		GameBoot.Frames(91);
		Assert.True(part.transform.IsChildOf(one.transform), "the part was not picked up");
	}

	// Pause and quit: the pause key stops the game and shows the pause menu; QUIT and then
	// the prompt's Quit save the game and go back to the level menu. (Space submits: Return would
	// also unpause.)
	[Fact]
	public void PauseAndQuitToTheLevelMenuSaves()
	{
		PlayerLevel.Start();
		Keys.Press("Escape");
		PlayerLevel.Frames(0.2f);
		Assert.Equal(Game.GameState.Paused, PlayerLevel.game.gameState);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(Showing("Pause"));
		foreach (string key in new[] { "DownArrow", "DownArrow", "Space" })
		{
			Keys.Press(key);
			GameBoot.Frames(10);
		}
		Assert.True(Showing("QuitPrompt"));
		Keys.Press("Space");
		Assert.True(GameBoot.RunUntil(() => SceneManager.GetActiveScene().name == "menu" && Object.FindObjectOfType<LevelMenu>()?.isVisible == true, 300), "not back in the level menu");
		Assert.Single(Directory.GetFiles(GameBoot.DataPath, "*.save", SearchOption.AllDirectories));
		Assert.Equal(1, Session.current.save.stats.losses);
	}
}
