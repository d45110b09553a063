/*
 * Speeds up the mine's warning light while any enemy or player is inside its trigger. It does this
 * by counting enters minus exits. Mine resets the count when it is enabled.
 */
using UnityEngine;

public class MineWarningLightController : MonoBehaviour
{
	public ParticleSystem warningLight;

	public float alertFlickerSpeed = 3f;

	public int objectCount;

	private void Start()
	{
	}

	private void Update()
	{
		if (objectCount > 0)
		{
			warningLight.emissionRate = alertFlickerSpeed;
		}
		else
		{
			warningLight.emissionRate = 1f;
		}
	}

	private void OnTriggerEnter(Collider c)
	{
		if (c.GetComponent<EnemyController>() != null || c.GetComponent<PlayerController>() != null)
		{
			objectCount++;
		}
	}

	private void OnTriggerExit(Collider c)
	{
		if (c.GetComponent<EnemyController>() != null || c.GetComponent<PlayerController>() != null)
		{
			objectCount--;
		}
	}
}
