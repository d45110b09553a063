using UnityEngine;

/// <summary>
/// Energy beam from this transform: to overrideTarget when set, otherwise along its forward
/// axis up to maxRange (to the first hit when requireRaycastHit). Used on supercharged players,
/// energy stations, the vote pillar and the gate dome.
/// </summary>
public class SuperchargeEffect : MonoBehaviour
{
	public LineRenderer line;

	public ParticleSystem[] particles = new ParticleSystem[0];

	public Transform overrideTarget;

	public bool requireRaycastHit = true;

	public float maxRange = 50f;

	/// <summary>
	/// Keeps the beam pointing upwards whichever way the transform faces.
	/// </summary>
	public bool alwaysPositiveY;

	public LayerMask raycastMask = -1;

	private bool isPlaying;

	public void SetColor(Color startColor, Color endColor)
	{
		if (null != line)
			line.SetColors(startColor, endColor);
	}

	public void Play()
	{
		isPlaying = true;
		for (int i = 0; i < particles.Length; ++i)
			particles[i].Play();
		UpdateBeam();
	}

	public void Stop()
	{
		isPlaying = false;
		if (null != line)
			line.enabled = false;
		for (int i = 0; i < particles.Length; ++i)
			particles[i].Stop();
	}

	private void LateUpdate()
	{
		if (isPlaying)
			UpdateBeam();
	}

	private void UpdateBeam()
	{
		if (null == line)
			return;

		Vector3 start = transform.position;
		Vector3 end;
		bool visible = true;
		if (null != overrideTarget)
		{
			end = overrideTarget.position;
		}
		else
		{
			Vector3 direction = transform.forward;
			if (alwaysPositiveY)
				direction.y = Mathf.Abs(direction.y);
			RaycastHit hit;
			if (Physics.Raycast(start, direction, out hit, maxRange, raycastMask))
			{
				end = hit.point;
			}
			else
			{
				end = start + direction * maxRange;
				visible = !requireRaycastHit;
			}
		}

		line.enabled = visible;
		line.SetPosition(0, start);
		line.SetPosition(1, end);
	}
}
