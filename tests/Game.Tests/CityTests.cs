using System;
using System.Collections.Generic;
using System.Linq;
using gardador.Pathfinding;
using MapGenerator;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// A level as the game scene holds it: Core booted as the start does, a save with one level of the
/// asked type, and the game scene's generator, director, minimap, objective manager and game
/// object, built here from the data assets. Generate() runs frames until CityGenerator reports
/// success. The maps are small (size 2, 16x16 cells) so a generation stays within a few seconds.
/// </summary>
public static class CityLevel
{
	public static CityGenerator generator;
	public static MasterAI masterAI;
	public static Game game;

	public static void Boot(LevelType type, int seed = 1234, int deathsquadIndex = -1, bool tutorial = false,
		LevelInfo.MapPreferredDirection direction = LevelInfo.MapPreferredDirection.LeftToRight, params LevelObjectiveType[] objectives)
	{
		GameBoot.Boot();
		// The window boxes on every building storey each add four waypoints to the graph
		// (WindowProp is a LevelProp; the data leaves ignorePathfinding off, as their corners in
		// front of the facades are waypoints that street points see, which IsSpawnable needs),
		// which makes the waypoint linking take close to a minute here.
		Resources.Load<GameObject>("Props/WindowBox").GetComponent<LevelProp>().ignorePathfinding = true;

		Session.current.save = new SaveData();
		Session.current.save.locations.Add(new SaveLocationData());
		SaveLevel level = new SaveLevel { levelType = type };
		foreach (LevelObjectiveType o in objectives)
			level.objectives.Add(new LevelObjective { type = o });
		Session.current.save.locations[0].levels.Add(level);
		LevelInfo info = new LevelInfo { size = 2, spacing = 3, seed = seed, startBiomeID = 0, middleBiomeID = 0, endBiomeID = 0, maxPropsPerNode = 2, branchCount = 2, preferredDirection = direction };
		Session.current.currentLevel = new RENDAREN.Level
		{
			seed = seed,
			info = info,
			difficultyInfo = new LevelDifficultyInfo { levelType = type },
			locationID = 0,
			levelIndex = 0,
			deathsquadIndex = deathsquadIndex,
			isTutorial = tutorial,
		};

		GameObject gameObj = new GameObject("Game");
		game = gameObj.AddComponent<Game>();
		game.otherObjects = new GameObject("Other objects").transform;
		game.playerObjects = new GameObject("Players").transform;
		game.pooledObjects = new GameObject("Pooled").transform;
		Runtime.Fill(gameObj);

		Object.Instantiate(Resources.Load<GameObject>("Prefabs/Managers/ObjectiveManager"));

		GameObject ai = new GameObject("MasterAI");
		ai.SetActive(false);
		masterAI = ai.AddComponent<MasterAI>();
		masterAI.artilleryGrenadierPrefab = Resources.Load<GameObject>("Prefabs/Enemies/ArtilleryGrenadier").GetComponent<AIAgent>();
		masterAI.spearGrenadierPrefab = Resources.Load<GameObject>("Prefabs/Enemies/SpearGrenadier").GetComponent<AIAgent>();
		masterAI.gateDomePrefab = Resources.Load<GameObject>("Prefabs/Enemies/GateDome").GetComponent<GateDome>();
		masterAI.artilleryStrikePrefab = Resources.Load<GameObject>("Prefabs/Enemies/ArtilleryStrike").GetComponent<ArtilleryStrike>();
		Runtime.Fill(ai);
		ai.SetActive(true);
		// The director's band and threat curve come from the level's difficulty, as Game.Update sets them.
		LevelDifficultyInfo difficulty = Session.current.currentLevel.difficultyInfo;
		masterAI.unitMinThreat = difficulty.unitMinThreat;
		masterAI.unitMaxThreat = difficulty.unitMaxThreat;
		masterAI.levelMaxThreat = difficulty.levelMaxThreat;
		masterAI.levelMaxThreatTime = difficulty.levelMaxThreatTime;
		masterAI.levelThreatIncreaseRate = difficulty.levelThreatIncreaseRate;
		masterAI.levelThreatDissipationRate = difficulty.levelThreatDissipationRate;

		// The camera rig, as in the game scene: spawns are kept out of its view.
		GameObject rig = new GameObject("CameraController");
		rig.SetActive(false);
		GameObject camera = new GameObject("Main Camera");
		camera.transform.parent = rig.transform;
		camera.AddComponent<Camera>();
		rig.AddComponent<CameraController>();
		Runtime.Fill(rig);
		rig.SetActive(true);

		// The hit effects, as in the game scene: one pool per effect id.
		GameObject vfx = new GameObject("ProjectileHitVFXManager");
		vfx.SetActive(false);
		ProjectileHitVFXManager hits = vfx.AddComponent<ProjectileHitVFXManager>();
		ProjectileHitVFX hitPrefab = Resources.Load<GameObject>("Prefabs/Effects/HitVFX").GetComponent<ProjectileHitVFX>();
		hits.effects = Enumerable.Range(0, 22).Select(i => new ProjectileHitVFXManager.ProjectileVFXPool { index = i, initialSize = 2, prefab = hitPrefab }).ToArray();
		Runtime.Fill(vfx);
		vfx.SetActive(true);

		// The minimap: its Awake registers it; its Update follows the camera, which these levels don't have.
		GameObject map = new GameObject("Minimap");
		map.AddComponent<MeshGenerator.ProceduralMesh>();
		map.AddComponent<MiniMap>();
		Runtime.Fill(map);
		map.SetActive(false);

		// Filled while inactive, as a scene object is before its Awake.
		GameObject gen = new GameObject("City generator");
		gen.SetActive(false);
		generator = gen.AddComponent<CityGenerator>();
		GameObject sun = new GameObject("Sun");
		sun.transform.parent = gen.transform;
		generator.sunLight = sun.AddComponent<Light>();
		generator.groundCollider = new GameObject("Ground").AddComponent<BoxCollider>();
		generator.gatePrefab = Resources.Load<GameObject>("Prefabs/Level/StreetGate").GetComponent<StreetGate>();
		generator.megaGatePrefab = Resources.Load<GameObject>("Prefabs/Level/MegaGate").GetComponent<MegaGate>();
		generator.gateGeneratorPrefab = Resources.Load<GameObject>("Prefabs/Level/GateGenerator").GetComponent<GateGenerator>();
		generator.energyStationPrefab = Resources.Load<GameObject>("Prefabs/Level/EnergyStation").GetComponent<EnergyStation>();
		generator.votePillarPrefab = Resources.Load<GameObject>("Prefabs/Level/VotePillar");
		generator.supplyDepotPrefab = Resources.Load<GameObject>("Prefabs/Level/SupplyDepot");
		generator.fuelStationPrefab = Resources.Load<GameObject>("Prefabs/Level/FuelStation");
		generator.minePrefab = Resources.Load<GameObject>("Prefabs/Level/Mine").GetComponent<Mine>();
		generator.coreLayout = Resources.Load<MapLayoutPreset>("MapLayouts/EndLevel");
		generator.deathSquadLayout = Resources.Load<MapLayoutPreset>("MapLayouts/DeathSquadArena");
		Runtime.Fill(gen);
		generator.levelInfo = info;
		generator.levelDifficultyInfo = Session.current.currentLevel.difficultyInfo;
		gen.SetActive(true);
	}

