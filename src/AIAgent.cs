/*
 * Base behaviour for a pooled enemy unit. It tracks its own movement, turns toward a blended look
 * direction, tells its squad when an active player comes near, and returns itself to the MasterAI
 * pool after staying off-screen too long. Update derives velocity from the change in position and
 * pins the unit to y = 0 before the job handler runs. LateUpdate rotates the unit, scans for
 * players every 0.1 s, rebuilds on-screen state from the child renderers and advances the despawn
 * timer. OnReuse resets a unit taken from the pool, and OnDestroyed takes it out of its squad and
 * hands it back; the attack methods are meant for subclasses to override.
 */
using System.Collections;
using gardador.Pathfinding;
using gardador.AI;
using UnityEngine;
using Random = UnityEngine.Random;

public class AIAgent : AIJobHandler
{
    /// <summary>
    /// Besides skipping the pool, a true value also exempts the unit from the off-screen despawn
    /// countdown in LateUpdate.
    /// </summary>
    [Tooltip("Instructs Master AI to not use pool on this unit. Used to create special cases such as artillery grenadier")]
    public bool doNotPool;

    public Animator animator;
    /// <summary>
    /// UnitBaseBehavior switches on this value for turning and attacking; it adds attack jobs only
    /// for Melee and Ranged.
    /// </summary>
    public enum CombatType
    {
        Suicidal,
        Melee,
        Shield,
        Ranged /* ranged attack, range dependent on shot range */
    }

    /// <summary>
    /// Set in Start if the object has a Miniboss component; a non-null value exempts the unit from
    /// the off-screen despawn and is passed to PoolAIAgent.
    /// </summary>
    private Miniboss miniboss;


    [Tooltip("Threat value used to calculate enemy quantites based on level difficulty on spawn cycle")]
    public float threatValue = 1.0f;

    /// <summary>
    /// Returns true when can be seen on by the camera.
    /// </summary>
    public bool isVisible { get; private set; }

    /// <summary>
    /// Kept normalized by SetLookDirection; LateUpdate rotates toward it and falls back to
    /// transform.forward when it is zero.
    /// </summary>
    protected Vector3 preferredLookDirection;

    /// <summary>
    /// Filled in Start, or later on demand by the enemyController getter.
    /// </summary>
    protected EnemyController _enemyController;

    /// <summary>
    /// This unit combat type
    /// </summary>
    public CombatType combatType;

    /// <summary>
    /// Index in global agent pool
    /// </summary>
    [HideInInspector]
    public int poolIndex;

    /// <summary>
    /// Internal ID (as in index) in an assigned squad
    /// </summary>
    [HideInInspector]
    public int squadInternalID;

    /// <summary>
    /// Squad this unit is assigned to. Can be null.
    /// </summary>
    [HideInInspector]
    public EnemySquad squad;

    /// <summary>
    /// Layer mask used to test for LOS.
    /// Defaults to player, pathfinding block, pathfinding agent, building, level, invisible level geometry and default layers
    /// </summary>
    [HideInInspector]
    public LayerMask LOSMask;

