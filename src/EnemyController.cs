using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Generic controller for all enemies
/// </summary>
public class EnemyController : MonoBehaviour {

	/// <summary>
	/// Holder for this enemies base health
	/// </summary>
	public float baseHealth { get; private set; }

    public int XPDropCount = 8;

	/// <summary>
	/// The amount of damage taken before this enemy dies
	/// </summary>
	public float health = 1;

    /// <summary>
    /// The amount to add to the threat of the enemies on this enemies death 
    /// </summary>
    public float threatIncreaseOnDeath = 0.1f;

    /// <summary>
    /// The type of enemy this is, this defines how it dies visually
    /// </summary>
    public EnemyBuildType buildType = EnemyBuildType.Human;

	/// <summary>
	/// The splataer prefab to play when damaged
	/// </summary>
	public Splatter splatterPrefab;

	/// <summary>
	/// The current splatter effect instance
	/// </summary>
	Splatter splatterEffect;

    /// <summary>
    /// The object that is influenced by any and all buffs
    /// </summary>
    StatusEffects statusEffects_;
    /// <summary>
    /// Created on first access, so an enemy without a StatusEffects component gets one added the
    /// first time anything reads this.
    /// </summary>
    public StatusEffects statusEffects
    {
        get
        {
            if (statusEffects_ == null)
            {
                statusEffects_ = GetComponent<StatusEffects>();
                if (statusEffects_ == null)
                    statusEffects_ = gameObject.AddComponent<StatusEffects>();
            }
            return statusEffects_;
        }
    }

    /// <summary>
    /// Cache to the AI agent controlling this enemy
    /// </summary>
    AIAgent aiAgent;

	/// <summary>
	/// Visual to play when taking damage
	/// </summary>
	public GameObject onTakeDamageVisualPrefab;

	/// <summary>
	/// Visaul to activate when destroyed
	/// </summary>
	public GameObject onDestroyVisualsPrefab;

    // Queue of components to disable after applying a physical knockback
    List<Behaviour> disabledComponents = new List<Behaviour>();

    // Cache to GibletExplosion component
    GibletExplosion gibletExplosion;

	/// <summary>
	/// Set health defaults
	/// </summary>
	public virtual void Awake()
	{
		// Captured in Awake, before any damage, so RestoreHealth can reset pooled enemies to their
		// authored or spreadsheet value.
		baseHealth = health;
        aiAgent = GetComponent<AIAgent>();
	}

	public virtual void Start()
	{
		gibletExplosion = GetComponent<GibletExplosion>();

		if(splatterPrefab)
		{
			splatterEffect = Instantiate(splatterPrefab) as Splatter;
			splatterEffect.followTransform = transform;
			splatterEffect.SetEmission(0);
		}
	}

	/// <summary>
	/// Restores vitality ready for use. Useful for things like pooled enemies
	/// </summary>
	public void RestoreHealth()
	{
		health = baseHealth;
	}

    /// <summary>
    /// Apply knockback dumb physics rigidbody if the enemy is being used
    /// </summary>
    /// <param name="vec"></param>
    public virtual void Push(Vector3 vec)
    {
        var rb = GetComponent<Rigidbody>();
        if (null != rb)
        {
            // Knockback needs a dynamic body; rotation and height stay frozen so the enemy slides
            // flat on the ground.
            rb.isKinematic = false;
            rb.drag = 0;
            rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;

            rb.AddForce(vec, ForceMode.Impulse);

            // Every enabled behaviour, this one included, is switched off and remembered so AI and
            // movement stop fighting the impulse.
            foreach (var item in GetComponents<Behaviour>())
            {
                if( item.enabled )
                {
                    disabledComponents.Add(item);
                    item.enabled = false;
                }
            }

            // Re-enables this controller straight away, because Update must keep running to
            // restore the others once the body slows down.
            enabled = true;
        }
    }

    /// <summary>
    /// A component that controls any physical knockback depending on the enemy model
    /// </summary>
    public virtual void Update()
    {
        if (disabledComponents.Count > 0)
        {
            var rb = GetComponent<Rigidbody>();
            var vel = rb.velocity;
            var sqrt = vel.sqrMagnitude;

            // Squared speed under 0.1 means under about 0.32 units per second; only then is
            // control handed back.
            if (sqrt < 0.1f)
            {
                foreach (var item in disabledComponents)
                {
                    item.enabled = true;
                }

                // Clearing is what ends the knockback state, since Update only acts while the list
                // is non-empty.
                disabledComponents.Clear();

                rb.drag = 0;
                rb.isKinematic = true;
                rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY;
            }
            else
            {
                // Drag grows by 4 per second, so a long slide slows down faster and faster until
                // it drops below the threshold.
                rb.drag += Time.deltaTime * 4;
            }
        }
    }

