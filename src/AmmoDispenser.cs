/*
 * Pooled zone object that keeps resetting the free-ammo timer on both weapon slots of any player
 * inside its sphere trigger. The spawning code fills the hidden fields and then calls Initialize,
 * which sizes the trigger and the visual sphere to range and plays a colored spawn effect. Update
 * counts up to duration, plays a matching end effect and returns the object to the pool.
 */
using UnityEngine;

public class AmmoDispenser : MonoBehaviour
{
	public Transform rotateTransform;

	public bool keepWithPlayer;

	public Color instantiateEffectColor;

	[HideInInspector]
	public AbilityInfo info;

	[HideInInspector]
	public float range;

	[HideInInspector]
	public float duration;

	[HideInInspector]
	public PlayerController playerController;

	private float timer;

	/// <summary>
	/// Pooled instances are reused, so the lifetime count has to restart on each activation.
	/// </summary>
	private void OnEnable()
	{
		timer = 0f;
	}

	public void Initialize()
	{
		GetComponent<SphereCollider>().radius = range;
		SphereEffect componentInChildren = GetComponentInChildren<SphereEffect>();
		if (null != componentInChildren)
		{
			componentInChildren.SetRadius(range);
		}
		PowerupInstantiateEffect component = ProjectileHitVFXManager.instance.Get(17).GetComponent<PowerupInstantiateEffect>();
		component.color = instantiateEffectColor;
		component.gameObject.SetActive(true);
		component.OnInstantiateEffect(base.transform.position);
	}

	private void Update()
	{
		timer += Time.deltaTime;
		if (timer >= duration)
		{
			PowerupInstantiateEffect component = ProjectileHitVFXManager.instance.Get(17).GetComponent<PowerupInstantiateEffect>();
			component.color = instantiateEffectColor;
			component.gameObject.SetActive(true);
			component.OnDestroyEffect(base.transform.position);
			Pool.Destroy(base.gameObject);
		}
		if (null != rotateTransform)
		{
			rotateTransform.Rotate(0f, Time.deltaTime * 100f, 0f);
		}
	}

	private void LateUpdate()
	{
		if (keepWithPlayer)
		{
			base.transform.position = playerController.transform.position;
		}
	}

	/// <summary>
	/// Runs on every physics step a collider stays inside, so the 0.2 value is renewed continuously
	/// while the player remains; weapon slots that test false are skipped.
	/// </summary>
	private void OnTriggerStay(Collider col)
	{
		PlayerController component = col.GetComponent<PlayerController>();
		if (null != component)
		{
			if ((bool)component.weapons[0])
			{
				component.weapons[0].freeAmmoTimer = 0.2f;
			}
			if ((bool)component.weapons[1])
			{
				component.weapons[1].freeAmmoTimer = 0.2f;
			}
		}
	}
}