	/// <summary>Generates and runs frames until success; testbench skips the path service and the director.</summary>
	public static bool Generate(bool preview = false, bool testbench = false, int maxFrames = 600)
	{
		CityGenerator.TESTBENCH = testbench;
		generator.Initialize(preview);
		return GameBoot.RunUntil(() => CityGenerator.success, maxFrames);
	}

	public static string Tail() => string.Join("\n", GameBoot.Log.Where(l => !l.StartsWith("Searching for suitable")).TakeLast(25));

	public static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();
}

// City levels.
public class CityTests
{
	// A standard level from the locale data: buildings with meshes, props, gates (besides the end
	// gates, no more than the difficulty's maxGates), spawn and goal, the objective, the waypoint
	// graph and the path service; a depot objective adds a supply depot.
	[Fact]
	public void StandardLevelGeneratesWithBuildingsPropsGatesAndWaypointGraph()
	{
		CityLevel.Boot(LevelType.Normal, objectives: LevelObjectiveType.Depot);
		Session.current.currentLevel.difficultyInfo.maxGates = 1;
		Assert.True(CityLevel.Generate(), CityLevel.Tail());

		CityGenerator gen = CityLevel.generator;
		Assert.NotEmpty(gen.activeCells);
		Assert.NotNull(gen.spawnArea.GetComponent<PlayerSpawnArea>());
		Assert.True(gen.goalArea);

		BuildingFace[] buildings = CityLevel.All<BuildingFace>();
		Assert.NotEmpty(buildings);
		Assert.Contains(buildings.SelectMany(b => b.GetComponentsInChildren<MeshFilter>()), f => f.sharedMesh != null && f.sharedMesh.vertexCount > 0 && f.sharedMesh.triangles.Length > 0);
		Assert.NotEmpty(CityLevel.All<LevelProp>().Where(p => !(p is WindowProp)));
		StreetGate[] gates = CityLevel.All<StreetGate>();
		Assert.NotEmpty(gates);
		Assert.All(gates, g => Assert.True(g.perkRate <= 0 || g.perks.Length > 0));
		Assert.Single(gates, g => !g.info.isEndGate);   // maxGates, besides the end gates
		Assert.True(gen.isGearDepotMap);
		Assert.Single(CityLevel.All<SupplyDepot>());
		Assert.Contains(CityLevel.All<Objective>(), o => o.data.id == "MAP_REACH_END");

		Assert.True(PathfindingService.instance.isInitialized);
		Assert.True(GameBoot.Logged("waypoint connections created"));
		Assert.Contains(gen.activeCells.SelectMany(c => c.waypoints), w => w.connections.Count > 0);

		// The buildings are built hidden and shown when the game starts (OnGameStart had no caller).
		Assert.All(buildings.SelectMany(b => b.GetComponentsInChildren<Renderer>()), r => Assert.False(r.enabled));
		CityLevel.game.StartGame();
		Assert.All(buildings.SelectMany(b => b.GetComponentsInChildren<Renderer>()), r => Assert.True(r.enabled));
	}

