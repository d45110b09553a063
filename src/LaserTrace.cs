/*
 * Draws a two-point line whose alpha fades to zero over time seconds, after which it returns to
 * the pool. It also emits trace particles along the line from a ring of particle systems, so
 * several recent traces can show at once. Call SetStart before SetEnd, because SetEnd reads
 * startPoint.
 */
using UnityEngine;

public class LaserTrace : Poolable
{
	public float time = 0.5f;
	public Color color = Color.white;
	public int tracePoolSize = 4;
	public GameObject[] hitObjects;

	LineRenderer line_;
	LineRenderer line 
    {
		get
        {
			// The first access from any method fetches the renderer and fixes its vertex count at
			// two.
			if(null == line_) 
            {
				line_ = GetComponent<LineRenderer>();
				line_.SetVertexCount(2);
			}
			
			return line_;
		}
	}
	Vector3 startPoint;
	Vector3 endPoint;

	public ParticleSystem traceParticles;
	ParticleSystem[] traceParticleSystems;
	ParticleSystem.Particle[][] particles;
	int _traceID;

	float timer;

	void Awake()
	{
		particles = new ParticleSystem.Particle[tracePoolSize][];
		if (traceParticles)
		{
			traceParticleSystems = new ParticleSystem[tracePoolSize];
			for (int i = 0; i < traceParticleSystems.Length; ++i)
			{
				particles[i] = new ParticleSystem.Particle[traceParticles.maxParticles]; // Allocate a pool of particle buffers
				traceParticleSystems[i] = Instantiate(traceParticles, Singleton<Game>.Instance.pooledObjects) as ParticleSystem;
			}
			// The template is destroyed once cloned, and traceParticles is later reassigned to the
			// current ring entry.
			Destroy(traceParticles.gameObject);
		}
	}
	void OnEnable()
	{
		timer = 0f;
		line.SetColors(color, color);
	}
	
	void Update () 
	{
		timer += Time.deltaTime;
		
		// With time 0.5 and timer 0.25 the ratio is 0.5, which halves the alpha.
		float timerRatio = 1f - (timer/time);
		Color newColor = color;
		newColor.a *= timerRatio;
		
		line.SetColors(newColor, newColor);
		
		if(timer >= time) 
			Pool.Destroy(gameObject);
	}
	
	public void SetStart(Vector3 position) 
	{
		startPoint = position;
		line.SetPosition(0, position);
	}
	
	public void SetEnd(Vector3 position) 
	{
		endPoint = position;
		line.SetPosition(1, position);
		if (traceParticleSystems != null && traceParticleSystems.Length != 0)
		{
			traceParticles = traceParticleSystems[_traceID];
			traceParticles.transform.position = startPoint;
			float dist = Vector3.Distance(startPoint, endPoint);
			Vector3 dir = (endPoint - startPoint).normalized;
			traceParticles.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
			// Four particles are emitted per unit of distance, then spaced 0.25 apart from the
			// start so they span the segment; _traceID then wraps modulo tracePoolSize.
			traceParticles.Emit((int)(dist * 4f));
			int particleCount = traceParticles.GetParticles(particles[_traceID]);
			for (int i = 0; i < particleCount; i++)
			{
				particles[_traceID][i].position = startPoint + dir * (i * 0.25f);
			}
			traceParticles.SetParticles(particles[_traceID], particleCount);
			_traceID = (_traceID + 1) % tracePoolSize;
		}
	}
	
}
