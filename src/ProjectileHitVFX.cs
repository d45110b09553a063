/*
 * Plays a pooled hit effect. Once enabled by its pool, it waits a few frames in LateUpdate, then
 * starts its particle system and sound. After effectLength plus two seconds it hands itself back
 * to its owner pool.
 */
using UnityEngine;

/// <summary>
/// Visual effect that is played when a tracer projectile hits a target
/// </summary>
public class ProjectileHitVFX : MonoBehaviour {
	public SoundEffect hitSound;
	[Tooltip("Lifetime of the effect. after this, the effect instance is reusable")]
	public float effectLength = 10f;
	[Tooltip("Number of frames to skip before firing the particle effect. Should prevent particle warping")]
	int frameSkip = 2;

	// Pooling references and state params:
	internal bool isPooled {get; set;}
	internal ProjectileHitVFXManager.ProjectileVFXPool owner;
	int skippedFrames = 0;

	// Set these in the prefab editor:
	public ParticleSystem particleEffect;
	public Vector3 relativePosition = Vector3.zero;
	public Transform targetTransform = null;
	public bool isEnabled = false;
	bool isActive = false;

	void Start() {
	}

	void Update() {
		if(targetTransform) {
			// Follows the target each frame by converting relativePosition from the target's local
			// space into world space.
			transform.position = targetTransform.TransformPoint(relativePosition);
		}
	}

	void LateUpdate() {
		// Fires once per activation, because isActive blocks repeats. skippedFrames must first
		// reach frameSkip: with the default 2, counts 0 and 1 fail, so playback starts on the
		// third enabled LateUpdate.
		if(isEnabled && !isActive && skippedFrames >= frameSkip) {
			if(particleEffect) {
				particleEffect.Play();
			}
			if(hitSound.hasClip) {
				hitSound.Play(transform.position);
			}
			StartCoroutine(RemoveFromWorld());
			isActive = true;
		}
		if(isEnabled) {
			skippedFrames++;
		}
	}

	protected virtual void OnEnable() {
	}

	public void Play() {
	}

	System.Collections.IEnumerator RemoveFromWorld() {
		yield return new WaitForSeconds(effectLength+2f);
		isEnabled = false;
		isActive = false;
		// Push reparents the effect under its pool container, clears targetTransform and queues it
		// for reuse.
		owner.Push(this);
		skippedFrames = 0;
	}
}