	// The layout comes from the seed alone: cells, gates and props (the weather is rolled
	// before seeding). The generator seeds Random once and then yields while it raises buildings;
	// whatever else draws Random in those frames shifts everything after. In the game that is the
	// music player when a track ends (MusicPlayer.PlayRandomMusic); the generator does not guard
	// against it (no Random.state save/restore), so the music is given no playlist here.
	[Fact]
	public void SameSeedGivesSameLayout()
	{
		CityLevel.Boot(LevelType.Normal, seed: 777);
		Singleton<MusicPlayer>.Instance.ChangePlaylist(null);
		Assert.True(CityLevel.Generate(testbench: true), CityLevel.Tail());
		string first = Layout(CityLevel.generator);
		Assert.Contains("gate", first);
		// Reading a cell's biome rolls its index but leaves its weight alone (slip: each read
		// changed the weight).
		float[] weights = CityLevel.generator.activeCells.Select(c => c.biomeWeight).ToArray();
		foreach (CityGenerator.Cell cell in CityLevel.generator.activeCells) { int _ = cell.biomeIndex + cell.biomeIndex; }
		Assert.Equal(weights, CityLevel.generator.activeCells.Select(c => c.biomeWeight).ToArray());

		CityLevel.generator.Cleanup();
		Assert.True(CityLevel.Generate(testbench: true), CityLevel.Tail());
		Assert.Equal(first, Layout(CityLevel.generator));

		CityLevel.generator.Cleanup();
		CityLevel.generator.levelInfo.seed = 778;
		Assert.True(CityLevel.Generate(testbench: true), CityLevel.Tail());
		Assert.NotEqual(first, Layout(CityLevel.generator));
	}

	static string Layout(CityGenerator gen) =>
		string.Join(";", gen.activeCells.Select(c => c.x + "," + c.y + ":" + c.cellType + ":" + c.centerPont))
		+ string.Concat(gen.GetComponentsInChildren<StreetGate>().Select(g => ";gate" + g.transform.position))
		+ string.Concat(gen.GetComponentsInChildren<LevelProp>().Select(p => ";" + p.name + p.transform.position));

