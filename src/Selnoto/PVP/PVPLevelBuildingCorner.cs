/*
 * Marks one outline corner of a procedural building in the Scene view with a small sphere.
 */
using UnityEngine;

namespace Selnoto.PVP
{
	public class PVPLevelBuildingCorner : MonoBehaviour
	{
		void OnDrawGizmos()
		{
			Gizmos.DrawSphere(transform.position, 0.125f);
		}
	}
}
