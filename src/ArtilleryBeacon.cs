/*
 * Pooled marker that waits activationDelay seconds, then spawns one ArtilleryStrike aimed at its
 * own transform; once the strike reports allowStrike, it returns both itself and the strike to the
 * pool.
 */
using UnityEngine;

public class ArtilleryBeacon : MonoBehaviour
{
	public ArtilleryStrike artilleryPrefab;

	public float activationDelay;

	[HideInInspector]
	public PlayerController playerController;

	[HideInInspector]
	public int grenadeCount;

	[HideInInspector]
	public float explosionDamage;

	[HideInInspector]
	public float explosionRadius;

	private Rigidbody body_;

	private float timer;

	private bool activated;

	private ArtilleryStrike strike;

	public Rigidbody body => body_ ?? (body_ = GetComponent<Rigidbody>());

	private void Start()
	{
	}

	private void OnEnable()
	{
		timer = 0f;
		activated = false;
	}

	private void Update()
	{
		timer += Time.deltaTime;
		// The activated flag makes Activate run only once per activation, and OnEnable clears it
		// for pool reuse.
		if (timer >= activationDelay && !activated)
		{
			timer = 0f;
			Activate();
		}
		if (activated && strike.allowStrike)
		{
			Pool.Destroy(base.gameObject);
			Pool.Destroy(strike.gameObject);
			strike = null;
		}
	}

	public void Activate()
	{
		activated = true;
		strike = Object.Instantiate(artilleryPrefab);
		strike.customTarget = base.transform;
		strike.beacon = this;
		strike.Strike(base.transform.position, grenadeCount, 10f, 10f, 1f);
	}
}
