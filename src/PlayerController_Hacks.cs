/*
 * Holds immortality and stealth settings plus dash state, which Dash fills and FixedUpdate
 * consumes as dashTimer counts down.
 */
using UnityEngine;

public partial class PlayerController : MonoBehaviour
{
	public bool isImmortal = false;
	public bool isStealthed = false;
	public Material stealthMaterial;
	[HideInInspector]
	public Material stealthMaterial_;
	
	bool dashing = false;
	float dashTimer = 0;
	float dashTime;
	float dashSpeed;
	float dashKnockback;
	float dashDamage;
	Vector2 dashDirection;
	public AnimationCurve dashSpeedCurve;
}
