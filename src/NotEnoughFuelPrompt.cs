/*
 * Blinks a text label on and off for a limited time through one coroutine, with isAnimating
 * blocking overlapping runs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class NotEnoughFuelPrompt : MonoBehaviour
{
	private bool isVisible;

	public Text text;

	private bool isAnimating;

	private void Start()
	{
		isVisible = false;
		text.enabled = false;
	}

	/// <summary>
	/// Stops the blink and clears both flags, so PlayAnimation can start it again.
	/// </summary>
	public void Reset()
	{
		isVisible = false;
		isAnimating = false;
		text.enabled = false;
		// Animate is the only coroutine this component runs.
		StopAllCoroutines();
	}

	public void PlayAnimation(float visibleTime = 0.5f, float hiddenTime = 0.2f, float totalAnimationTime = 5f)
	{
		// Unity does not start coroutines on an inactive object, so this check keeps isAnimating
		// from being set with nothing left to clear it.
		if (!isAnimating && base.gameObject.activeInHierarchy)
		{
			isAnimating = true;
			StartCoroutine(Animate(visibleTime, hiddenTime, totalAnimationTime));
		}
	}

	private IEnumerator Animate(float visibleTime = 0.5f, float hiddenTime = 0.2f, float totalAnimationTime = 5f)
	{
		// Time drops by each phase before it is waited out, so the last phase can overrun: with
		// 0.5, 0.2 and 5, seven cycles use 4.9 and a final visible phase ends the run after about
		// 5.4 seconds.
		while (totalAnimationTime > 0f)
		{
			if (isVisible)
			{
				isVisible = false;
				totalAnimationTime -= hiddenTime;
				text.enabled = false;
				yield return new WaitForSeconds(hiddenTime);
				continue;
			}
			isVisible = true;
			totalAnimationTime -= visibleTime;
			text.enabled = true;
			yield return new WaitForSeconds(visibleTime);
		}
		text.enabled = false;
		isVisible = false;
		isAnimating = false;
	}
}
