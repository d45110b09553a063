using UnityEngine;

/// <summary>
/// The visible sphere of an area ability (ammo dispenser, healing station, shield bubble),
/// scaled to the ability's range.
/// </summary>
public class SphereEffect : MonoBehaviour
{
	/// <summary>
	/// Radius of the sphere at scale 1.
	/// </summary>
	public float baseRadius = 1f;

	public void SetRadius(float radius)
	{
		transform.localScale = Vector3.one * (radius / baseRadius);
	}
}
