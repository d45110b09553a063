/*
 * Groups AIAgent units into pooled squads that move as one pathfinding body and hold their members
 * in a grid formation around it. Squads come from a static pool that is built on demand: GetSquad
 * pops and resets one, AddUnit fills it, and Activate marks it ready and gives members their base
 * jobs. A squad goes back to the pool once it is ready and empty. When a member reports a player
 * in range, OnEnemyAtRange may split off units of that member's type into a new squad, then
 * switches the remaining members to attack jobs by combat type.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using gardador.AI;
using gardador.Pathfinding;

public class EnemySquad : AIJobHandler
{
    /// <summary>
    /// Number of slots per formation row in GetUnitPosition, where it is used as a divisor and
    /// modulus, so it must stay above zero.
    /// </summary>
    public int lineWidth = 3;
    public float spacing = 1f;
    
    /// <summary>
    /// Order matters here, because each member's squadInternalID is its index in this list and
    /// picks its formation slot.
    /// </summary>
    public List<AIAgent> members;

    private Vector3 flankPosition;
    private PathfindingAgent pathFinder;

    /// <summary>
    /// Shared by every squad and built on the first GetSquad call.
    /// </summary>
    private static SquadManager squadManager;
    /// <summary>
    /// Drops the shared pool so the next GetSquad builds a new one with fresh squad objects.
    /// </summary>
    public static void Cleanup()
    {
        squadManager = null;
    }

    public static EnemySquad GetSquad()
    {
        if (squadManager == null)
            squadManager = new SquadManager();

        return squadManager.Pop();
    }

    /// <summary>
    /// Set by SquadManager; Push ignores a squad that already has this flag, so it cannot be queued
    /// twice.
    /// </summary>
    public bool isPooled
    {
        get; internal set;
    }

    /// <summary>
    /// Stays true only while every added unit has the same runtime type as the unit added before
    /// it.
    /// </summary>
    public bool isSingleType
    {
        get; private set;
    }

    /// <summary>
    /// False while pooled or being filled, and set by Activate; LateUpdate, RemoveUnit and
    /// OnEnemyAtRange only pool the squad or react to targets once it is true.
    /// </summary>
    public bool isReady
    {
        get; private set;
    }

    public PlayerController primaryTarget;

    public float walkSpeed;
    public float runSpeed;
    public float movementSpeed;

    /// <summary>
    /// Static, so each sign flip in OnEnemyAtRange affects all squads.
    /// </summary>
    private static int spinDirection = -1;

    private float destroyTimer;
    public float attackAngle;
    private float engageRadius;

    public bool idleMode = false;

    private void Awake()
    {
        members = new List<AIAgent>();
    
        // The speed of 100 set here is overwritten every frame in Update from movementSpeed.
        pathFinder = gameObject.AddComponent<PathfindingAgent>();
        pathFinder.movementSpeed = 100;
        pathFinder.radius = 2f;
        pathFinder.goStraightToGoalWhenPossible = false;
        pathFinder.useTrailing = true;
    }

    private void Start()
    {
        
    }

    protected override void Update()
    {
        pathFinder.movementSpeed = movementSpeed;        

        base.Update();
    
    }

    private void LateUpdate()
    {       
        // An empty, ready squad returns to the pool, except while MasterAI reports it is spawning.
        if(members.Count <= 0 && ! MasterAI.Instance.isSpawning && isReady)
        {
            squadManager.Push(this);
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, 5f);
        Gizmos.DrawSphere(transform.position, 1f);

        Gizmos.color = Color.cyan;
        for (int i = 0; i < members.Count; i++)
        {
            Gizmos.DrawSphere(GetUnitPosition(members[i]), 0.5f);
        }
    }

    /// <summary>
    /// Called by SquadManager.Push after enqueueing; it drops the target, jobs, members, path and
    /// coroutines so nothing from the old use carries over.
    /// </summary>
    internal void OnPooled()
    {
        isReady = false;
        primaryTarget = null;
        AbortAll();
        members.Clear();
        pathFinder.Clear();
        StopAllCoroutines();
    }

    /// <summary>
    /// Resets the values that AddUnit aggregates. runSpeed and walkSpeed start at 1000 so that Min
    /// takes the first unit's values, and spacing and engageRadius start at 0 so that Max keeps the
    /// largest. attackAngle gets a fresh random offset in [-0.5, 0.5].
    /// </summary>
    internal void OnReuse()
    {
        AbortAll();
        movementSpeed = 0;
        runSpeed = 1000f;
        walkSpeed = 1000f;
        engageRadius = 0;
        spacing = 0;
        isSingleType = true;
        attackAngle = Random.Range(-0.5f, 0.5f);
        primaryTarget = null;
        pathFinder.useTrailing = true;
        isReady = false;
        lineWidth = 3;
        pathFinder.movementSpeed = 0;
    }

    /// <summary>
    /// Call after AddUnit. It enables the object (pooled squads are inactive), marks the squad
    /// ready, resets the path and reassigns base jobs to every member, widening spacing to the
    /// largest member formationSpacing.
    /// </summary>
    public void Activate()
    {
        gameObject.SetActive(true);
        lineWidth = 3;
        primaryTarget = null;
        isReady = true;
        pathFinder.radius = 2f;
        pathFinder.Clear();
        pathFinder.Reset();

        for (int i = 0; i < members.Count; i++)
        {
            members[i].AssignJob(new UnitBaseBehavior());
            members[i].AddJob(new MovementSteering());
            spacing = Mathf.Max(spacing, members[i].formationSpacing);
        }
    }

    public void AddUnit(AIAgent unit)
    {
        // The count before adding equals the new index, which keeps IDs dense from 0.
        unit.squadInternalID = members.Count;

        // Only the last member is compared, so any type change along the list clears the flag.
        if (members.Count > 0 && unit.GetType() != members[members.Count - 1].GetType())
        {
            isSingleType = false;
        }

        members.Add(unit);
        spacing = Mathf.Max(spacing, unit.formationSpacing);
        runSpeed = Mathf.Min(runSpeed, unit.runSpeed);
        walkSpeed = Mathf.Min(walkSpeed, unit.walkSpeed);
        engageRadius = Mathf.Max(engageRadius, unit.engageRadius);
        unit.squad = this;
        unit.AssignJob(new UnitBaseBehavior());
        unit.AddJob(new MovementSteering());
    }

    public void RemoveUnit(AIAgent unit)
    {
        try
        {
            members.Remove(unit);
        }
        catch
        {
            Debug.Log("Unit " + unit.gameObject.name + " is not member of this squad! Still trying to remove, idiot..");
        }
        
        unit.squad = null;

        // If this removes the last member of a ready squad, the squad is pooled and no renumbering
        // happens.
        if(members.Count == 0 && isReady)
        {
            squadManager.Push(this);
            return;
        }

        // Renumbers the survivors so their slots close the gap left by the removed unit.
        for (int i = 0; i < members.Count; i++)
        {
            members[i].squadInternalID = i;
        }
    }

    public Vector3 GetUnitPosition(AIAgent unit)
    {
        return GetUnitPosition(unit.squadInternalID);
    }

    /// <summary>
    /// Lays slots out in rows of lineWidth, with x applied along transform.forward and z along
    /// transform.right. For example, index 4 with lineWidth 3 and spacing 2 gives x = 1*2 - 1.5*2 =
    /// -1 and z = (4/3 = 1)*2 = 2, so the slot is 2 units right of the squad origin and 1 unit
    /// back.
    /// </summary>
    public Vector3 GetUnitPosition(int index, float multiplier = 1f)
    {
        float x = ((index % lineWidth) * spacing * multiplier) - ((lineWidth * 0.5f) * spacing * multiplier); 
        float z = ((index / lineWidth) * spacing * multiplier);

        return transform.position + transform.right * z + transform.forward * x;
    }

    /// <summary>
    /// Ignored until ready, in idle mode, when the squad is empty, or when the target is inactive
    /// or already the primary target.
    /// </summary>
    public void OnEnemyAtRange(AIAgent sender, PlayerController target)
    {
        if (!isReady)
            return;

        if (idleMode)
            return;

        if (members == null || members.Count == 0)
            return;

        if (target == primaryTarget || !target.isActive)
            return;

        primaryTarget = target;
        
        // Splits by the reporting unit's type, so members may shrink before jobs are assigned
        // below.
        EnemySquad newSquad = Split(sender);

        spinDirection *= -1;

        // Spacing restarts at 0 and becomes the largest attackFormationSpacing among the remaining
        // members.
        spacing = 0f;

        for (int i = 0; i < members.Count; i++)
        {
            spacing = Mathf.Max(spacing, members[i].attackFormationSpacing);

            // Shield units share the melee job, and any other combat type keeps its current job.
            switch (members[i].combatType)
            {
                case AIAgent.CombatType.Suicidal:
                    members[i].AssignJob(new SuicideAttack() { attackTarget = target.transform });
                    break;
                case AIAgent.CombatType.Melee:
                case AIAgent.CombatType.Shield:
                    members[i].AssignJob(new MeleeAI() { frequency = 0.1f });
                    break;
                case AIAgent.CombatType.Ranged:
                    members[i].AssignJob(new RangedAI() { frequency = 0.1f });
                    break;
            }
        }
    }

    /// <summary>
    /// Keeps the first preferedSplitCount+1 members and moves the rest, taken from the end, to a
    /// new squad. For example, 6 members at ratio 0.5 give preferedSplitCount = 6 - 3 = 3, so the
    /// loop runs for i = 5 and 4: two units move and four stay. Squads under 4 members return this,
    /// as does a preferedSplitCount of Count - 1.
    /// </summary>
    public EnemySquad Split(float ratio = 0.5f, bool splitUnderPreferredCount = false)
    {
        if (members.Count < 4)
        {
            return this;
        }

        ratio = Mathf.Clamp(ratio, 0f, 1f);
        int preferedSplitCount = members.Count - (int)(members.Count * ratio);
                

        if (preferedSplitCount == members.Count - 1)
        {
            return this;
        }
         
        EnemySquad newSquad = GetSquad();
        newSquad.transform.position = transform.position;

        // Takes units from the tail, so no index shifts under the loop.
        for (int i = members.Count - 1; i > preferedSplitCount; i--)
        {            
            newSquad.AddUnit(members[members.Count - 1]);
            members.RemoveAt(members.Count - 1);
        }

        newSquad.Activate();
        return newSquad;
    }

    /// <summary>
    /// A mixed squad gives all members of exactly the sender's runtime type to a new squad; a
    /// single-type squad falls back to a half split.
    /// </summary>
    public EnemySquad Split(AIAgent unit)
    {
        System.Type t = unit.GetType();

        if (isSingleType)
            return (Split(0.5f, false));

        EnemySquad newSquad = GetSquad();
        newSquad.transform.position = transform.position;

        // Iterates backwards so that RemoveAt does not skip the next element.
        for (int i = members.Count - 1; i > -1; i--)
        {
            if (members[i].GetType() == t)
            {
                newSquad.AddUnit(members[i]);
                members.RemoveAt(i);
            }
        }

        // If nothing matched, the unused squad goes back to the pool and this squad is returned
        // instead.
        if(newSquad.members.Count == 0)
        {
            squadManager.Push(newSquad);
            return this;
        }

        for (int i = 0; i < members.Count; i++)
        {
            members[i].squadInternalID = i;
        }

        newSquad.Activate();
        return newSquad;
    }

    /// <summary>
    /// The loop ends only if each OnDestroyed call shrinks members; afterwards the squad is pooled
    /// whether or not it was ready.
    /// </summary>
    public void OnGameEnded()
    {
        while(members.Count > 0)
        {
            members[members.Count - 1].OnDestroyed();
        }

        squadManager.Push(this);
    }

    /// <summary>
    /// A first-in, first-out pool of EnemySquad components parented under one "Enemy Squads"
    /// object; it starts with 10 and grows by one whenever it is empty.
    /// </summary>
    class SquadManager
    {

        private Queue<EnemySquad> pool;
        private GameObject squadContainer;

        internal SquadManager()
        {
            pool = new Queue<EnemySquad>();
            Create(10);            
        }

        private void Create(int count)
        {
            if (!squadContainer)
            {
                squadContainer = new GameObject("Enemy Squads");
            }

            for (int i = 0; i < count; i++)
            {
                EnemySquad instance = new GameObject("EnemySquad")
                {
                    transform = { parent = squadContainer.transform }
                }.AddComponent<EnemySquad>();

                
                Push(instance);
            }
        }

        /// <summary>
        /// The steps run in this order: set the flag, enqueue, clear state, then deactivate the
        /// GameObject.
        /// </summary>
        internal void Push(EnemySquad squad)
        {
            if (squad.isPooled)
                return;

            squad.isPooled = true;
            pool.Enqueue(squad);
            squad.OnPooled();
            squad.gameObject.SetActive(false);
        }

        /// <summary>
        /// The returned squad is still inactive and not ready until Activate is called.
        /// </summary>
        internal EnemySquad Pop()
        {
            if (pool.Count == 0)
                Create(1);

            EnemySquad pooled = pool.Dequeue();
            pooled.isPooled = false;
            pooled.OnReuse();
            return pooled;
        }

    }
}
