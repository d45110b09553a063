using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Instantiates (and pools) ProjectileHitVFX objects from registered prefabs.
/// Access via instance property.
/// </summary>
[ExecuteInEditMode] // So instance can be determined before Start()
public class ProjectileHitVFXManager : MonoBehaviour {
	[System.Serializable]
	public class ProjectileVFXPool {
		public string name;
		public int index;
		public int initialSize = 32;
		public ProjectileHitVFX prefab;

		Transform container;
		Queue<ProjectileHitVFX> pool;

		/// <summary>
		/// Grows the pool by one when it is empty or not yet built, so Pop always returns an
		/// instance.
		/// </summary>
		internal ProjectileHitVFX Pop() {
			if(pool is null || pool.Count == 0) {
				Create(1);
			}

			ProjectileHitVFX obj = pool.Dequeue();
			obj.isPooled = false;
			obj.isEnabled = true;

			return obj;
		}

		internal void Push(ProjectileHitVFX obj) {
			// Guards against pushing the same instance twice, which would queue it twice and hand
			// it out to two callers.
			if(obj.isPooled) {
				return;
			}

			// Moves the object under the container and clears the follow target, so a reused
			// effect stops tracking the last object it hit.
			obj.transform.parent = container;
			obj.targetTransform = null;
			obj.transform.localScale = Vector3.one;
			obj.isPooled = true;
			pool.Enqueue(obj);
		}

		internal void Create(int count = 1) {
			// The prefab is deactivated first so its clones are created inactive.
			prefab.gameObject.SetActive(false);

			// The queue is built together with the container, so it only exists once a container
			// has been made.
			if(null == container) {
				pool = new Queue<ProjectileHitVFX>();
				container = new GameObject(prefab.name + "_Container").transform;
				// Requires instance to be set, so Create must not run before the manager's Awake.
				container.parent = ProjectileHitVFXManager.instance.transform;
			}

			for(int i=0; i<count; i++) {
				ProjectileHitVFX o = Instantiate(prefab);
				o.owner = this;
				Push(o);
			}
		}
	}

	/// <summary>
	/// Named effects, by their index in effects (after the numbered hit effects 0-17).
	/// </summary>
	public enum HitType {
		VFX_Impact_FxAirCurrentAttachedGround = 18,
		Effect_Fire = 19,
		Blood_Giblet = 20,
		VFX_Impact_FxBreakingGlass = 21
	}

	public static ProjectileHitVFXManager instance {get; private set;}
	public bool isInitialized {get; private set;}
	bool isInitializing = false;
	public ProjectileVFXPool[] effects;
	public float trailOptimizationLifetimeThreshold = 5f;
	public int trailOptimizationMaxTrails = 8;

	void Awake() {
		// Keeps one manager only; any later copy destroys its own GameObject.
		if(instance) {
			Destroy(gameObject);
			return;
		} else {
			instance = this;
		}

		// The pools are only filled in play mode, even though the class also runs in edit mode.
		if(Application.isPlaying) {
			Initialize();
		}
	}

	public void Initialize() {
		StartCoroutine(InitAsync(500f));
	}

	void Update() {
		// Keeps each pool's index equal to its array position, even after the array is edited.
		for(int i=0; i<effects.Length; i++) {
			effects[i].index = i;
		}
	}

	/// <summary>
	/// Create a ProjectileHitVFX object from the instance for the particular prefab
	/// set via the registered effects array
	/// </summary>
	/// <param name="id">Index of the effect from the registered effects array</param>
	/// <returns>A ProjectileHitVFX object</returns>
	public ProjectileHitVFX Get(int id) {
		// An out-of-range id is logged and falls back to effect 0, so the array must contain at
		// least one entry.
		if(id < 0 || id >= effects.Length) {
			Debug.LogError("No such projectile hit effect! ID: " + id);
			id = 0;
		}

		ProjectileHitVFX obj = effects[id].Pop();
		// Resets the scale because a pooled instance may still carry the scale from its last use.
		obj.transform.localScale = Vector3.one;
		return obj;
	}

	public ProjectileHitVFX Get(int id, float scale) {
		ProjectileHitVFX obj = Get(id);
		obj.transform.localScale = Vector3.one * scale;
		return obj;
	}

	/// <summary>
	/// Create a ProjectileHitVFX object from the instance for the particular prefab
	/// set via the registered effects array, attach it to the specified transform
	/// at a relative position, and scale the effect
	/// </summary>
	/// <param name="id">Index of the effect from the registered effects array</param>
	/// /// <param name="scale">Size multiplier for the effect</param>
	/// <param name="attachTo">Target transform to attach to</param>
	/// <param name="relativePosition">Local position relative to the target transform</param>
	/// <returns>A ProjectileHitVFX object</returns>
	public ProjectileHitVFX Get(int id, float scale, Transform attachTo, Vector3 relativePosition) {
		ProjectileHitVFX obj = Get(id, scale);
		obj.targetTransform = attachTo;
		obj.relativePosition = relativePosition;
		return obj;
	}

	/// <summary>
	/// Create a ProjectileHitVFX object from the instance for the particular prefab
	/// set via the registered effects array, put it in the scene at a world position
	/// and scale it
	/// </summary>
	/// <param name="id">Index of the effect from the registered effects array</param>
	/// <param name="scale">Size multiplier for the effect</param>
	/// <param name="worldPosition">World position to put the effect</param>
	/// <returns>A ProjectileHitVFX object</returns>
	public ProjectileHitVFX Get(int id, float scale, Vector3 worldPosition) {
		ProjectileHitVFX obj = Get(id, scale);
		obj.transform.position = worldPosition;
		return obj;
	}

	// Private:
	System.Collections.IEnumerator InitAsync(float maxMSPerFrame = 500f) {
		// Returns early while init is done or in progress, so repeated Initialize calls never fill
		// the pools twice.
		if(isInitialized) {
			yield break;
		}

		if(isInitializing) {
			yield break;
		}

		isInitializing = true;
		var t0 = System.DateTime.Now;

		for(int i=0; i<effects.Length; i++) {
			for(int j=0; j<effects[i].initialSize; j++) {
				effects[i].Create(1);
				// Returns control to the engine once a frame has used more than maxMSPerFrame;
				// with 500, a frame may spend up to about half a second creating objects.
				if((System.DateTime.Now - t0).TotalMilliseconds > maxMSPerFrame) {
					t0 = System.DateTime.Now;
					yield return new WaitForEndOfFrame();
				}
			}
			// Every pool waits at least one frame after filling, even when it is fast.
			yield return null;
		}

		isInitialized = true;
		isInitializing = false;
	}
}
