/*
 * Moves a projectile's trail into a shared container and copies its former parent's position and
 * rotation every frame. A static count shared by every trail tracks the active ones. When the
 * count exceeds the manager's maximum, trails older than the lifetime threshold are marked
 * optimized and leave the count, and they rejoin it later.
 */
using UnityEngine;

public class ProjectileTrail : MonoBehaviour {
	public static int activeTrailCount {get; private set;}
	static Transform trailContainer {get; set;}
	public bool isPlaying {get; private set;}
	public bool isOptimized {get; private set;}
	private Transform rootTransform;
	float lifeTime = 0f;
	float optimizedTime = 0f;

	public virtual void OnProjectileSpawn() {
		lifeTime = 0f;
		optimizedTime = 0f;
		isPlaying = true;
		// Each spawn adds one to the shared count. OnProjectileDestroy takes it back unless
		// OnBeginOptimize already did.
		activeTrailCount++;
		isOptimized = false;
		gameObject.SetActive(true);
	}

	public virtual void OnProjectileDestroy() {
		if(!isOptimized) {
			activeTrailCount--;
		}
		isPlaying = false;
	}

	protected virtual void Awake() {
		if(!trailContainer) {
			trailContainer = (new GameObject("ProjectileTrails")).transform;
		}

		// Stores the original parent before detaching, so LateUpdate can keep following it.
		// Without this step the trail would stay where it spawned.
		rootTransform = transform.parent;
		transform.parent = trailContainer;
		transform.localScale = Vector3.one;
	}

	protected virtual void Update() {
		if(isPlaying) {
			lifeTime += Time.deltaTime;
			// The count is read before this trail changes it, so every playing trail over the
			// threshold may optimize in the same frame.
			if(activeTrailCount > ProjectileHitVFXManager.instance.trailOptimizationMaxTrails) {
				if(!isOptimized && lifeTime > ProjectileHitVFXManager.instance.trailOptimizationLifetimeThreshold) {
					OnBeginOptimize();
				}
			} else {
				// optimizedTime grows whenever the count is at or below the maximum; it starts
				// from zero when the trail is optimized.
				optimizedTime += Time.deltaTime;
				if(isOptimized && optimizedTime > ProjectileHitVFXManager.instance.trailOptimizationLifetimeThreshold) {
					OnDoneOptimizing();
				}
			}
		}
	}

	protected virtual void LateUpdate() {
		if(!rootTransform) {
			return;
		}

		transform.position = rootTransform.position;
		transform.rotation = rootTransform.rotation;
	}

	protected virtual void OnBeginOptimize() {
		activeTrailCount--;
		optimizedTime = 0f;
		isOptimized = true;
	}

	protected virtual void OnDoneOptimizing() {
		activeTrailCount++;
		optimizedTime = 0f;
		isOptimized = false;
	}
}
