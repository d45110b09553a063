/*
 * Drives a drone that orbits its owning player, pushes out to a set radius for a fixed time, then
 * pulls back in and returns itself to the pool. Each running frame it moves along the orbit and,
 * when its damage cooldown has run out, checks a small sphere around itself for things to hurt.
 * OnEnable clears the timers and radius so a pooled drone starts again from the player's position.
 */
using System;
using UnityEngine;

public class MeleeDrone : MonoBehaviour
{
    public float angle;

    public float targetDistance;

    public float duration;

    public float damage;

    public float damageInterval;

    public PlayerController playerController;

    private float distance;

    private float timer;

    private float damageTimer;

    public ParticleSystem onDeliverDamageParticles;

    /// <summary>
    /// Shared by every drone and made lazily with room for 8 hits; any further overlaps in one
    /// check are not reported.
    /// </summary>
    private static Collider[] colliderBuffer;

    public float speed = 1f;

    private void OnEnable()
    {
        distance = 0f;
        timer = 0f;
        damageTimer = 0f;
    }

    private void Update()
    {
        if (!Game.isRunning)
        {
            return;
        }
        if (timer < duration)
        {
            timer += Time.deltaTime;
            if (distance < targetDistance)
            {
                // With speed 1 and targetDistance 2, the drone reaches full radius after 2 seconds
                // and stays there.
                distance = Mathf.Min(targetDistance, distance + Time.deltaTime * speed);
            }
        }
        else
        {
            if (distance > 0f)
            {
                distance -= Time.deltaTime * speed;
            }
            // A separate check rather than an else, so a drone already at zero radius when
            // duration ends is released in that same frame.
            if (distance <= 0f)
            {
                Pool.Destroy(base.gameObject);
            }
        }
        // At speed 1 this is 45 degrees per second, one full orbit every 8 seconds.
        angle += Time.deltaTime * speed * 45f;
        // Sits 1 unit above the player at the current radius and bobs up and down by up to 0.3
        // units.
        base.transform.position = playerController.transform.position + Vector3.up + Quaternion.Euler(0f, angle, 0f) * Vector3.left * distance + Vector3.up * 0.3f * Mathf.Sin(angle * 0.02f);
        if (damageTimer > 0f)
        {
            damageTimer -= Time.deltaTime;
        }
        if (damageTimer <= 0f)
        {
            if (colliderBuffer == null)
            {
                colliderBuffer = new Collider[8];
            }
            int hitCount = Physics.OverlapSphereNonAlloc(base.transform.position, 0.1f, colliderBuffer, WeaponDatabase.Instance.damageLayerMask, QueryTriggerInteraction.Collide);
            int killCount = 0;
            if (hitCount > 0)
            {
                onDeliverDamageParticles.Play();
            }
            for (int i = 0; i < hitCount; i++)
            {
                EnemyController component = colliderBuffer[i].GetComponent<EnemyController>();
                PlayerController component2 = colliderBuffer[i].GetComponent<PlayerController>();
                iDestroyableObject component3 = colliderBuffer[i].GetComponent<iDestroyableObject>();
                ShieldDome component4 = colliderBuffer[i].GetComponent<ShieldDome>();
                // Colliders with none of the four damageable components are ignored.
                if (!(null != component) && !(null != component2) && component3 == null && !(null != component4))
                {
                    continue;
                }
                // The owning player is never hit by its own drone.
                if (null != component2 && playerController == component2)
                {
                    continue;
                }
                if (null != component)
                {
                    component.TakeDamage(damage, UnityEngine.Random.insideUnitSphere, playerController);
                    if ((bool)playerController && component.health <= 0f)
                    {
                        // Counts kills within this single check and passes the running count to
                        // the kill event.
                        killCount++;
                        playerController.OnEnemyKilledEvent(component, DamageSource.PlayerAbility, "Nanostorm", killCount);
                    }
                }
                else if (null != component2)
                {
                    component2.TakeDamage(damage, DamageSource.PlayerAbility, "Nanostorm", playerController);
                }
                else if (component3 != null)
                {
                    component3.TakeDamage(damage, playerController, colliderBuffer[i].transform.position);
                }
                else if (null != component4)
                {
                    component4.TakeDamage(damage);
                }
                // The cooldown starts only once something has been damaged, so a check that hits
                // nothing runs again next frame.
                damageTimer = damageInterval;
            }
        }
    }
}
