/*
 * Holds the threat terms that aiThreatValue sums before multiplying.
 */
using UnityEngine;

public partial class PlayerController : MonoBehaviour 
{
	public float externalThreatValue = 0;
	public float dynamicThreatValue;

	private float baseThreat = 0;
}
