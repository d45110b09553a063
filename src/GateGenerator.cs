/*
 * Runs a shielded generator whose hull can be damaged only while its shield is down. Start reads
 * difficulty values, builds a ring of cooling vents from a template, and begins raising a random
 * live vent at fixed intervals. A destroyed vent drops the shield, and an AI job restores it after
 * a delay while vents remain. When health reaches zero the generator swaps models, removes its
 * shield and beam, sets off explosions and advances a destroyed count shared by all generators,
 * which feeds the objective text and marks the objective successful once it reaches the total.
 */
using System.Collections;
using UnityEngine;
using gardador.AI;

public class GateGenerator : AIJobHandler, iDestroyableObject
{
	/// <summary>
	/// Static, so every generator instance reads and writes the same counts.
	/// </summary>
	public static int GATEGENERATORCOUNT = 0;
	public static int DESTROYEDGENERATORCOUNT = 0;
	
    public GameObject aliveModel;
    public GameObject deadModel;
    public float domeRadius;
    public SphereCollider shieldDome;
    public Renderer domeRenderer;

    private GateGeneratorCooler[] coolers;

    public GateGeneratorCooler coolerPrefab;

    public float health = 10f;
    public ParticleSystem onHitParticles;
    public Explosion onDestroyExplosion;
    public GameObject generatorSpinner;
    public float shieldOfflineTime = 5f;
    private float shieldCurrentHeight = 10f;
    public float coolerFrequency = 10f;
    public float coolerHealthPoints = 10f;
    public int coolerCount = 4;

    private bool hasAliveCoolers = true;
    public float spinnerSpeed = 25f;
    [Tooltip("Cooler vent distance from the main dick relative to the shield dome radius")]
    public float coolerDistance = 0.65f;
    public GateDomeBeam beam;

    public EnemyHealthBar healthBar;

    private GameObject spacer;
    public GameObject mapMarker;

	/// <summary>
	/// Pool of explosions made in Start and all fired together on destruction.
	/// </summary>
	int onDestroyExplosionCount = 8;
	Explosion[] onDestroyExplosions;
    
    /// <summary>
    /// Adds a sphere collider on the PropSpacer layer, 1.25 times the shield scale; Update removes
    /// it once the game is running.
    /// </summary>
    public void CreateSpacer()
    {
        spacer = new GameObject("Spacer");
        spacer.transform.parent = transform;
        spacer.AddComponent<SphereCollider>().radius = shieldDome.transform.localScale.x * 1.25f;
        spacer.gameObject.layer = LayerMask.NameToLayer("PropSpacer");
        spacer.transform.localPosition = Vector3.zero;
        spacer.gameObject.transform.Translate(new Vector3(0f, 1f, 0f));
        spacer.gameObject.transform.Translate(new Vector3(0f, -1f, 0f));
    }