    /// <summary>
    /// Percent chance, per detection in ScanForPlayers, of playing onSpotPlayerSounds; detection
    /// can fire every 0.1 s.
    /// </summary>
    [Range(0, 100)]
    public float onSpotPlayerSoundFrequency = 10;
    public SoundEffect onSpotPlayerSounds;
    /// <summary>
    /// Percent chance per OnDamaged call, scaled down by how full the MasterAI enemy cap is.
    /// </summary>
    [Range(0, 100)]
    public float onInjuredSoundFrequency = 10;
    public SoundEffect onInjuredSounds;
    [Tooltip("Formation tightness in roam mode. Smaller number means tighter formation")]
    public float formationSpacing = 2.5f;
    [Tooltip("Formation tightness in attack mode. Smaller number means tighter formation")]
    public float attackFormationSpacing = 1.75f;
    /// <summary>
    /// UnitBaseBehavior uses this for target weighting, path stopping distance, the distance band
    /// for ranged units and the range at which attack jobs are added.
    /// </summary>
    [Tooltip("Distance at which this AI agents attacks player")]
    public float engageRadius = 5f;
    [Tooltip("Walking speed")]
    public float walkSpeed;
    [Tooltip("Running speed")]
    public float runSpeed;
    /// <summary>
    /// Compared against the straight 3D distance to each active player in ScanForPlayers.
    /// </summary>
    [Tooltip("Distance at which unit can detect players thus setting the squad to attack formation")]
    public float detectRadius = 15;
    [Tooltip("Preferred number of units in squad")]
    public int preferredSquadSize = 6;
    public float lookDirectionThreshold = 0.2f;
    public float turnSpeed = 10;
    /// <summary>
    /// Current movement speed
    /// </summary>
    [HideInInspector]
    public float currentMovementSpeed;
    /// <summary>
    /// Null until Start runs; Update writes currentMovementSpeed into it every frame.
    /// </summary>
    protected internal PathfindingAgent pathfindingAgent;
    /// <summary>
    /// All child renderers, cached in Start; the unit counts as on-screen when any one of them is
    /// visible.
    /// </summary>
    private Renderer[] renderers;
    public Collider mainCollider;
    [Tooltip("Animation speed modifier")]
    public float movementSpeedModifier = 1.0f;

    protected Vector3 lastDirection = Vector3.right;

    private bool _isStarted;
    /// <summary>
    /// Time of the last ScanForPlayers call, used to limit scans to one every 0.1 s.
    /// </summary>
    float lastPathTime;
    Vector3 currentOffsetDirection = Vector3.zero;
    private Rigidbody body;
    /// <summary>
    /// Position from the previous Update, used to derive velocity.
    /// </summary>
    private Vector3 oldPosition;


    /// <summary>
    /// Blends the current direction toward d and normalizes the result, so a longer d pulls harder:
    /// from (0,0,1) with d = (10,0,0) and weight 0.5 the blend is (5,0,0.5), which is almost pure
    /// +x. A zero blend stays zero, and LateUpdate handles that case.
    /// </summary>
    public void SetLookDirection(Vector3 d, float weight = 0.5f)
    {
        preferredLookDirection = Vector3.Lerp(preferredLookDirection, d, weight).normalized;
    }

    protected Vector3 basePosition;
    protected Vector3 velocity;
    protected float walkAnimationWeight;
    /// <summary>
    /// Caches the component on first use; the Unity null check also refetches it if the cached
    /// reference has been destroyed.
    /// </summary>
    public EnemyController enemyController
    {
        get
        {
            if (_enemyController)
            {
                return _enemyController;
            }

            _enemyController = GetComponent<EnemyController>();
            return _enemyController;
        }
    }

    /// <summary>
    /// Awake()
    /// </summary>
    public virtual void Awake()
    {
        // ORs one bit for each named layer into the line-of-sight mask.
        LOSMask = 1 << LayerMask.NameToLayer("PlayerCharacter")
                  | 1 << LayerMask.NameToLayer("AIPathfindingBlock")
                  | 1 << LayerMask.NameToLayer("AIPathfindingAgent")
                  | 1 << LayerMask.NameToLayer("BuildingCollider")
                  | 1 << LayerMask.NameToLayer("LevelCollider")
                  | 1 << LayerMask.NameToLayer("InvisibleLevelGeometry")
                  | 1 << LayerMask.NameToLayer("Default");
    }

    /// <summary>
    /// Start()
    /// </summary>
    public virtual void Start()
    {
        // Initial facing is +z until a direction is blended in.
        preferredLookDirection = new Vector3(0, 0, 1);

        pathfindingAgent = GetComponent<PathfindingAgent>();
        _enemyController = GetComponent<EnemyController>();
        StartCoroutine(CheckDistanceToPlayers());
        body = GetComponent<Rigidbody>();
        // Units start at walking pace; other code may raise this to runSpeed.
        currentMovementSpeed = walkSpeed;

        renderers = GetComponentsInChildren<Renderer>();

        // A collider assigned in the inspector wins; otherwise the CapsuleCollider on the same
        // object is used.
        if (!mainCollider)
        {
            mainCollider = GetComponent<CapsuleCollider>();
        }

        miniboss = GetComponent<Miniboss>();
    }

