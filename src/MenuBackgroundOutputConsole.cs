/*
 * Plays a one-time console animation each time the object is enabled: the rect widens, grows in
 * height, types outputText one character at a time, collapses, and then destroys its object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MenuBackgroundOutputConsole : MonoBehaviour {
	public RectTransform rect;
	public Text output;
	private float consoleOpenSpeed = 10f;

	public string outputText = "Lorem ipsum dorem sit ameth\n" +
							   "....................\n\n" +
							   "Done\n" +
							   "Goodbye.";

	private void OnEnable() {
		rect.sizeDelta = Vector2.zero;
		output.text = "";

		StartCoroutine(Output());
	}

	/// <summary>
	/// Each phase lerps sizeDelta a share of the remaining distance per frame; opening phases snap
	/// within 0.01 so their loops end, and closing phases aim at -0.01 so size drops below zero.
	/// Typing waits 0.025 s per character, and destruction comes 2 s after the last one-second
	/// pause.
	/// </summary>
	private IEnumerator Output(float x = 400, float y = 300) {
		while(rect.sizeDelta.x < x) {
			rect.sizeDelta = Vector2.Lerp(rect.sizeDelta, new Vector2(x, 0), Time.unscaledDeltaTime * consoleOpenSpeed);
			if(rect.sizeDelta.x > x - 0.01f)
				rect.sizeDelta = new Vector2(x, 0);
			yield return null;
		}

		yield return new WaitForSeconds(0.5f);

		while(rect.sizeDelta.y < y) {
			rect.sizeDelta = Vector2.Lerp(rect.sizeDelta, new Vector2(x, y), Time.unscaledDeltaTime * consoleOpenSpeed);
			if(rect.sizeDelta.y > y - 0.01f)
				rect.sizeDelta = new Vector2(x, y);
			yield return null;
		}

		for(int i = 0; i < outputText.Length; i++) {
			output.text += outputText[i];
			yield return new WaitForSeconds(0.025f);
		}

		while(rect.sizeDelta.y > 0) {
			rect.sizeDelta = Vector2.Lerp(rect.sizeDelta, new Vector2(x, -0.01f), Time.unscaledDeltaTime * consoleOpenSpeed);
			yield return null;
		}

		while(rect.sizeDelta.x > 0) {
			rect.sizeDelta = Vector2.Lerp(rect.sizeDelta, new Vector2(-0.01f, 0), Time.unscaledDeltaTime * consoleOpenSpeed);
			yield return null;
		}

		yield return new WaitForSeconds(1f);

		Destroy(gameObject, 2f);
	}
}
