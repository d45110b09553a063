/*
 * Base for ranged agents. It holds weapon stats, an optional line-of-sight test and a timed reload
 * cycle that subclasses hook into through the virtual On* methods.
 */
using UnityEngine;
using UnityEngine.AI;
using gardador.AI;
using gardador.Pathfinding;

public class ShooterAI : AIAgent
{
    public float projectileSpeed = 40;
    public float weaponFireRate = 5f;
    public int currentAmmo = 30;
    public int magazineSize = 30;
    public float weaponRange = 10f;
    public float reloadTime = 5f;
    public float shootAngleThreshold = 0.5f;

    [Tooltip("When enabled, enemies will shoot regardless if they have clear shot on players. Otherwise, enemy will wait for a good shot. Triggerhappy enemies often shoot friendlies! :(")]
    public bool triggerHappy = true;

    protected float lastShotTime;
    protected bool isReloading;
    protected float reloadStartTime;

    public SoundEffect attackSounds;

    /// <summary>
    /// Travel time for a range at a given speed: 10 units at 40 per second gives 0.25 s.
    /// </summary>
    public float CalculateLifetime(float speed, float range)
    {

        return (range / speed);
    }

    /// <summary>
    /// With triggerHappy off, the target must lie within the forward cone set by
    /// shootAngleThreshold (0.5 is about 60 degrees). The first hit of a flat ray cast from half a
    /// unit up, against LOSMask plus the Gate layer and limited to the target distance, must also
    /// carry a PlayerController.
    /// </summary>
    public bool hasClearShot(Transform target)
    {
        if (triggerHappy)
            return true;

        // Checks if there are no barriers between agent and the target
        Vector3 d = (target.position - this.transform.position);
        d.y = 0f;

        RaycastHit hit;
        if (Vector3.Dot(transform.forward, d.normalized) > shootAngleThreshold)
        {
            if (Physics.Raycast(new Ray(transform.position + Vector3.up * 0.5f, d), out hit, d.magnitude, LOSMask | 1 << LayerMask.NameToLayer("Gate")))
            {
                if (hit.collider.gameObject.GetComponent<PlayerController>())
                {
                    return true;
                }
            }
        }
        return false;
    }

    protected virtual void OnFiring()
    {
        if (attackSounds.hasClip)
            attackSounds.Play(transform.position);
    }

    protected virtual void OnReloadStarted()
    {
        if (isReloading)
            return;

        reloadStartTime = Time.time;
        isReloading = true;
    }

    protected virtual void OnReloading()
    {
        if (isReloading && Time.time > reloadStartTime + reloadTime)
            OnReloadFinished();
    }

    protected virtual void OnReloadFinished()
    {
        if (!isReloading)
            return;

        isReloading = false;
        currentAmmo = magazineSize;
    }

    /// <summary>
    /// The first call starts the reload. Later calls go through OnReloading, which refills to
    /// magazineSize once reloadTime seconds have passed since the start, so Reload must keep being
    /// called for the reload to finish.
    /// </summary>
    public void Reload()
    {
        if (!isReloading)
        {
            Debug.Log(gameObject.name + ": Reload started");
            OnReloadStarted();
            isReloading = true;
            reloadStartTime = Time.time;
        }
        else
            OnReloading();

    }
}
