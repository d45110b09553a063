/*
 * Shows a shield bubble at a position, optionally following the owner, with appear and disappear
 * effects. Initialize sizes it, and Update removes it back to the pool after duration seconds.
 */
using UnityEngine;

public class Shieldbubble : MonoBehaviour
{
	public AbilityInfo info;

	public float range;

	public float duration;

	[HideInInspector]
	public PlayerController player;

	public Collider colliderObject;

	public bool keepWithPlayer;

	private float timer;

	public Color instantiateEffectColor;

	private void OnEnable()
	{
		timer = 0f;
	}

	public void Initialize()
	{
		// Equal to sqrt(range² − 1): range 2 gives about 1.73. A range below 1 makes Asin return
		// NaN.
		float colliderScale = range * Mathf.Cos(Mathf.Asin(1f / range));
		colliderObject.transform.localScale = new Vector3(colliderScale, colliderScale, colliderScale);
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
		if (keepWithPlayer)
		{
			// Following the player requires player to be set whenever keepWithPlayer is true.
			base.transform.position = player.transform.position;
		}
		// Timer resets in OnEnable, so each pooled reuse gets the full duration.
		if (timer >= duration)
		{
			PowerupInstantiateEffect component = ProjectileHitVFXManager.instance.Get(17).GetComponent<PowerupInstantiateEffect>();
			component.color = instantiateEffectColor;
			component.gameObject.SetActive(true);
			component.OnDestroyEffect(base.transform.position);
			Pool.Destroy(base.gameObject, 0f);
		}
	}
}