	// Slip: a gate level whose last candidate cells all lie next to the goal hung the loading: the
	// generator pick passed such a cell over but kept it in the list (this small map has room for
	// two of the three generators).
	[Fact]
	public void GateLevelWithTooFewCellsForItsGeneratorsGenerates()
	{
		CityLevel.Boot(LevelType.Gate, seed: 2);
		Assert.True(CityLevel.Generate(testbench: true), CityLevel.Tail());
		Assert.InRange(GateGenerator.GATEGENERATORCOUNT, 1, Session.current.currentLevel.difficultyInfo.gateGeneratorCount - 1);
		Assert.Equal(GateGenerator.GATEGENERATORCOUNT, CityLevel.All<GateGenerator>().Length);
	}

	// A gate level places the mega gate and its generators; with a fuel objective it gets
	// a fuel station, and the goal and the reach-the-end objective wait.
	[Fact]
	public void GateLevelWithFuelObjectiveGeneratesGateGeneratorsAndFuelStation()
	{
		CityLevel.Boot(LevelType.Gate, objectives: LevelObjectiveType.Fuel);
		Assert.True(CityLevel.Generate(testbench: true), CityLevel.Tail());
		Assert.NotEmpty(CityLevel.All<MegaGate>());
		Assert.True(GateGenerator.GATEGENERATORCOUNT > 0);
		Assert.Equal(GateGenerator.GATEGENERATORCOUNT, CityLevel.All<GateGenerator>().Length);
		Assert.True(CityLevel.generator.isFuelMap);
		Assert.Single(CityLevel.All<FuelStation>());
		Assert.False(CityLevel.generator.goalArea.gameObject.activeSelf);
		Assert.DoesNotContain(CityLevel.All<Objective>(), o => o.data.id == "MAP_REACH_END");
	}

	// The core level is built from the end-level layout, with the vote pillar and its
	// energy stations, and pushes no reach-the-end objective.
	[Fact]
	public void CoreLevelGeneratesVotePillarAndEnergyStations()
	{
		CityLevel.Boot(LevelType.Core);
		Assert.True(CityLevel.Generate(testbench: true), CityLevel.Tail());
		Assert.Single(CityLevel.All<VotePillar>());
		Assert.NotEmpty(CityLevel.All<EnergyStation>());
		Assert.DoesNotContain(CityLevel.All<Objective>(), o => o.data.id == "MAP_REACH_END");
	}

	// A death-squad level uses the arena layout and warns of the squad.
	[Fact]
	public void DeathSquadLevelGeneratesArenaWithWarning()
	{
		CityLevel.Boot(LevelType.Normal, deathsquadIndex: 0);
		Assert.True(CityLevel.Generate(testbench: true), CityLevel.Tail());
		Assert.True(GameBoot.Logged("Current level is deathsquad level"));
		Assert.True(CityLevel.generator.spawnArea);
		Assert.Contains(CityLevel.All<Objective>(), o => o.data.id == "LEVEL_DEATHSQUAD");
		Assert.Same(MasterAI.deathSquadIncomingObjective.data, ObjectiveManager.Instance.GetData("LEVEL_DEATHSQUAD"));
	}

	// The tutorial level from Core.tutorialMap: the Tutorial with its cars, gates, generator
	// and enemy spawn point; the triggers come when the game starts.
	[Fact]
	public void TutorialLevelGeneratesTutorialObjects()
	{
		CityLevel.Boot(LevelType.Tutorial, tutorial: true);
		Assert.True(CityLevel.Generate(testbench: true), CityLevel.Tail());
		Tutorial tutorial = Tutorial.Instance;
		Assert.True(tutorial);
		Assert.Equal(3, tutorial.tutorialCars.Length);
		Assert.All(tutorial.tutorialCars, c => Assert.True(c));
		Assert.True(tutorial.tutorialGate);
		Assert.True(tutorial.starterGate);
		Assert.True(tutorial.tutorialGenerator);

		CityLevel.game.StartGame();
		Assert.NotEmpty(CityLevel.All<TutorialTrigger>());
	}

	// The "MapSpammer" scene from the start generates maps one after another and counts them.
	[Fact]
	public void MapSpammerSceneGeneratesMapsInARow()
	{
		GameBoot.Boot();
		// The bench draws its levels from the chapter data (sizes 16-20: 128x128 cells and more);
		// they are made small here so that two maps take seconds.
		foreach (ChapterInfo chapter in ChapterDatabase.GetLayoutData(0).chapters)
			foreach (LevelInfo level in chapter.levels)
			{
				level.size = 2;
				level.branchCount = 2;
				level.maxPropsPerNode = 2;
			}
		UnityEngine.SceneManagement.SceneManager.LoadScene("MapSpammer");

		Assert.True(GameBoot.RunUntil(() => GameBoot.Logged("2 maps generated"), 2000), CityLevel.Tail());
		Assert.True(CityGenerator.TESTBENCH);
		Assert.Equal("2 MAPS GENERATED", Object.FindObjectOfType<MapSpammer>().mapGenCounter.text);
	}