    private void Start()
    {
		onDestroyExplosions = new Explosion[onDestroyExplosionCount];
		for(int i=0;i<onDestroyExplosionCount;i++)
		{
			onDestroyExplosions[i] = Instantiate(onDestroyExplosion);
			onDestroyExplosions[i].gameObject.SetActive(false);
		}
				
		deadModel.SetActive(false);
        shieldDome.transform.localScale = Vector3.one * domeRadius;
        // Difficulty settings override the inspector values before anything uses them.
        health = Session.current.currentLevel.difficultyInfo.gateGeneratorHP;
        coolerCount = Session.current.currentLevel.difficultyInfo.gateGeneratorCoolingVentCount;
        shieldOfflineTime = Session.current.currentLevel.difficultyInfo.gateGeneratorShieldOfflineTime;
        coolerFrequency = Session.current.currentLevel.difficultyInfo.gateGeneratorCoolerPopupFrequency;
        coolerHealthPoints = Session.current.currentLevel.difficultyInfo.gateGeneratorCoolingVentHP;

        healthBar.baseHealth = health;
        healthBar.SetHealth(health);


        // Clones share the template's parent so they sit around the same centre.
        Transform coolerParent = coolerPrefab.transform.parent;
        for(var i=0;i<coolerCount;i++)
        {
            GateGeneratorCooler cooler = Instantiate(coolerPrefab);
            cooler.transform.parent = coolerParent;
            // Vents are spaced evenly on a circle: 4 vents land at 0, 90, 180 and 270 degrees, and
            // a shield scale of 20 with coolerDistance 0.65 puts them 13 units out.
            cooler.transform.localPosition = new Vector3(Mathf.Cos(i * (360f / (float)coolerCount) * Mathf.Deg2Rad), 0f, Mathf.Sin(i * (360f / (float)coolerCount) * Mathf.Deg2Rad)) * shieldDome.transform.localScale.x * coolerDistance;
            // Each vent is turned to face the centre.
            cooler.transform.rotation = Quaternion.LookRotation(cooler.transform.parent.position - cooler.transform.position, Vector3.up);
            cooler.health = coolerHealthPoints;
            cooler.owner = this;
        }
        // Removed at once rather than at frame end, so the search on the next line cannot pick up
        // the template if it sits under this object.
        DestroyImmediate(coolerPrefab.gameObject);

        coolers = GetComponentsInChildren<GateGeneratorCooler>();

        // Started by name, so OnDisableShield can stop it by name.
        StartCoroutine("UpdateCoolers");
        beam.Begin();
    }

