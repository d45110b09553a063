/*
 * Picks prefabs to spawn. All adds every object once, while Random adds a random number of objects
 * drawn with repeats.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Giblet
{
	[System.Serializable]
	public enum Spawn
	{
		All, Random
	}
	
	public Spawn spawn;

	public int minAmount;
	public int maxAmount;
	public GameObject[] objects;

	public void GetObjects(List<GameObject> list)
	{
		if (spawn == Spawn.All)
		{
			foreach (GameObject obj in objects)
				list.Add(obj);
		}
		else
		{
			// The integer Random.Range excludes the maximum, so a min of 1 and a max of 3 yield 1
			// or 2 objects. Equal bounds give exactly the minimum.
			int amount = Random.Range(minAmount, maxAmount);
			if (objects.Length > 0)
			{
				for (int i = 0; i < amount; i++)
				{
					list.Add(objects[Random.Range(0, objects.Length)]);
				}
			}
		}
	}
}
