using System.Collections;
using UnityEngine;

/// <summary>
/// Drone that shows up while a teammate's torso is rebuilt: it circles above the player for the
/// rebuild time and then hides again.
/// </summary>
public class RebuilderDrone : MonoBehaviour
{
	public float radius = 1f;

	public float height = 2f;

	/// <summary>
	/// Degrees per second.
	/// </summary>
	public float speed = 180f;

	public float startAngle;

	public void StartRebuild(float time)
	{
		gameObject.SetActive(true);
		StopAllCoroutines();
		StartCoroutine(Rebuild(time));
	}

	private IEnumerator Rebuild(float time)
	{
		float t = 0f;
		while (t < time)
		{
			t += Time.deltaTime;
			float angle = (startAngle + speed * t) * Mathf.Deg2Rad;
			transform.localPosition = new Vector3(Mathf.Cos(angle) * radius, height, Mathf.Sin(angle) * radius);
			yield return null;
		}
		gameObject.SetActive(false);
	}
}
