using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using gardador.Pathfinding;
using MapGenerator;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

// Enemies, the director, turrets and pathfinding (levels from CityLevel in CityTests.cs).
public class EnemyTests
{
	static Transform Pool(string name) => CityLevel.masterAI.transform.Find(name);

	/// <summary>A player the director and the enemies can see: only its place and state, no mech.</summary>
	static PlayerController Player(Vector3 at)
	{
		GameObject go = new GameObject("Player");
		go.SetActive(false);
		PlayerController player = go.AddComponent<PlayerController>();
		player.state = PlayerState.Active;
		player.backstabDamageMultiplier = 1f;
		go.transform.position = at;
		CityLevel.game.players.Add(player);
		return player;
	}

	/// <summary>Takes an agent of the given type out of the director's pool the way a spawn does.</summary>
	static AIAgent Spawn<T>(Vector3 at) where T : AIAgent
	{
		AIAgent agent = Pool("Unused AI Agents").GetComponentsInChildren<T>(true).First();
		agent.transform.position = at;
		agent.OnReuse(null);
		agent.transform.parent = Pool("Active AI Agents");
		agent.gameObject.SetActive(true);
		return agent;
	}

	static bool Wait(Func<bool> done, int frames = 600)
	{
		return GameBoot.RunUntil(() => { if (!done()) Thread.Sleep(1); return done(); }, frames);
	}

	// Damage is reported up to the health left; the kill adds the enemy's threat to the
	// director and the kill weight to the killer, and the agent goes back to its pool. A dead
	// enemy takes no more damage; reused, it has full health and its path loop runs again.
	[Fact]
	public void KillAddsThreatAndKillerScoreAndReturnsAgentToPool()
	{
		CityLevel.Boot(LevelType.Normal);
		Assert.True(CityLevel.Generate(), CityLevel.Tail());   // (pools the agents; paths for the loop below)
		CityLevel.game.gameState = Game.GameState.Running;
		PlayerController killer = Player(Vector3.zero);

		AIAgent agent = Spawn<KarhuAI>(new Vector3(5, 0, 5));
		GameBoot.Frames(1);   // it starts (and starts its path loop) before it is killed
		EnemyController enemy = agent.enemyController;
		Assert.Equal(3f, enemy.health);

		Projectile.DamageDealt hit = enemy.TakeDamage(1f, agent.transform.forward, killer);
		Assert.Equal(1f, hit.damage);
		Assert.False(hit.dead);

		float threat = CityLevel.masterAI.threat;
		hit = enemy.TakeDamage(10f, agent.transform.forward, killer);
		Assert.Equal(2f, hit.damage);
		Assert.True(hit.dead);
		Assert.Equal(threat + enemy.threatIncreaseOnDeath, CityLevel.masterAI.threat, 4);
		Assert.Equal(killer.killThreatWeight, killer.dynamicThreatValue);
		Assert.False(agent.gameObject.activeSelf);
		Assert.Same(Pool("Unused AI Agents"), agent.transform.parent);

		hit = enemy.TakeDamage(10f, agent.transform.forward, killer);
		Assert.Equal(0f, hit.damage);
		Assert.False(hit.dead);
		Assert.Equal(threat + enemy.threatIncreaseOnDeath, CityLevel.masterAI.threat, 4);

		// Reused from the pool with full health. Pooling cleared its path; with nothing else
		// asking, only its path loop (the view check every 0.1 s) requests a new one.
		agent.OnReuse(null);
		Assert.Equal(3f, enemy.health);
		PathRequest request = agent.GetComponent<PathfindingAgent>().pathRequest;
		Assert.False(request.hasPath);
		agent.gameObject.SetActive(true);
		Assert.True(Wait(() => request.hasPath, 30), "no path loop after reuse");
	}

