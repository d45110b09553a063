/*
 * Implements a cone-shaped melee zap for a player. When the cooldown timer has run out, Attack
 * plays the lightning bolts and starts a half-second coroutine that sweeps them across the cone.
 * It then adds one heat, sets the next cooldown, and damages enemies, other players and
 * destroyable objects found by a cone overlap query. Update counts the timer and heat down.
 * UpdateStats resets the multipliers and reapplies them from the player's abilities; they scale
 * damage, range, spread and hit rate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerMeleeAttack : MonoBehaviour 
{
	private PlayerController playerController_;
	public PlayerController playerController { get { return playerController_ ?? (playerController_ = GetComponent<PlayerController>()); } }

	/// <summary>
	/// The attack origin sits one unit above the player and, when distanceOffset is nonzero, is
	/// pushed that far along the torso facing.
	/// </summary>
	Vector3 position { get { return playerController.transform.position + Vector3.up +(distanceOffset != 0f ? Quaternion.Euler(0f, playerController.torsoRotation, 0f) * Vector3.forward * distanceOffset : Vector3.zero); }}
	
	public float damage = 1f;
    public float minRange = 1f;
	public float maxRange = 1f;
	public float distanceOffset = 0f;
	public float spread = 45f;
	public float hitRate = 2f;
	public float overheatHitRate = 1f;
	public float maxHeat = 5f;
	public float cooldownRate = 0.5f;

	public float damageMultiplier = 1f;
    public float rangeMultiplier = 1f;
	public float spreadMultiplier = 1f;
	public float hitRateMultiplier = 1f;
	public float maxHeatMultiplier = 1f;
	public float cooldownRateMultiplier = 1f;
	
	float timer;
	float heat;
	
	Collider[] colliderBuffer = new Collider[10];
	
	public float hitCooldownState {
		get {
			// Gives the remaining cooldown as a fraction of one normal hit interval. With hitRate
			// 2 the interval is 0.5 s, so a timer of 0.25 gives 0.5. After an overheat the timer
			// can exceed the interval, and the value clamps to 1.
			return Mathf.Clamp01(timer / (1f /  (hitRate * hitRateMultiplier)));
		}	
	}
	
	public float currentDamage
	{
		get {
			return damage * damageMultiplier;
		}	
	}

	public float currentSpread
	{
		get {
			return spread * spreadMultiplier;
		}	
	}
	
	public GameObject rootObject;
	public LightningBolt[] bolts;
	
	// Use this for initialization
	void Start () 
	{
		bolts = rootObject.GetComponentsInChildren <LightningBolt>();
		for (int i = 0; i < bolts.Length;++i)
		{
			bolts[i].Stop();
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(maxHeat > 0  && heat > 0) 
			heat -= cooldownRate * Time.deltaTime;

		if(timer > 0) 
			timer -= Time.deltaTime;
		
		if(debug) 
			DrawDebugLine();
	}
	
	public bool Attack ()
	{
		if(!enabled) return false;

		if(timer <= 0) 
		{
			for (int i = 0; i < bolts.Length;++i)
			{
				bolts[i].Play();
			}

			StartCoroutine(UpdateZapperEffect());

			heat++;
			
			// Reaching the heat cap clamps heat and uses the slower overheat interval. With
			// maxHeat 5, and ignoring decay, the fifth attack in a row sets the timer to 1 s
			// instead of 0.5 s.
			if(heat >= maxHeat * maxHeatMultiplier) 
			{
				heat = maxHeat * maxHeatMultiplier;
				timer = 1f / (overheatHitRate * hitRateMultiplier);
			}
			else 
			{
				timer = 1f / (hitRate * hitRateMultiplier);
			}
			
			int hits = CoreUtil.OverlapCone(colliderBuffer, position, maxRange * rangeMultiplier, minRange, playerController.torsoRotation - 90f, currentSpread, WeaponDatabase.Instance.damageLayerMask, QueryTriggerInteraction.UseGlobal);
			// Counts the enemies brought to zero health by this swing, and passes the running
			// count with each kill event.
			int killsSoFar = 0;
			for (int i = 0; i < hits; i++)
			{
				EnemyController enemyController = colliderBuffer[i].GetComponent<EnemyController>();
				PlayerController hitPlayerController = colliderBuffer[i].GetComponent<PlayerController>();
				iDestroyableObject destroyable = colliderBuffer[i].GetComponent<iDestroyableObject>();

				if(null != enemyController || null != hitPlayerController || destroyable != null) 
				{
					if(hitPlayerController == null || playerController != hitPlayerController) 		// Dont damage self
					{
						Vector3 closestPoint = colliderBuffer[i].ClosestPointOnBounds(position);
						float thisDamage = currentDamage;
						// The branches are exclusive: an object with an enemy controller is
						// damaged only as an enemy, even if it is also destroyable.
						if(null != enemyController) 
						{
							enemyController.TakeDamage(thisDamage, (enemyController.transform.position - position).normalized, playerController);
							if (playerController && enemyController.health <= 0) 
							{
								killsSoFar++;
								playerController.OnEnemyKilledEvent(enemyController, DamageSource.PlayerOther, "Melee", killsSoFar, 0);
							}
						}
						else if(null != hitPlayerController) 
						{
							hitPlayerController.TakeDamage(thisDamage, DamageSource.PlayerOther, "Melee", playerController);
						}
						else if(destroyable != null) 
                        {
							destroyable.TakeDamage(thisDamage, null, closestPoint);
						}
					}
				}
			}
			return true;
		}
		
		return false;
	}
	
	public void UpdateStats() 
	{
		damageMultiplier = 1f;
		rangeMultiplier = 1f;
		spreadMultiplier = 1f;
		hitRateMultiplier = 1f;
		maxHeatMultiplier = 1f;
		cooldownRateMultiplier = 1f;
	
		// Abilities flagged active are skipped, so only the others set multipliers; a later
		// ability with the same id overwrites an earlier one rather than stacking.
		foreach(Ability ability in playerController.info.abilities)  
		{
			if(ability.isActive) continue;
			switch(ability.info.id) 
			{
				case "MeleeHitRate":
					hitRateMultiplier = ability.tierInfo.modifier;
					break;
				case "MeleeAngle":
					spreadMultiplier = ability.tierInfo.modifier;
					break;
				case "MeleeDamage":
					damageMultiplier = ability.tierInfo.modifier;
					break;
                case "MeleeRange":
                    rangeMultiplier = ability.tierInfo.modifier;
					break;
			}
		}
	}
	
	private IEnumerator UpdateZapperEffect()
	{
		float elapsed = 0f;
		// Each frame for half a second, every bolt gets a new random start on one edge of the cone
		// and a target on the other edge. Each point sits up to one unit high, at a random
		// distance beyond minRange.
		while (elapsed < 0.5f)
		{
			elapsed += Time.deltaTime;			
			
			// Uses the playerController getter, so the controller is fetched even if nothing has
			// read it yet.
			Vector3 velocity1 = (Quaternion.Euler(0, playerController.torsoRotation - spread * 0.5f * spreadMultiplier, 0) * Vector3.forward).normalized;			
			Vector3 velocity2 = (Quaternion.Euler(0, playerController.torsoRotation + spread * 0.5f * spreadMultiplier, 0) * Vector3.forward).normalized;			
			for (int i=0; i<bolts.Length; i++)
			{
				bolts[i].transform.position =  this.transform.position + Vector3.up * Random.value + velocity1 * (minRange + Random.Range(0f, maxRange) * rangeMultiplier);	
                bolts[i].targetPoint = this.transform.position + Vector3.up * Random.value + velocity2 * (minRange + Random.Range(0f, maxRange) * rangeMultiplier);
			}

			yield return null;
	    }
		
		for (int i = 0; i < bolts.Length;++i)
		{
			bolts[i].Stop();
		}
	}

	public bool debug;
	
	private LineRenderer line;
	
	void DrawDebugLine() 
	{
		if(!line) 
		{
			line = gameObject.AddComponent<LineRenderer>();
			line.SetWidth(0.1f, 0.1f);
		}
		
		float angle = playerController.torsoRotation;
		
		// With minRange, 21 points outline a closed sector: the start on one edge at minRange, ten
		// points across the outer arc, nine back along the inner arc, then the start again.
		// Without it, 12 points draw a fan from the origin over the outer arc and back.
		int rayCount = minRange > 0 ? 21 : 12;
		
		float increment = currentSpread / 9f;
		
		line.SetVertexCount(rayCount);

        Vector3 from = position + Quaternion.Euler(0f, angle - currentSpread * 0.5f, 0f) * (Vector3.forward * minRange);

		line.SetPosition(0, from);
		
		for(int i = 0; i < 10; i++) 
		{
			line.SetPosition(1 + i, position + Quaternion.Euler(0f, angle - currentSpread * 0.5f + i*increment, 0f) * (Vector3.forward * maxRange * rangeMultiplier));
		}
		
		if(minRange > 0) 
		{
			for(int i = 0; i < 9; i++) 
			{
				line.SetPosition(11 + i, position + Quaternion.Euler(0f, angle + currentSpread * 0.5f - i*increment, 0f) * (Vector3.forward * minRange));
			}
		}
		line.SetPosition(rayCount-1, from);
	}
}