	// The walkability and cell queries answer from the generated map.
	[Fact]
	public void WalkabilityQueriesAnswerFromTheGeneratedMap()
	{
		CityLevel.Boot(LevelType.Normal);
		Assert.True(CityLevel.Generate(), CityLevel.Tail());
		CityGenerator gen = CityLevel.generator;

		CityGenerator.Cell start = gen.activeCells.First(c => c.isStart);
		Assert.Same(start, gen.GetCellAt(start.position));
		Assert.Null(gen.GetCellAt(new Vector3(-1000, 0, -1000)));

		Vector3 main = start.waypoints.First(w => w.connections.Count > 0).worldPosition;
		Assert.True(gen.IsWalkable(main));
		Assert.False(gen.IsWalkable(new Vector3(-1000, 0, -1000)));
		Assert.False(gen.IsSpawnable(new Vector3(-1000, 0, -1000)));

		// A point inside a building is not spawnable.
		MeshCollider wall = CityLevel.All<MeshCollider>().First(c => c.gameObject.layer == LayerMask.NameToLayer("BuildingCollider") && gen.GetCellAt(c.bounds.center) != null && gen.GetCellAt(c.bounds.center).isActive);
		Assert.False(gen.IsSpawnable(wall.bounds.center));
	}

	// Segment crossing on the ground plane.
	[Fact]
	public void LinesIntersectFindsCrossingsWithinBothSegments()
	{
		Assert.True(CityGenerator.LinesIntersect(new Vector3(0, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10), new Vector3(10, 0, 0), out Vector3 at));
		Assert.Equal(5f, at.x, 3);
		Assert.Equal(5f, at.z, 3);
		// The same crossing seen from the other segment's direction.
		Assert.True(CityGenerator.LinesIntersect(new Vector3(10, 2, 0), new Vector3(0, 2, 10), new Vector3(0, 0, 0), new Vector3(10, 0, 10), out at));
		Assert.Equal(new Vector3(5, 0, 5), at);
		// The lines cross at (5,5) but the second segment stops short of it.
		Assert.False(CityGenerator.LinesIntersect(new Vector3(0, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10), new Vector3(4, 0, 6), out _));
		// Parallel segments.
		Assert.False(CityGenerator.LinesIntersect(new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(0, 0, 1), new Vector3(10, 0, 1), out _));
	}

	// Line against circle (used by the director to keep domes off the gates).
	[Fact]
	public void LineIntersectsCircleCountsCrossings()
	{
		Vector3 centre = new Vector3(5, 0, 5);
		Assert.Equal(2, CityGenerator.LineIntersectsCircle(new Vector3(0, 0, 5), new Vector3(10, 0, 5), centre, 2, out _, out _));
		Assert.Equal(1, CityGenerator.LineIntersectsCircle(new Vector3(0, 0, 7), new Vector3(10, 0, 7), centre, 2, out Vector3 touch, out _));
		Assert.Equal(5f, touch.x, 3);
		Assert.Equal(0, CityGenerator.LineIntersectsCircle(new Vector3(0, 0, 9), new Vector3(10, 0, 9), centre, 2, out _, out _));
		// A zero-length segment has no direction.
		Assert.Equal(0, CityGenerator.LineIntersectsCircle(centre, centre, centre, 2, out _, out _));
	}

	// Slip (notes C): a BottomToTop level started its walk on a negative row and threw.
	[Fact]
	public void BottomToTopLevelGenerates()
	{
		CityLevel.Boot(LevelType.Normal, direction: LevelInfo.MapPreferredDirection.BottomToTop);
		CityGenerator.EXCLUDE_BUILDINGS = true;
		Assert.True(CityLevel.Generate(preview: true, testbench: true), CityLevel.Tail());
		Assert.Contains(CityLevel.generator.activeCells, c => c.isStart);
	}
}
