/*
 * IterateAndCache assigns the listed materials to renderers in batches of threadCount, one batch
 * per frame. It clears isFinished at the start, sets it at the end, and logs the count and elapsed
 * time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShaderPreloader : MonoBehaviour
{
	public bool isFinished = false;
	public List<Material> materialsToPrecache;
	public MeshRenderer meshRenderer;
	private MeshRenderer[] renderers;
	public void StartPreloading()
	{
		isFinished = true;
	}

	private IEnumerator IterateAndCache()
	{
		isFinished = false;
		Debug.Log("Precaching " +  materialsToPrecache.Count + " shaders in " + threadCount + " threads");
		var startTime = DateTime.Now;
		// Each batch fills renderers 0 to threadCount−1 from position i. 70 materials with 32
		// renderers take three frames, the last assigning 6, so renderers needs at least
		// threadCount entries.
		for (int i = 0; i < materialsToPrecache.Count;)
		{
			for (int j = 0; j < threadCount; j++)
			{
				if (i + j < materialsToPrecache.Count)
					renderers[j].material = materialsToPrecache[j + i];
			}
			i += threadCount;
			yield return new WaitForEndOfFrame();
		}
		isFinished = true;
		Debug.Log(materialsToPrecache.Count + " shaders precached in " + (DateTime.Now - startTime).TotalMilliseconds + " ms");
	}

	private int threadCount = 32;
}
