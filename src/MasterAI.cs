/*
 * Runs the enemy director for a level. A threat value moves each frame through growing, maximum,
 * fading, dissipating and minimum phases. While threat is growing or maxed, squads are taken from
 * per-type object pools and placed on a ring around a spawn point that is pushed ahead of the
 * players' movement. OnLevelStart, through Reset, must run before Update does anything: it builds
 * the pools, the active and unused agent containers, the list of enemy types inside the unit
 * threat window and the miniboss list. Reaching maximum threat sends a dome or artillery grenadier
 * and possibly a miniboss, or on death squad levels starts a timed survival event that ends the
 * level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using gardador.AI;
using gardador.Pathfinding;

public class MasterAI : MonoBehaviour
{
    /// <summary>
    /// Static handle used by Instance and by the nested SpawnQueue; Awake replaces it, so the
    /// newest MasterAI always wins.
    /// </summary>
    private static MasterAI instance;
    /// <summary>
    /// Lower bound of the threatValue window an enemy prefab must fall inside to be pooled and
    /// chosen for spawning; Reset may shift it down together with unitMaxThreat.
    /// </summary>
    public float unitMinThreat;

    /// <summary>
    /// Upper bound of the same window; Reset clamps it to the largest threatValue among the current
    /// location's enemies.
    /// </summary>
    public float unitMaxThreat;

    public float sentryMin;

    public float sentryMax = 5f;

    public float sentryMinThreat = 1f;

    public float sentryMaxThreat = 10f;

    public float levelMaxThreat = 2f;
    public float levelMaxThreatTime = 5f; //How long can threat stay at max
    public float levelThreatIncreaseRate = 0.1f; //How fast should threat increase while in growing phase (0 max, 1 inf, 0.1 10s at max, 0.2 5s at max etc)
    public float levelThreatDissipationRate = 0.2f; //increase this value to make threat dissipate faster
    /// <summary>
    /// Current level threat, the budget Spawn compares against the threat of living enemies; the
    /// Growing phase raises it, Dissipating lowers it, and InjectThreat and the MaximizeThreat
    /// calls set or add to it.
    /// </summary>
    public float threat;
    /// <summary>
    /// Time of the last finished spawn cycle; UpdateAI only calls Spawn once spawnRate seconds have
    /// passed since it, so writing an earlier value makes the next spawn due at once.
    /// </summary>
    private float lastSpawnTime;
    private float resetTime;
    private float externalThreatTime;
    /// <summary>
    /// Phases of the threat cycle driven by UpdateAI: Growing, then Maximum, then ThreatFade, which
    /// lasts one frame, then Dissipating, then Minimum, then back to Growing.
    /// </summary>
    private enum ThreatStatus
    {
        Growing, //0
        Maximum, //1
        Dissipating, //2
        Minimum,//3
        ThreatFade, //4
    }

    public float heatmapHeatUpRate = 1;
    public float heatmapCooldownRate = 1;
    /// <summary>
    /// Shared heatmap whose heat value (0 to 1 is assumed by the Minimum phase) lowers the
    /// per-frame chance of leaving the Minimum phase; Update copies the two rate fields onto it
    /// every frame.
    /// </summary>
    public static SpawnerHeatmap heatmap;

    private PatrolPoint[] patrolPoints;
    private StaticDefence[] staticDefences;
    private StreetGate[] gates;

    public AIAgent[] enemyPrefabs;
    public ArtilleryStrike artilleryStrikePrefab;

    /// <summary>
    /// One queue of inactive agents per enemyPrefabs index; an agent's poolIndex names the queue it
    /// returns to in PoolAIAgent.
    /// </summary>
    private Queue<AIAgent>[] enemyPools;

    /// <summary>
    /// Set in Reset when at least one eligible type is Ranged, and read by SpawnAsync to overrule a
    /// ranged preference that cannot be met.
    /// </summary>
    private bool rangedAvailable;
    /// <summary>
    /// Set in Reset when at least one eligible type is Melee or Suicidal; SpawnAsync falls back to
    /// ranged when this is false.
    /// </summary>
    private bool meleeAvailable;

    public AIAgent artilleryGrenadierPrefab;
    /// <summary>
    /// Single reused instance marked doNotPool, so PoolAIAgent only deactivates it and never queues
    /// it.
    /// </summary>
    private AIAgent artilleryGrenadier;

    public AIAgent spearGrenadierPrefab;
    private AIAgent spearGrenadier;

    public GateDome gateDomePrefab;

    /// <summary>
    /// Mean of each active player's position plus one forward vector, so the estimate leans one
    /// unit ahead of where each player faces.
    /// </summary>
    private Vector3 averagePlayerPosition;

    private Vector3 oldAveragePlayerPosition;
    private float spawnDirectionEstimationRange = 3f;

    /// <summary>
    /// Centre of every spawn ring; eased each frame toward a point projected ahead of the players'
    /// movement.
    /// </summary>
    private Vector3 preferredSpawnPosition;

    /// <summary>
    /// Parent of pooled, inactive agents; its child count plus the active one gives maxEnemyCount.
    /// </summary>
    private Transform unusedAIAgents;

    /// <summary>
    /// Parent of spawned agents; its child count is activeEnemyCount, which enemyCountMaxed
    /// compares with the level cap.
    /// </summary>
    private Transform activeAIAgents;

    public float GCFrequency = 5f;

    public static MasterAI Instance => instance;

    private int enemyCountPeak;

    /// <summary>
    /// Only UpdateAI, ResetThreat, Reset, MaximizeThreat and OnThreatMaximized change this.
    /// </summary>
    private ThreatStatus threatStatus;

    [Tooltip("When there are less enemies than this, the threatfade changes to dissipate")]
    public int enemyCountToTriggerDissipation = 5;

    /// <summary>
    /// Time when the Maximum phase may end; OnThreatMaximized sets it to now plus any extra hold
    /// time, and UpdateAI leaves Maximum once levelMaxThreatTime more seconds have passed and no
    /// minibosses remain.
    /// </summary>
    private float threatMaxedTime;

    [Tooltip("Time in seconds before despawning invisible enemies")]
    public float invisibleEnemyLifeTime = 15f;

    [Tooltip("Minimum threat is unitMinThreat x minimumThreat, so on lowest threat level, it allows the spawning of unitMinThreat + 1 x minumumThreat worth of enemies")]
    public float minimumThreat = 3f;

    [Tooltip("Miniboss dome forced despawn time")]
    public float minibossDomeDespawnTime = 45f;

    [Tooltip("Uncheck to make sure there's only one miniboss at time")]
    public bool allowMultipleMinibosses = true;

    /// <summary>
    /// Miniboss prefabs for the current location whose threatValue fits the level's miniboss threat
    /// range, filled in Reset.
    /// </summary>
    private List<AIAgent> availableMinibosses;

    private Objective deathSquadObjective;

    /// <summary>
    /// Set outside this class; OnDeathSquadTriggered marks it successful when the death squad
    /// starts.
    /// </summary>
    public static Objective deathSquadIncomingObjective;

    private TimeSpan deathSquadTimeLeft;

    [Tooltip("If enabled, deathsquad map will be considered complete only when there are no minibosses left alive")]
    public bool requireMninbossesKilledInDeathsquad = false;

    /// <summary>
    /// Live miniboss instances; UpdateAI destroys and removes dead ones, and their count holds the
    /// Maximum phase open and can hold back level completion.
    /// </summary>
    private List<AIAgent> minibosses;

    public GateDome currentMinibossDome;

    /// <summary>
    /// Deadline rather than a spawn time: OnMinibossDomePlaced sets it to now plus
    /// minibossDomeDespawnTime, and the dome is shut down once Time.time passes it.
    /// </summary>
    private float minibossDomeSpawnTime;
    /// <summary>
    /// Earliest time the artillery grenadier may be sent again; SpawnArtilleryGrenadier pushes it
    /// forward by the level's artilleryCooldown.
    /// </summary>
    private float lastArtilleryTime = 0;
    /// <summary>
    /// Earliest time a dome may be dropped again; both SpawnSpearGrenadier and PlaceDomeInternal
    /// push it forward by domeCooldown.
    /// </summary>
    private float lastDomeTime = 0f;
    /// <summary>
    /// Cleared by OnGameEnd so that delayed strikes and new artillery requests do nothing once the
    /// game has ended.
    /// </summary>
    private bool artilleryAllowed = true;
    /// <summary>
    /// Total pooled plus active agents, the number of enemy instances Reset created for this level.
    /// </summary>
    public int maxEnemyCount
    {
        get
        {
            return activeAIAgents.childCount + unusedAIAgents.childCount;
        }
    }
    public int maxAllowedEnemies
    {
        get
        {
            return Session.current.currentLevel.difficultyInfo.maxEnemyUnits;
        }
    }
    /// <summary>
    /// True once the active container holds as many agents as the level's maxEnemyUnits; SpawnAsync
    /// stops adding units at that point.
    /// </summary>
    public bool enemyCountMaxed
    {
        get
        {
            return activeEnemyCount >= (maxAllowedEnemies);
        }
    }
    public bool spawningInProgress;

    /// <summary>
    /// Compared in SpawnAsync as a world distance: a spawn point must lie more than 95% of this
    /// value from the players' average position.
    /// </summary>
    [Range(0, 300)]
    [Tooltip("Dead zone to not spawn enemies. % of the visible area")]
    public float enemySpawnProtectionThreshold = 25f;

    /// <summary>
    /// When true, Spawn subtracts the threatValue of every living enemy from the threat budget
    /// before spawning.
    /// </summary>
    public bool includeAliveEnemiesInActiveThreat = true;
    public float spawnRate
    {
        get
        {
            return Session.current.currentLevel.difficultyInfo.spawnRate;
        }
    }
    public int maxEnemyUnits
    {
        get
        {
            return Session.current.currentLevel.difficultyInfo.maxEnemyUnits;
        }
    }
    Vector3 lastSpawnPosition;
    List<MasterAI.SpawnQueue> spawnQueue = new List<MasterAI.SpawnQueue>();
    int activeSpawnQueueIndex = 0;
    Queue<MasterAI.SpawnQueue> spawnQueuePool = new Queue<MasterAI.SpawnQueue>();
    List<int> availableEnemyTypes = new List<int>();
    public bool deathSquadActive { get; private set; }
    public bool deathSquadCompleted { get; private set; }

    /// <summary>
    /// Death squad countdown, run once per frame as a coroutine until deathsquadEncounterTime
    /// seconds have passed; it then completes the level, optionally after all minibosses are dead.
    /// </summary>
    IEnumerator UpdateDeathsquadEvent()
    {
        float lastMinibossTime = 0f;
        float timeLeft = Session.current.currentLevel.difficultyInfo.deathsquadEncounterTime;
        while (timeLeft > 0f)
        {
            // Worked example of the objective text: 65.25 seconds left gives Minutes 1, Seconds 5
            // and Milliseconds 250, shown as "1:05.250"; "00" only pads to at least two digits.
            deathSquadTimeLeft = TimeSpan.FromSeconds(timeLeft);
            deathSquadObjective.UpdateDescription(new Objective.ObjectiveMessageValuePair()
            {
                key = "%t",
                value = string.Format("{0}:{1}.{2}", deathSquadTimeLeft.Minutes, deathSquadTimeLeft.Seconds.ToString("00"), deathSquadTimeLeft.Milliseconds.ToString("00"))
            });
            timeLeft -= Time.deltaTime;

            // lastMinibossTime holds the next allowed spawn time, so minibosses come at most once
            // per deathsquadMinibossSpawnFrequency seconds and only while fewer than
            // maxDeathsquadMinibosses are alive.
            if(Time.time > lastMinibossTime && availableMinibosses.Count > 0 && minibosses.Count < Session.current.currentLevel.difficultyInfo.maxDeathsquadMinibosses)
            {
                lastMinibossTime = Time.time + Session.current.currentLevel.difficultyInfo.deathsquadMinibossSpawnFrequency;
                //Spawn miniboss
                AIAgent miniboss_pref = availableMinibosses[UnityEngine.Random.Range(0, availableMinibosses.Count)];
                StartCoroutine(SpawnMiniboss(miniboss_pref));
            }

            yield return null;
        }

        // deathSquadActive goes false here, so later threat maximisations again drop domes,
        // artillery and minibosses.
        deathSquadActive = false;
        deathSquadCompleted = true;

        while (minibosses.Count > 0 && requireMninbossesKilledInDeathsquad) { yield return null; };

        // Level completion waits one more second after the countdown, or after the last miniboss
        // dies when that is required.
        Debug.Log("Death squad event completed!");
        yield return new WaitForSeconds(1f);
        Singleton<Game>.Instance.LevelCompleted();
        yield return null;
    }

    /// <summary>
    /// Keeps one live instance: an earlier MasterAI component is destroyed at once before this one
    /// takes the static slot.
    /// </summary>
    private void Awake()
    {
        if (instance)
        {
            DestroyImmediate(instance);
        }
        instance = this;
    }

    /// <summary>
    /// Repeats every GCFrequency seconds until OnGameEnd stops all coroutines on this component.
    /// </summary>
    IEnumerator ClearGarbage()
    {
        while (true)
        {
            System.GC.RemoveMemoryPressure(System.GC.GetTotalMemory(false));
            yield return new WaitForSeconds(GCFrequency);
        }
    }

    private void Start()
    {
        StartCoroutine(ClearGarbage());
    }

    /// <summary>
    /// Returns an agent to the pool. Only active agents are handled, so a second call on an already
    /// pooled agent is a no-op and cannot queue it twice. Minibosses and doNotPool agents are only
    /// deactivated, since they have no queue.
    /// </summary>
    public void PoolAIAgent(AIAgent agent, bool miniboss = false)
    {
        if(agent.gameObject.activeSelf)
        {
            if (!miniboss && !agent.doNotPool)
            {
                enemyPools[agent.poolIndex].Enqueue(agent);
                agent.transform.parent = unusedAIAgents;
            }
            agent.gameObject.SetActive(false);

            if (agent.pathfindingAgent)
                agent.pathfindingAgent.Clear();
        }
    }

    /// <summary>
    /// Moves preferredSpawnPosition toward a point ahead of the players. velocity is old minus new
    /// position, so subtracting velocity per second times spawnDirectionEstimationRange projects
    /// forward along the movement. Example: a group moving +2 units/s on x with range 3 gives a
    /// target 6 units ahead on x.
    /// </summary>
    void UpdateSpawnPositionLogic()
    {
        if (!Game.isRunning || Singleton<Game>.Instance.players.Count <= 0)
        {
            return;
        }
        averagePlayerPosition.x = 0;
        averagePlayerPosition.z = 0;

        int activePlayers = 0;
        for (int i = 0; i < Singleton<Game>.Instance.players.Count; i++)
        {
            if (Singleton<Game>.Instance.players[i].isActive)
            {
                averagePlayerPosition.x += Singleton<Game>.Instance.players[i].transform.position.x + Singleton<Game>.Instance.players[i].transform.forward.x;
                averagePlayerPosition.z += Singleton<Game>.Instance.players[i].transform.position.z + Singleton<Game>.Instance.players[i].transform.forward.z;
                activePlayers++;
            }
        }
        // With players present but none active, the estimate and the previous position are left
        // untouched for this frame.
        if (activePlayers == 0) return;
        averagePlayerPosition /= activePlayers;


        Vector3 velocity = oldAveragePlayerPosition - averagePlayerPosition;

        // Max with 0.001 keeps the per-second speed finite on a zero deltaTime, and lerping by
        // deltaTime smooths the target so a single jittery frame moves the spawn point only a
        // little.
        preferredSpawnPosition = Vector3.Lerp(preferredSpawnPosition, averagePlayerPosition - velocity / Mathf.Max(Time.deltaTime, 0.001f) * spawnDirectionEstimationRange, Time.deltaTime);
        
        oldAveragePlayerPosition = averagePlayerPosition;
    }

    public int activeEnemyCount => activeAIAgents.childCount;

    /// <summary>
    /// Nothing runs until Reset has created the agent containers, so Update is inert before
    /// OnLevelStart.
    /// </summary>
    private void Update()
    {
        if (null == activeAIAgents) return;
        UpdateAI();
        if(heatmap)
        {
            heatmap.heatUpRate = heatmapHeatUpRate;
            heatmap.heatDissipateRate = heatmapCooldownRate;
        }

        AutoDestructMinibossDomeIfDespawnTimeExceeds();
    }

    /// <summary>
    /// Level setup: gathers scene patrol points, static defences and street gates, clears squads,
    /// rebuilds pools through Reset, then seeds the spawn point at the map's spawn area.
    /// </summary>
    public void OnLevelStart()
    {
        patrolPoints = GameObject.FindObjectsOfType<PatrolPoint>();
        staticDefences = GameObject.FindObjectsOfType<StaticDefence>();
        EnemySquad.Cleanup();
        gates = GameObject.FindObjectsOfType<StreetGate>();
        Reset();

        preferredSpawnPosition = MapGenerator.CityGenerator.current.spawnArea.transform.position;
        // The first movement estimate starts from the spawn, not from the origin.
        oldAveragePlayerPosition = new Vector3(preferredSpawnPosition.x, 0, preferredSpawnPosition.z);
    }

    /// <summary>
    /// Rebuilds all per-level state. New container objects are created on each call, and the threat
    /// cycle restarts at zero in the Growing phase.
    /// </summary>
    public void Reset()
    {
        artilleryAllowed = true;
        minibosses = new List<AIAgent>();
        threat = 0;
            threatStatus = ThreatStatus.Growing;
        resetTime = Time.time;

        // Pool indices follow this array, so enemyPools, availableEnemyTypes and each agent's
        // poolIndex all refer to positions in it.
        enemyPrefabs = Singleton<Core>.Instance.locationDatabase.CurrentLocation().enemies.ToArray();
        enemyPools = new Queue<AIAgent>[enemyPrefabs.Length];
        for (int i = 0; i < enemyPools.Length; i++)
        {
            enemyPools[i] = new Queue<AIAgent>();
        }

        unusedAIAgents = new GameObject("Unused AI Agents").transform;
        activeAIAgents = new GameObject("Active AI Agents").transform;
        unusedAIAgents.parent = transform;
        activeAIAgents.parent = transform;
        int[] enemyPoolSizes = new int[enemyPrefabs.Length];
        for (int i = 0; i < enemyPoolSizes.Length; i++)
        {
            // Every enemy type gets three times the level's unit cap, for example 60 instances
            // each when maxEnemyUnits is 20.
            enemyPoolSizes[i] = maxEnemyUnits * 3;
        }

        artilleryGrenadier = Instantiate(artilleryGrenadierPrefab);
        artilleryGrenadier.doNotPool = true;
        PoolAIAgent(artilleryGrenadier);
        spearGrenadier = Instantiate(spearGrenadierPrefab);
        spearGrenadier.doNotPool = true;
        PoolAIAgent(spearGrenadier);
        float maxThreat = 0;
        for (int i = 0; i < enemyPrefabs.Length; i++)
        {
            maxThreat = Mathf.Max(maxThreat, enemyPrefabs[i].threatValue);
        }
        // Shifts the threat window down while keeping its width. Example: min 2, max 6 and a
        // largest prefab threat of 4 give a width of 4, so max becomes 4 and min becomes Max(4 -
        // 4, 0) = 0.
        if (unitMaxThreat > maxThreat)
        {
            float temp = unitMaxThreat - unitMinThreat;
            unitMaxThreat = maxThreat;
            unitMinThreat = Mathf.Max(maxThreat - temp, 0);
        }

        availableEnemyTypes = new List<int>();
        for (int i = 0; i < enemyPrefabs.Length; i++)
        {
            if(enemyPrefabs[i].threatValue >= unitMinThreat && enemyPrefabs[i].threatValue <= unitMaxThreat)
            {
                if(enemyPrefabs[i].combatType == AIAgent.CombatType.Melee || enemyPrefabs[i].combatType == AIAgent.CombatType.Suicidal)
                {
                    meleeAvailable = true;
                }
                if(enemyPrefabs[i].combatType == AIAgent.CombatType.Ranged)
                {
                    rangedAvailable = true;
                }
                // availableEnemyTypes stores indices into enemyPrefabs, not prefabs, so they can
                // index enemyPools directly.
                availableEnemyTypes.Add(i);
            }
        }

        // Each pass makes one instance of every eligible type and decrements every counter, so the
        // loop runs maxEnemyUnits * 3 passes; types outside the window get no instances but are
        // still counted down.
        while (enemyPoolSizes[0] > 0)
        {
            for (int i = 0; i < enemyPrefabs.Length; i++)
            {
                if(enemyPrefabs[i].threatValue >= unitMinThreat && enemyPrefabs[i].threatValue <= unitMaxThreat)
                {
                    var e = Instantiate(instance.enemyPrefabs[i], Vector3.zero, Quaternion.identity);
                    e.poolIndex = i;
                    // Start is called by hand so the agent initialises before PoolAIAgent
                    // deactivates it.
                    e.Start();
                    PoolAIAgent(e);
                }
                enemyPoolSizes[i] -= 1;
            }
        }

        availableMinibosses = new List<AIAgent>();
        for (int i = 0; i < Singleton<Core>.Instance.locationDatabase.CurrentLocation().minibosses.Count; i++)
        {
            AIAgent currentAgent = Singleton<Core>.Instance.locationDatabase.CurrentLocation().minibosses[i];
            if(currentAgent.threatValue >= Session.current.currentLevel.difficultyInfo.minibossMinThreat && currentAgent.threatValue <= Session.current.currentLevel.difficultyInfo.minibossMaxThreat)
            {
                availableMinibosses.Add(currentAgent);
            }
        }

        // A death squad needs minibosses to spawn, so when none fit the range the lower bound is
        // dropped and any miniboss up to minibossMaxThreat is accepted.
        if(availableMinibosses.Count == 0 && Session.current.currentLevel.isDeathSquadLevel)
        {
            //Attempt to add harder bosses if encounter is deathsquad
            for (int i = 0; i < Singleton<Core>.Instance.locationDatabase.CurrentLocation().minibosses.Count; i++)
            {
                AIAgent currentAgent = Singleton<Core>.Instance.locationDatabase.CurrentLocation().minibosses[i];
                if (currentAgent.threatValue <= Session.current.currentLevel.difficultyInfo.minibossMaxThreat)
                {
                    availableMinibosses.Add(currentAgent);
                }
            }
        }

        GC.Collect();
    }

    /// <summary>
    /// Drops threat to zero in the Minimum phase, so growth resumes only after the heatmap roll in
    /// UpdateAI succeeds.
    /// </summary>
    public void ResetThreat()
    {
        threat = 0f;
        threatStatus = ThreatStatus.Minimum;
    }

    /// <summary>
    /// Per-frame director: cleans up dead minibosses, advances the threat phase, moves the spawn
    /// point and starts a spawn cycle when due.
    /// </summary>
    void UpdateAI()
    {
        if (!Game.isRunning) return;

        //In case AI is temporarily disabled (for design editors ect etc) Let the spawned enemies play out and dont touch threat
        if (!Singleton<Core>.Instance.overrides.enableAI) return;

        if(minibosses.Count > 0)
        {
            // Iterates backwards so RemoveAt does not skip the next element.
            for (int i = minibosses.Count - 1; i > -1; i--)
            {
                // A miniboss counts as dead only when it is both inactive and out of health; an
                // inactive miniboss with health left stays in the list.
                if (!minibosses[i].gameObject.activeSelf && minibosses[i].enemyController.health <= 0)
                {
                    Destroy(minibosses[i].gameObject);
                    minibosses.RemoveAt(i);
                }
            }
            if(minibosses.Count == 0 && currentMinibossDome)
            {
                currentMinibossDome.Shutdown();
            }
        }

        switch (threatStatus)
        {
            case ThreatStatus.Growing: 
                // Linear growth: with levelThreatIncreaseRate 0.1 and levelMaxThreat 2, threat
                // goes from 0 to maximum in 20 seconds.
                threat += Time.deltaTime * levelThreatIncreaseRate;
                if (threat >= levelMaxThreat)
                {
                    threat = levelMaxThreat;
                    if(Session.current.currentLevel.isDeathSquadLevel)
                    {
                        OnDeathSquadTriggered(null);
                    }
                    else
                    {
                        OnThreatMaximized();
                    }
                }
                break;
            case ThreatStatus.Maximum:
                // While maxed, every static defence is notified on each frame, not only on entry.
                for (int i = 0; i < staticDefences.Length; i++)
                {
                    staticDefences[i].OnThreatMaxed();
                }
                // Two rolls are stacked here: this one passes with artilleryFrequency percent, and
                // StrikeArtillery rolls the same percentage again, so a frequency of 10 gives
                // about 1% per frame, subject to the cooldown.
                if (UnityEngine.Random.Range(0f,100f) <= Session.current.currentLevel.difficultyInfo.artilleryFrequency)
                {
                    StrikeArtillery();
                }
                // External hold time from MaximizeThreat(float) is already folded into
                // threatMaxedTime, and any living miniboss keeps the phase at Maximum.
                if (minibosses.Count == 0 && Time.time >= threatMaxedTime + levelMaxThreatTime)
                {
                    threatStatus = ThreatStatus.ThreatFade;
                }
                break;
            case ThreatStatus.ThreatFade:
                threatStatus = ThreatStatus.Dissipating;
                break;
            case ThreatStatus.Dissipating:
                    // Threat added by InjectThreat while maxed can exceed the cap, so it is
                    // clamped before the fall begins.
                    if(threat > levelMaxThreat)
                    {
                        threat = levelMaxThreat;
                    }

                    // With levelThreatDissipationRate 0.2, threat falls from 2 to 0 in 10 seconds.
                    threat -= Time.deltaTime * levelThreatDissipationRate;
                    if (threat <= 0)
                    {
                        threat = 0;
                        threatStatus = ThreatStatus.Minimum;
                    }
                break;
            case ThreatStatus.Minimum:
                // Each frame in Minimum rolls against 1 - heat: with heat 0 growth resumes at
                // once, with heat 0.9 the chance is 10% per frame, and with heat 1 it can only
                // pass when Random.value is exactly 0.
                if (UnityEngine.Random.value <= (1 - heatmap.heat))
                {
                    threatStatus = ThreatStatus.Growing;
                }
                break;
        }

        UpdateSpawnPositionLogic();

        // Spawning happens only in Growing and Maximum; the fade, dissipation and minimum phases
        // let existing enemies play out.
        if(threatStatus == ThreatStatus.Growing || threatStatus == ThreatStatus.Maximum)
        {
            if (Time.time >= lastSpawnTime + Session.current.currentLevel.difficultyInfo.spawnRate)
            {
                Spawn();
            }
        }
    }

    /// <summary>
    /// Adds threat from outside; it is ignored while threat is fading or dissipating so it cannot
    /// stall the drop to Minimum.
    /// </summary>
    public void InjectThreat(float t)
    {
        if (Singleton<Game>.Instance.gameState != Game.GameState.Running) return;
        if (threatStatus != ThreatStatus.ThreatFade && threatStatus != ThreatStatus.Dissipating)
            threat += t;
    }

    /// <summary>
    /// Forces maximum threat and makes a spawn due at once by dating lastSpawnTime two spawn
    /// intervals back.
    /// </summary>
    public void MaximizeThreat()
    {
        if (Singleton<Game>.Instance.gameState != Game.GameState.Running) return;

        threatMaxedTime = Time.time;
        lastSpawnTime = Time.time - (Session.current.currentLevel.difficultyInfo.spawnRate * 2f);

        // Entering Maximum runs the full OnThreatMaximized response; if already at Maximum only
        // the hold timer is refreshed and another artillery attempt is made.
        if (threatStatus != ThreatStatus.Maximum)
        {
            threat = levelMaxThreat;
            OnThreatMaximized();
        }
        else
        {
            threatStatus = ThreatStatus.Maximum;
            threat = levelMaxThreat;
            StrikeArtillery();
        }
    }

    /// <summary>
    /// float.MaxValue makes threatMaxedTime unreachable, so the Maximum phase never times out and
    /// only ends through ResetThreat or Reset.
    /// </summary>
    public void MaximizeThreatPermanently()
    {
        if (Singleton<Game>.Instance.gameState != Game.GameState.Running) return;
        MaximizeThreat(float.MaxValue);
    }

    /// <summary>
    /// Maximises threat and holds Maximum for time extra seconds beyond levelMaxThreatTime; ignored
    /// while a tutorial exists or when this component is disabled.
    /// </summary>
    public void MaximizeThreat(float time)
    {
        if (Singleton<Game>.Instance.gameState != Game.GameState.Running ||!isActiveAndEnabled || Singleton<Tutorial>.Exists) return;

        threat = levelMaxThreat;
        externalThreatTime = time;
        // Dating the last spawn far in the past makes UpdateAI start a spawn cycle on its next
        // frame.
        lastSpawnTime = Time.time - 10000;

        OnThreatMaximized(time);
    }

    /// <summary>
    /// Response to reaching maximum threat. Outside a death squad it tries a dome first and falls
    /// back to artillery only when no dome was started; it then may start a miniboss, limited to
    /// one alive unless allowMultipleMinibosses is set.
    /// </summary>
    void OnThreatMaximized(float extTime = 0)
    {
        if (Singleton<Game>.Instance.gameState != Game.GameState.Running) return;
        if (Singleton<Tutorial>.Exists) return;

        if (!deathSquadActive)
        {
            bool domeDropped = DropDome();
            if (!domeDropped)
            {
                StrikeArtillery();
            }
            if(allowMultipleMinibosses || minibosses.Count == 0)
            {
                BeginSpawnMiniboss();
            }
        }
        // extTime postpones the end of the Maximum phase; the default 0 leaves only
        // levelMaxThreatTime.
        threatMaxedTime = Time.time + extTime;
        threatStatus = ThreatStatus.Maximum;
    }

    public bool deathSquadTriggered { get; private set; }

    /// <summary>
    /// Starts the death squad event once per MasterAI instance. It is reached either from a trigger
    /// object or, with a null sender, from the Growing phase on death squad levels.
    /// </summary>
    public void OnDeathSquadTriggered(DeathSquadArenaTrigger sender)
    {
        if (deathSquadTriggered) return;

        deathSquadTriggered = true; // Prevent doubletriggers

        Debug.Log("Death squad event activated");

        if (deathSquadIncomingObjective)
        {
            deathSquadIncomingObjective.status = Objective.ObjectiveStatus.Success;
        }

        deathSquadObjective = Objective.Generate("SURVIVE_DEATHSQUAD");
        ObjectiveManager.Instance.Intercept(deathSquadObjective);

        // Set before MaximizeThreat so OnThreatMaximized skips its dome, artillery and miniboss
        // response during the event.
        deathSquadActive = true;

        // Holds Maximum for the level's threat time plus one second.
        MaximizeThreat(Session.current.currentLevel.difficultyInfo.levelMaxThreatTime + 1f);

        StartCoroutine(UpdateDeathsquadEvent());
    }

    /// <summary>
    /// Rolls minibossFrequency as a 0 to 1 chance and, on success, spawns a random eligible
    /// miniboss.
    /// </summary>
    public void BeginSpawnMiniboss()
    {
        if (Singleton<Tutorial>.Exists) return;

        if (availableMinibosses.Count > 0 && UnityEngine.Random.value < Session.current.currentLevel.difficultyInfo.minibossFrequency)
        {
            AIAgent miniboss_pref = availableMinibosses[UnityEngine.Random.Range(0, availableMinibosses.Count)];

            StartCoroutine(SpawnMiniboss(miniboss_pref));
        }
    }

    /// <summary>
    /// Spawns a specific miniboss from any locale; a bossID past the end of that locale's list does
    /// nothing, but localeID itself is not range-checked here.
    /// </summary>
    public void SpawnMinibossForced(int bossID, int localeID)
    {
        if (Singleton<Core>.Instance.locationDatabase.locales[localeID].minibosses.Count > bossID)
        {
            StartCoroutine(SpawnMiniboss(Singleton<Core>.Instance.locationDatabase.locales[localeID].minibosses[bossID]));
        }
    }

    public void OnMinibossDomePlaced()
    {
        minibossDomeSpawnTime = Time.time + minibossDomeDespawnTime;
    }

    /// <summary>
    /// Called every Update; shuts the current dome down once its deadline from OnMinibossDomePlaced
    /// has passed.
    /// </summary>
    private void AutoDestructMinibossDomeIfDespawnTimeExceeds()
    {
        if (currentMinibossDome && currentMinibossDome.isEnabled && Time.time > minibossDomeSpawnTime)
        {
            currentMinibossDome.Shutdown();
        }
    }

    /// <summary>
    /// Tries up to 100 frames to find a point minDistance to maxDistance from the spawn point that
    /// the map allows and that is clear of building colliders within 0.55 units. It then creates a
    /// fresh, unpooled miniboss and hands it, inactive, to a TeleportSpawner at that point. If
    /// every attempt fails, nothing spawns.
    /// </summary>
    IEnumerator SpawnMiniboss(AIAgent pref, float minDistance = 12, float maxDistance = 16)
    {
        Vector3 position = preferredSpawnPosition;
        int attempts = 0;
        while (attempts < 100)
        {
            if (!enabled)
            {
                yield break;
            }
            float distance = UnityEngine.Random.Range(minDistance, maxDistance);
            position = preferredSpawnPosition + new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 0, UnityEngine.Random.Range(-0.5f, 0.5f)).normalized * distance;

            // This checks against all buildings. Will be much heavier if we ever get a lot of buildings
            if (MapGenerator.CityGenerator.current.IsSpawnable(position) && !Physics.CheckSphere(position, 0.55f, LayerMask.GetMask("BuildingCollider")))
            {
                lastSpawnPosition = position;
                AIAgent ai = Instantiate(pref, position, Quaternion.identity);
                // The miniboss is added to the list while still inactive; UpdateAI only removes it
                // once its health is also at or below zero.
                ai.gameObject.SetActive(false);
                ai.enemyController.health = ai.enemyController.baseHealth;
                minibosses.Add(ai);
                TeleportSpawner spawner = Pool.Instantiate<TeleportSpawner>(Singleton<Core>.Instance.enemyDatabase.teleportSpawner);
                spawner.transform.position = position;
                spawner.spawnObjects.Add(ai);
                spawner.gameObject.SetActive(true);
                yield break;
            }
            yield return null;

            attempts++;
        }
        yield break;
    }

    /// <summary>
    /// Sends the single artillery grenadier, unless it is already active. It searches up to 32
    /// frames on a ring three times wider than regular squads: with a largest camera corner
    /// coordinate of 10, the radius is 34 rather than 14.
    /// </summary>
    public IEnumerator SpawnArtilleryGrenadier()
    {
        if (artilleryGrenadier.gameObject.activeSelf) yield break;
        Debug.Log("Searching for suitable spawn point for artillery grenadier");
        int attempts = 32;
        while (attempts > 0)
        {
            attempts--;

            Vector2[] corners = Singleton<CameraController>.Instance.GetScaledCorners(1);
            float threshold = SpawnThreshold(corners) * 3 + 4;
            Vector3 position = preferredSpawnPosition + new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 0, UnityEngine.Random.Range(-0.5f, 0.5f)).normalized * threshold;
            if (MapGenerator.CityGenerator.current.IsSpawnable(position))
            {
                artilleryGrenadier.transform.position = position;
                artilleryGrenadier.transform.rotation = Quaternion.identity;
                artilleryGrenadier.OnReuse(null);
                artilleryGrenadier.gameObject.SetActive(true);
                artilleryGrenadier.AssignJob(new ArtilleryGrenadierAI(), null, null);
                Debug.Log("Artillery spawn point found!");
                // The cooldown starts only on a successful placement, so a failed search leaves
                // artillery available.
                lastArtilleryTime = Time.time + Session.current.currentLevel.difficultyInfo.artilleryCooldown;
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Same search as SpawnArtilleryGrenadier for the spear grenadier, started by DropDome; a
    /// successful placement starts the dome cooldown instead of the artillery one.
    /// </summary>
    public IEnumerator SpawnSpearGrenadier()
    {
        if (spearGrenadier.gameObject.activeSelf) yield break;
        int attempts = 32;
        while (attempts > 0)
        {
            attempts--;
            Vector2[] corners = Singleton<CameraController>.Instance.GetScaledCorners(1);
            float threshold = SpawnThreshold(corners) * 3 + 4;
            Vector3 position = preferredSpawnPosition + new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 0, UnityEngine.Random.Range(-0.5f, 0.5f)).normalized * threshold;
            if (MapGenerator.CityGenerator.current.IsSpawnable(position))
            {
                spearGrenadier.transform.position = position;
                spearGrenadier.transform.rotation = Quaternion.identity;
                spearGrenadier.OnReuse(null);
                spearGrenadier.gameObject.SetActive(true);
                spearGrenadier.AssignJob(new ArtilleryGrenadierAI(), null, null);
                lastDomeTime = Time.time + Session.current.currentLevel.difficultyInfo.domeCooldown;
                yield break;
            }
            yield return null;
        }
    }


    public void GateDome_DropArtillery()
    {
        StrikeArtillery();
    }

    /// <summary>
    /// Attempts to send the artillery grenadier. Without force, it needs the cooldown to have
    /// passed, a positive artilleryAmount and a roll below artilleryFrequency percent, for example
    /// a 25% chance at frequency 25.
    /// </summary>
    public void StrikeArtillery(bool force = false)
    {
        if (Singleton<Game>.Instance.gameState != Game.GameState.Running) return;
        if (!enabled) return;
        if (!artilleryAllowed) return;
        if (force || (Time.time > lastArtilleryTime && Session.current.currentLevel.difficultyInfo.artilleryAmount > 0 && UnityEngine.Random.value < 0.01f * Session.current.currentLevel.difficultyInfo.artilleryFrequency))
        {
            StartCoroutine(SpawnArtilleryGrenadier());
        }
    }

    /// <summary>
    /// Runs a direct strike after delay seconds, bypassing the grenadier and the cooldown.
    /// </summary>
    public void StartArtilleryStrike(float delay = 0)
    {
        StartCoroutine(StrikeArtilleryDelayed(delay));
    }

    IEnumerator StrikeArtilleryDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Checked after the wait because OnGameEnd may have disabled artillery during it.
        if (artilleryAllowed)
        {
            ArtilleryStrike strike = Instantiate(artilleryStrikePrefab);
            // Rounds start 50 units above the players' average position; the strike object is
            // destroyed 60 seconds later whether or not it has finished.
            strike.Strike(Singleton<Game>.Instance.AveragePlayerPosition() + Vector3.up * 50, Session.current.currentLevel.difficultyInfo.artilleryAmount, 10, fireRate: Session.current.currentLevel.difficultyInfo.artilleryFireRate);
            Destroy(strike.gameObject, 60);
        }
    }

    /// <summary>
    /// Returns true only when the spear grenadier spawn was started, which tells OnThreatMaximized
    /// not to fire artillery as well. domeChance is a percentage: Random.Range(0, 100) yields 0 to
    /// 99, so 30 gives a 30% chance.
    /// </summary>
    public bool DropDome(bool forced = false)
    {
        if (Singleton<Game>.Instance.gameState != Game.GameState.Running) return false;
        if (Singleton<Tutorial>.Exists) return false;
        if (!enabled) return false;
        if (Time.time < lastDomeTime) return false;

        if (forced || UnityEngine.Random.Range(0, 100) < Session.current.currentLevel.difficultyInfo.domeChance)
        {
            StartCoroutine(SpawnSpearGrenadier());
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Places a dome after delay seconds unless the circle around position crosses any street
    /// gate's segment, in which case nothing is placed and no cooldown starts.
    /// </summary>
    IEnumerator PlaceDomeInternal(float delay, Vector3 position)
    {
        yield return new WaitForSeconds(delay);
        float diameter = Session.current.currentLevel.difficultyInfo.domeDiameter;

        Vector3 intersection, closestIntersection;
        for (int i = 0; i < gates.Length; i++)
        {
            if(MapGenerator.CityGenerator.LineIntersectsCircle(gates[i].point0, gates[i].point1, position, diameter, out intersection, out closestIntersection) > 0)
            {
                yield break;
            }
        }

        Instantiate(gateDomePrefab).Place(position, diameter, Session.current.currentLevel.difficultyInfo.domeLifetime, Session.current.currentLevel.difficultyInfo.domeDelay);
        if(UnityEngine.Random.Range(0,100) < Session.current.currentLevel.difficultyInfo.domeArtilleryChance)
        {
            StrikeArtillery();
        }
        // The dome cooldown is set here as well as in SpawnSpearGrenadier, so either path of
        // placing a dome delays the next one.
        lastDomeTime = Time.time + Session.current.currentLevel.difficultyInfo.domeCooldown;
    }

    public void PlaceDome(float delay)
    {
        StartCoroutine(PlaceDomeInternal(delay, Singleton<Game>.Instance.RandomPlayerPosition()));
    }

    /// <summary>
    /// The dome is always placed at ground height regardless of the height passed in.
    /// </summary>
    public void PlaceDome(Vector3 _position, float delay)
    {
        _position.y = 0f;
        StartCoroutine(PlaceDomeInternal(delay, _position));
    }

    /// <summary>
    /// Shuts the director down: damages static defences, aborts running strikes, blocks new
    /// artillery, destroys minibosses and active grenadiers, then stops all coroutines and disables
    /// the component so Update no longer runs.
    /// </summary>
    public void OnGameEnd()
    {
        foreach (StaticDefence staticDefence in staticDefences)
        {
            staticDefence.ReceiveDamage(100f);
        }
        ArtilleryStrike[] array = GameObject.FindObjectsOfType<ArtilleryStrike>();
        artilleryAllowed = false;
        for (int j = 0; j < array.Length; j++)
        {
            array[j].Abort();
        }
        for (int i = 0; i < minibosses.Count; i++)
        {
            minibosses[i].OnDestroyed();
        }
        if (artilleryGrenadier && artilleryGrenadier.gameObject.activeSelf)
        {
            artilleryGrenadier.OnDestroyed();
        }
        if (spearGrenadier && spearGrenadier.gameObject.activeSelf)
        {
            spearGrenadier.OnDestroyed();
        }
        StopAllCoroutines();
        enabled = false;
    }

    /// <summary>
    /// Starts a spawn cycle whose budget is the current threat minus the threat of living enemies.
    /// Example: threat 2 with 1.5 already alive gives 0.5 to fill; nothing spawns when living
    /// enemies meet or exceed threat.
    /// </summary>
    private void Spawn()
    {
        if(!Game.isRunning || spawningInProgress)
        {
            return;
        }

        // With no players the timer is pushed forward, so the next attempt waits another full
        // spawnRate.
        if (Singleton<Game>.Instance.players.Count == 0)
        {
            lastSpawnTime = Time.time;
            return;
        }

        var t = threat;
        if (availableEnemyTypes.Count <= 0)
        {
            Debug.LogError("There are no enemies meeting the difficulty range. Ping Jordan about the difficulty sheets. Ref " + MapGenerator.CityGenerator.current.levelInfo.name);
            return;
        }
        if (!spawningInProgress && isActiveAndEnabled)
        {
            float aliveEnemyDensity = 0;
            if(includeAliveEnemiesInActiveThreat)
            {
                AIAgent[] currentEnemies = activeAIAgents.GetComponentsInChildren<AIAgent>();
                for (int i = 0; i < currentEnemies.Length; i++)
                {
                    aliveEnemyDensity += currentEnemies[i].threatValue;
                }
            }

            //Limit spawning if density of enemies alive is already above threat of level
            if((t - aliveEnemyDensity) > 0)
            {
                StartCoroutine(SpawnAsync(t - aliveEnemyDensity));
            }
        }
    }

    /// <summary>
    /// Spawns _count agents from the pool whose head agent has the lowest threatValue, in squad
    /// slot positions around _position; all come from that one pool.
    /// </summary>
    public void Tutorial_SpawnEnemies(Vector3 _position, int _count = 3)
    {
        EnemySquad squad = EnemySquad.GetSquad();
        squad.transform.position = _position;
        
        int idOfLowestThreat = -1;
        float threat = 1000f;
        //Determine lowest threat in pools
        for (int i = 0; i < enemyPools.Length; i++)
        {
            if(enemyPools[i] != null && enemyPools[i].Count > 0)
            {
               float currentThreatInPool = enemyPools[i].Peek().threatValue;
               if(currentThreatInPool < threat)
               {
                    threat = currentThreatInPool;
                    idOfLowestThreat = i;
                }
            }
        }

        for (int i = 0; i < _count; i++)
        {
            AIAgent agent = enemyPools[idOfLowestThreat].Dequeue();
            agent.transform.position = squad.GetUnitPosition(i, 0.1f);
            agent.transform.rotation = Quaternion.identity;
            agent.OnReuse(squad);
            agent.transform.parent = instance.activeAIAgents;
            agent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Log prefix of the local time without padding, for example "9:5.7 : ".
    /// </summary>
    string timeSTR
    {
        get
        {
            DateTime time = System.DateTime.Now;
            return time.Hour + ":" + time.Minute + "." + time.Second + " : ";
        }
    }

    public bool isSpawning
    {
        get
        {
            return spawningInProgress;
        }
    }

    /// <summary>
    /// Same radius as the squad spawn ring, the largest camera corner coordinate plus 4.
    /// </summary>
    public float SpawnProtectionRadius()
    {
        Vector2[] corners = Singleton<CameraController>.Instance.GetScaledCorners(1);
        return SpawnThreshold(corners) + 4;
    }

    /// <summary>
    /// Main spawn coroutine. spawningInProgress blocks overlapping cycles until it ends. It first
    /// tries up to 10 frames for a spawnable ring point far enough from the players, then fills
    /// threatToFill in runs of one type. The squad is activated and lastSpawnTime stamped at the
    /// end, even when no point was found.
    /// </summary>
    IEnumerator SpawnAsync(float threatToFill)
    {
        int previousEnemyType = -1;
        EnemySquad squad = EnemySquad.GetSquad();
        spawningInProgress = true;
        Vector3 spawnPosition = preferredSpawnPosition;
        bool spawnPointFound = false;

        int attempts = 0;

        while (attempts < 10)
        {
            Vector2[] corners = Singleton<CameraController>.Instance.GetScaledCorners(1);
            float threshold = SpawnThreshold(corners) + 4;
            spawnPosition = preferredSpawnPosition + new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 0, UnityEngine.Random.Range(-0.5f, 0.5f)).normalized * threshold;
            if (MapGenerator.CityGenerator.current.IsSpawnable(spawnPosition) && Vector3.Distance(spawnPosition, Singleton<Game>.Instance.AveragePlayerPosition()) > enemySpawnProtectionThreshold * 0.95f)
            {
                spawnPointFound = true;
                lastSpawnPosition = spawnPosition;
                break;
            }
            yield return null;
            attempts++;
        }

        if(spawnPointFound)
        {
            squad.transform.position = spawnPosition;
            float spawnedThreat = 0;
            attempts = 0;
            int unitID = 0;
            int squadSize = 0;
            int failedAttempts = 0;
            // attempts counts units left in the current run of one type; when it reaches zero a
            // new type is picked. The loop also stops at the enemy cap or after more than 10
            // failed placements.
            while (spawnedThreat < threatToFill && !enemyCountMaxed)
            {
                squad.transform.position = spawnPosition;
                if (failedAttempts > 10) break;
                if (attempts <= 0)
                {
                    // unitTypeBalance is the chance of preferring ranged; the preference is
                    // flipped when the wanted kind has no eligible types.
                    bool preferRanged = UnityEngine.Random.value <= Session.current.currentLevel.difficultyInfo.unitTypeBalance;
                    if(!preferRanged && !meleeAvailable)
                    {
                        preferRanged = true;
                    }
                    else if(preferRanged && !rangedAvailable)
                    {
                        preferRanged = false;
                    }

                    int failedEnemyTypeAttempts = 0;
                    // Picks a random type that differs from the previous run and matches the
                    // preference, unless only one type exists. The check on the fifteenth pass
                    // ends the cycle, so at most 14 picks are tried.
                    while (failedEnemyTypeAttempts < 16)
                    {
                        failedEnemyTypeAttempts++;
                        if(failedEnemyTypeAttempts >= 15)
                        {
                            squad.transform.position = spawnPosition;
                            squad.Activate();
                            spawningInProgress = false;
                            yield break;
                        }

                        unitID = availableEnemyTypes[UnityEngine.Random.Range(0, availableEnemyTypes.Count)];
                        // A new run spawns up to the prefab's preferredSquadSize units of that
                        // type.
                        attempts = enemyPrefabs[unitID].preferredSquadSize;

                        //Previous type is not the same, and available types have more than one type to chose from                        
                        if (availableEnemyTypes.Count == 1 || (unitID != previousEnemyType && ((preferRanged && enemyPrefabs[unitID].combatType == AIAgent.CombatType.Ranged) || (!preferRanged && enemyPrefabs[unitID].combatType != AIAgent.CombatType.Ranged))))
                        {
                            previousEnemyType = unitID;
                            break;
                        }
                        yield return null;
                    }
                }
                else
                {
                    Vector3 unitPosition = squad.GetUnitPosition(squadSize, 0.1f); 
                    if (gardador.Pathfinding.PathfindingService.IsWalkable(unitPosition))
                    {

                        // A slot in camera view ends the whole fill loop, not just this unit, so
                        // enemies never appear on screen.
                        if (Singleton<CameraController>.Instance.IsVisible(unitPosition))
                        {
                            break;
                        }
                        
                        // An empty pool forces a new type pick and counts as a failure.
                        if (enemyPools[unitID].Count == 0)
                        {
                            attempts = 0;
                            failedAttempts++;
                            continue;
                        }

                        AIAgent agent = instance.enemyPools[unitID].Dequeue();
                        agent.transform.position = unitPosition;
                        agent.transform.rotation = Quaternion.identity;
                        agent.OnReuse(squad);
                        agent.transform.parent = instance.activeAIAgents;
                        agent.gameObject.SetActive(true);
                        spawnedThreat += agent.threatValue;
                        attempts--;
                        squadSize++;
                        yield return null;
                    }
                    else
                    {
                        failedAttempts++;
                        yield return null;
                    }
                }
            }
        }
        squad.transform.position = spawnPosition;
        squad.Activate();
        spawningInProgress = false;
        lastSpawnTime = Time.time;
    }

    /// <summary>
    /// Older spawn routine that picks one random type, finds a ring point at least a third of the
    /// protection threshold away, and spawns a squad sized threatToFill / threatValue + 1. Example:
    /// budget 3 and unit threat 2 give (int)2.5 = 2 units. Every exit clears spawningInProgress.
    /// </summary>
    IEnumerator Spawner(float threatToFill)
    {
        float spawnedThreat = 0;
        Vector3 lastSpawnPosition = preferredSpawnPosition;

        int attempts = 16;

        while (spawnedThreat < threatToFill)
        {
            --attempts;
            if(attempts <= 0)
            {
                lastSpawnTime = Time.time;
                spawningInProgress = false;
                Debug.Log(timeSTR + "Did not find suitable unit to spawn in 16 retries. Skipping.");
                yield break;
            }


            int enemyTypeToSpawn = availableEnemyTypes[UnityEngine.Random.Range(0, availableEnemyTypes.Count)];

            Debug.Log(timeSTR + "Attempting to spawn " + enemyPrefabs[enemyTypeToSpawn] + " units. Threat to fill = " + threatToFill);
            if (instance.enemyPools[enemyTypeToSpawn].Count > 0)
            {
                EnemySquad squad = EnemySquad.GetSquad();
                int attempts2 = 32;

                Vector3 spawnPosition;

                while (true)
                {
                    --attempts2;

                    if (attempts2 <= 0)
                    {
                        squad.Activate();
                        lastSpawnTime = Time.time;
                        spawningInProgress = false;
                        Debug.Log(timeSTR + "No spawn point found in 32  attempts. Skipping.");
                        yield break;
                    }

                    Vector2[] corners = Singleton<CameraController>.Instance.GetScaledCorners(1);
                    float threshold = SpawnThreshold(corners) + 4;
                    spawnPosition = preferredSpawnPosition + new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 0, UnityEngine.Random.Range(-0.5f, 0.5f)).normalized * threshold;
                    if (MapGenerator.CityGenerator.current.IsSpawnable(spawnPosition) && Vector3.Distance(spawnPosition, lastSpawnPosition) > enemySpawnProtectionThreshold * 0.33f)
                    {
                        lastSpawnPosition = spawnPosition;
                        Debug.Log(timeSTR + "Spawn point found. Proceeding to spawning " + enemyPrefabs[enemyTypeToSpawn] + " units");
                        break;
                    }

                    yield return null;
                }
                squad.transform.position = spawnPosition;
                squad.Activate();
                Vector3 firstUnitPosition = squad.GetUnitPosition(0, 1f);
                if (gardador.Pathfinding.PathfindingService.IsWalkable(firstUnitPosition))
                {
                    AIAgent agent = instance.enemyPools[enemyTypeToSpawn].Dequeue();
                    agent.transform.position = squad.GetUnitPosition(0, 1f);
                    agent.transform.rotation = Quaternion.identity;
                    agent.OnReuse(squad);
                    agent.transform.parent = instance.activeAIAgents;
                    agent.gameObject.SetActive(true);
                    int squadSize = (int)(threatToFill / agent.threatValue + 1);
                    spawnedThreat += agent.threatValue;
                    Debug.Log(timeSTR + "Squad size = " + squadSize);
                    Debug.Log(timeSTR + "First unit of " +  enemyPrefabs[enemyTypeToSpawn] + " squad spawned");
                    //Spawn rest of the squad
                    for (int i = 0; i < squadSize - 1; i++)
                    {
                        if (instance.enemyPools[enemyTypeToSpawn].Count > 0)
                        {
                            firstUnitPosition = squad.GetUnitPosition(i + 1, 1f);
                            if (gardador.Pathfinding.PathfindingService.IsWalkable(firstUnitPosition))
                            {
                                agent = instance.enemyPools[enemyTypeToSpawn].Dequeue();
                                agent.transform.position = firstUnitPosition;
                                agent.transform.rotation = Quaternion.identity;
                                agent.OnReuse(squad); 
                                agent.transform.parent = instance.activeAIAgents;
                                agent.gameObject.SetActive(true);
                                spawnedThreat += agent.threatValue;
                                Debug.Log(timeSTR + "Unit " + (i + 1) + "/" + (squadSize - 1) + " spawned.(" + enemyPrefabs[enemyTypeToSpawn] + ")");
                            }
                            else
                            {
                                Debug.Log(timeSTR + "Unit " + (i + 1) + " at unspawnable position.(" + enemyPrefabs[enemyTypeToSpawn] + ")");
                            }
                            yield return new WaitForSeconds(0.05f);
                        }
                        else
                        {
                            Debug.Log(timeSTR + "Out of " + enemyPrefabs[enemyTypeToSpawn] + " units to spawn. Finalizing the squad.");
                            spawningInProgress = false;
                            yield break;
                        }
                    }
                    Debug.Log(timeSTR + squadSize + " " + enemyPrefabs[enemyTypeToSpawn] + " units succesfully spawned.");
                    spawningInProgress = false;
                }
                else
                {
                    spawningInProgress = false;
                    Debug.Log("Squad first agent at unspawnable position. Skipping spawn routine");
                }

                yield break;
            }
            else
            {
                spawningInProgress = false;
                Debug.Log(timeSTR + "No suitable units to spawn. Skipping.");
                yield break;
            }
        }
        Debug.Log(timeSTR + "Spawn cycle done");
        spawningInProgress = false;
    }

    /// <summary>
    /// Largest x or y coordinate among the camera corners, never below 0. Example: corners (-12,
    /// -7) and (12, 7) give 12; the spawn ring radius is this plus 4.
    /// </summary>
    float SpawnThreshold(params Vector2[] corners)
    {
        float threshold = 0f;
        for (int i = 0; i < corners.Length; i++)
        {
            threshold = Mathf.Max(threshold, corners[i].x, corners[i].y);
        }
        return threshold;
    }

    /// <summary>
    /// Returns the spawnable patrol point with the smallest squared distance to position, or null
    /// when none is spawnable.
    /// </summary>
    PatrolPoint GetNearestSpawnable(Vector3 position)
    {
        float nearestDistance = float.MaxValue;
        PatrolPoint nearestSpawnable = null;
        for (int i = 0; i < patrolPoints.Length; i++)
        {
            if (patrolPoints[i].isSpawnable)
            {
                float distanceSqrMagnitude = (position - patrolPoints[i].transform.position).sqrMagnitude;
                if (distanceSqrMagnitude < nearestDistance)
                {
                    nearestDistance = distanceSqrMagnitude;
                    nearestSpawnable = patrolPoints[i];
                }
            }
        }
        return nearestSpawnable;
    }

    /// <summary>
    /// Shows the current spawn point as a magenta sphere in the editor.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawSphere(preferredSpawnPosition, 3f);
    }

    /// <summary>
    /// Per-squad drip spawner. Update returns true while it wants to be called again, and places at
    /// most one unit every 0.05 seconds.
    /// </summary>
    class SpawnQueue
    {
        public int[] enemyTypes;
        public int count;
        public EnemySquad squad;
        int _groupSize = 0;
        float lastSpawnTime = 0;
        public bool Update()
        {
            if (count <= 0)
            {
                return false;
            }
            if (Time.time > lastSpawnTime + 0.05f)
            {
                lastSpawnTime = Time.time;
                // Random point within one unit of the squad, flattened and truncated toward zero
                // on x and z: 3.7 becomes 3 and -2.4 becomes -2.
                Vector3 position = squad.transform.position + UnityEngine.Random.insideUnitSphere;
                position.y = 0;
                position.x = (int)position.x;
                position.z = (int)position.z;
                // Unwalkable or visible points skip this tick but keep the queue alive for another
                // try.
                if(!gardador.Pathfinding.PathfindingService.IsWalkable(position) || Singleton<CameraController>.Instance.IsVisible(position))
                {
                    return true;
                }
                int enemyType = enemyTypes[UnityEngine.Random.Range(0, enemyTypes.Length)];
                if (MasterAI.instance.enemyPools[enemyType].Count > 0)
                {
                    AIAgent agent = MasterAI.instance.enemyPools[enemyType].Dequeue();
                    agent.transform.position = position;
                    agent.transform.rotation = Quaternion.identity;
                    agent.OnReuse(squad);
                    agent.transform.parent = MasterAI.instance.activeAIAgents;
                    agent.gameObject.SetActive(true);
                }
                else
                {
                    squad.Activate();
                    return false;
                }
            }
            else
            {
                return true;
            }
            if (count == 0)
            {
                squad.Activate();
            }
            return count > 0;
        }
    }
}
