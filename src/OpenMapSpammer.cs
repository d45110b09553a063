/*
 * Loads the MapSpammer scene once joystick button 6 has been held for more than three seconds of
 * unscaled time.
 */
using UnityEngine;

public class OpenMapSpammer : MonoBehaviour {

	float t = 0;

	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{

		if(Input.GetKey(KeyCode.JoystickButton6))
		{
			t += Time.unscaledDeltaTime;
		}
		else
		{
			// Releasing the button resets the hold timer to zero.
			t = 0;
		}

		if(t > 3)
		{
			Application.LoadLevel("MapSpammer");
		}
	}
}
