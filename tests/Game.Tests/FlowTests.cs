using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Selnoto.PVP;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// A level from loading to results, objectives, the world map, local PVP, pool and camera (issue 8).
public class FlowTests
{
	// Job 6 (pool): Prepool fills the pool with the Poolable's amount of inactive spares; a recycled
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

	static bool Showing(string view) => GameUI.Instance.GetViewByName(view).isVisible;

	// Jobs 2 and 3 (goal area, level end): the level completes only when the living players stand
	// in the goal area; completion adds the collected XP, records the win, completes the level in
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
		Assert.Equal(1, save.stats.wins);
		Assert.Equal(0, save.locationData.lastCompletedLevel);
		Assert.Equal(1, save.locationData.levelsCompleted);
		Assert.True(Showing("Result"));
	}

	// Job 3 (game over): with every player down the game is over and the loss recorded; after the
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

	// The keyboard player and a gamepad join; then the lobby's start: "loading" loads
	// "localmultiplayer" and the match starts.
	static PVPGame StartMatch(PVPGame.PVPGameMode mode, PVPGameModifiers modifiers)
	{
		PlayerLevel.Join(pads: 1);

		// A campaign save is loaded in this session: without one every hit in the match throws (see
		// the report: Session.difficultyLevel with no save, read by PlayerController.TakeDamage).
		Session.current.save = SavesManager.CreateNewSave(1, false);
		PlayersManager.GetSlot(1).info.teamID = 1;   // the lobby card's team choice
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
			var dd = target.TakeDamage(100f, DamageSource.PlayerWeapon, "Bolter", killer);
			Debug.Log("hit " + dd.damage + " hp " + target.health + " st " + target.state + " head " + target.model.HasPart(Part.Position.Head) + " L " + target.model.HasPart(Part.Position.LeftArm) + " R " + target.model.HasPart(Part.Position.RightArm) + " inv " + target.isInvulnerable);
			PlayerLevel.Frames(target.invulnerabilityTime + 0.1f);
		}
		Assert.True(target.isDead, string.Join("\n", GameBoot.Log.Where(l => l.StartsWith("hit")).Take(30)));
	}

	// Job 5 (PVP): a deathmatch scores a kill for the killer, respawns the dead after the respawn
	// time, ends when the score limit is reached (time stops, the winner is announced) and shows
	// the results.
	[Fact]
	public void DeathmatchScoresRespawnsAndEndsOnTheScoreLimit()
	{
		PVPGame match = StartMatch(PVPGame.PVPGameMode.Deathmatch, new PVPGameModifiers
		{
			playerScoreLimit = 2, respawnTime = 1f, playerHealthMultiplier = 1f, friendlyFireMultiplier = 0.5f, itemDropFrequency = 15f,
		});
		PlayerController one = match.players[0], two = match.players[1];
		Kill(two, one);
		Assert.Equal(1, match.ruleset.playerStats[0].kills);
		Assert.Equal(1, match.ruleset.playerStats[1].deaths);
		Assert.True(GameBoot.RunUntil(() => two.gameObject.activeSelf && two.isActive, 60 * 8), "the dead player did not respawn");

		Kill(two, one);
		Assert.Equal(Game.GameState.GameOver, match.gameState);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(match.ruleset.resultScreen.gameObject.activeSelf);
		Assert.Equal("PLAYER 1 WINS!", PVPScreenAnnouncer.instance.announceText.text);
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

	// Job 4 (world map): the level menu builds the map from the save's seed: its rings of levels,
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

		ShowWorldMap(12345);
		map = Object.FindObjectOfType<MetamapHolo>();
		Assert.Equal(first, Describe(Session.current.save.locations[0]));
		Assert.Equal(positions, map.layers.SelectMany(l => l.levels).Select(l => l.position).ToArray());
		Assert.Equal(squads, Session.current.save.locations[0].deathsquads.Count);

		ShowWorldMap(999);
		map = Object.FindObjectOfType<MetamapHolo>();
		Assert.NotEqual(positions, map.layers.SelectMany(l => l.levels).Select(l => l.position).ToArray());
	}

	// Job 6 (camera): the camera follows the group's centre; two players walking apart are held at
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

	// Job 2 (gate generators): while its shield is up a generator takes no damage; destroying a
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

	// Job 2 (fuel station): a player in range presses the action button to start the hack; staying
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

	// Job 5 (PVP): a team deathmatch ends on its time limit; holding Continue on the results starts a
	// rematch: the match loads again and runs (time no longer stopped) from zero.
	[Fact]
	public void TeamDeathmatchEndsOnTheTimeLimitAndRematches()
	{
		PVPGame match = StartMatch(PVPGame.PVPGameMode.TeamDeathmatch, new PVPGameModifiers
		{
			timeLimit = 3f, teamScoreLimit = 5, respawnTime = 1f, playerHealthMultiplier = 1f, itemDropFrequency = 15f,
		});
		Assert.IsType<TeamDeathmatchRuleset>(match.ruleset);
		Assert.True(GameBoot.RunUntil(() => match.gameState == Game.GameState.GameOver, 60 * 4), "the time limit did not end the match");
		Assert.Equal(0f, Time.timeScale);
		Assert.True(match.ruleset.resultScreen.gameObject.activeSelf);
		Assert.Equal("TIE!", PVPScreenAnnouncer.instance.announceText.text);

		Keys.Hold("Return", 90);
		Assert.True(GameBoot.RunUntil(() => Game.Exists && Game.Instance != match && Game.isRunning, 60 * 5), "no rematch");
		PVPGame rematch = (PVPGame)Game.Instance;
		Assert.Equal(1f, Time.timeScale);
		GameBoot.Frames(30);
		Assert.InRange(rematch.elapsedTime, 0.1f, 1f);
		Assert.Equal(Game.GameState.Running, rematch.gameState);
	}

	// Job 3 (pause and quit): the pause key stops the game and shows the pause menu; QUIT and then
	// the prompt's Quit save the game and go back to the level menu. (Space submits: Return would
	// also unpause, see the report.)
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
