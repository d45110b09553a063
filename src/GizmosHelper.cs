/*
 * Draws two gizmo rays of length radius from position, each turned half the angle to either side
 * of the X axis in the XZ plane.
 */
using UnityEngine;

public class GizmosHelper {
	public static void DrawCone(Vector3 position, float radius, float angle){
		var incline = new Vector3(Mathf.Cos(angle * 0.5f * Mathf.Deg2Rad), 0, Mathf.Sin(angle * 0.5f * Mathf.Deg2Rad)) * radius;
		Gizmos.DrawRay(position, incline);
		// Mirror Z
		incline.z = -incline.z;
		Gizmos.DrawRay(position, incline);
	}
}
