using System;

using UnityEngine;

using Object = UnityEngine.Object;

public partial class PlayerController : MonoBehaviour
{
	private float lastGoodPositionUpdateTime;
	public Renderer mapMarkerRenderer;
	public TrailRenderer mapTrail;

	/// <summary>
	/// Updating of good position called in LateUpdate.
	/// </summary>
	void UpdateGoodPosition(float freqency = 0.125f)
	{
		// This returns while the next update time is still in the future.
		if (lastGoodPositionUpdateTime > Time.time)
		{
			return;
		}
		// The frequency sets how far ahead the next update time is placed.
		lastGoodPositionUpdateTime = Time.time + freqency;

		// Only a city has walkable cells; a PVP arena has none.
		if (!MapGenerator.CityGenerator.current)
			return;

		// get good position
		if (gardador.Pathfinding.PathfindingService.IsWalkable(transform.position))
		{
			lastGoodPosition = transform.position;
			return;
		}

		// pinpoint outside borders check.
		transform.position = lastGoodPosition;
	}
}