    /// <summary>
    /// Blends the facing toward the pathfinding agent's current velocity with the default weight of
    /// 0.5.
    /// </summary>
    public void ApplyMovementRotation()
    {
        SetLookDirection(pathfindingAgent.currentVelocity);
    }

    protected override void Update()
    {
        pathfindingAgent.movementSpeed = currentMovementSpeed;

        // The velocity is the displacement divided by the frame time. When deltaTime is 0, for
        // example while paused, it divides by 1 instead, which avoids dividing by zero.
        velocity = (transform.position - oldPosition) / (Time.deltaTime > 0 ? Time.deltaTime : 1f);
        oldPosition = transform.position;
        // Pins the unit to the ground plane at y = 0 every frame.
        var p = transform.position;
        p.y = 0;
        transform.position = p;

        float velocityMagnitude = velocity.magnitude;
        // The target weight is movementSpeedModifier × clamp01(speed / 5). At speed 2.5 with a
        // modifier of 1 the target is 0.5, and at 60 fps the weight moves 20/60 ≈ 1/3 of the
        // remaining gap each frame. Any speed of 5 or more gives the full modifier.
        walkAnimationWeight = Mathf.Lerp(walkAnimationWeight, movementSpeedModifier * Mathf.Clamp01(velocityMagnitude / 5f), Time.deltaTime * 20f);

        // Keeps a NaN out of the animator input that subclasses read from this value.
        if (float.IsNaN(walkAnimationWeight))
        {
            walkAnimationWeight = 0;
        }

        // Runs after velocity and speed are set, so anything the handler's Update calls sees this
        // frame's values.
        base.Update();
    }

