/*
 * Runs a pooled effect each physics step: an optional world-space spin, a return to the pool once
 * lifetime seconds have passed, and, when it acts as a spawner, a new copy of effectSpawnPrefab at
 * its own position and rotation every spwanInterval seconds.
 */
using UnityEngine;

public class FireEffect : MonoBehaviour 
{
	public bool fireEffectSpawner;
	public float spwanInterval = 1f;
	public float lifetime;
	public float rotateSpeedX;
	public float rotateSpeedY;
	public float rotateSpeedZ;
	public bool rotationOn;
	
	float timer;
	float spawnerTimer;
	public ParticleSystem[] particleSystems;
	public GameObject effectSpawnPrefab;

	/// <summary>
	/// Both timers reset on every enable, so a reused pooled instance starts its lifetime and spawn
	/// interval from zero.
	/// </summary>
	void OnEnable() 
	{
		timer = 0f;
		spawnerTimer = 0f;
	}

	void FixedUpdate() 
    {
		if (rotationOn) 
			transform.Rotate(rotateSpeedX * Time.deltaTime, rotateSpeedY  * Time.deltaTime,  rotateSpeedZ * Time.fixedDeltaTime, Space.World);

		// A lifetime of zero or less keeps the effect alive until something else removes it.
		if(lifetime > 0f) 
        {
			timer += Time.deltaTime;
			if(timer >= lifetime) 
				Pool.Destroy(gameObject);
		}
		
		if(fireEffectSpawner) 
		{
			spawnerTimer = spawnerTimer + Time.deltaTime;
			if (spawnerTimer >= spwanInterval) 
			{
				GameObject effectSpawnInstance = (GameObject)Instantiate(effectSpawnPrefab);
				effectSpawnInstance.transform.position = transform.position;
				effectSpawnInstance.transform.rotation = transform.rotation;
				spawnerTimer = 0f;
			}
		}
	}
}
