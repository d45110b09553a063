/*
 * Runs a self-destructing melee bot. While the AI keeps calling AttackPrimary, the bot arms, adds
 * deltaTime to explodeTime and plays a warning sound. Once explodeTime passes explosionTimeout it
 * detonates and destroys itself through OnDestroyed. It carries two Explosion objects: explosion
 * is the attack blast and onDestroyedExplosion plays on every destruction. Both are detached when
 * they go off, so OnReuse reattaches and hides them and clears the arming state. Facing follows
 * the change in position between frames.
 */
using UnityEngine;

using gardador.AI;

public class NombotAI : AIAgent {
    // Components
    public new Transform modelRoot;
    /// <summary>
    /// The animator is fetched after base.Awake, replacing whatever the base assigned.
    /// </summary>
    public override void Awake() {
        base.Awake();
        this.animator = GetComponent<Animator>();
    }

    // Stats
    public float attackRange = 1;
    public float attackDamage = 1f;

    public float orientationChangeSpeed = 5f;
    public float changeOrientationThreshold = 0.1f;
    Vector3 lastGoodDirection = new Vector3(0,0,1);
    // Animation
    float walkAnimationSpeed;

    bool isMoving;
    Vector3 lastPosition;

    float overrideOrientationWeight;
    Vector3 overrideOrientationDirection;

    public Explosion explosion;
    public Explosion onDestroyedExplosion;
    bool isExplosiveActivated;
    [Tooltip("Time to indicate it's about to explode.")]
    public float explosionTimeout = 0.5f;
    [Tooltip("If enabled, the explosion only occurs when the bot selfdestructs")]
    public bool dontExplodeOnKilled;

    int walkSpeedHash;

    public SoundEffect warningSound;
    float lastWarningSoundTime;

    public override void Start() {
        base.Start();

        walkSpeedHash = Animator.StringToHash("WalkSpeed");
    }

    protected override void Update() {
        base.Update();

        UpdateOrientations();
    }

    public float explodeTime;
    public override void OnReuse(EnemySquad squad) {
        // Exploding unparents the explosions, so a reused bot pulls them back to its own origin
        // and hides them before the base reuse logic runs.
        this.stopExecutingJobsForRestOfFrame = true;
        isExplosiveActivated = false;
        explodeTime = 0f;
        explosion.transform.parent = this.transform;
        explosion.transform.localPosition = Vector3.zero;
        explosion.gameObject.SetActive(false);
        onDestroyedExplosion.transform.parent = this.transform;
        onDestroyedExplosion.transform.localPosition = Vector3.zero;
        onDestroyedExplosion.gameObject.SetActive(false);
        base.OnReuse(squad);
    }

    public override void OnDestroyed() {
        // The attack blast goes off on death only if the bot had armed and dontExplodeOnKilled is
        // off. The destruction blast always goes off.
        if(explosion && isExplosiveActivated && !dontExplodeOnKilled) {
            explosion.transform.parent = null;
            explosion.Explode(this.transform.position);
        }
        onDestroyedExplosion.transform.parent = null;
        onDestroyedExplosion.Explode(this.transform.position);

        base.OnDestroyed();
    }

    void UpdateOrientations() {
        // The per-frame position change is used as the velocity, so the 0.1 threshold is a
        // distance per frame: about 6 units per second at 60 fps.
        Vector3 worldVelocity = this.transform.position - lastPosition;
        worldVelocity.y = 0f;
        // With the weight zeroed here, the Lerp below always yields lastGoodDirection.
        overrideOrientationWeight = 0f;
        if(worldVelocity.magnitude > changeOrientationThreshold) {
            lastGoodDirection = worldVelocity;
            lastGoodDirection.y = 0f;
        }

        // A factor of deltaTime × 60 is about 1 at 60 fps, so the walk speed nearly snaps to half
        // the frame's displacement.
        walkAnimationSpeed = Mathf.Lerp(walkAnimationSpeed, worldVelocity.magnitude * 0.5f, Time.deltaTime * 60f);
        animator.SetFloat(walkSpeedHash, walkAnimationSpeed);

        Vector3 finalDirection = Vector3.Lerp(lastGoodDirection, overrideOrientationDirection, overrideOrientationWeight);
        // Skipping a zero vector avoids giving LookRotation a zero direction.
        if(finalDirection.sqrMagnitude > 0f) {
            modelRoot.transform.localRotation = Quaternion.Lerp(modelRoot.transform.localRotation, Quaternion.LookRotation(finalDirection, Vector3.up), Time.deltaTime * orientationChangeSpeed);
        }

        overrideOrientationWeight = Mathf.MoveTowards(overrideOrientationWeight, 0f, Time.deltaTime);

        lastPosition = this.transform.position;
    }

    protected override void LateUpdate() {
        base.LateUpdate();
    }

    void UpdatePreExplosionIndicator() {
        if(Time.time > lastWarningSoundTime) {
            if(warningSound.hasClip && warningSound.hasClip) {
                warningSound.Play(this.transform.position);
                // The next warning can play no sooner than the clip length plus 0.1 s after this
                // one.
                lastWarningSoundTime = Time.time + warningSound.clip.length + 0.1f;
            }
        }
    }

    internal override AIJobStatus AttackPrimary(Transform target) {
        isExplosiveActivated = true;
        // Arming time accumulates across calls and is reset in OnReuse.
        explodeTime += Time.deltaTime;

        if(explodeTime > explosionTimeout) {
            // When dontExplodeOnKilled is set, OnDestroyed skips the attack blast, so it is fired
            // here. Otherwise OnDestroyed fires it, because isExplosiveActivated is now true.
            if(dontExplodeOnKilled) {
                if(explosion) {
                    explosion.transform.parent = null;
                    explosion.Explode(this.transform.position); 
                }
            }
            OnDestroyed();
            return AIJobStatus.Success;
        }

        UpdatePreExplosionIndicator();

        return AIJobStatus.Running;
    }
}