	// The waypoint graph links only points that see each other, a long request is routed
	// along waypoints, a short one is answered at once with a straight path; an agent keeps its
	// destination when it replans.
	[Fact]
	public void PathRequestsFollowTheWaypointGraph()
	{
		CityLevel.Boot(LevelType.Normal);
		Assert.True(CityLevel.Generate(), CityLevel.Tail());
		CityGenerator gen = CityLevel.generator;
		int blocks = PathfindingService.instance.blockMask;

		List<PathfindingService.PathfindingWaypointNode> nodes = gen.activeCells.SelectMany(c => c.waypoints).ToList();
		Assert.All(nodes.SelectMany(a => a.connections.Select(b => (a, b))), link =>
		{
			Vector3 d = link.b.worldPosition - link.a.worldPosition;
			Assert.False(Physics.Raycast(link.a.worldPosition, d, d.magnitude, blocks));
			Assert.Contains(link.a, link.b.connections);
		});

		// Targets that can't be seen in a straight line (a building in between) are queued for the
		// worker thread, which routes them along the waypoints (slip: its search stepped only among
		// the current node's links and gave up at the first dead end). Start and targets are
		// waypoints: the start is the one that reaches the most others, the targets are those it
		// reaches in the most links.
		Dictionary<PathfindingService.PathfindingWaypointNode, int> Hops(PathfindingService.PathfindingWaypointNode start)
		{
			var hops = new Dictionary<PathfindingService.PathfindingWaypointNode, int> { { start, 0 } };
			var open = new Queue<PathfindingService.PathfindingWaypointNode>(new[] { start });
			while (open.Count > 0)
			{
				var n = open.Dequeue();
				foreach (var c in n.connections)
					if (!hops.ContainsKey(c)) { hops[c] = hops[n] + 1; open.Enqueue(c); }
			}
			return hops;
		}
		var reach = nodes.Where(n => n.connections.Count > 0).Select(n => (n, hops: Hops(n))).OrderByDescending(r => r.hops.Count).First();
		Vector3 from = reach.n.worldPosition;
		bool Hidden(Vector3 t) => Vector3.Distance(from, t) >= 4 && Physics.Raycast(new Vector3(from.x, 0.2f, from.z), new Vector3(t.x - from.x, 0, t.z - from.z), Vector3.Distance(new Vector3(from.x, 0, from.z), new Vector3(t.x, 0, t.z)), blocks);
		List<Vector3> targets = reach.hops.Where(h => h.Value >= 3).OrderByDescending(h => h.Value).Select(h => h.Key.worldPosition)
			.Where(Hidden)
			.Take(3).ToList();
		Assert.NotEmpty(targets);
		foreach (Vector3 to in targets)
		{
			PathRequest request = new PathRequest(new GameObject("Requester"));
			request.Validate();
			PathfindingService.RequestPath(from, to, request);
			Assert.Equal(PathRequest.PathRequestStatus.Queued, request.status);
			Assert.True(Wait(() => !request.isInPipeline, 300), CityLevel.Tail());
			Assert.Equal(PathRequest.PathRequestStatus.Success, request.status);
			Assert.True(request.UpdatePath());
			Assert.False(request.isStraightPath);
			List<Vector3> points = request.path.wayPoints;
			Assert.True(points.Count > 2);
			Assert.Equal(new Vector3(to.x, 0, to.z), points.Last());
		}

		PathRequest near = new PathRequest(new GameObject("Near"));
		near.Validate();
		PathfindingService.RequestPath(from, from + new Vector3(2, 0, 0), near);
		Assert.Equal(PathRequest.PathRequestStatus.Success, near.status);
		Assert.True(near.isStraightPath);
		Assert.Equal(new Vector3(from.x + 2, 0, from.z), near.path.wayPoints.Last());

		// An agent asked once keeps its destination when it replans: its view check (every 0.1 s;
		// the enemies' view reaches 2 u, so a waypoint farther off counts as hidden) asks again for
		// the request's destination, not for the waypoint ahead. The goal is the nearest of the
		// hidden ones.
		Vector3 goal = reach.hops.Where(h => h.Value >= 3).OrderBy(h => h.Value).Select(h => h.Key.worldPosition).First(Hidden);
		goal.y = 0;
		GameObject walker = new GameObject("Walker");
		walker.transform.position = from;
		PathfindingAgent agent = walker.AddComponent<PathfindingAgent>();
		agent.detectionRadius = 2f;
		agent.movementSpeed = 5f;
		GameBoot.Frames(1);
		agent.RequestPath(goal);
		bool Routed() => agent.pathRequest.status == PathRequest.PathRequestStatus.Success && agent.pathRequest.path.wayPoints.Count > 0;
		Assert.True(Wait(Routed));
		Path first = agent.pathRequest.path;
		Assert.Equal(goal, first.wayPoints.Last());
		Assert.True(Wait(() => Routed() && agent.pathRequest.path != first), "no replan");
		Assert.Equal(goal, agent.pathRequest.path.wayPoints.Last());
		Object.Destroy(walker);

		// A request still queued when the next map's generation starts (Cleanup clears
		// CityGenerator.current) fails on the worker thread instead of ending it and the process.
		Time.timeScale = 0f;
		GameBoot.Frames(1);   // the worker pauses with the game
		System.Threading.Thread.Sleep(200);   // a worker that passed its pause check before the frame comes round and sees it
		PathRequest stale = new PathRequest(new GameObject("Stale"));
		stale.Validate();
		PathfindingService.RequestPath(from, targets[0], stale);
		gen.Cleanup();
		gen.gameObject.SetActive(false);   // no new map yet
		Time.timeScale = 1f;
		Assert.True(Wait(() => !stale.isInPipeline, 300));
		Assert.Equal(PathRequest.PathRequestStatus.Failed, stale.status);
	}

