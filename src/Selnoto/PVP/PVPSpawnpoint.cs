/*
 * Marks a player spawn position; in the editor it draws a sphere and a unit circle on the ground
 * plane so the point can be seen.
 */
using UnityEngine;

namespace Selnoto.PVP
{
	public class PVPSpawnpoint : MonoBehaviour
	{
		protected virtual void Start()
		{

		}

		protected virtual void Update()
		{
		}

		protected virtual void OnDrawGizmos()
		{
			Gizmos.color = Color.white;
			Gizmos.DrawSphere(transform.position, 0.5f);
			const int points = 32;
			for (int i = 0; i < points; i++)
			{
				int j = (i + 1) % points;
				// Integer division truncates each angle, so step 1 is 11 degrees rather than
				// 11.25; the last segment closes back to 0.
				var p1 = new Vector3(Mathf.Sin((i * 360 / points) * Mathf.Deg2Rad), 0f, Mathf.Cos((i * 360 / points) * Mathf.Deg2Rad));
				var p2 = new Vector3(Mathf.Sin((j * 360 / points) * Mathf.Deg2Rad), 0f, Mathf.Cos((j * 360 / points) * Mathf.Deg2Rad));

				Gizmos.DrawLine(transform.position + p1, transform.position + p2);
			}
		}
	}

}
