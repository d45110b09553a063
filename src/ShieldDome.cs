/*
 * Runs an energy shield that can spin, tint and ripple when hit. When maxEnergy is positive,
 * TakeDamage drains energy. Reaching zero disables the listed colliders and renderers and starts a
 * reactivation countdown, and Update restores full energy when it expires. Smaller hits pause
 * recharging for rechargeDelay seconds, after which energy refills at rechargeRate per second up
 * to maxEnergy. With maxEnergy zero the shield takes no damage but still ripples.
 */
using UnityEngine;

public class ShieldDome : MonoBehaviour {
	public float maxEnergy = 0f;
	public float rechargeRate = 0.1f;
	public float rechargeDelay = 0f;

	float energy = 0f;
	float rechargeDelayTimer = 0f;
	float reactivationTimer = 0f;
	public float reactivationTime = 2f;
	bool disabled = false;
	public Collider[] shieldColliders = null;
	public Renderer[] shieldRenderers = null; 
	public bool colorable = true;
	public Color startColor = Color.white;
	public Color endColor = Color.red;
	public Color takeHitColor = Color.white;
	public bool isDamageable {get {return maxEnergy > 0f;}}
	public bool isShieldActive {get {return !disabled;}}
	public bool spin = true;
	public float spinSpeed = 100f;
	float hitForce = 0;
	private Renderer renderer_ {get; set;}

	void Awake() {
		if(colorable) {
			renderer_ = GetComponent<Renderer>();
			// Copies the material so colour and ripple changes affect only this shield. OnEnable,
			// which Unity calls after Awake, relies on renderer_ being set here.
			renderer_.material = new Material(renderer_.material);
		}
	}

	void OnEnable() {
		if(colorable) {
			renderer_.material.color = startColor;
		}

		if(isDamageable) {
			energy = maxEnergy;
		}
	}

	void Update() {
		if(isDamageable) {
			if(reactivationTimer > 0f) {
				reactivationTimer -= Time.deltaTime;
				if(reactivationTimer <= 0f) {
					ActivateShield();
				}
			}

			if(!disabled) {
				if(rechargeDelayTimer > 0f) {
					rechargeDelayTimer -= Time.deltaTime;
				}

				if(energy < maxEnergy && rechargeDelayTimer <= 0f) {
					energy = Mathf.Min(energy + rechargeRate * Time.deltaTime, maxEnergy);
				}
			}
		}

		if(spin) {
			transform.Rotate(0f, 0f, spinSpeed * Time.deltaTime);
		}

		if(colorable && hitForce > 0.01f) {
			// Eases hitForce toward zero by a deltaTime fraction each frame, so at 60 fps 1.0
			// becomes about 0.983. Below 0.01 it snaps to 0 and the updates stop.
			hitForce = Mathf.Lerp(hitForce, 0f, Time.deltaTime);
			if(hitForce < 0.01f) {
				hitForce = 0f;
			}
			renderer_.material.SetFloat("_HitRipple", hitForce);
		}

	}

	public void SetColorState(float state) {
		if(colorable) {
			// A state of 0 gives startColor and 1 gives endColor. Color.Lerp clamps values outside
			// that range.
			renderer_.material.color = Color.Lerp(startColor, endColor, state);
		}
	}

	public void TakeDamage(float damage) {
		// The ripple is set on every hit, even for zero damage or an undamageable shield.
		hitForce = 1f;

		if(!isDamageable) {
			return;
		}

		if(damage > 0.0f) {
			energy -= damage;

			if(energy <= 0f) {
				// For example, energy 5 hit by 8 drops to -3. It stays there, because Update skips
				// recharging while disabled, until ActivateShield resets it to maxEnergy.
				reactivationTimer = reactivationTime;
				// Deactivate shield:
				DeactivateShield();
			} else {
				rechargeDelayTimer = rechargeDelay;
			}
		}
	}

	public void ActivateShield() {
		reactivationTimer = 0f;
		rechargeDelayTimer = 0f;
		energy = maxEnergy;
		disabled = false;
		for(int i=0; i<shieldColliders.Length; i++) {
			if(null != shieldColliders[i]) {
				shieldColliders[i].enabled = true;
			}
		}
		for(int i=0; i<shieldRenderers.Length; i++) {
			if(null != shieldRenderers[i]) {
				shieldRenderers[i].enabled = true;
			}
		}
	}

	public void DeactivateShield() {
		disabled = true;
		rechargeDelayTimer = 0f;
		for(int i=0; i<shieldColliders.Length; i++) {
			if(null != shieldColliders[i]) {
				shieldColliders[i].enabled = false;
			}
		}
		for(int i=0; i<shieldRenderers.Length; i++) {
			if(null != shieldRenderers[i]) {
				shieldRenderers[i].enabled = false;
			}
		}
	}
}