	// A world-map death squad steps one level toward the selected level once every
	// deathsquadMoveInterval + 1 level completions, and only into Normal levels.
	[Fact]
	public void WorldMapDeathSquadStepsTowardSelectedLevel()
	{
		GameBoot.Boot();
		Session.current.save = new SaveData();
		Session.current.save.locations.Add(new SaveLocationData());
		GameObject holoObj = new GameObject("Holomap");
		holoObj.SetActive(false);
		MetamapHolo holo = holoObj.AddComponent<MetamapHolo>();
		holo.group = holoObj.AddComponent<NodeGroup>();
		LevelType[] types = { LevelType.Normal, LevelType.Normal, LevelType.Normal, LevelType.Gate };
		NodeItem previous = null;
		for (int i = 0; i < types.Length; i++)
		{
			Session.current.save.locations[0].levels.Add(new SaveLevel { levelType = types[i] });
			GameObject n = new GameObject("Level " + i);
			n.SetActive(false);
			Metamap.LevelNode level = n.AddComponent<Metamap.LevelNode>();
			level.levelIndex = i;
			level.worldPosition = new Vector3(i * 10, 0, 0);
			NodeItem item = n.AddComponent<NodeItem>();
			if (previous != null) { item.links.Add(previous); previous.links.Add(item); }
			previous = item;
			holo.group.nodes.Add(item);
			holo.levels.Add(level);
		}
		holo.group.selectedIndex = 3;

		Metamap.Deathsquad squad = new GameObject("Deathsquad").AddComponent<Metamap.Deathsquad>();
		squad.holoMap = holo;
		squad.saveDeathsquad = new SaveDeathsquad { levelIndex = 0 };
		holo.deathsquads.Add(squad);
		int interval = ChapterDatabase.GetMetamapDifficultyData(Session.current.save).deathsquadMoveInterval;

		List<int> steps = new List<int>();
		for (int i = 0; i < 3 * (interval + 1); i++)
		{
			squad.MoveToNextLevel();
			steps.Add(squad.levelIndex);
		}
		List<int> expected = new List<int>();
		for (int i = 0; i < 3 * (interval + 1); i++)
			expected.Add(Math.Min(2, (i + 1) / (interval + 1)));
		Assert.Equal(expected, steps);
		Assert.Equal(holo.levels[2].worldPosition, squad.transform.position);
	}

	/// <summary>A generated level with the game started and one player standing in the spawn area.</summary>
	static PlayerController RunningLevel(LevelType type = LevelType.Normal, int deathsquadIndex = -1, Action<LevelDifficultyInfo> difficulty = null, Action before = null)
	{
		CityLevel.Boot(type, deathsquadIndex: deathsquadIndex);
		difficulty?.Invoke(Session.current.currentLevel.difficultyInfo);
		before?.Invoke();
		Assert.True(CityLevel.Generate(), CityLevel.Tail());
		CityLevel.game.StartGame();
		return Player(CityLevel.generator.spawnArea.transform.position);
	}

	/// <summary>The camera rig with the game scene's view (20 degrees), whose extent sets the director's spawn rings.</summary>
	static CameraController GameView()
	{
		CameraController view = Singleton<CameraController>.Instance;
		view.fieldOfView = 20;
		view.UpdateTransformPosition();
		view.ResetPosition();
		return view;
	}