    public virtual void LateUpdate()
    {
    }

    /// <summary>
    /// Takes the specicified damage and removes it from current health
    /// </summary>
    /// <param name="damage"></param>
    public virtual Projectile.DamageDealt TakeDamage( float damage, Vector3 hitDir, PlayerController damagedByPlayer = null, float fireProbability = -0.01F )
	{
        Projectile.DamageDealt dd = new Projectile.DamageDealt();

        // Zero or negative damage, or an enemy that is already dead, returns an empty result and
        // triggers nothing.
        if ( damage > 0 && health > 0 )
		{
            // A dot product below -0.5 means the hit direction points against this enemy's right
            // axis by more than 60 degrees.
            if (damagedByPlayer && damagedByPlayer.backstabDamageMultiplier != 1 && Vector3.Dot(hitDir, transform.right) < -0.5f)
            {
                damage *= damagedByPlayer.backstabDamageMultiplier;
            }

            if ( null != aiAgent )
            {
                aiAgent.OnDamaged();
            }
            else
            {
                // If the agent was not cached in Awake, it is fetched here, but this hit does not
                // notify it.
                aiAgent = GetComponent<AIAgent>();
            }

            // Reports only the damage that health could absorb, e.g. 30 damage against 10 health
            // reports 10.
            dd.damage = damage - Mathf.Max(0, (damage - health) );
			health -= damage;

			if( splatterEffect )
			{
                if( Settings.current.goreType == GoreType.Normal )
				    splatterEffect.Play( damage * 25 );
			}

			if ( health <= 0 )
			{
                if (null != damagedByPlayer)
                {
                    damagedByPlayer.dynamicThreatValue += damagedByPlayer.killThreatWeight;
                }

				if( gibletExplosion )
				{
					// Gib force grows with the killing blow, e.g. 20 damage gives power 12 and a
					// push of 10 along the hit direction.
					gibletExplosion.explosionPower =  4f + damage * 0.4f;
					gibletExplosion.externalDirection = hitDir * damage * 0.5f;
					gibletExplosion.externalFireProbability = fireProbability;
					gibletExplosion.bleed = buildType == EnemyBuildType.Human;
				}

				// OnDeath runs before OnDeathVisual so threat and AI are updated before the gib
				// explosion plays.
				OnDeath();
				OnDeathVisual();
				Singleton<Core>.Instance.enemyDatabase.SpawnXPTokens(transform.position, XPDropCount, Color.white);

				if( splatterEffect )
				{
					// A burst of 50, then emission eases back to zero over half a second.
					splatterEffect.SetEmission( 50 );
					splatterEffect.SetEmission( 0, 0.5f );
				}

                dd.dead = true;
            }
			else
			{
				TakeDamageVisual();
			}
		}

        return dd;
	}

    /// <summary>
    /// Execute functionality here as this enemy has been killed
    /// </summary>
    public virtual void OnDeath()
    {
        var anim = (GameObject)null;

        if (null != anim)
        {
            //	If we are actually using the animation, manually snap its position to this
            anim.transform.position = transform.position;
        }


        MasterAI.Instance.InjectThreat(threatIncreaseOnDeath);

		if( Settings.current.goreType == GoreType.Normal && splatterEffect )
			splatterEffect.Play(1f);

        // Enemies without an AIAgent skip agent notification.
        if (null != aiAgent)
        {
            aiAgent.OnDeath();
            aiAgent.OnDestroyed();
        }
    }

	/// <summary>
	/// This should visualise being destroyed, anything from porting gibs to just destroying
	/// </summary>
	public virtual void OnDeathVisual()
	{
        if( gibletExplosion )
            gibletExplosion.Explode();
    }

	public virtual void TakeDamageVisual()
	{
        if( onTakeDamageVisualPrefab && Settings.current.goreType == GoreType.Normal )
            Destroy( Instantiate( onTakeDamageVisualPrefab, transform.position, transform.rotation ), 10 );
	}

    public enum EnemyBuildType
    {
        Human = 0,
        Robot = 1
    }
}
