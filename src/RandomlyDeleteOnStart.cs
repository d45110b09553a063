/*
 * On Start, destroys its GameObject with probability deleteProbability; otherwise it removes only
 * this component, so the roll happens once.
 */
using UnityEngine;

public class RandomlyDeleteOnStart : MonoBehaviour
{
	[Range(0, 1)]
	public float deleteProbability = 0.5f;
	
	void Start()
	{
		if(Random.value <= deleteProbability)
		{
			Destroy(gameObject);
		}
		else
		{
			Destroy(this);
		}
	}
}
