/*
 * Runs the boot scene. On Start it registers itself as the static instance, initializes
 * ScreenManager, hides the cursor and loads the "menu" scene additively after the first frame
 * ends. FadeOut only sets a request; Update starts the background fade once both the request and
 * the load are complete. Afterwards it destroys itself, unloads "splash" and runs the queued
 * callbacks. Without an instance, FadeOut calls its callback at once.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScreen : MonoBehaviour
{
	static SplashScreen instance_;
	public static SplashScreen instance { get { return instance_; } }

	public UIFade backgroundFade;

	AsyncOperation op;
	Action fadeOutCallback;

	bool loadingDone = false;
	bool fadeOut = false;

	public static void FadeOut(Action callback = null)
	{
		if (null == instance_)
		{
			if (callback != null)
				callback();
			return;
		}

		// Callbacks accumulate, so several callers can wait on the same fade.
		if (callback != null)
			instance_.fadeOutCallback += callback;

		instance_.fadeOut = true;
	}

	void Start()
	{
		instance_ = this;

		ScreenManager.Initialize();

		Cursor.visible = false;

		StartCoroutine(LoadSceneCoroutine());
	}

	IEnumerator LoadSceneCoroutine()
	{
		yield return new WaitForEndOfFrame();

		Debug.Log("Loading Menu Scene");
		op = SceneManager.LoadSceneAsync("menu", LoadSceneMode.Additive);
	}

	void Update()
	{
		if (null != op && op.isDone)
		{
			Debug.Log("Menu Scene Loading Done");
			loadingDone = true;
			// Makes the loaded menu scene the active one, and clears op so this runs once.
			SceneManager.SetActiveScene(SceneManager.GetSceneByName("menu"));
			op = null;
		}

		if (fadeOut && loadingDone)
		{
			// Disabling the component stops Update from starting the fade again on later frames.
			enabled = false;
			backgroundFade.FadeOut(() =>
			{
				Debug.Log("Destroying Splash Screen");
				Destroy(gameObject);
				SceneManager.UnloadSceneAsync("splash");
				if (fadeOutCallback != null) fadeOutCallback();
			});
		}
	}
}
