/*
 * Pooled zone that keeps a list of the players inside its sphere trigger, maintained by the enter
 * and exit callbacks. Each frame it applies a negative damage amount of power per second to every
 * listed player, credited to the owning playerController. As with the ammo zone, Initialize sizes
 * the trigger and sphere effect to range and plays the spawn effect, and Update returns the object
 * to the pool after duration seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class HealingStation : MonoBehaviour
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
	public float power;

	[HideInInspector]
	public PlayerController playerController;

	private float timer;

	private List<PlayerController> players = new List<PlayerController>();

	private void OnEnable()
	{
		timer = 0f;
		// Clearing the list on each reuse drops any players recorded during the previous
		// activation.
		players.Clear();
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
		foreach (PlayerController player in players)
		{
			// The amount scales with frame time: power 10 at a deltaTime of 0.02 passes -0.2,
			// which adds up to 10 per second.
			player.TakeDamage(0f - power * Time.deltaTime, DamageSource.PlayerAbility, "HealingStation", playerController);
		}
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

	private void OnTriggerEnter(Collider col)
	{
		PlayerController component = col.GetComponent<PlayerController>();
		// The Contains check keeps each player listed only once, so a second enter event cannot
		// double the effect.
		if (null != component && !players.Contains(component))
		{
			players.Add(component);
		}
	}

	private void OnTriggerExit(Collider col)
	{
		PlayerController component = col.GetComponent<PlayerController>();
		if (null != component)
		{
			players.Remove(component);
		}
	}
}