    protected override void Update()
    {
        // Objective text is refreshed every frame, before the health check, so it keeps updating
        // after this generator dies.
        if (GateGenerator.destroyGeneratorsObjective)
        {
            GateGenerator.destroyGeneratorsObjective.UpdateDescription(new Objective.ObjectiveMessageValuePair[] {
                    new Objective.ObjectiveMessageValuePair {key = "%", value = GateGenerator.DESTROYEDGENERATORCOUNT.ToString()},
                    new Objective.ObjectiveMessageValuePair {key = "&", value = GateGenerator.GATEGENERATORCOUNT.ToString()}
                });
        }

        if (health <= 0)
            return;

        if(Game.Instance.gameState == Game.GameState.Running && spacer)
            Destroy(spacer.gameObject);

        base.Update();

        domeRenderer.material.SetFloat("_Height", shieldCurrentHeight);
        // Shield shader height eases toward 10 while up and 500 while down, at 20 × deltaTime.
        shieldCurrentHeight = Mathf.Lerp(shieldCurrentHeight, shieldDome.enabled && health > 0f ? 10 : 500, Time.deltaTime * 20f);

        if (null != generatorSpinner)
            generatorSpinner.transform.Rotate(0f, 0f, spinnerSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Every coolerFrequency seconds raises one live vent; Rise itself ignores vents not fully
    /// lowered.
    /// </summary>
    private IEnumerator UpdateCoolers()
    {
        while(true)
        {
            if(hasAliveCoolers)
            {
                // This loops until it finds a live vent; hasAliveCoolers is cleared once the last
                // vent dies.
                int randomIndex = Random.Range(0, coolers.Length);
                while (coolers[randomIndex].health <= 0f)
                    randomIndex = Random.Range(0, coolers.Length);
                coolers[randomIndex].Rise();
            }
            yield return new WaitForSeconds(coolerFrequency);
        }
    }

    /// <summary>
    /// Damage counts only with a sender and only while the shield collider is disabled, so vents
    /// must be destroyed first.
    /// </summary>
    public void TakeDamage(float d, PlayerController sender, Vector3 hitPoint, float f = 0)
    {
        if (!sender)
            return;

        if (!shieldDome)
            return;

        if (shieldDome.enabled)
            return;

        if (health <= 0)
            return;

        if(sender)
            sender.stats.generatorDamage += d;

        health -= d;
        onHitParticles.transform.position = hitPoint;
        onHitParticles.Play();

        healthBar.SetHealth(health);

        if (health <= 0f)
        {
            if (sender)
                sender.stats.generatorsDestroyed++;

            healthBar.gameObject.SetActive(false);
            OnDestroyed();
        }
    }
    private void OnDestroyed()
    {
        aliveModel.SetActive(false);
        deadModel.SetActive(true);

        StopAllCoroutines();

        // Each generator loss pushes the AI threat to its maximum.
        MasterAI.Instance.MaximizeThreat();
        Destroy(shieldDome.gameObject);

        if(mapMarker)
            Destroy(mapMarker.gameObject);

        // Explosions are scattered within 0.15 units of the centre, each with a random second
        // argument between 0.5 and 2.5, and removed 10 seconds later.
        for(int i =0; i< onDestroyExplosionCount;i++)
		{
			onDestroyExplosions[i].gameObject.SetActive(true);
			onDestroyExplosions[i].Explode(transform.position + Random.insideUnitSphere*0.15f, Random.Range(0.5f, 2.5f));
			Destroy(onDestroyExplosions[i].gameObject, 10f);
		}
		
		// The explosion referenced in the inspector also fires, at the exact centre.
		onDestroyExplosion.Explode(transform.position);		
        beam.End();
        Destroy(beam.gameObject);
        spinnerSpeed = 0f;
		
		
		// Counted before the comparison, so the last of N generators makes the count equal N and
		// reaches the success branch.
		DESTROYEDGENERATORCOUNT++;
		
		
		if(GateGenerator.DESTROYEDGENERATORCOUNT < GateGenerator.GATEGENERATORCOUNT)
		{
			GateGenerator.destroyGeneratorsObjective.UpdateDescription(new Objective.ObjectiveMessageValuePair[] {
                    new Objective.ObjectiveMessageValuePair {key = "%", value = GateGenerator.DESTROYEDGENERATORCOUNT.ToString()},
                    new Objective.ObjectiveMessageValuePair {key = "&", value = GateGenerator.GATEGENERATORCOUNT.ToString()}
                });	
			// Shows the objective popup for the configured time.
			ObjectivePopup.instance.visibleTime = ObjectiveManager.Instance.objectivePopupTime;
		}		
        else 
		{
			if(null != GateGenerator.destroyGeneratorsObjective)	
				GateGenerator.destroyGeneratorsObjective.status = Objective.ObjectiveStatus.Success;			
		}
    }

    /// <summary>
    /// Called by a dying vent. Counts live vents before the shield test, then drops the shield and
    /// schedules its return only while vents remain.
    /// </summary>
    public void OnDisableShield()
    {
        if (!shieldDome)
            return;

        int aliveCount = 0;
        for (int i = 0; i < coolers.Length; i++)
            if (coolers[i].health > 0)
                aliveCount++;

        // Checked before the shield test, as the last vent may die while the shield is down.
        if (aliveCount == 0)
        {
            hasAliveCoolers = false;
            StopCoroutine("UpdateCoolers");
        }

        if (!shieldDome.enabled)
            return;

        shieldDome.enabled = false;

        if (aliveCount > 0)
            AddJob(new EnableShield { startDelay = shieldOfflineTime }); 
    }

    public void OnEnableShield()
    {
        // A pending re-enable does nothing once no vent is left.
        shieldDome.enabled = hasAliveCoolers;
    }

    public void OnAffectedObjectSuccess()
    {

    }

    /// <summary>
    /// Runs once after its start delay, turns the shield back on through the owner and marks itself
    /// done.
    /// </summary>
    class EnableShield : AIJob
    {
        protected internal override void OnUpdate()
        {
            (owner as GateGenerator).OnEnableShield();

            status = AIJobStatus.Success;

            base.OnUpdate();
        }
    }
	
	private static Objective relatedObjective; 
	private static Objective destroyGeneratorsObjective;
	
	/// <summary>
	/// Shared by all generators: the objective is created and pushed only on the first call.
	/// </summary>
	public static void GenerateObjective()
    { 
        if (!destroyGeneratorsObjective)
        {
            destroyGeneratorsObjective = Objective.Generate("DESTROY_GATE_GENERATOR");
            ObjectiveManager.Instance.Push(destroyGeneratorsObjective);
        }
    }
}
