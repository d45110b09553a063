/*
 * Each frame, sets the main particles' start color from a gradient sampled at the projectile
 * weapon's clip state, clamped to 0..1.
 */
using UnityEngine;

public class HellwhipChainColor : MonoBehaviour
{
	public Projectile projectile;
	public Gradient color;
	public ParticleSystem mainParticles;
	
	Color particleColor;
	
	void Awake () 
	{
	}
	
	void Update () 
	{
		UpdateColor();
	}

	void UpdateColor()
	{
		if(!projectile) projectile = GetComponent<Projectile>();
		
		if (projectile && projectile.info != null) 
		{
			particleColor = color.Evaluate( Mathf.Clamp01(projectile.weapon.clipState) );
			mainParticles.startColor = particleColor;
		}
	}
}
