/*
 * Keeps one screenshot component alive across scene loads and saves an upscaled PNG whenever F2 or
 * Print Screen is pressed. Awake destroys any later copy, and Start makes the survivor persistent
 * and creates a Screenshots folder beside the data folder. Files are named by the prefix plus the
 * current time.
 */
using UnityEngine;
using System;
using System.IO;

public class CaptureScreen : MonoBehaviour {
	static CaptureScreen instance;

	[Tooltip("Prefix for screenshot filename. Date & time strings will be added to file name")]
	public string screenshotName = "Selnoto_";
	[Tooltip("Multiplies the produced image resolution")]
	public int upscaling = 2;
	void Awake () {
	    // A second copy destroys its own GameObject, so only the first instance runs Start and
	    // Update.
	    if (instance) {
	        DestroyImmediate(gameObject);
	        return;
	    } else {
	        instance = this;
	    }
	}
	void Start() {
		DontDestroyOnLoad (gameObject);
		if (!Directory.Exists (Application.dataPath + "/../Screenshots")) {
			Directory.CreateDirectory (Application.dataPath + "/../Screenshots");
		}
	}

	void Update(){
		if (Input.GetKeyDown(KeyCode.F2) || Input.GetKeyDown(KeyCode.PrintScreen))
			ScreenShot();
	}

	void ScreenShot () {
		DateTime time = DateTime.Now;
		// The time fields are joined with no separators or zero padding.
		string name = screenshotName + String.Format ("{0}{1}{2}{3}{4}{5}{6}",
		                                              time.Year,
		                                              time.Month,
		                                              time.Day,
		                                              time.Hour,
		                                              time.Minute,
		                                              time.Second,
		                                              time.Millisecond);
		
		// The second argument scales both width and height, so 2 gives twice the screen
		// resolution.
		ScreenCapture.CaptureScreenshot(Application.dataPath + "/../Screenshots/" + name + ".png", upscaling);
	}
}
