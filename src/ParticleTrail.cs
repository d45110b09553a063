/*
 * Drives a set of particle systems as a projectile trail. Base emission rates are captured in
 * Awake, zeroed on spawn, and then eased back in each LateUpdate toward the base rate, scaled by
 * the weapon's bullet speed multiplier when a weapon is present. Play is deferred: one LateUpdate
 * turns a spawn request into a handled flag, and the systems play in the next. Destroy and the
 * start of optimizing both zero emission and stop the systems.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class ParticleTrail : ProjectileTrail 
{
	public ParticleSystem[] particleSystems;
    private float[] emissionRate;

	private bool startRequested = false;
	private bool startRequestHandled = false;

    private Projectile projectile;

	protected override void Awake () 
	{
        projectile = transform.root.GetComponentInChildren<Projectile>();

        // The inspector rates are cached once, since spawn, destroy and optimize later overwrite
        // emissionRate.
        emissionRate = new float[particleSystems.Length];
        for (int i=0; i<emissionRate.Length; i++)
        {
            emissionRate[i] = particleSystems[i].emissionRate;
        }
		base.Awake ();
	}
	
	
	public override void OnProjectileSpawn ()
	{
		startRequested = true;
		startRequestHandled = false;
        for (int i=0; i<emissionRate.Length; i++)
        {
            particleSystems[i].emissionRate = 0;
        }
		base.OnProjectileSpawn ();
	}
	
	public override void OnProjectileDestroy ()
	{
        for (int i=0; i<emissionRate.Length; i++)
        {
            particleSystems[i].emissionRate = 0;
            particleSystems[i].Stop();
        }
		base.OnProjectileDestroy ();
	}

	protected override void LateUpdate ()
	{
		base.LateUpdate ();
        
        if(isPlaying && !isOptimized) 
        {
            for (int i=0; i<emissionRate.Length; i++)
            {
                if (projectile.weapon != null) 
                {
                    // With a lerp factor of deltaTime*3 at 60 fps, each frame closes about 5% of
                    // the gap to the target rate.
                    particleSystems[i].emissionRate = Mathf.Lerp(particleSystems[i].emissionRate, emissionRate[i] * projectile.weapon.bulletSpeedMultiplier, Time.deltaTime*3);
                }
                else
                {
                    particleSystems[i].emissionRate = Mathf.Lerp(particleSystems[i].emissionRate, emissionRate[i], Time.deltaTime*3);
                }
            }
        }

		if (startRequestHandled)	// If we are supposed to start, then do it
		{
			for (int i=0; i<emissionRate.Length; i++)
			{
				particleSystems[i].Play();
			}
			startRequestHandled = false;
		}

		if (startRequested)		// Set a failsafe to ensure that the particles will play regardless of the order of boot
		{
			startRequested = false;
			startRequestHandled = true;
		}

	}

	protected override void OnBeginOptimize ()
	{
        for (int i=0; i<emissionRate.Length; i++)
        {
            particleSystems[i].emissionRate = 0;
            particleSystems[i].Stop();
        }
		base.OnBeginOptimize ();
	}

	protected override void OnDoneOptimizing ()
	{
		base.OnDoneOptimizing ();
	}
}
