using UnityEngine;

/// <summary>
/// Sphere of changed time left by the Timestop and TimeAcceleration abilities. For duration
/// seconds everything it affects inside range runs at modifier: players through their
/// speedModifier (which they reset every physics step), enemies by a stun while the modifier
/// is 0 and by scaled body velocity otherwise.
/// </summary>
public class TimeField : MonoBehaviour
{
	[HideInInspector]
	public AbilityInfo info;

	[HideInInspector]
	public float range;

	[HideInInspector]
	public float duration;

	/// <summary>
	/// Time scale inside the field: 0 stops, above 1 speeds up. Timestop keeps the prefab's
	/// value; TimeAcceleration sets the ability tier's.
	/// </summary>
	public float modifier;

	/// <summary>
	/// The player who made the field.
	/// </summary>
	[HideInInspector]
	public PlayerController player;

	public bool affectPlayers;

	public bool affectEnemies;

	private float timer;

	private void OnEnable()
	{
		// Pooled instances are reused and would otherwise expire at once.
		timer = 0f;
	}

	/// <summary>
	/// Call after setting range so the trigger and visual sphere match it.
	/// </summary>
	public void Initialize()
	{
		SphereCollider sphere = GetComponent<SphereCollider>();
		if (null != sphere)
		{
			sphere.radius = range;
		}
		SphereEffect effect = GetComponentInChildren<SphereEffect>();
		if (null != effect)
		{
			effect.SetRadius(range);
		}
	}

	private void Update()
	{
		timer += Time.deltaTime;
		if (timer >= duration)
		{
			Pool.Destroy(gameObject, 0f);
		}
	}

	private void FixedUpdate()
	{
		foreach (Collider collider in Physics.OverlapSphere(transform.position, range))
		{
			if (affectPlayers)
			{
				PlayerController playerController = collider.GetComponent<PlayerController>();
				if (null != playerController)
				{
					playerController.speedModifier = modifier;
				}
			}
			if (affectEnemies)
			{
				EnemyController enemy = collider.GetComponent<EnemyController>();
				if (null != enemy)
				{
					if (modifier <= 0f)
					{
						enemy.statusEffects.ApplyEffect(StatusEffect.Create(StatusEffect.Effect.Stunned, Time.fixedDeltaTime * 2f, 1f));
					}
					Rigidbody body = enemy.GetComponent<Rigidbody>();
					if (null != body)
					{
						body.velocity *= modifier;
					}
				}
			}
		}
	}
}
