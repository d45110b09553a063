/*
 * Rotates the transform about its local Y axis at 100 degrees per second.
 */
using UnityEngine;
using gardador.AI;

public class SpinAroundForDebug : AIJob
{
	protected internal override void OnUpdate()
	{
        transform.Rotate(new Vector3(0, Time.deltaTime * 100.0f, 0));
	}
}
