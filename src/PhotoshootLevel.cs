/*
 * Runs in edit mode to regenerate the sibling CityGenerator from a fixed seed, so each Generate
 * call rebuilds the same layout.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PhotoshootLevel : MonoBehaviour
{
	public int seed = 666;
	
	private MapGenerator.CityGenerator cityGenerator;

	[Range(-1000, 1000)]
	[Tooltip("The most confusing slider ever. Actually, it's an all-puropse gamedesign slider capable of making everything better, regardless of its value!")]
	public float slider;
	
	public void Generate ()
	{
		CleanUp();
		cityGenerator = GetComponent<MapGenerator.CityGenerator>();
		// Seeding Unity's global random before Initialize makes the result repeatable for a given
		// seed.
		Random.seed = seed;
		cityGenerator.Initialize(true);
	}

	public void CleanUp()
	{
		cityGenerator = GetComponent<MapGenerator.CityGenerator>();
		cityGenerator.Cleanup();
	}
}
