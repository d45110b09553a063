using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Lives in the "loading" scene: it loads sceneToLoad and stays over it until the level reports
/// itself loaded (CityGenerator, or PVPGame and its map), then starts the game and removes itself.
/// While it exists the game cannot be paused (GameUI).
/// </summary>
public class LoadingScreen : MonoBehaviour
{
	static LoadingScreen instance_;
	public static LoadingScreen instance { get { return instance_; } }

	/// <summary>
	/// Set by the menus before they load the "loading" scene; a restart loads the same scene again.
	/// </summary>
	public static string sceneToLoad = "game";

	bool levelLoaded = false;

	/// <summary>
	/// Called by the level when it is ready. Only the first call of a load counts: the loading screen
	/// is gone after it, so later calls (the PVP map calls it again) do nothing.
	/// </summary>
	public static void OnLevelLoaded()
	{
		if (null == instance_)
			return;

		instance_.levelLoaded = true;
	}

	void Start()
	{
		instance_ = this;
		// The level is loaded from a paused game too (restart, rematch), so time and audio run
		// again.
		Time.timeScale = 1f;
		AudioCore.isPaused = false;
		// Kept with its whole canvas over the level's scene until the level is loaded.
		DontDestroyOnLoad(transform.root.gameObject);

		StartCoroutine(LoadSceneCoroutine());
	}

	IEnumerator LoadSceneCoroutine()
	{
		// Shows the loading screen for a frame before the load starts.
		yield return new WaitForEndOfFrame();

		Debug.Log("Loading " + sceneToLoad);
		yield return SceneManager.LoadSceneAsync(sceneToLoad);
	}

	void Update()
	{
		if (levelLoaded)
		{
			// Once only: the screen is removed at the end of this frame.
			levelLoaded = false;
			enabled = false;
			Debug.Log("Level loaded");
			Destroy(transform.root.gameObject);
			Game.Instance.SignalGameStart();
		}
	}
}
