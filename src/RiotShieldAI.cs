/*
 * A melee agent that starts an attack animation when a target is within attackRange but lands the
 * damage only after a fixed delay, checking the range again at that moment. AttackPrimary queues
 * one pending hit, and Update counts it down each frame through UpdateDelayedDamageDelivery, then
 * plays a sound or just stops particles depending on the outcome. OnReuse clears any pending hit
 * so a reused unit does not deliver stale damage.
 */
using UnityEngine;
using UnityEngine.AI;
using gardador.AI;

public class RiotShieldAI : AIAgent
{
    public float attackRange;
    public ParticleSystem onAttackParticles;
    public float attackDamage = 0.1f;

    private Vector3 lastPosition;
    private int movementSpeedHash;
    private int attackAnimationHash;

    [Tooltip("One of these will probably be played if attack succeeds")]
    public SoundEffect attackSuccessSounds;

    [Tooltip("Probability to play sound effect when attack succeeds")]
    [Range(0, 100)]
    public float attackSuccessSoundFrequency;
    /// <summary>
    /// Seconds left before another success sound may play; Update moves it toward 0 by deltaTime.
    /// </summary>
    private float audioCooldownTime;

    [Range(0f, 10f)]
    public float attackAnimationToDeliverDamageDelay = 0.5f; // Use this instead of <see cref="Animation Event"/> since they do not work

    /// <summary>
    /// Maps world x and z to a Vector2; setting it leaves the height unchanged.
    /// </summary>
    public Vector2 Position
    {
        get
        {
            return new Vector2(transform.position.x, transform.position.z);
        }
        set
        {
            transform.position = new Vector3(value.x, transform.position.y, value.y);
        }
    }



    public override void Awake()
    {
        base.Awake();
        animator = GetComponent<Animator>();
        _enemyController = GetComponent<EnemyController>();

        if (onAttackParticles)
        {
            onAttackParticles.playOnAwake = false;
            onAttackParticles.Stop();
        }

        // The names are hashed once so the per-frame animator calls avoid string lookups.
        movementSpeedHash = Animator.StringToHash("MovementSpeed");
        attackAnimationHash = Animator.StringToHash("Attack");
    }

    protected override void Update()
    {
        animator.SetFloat(movementSpeedHash, walkAnimationWeight);
        audioCooldownTime = Mathf.MoveTowards(audioCooldownTime, 0f, Time.deltaTime);
        UpdateDelayedDamageDelivery();

        base.Update();
    }

    void AnimateAttack()
    {
        animator.Play(attackAnimationHash);
    }

    void OnAttackSuccess()
    {
        if (attackSuccessSounds != null && attackSuccessSounds.hasClip && audioCooldownTime <= 0f)
        {
            // attackSuccessSoundFrequency is a percentage: at 25, about one success in four plays
            // a sound. Further sounds are then blocked for the length of clips[0].
            float r = Random.Range(0f, 100f);
            if (r <= attackSuccessSoundFrequency)
            {
                attackSuccessSounds.Play(transform.position);
                audioCooldownTime = attackSuccessSounds.clips[0].length;
            }
        }

        if (onAttackParticles)
            onAttackParticles.Stop();
    }

    void OnAttackFailed()
    {
        if (onAttackParticles)
            onAttackParticles.Stop();
    }

    float delayedDamageTimer;
    bool delayedDamageDeliveryStarted;
    float delayedAttackDamage;
    PlayerController delayedDamageDeliveryTarget;

    /// <summary>
    /// Only one hit can be pending, so a second call before it resolves is dropped.
    /// </summary>
    void StartDelayedDamageDelivery(PlayerController target, float dmg)
    {
        if (delayedDamageDeliveryStarted) // Attack already queued, don't allow double attack
            return;

        delayedAttackDamage = dmg;
        delayedDamageDeliveryTarget = target;
        delayedDamageDeliveryStarted = true;
        delayedDamageTimer = attackAnimationToDeliverDamageDelay;
    }

    public override void OnReuse(EnemySquad squad)
    {
        delayedDamageDeliveryStarted = false;
        delayedAttackDamage = 0f;

        if (onAttackParticles)
            onAttackParticles.Stop();

        base.OnReuse(squad);
    }

    /// <summary>
    /// With the default 0.5 s delay at 60 fps, the timer reaches 0 after about 30 frames. The hit
    /// lands only if the target is still within attackRange; otherwise it counts as failed. Both
    /// paths stop the attack particles and free the slot for the next attack.
    /// </summary>
    void UpdateDelayedDamageDelivery()
    {
        if (delayedDamageDeliveryStarted)
        {
            delayedDamageTimer -= Time.deltaTime;
            if (delayedDamageTimer <= 0f)
            {
                bool attackIsStillValid = Vector3.Distance(transform.position, delayedDamageDeliveryTarget.transform.position) <= attackRange;

                if (attackIsStillValid)
                {
                    delayedDamageDeliveryTarget.TakeDamage(delayedAttackDamage, DamageSource.Enemy, "Melee", null);
                    
                    OnAttackSuccess();
                }
                else
                {
                    OnAttackFailed();
                }

                delayedDamageDeliveryStarted = false;
            }           
        }
    }

    /// <summary>
    /// Returns Success for a missing target so the job ends, Failure when this unit is dead or out
    /// of range, and Running while a hit is pending. In range, it faces the target, plays the
    /// animation and queues the hit, so Success there means the attack started, not that damage
    /// landed.
    /// </summary>
    internal override AIJobStatus AttackPrimary(Transform target)
    {
        if (target == null)
            return AIJobStatus.Success;

        if (enemyController.health <= 0f)
            return AIJobStatus.Failure;

        if (delayedDamageDeliveryStarted) // Attack is queued, still running
            return AIJobStatus.Running;

        if (Vector3.Distance(transform.position, target.position) <= attackRange)
        {
            if (onAttackParticles && !onAttackParticles.isPlaying)
                onAttackParticles.Play();

            lastDirection = (target.position - transform.position).normalized;
            PlayerController player = target.GetComponent<PlayerController>();
            AnimateAttack();
            StartDelayedDamageDelivery(player, attackDamage);

            return AIJobStatus.Success;
        }
        else
            return AIJobStatus.Failure;
    }
}
