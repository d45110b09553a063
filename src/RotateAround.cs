/*
 * Turns the transform each frame by rotationSpeed degrees per second; unscaled time keeps it
 * turning while Time.timeScale is 0.
 */
using UnityEngine;

public class RotateAround : MonoBehaviour
{
	public Vector3 rotationSpeed;

	void Update ()
	{
		transform.Rotate(rotationSpeed * Time.unscaledDeltaTime);
	}
}