	// The director pools the locale's enemies at level start; threat grows to its peak,
	// fades to nothing and grows again.
	[Fact]
	public void DirectorPoolsEnemiesAndRunsThreatCycle()
	{
		PlayerController player = RunningLevel(difficulty: d => { d.spawnRate = 1000; d.minibossFrequency = 0; d.domeChance = 0; d.artilleryAmount = 0; });
		MasterAI ai = CityLevel.masterAI;
		// Spawns are aimed around where the players head; on the first frame that is still the
		// spawn (slip: the movement estimate started from the origin and threw the aim far off).
		GameBoot.Frames(1);
		Vector3 aim = (Vector3)typeof(MasterAI).GetField("preferredSpawnPosition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ai);
		Assert.True(Vector3.Distance(aim, player.transform.position) < 5, "aim " + aim + " player " + player.transform.position);
		string[] pooled = Pool("Unused AI Agents").GetComponentsInChildren<AIAgent>(true).Select(a => a.name.Replace("(Clone)", "")).Distinct().ToArray();
		Assert.Subset(new HashSet<string>(pooled), new HashSet<string> { "Shooter", "Nombot", "RiotShield", "Grenadier" });
		ai.levelMaxThreat = 2;
		ai.levelThreatIncreaseRate = 4;
		ai.levelMaxThreatTime = 0.5f;
		ai.levelThreatDissipationRate = 4;

		Assert.True(Wait(() => ai.threat >= 2, 120), "threat " + ai.threat);
		Assert.True(Wait(() => ai.threat == 0, 240), "threat " + ai.threat);
		Assert.True(Wait(() => ai.threat > 0, 240), "threat " + ai.threat);
	}

	// While the threat grows the director sends squads from points on spawnable ground on
	// the ring just outside the camera view (the game scene's camera: 20 degree view, 82 back,
	// ring ~33 u), away from the players, every unit out of sight.
	[Fact]
	public void DirectorSpawnsSquadsAtSpawnablePointsAwayFromPlayers()
	{
		PlayerController player = RunningLevel(difficulty: d => { d.spawnRate = 1000; d.minibossFrequency = 0; d.domeChance = 0; d.artilleryAmount = 0; });
		CameraController view = GameView();
		GameBoot.Frames(1);
		MasterAI ai = CityLevel.masterAI;
		Assert.Equal(0, ai.activeEnemyCount);
		Session.current.currentLevel.difficultyInfo.spawnRate = 0.2f;
		Assert.True(Wait(() => ai.activeEnemyCount > 0, 600), "no squad; " + CityLevel.Tail());
		EnemySquad squad = Pool("Active AI Agents").GetChild(0).GetComponent<AIAgent>().squad;
		Assert.True(CityLevel.generator.IsSpawnable(squad.transform.position));
		Assert.True(Vector3.Distance(squad.transform.position, player.transform.position) > ai.enemySpawnProtectionThreshold * 0.95f);
		Assert.All(squad.members, m => Assert.False(view.IsVisible(m.transform.position)));
	}

	// At the peak a turret that would take long to aggro turns aggressive at once, the
	// artillery is called in (the grenadier looks for a place off screen) and the director sends
	// its miniboss (SpawnMiniboss: open spawnable ground 12-16 u from where the players head). It
	// arrives through the pooled teleport spawner: hidden, shown with its job after the effect, the
	// spawner pooled after its lifetime. The artillery grenadier, placed three camera extents off
	// (~90 u in the game's view), calls its strike on the player from there (slip: its data had a
	// grenadier's gun range, 6 u, and it seldom got that close across the gated streets).
	[Fact]
	public void ThreatPeakTurnsTurretsAggressiveCallsArtilleryAndTeleportsMiniboss()
	{
		SewerTurret turret = null;
		PlayerController player = RunningLevel(difficulty: d => { d.spawnRate = 1000; d.domeChance = 0; d.minibossFrequency = 1; d.minibossMaxThreat = 5; }, before: () =>
		{
			turret = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Turrets/SewerTurret")).GetComponent<SewerTurret>();
			turret.status = StaticDefence.StaticDefenceStatus.Searching;
			turret.attackThreshold = 1000;
			foreach (AIAgent miniboss in Singleton<Core>.Instance.locationDatabase.CurrentLocation().minibosses)
				miniboss.GetComponent<Miniboss>().domePrefab = null;   // (its dome over the player can cover the spot checked below)
		});
		GameView();
		turret.transform.position = player.transform.position + new Vector3(3, 0, 0);
		GameBoot.Frames(60);
		Assert.Equal(StaticDefence.StaticDefenceStatus.Searching, turret.status);
		Assert.False(GameBoot.Logged("Searching for suitable spawn point for artillery grenadier"));
		Assert.Empty(Object.FindObjectsOfType<TeleportSpawner>());

		CityLevel.masterAI.MaximizeThreat();
		TeleportSpawner spawner = null;
		Assert.True(Wait(() => (spawner = Object.FindObjectsOfType<TeleportSpawner>().FirstOrDefault()) != null, 100), "no place for the miniboss; " + CityLevel.Tail());
		AIAgent boss = spawner.spawnObjects.Single();
		Assert.NotNull(boss.GetComponent<Miniboss>());
		Assert.False(boss.gameObject.activeSelf);
		Assert.InRange(Vector3.Distance(boss.transform.position, player.transform.position), 12f - 5f, 16f + 5f);
		Assert.True(CityLevel.generator.IsSpawnable(boss.transform.position));
		Assert.True(Wait(() => turret.status == StaticDefence.StaticDefenceStatus.Aggressive, 120), "turret " + turret.status);
		Assert.True(GameBoot.Logged("Searching for suitable spawn point for artillery grenadier"));

		Vector3 at = boss.transform.position;
		Assert.True(Wait(() => boss.gameObject.activeSelf, 120), "the miniboss was not shown");
		Assert.Equal(at, boss.transform.position);
		Assert.True(boss.HasActiveJob(typeof(GrenadierMinibossAI)) || boss.HasActiveJob(typeof(ShotgunnerMinibossAI)), boss.name);
		Assert.Empty(spawner.spawnObjects);
		Object.Destroy(boss.gameObject);   // its fight is another test's (EnemyKindsAttackAndHurtThePlayer)
		Assert.True(Wait(() => !spawner.gameObject.activeSelf, 60 * 4), "the spawner stayed");

		ArtilleryStrike strike = null;
		Assert.True(Wait(() => (strike = Object.FindObjectOfType<ArtilleryStrike>()) != null, 300), "no strike; " + CityLevel.Tail());
		Assert.True(GameBoot.Logged("Artillery grenadier calls Artillery"));
		Assert.InRange(Vector3.Distance(new Vector3(strike.transform.position.x, 0, strike.transform.position.z), player.transform.position), 0f, 2f);
	}

	// A sewer turret aggroes on a player in range, fires at it, and when destroyed leaves
	// a wreck in its place.
	[Fact]
	public void SewerTurretAggroesFiresAndBecomesWreck()
	{
		CityLevel.Boot(LevelType.Normal);
		CityLevel.game.gameState = Game.GameState.Running;
		SewerTurret turret = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Turrets/SewerTurret")).GetComponent<SewerTurret>();
		turret.status = StaticDefence.StaticDefenceStatus.Searching;
		PlayerController player = Player(new Vector3(40, 0, 0));
		GameBoot.Frames(90);
		Assert.Equal(StaticDefence.StaticDefenceStatus.Searching, turret.status);

		player.transform.position = new Vector3(5, 0, 0);
		Assert.True(Wait(() => turret.status == StaticDefence.StaticDefenceStatus.Aggressive, 180), "turret " + turret.status);
		Assert.True(Wait(() => Object.FindObjectsOfType<Projectile>().Any(p => p.gameObject.activeInHierarchy && p.netId == -128), 400), CityLevel.Tail());
		// Its bullets live as long as they take to fly the turret's range (slip: speed/range).
		Projectile shot = Object.FindObjectsOfType<Projectile>().First(p => p.gameObject.activeInHierarchy && p.netId == -128);
		Assert.Equal(shot.lifetime / (turret.projectileRange / (shot.baseSpeed * turret.projectileSpeed)), shot.lifeScale, 4);

		Vector3 at = turret.transform.position;
		turret.ReceiveDamage(turret.health);
		Assert.Equal(StaticDefence.StaticDefenceStatus.Destroyed, turret.status);
		GameBoot.Frames(1);
		Assert.False(turret);
		Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Wreck") && t.gameObject.activeInHierarchy && t.position == at);
	}

	// On a death-squad level the arena trigger starts the event when every player is in
	// it; the survive countdown runs out and the level completes.
	[Fact]
	public void DeathSquadArenaTriggerStartsSurvivalAndCountdownCompletes()
	{
		PlayerController player = RunningLevel(deathsquadIndex: 0, difficulty: d => { d.deathsquadEncounterTime = 1; d.levelMaxThreat = 1000; });
		DeathSquadArenaTrigger trigger = new GameObject("Arena").AddComponent<DeathSquadArenaTrigger>();
		trigger.radius = 5;
		trigger.transform.position = player.transform.position + new Vector3(1, 0, 0);
		GameBoot.Frames(1);
		Assert.True(trigger.isTriggered);
		Assert.True(CityLevel.masterAI.deathSquadActive);
		Assert.Equal(Objective.ObjectiveStatus.Success, MasterAI.deathSquadIncomingObjective.status);
		Assert.Contains(Object.FindObjectsOfType<Objective>(), o => o.data.id == "SURVIVE_DEATHSQUAD");

		Assert.True(Wait(() => GameBoot.Logged("Death squad event completed!"), 200), CityLevel.Tail());
		Assert.True(CityLevel.masterAI.deathSquadCompleted);
		Assert.False(CityLevel.masterAI.deathSquadActive);
		// A second later Game.LevelCompleted runs; it books the players' parts and experience,
		// which these bare test players don't have, so the test stops here.
	}

	// A squad that sees a player takes it as its target and splits (the attacks and hits:
	// EnemyKindsAttackAndHurtThePlayer).
	[Fact]
	public void SquadSeeingPlayerEngagesAndSplits()
	{
		RunningLevel(difficulty: d => { d.spawnRate = 1000; });
		CityGenerator gen = CityLevel.generator;
		int blocks = PathfindingService.instance.blockMask;
		// Two walkable points 6 to 14 units apart in plain view: the player at one, the squad at the other.
		List<Vector3> points = gen.activeCells.SelectMany(c => c.waypoints).Select(w => w.worldPosition).Where(gen.IsWalkable).ToList();
		var link = points.SelectMany(a => points.Select(b => (a, b)))
			.First(l => Vector3.Distance(l.a, l.b) > 6 && Vector3.Distance(l.a, l.b) < 14 && !Physics.Linecast(l.a + Vector3.up, l.b + Vector3.up, blocks));
		PlayerController player = CityLevel.game.players[0];
		player.transform.position = new Vector3(link.a.x, 0, link.a.z);

		EnemySquad squad = EnemySquad.GetSquad();
		squad.transform.position = new Vector3(link.b.x, 0, link.b.z);
		for (int i = 0; i < 4; i++)
		{
			AIAgent agent = Pool("Unused AI Agents").GetComponentsInChildren<KarhuAI>(true).First();
			agent.transform.position = squad.GetUnitPosition(i, 0.1f);
			agent.OnReuse(squad);
			agent.transform.parent = Pool("Active AI Agents");
			agent.gameObject.SetActive(true);
		}
		squad.Activate();

		Assert.True(Wait(() => squad.primaryTarget == player || EnemySquadsTargeting(player), 120), CityLevel.Tail());
		// The squad (one type) splits in two on engaging: one unit leaves, three stay.
		Assert.Equal(3, squad.members.Count);
		Assert.Contains(Object.FindObjectsOfType<EnemySquad>(), s => s != squad && s.members.Count == 1);
	}

	/// <summary>A campaign level as the loading screen starts it (see FlowTests): generated, with the
	/// keyboard player's mech at the spawn; no squads come by themselves and the level's turrets are
	/// switched off, so every hit on the player is from the enemies a test places.</summary>
	static PlayerController LiveLevel()
	{
		PlayerLevel.Join();
		Resources.Load<GameObject>("Props/WindowBox").GetComponent<LevelProp>().ignorePathfinding = true;
		SaveData save = Session.current.save = SavesManager.CreateNewSave(0, false);
		save.locations[0].levels.Add(new SaveLevel { levelType = LevelType.Normal });
		LevelInfo info = ChapterDatabase.GetLayoutData(save).chapters[0].levels[0];
		info.size = 2;
		Session.current.currentLevel = new RENDAREN.Level { seed = 1234, info = info, locationID = 0, levelIndex = 0, deathsquadIndex = -1 };
		Session.current.currentLevel.difficultyInfo = ChapterDatabase.GetLevelDifficultyInfo(LevelType.Normal);
		Session.current.currentLevel.difficultyInfo.spawnRate = 1000;
		Core.Instance.loadLastSeed = true;
		LoadingScreen.sceneToLoad = "game";
		UnityEngine.SceneManagement.SceneManager.LoadScene("loading");
		Assert.True(GameBoot.RunUntil(() => Game.Exists && Game.isRunning, 60 * 30), "the level did not start");
		foreach (StaticDefence turret in Object.FindObjectsOfType<StaticDefence>())
			turret.gameObject.SetActive(false);
		return Game.Instance.players[0];
	}

	/// <summary>A direction in which the street stays walkable and in sight for 4 u from the point.</summary>
	static Vector3 OpenDirection(Vector3 at)
	{
		int blocks = PathfindingService.instance.blockMask;
		return Enumerable.Range(0, 16).Select(k => Quaternion.Euler(0, k * 22.5f, 0) * Vector3.forward)
			.First(d => CityGenerator.current.IsWalkable(at + d * 4) && !Physics.Linecast(at + Vector3.up * 0.5f, at + d * 4 + Vector3.up * 0.5f, blocks));
	}

	// Each kind of enemy, spotting the player from a few steps away, attacks with its own
	// weapon and the player's mech takes damage: the shooter's and grenadier's bullets, the riot
	// shield's delayed melee hit, the bosses' pellets and grenades, the in-range GunAttack and
	// MeleeAttack jobs of units roaming without a squad, and last the nombot's blast (it can end
	// the mech). Data slips: the enemy bullet's baseSpeed 15 times each shooter's projectileSpeed
	// 15 made 225 u/s shots whose hit ray, cast from a step (4.5 u) behind, struck the wall behind
	// the shooter; the bosses' spread 20/30 is added to the aim as a sideways offset (0.15/0.35
	// meant), so their shots flew off at up to 87 degrees.
	[Fact]
	public void EnemyKindsAttackAndHurtThePlayer()
	{
		PlayerController player = LiveLevel();
		Vector3 at = player.transform.position;
		Vector3 dir = OpenDirection(at);
		Transform pool = MasterAI.Instance.transform.Find("Unused AI Agents");
		Transform active = MasterAI.Instance.transform.Find("Active AI Agents");

		AIAgent Place(Type kind, float distance, EnemySquad squad = null)
		{
			// Minibosses are not pooled: made from their prefab and hidden as SpawnMiniboss does.
			AIAgent agent = (AIAgent)pool.GetComponentsInChildren(kind, true).FirstOrDefault();
			if (!agent)
			{
				agent = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Enemies/" + kind.Name)).GetComponent<AIAgent>();
				agent.gameObject.SetActive(false);
			}
			agent.transform.position = at + dir * distance;
			agent.transform.rotation = Quaternion.LookRotation(-dir);
			if (squad) squad.transform.position = agent.transform.position;
			agent.OnReuse(squad);
			agent.transform.parent = active;
			agent.gameObject.SetActive(true);
			return agent;
		}
		void HurtsPlayer(AIAgent agent, Type job)
		{
			player.health = player.maxHealth;
			float taken = player.stats.damageTaken;
			Assert.True(GameBoot.RunUntil(() => player.stats.damageTaken > taken, 300), agent.name + " did not hurt the player; at " + Vector3.Distance(agent.transform.position, player.transform.position) + " " + string.Join(",", agent.activeJobs.Select(j => j.GetType().Name + ":" + j.status + ":" + j.debugStatus)) + " dome " + MasterAI.Instance.currentMinibossDome + " hp " + player.health + " active " + player.isActive + "\n" + string.Join("\n", GameBoot.Log.TakeLast(8)));
			if (job != null)
				Assert.True(agent.HasActiveJob(job), agent.name + ": " + string.Join(",", agent.activeJobs.Select(j => j.GetType().Name)));
			if (agent.GetComponent<Miniboss>()) Object.Destroy(agent.gameObject);
			else MasterAI.Instance.PoolAIAgent(agent);
			GameBoot.Frames(1);
		}

		// Squads of one, as the director spawns them: the unit spots the player and takes its attack job.
		foreach ((Type kind, Type job, float distance) in new[] { (typeof(KarhuAI), typeof(RangedAI), 4f), (typeof(GrenadierAI), typeof(RangedAI), 4f), (typeof(RiotShieldAI), typeof(MeleeAI), 1.5f) })
		{
			EnemySquad squad = EnemySquad.GetSquad();
			AIAgent agent = Place(kind, distance, squad);
			squad.Activate();
			HurtsPlayer(agent, job);
		}
		// Minibosses come alone (as the teleport spawner shows them) and run their own jobs.
		HurtsPlayer(Place(typeof(MinibossShotgunner), 4), typeof(ShotgunnerMinibossAI));
		HurtsPlayer(Place(typeof(MinibossGrenadier), 4), typeof(GrenadierMinibossAI));
		// Without a squad to alert, UnitBaseBehavior adds a GunAttack each tick the player is in reach.
		AIAgent shooter = Place(typeof(KarhuAI), 4);
		shooter.AssignJob(new UnitBaseBehavior());
		shooter.AddJob(new MovementSteering());
		HurtsPlayer(shooter, null);
		AIAgent shield = Place(typeof(RiotShieldAI), 1.5f);
		shield.AssignJob(new MeleeAttack { attackTarget = player.transform });
		HurtsPlayer(shield, null);

		EnemySquad nombots = EnemySquad.GetSquad();
		AIAgent nombot = Place(typeof(NombotAI), 4, nombots);
		nombots.Activate();
		HurtsPlayer(nombot, null);   // gone in its blast
	}

	// The minibosses' own moves, each boss alone by the player as the teleport spawner shows it:
	// the grenadier, attacking, backs off from a target that comes within half its engage radius
	// to a new point 0.8 of that radius from where the target now is (slip: it reused the attack
	// point picked around the target's old place); the shotgunner, resting after its volley, heals
	// at its evade point until it is healed (slip: it picked a new point and stopped healing on
	// arrival).
	[Fact]
	public void MinibossesRetreatFromTheTargetAndHealAtTheirEvadePoint()
	{
		PlayerController player = LiveLevel();
		Vector3 at = player.transform.position;
		Vector3 dir = OpenDirection(at);
		T Boss<T>(Vector3 facing) where T : AIAgent
		{
			T boss = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Enemies/" + typeof(T).Name)).GetComponent<T>();
			boss.gameObject.SetActive(false);
			boss.transform.position = at + dir * 4;
			boss.transform.rotation = Quaternion.LookRotation(facing);
			boss.OnReuse(null);
			boss.transform.parent = MasterAI.Instance.transform.Find("Active AI Agents");
			boss.gameObject.SetActive(true);
			return boss;
		}
		Vector3 End(AIAgent boss) => boss.GetComponent<PathfindingAgent>().pathRequest.path?.wayPoints.LastOrDefault() ?? Vector3.zero;

		// The grenadier turns its back to the player, so its attack runs on while it turns round;
		// then the player steps up behind it.
		MinibossGrenadier grenadier = Boss<MinibossGrenadier>(dir);
		gardador.AI.AIJob attack = grenadier.activeJobs.First();
		Assert.True(GameBoot.RunUntil(() => attack.debugStatus == "Attacking", 300), "no attack: " + attack.debugStatus);
		Vector3 stale = End(grenadier);
		Vector3 target = grenadier.transform.position + dir * 2;
		player.transform.position = target;
		float back = 0.8f * grenadier.engageRadius;
		Assert.True(GameBoot.RunUntil(() => End(grenadier) != stale && Mathf.Abs(Vector3.Distance(End(grenadier), target) - back) < 0.01f, 30), "retreats to " + End(grenadier) + " (the old point " + stale + "), " + Vector3.Distance(End(grenadier), target) + " from the player");
		Object.Destroy(grenadier.gameObject);
		player.transform.position = at;
		GameBoot.Frames(1);

		// The shotgunner, hurt, fires one volley, then rests (its reload held off) at an evade point.
		MinibossShotgunner gunner = Boss<MinibossShotgunner>(-dir);
		Miniboss miniboss = gunner.GetComponent<Miniboss>();
		int stops = 0;
		miniboss.OnHealingEnd += () => stops++;
		gunner.enemyController.TakeDamage(5, -dir, player);
		gunner.currentAmmo = 1;
		Assert.True(GameBoot.RunUntil(() => gunner.currentAmmo == -1, 300), "no volley");
		gunner.reloadTime = 1000;
		Assert.True(GameBoot.RunUntil(() => miniboss.healingObject.activeSelf, 300), "no healing; " + gunner.activeJobs.First().debugStatus);
		Vector3 spot = gunner.transform.position;
		GameBoot.Frames(120);
		Assert.True(miniboss.healingObject.activeSelf, "stopped healing");
		Assert.Equal(0, stops);
		Assert.True(Vector3.Distance(spot, gunner.transform.position) < 0.5f, "walked off");
	}

	static bool EnemySquadsTargeting(PlayerController player) =>
		Object.FindObjectsOfType<EnemySquad>().Any(s => s.primaryTarget == player);

	// Slip: the search takes the best open node anywhere, so a dead end near the target
	// does not end it (it stepped only among the current node's links and gave up there). A small
	// graph off the streets: from S the dead end D looks best, the way round goes through A.
	[Fact]
	public void PathSearchBacksOutOfADeadEnd()
	{
		CityLevel.Boot(LevelType.Normal);
		Assert.True(CityLevel.Generate(), CityLevel.Tail());
		CityGenerator gen = CityLevel.generator;
		Vector3 s = Enumerable.Range(0, 12 * 12).Select(i => new Vector3(12 * (i % 12), 0, 12 * (i / 12)))
			.First(p => Enumerable.Range(0, 3).All(k => gen.GetCellAt(p + new Vector3(12 * k, 0, 0)) is CityGenerator.Cell c && !c.isActive && c.waypoints.Count == 0));
		PathfindingService.PathfindingWaypointNode Node(Vector3 at)
		{
			var n = new PathfindingService.PathfindingWaypointNode { worldPosition = at, rootCell = gen.GetCellAt(at) };
			n.rootCell.AddWaypointNode(n);
			return n;
		}
		var S = Node(s);
		var D = Node(s + new Vector3(6, 0, 0));
		var A = Node(s + new Vector3(5, 0, 6));
		var T = Node(s + new Vector3(24, 0, 0));
		PathfindingService.PathfindingWaypointNode.Connect(S, D);
		PathfindingService.PathfindingWaypointNode.Connect(S, A);
		PathfindingService.PathfindingWaypointNode.Connect(A, T);
		// A wall between S and T, so the request is not answered with a straight path.
		GameObject wall = new GameObject("Wall");
		wall.layer = LayerMask.NameToLayer("BuildingCollider");
		wall.transform.position = s + new Vector3(14, 0, 0);
		wall.AddComponent<BoxCollider>().size = new Vector3(1, 4, 1);

		PathRequest request = new PathRequest(new GameObject("Requester"));
		request.Validate();
		PathfindingService.RequestPath(S.worldPosition, T.worldPosition, request);
		Assert.Equal(PathRequest.PathRequestStatus.Queued, request.status);
		Assert.True(Wait(() => !request.isInPipeline, 300), CityLevel.Tail());
		Assert.Equal(PathRequest.PathRequestStatus.Success, request.status);
		Assert.True(request.UpdatePath());
		Assert.Contains(A.worldPosition, request.path.wayPoints);
		Assert.DoesNotContain(D.worldPosition, request.path.wayPoints);
	}
}
