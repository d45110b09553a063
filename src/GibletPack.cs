/*
 * Same All or Random selection as Giblet, one level up: it chooses giblets, and each one adds its
 * own objects to the shared list.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GibletPack
{
	public Giblet.Spawn spawn;

	public int minAmount;
	public int maxAmount;
	public Giblet[] giblets;

	public void GetObjects(List<GameObject> list)
	{
		if (spawn == Giblet.Spawn.All)
		{
			foreach (Giblet giblet in giblets)
				giblet.GetObjects(list);
		}
		else
		{
			// The upper bound is exclusive here too. A giblet picked twice runs its own selection
			// twice.
			int amount = Random.Range(minAmount, maxAmount);
			if (giblets.Length > 0)
			{
				for (int i = 0; i < amount; i++)
				{
					giblets[Random.Range(0, giblets.Length)].GetObjects(list);
				}
			}
		}
	}
}
