using System.Collections;
using UnityEngine;

/// <summary>
/// A turret fixed to a building wall, facing out of it (its forward is the wall normal). It
/// watches the street in front of the wall: aggro builds while a living player is within
/// searchRange, in front of the wall and in clear sight; then the head turns toward the nearest
/// such player and fires at fireRate while aimed. Shots damage it like any destroyable object.
/// Its tuning fields are also set by name from the "WallTurrets" sheet.
/// </summary>
public class WallTurret : StaticDefence, iDestroyableObject
{
    public float threatValue;

    [Tooltip("The part that turns toward the target; the projectile spawner sits on it")]
    public Transform head;
    public Transform projectileSpawner;
    public Projectile projectilePrefab;
    public ParticleSystem shootParticles;
    public SoundEffect shootSound;
    public SoundEffect onDestroyedSound;
    public GameObject wreckPrefab;
    public int onDestroyedVfxID = 9;

    public float searchRange = 12f;
    public float fireRate = 2f;
    public float turnSpeed = 90f;
    [Tooltip("Dot of the head's forward and the target direction needed to fire")]
    public float aimThreshold = 0.95f;
    public float projectileSpeed = 10f;
    public float projectileRange = 12f;
    public float projectileDamage = 0.1f;

    private Transform target;

    void Start()
    {
        // The generator places wall turrets without switching them on, so they wake themselves.
        status = StaticDefenceStatus.Searching;
        StartCoroutine(UpdateShooting());
    }

    void Update()
    {
        if (Singleton<Game>.Instance.gameState == Game.GameState.Running && (bool)spacer)
        {
            Destroy(spacer.gameObject);
        }

        if (status == StaticDefenceStatus.Destroyed || status == StaticDefenceStatus.Dormant)
        {
            return;
        }

        target = FindTarget();
        if (target)
        {
            aggroValue = Mathf.Clamp(aggroValue + Time.deltaTime, 0f, attackThreshold);
            if (aggroValue >= attackThreshold)
            {
                status = StaticDefenceStatus.Aggressive;
            }
        }
        else
        {
            aggroValue = Mathf.Clamp(aggroValue - Time.deltaTime, 0f, attackThreshold);
            if (aggroValue <= 0f)
            {
                status = StaticDefenceStatus.Searching;
            }
        }

        // With no target the head turns back to the wall normal.
        Vector3 look = (status == StaticDefenceStatus.Aggressive && target) ? target.position - head.position : transform.forward;
        head.rotation = Quaternion.RotateTowards(head.rotation, Quaternion.LookRotation(look, Vector3.up), turnSpeed * Time.deltaTime);
    }

    /// <summary>
    /// The nearest living player within searchRange, in front of the wall and in clear sight.
    /// </summary>
    private Transform FindTarget()
    {
        Transform best = null;
        float bestDistance = searchRange;
        int layerMask = 1 << LayerMask.NameToLayer("Gate") | 1 << LayerMask.NameToLayer("BuildingCollider");
        foreach (PlayerController player in Singleton<Game>.Instance.players)
        {
            if (player.health <= 0f)
            {
                continue;
            }
            Vector3 toPlayer = player.transform.position - transform.position;
            float distance = toPlayer.magnitude;
            if (distance >= bestDistance || Vector3.Dot(transform.forward, toPlayer) <= 0f)
            {
                continue;
            }
            if (Physics.Raycast(new Ray(head.position, toPlayer), distance, layerMask))
            {
                continue;
            }
            best = player.transform;
            bestDistance = distance;
        }
        return best;
    }

    private IEnumerator UpdateShooting()
    {
        while (true)
        {
            if (status == StaticDefenceStatus.Aggressive && target && Vector3.Dot(head.forward, (target.position - head.position).normalized) > aimThreshold)
            {
                Attack();
                yield return new WaitForSeconds(1f / fireRate);
            }
            yield return null;
        }
    }

    private void Attack()
    {
        Projectile projectile = Pool.Instantiate(projectilePrefab.gameObject).GetComponent<Projectile>();
        projectile.fwd = projectileSpawner.forward;
        projectile.SetDirection(projectileSpawner.forward);
        projectile.position = new Vector2(projectileSpawner.position.x, projectileSpawner.position.z);
        projectile.transform.position = projectileSpawner.position;
        // Marks the projectile as fired by no player.
        projectile.netId = Projectile.ENEMY_BULLET_ID;
        projectile.damage = projectileDamage * difficultyMultiplier;
        projectile.gameObject.SetActive(true);
        // lifeScale is the prefab lifetime divided by range/speed.
        projectile.lifeScale = projectile.lifetime / (projectileRange / (projectile.baseSpeed * projectileSpeed));
        projectile.GetComponent<Rigidbody>().velocity = projectileSpawner.forward * projectile.baseSpeed * projectileSpeed;
        projectile.SpawnReset();
        if (shootParticles)
        {
            shootParticles.Play();
        }
        AudioCore.Play(shootSound);
    }

    public void TakeDamage(float d, PlayerController sender, Vector3 hitPoint, float setOnFireProb = 0f)
    {
        ReceiveDamage(d);
    }

    public override void ReceiveDamage(float damage)
    {
        if (status == StaticDefenceStatus.Destroyed)
        {
            return;
        }

        // Damage taken is divided by the difficulty multiplier, as for sewer turrets.
        health = Mathf.Max(0f, health - damage / difficultyMultiplier);
        if (health <= 0f)
        {
            status = StaticDefenceStatus.Destroyed;
            StopAllCoroutines();
            ProjectileHitVFXManager.instance.Get(onDestroyedVfxID, 1f, transform.position).gameObject.SetActive(true);
            if (onDestroyedSound != null)
            {
                AudioCore.Play(onDestroyedSound);
            }
            if (wreckPrefab)
            {
                GameObject wreck = Pool.Instantiate(wreckPrefab);
                wreck.transform.position = transform.position;
                wreck.transform.rotation = transform.rotation;
                wreck.SetActive(true);
            }
            Destroy(gameObject);
        }
    }
}
