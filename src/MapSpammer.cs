/*
 * Stress-tests the city generator by building random maps back to back. Start switches
 * CityGenerator into test mode and builds one map. Each frame, Update checks
 * CityGenerator.success, counts the map, forces a garbage collection and starts the next build.
 * Every build resets Session.current with a fresh save holding one normal level and picks a random
 * ring and chapter level.
 */
using UnityEngine;
using UnityEngine.UI;

using MapGenerator;

public class MapSpammer : MonoBehaviour
{
	public int mapsGenerated;

	public float totalTime;
	public float avgTime;
	public float minTime;
	public float maxTime;

	/// <summary>
	/// Static count shown on the UI text each frame.
	/// </summary>
	static int MAPS_GENERATED = 0;

	public bool excludeBuildings = true;

	CityGenerator generator;

	public Camera camera;
	public Text mapGenCounter;


	void Start()
	{
		generator = GetComponent<CityGenerator>();
		minTime = float.MaxValue;
		maxTime = float.MinValue;

		CityGenerator.TESTBENCH = true;
		CityGenerator.EXCLUDE_BUILDINGS = excludeBuildings;
		BuildMap();
	}

	void BuildMap()
	{
		Session.current.save = new SaveData();
		Session.current.save.locations.Add(new SaveLocationData());
		Session.current.save.locations[0].levels.Add(new SaveLevel(){levelType = LevelType.Normal});
		// Integer Random.Range excludes its maximum, so layerIndex is 1 to 17 and ring is 0 to 7;
		// ring indexes the chapter list of layout 0.
		Metamap.LevelNode node = new Metamap.LevelNode(){
			layerIndex = Random.Range(1, 18),
			ring = Random.Range(0, 8)
		};
		ChapterInfo currentChapter = ChapterDatabase.GetLayoutData (0).chapters[node.ring];
		Session.current.currentLevel = new RENDAREN.Level(){
			seed = Random.Range(int.MinValue, int.MaxValue),
			info = currentChapter.levels[Random.Range(0, currentChapter.levels.Count)],
			ring = node.ring,
			difficultyInfo = ChapterDatabase.GetLevelDifficultyInfo(node.levelType)
		};


		LevelInfo info = Session.current.currentLevel.info;
		// Replaces the seed with day plus millisecond, e.g. day 14 at 352 ms gives 366, so seeds
		// range from 1 to 1030.
		info.seed = System.DateTime.Now.Day + System.DateTime.Now.Millisecond;
		generator.levelInfo = info;

		// Cleanup runs before Initialize so the previous map is removed before the next one is
		// generated.
		generator.Cleanup();
		generator.Initialize(true);
	}

	void Update ()
	{
		if (CityGenerator.success)
		{
			MAPS_GENERATED++;
			Debug.Log(MAPS_GENERATED + " maps generated");
			System.GC.Collect();

			BuildMap();
		}
		mapGenCounter.text = MAPS_GENERATED + " MAPS GENERATED";
	}
}
