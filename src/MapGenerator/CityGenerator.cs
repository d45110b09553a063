/*
 * Procedurally builds a city level from a grid of cells and brings it to a playable state.
 * Initialize records this instance as the static current generator, sets shader globals and player
 * overrides, then starts InitializeMap. InitializeMap runs Generate, then pathfinding setup,
 * lighting balance, AI and loading-screen notification, the spawner heatmap and temp-object
 * cleanup, in that order. Generate rolls weather and lighting, seeds Random from the level, fills
 * the cells grid, lays it out by level type, marks start, goal and depot cells, then builds
 * building meshes across frames and places gates, turrets and props. The cells grid, spawnArea,
 * goalArea and the building lists are shared state that each stage reads from earlier stages.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using gardador.Pathfinding;
using MapGenerator.Locales;

namespace MapGenerator
{
    public partial class CityGenerator : MonoBehaviour
    {
        private const int CELL_COUNT_PER_SIZE = 6;
        private Material _buildingShapeMaterial;

        /// <summary>
        /// Supplies the seed, grid size, spacing, biome IDs and offset scale that Generate reads;
        /// every spacing-based property below scales with levelInfo.spacing.
        /// </summary>
        public LevelInfo levelInfo;
        public LevelDifficultyInfo levelDifficultyInfo = null;

        public BoxCollider groundCollider;

        /// <summary>
        /// Three biomes for the start, middle and end of the level, rebuilt on each Generate pass
        /// from the current location's biome list.
        /// </summary>
        LevelBiome[] activeBiomes;

        public StreetGate gatePrefab;
        public MegaGate megaGatePrefab;
        
        public GateGenerator gateGeneratorPrefab;
        public EnergyStation energyStationPrefab;
        public GameObject votePillarPrefab;
        public GameObject supplyDepotPrefab;
        public GameObject fuelStationPrefab;
        public Mine minePrefab;

        /// <summary>
        /// Read from the current locale on every access, so it follows whichever location is active
        /// when it is read.
        /// </summary>
        public GameObject startAreaPrefab
        {
            get
            {
                return LocaleManager.Instance.CurrentLocation().startAreaPrefab;
            }
        }
        /// <summary>
        /// Returns the GoalArea component of the locale's goal prefab; Generate instantiates that
        /// component, which clones its whole GameObject.
        /// </summary>
        public GoalArea goalPrefab 
        {
            get
            {
                return LocaleManager.Instance.CurrentLocation().goalAreaPrefab.GetComponent<GoalArea>();
            } 
        }

        public GameObject spawnArea;
        public GoalArea goalArea;

        // Path node stuff
        gardador.Pathfinding.PathfindingService pathService;

        // MAP SKYBOX
        public Gradient ambientGradient, sunGradient;
        public Light sunLight;
        public AnimationCurve sunLightHeight;
        public AnimationCurve rainProbability;
        public ParticleSystem rainParticles, rainSplashParticles;

        // Stuff
        private float rain = 0f;
        public Locale location = null;
        public MapLayoutPreset coreLayout = null, deathSquadLayout;

        /// <summary>
        /// Each read calls ToArray on the location's list and builds a new array, so the properties
        /// below rebuild it on every access.
        /// </summary>
        public SewerTurret[] sewerTurretPrefabs => Singleton<Core>.Instance.locationDatabase.CurrentLocation().sewerTurretPrefabs.ToArray();
        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so any index from 0 to Length
        /// - 1 can be picked with equal chance.
        /// </summary>
        public SewerTurret sewerTurretPrefab => sewerTurretPrefabs[Random.Range(0, sewerTurretPrefabs.Length)];

        /// <summary>
        /// Picks a random sewer turret whose threatValue lies inside the current level's unit
        /// threat range, or returns null when none do.
        /// </summary>
        public SewerTurret sewerTurretPrefabBasedOnDifficulty
        {
            get
            {
                List<int> indexes = new List<int>();
                for (int i = 0; i < sewerTurretPrefabs.Length; i++)
                {
                    // Both bounds are inclusive: with min 2 and max 4, turrets of threat 2, 3 and
                    // 4 qualify, and a turret of 5 does not.
                    if (sewerTurretPrefabs[i].threatValue >= Session.current.currentLevel.difficultyInfo.unitMinThreat && sewerTurretPrefabs[i].threatValue <= Session.current.currentLevel.difficultyInfo.unitMaxThreat)
                    {
                        indexes.Add(i);
                    }
                }
                if (indexes.Count > 0)
                {
                    return sewerTurretPrefabs[indexes[Random.Range(0, indexes.Count)]];
                }
                else
                {
                    return null;
                }
            }
        }
        
        /// <summary>
        /// Grid indexed [x, y], where y maps to world z; Generate creates it as a square of
        /// levelInfo.size * 8 cells per side.
        /// </summary>
        private Cell[,] cells;
        /// <summary>
        /// Objects queued by RemoveTempObject; created on first use and destroyed at the end of
        /// InitializeMap.
        /// </summary>
        private List<GameObject> tempRemoveList;

        private System.DateTime startTime;
        private List<BuildingFace> buildings = null;
        private int map_size_x = 0, map_size_z = 0;

        private Cell rootCell;

        private GameObject meshRoot;

        public Material streetMaterial;
        public Material sideWalkMaterial;
        public Material sideWalkEdgeMaterial;
        private List<Cell> smoothedDebugCells;

        /// <summary>
        /// Reset to an empty list at the start of each Generate pass.
        /// </summary>
        public List<Cell> activeCells { get; private set; }

        private byte[,] zoneData;   // X, Y, Empty/Building
        private float zoneDataOffsetX = default, zoneDataOffsetY = default;    // the per prefab offset for the zoneData map

        public bool isFuelMap = false;
        public bool isGearDepotMap = false;

        private List<BuildingZone> buildingZones;

        /// <summary>
        /// Rounds a world position to the nearest cell centre on x and z. With CELL_SIZE 18 (so
        /// CELL_SIZE / 2 is 9), x = 20 gives ceil(11 / 18) = 1 and x = 27.1 gives ceil(18.1 / 18) =
        /// 2, so cell n covers x from n * 18 - 9 up to n * 18 + 9.
        /// </summary>
        public Cell GetCellAt(Vector3 worldposition)
        {
            int cellPosX = Mathf.CeilToInt((worldposition.x - CELL_SIZE / 2) / CELL_SIZE);
            int cellPosY = Mathf.CeilToInt((worldposition.z - CELL_SIZE / 2) / CELL_SIZE);

            try
            {
                // An index outside the grid, including a negative one, throws, and the catch turns
                // that into null, which callers such as CreatePropWaypoints check for.
                return cells[cellPosX, cellPosY];
            }
            catch { return null; }
        }

        private int bezierDetailLevel
        {
            get
            {
                return 30;
            }
        }

        /// <summary>
        /// Every bezierStepping'ed bezier point is used for buildings
        /// </summary>
        private int buildingBezierStepping
        {
            get
            {
                return 3;
            }
        }

        #region WALL_PROPERTIES
        private float wallOuterLimit    // Outer wall
        {
            get
            {
                return levelInfo.spacing;
            }
        }
        private float wallDistance  // Inner wall
        {
            get
            {
                return levelInfo.spacing * 0.5f;
            }
        }
        #endregion

        #region SIDEWALK_PROPERTIES
        /// <summary>
        /// Equals 0.3 of the spacing: half the spacing minus 0.2 of it.
        /// </summary>
        private float sidewalkWidth
        {
            get
            {
                return wallDistance - (levelInfo.spacing * 0.2f);
            }
        }

        private float sideWalkEdgeWidth
        {
            get
            {
                return sidewalkWidth - 0.05f;
            }
        }
        #endregion

        #region SIDEWALK_STEEP_FIX
        /// <summary>
        /// These constants feed curve and height solving; streetCurve and streetSteepFix are passed
        /// to GetPoint for the spawn position and to MiniMap.Initialize.
        /// </summary>
        private float sidewalkSteepFix
        {
            get
            {
                return 0.5f;
            }
        }

        private float streetSteepFix
        {
            get
            {
                return 0.25f;
            }
        }

        private float mapEdgeSteepFix
        {
            get
            {
                return 1f;
            }
        }
        
        private float mapEdgeCurve
        {
            get
            {
                return 0.55f;
            }
        }

        private float streetCurve
        {
            get
            {
                return 0.35f;
            }
        }
        #endregion

        #region BUILDING_PROPERTIES
        /// <summary>
        /// What is left of the outer limit after both sidewalk bands, 0.4 * spacing + 0.05. With
        /// spacing 2: sidewalk 0.6, edge 0.55, street 2 - 0.55 - 0.6 = 0.85.
        /// </summary>
        private float streetWidth
        {
            get
            {
                return wallOuterLimit - sideWalkEdgeWidth - sidewalkWidth;
            }
        }
        #endregion
        #region HELPERS

        /// <summary>
        /// X and Y turn a flat index into grid coordinates; the grid is square, so dividing by
        /// GetLength(1) gives the row. On a 16x16 grid, index 35 maps to x = 3, y = 2.
        /// </summary>
        int X(int i)
        {
            return i % cells.GetLength(0);
        }

        int Y(int i)
        {
            return i / cells.GetLength(1);
        }

        /// <summary>
        /// Total cell count, used as the bound of every flat-index loop over the grid.
        /// </summary>
        int cellLength
        {
            get { return cells.GetLength(0) * cells.GetLength(1); }
        }

        #endregion

        /// <summary>
        /// Set by Initialize; the static success and generatorStarted read it and report false
        /// until an instance has initialized.
        /// </summary>
        public static CityGenerator current { get; private set; }

        private bool generatorSuccess { get; set; }
        private bool overallSuccess { get; set; }
        /// <summary>
        /// Becomes true only after InitializeMap has finished generation, pathfinding and lighting.
        /// </summary>
        public static bool success { get { return (null == current ? false : current.overallSuccess); } }

        private bool started { get; set; }
        public static bool generatorStarted { get { return (null == current ? false : current.started); } }

        /// <summary>
        /// Entry point for building a level. The started flag makes repeated calls return early
        /// while generation runs; InitializeMap clears it at the end, so a later call can generate
        /// again.
        /// </summary>
        public void Initialize(bool preview = false)
        {
            if (this.started) return;

            // Caches the current location, which Generate reads for rain settings and biomes.
            location = Singleton<Core>.Instance.locationDatabase.CurrentLocation();

            CityGenerator.current = this;
            this.started = true;
            Shader.SetGlobalTexture("_LightMap", location.ambientLightMap);
            Shader.SetGlobalTexture("_CubeMap", location.envMap);
            generatorSuccess = false;
            overallSuccess = false;
            PREVIEW_MAP = preview;
            startTime = System.DateTime.Now;
            buildings = new List<BuildingFace>();
            // A tutorial level gets a Tutorial component on a new object; any other level has
            // player damage, player movement and AI turned on.
            if (Session.current.currentLevel.isTutorialLevel)
            {
                GameObject tutorialObj = new GameObject("Tutorial");            // I hate this
                tutorialObj.AddComponent<Tutorial>();
            }
            else
            {
                Singleton<Core>.Instance.overrides.allowPlayerDamage = true;
                Singleton<Core>.Instance.overrides.allowPlayerMovement = true;
                Singleton<Core>.Instance.overrides.enableAI = true;
            }

            // Generation runs as a coroutine, so this returns before the map exists; poll success
            // to know when it is done.
            StartCoroutine(InitializeMap());
            Time.timeScale = 1f;
        }

        /// <summary>
        /// Queues an object to be destroyed once the map has finished initializing.
        /// </summary>
        public void RemoveTempObject(GameObject obj)
        {
            if (null == tempRemoveList)
                tempRemoveList = new List<GameObject>();
            tempRemoveList.Add(obj);
        }

        private void DestroyTempObjects()
        {
            if (null == tempRemoveList) return;
            for (var i = 0; i < tempRemoveList.Count; ++i)
            {
                // The Unity bool conversion skips entries that are null or already destroyed
                // before Destroy is called.
                if ((bool)(tempRemoveList[i]))
                {
                    Destroy(tempRemoveList[i]);
                }
            }
        }

        /// <summary>
        /// Clears TESTBENCH, so a test run has to set it after this component has woken up.
        /// </summary>
        void Awake()
        {
            TESTBENCH = false;
            Cleanup();
        }

        /// <summary>
        /// Set only through Initialize; when true, Generate skips the player spawn component,
        /// gates, turrets and pathfinding setup and hides the goal.
        /// </summary>
        static public bool PREVIEW_MAP { get; private set; }
        static public bool TESTBENCH { get; set; }

        /// <summary>
        /// When true, Generate skips the per-zone building mesh loop.
        /// </summary>
        static public bool EXCLUDE_BUILDINGS { get; set; }

        /// <summary>
        /// Keeps the rain emitter at the camera and the splash emitter directly below it at a fixed
        /// height near the ground, so rain only needs to cover the visible area.
        /// </summary>
        void LateUpdate()
        {
            if (Singleton<CameraController>.Exists && Singleton<CameraController>.Instance.cam)
            {
                this.rainParticles.transform.position = Singleton<CameraController>.Instance.cam.transform.position;
                Vector3 pos = rainParticles.transform.position;
                pos.y = 0.015f;
                rainSplashParticles.transform.position = pos;
            }
        }

        /// <summary>
        /// Runs the generation stages in a fixed order, each one waiting on the last: layout and
        /// meshes, pathfinding grid, path service, lighting. Objectives are pushed first: the core
        /// level pushes none, a fuel-objective level skips MAP_REACH_END, and a death-squad level
        /// also stores its objective on MasterAI.
        /// </summary>
        System.Collections.IEnumerator InitializeMap()
        {
            DiagTimer.StartTimer("InitializeMap");
            // The core level uses start and end objectives to activate main menu
            // and return to the hub.
            if (!(Session.current.currentLevel.isCoreLevel))
            {
                if (Session.current.currentLevel.isTutorialLevel)
                {
                    ObjectiveManager.Instance.Push(Objective.Generate("MAP_REACH_END"));
                }
                else if (Session.current.currentLevel.isDeathSquadLevel)
                {
                    Objective deathSquadObj = Objective.Generate("LEVEL_DEATHSQUAD");
                    MasterAI.deathSquadIncomingObjective = deathSquadObj;
                    ObjectiveManager.Instance.Push(deathSquadObj);
                }
                else if (!Session.current.currentLevel.levelData.hasFuelObjective)
                {
                    // If we have a fuel objective don't run map_reach_end on startup.
                    ObjectiveManager.Instance.Push(Objective.Generate("MAP_REACH_END"));
                }
            }
            DiagTimer.StartTimer("Init::Generate");
            yield return Generate();      // GENERATE MAP
            DiagTimer.StopTimer("Init::Generate");
            DiagTimer.StartTimer("Init::Pathfinding");
            yield return InitializePathfinding();   // INITIALIZE PATHFINDING (GRID)
            DiagTimer.StopTimer("Init::Pathfinding");
            if (!TESTBENCH)
            {
                DiagTimer.StartTimer("Init::PathService::Init");
                // The path service area is the map size plus one CELL_SIZE margin on each side,
                // centred relative to the player spawn converted into the service's local space.
                yield return StartCoroutine(pathService.Initialize(
                    (map_size_x + 2 * CELL_SIZE),
                    (map_size_z + 2 * CELL_SIZE),
                    pathService.transform.InverseTransformPoint(spawnArea.transform.position))
                    );
                DiagTimer.StopTimer("Init::PathService::Init");
            }
            DiagTimer.StartTimer("Init::BalanceLighting");
            yield return StartCoroutine(BalanceLighting()); // Rebalance lighting due to uneven lighting
            DiagTimer.StopTimer("Init::BalanceLighting");
            // Both flags are set only here, after every stage has returned, so success stays false
            // while any stage is still running.
            generatorSuccess = true;
            overallSuccess = true;

            System.GC.Collect();

            if (!TESTBENCH)
            {
                MasterAI.Instance.OnLevelStart();   // Notify the MasterAI controller that level has been started / generated
                LoadingScreen.OnLevelLoaded();  // Notify the loading screen that the level has been loaded
            }
            // Stops coroutines still running on this component; started is then cleared so
            // Initialize can be called again.
            StopAllCoroutines();
            started = false;

            if (!TESTBENCH)
            {
                // The path service starts and the heatmap is created only after MasterAI and the
                // loading screen were told the level is ready; the heatmap uses the same
                // margin-extended size as the path service.
                gardador.Pathfinding.PathfindingService.instance.StartService();
                DiagTimer.StartTimer("Init::Heatmap");
                GameObject heatmapObj = new GameObject("Heatmap");
                heatmapObj.AddComponent<SpawnerHeatmap>().Initialize(
                        gardador.Pathfinding.PathfindingService.instance.transform.position,
                        (map_size_x + 2 * CELL_SIZE),
                        (map_size_z + 2 * CELL_SIZE)
                        );
                DiagTimer.StopTimer("Init::Heatmap");

            }
            DiagTimer.StartTimer("Init::DestroyTempObjects");
            DestroyTempObjects();
            DiagTimer.StopTimer("Init::DestroyTempObjects");
            var diff = (System.DateTime.Now - startTime);
            DiagTimer.StopTimer("InitializeMap");
            DiagTimer.Recap();
        }

        /// <summary>
        /// Builds the whole map in one pass of the loop below. Weather and lighting are rolled
        /// first, then Random is seeded and the grid, layout, start, goal and depots are set; after
        /// that come building zones, meshes spread across frames, special buildings, gates, turrets
        /// and props, and finally the ground collider and minimap are sized to the active cells.
        /// </summary>
        System.Collections.IEnumerator Generate()
        {
            DiagTimer.StartTimer("GENERATE_MAP");
            var genstart = System.DateTime.Now;
            // GENERATE MAP
            activeCells = new List<Cell>();
            Singleton<Core>.Instance.enemyDatabase.collectedXP = 0; // Reset collected XP

            // Both paths through the body end in break, so the body runs once per call; Initialize
            // sets generatorSuccess to false before this point.
            while (!generatorSuccess)
            {
                // These draws happen before Random.seed is set below, so the time of day and rain
                // do not come from levelInfo.seed.
                float timeStep = Random.Range(0f, 1f);
                RenderSettings.ambientSkyColor = Color.black;
                RenderSettings.ambientLight = Color.black;
                RenderSettings.ambientEquatorColor = Color.black;
                RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
                RenderSettings.ambientLight = ambientGradient.Evaluate(timeStep);

                sunLight.color = sunGradient.Evaluate(timeStep);
                sunLight.transform.rotation = Quaternion.Euler(sunLightHeight.Evaluate(timeStep), Random.Range(-90, 90), 0);
                sunLight.bounceIntensity = 0;

                // With a rain amount of 0.5, emission is 2500 per emitter, and linear fog starts
                // at 75 units and ends at 95; heavier rain pulls the fog closer.
                if (Random.value < location.rainProbability)
                {
                    rain = Random.Range(location.rainFrequency.x, location.rainFrequency.y);
                    rainParticles.emissionRate = rain * 5000;
                    rainSplashParticles.emissionRate = rain * 5000;
                    RenderSettings.fog = true;
                    RenderSettings.fogColor = ambientGradient.Evaluate(timeStep);
                    RenderSettings.fogMode = FogMode.Linear;
                    RenderSettings.fogStartDistance = 25 + (100 * (1 - rain));
                    RenderSettings.fogEndDistance = 45 + (100 * (1 - rain));
                }
                else
                {
                    RenderSettings.fog = false;
                    rainParticles.emissionRate = 0;
                    rainSplashParticles.emissionRate = 0;
                }

                // Biome IDs beyond the list are clamped to the last biome: with three biomes, an
                // ID of 5 uses index 2.
                activeBiomes = new LevelBiome[] { location.biomes[Mathf.Min(levelInfo.startBiomeID, location.biomes.Count - 1)], location.biomes[Mathf.Min(levelInfo.middleBiomeID, location.biomes.Count - 1)], location.biomes[Mathf.Min(levelInfo.endBiomeID, location.biomes.Count - 1)] };

                if (null == this.levelInfo)
                {
                    Debug.LogError("Level info is null.");
                }
                // Random draws from here on in this pass start from the level's seed.
                Random.seed = levelInfo.seed;

                // Cell spacing in world units, truncated to an int: spacing 1.5 gives 18.
                CELL_SIZE = (int)(12 * levelInfo.spacing);

                // Size 2 gives a 16x16 grid; every cell is created below, then the layout chooses
                // which become active.
                cells = new Cell[levelInfo.size * 8, levelInfo.size * 8];

                for (int i = 0; i < cellLength; ++i)
                {
                    int cellPosX = X(i), cellPosY = Y(i);
                    // biomeWeight falls from 1 at row 0 to 0 at row size * 6: with size 2, row 6
                    // has weight 0.5. Position puts cell (x, y) at (x * CELL_SIZE, 0, y *
                    // CELL_SIZE).
                    cells[cellPosX, cellPosY] = new Cell
                    {
                        x = cellPosX,
                        y = cellPosY,
                        biomeWeight = 1f - (float)cellPosY / (levelInfo.size * 6),
                        position = new Vector3(cellPosX * CELL_SIZE, 0, cellPosY * CELL_SIZE),
                        connections = new Cell[4]
                    };
                }

                // The core level uses a preset layout. Once branches are created, the start is the
                // active cell farthest from the end-boss cell, skipping generator and boss blocks.
                if (Session.current.currentLevel.isCoreLevel)
                {
                    List<Cell> layoutNodes = GenerateCoreLevelLayout();
                    if (null != coreLayout)
                    {
                        // Each pass creates a branch from the current node list and then drops the
                        // last node, so later passes work on shorter lists.
                        for (int i = layoutNodes.Count - 1; i > -1; --i)
                        {
                            CreateBranch(layoutNodes);
                            layoutNodes.RemoveAt(i);
                        }

                        Cell endBossCell = null;
                        for (int i = 0; i < cellLength; ++i)
                        {
                            int x = X(i), y = Y(i);
                            if (cells[x, y].layoutBlock != null && cells[x, y].layoutBlock.endlevelBoss)
                            {
                                endBossCell = cells[x, y];
                                break;
                            }
                        }

                        Cell startNode = null;
                        float furthestLength = 0;
                        for (int i = 0; i < cellLength; ++i)
                        {
                            int x = X(i), y = Y(i);
                            if (cells[x, y].isActive)
                            {
                                // The first active cell is taken as the starting candidate without
                                // the generator or boss check; later cells replace it only when
                                // they lie farther from the boss cell.
                                if (startNode == null)
                                {
                                    startNode = cells[x, y];
                                }
                                else
                                {
                                    if (cells[x, y].layoutBlock != null && (cells[x, y].layoutBlock.endlevelGenerator || cells[x, y].layoutBlock.endlevelBoss))
                                    {
                                        continue;
                                    }
                                    float distance = Vector3.Distance(cells[x, y].position, endBossCell.position);
                                    if (distance > furthestLength)
                                    {
                                        furthestLength = distance;
                                        startNode = cells[x, y];
                                    }
                                }
                            }
                        }

                        // rootCell and the isStart flag are set only if a start was found; the
                        // spawn loop below looks for isStart.
                        if (null != startNode)
                        {
                            startNode.isStart = true;
                            rootCell = startNode;
                        }
                    }
                }
                else if (Session.current.currentLevel.isDeathSquadLevel)   // DeathSquad level
                {
                    Debug.Log("Current level is deathsquad level");
                    List<Cell> layoutNodes = GenerateDeathsquadLevelLayout();
                    if (null != deathSquadLayout)
                    {
                        Debug.Log("Layout has " + layoutNodes.Count + " street links");
                        for (int i = layoutNodes.Count - 1; i > -1; --i)
                        {
                            CreateBranchNoLoop(layoutNodes, 8);
                            layoutNodes.RemoveAt(i);
                        }
                        Cell startPos = null;
                        // Set a start level node
                        List<Cell> possibleStarts = new List<Cell>();
                        for (int i = 0; i < cellLength; ++i)
                        {
                            int x = X(i), y = Y(i);
                            if (cells[x, y].isActive)
                            {
                                possibleStarts.Add(cells[x, y]);
                            }
                        }
                        startPos = possibleStarts[Random.Range(0, possibleStarts.Count - 1)];
                        startPos.isStart = true;
                        rootCell = startPos;
                    }
                }
                else if (Session.current.currentLevel.isTutorialLevel)      // Tutorial level
                {
                    // The tutorial layout block decides start and goal itself: the cell with
                    // tutorialSpawnPoint becomes the start and root, and any cell with
                    // tutorialGoalPoint becomes a goal.
                    GenerateTutorialLevelLayout();
                    Debug.Log("Tutorial level layout created");
                    for (int i = 0; i < cellLength; ++i)
                    {
                        int x = X(i), y = Y(i);
                        if (cells[x, y].isActive)
                        {
                            if (cells[x, y].layoutBlock != null)
                            {
                                if (cells[x, y].layoutBlock.tutorialSpawnPoint)
                                {
                                    cells[x, y].isStart = true;
                                    rootCell = cells[x, y];
                                }
                                if (cells[x, y].layoutBlock.tutorialGoalPoint)
                                {
                                    cells[x, y].isGoal = true;
                                }
                            }
                        }
                    }
                }
                else
                {   // STANDARD GENERATION
                    Debug.Log("Generating standard layout");
                    // Standard levels mark their start here; their goal is picked in the spawn
                    // loop below through FindGoalCell.
                    GenerateLayout();
                }

                // The node offset and cell centres are set before the spawn and goal loop, which
                // reads centerPont and neighbour positions.
                OffsetNodes(levelInfo.offsetScale);
                SetCellCenters();

                // Capped at 1: a level listing three fuel objectives still gets a single fuel
                // depot.
                int fuelObjectiveCount = Mathf.Min(1, Session.current.currentLevel.levelData.CountObjectives(LevelObjectiveType.Fuel));
                int depotObjectiveCount = Mathf.Min(1, Session.current.currentLevel.levelData.CountObjectives(LevelObjectiveType.Depot));
                // GENERATE SPAWN AREA
                bool playerSpawn = false;
                // Creates the player spawn at the first start cell and a goal area at every cell
                // flagged isGoal.
                for (int i = 0; i < cellLength; i++)
                {
                    int x = X(i), y = Y(i);

                    // Spawn area
                    if (cells[x, y].isStart && !playerSpawn)
                    {
                        // Records the start cell's grid coordinates scaled by CELL_SIZE.
                        CityGenerator.MAPSPAMMER_STARTPOS = new Vector3(x, 0, y) * CityGenerator.CELL_SIZE;
                        spawnArea = new GameObject("Player spawn");
                        if (!PREVIEW_MAP)
                        {
                            PlayerSpawnArea playerSpawnArea = spawnArea.AddComponent<PlayerSpawnArea>();
                            List<Cell> neighbors = cells[x, y].GetNeighbors();
                            // i2 is the neighbour after i1, wrapping around: with a single
                            // neighbour, i2 wraps to 0 and both indexes point to the same cell.
                            int i1 = 0, i2 = (i1 + 1) % neighbors.Count;
                            float x2;
                            float solveMaxX;
                            SolveCurve(out solveMaxX, out x2, cells[x, y], neighbors[i1], neighbors[i2], curveSize: 0.3333f);
                            // The spawn sits at the curve parameter 0.5 between the start cell and
                            // its first two neighbours, using the street curve settings.
                            spawnArea.transform.position = GetPoint(cells[x, y], neighbors[i1], neighbors[i2], 0.5f, 0, streetCurve, streetSteepFix, solveMaxX, x2);
                            playerSpawnArea.radius = levelInfo.spacing * 1.5f;
                            spawnArea.transform.parent = transform;

                            playerSpawnArea.CreateSpacer();
                            playerSpawnArea.transform.Translate(new Vector3(0, 1, 0));
                            playerSpawnArea.transform.Translate(new Vector3(0, -1, 0));
                        }

                        // In standard levels the goal is flagged only now, and it may sit earlier
                        // in scan order, so the scan restarts with playerSpawn set to stop a
                        // second spawn from being made.
                        if (!Session.current.currentLevel.isCoreLevel && !Session.current.currentLevel.isDeathSquadLevel && !Session.current.currentLevel.isTutorialLevel)
                        {
                            FindGoalCell().isGoal = true;
                            i = 0;
                            playerSpawn = true;
                            continue;
                        }
                    }

                    // The goal turns toward the neighbour whose direction lines up best with world
                    // -z, and faces -z when it has no neighbours.
                    if (cells[x, y].isGoal)
                    {
                        goalArea = Instantiate(goalPrefab, cells[x, y].centerPont, Quaternion.identity);
                        goalArea.radius = levelInfo.spacing * 1.5f;
                        goalArea.CreateSpacer();
                        goalArea.transform.Translate(new Vector3(0, 1, 0));
                        goalArea.transform.Translate(new Vector3(0, -1, 0));
                        List<Cell> neighbors = cells[x, y].GetNeighbors();
                        Cell biggestDotNeighbor = null;
                        float biggestDot = -1;
                        for (int j = 0; j < neighbors.Count; ++j)
                        {
                            // Dot products with Vector3.back range from -1 to 1: a neighbour
                            // straight toward -z scores 1 and one straight toward +z scores -1.
                            float dot = Vector3.Dot(Vector3.back, (neighbors[j].centerPont - cells[x, y].centerPont).normalized);
                            if (dot > biggestDot)
                            {
                                biggestDot = dot;
                                biggestDotNeighbor = neighbors[j];
                            }
                        }
                        if (null != biggestDotNeighbor)
                        {
                            goalArea.transform.rotation = Quaternion.LookRotation(biggestDotNeighbor.centerPont - cells[x, y].centerPont, Vector3.up);
                        }
                        else
                        {
                            goalArea.transform.rotation = Quaternion.LookRotation(Vector3.back, Vector3.up);
                        }
                        // The goal is hidden in previews and on fuel levels, where a fuel
                        // objective comes before reaching the end.
                        if (PREVIEW_MAP || fuelObjectiveCount > 0)
                        {
                            goalArea.gameObject.SetActive(false);
                        }
                    }
                }

                // The biome weights run from the goal to the start, so they are worked out once
                // the goal has been picked above.
                CalculateCellDistances();

                // Each depot cell is marked special and named fuel or gear; a null from
                // GetCellForDepot means no depot of that kind is placed.
                for (int i = 0; i < fuelObjectiveCount; ++i)
                {
                    Cell randomDepotCell = GetCellForDepot();
                    if (null != randomDepotCell)
                    {
                        randomDepotCell.isSpecial = true;
                        randomDepotCell.specialBuildingName = "fuel";
                        randomDepotCell.specialBuildingID = i;
                    }
                }

                for (int i = 0; i < depotObjectiveCount; ++i)
                {
                    Cell randomDepotCell = GetCellForDepot();
                    if (null != randomDepotCell)
                    {
                        randomDepotCell.isSpecial = true;
                        randomDepotCell.specialBuildingName = "gear";
                        randomDepotCell.specialBuildingID = i;
                    }
                }
                DiagTimer.StartTimer("GenerateBuildingZones");
                // Building zones are generated after depot cells are marked special.
                GenerateBuildingZones(cells);
                DiagTimer.StopTimer("GenerateBuildingZones");

                var diff = System.DateTime.Now - startTime;
                Debug.Log("Layout done in " + diff.Seconds + "." + diff.Milliseconds);

                DiagTimer.StartTimer("BuildMeshes");
                System.DateTime meshBuildingStart = System.DateTime.Now;
                // Core and death-squad levels have no goal area, so the grid's centre cell stands
                // in as the second reference point.
                if (Session.current.currentLevel.isCoreLevel || Session.current.currentLevel.isDeathSquadLevel)
                {
                    BuildMeshes(spawnArea.transform.position, cells[cells.GetLength(0) / 2, cells.GetLength(1) / 2].position);
                }
                else
                {
                    BuildMeshes(spawnArea.transform.position, goalArea.transform.position);
                }
                diff = System.DateTime.Now - meshBuildingStart;
                Debug.Log("Building meshes..");

                int builtCount = 0;
                // Builds one mesh object per zone and yields for a frame whenever about 33.4 ms
                // have passed since the frame started, which keeps large maps from stalling a
                // frame.
                if (!EXCLUDE_BUILDINGS)
                {
                    bool refreshFrame = false;
                    double maxMS = 33.4;
                    System.DateTime frameStart = System.DateTime.Now;
                    if (null == buildings)
                    {
                        buildings = new List<BuildingFace>();
                    }

                    foreach (BuildingZone buildingZone in buildingZones)
                    {
                        if (refreshFrame)
                        {
                            frameStart = System.DateTime.Now;
                            refreshFrame = false;
                        }
                        buildingZone.SolveMaxHeight();

                        GameObject buildingInstance = new GameObject("Building");
                        buildingInstance.transform.parent = meshRoot.transform;
                        BuildingFace building = buildingInstance.AddComponent<BuildingFace>();
                        building.Build(buildingZone);
                        building.transform.Translate(Vector3.zero);
                        buildingInstance.isStatic = true;
                        ++builtCount;
                        buildings.Add(building);
                        // The frame timer restarts at the next zone after a yield, so each frame
                        // gets its own budget.
                        if ((System.DateTime.Now - frameStart).TotalMilliseconds > maxMS)
                        {
                            refreshFrame = true;
                            yield return null;
                        }
                    }

                    diff = System.DateTime.Now - startTime;
                    Debug.Log("Meshes built in " + diff.Seconds + "." + diff.Milliseconds);
                }

                Debug.Log("Meshes built");
                DiagTimer.StopTimer("BuildMeshes");
                BuildOuterBorders();
                // Every active cell that has a special building name gets its building, using the
                // position, rotation and ID stored on the cell.
                for (int i = 0; i < cellLength; ++i)
                {
                    int x = X(i), y = Y(i);
                    if (null != cells[x, y] && cells[x, y].isActive && !string.IsNullOrEmpty(cells[x, y].specialBuildingName))
                    {
                        this.InstatiateSpecialBuilding(cells[x, y].specialBuildingPosition, cells[x, y].specialBuildingRotation, cells[x, y].specialBuildingName, cells[x, y].specialBuildingID);
                    }
                }

                // Yields once so the built meshes exist before gates and turrets are placed.
                yield return null;

                // Core levels get the vote pillar and energy stations, gate and tutorial levels
                // get gate generators, and every non-preview level gets gates and turrets.
                if (!PREVIEW_MAP)
                {
                    if (Session.current.currentLevel.isCoreLevel)
                    {
                        PlaceVotePillar();
                        GenerateEnergyStations();
                    }
                    else if (Session.current.currentLevel.isGateLevel || Session.current.currentLevel.isTutorialLevel)
                    {
                        GenerateGateGenerators();
                    }
                    GenerateGates();

                    // The ground collider is lowered by 100 units while gates, turrets and props
                    // are placed, and raised by the same 100 after the preview check; the two
                    // moves must stay paired.
                    groundCollider.transform.Translate(new Vector3(0, -100, 0));
                    Debug.Log("Generating turrets");
                    GenerateTurrets();
                    Debug.Log("Turrets doned");
                }

                // GENERATE PROPS ON TOP
                DiagTimer.StartTimer("GenerateProps");
                GenerateEmptyZoneProps();
                GenerateStreetLiningProps();
                GenerateProps();
                GenerateParkedCars();
                GenerateStreetDecals();

                // Every LevelProp under this object gets corner waypoints, including props placed
                // by the layout.
                LevelProp[] layoutprops = GetComponentsInChildren<LevelProp>();
                foreach (LevelProp prop in layoutprops)
                {
                    CreatePropWaypoints(prop);
                }

                DiagTimer.StopTimer("GenerateProps");
                yield return null;

                // A preview stops here, before the collider is restored, unused areas are filled
                // and pathfinding is set up.
                if (PREVIEW_MAP)
                {
                    generatorSuccess = true;
                    break;
                }

                DiagTimer.StartTimer("SetupPathfinding");
                if (null != groundCollider)
                {
                    groundCollider.transform.Translate(new Vector3(0, 100, 0));
                }

                FillUnusedMapAreas();


                // Calculate bounds to set path distance
                int leftmost = int.MaxValue;
                int downmost = int.MaxValue;
                int rightmost = int.MinValue;
                int topmost = int.MinValue;
                for (int i = 0; i < cellLength; ++i)
                {
                    int x = X(i), y = Y(i);
                    if (cells[x, y].isActive)
                    {
                        leftmost = (int)Mathf.Min(leftmost, cells[x, y].position.x);
                        downmost = (int)Mathf.Min(downmost, cells[x, y].position.z);
                        rightmost = (int)Mathf.Max(rightmost, cells[x, y].position.x);
                        topmost = (int)Mathf.Max(topmost, cells[x, y].position.z);
                    }
                }
                if (!TESTBENCH)
                {
                    Debug.Log("Initializing pathfinding..");
                    int x = Mathf.Abs(rightmost - leftmost), y = Mathf.Abs(topmost - downmost);
                    Vector3 position = groundCollider.transform.position;
                    position.x = Mathf.Lerp(leftmost, rightmost, 0.5f);
                    position.z = Mathf.Lerp(downmost, topmost, 0.5f);
                    groundCollider.transform.position = position;
                    groundCollider.size = new Vector3((float)x + 100, 10, (float)y + 100);
                    if (!(spawnArea != null))
                    {
                        Debug.LogError("There is no player spawn point");
                    }

                    // The minimap gets the same grid and street curve settings used for the spawn
                    // position.
                    MiniMap.instance.Initialize(cells, wallDistance, streetCurve, streetSteepFix);
                }
                DiagTimer.StopTimer("SetupPathfinding");
                DiagTimer.StopTimer("GENERATE_MAP");
                break;
            }
        }
        /// <summary>
        /// Adds four pathfinding waypoints at the corners of a prop's footprint, 0.3 units above
        /// its base, unless the prop opts out. The corners are at plus or minus half the bounds
        /// size around the prop's local origin, so they follow the prop's rotation.
        /// </summary>
        void CreatePropWaypoints(LevelProp prop)
        {
            if (prop.ignorePathfinding)
                return;

            // Rotation is cleared while the bounds are read so their size matches the prop's own
            // axes, then restored before the corners are transformed.
            Quaternion rot = prop.transform.localRotation;
            prop.transform.localRotation = Quaternion.identity;
            Bounds bounds = prop.GetBounds();
            prop.transform.localRotation = rot;

            PathfindingService.PathfindingWaypointNode node = new PathfindingService.PathfindingWaypointNode();

            node = new PathfindingService.PathfindingWaypointNode();
            node.worldPosition = prop.transform.TransformPoint((Vector3.right * bounds.size.x * 0.5f) + (Vector3.forward * bounds.size.z * 0.5f) + Vector3.up * 0.3f);
            // A corner that falls outside the grid gets no cell from GetCellAt and is dropped.
            node.rootCell = GetCellAt(node.worldPosition);
            if (null != node.rootCell) node.rootCell.AddWaypointNode(node);


            node = new PathfindingService.PathfindingWaypointNode();
            node.worldPosition = prop.transform.TransformPoint((Vector3.right * bounds.size.x * 0.5f) + (Vector3.forward * bounds.size.z * -0.5f) + Vector3.up * 0.3f);
            node.rootCell = GetCellAt(node.worldPosition);
            if (null != node.rootCell) node.rootCell.AddWaypointNode(node);

            node = new PathfindingService.PathfindingWaypointNode();
            node.worldPosition = prop.transform.TransformPoint((Vector3.right * bounds.size.x * -0.5f) + (Vector3.forward * bounds.size.z * -0.5f) + Vector3.up * 0.3f);
            node.rootCell = GetCellAt(node.worldPosition);
            if (null != node.rootCell) node.rootCell.AddWaypointNode(node);

            node = new PathfindingService.PathfindingWaypointNode();
            node.worldPosition = prop.transform.TransformPoint((Vector3.right * bounds.size.x * -0.5f) + (Vector3.forward * bounds.size.z * 0.5f) + Vector3.up * 0.3f);
            node.rootCell = GetCellAt(node.worldPosition);
            if (null != node.rootCell) node.rootCell.AddWaypointNode(node);
        }
    }
}
