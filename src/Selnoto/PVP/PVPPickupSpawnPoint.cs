using UnityEngine;

namespace Selnoto.PVP
{
	/// <summary>
	/// A place on a PVP map where pickups are dropped. PVPGame sets cooldownTimer after a drop and
	/// skips the point until it has counted down to 0.
	/// </summary>
	public class PVPPickupSpawnPoint : MonoBehaviour
	{
		public float cooldownTimer;

		protected virtual void Update()
		{
			if (cooldownTimer > 0f)
				cooldownTimer = Mathf.Max(0f, cooldownTimer - Time.deltaTime);
		}

		protected virtual void OnDrawGizmos()
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawSphere(transform.position, 0.5f);
		}
	}
}
