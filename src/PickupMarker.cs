/*
 * Ground marker for a pickup: tints its particles and fading pointer lines with one colour at
 * start, then stays flat at y 0.1 and unrotated whatever the parent does.
 */
using UnityEngine;

public class PickupMarker : MonoBehaviour {
	public Color color = Color.white;
	public Color depotItemColor = Color.blue;
	public ParticleSystem[] particles;
	public ParticleSystem[] depotItemOnlyParticles;
	public LineRenderer pointer;
	public LineRenderer pointerEnd;
    public bool isDepotItem = false;

	void Start () {
		for (int i=0; i<particles.Length; i++) particles[i].startColor = color;
		for (int i=0; i<depotItemOnlyParticles.Length; i++) depotItemOnlyParticles[i].startColor = color;
		pointer.SetColors(new Color(color.r, color.g, color.b, 0), color);
		pointerEnd.SetColors(new Color(color.r, color.g, color.b, 0), color);
        // Only the first depot-only system is played, and only for depot items.
        if (isDepotItem) depotItemOnlyParticles[0].Play();
	}

	void LateUpdate () {
		Vector3 pos = transform.position;
		pos.y = 0.1f;
		transform.position = pos;
		transform.rotation = Quaternion.identity;
	}
}
