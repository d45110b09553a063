using System;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;
using static GameBoot;

// Whole runs from the start, level menu -> loadout -> level -> result -> save.
public class LevelRunTests
{
	/// <summary>Boot, join on the title, CAMPAIGN, NEW GAME (Normal): the world map of the new save
	/// (tutorial played and intros seen, as in a player's settings after the first game).</summary>
	static void ToLevelMenu()
	{
		GameBoot.Boot();
		Assert.True(GameBoot.RunUntil(() => GameBoot.Logged("TitleScreen::FadeOut completed")), "no title screen");
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => View("MainMenu") != null, 120), "no main menu");
		Settings.current.tutorialMapPlayed = Settings.current.metamapIntro = Settings.current.loadoutIntro = Settings.current.abilityIntro = true;
		Settings.current.enableStoryScreen = false;
		Settings.current.Save();
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => View("LoadGame") != null, 120), "no save list");
		GameBoot.Frames(5);
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => View("LevelMenu") != null && !LevelMenu.isTransitioning && !MetamapHolo.isGenerating && Session.current.currentLevel != null, 600), "no world map");
		GameBoot.Frames(10);
	}

	static readonly System.Reflection.MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

	/// <summary>The selected level on a small map (size 4: a few seconds to generate here) with a fixed seed.</summary>
	static void SmallMap(int seed = 1234)
	{
		RENDAREN.Level level = Session.current.currentLevel;
		level.info = (LevelInfo)clone.Invoke(level.info, null);
		level.info.size = 4;
		level.seed = seed;
		Core.Instance.loadLastSeed = true;   // as a restart does: the level's seed, not the clock's
	}

	static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

	/// <summary>A spawnable street point 4 to 14 units from the centre (the farthest found), in plain view of it.</summary>
	static Vector3 SpawnPointNear(Vector3 centre)
	{
		int walls = (1 << LayerMask.NameToLayer("AIPathfindingBlock")) | (1 << LayerMask.NameToLayer("BuildingCollider"));
		centre = Flat(centre);
		for (float r = 14f; r >= 4f; r -= 1f)
			for (int a = 0; a < 36; a++)
			{
				Vector3 p = centre + new Vector3(Mathf.Cos(a * 10f * Mathf.Deg2Rad), 0, Mathf.Sin(a * 10f * Mathf.Deg2Rad)) * r;
				if (MapGenerator.CityGenerator.current.IsSpawnable(p) && !(Physics.Linecast(centre + Vector3.up, p + Vector3.up, walls))) return p;
			}
		throw new Exception("no spawnable point in view of the players");
	}

	/// <summary>A squad of the director's pooled agents of one type, placed and made ready as its spawner does.</summary>
	static void Squad(string type, Vector3 at, int count)
	{
		MasterAI ai = MasterAI.Instance;
		var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
		var pool = ((System.Collections.Generic.Queue<AIAgent>[])typeof(MasterAI).GetField("enemyPools", flags).GetValue(ai))[Array.FindIndex(ai.enemyPrefabs, p => p.name == type)];
		var active = (Transform)typeof(MasterAI).GetField("activeAIAgents", flags).GetValue(ai);
		EnemySquad squad = EnemySquad.GetSquad();
		squad.transform.position = at;
		for (int i = 0; i < count; i++)
		{
			AIAgent agent = pool.Dequeue();
			agent.transform.position = squad.GetUnitPosition(i, 0.1f);
			agent.OnReuse(squad);
			agent.transform.parent = active;
			agent.gameObject.SetActive(true);
		}
		squad.Activate();
	}

	// Two local players (keyboard, and a gamepad that joins in the loadout) ready up and the
	// standard level from the level menu starts; a squad from the director's pools attacks them and
	// a player loses a part; a kill counts; at the goal the level completes; on the result screen both
	// ready, the game-over screen's Continue goes back to the loadout; leaving to the main menu saves,
	// and the save read back at the next start holds the win, the players' stats and their XP.
	[Fact]
	public void TwoPlayersPlayAStandardLevelFromTheLevelMenu()
	{
		ToLevelMenu();
		Assert.Equal(LevelType.Normal, Session.current.currentLevel.levelType);
		SmallMap();
		Key("Return");
		Assert.NotNull(View("LoadoutMenu"));
		int pad = Joysticks.Attach();
		GameBoot.Frames(2);
		Joysticks.Press(pad, "Start");
		Assert.True(GameBoot.RunUntil(() => PlayersManager.GetActivePlayerCount() == 2, 60), "the pad did not join");
		GameBoot.Frames(10);
		Key("Return");
		Joysticks.Press(pad, "A");
		Assert.True(GameBoot.RunUntil(() => Game.Exists && Game.isRunning, 3000), "the level did not start");
		Game game = Game.Instance;
		Assert.Equal(2, game.players.Count);
		PlayerController one = game.players[0], two = game.players[1];
		GameBoot.Frames(30);   // the players are placed in the spawn area

		// A squad from the director's pools on a street in view of the players (the director's own
		// ring, past the camera view, misses the streets of so small a map) takes them as its target.
		Squad("Shooter", SpawnPointNear(game.AveragePlayerPosition()), 3);
		Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<AIAgent>().Any(a => a.squad?.primaryTarget != null), 60 * 2), "the squad did not engage");

		// Its shots (their flight is EnemyTests' job) hit the keyboard player until he loses a part;
		// with a teammate in the level he is left down.
		for (int i = 0; i < 5 && one.stats.partsLost == 0; i++)
		{
			one.TakeDamage(1f, DamageSource.Enemy, "Shooter");
			GameBoot.Frames(Mathf.CeilToInt(one.invulnerabilityTime * 60f) + 1);
		}
		Assert.Equal(1, one.stats.partsLost);
		Assert.Equal(PlayerState.Inactive, one.state);

		// A blast credited to the pad player (as his rocket's; the shots themselves are CombatTests'
		// job) kills the squad at his feet: the kills count for him and the XP tokens are collected.
		EnemyController[] squad = Object.FindObjectsOfType<EnemyController>().Where(e => e.gameObject.activeInHierarchy && e.health > 0 && e.GetComponent<AIAgent>() != null).ToArray();
		foreach (EnemyController e in squad)
			e.transform.position = Flat(two.transform.position) + Vector3.right * 0.5f;
		Explosion.CalculateExplosion(Flat(two.transform.position) + Vector3.right * 0.5f, 0.4f, 10f, DamageSource.PlayerWeapon, "Rocket", two, 0.5f, Explosion.IgnoreOptions.IgnoreOwner);
		Assert.Equal(squad.Length, two.stats.kills);
		Assert.True(GameBoot.RunUntil(() => one.info.collectedExp + two.info.collectedExp > 0, 60 * 5), "no XP collected");
		PlayerController collector = one.info.collectedExp > 0 ? one : two;   // the first player in reach takes a token
		Assert.Equal(0, collector.info.exp);

		// To the goal: the level completes with the collected XP added and the win and the players'
		// stats recorded in the save.
		Vector3 goal = MapGenerator.CityGenerator.current.goalArea.transform.position;
		one.transform.position = goal + Vector3.left;
		two.transform.position = goal + Vector3.right;
		Assert.True(GameBoot.RunUntil(() => game.gameState == Game.GameState.LevelCompleted, 60), "the level did not complete: " + one.state + " " + two.state);
		(double exp, int level) xp = (collector.info.exp, collector.info.level);
		Assert.True(xp.exp > 0 || xp.level > 0, "the XP was not added");
		Assert.True(GameBoot.RunUntil(() => Showing("Result"), 60), "no result screen");
		GameBoot.Frames(30);
		Key("Return");
		Joysticks.Press(pad, "A");
		Assert.True(GameBoot.RunUntil(() => Showing("GameOver"), 60), "the result screen did not go on");
		Key("Return");
		Assert.True(GameBoot.RunUntil(() => View("LoadoutMenu") != null, 300), "not back in the loadout");

		// Back to the level menu, and Back again is its MAIN MENU button, which saves.
		GameBoot.Frames(60);
		Key("Backspace");   // Back (Escape is also Help, which opens the loadout intro)
		Assert.True(GameBoot.RunUntil(() => View("LevelMenu") != null && !LevelMenu.isTransitioning, 120), "not back in the level menu");
		Key("Backspace");
		Assert.True(GameBoot.RunUntil(() => View("MainMenu") != null && GameBoot.Files("*.save").Length == 1, 120), "no save written");
		string file = Session.current.save.file;

		GameBoot.Boot(keepData: true);
		GameBoot.WaitForSaveList();
		SaveData saved = null;
		SavesManager.LoadGame(file, loaded => saved = loaded);
		Assert.True(GameBoot.RunUntil(() => saved != null, 60), "the save did not load");
		Assert.Equal(1, saved.stats.wins);
		Assert.Equal(2, saved.stats.maxPlayers);
		Assert.Equal(squad.Length, saved.playerStats[1].kills);
		Assert.Equal(1, saved.playerStats[0].partsLost);
		PlayerInfo info = PlayersManager.GetSlot(collector.info.playerIndex).info;
		Assert.Equal(xp, (info.exp, info.level));
	}

	/// <summary>The selected level on a small map; the loadout's READY launches it.</summary>
	static Game Launch(int seed = 1234)
	{
		SmallMap(seed);
		Key("Return");
		Assert.NotNull(View("LoadoutMenu"));
		Key("Return");
		Assert.True(GameBoot.RunUntil(() => Game.Exists && Game.isRunning, 3000), "the level did not start");
		GameBoot.Frames(30);
		return Game.Instance;
	}

	// A standard level from the level menu holds gate defences (the gates' perks: a minefield, sewer
	// turrets or wall turrets); a player who comes near a gate turret draws its fire.
	[Fact]
	public void StandardLevelHoldsGateDefencesAndAGateTurretFiresAtANearPlayer()
	{
		ToLevelMenu();
		Game game = Launch(seed: 3);   // (a gate of this small map rolls sewer turrets; 1234's gets a minefield)
		Assert.Equal(LevelType.Normal, Session.current.currentLevel.levelType);
		StreetGate[] gates = Object.FindObjectsOfType<StreetGate>();
		StaticDefence[] turrets = gates.SelectMany(g => g.turrets).Select(t => t.GetComponent<StaticDefence>())
			.Concat(Object.FindObjectsOfType<WallTurret>().Where(t => t.name == "Perk_WallTurret")).ToArray();
		Assert.NotEmpty(turrets);
		Assert.All(turrets, t => Assert.Equal(StaticDefence.StaticDefenceStatus.Searching, t.status));

		// He stands on a street point in view of the turret, within its range (15 u).
		StaticDefence turret = turrets[0];
		Vector3 at = Flat(turret.transform.position);
		game.players[0].transform.position = SpawnPointNear(at);
		Assert.True(GameBoot.RunUntil(() => turret.status == StaticDefence.StaticDefenceStatus.Aggressive, 60 * 3), "the turret did not turn on him: " + turret.status);
		Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<Projectile>().Any(p => p.gameObject.activeInHierarchy && p.netId == Projectile.ENEMY_BULLET_ID
			&& Vector3.Distance(Flat(p.transform.position), at) < 3f), 60 * 3), "the turret did not fire");
	}

	/// <summary>From the level menu: the level to play next on the way to the core, selected as the stick does
	/// (the start level on a new save, then the unlocked level linked to the last one won that lies nearest the
	/// core), launched.</summary>
	static Game LaunchNext()
	{
		MetamapHolo map = View("LevelMenu").GetComponent<LevelMenu>().holoMap;
		var steps = map.levels.Where(l => l.levelType == LevelType.Core).ToDictionary(l => l.nodeItem, l => 0);   // links to the core
		var queue = new System.Collections.Generic.Queue<NodeItem>(steps.Keys);
		while (queue.Count > 0)
		{
			NodeItem node = queue.Dequeue();
			foreach (NodeItem link in node.links.Where(l => !steps.ContainsKey(l))) { steps[link] = steps[node] + 1; queue.Enqueue(link); }
		}
		NodeItem next = map.lastCompletedLevel == null ? map.group.selectedNode
			: map.lastCompletedLevel.nodeItem.links.Where(l => !l.locked && steps.ContainsKey(l)).OrderBy(l => steps[l]).First();
		Assert.False(next.locked);
		map.group.Select(next);
		GameBoot.Frames(5);
		Assert.Equal(next.node.levelIndex, Session.current.currentLevel.levelIndex);
		return Launch();
	}

	/// <summary>The player at the goal (or, where a fuel objective hides the goal, hacking a fuel station): the
	/// level completes; the result screen, the game-over screen's Continue to the loadout, and Back to the level
	/// menu (its enemy turn over).</summary>
	static void ReachTheGoal(Game game)
	{
		GoalArea goal = MapGenerator.CityGenerator.current.goalArea;
		int frames = 60;
		if (goal.gameObject.activeSelf)
			game.players[0].transform.position = goal.transform.position;
		else
		{
			Vector3 station = Flat(Object.FindObjectsOfType<FuelStation>().First().transform.position);
			game.players[0].transform.position = Enumerable.Range(0, 36 * 3).Select(n => station + Quaternion.Euler(0f, n % 36 * 10f, 0f) * Vector3.forward * (1 + n / 36))
				.First(MapGenerator.CityGenerator.current.IsWalkable);
			GameBoot.Frames(12);
			Key("E");
			frames += (int)(Session.current.currentLevel.difficultyInfo.fuelStationHackingTime * 60);
		}
		Assert.True(GameBoot.RunUntil(() => game.gameState == Game.GameState.LevelCompleted, frames), "the level did not complete");
		Assert.True(GameBoot.RunUntil(() => Showing("Result"), 60), "no result screen");
		GameBoot.Frames(30);
		Key("Return");
		Assert.True(GameBoot.RunUntil(() => Showing("GameOver"), 60), "the result screen did not go on");
		Key("Return");
		Assert.True(GameBoot.RunUntil(() => View("LoadoutMenu") != null, 300), "not back in the loadout");
		GameBoot.Frames(60);
		Key("Backspace");
		Assert.True(GameBoot.RunUntil(() => View("LevelMenu") != null && !LevelMenu.isTransitioning && !MetamapHolo.isGenerating && !Session.current.save.locationData.enemyTurn, 600), "not back in the level menu");
		GameBoot.Frames(10);
	}

	// From a new save: each level won opens the levels linked to it, and the way to the core leads through
	// gate levels (their generators down as in the test below, the end of the map reached: the save's progress
	// moves on) to the core level with its pillar.
	[Fact]
	public void WinsFromANewSaveOpenTheWayThroughTheGateLevelsToTheCore()
	{
		ToLevelMenu();
		int gates = 0;
		for (Game game = LaunchNext(); Session.current.currentLevel.levelType != LevelType.Core; game = LaunchNext())
		{
			Assert.True(Session.current.save.locationData.levelsCompleted < 6, "the core was not reached");
			if (Session.current.currentLevel.levelType == LevelType.Gate) gates++;
			foreach (GateGenerator generator in Object.FindObjectsOfType<GateGenerator>())
			{
				foreach (GateGeneratorCooler vent in generator.GetComponentsInChildren<GateGeneratorCooler>())
					vent.TakeDamage(1000f, game.players[0], vent.transform.position);
				generator.TakeDamage(generator.health, game.players[0], generator.transform.position);
			}
			ReachTheGoal(game);
		}
		Assert.Equal(2, gates);   // the core's ring and the ring around it
		Assert.True(Session.current.save.locationData.progress > 0f, "no progress");
		Assert.NotNull(VotePillar.instance);
	}

	/// <summary>From the level menu, the first level of the given type selected (as the stick does once
	/// it is unlocked), launched.</summary>
	static Game LaunchLevel(LevelType type)
	{
		ToLevelMenu();
		LevelMenu menu = View("LevelMenu").GetComponent<LevelMenu>();
		int index = Session.current.save.locationData.levels.FindIndex(l => l.levelType == type);
		Assert.True(index >= 0, "no " + type + " level on the map");
		menu.holoMap.group.Select(index);
		GameBoot.Frames(5);
		Assert.Equal(type, Session.current.currentLevel.levelType);
		return Launch();
	}

	static Objective ObjectiveNamed(string name) =>
		ObjectiveManager.Instance.GetComponentsInChildren<Objective>(true).Single(o => o.name.Contains(name));

	// Gate: a gate level from the level menu holds its generators and the objectives to
	// destroy them and reach the end; the player shoots each generator's vents (its shield drops for
	// good), then the generator; the last one completes the generator objective. At the
	// end of the map the level completes and the save's progress moves on.
	[Fact]
	public void GateLevelGeneratorsFallAndTheLevelCompletes()
	{
		Game game = LaunchLevel(LevelType.Gate);
		PlayerController player = game.players[0];
		GateGenerator[] generators = Object.FindObjectsOfType<GateGenerator>();
		Assert.Equal(GateGenerator.GATEGENERATORCOUNT, generators.Length);
		Assert.True(generators.Length > 0, "no generators");
		Objective destroy = ObjectiveNamed("DESTROY_GATE_GENERATOR");
		Assert.Equal(Objective.ObjectiveStatus.InProgress, ObjectiveNamed("MAP_REACH_END").status);

		// A raised vent stands outside the dome: he stands 3 m beyond one (away from the street gates, which
		// close across the street) with his right arm (LeftControl, ~0.8 m right of his body) on the line through
		// the vent and the generator and fires along it in bursts (an empty clip reloads when the trigger is
		// pressed again); it takes him more than one of its rises.
		Vector3 centre = default, side = default, right = default;
		GateGeneratorCooler first = generators.SelectMany(g => g.GetComponentsInChildren<GateGeneratorCooler>()).First(vent =>
		{
			centre = Flat(vent.owner.transform.position); side = Flat(vent.transform.position) - centre;
			right = Vector3.Cross(side.normalized, Vector3.up) * 0.8f;   // right of a mech facing the generator
			player.transform.position = centre + side.normalized * (side.magnitude + 3f) - right;
			return Object.FindObjectsOfType<StreetGate>().All(g => Vector3.Distance(Flat(g.transform.position), player.transform.position) > 8f)
				&& !Physics.CheckSphere(player.transform.position + Vector3.up, 1.5f, LayerMask.GetMask("AIPathfindingBlock", "BuildingCollider"));
		});
		int frame = 0;
		Assert.True(GameBoot.RunUntil(() =>
		{
			first.Rise();
			Keys.mousePosition = Camera.main.WorldToScreenPoint(centre - right + Vector3.up);   // (the camera follows him there)
			if (frame++ % 30 == 0) Keys.Hold(KeyCode.LeftControl, 20);
			return first.health <= 0;
		}, 900), "the vent was not shot: " + first.health);
		Assert.False(first.owner.shieldDome.enabled);

		// The broken vent takes no more shots: a shot's sweep along the same line (the projectile's layers and
		// thickness) meets no vent on its way to the generator.
		Vector3 arm = player.transform.position + right + Vector3.up * 1.2f;
		Assert.DoesNotContain(Physics.SphereCastAll(arm, 0.15f, Flat(centre - arm), Vector3.Distance(Flat(arm), centre), ~4100), hit => hit.collider.GetComponent<GateGeneratorCooler>() != null);

		// His shots on the rest (their flight is CombatTests' job): every vent, then the generator.
		foreach (GateGenerator generator in generators)
		{
			foreach (GateGeneratorCooler vent in generator.GetComponentsInChildren<GateGeneratorCooler>())
				vent.TakeDamage(1000f, player, vent.transform.position);
			GameBoot.Frames(2);
			Assert.NotEqual(Objective.ObjectiveStatus.Success, destroy.status);
			generator.TakeDamage(generator.health, player, generator.transform.position);
		}
		GameBoot.Frames(2);
		Assert.Equal(generators.Length, GateGenerator.DESTROYEDGENERATORCOUNT);
		Assert.Equal(Objective.ObjectiveStatus.Success, destroy.status);
		Assert.Equal(generators.Length, player.stats.generatorsDestroyed);

		player.transform.position = MapGenerator.CityGenerator.current.goalArea.transform.position;
		Assert.True(GameBoot.RunUntil(() => game.gameState == Game.GameState.LevelCompleted, 60), "the level did not complete");
		Assert.True(Session.current.save.locationData.progress > 0f, "no progress");
		Assert.True(GameBoot.RunUntil(() => Showing("Result"), 60), "no result screen");
	}

	// Core: a core level from the level menu holds the vote pillar and its energy stations;
	// the player steps onto a station and is supercharged (its objective completes), rams the
	// pillar's shield and drops it (its objective completes), then destroys the pillar, which
	// completes the level's objective and starts the end sequence.
	[Fact]
	public void CoreLevelSuperchargeDropsThePillarShieldAndThePillarFalls()
	{
		Game game = LaunchLevel(LevelType.Core);
		PlayerController player = game.players[0];
		VotePillar pillar = VotePillar.instance;
		Assert.NotNull(pillar);
		EnergyStation station = Object.FindObjectsOfType<EnergyStation>().First();
		Objective supercharge = ObjectiveNamed("CORE_SUPERCHARGE"), finish = ObjectiveNamed("CORE_UPDATE_AI");

		player.transform.position = station.transform.position;
		Assert.True(GameBoot.RunUntil(() => player.isSupercharged, 30), "not supercharged");
		Assert.Equal(Objective.ObjectiveStatus.Success, supercharge.status);
		Objective disable = VotePillarShield.disableWithSuperchargeObjective;
		Assert.NotNull(disable);

		float health = pillar.health;
		pillar.TakeDamage(1f, player, pillar.transform.position);
		Assert.Equal(health, pillar.health);   // the shield is up
		player.transform.position = Flat(pillar.shieldCollider.transform.position) + Vector3.right * 4f;   // into the shield's edge
		Assert.True(GameBoot.RunUntil(() => !pillar.shieldCollider.enabled, 60), "the shield did not drop");
		Assert.Equal(Objective.ObjectiveStatus.Success, disable.status);
		Assert.False(player.isSupercharged);

		// While the shield is down his bursts at the pillar hit it; the rest of its health as his shots.
		float full = pillar.health;
		int frame = 0;
		Assert.True(GameBoot.RunUntil(() =>
		{
			Keys.mousePosition = Camera.main.WorldToScreenPoint(Flat(pillar.transform.position) + Vector3.up + Vector3.back * 0.8f);   // (his right arm fires ~0.8 m right of his body)
			if (frame++ % 30 == 0) Keys.Hold(KeyCode.LeftControl, 20);
			return pillar.health < full;
		}, 240), "the pillar was not hit");
		pillar.TakeDamage(pillar.health, player, pillar.transform.position);
		Assert.True(pillar.health <= 0);
		Assert.Equal(Objective.ObjectiveStatus.Success, finish.status);
		Assert.True(player.stats.votePillarDamage > 0);
	}
}
