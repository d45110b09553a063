/*
 * Spins its object about Z by rotateSpeed degrees per second of unscaled time, so it keeps turning
 * while the game is paused.
 */
using UnityEngine;

public class LoadingIcon : MonoBehaviour
{
	public float rotateSpeed = 20f;

	private void Start()
	{
	}

	private void Update()
	{
		base.transform.Rotate(0f, 0f, Time.unscaledDeltaTime * rotateSpeed);
	}
}
