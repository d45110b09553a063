/*
 * Defines a pooled XP pickup that players pull in with a magnet force and collect on contact.
 * Update pushes it toward each player in magnet range, credits the first player close enough and
 * returns it to the pool. While no player is in range, Update counts its lifetime down instead.
 * OnDisable clears the trail, and LateUpdate restores it and keeps the light mesh over the pickup.
 */
using UnityEngine;

public class XPCollectible : Poolable {
	public float magnetRadius = 3f;
	public float magnetForce = 1f;
	[Tooltip("Multiplier for randomized base speed of droplet.")]
	public float startSpeed = 1f;
	[Tooltip("-1 for indefinite")]
	public float lifeTime = 10f;
	[Tooltip("Distance from which player character collects XP.")]
	public float collectRadius = 0.1f;

	/// <summary>
	/// This is magnetRadius squared, cached once in Awake, so changing magnetRadius later has no
	/// effect.
	/// </summary>
	float sqrRadius;
	new public Rigidbody rigidbody;
	Transform lightObject;

	public int xpValue;
	TrailRenderer trailRenderer;
	Material trailMaterial;
	float trailTime;

	public LightMesh lightMesh;
	Material lightMaterial;

	public ParticleSystem mainParticles;

	float lifetimeLeft = -1;

	void Awake()
	{
		rigidbody = GetComponent<Rigidbody>();
		sqrRadius = magnetRadius * magnetRadius;

		trailRenderer = GetComponent<TrailRenderer>();
		trailTime = trailRenderer.time;
		// Renderer.material returns a per-renderer instance, so SetColor tints only this pickup's
		// trail.
		trailMaterial = trailRenderer.material;
		trailRenderer.material = trailMaterial;

		// The light gets its own material copy for the same reason.
		lightMaterial = new Material(lightMesh.material);
		lightMesh.material = lightMaterial;
		lightObject = lightMesh.transform;
	}

	void OnEnable()
	{
		lifetimeLeft = lifeTime;

		if(lightObject)
			lightObject.gameObject.SetActive(true);
	}

	void OnDisable()
	{
		// Zeroing the trail time and disabling the renderer clear the old trail; LateUpdate turns
		// it back on.
		trailRenderer.time = 0;
		trailRenderer.enabled = false;

		if(lightObject)
			lightObject.gameObject.SetActive(false);
	}

	void Update()
	{
		int activePlayers = 0;

		for(int i = 0; i < Singleton<Game>.Instance.players.Count; ++i)
		{
			Vector3 toPlayer = (Singleton<Game>.Instance.players[i].transform.position - transform.position);

			if(toPlayer.sqrMagnitude <= sqrRadius )
			{
				activePlayers++;

				// The pull shrinks with squared distance by the factor 1 - d²/r², which is 0.75 at
				// half the radius and 0 at the edge. Since 60 * deltaTime is about 1 at 60 frames
				// per second, the push stays roughly frame-rate independent.
				rigidbody.AddForce(toPlayer.normalized * (1 - (toPlayer.sqrMagnitude / sqrRadius)) * magnetForce * 60 * Time.deltaTime, ForceMode.Impulse);

				if(toPlayer.sqrMagnitude <= collectRadius)
				{					
					Singleton<Game>.Instance.players[i].OnXPTokenCollected(xpValue);
					Singleton<Core>.Instance.enemyDatabase.collectedXP ++;
					Pool.Destroy(gameObject);
					// Stops at the first collecting player, so one pickup credits only one player.
					break;
				}
			}
		}

		if(activePlayers == 0)
		{
			// Lifetime runs down only while no player is in range and no Tutorial exists. A
			// lifeTime of -1 starts lifetimeLeft at -1, which fails the > -1 test, so the pickup
			// never expires.
			if(!Singleton<Tutorial>.Exists && lifetimeLeft > -1) 
			{
				lifetimeLeft -= Time.deltaTime;
				
				if(lifetimeLeft <= 0)
				{
					Pool.Destroy(gameObject);
				}
			}
		}
	}

	void LateUpdate()
	{
		trailRenderer.enabled = true;
		trailRenderer.time = trailTime;

		lightObject.position = transform.position;
		// The fixed rotation keeps the light mesh oriented the same way whatever the pickup's
		// rotation.
		lightObject.rotation = Quaternion.Euler(90, 0, 0);
	}

	public void SetColor(Color color)
	{
		trailMaterial.SetColor("_TintColor", color);
		lightMaterial.SetColor("_TintColor", color);
		// The same colour goes to the trail, the light and the particles.
		mainParticles.startColor = color;
	}
}
