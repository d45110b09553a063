/*
 * Pooled decoy that copies its owner's look and pose, walks forward, and counts as a player until
 * duration runs out. Activate, called after the hidden fields are set, dresses the model and gives
 * its own PlayerController health 1, the Active state and a threat value scaled from the owner's.
 * It then adds that controller to Game.players and may shorten range so the decoy stops before
 * obstacles. When the time is up, Update optionally explodes, marks the decoy dead, removes it
 * from Game.players and returns it to the pool.
 */
using UnityEngine;

public class HoloPlayer : MonoBehaviour
{
	public float explosionDamage;

	public float explosionRadius;

	public SoundEffect explosionSound;

	private float explosionParticleHeight = 0.05f;

	public int explosionVfxID = 12;

	public Material material;

	public float speed = 1f;

	public float animationSpeedModifier = 1f;

	private Material material_;

	private PlayerModel model_;

	[HideInInspector]
	public PlayerController playerController;

	[HideInInspector]
	public float duration;

	[HideInInspector]
	public float range;

	[HideInInspector]
	public float threatMultiplier;

	private float timer;

	private float distanceTravelled;

	private PlayerController holoPlayerController_;

	public PlayerModel model => model_ ?? (model_ = GetComponentInChildren<PlayerModel>());

	public PlayerController holoPlayerController => holoPlayerController_ ?? (holoPlayerController_ = GetComponent<PlayerController>());

	private void Start()
	{
	}

	private void OnEnable()
	{
		timer = 0f;
		// Both counters restart for pool reuse; range keeps any value shortened by an earlier
		// Activate until the caller sets it again.
		distanceTravelled = 0f;
	}

	private void Update()
	{
		timer += Time.deltaTime;
		if (timer >= duration)
		{
			if (explosionRadius > 0f)
			{
				Explode();
			}
			holoPlayerController.health = 0f;
			holoPlayerController.state = PlayerState.Dead;
			holoPlayerController.externalThreatValue = -1f;
			Singleton<Game>.Instance.players.Remove(holoPlayerController);
			Pool.Destroy(base.gameObject);
		}
		if (distanceTravelled < range)
		{
			distanceTravelled += speed * Time.deltaTime;
			base.transform.Translate(model.transform.forward * speed * Time.deltaTime);
		}
		// The walk animation runs at speed times animationSpeedModifier while moving, and drops to
		// 0 once distanceTravelled reaches range.
		model.PlayWalkAnimation((distanceTravelled < range) ? (speed * animationSpeedModifier) : 0f);
	}

	public void Activate()
	{
		model.playerInfo = playerController.info;
		model.SetAllParts(playerController.model.GetAllParts());
		if (null != material)
		{
			// The tinted copy is created once and kept across pool reuses, so later activations
			// only update its color.
			if (null == material_)
			{
				material_ = new Material(material);
			}
			material_.SetColor("_Color", playerController.info.color.mainColor);
			model.OverrideMaterial(material_);
		}
		if (model.HasPart(Part.Position.LeftArm))
		{
			model.GetPart(Part.Position.LeftArm).weapon.SampleAnimation("PullUp", 1f);
		}
		if (model.HasPart(Part.Position.RightArm))
		{
			model.GetPart(Part.Position.RightArm).weapon.SampleAnimation("PullUp", 1f);
		}
		model.torsoAngle = playerController.torsoRotation;
		model.SetLegsAngle(playerController.torsoRotation);
		holoPlayerController.info = playerController.info;
		holoPlayerController.health = 1f;
		holoPlayerController.state = PlayerState.Active;
		holoPlayerController.externalThreatValue = playerController.aiThreatValue * threatMultiplier;
		Singleton<Game>.Instance.players.Add(holoPlayerController);
		if (range > 0f)
		{
			int layerMask = 8397312;
			// Casts a sphere of radius 0.75 from 1 unit up and 0.1 behind, along the model's
			// facing, for range plus 0.1. On a hit, range becomes the distance from the decoy's
			// position to the hit point minus 0.85, so a hit 4 units away leaves 3.15.
			if (Physics.SphereCast(base.transform.position + Vector3.up - model.transform.forward * 0.1f, 0.75f, model.transform.forward, out var hitInfo, range + 0.1f, layerMask))
			{
				range = (base.transform.position - hitInfo.point).magnitude - 0.85f;
			}
		}
	}

	private void Explode()
	{
		explosionSound.Play(base.transform.position);
		// An explosionVfxID of 0 or less skips only the visual; the sound still plays and the
		// damage is still applied, credited to the owner.
		if (explosionVfxID > 0)
		{
			ProjectileHitVFXManager.instance.Get(explosionVfxID, explosionRadius, new Vector3(base.transform.position.x, explosionParticleHeight, base.transform.position.z)).gameObject.SetActive(value: true);
		}
		Explosion.CalculateExplosion(base.transform.position, explosionRadius, explosionDamage, DamageSource.PlayerAbility, "HoloPlayer", playerController);
	}
}
