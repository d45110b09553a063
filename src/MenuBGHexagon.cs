/*
 * Makes a background hexagon image flash toward visibleColor at random moments and fade back to
 * hiddenColor.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuBGHexagon : MonoBehaviour {
	public Color visibleColor;
	public Color hiddenColor;

	private Color targetColor;
	private Color currentColor;

	public Image image;

	private float lastTime;

	private void Start() {
		targetColor = hiddenColor;
		currentColor = hiddenColor;
	}

	private void Update() {
		// The image eases toward the target while the target decays to hidden; a new flash needs a
		// 10% roll in a frame and Time.time past lastTime, which is then pushed 2 to 5 seconds
		// ahead.
		currentColor = Color.Lerp(currentColor, targetColor, Time.unscaledDeltaTime);
		targetColor = Color.Lerp(targetColor, hiddenColor, Time.unscaledDeltaTime);
		if(UnityEngine.Random.Range(0f, 1f) <= 0.1f && Time.time > lastTime) {
			lastTime = Time.time + Random.Range(2f, 5f);
			targetColor = visibleColor;
		}
		image.color = currentColor;
	}
}