    protected override void LateUpdate()
    {
        // Quaternion.LookRotation cannot use a zero vector, so the current forward stands in for
        // it.
        if (preferredLookDirection.sqrMagnitude <= 0)
        {
            preferredLookDirection = transform.forward;
        }

        // Turns at no more than 300 degrees per second toward the preferred direction.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(preferredLookDirection, Vector3.up), Time.deltaTime * 300);

        if (Time.time > lastPathTime + 0.1F)
        {
            lastPathTime = Time.time;
            ScanForPlayers();
        }

        // On-screen state is rebuilt each frame; the first visible renderer also notifies the
        // tutorial, if there is one.
        isVisible = false;

        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i].isVisible == true)
            {
                isVisible = true;
                if (!Tutorial.Exists)
                {
                    break;
                }

                Tutorial.Instance.OnEnemyEnteredScreen();
                break;
            }
        }

        // The despawn timer only runs for units that are poolable and not minibosses, and only
        // when no tutorial exists. Off-screen time adds up, on-screen time subtracts, and the
        // total is clamped to [0, lifetime]. With a lifetime of 5, five straight seconds
        // off-screen call OnDestroyed.
        if (!Tutorial.Exists && !miniboss && !doNotPool)
        {
            if (!isVisible)
            {
                invisibleTime += Time.deltaTime;
            }
            else
            {
                invisibleTime = Mathf.Clamp(invisibleTime - Time.deltaTime, 0, MasterAI.Instance.invisibleEnemyLifeTime);
            }

            if (invisibleTime >= MasterAI.Instance.invisibleEnemyLifeTime)
            {
                OnDestroyed();
            }
        }

        base.LateUpdate();
    }

    /// <summary>
    /// Only squad members scan. The first active player inside detectRadius is reported to the
    /// squad, with a chance to play the spot sound, and the loop then stops, so players later in
    /// the list are not reported that tick.
    /// </summary>
    private void ScanForPlayers()
    {
        if (!squad)
        {
            return;
        }

        for (int i = 0; i < Game.Instance.players.Count; i++)
        {
            if (Game.Instance.players[i].isActive &&
                Vector3.Distance(transform.position, Game.Instance.players[i].transform.position) < detectRadius)
            {
                squad.OnEnemyAtRange(this, Game.Instance.players[i].GetComponent<PlayerController>());

                if (Random.Range(0, 100) < onSpotPlayerSoundFrequency && onSpotPlayerSounds.hasClip)
                {
                    onSpotPlayerSounds.Play(transform.position);
                }

                break;
            }
        }
    }

    /// <summary>
    /// Resets a pooled unit. Here squad is the parameter, not the field, and it may be null. The
    /// spawn position becomes basePosition, health and rigidbody motion are cleared, and AbortAll
    /// runs before the unit joins the new squad.
    /// </summary>
    public virtual void OnReuse(EnemySquad squad)
    {
        basePosition = transform.position;
        _isStarted = false;
        invisibleTime = 0;
        enemyController.RestoreHealth();
        if (body)
        {
            body.velocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }

        AbortAll();
        if (null != squad)
        {
            squad.AddUnit(this);
        }

        preferredLookDirection = transform.forward;
    }

    /// <summary>
    /// The sound chance is scaled by the fraction of free enemy slots. With a frequency of 10, 30
    /// active enemies and a cap of 40, the scale is 0.25 and the threshold 2.5, so the integer roll
    /// 0–99 passes on 0, 1 or 2, a 3% chance. A cap of 0 skips this entirely, which also avoids
    /// dividing by zero.
    /// </summary>
    public virtual void OnDamaged()
    {
        if (MasterAI.Instance.maxEnemyCount > 0)
        {
            // how many free slots available in ratio (0-1) 
            float availableSlots = 1.0f - (float)MasterAI.Instance.activeEnemyCount / (float)MasterAI.Instance.maxEnemyCount;

            // frequency randomised based on available (0-1) slots
            if (Random.Range(0, 100) < onInjuredSoundFrequency * availableSlots && onInjuredSounds.hasClip)
            {
                onInjuredSounds.Play(transform.position);
            }
        }
    }

    /// <summary>
    /// Called by game when game is over (when applicable).
    /// </summary>
    public virtual void OnDestroyed()
    {
        if (pathfindingAgent)
        {
            pathfindingAgent.Clear();
        }

        if (squad)
        {
            squad.RemoveUnit(this);
        }

        AbortAll();
        MasterAI.Instance.PoolAIAgent(this, miniboss);
    }

    [Tooltip("One of these will be played on death. Picked at random.")]
    public SoundEffect onDeathSounds;

    /// <summary>
    /// Plays 1 unit above the feet; returns quietly when no sound or clip is set.
    /// </summary>
    public virtual void OnDeath()
    {
        if (onDeathSounds == null)
        {
            return;
        }

        if (!onDeathSounds.hasClip)
        {
            return;
        }

        onDeathSounds.Play(transform.position + Vector3.up);
    }

    IEnumerator CheckDistanceToPlayers()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);
        }
    }

    /// <summary>
    /// In the editor, draws a line from the unit to its assigned slot in the squad.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (squad)
        {
            Gizmos.DrawLine(transform.position, squad.GetUnitPosition(this));
        }
    }

    /// <summary>
    /// Seconds spent off-screen, measured against MasterAI.invisibleEnemyLifeTime.
    /// </summary>
    private float invisibleTime;
    private float lastOffsetTime;
    protected float lastAttackTime;

    /// <summary>
    /// Reading this property uses up the attack: when the cooldown has passed it returns true and
    /// stamps lastAttackTime. With a cooldown of 1 and the last attack at t = 10, a read at 10.5
    /// gives false and a read at 11 gives true and restarts the cooldown.
    /// </summary>
    public virtual bool allowAttack
    {
        get
        {
            if (Time.time >= lastAttackTime + attackCooldown)
            {
                lastAttackTime = Time.time;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Time in seconds between attacks. Can be overriden by internal logic
    /// </summary>
    public float attackCooldown = 1.0f;

    public virtual bool allowSecondaryAttack
    {
        get { return true; }
    }

    /// <summary>
    /// The base unit has no attacks; every attack entry point reports Failure unless a subclass
    /// overrides it.
    /// </summary>
    internal virtual AIJobStatus AttackPrimary(Transform target)
    {
        return AIJobStatus.Failure;
    }

    internal virtual AIJobStatus AttackSecondary(Transform target)
    {
        return AIJobStatus.Failure;
    }

    internal virtual AIJobStatus AttackSpecial(Transform target)
    {
        return AIJobStatus.Failure;
    }
}
