/*
 * Runs a shielded generator that players can touch to get supercharged. Start takes the vent
 * count, vent health, shield downtime and vent popup interval from the current level's difficulty,
 * places the vents in a ring around the dome, and starts a coroutine that raises a random living
 * vent at each interval. OnDisableShield drops the dome and queues an EnableShield job that brings
 * it back after the downtime, unless no vent survives. A player entering the trigger is
 * supercharged, which completes the shared supercharge objective and issues a shield objective; a
 * cooldown then blocks further charges and hides the effects.
 */
using UnityEngine;
using gardador.AI;
using System.Collections;

public class EnergyStation : AIJobHandler
{
    /// <summary>
    /// Job queued by OnDisableShield with a startDelay; when updated, it calls OnEnableShield on
    /// its owner and reports success.
    /// </summary>
    private class EnableShield : AIJob
    {
        protected internal override void OnUpdate()
        {
            (this.owner as EnergyStation).OnEnableShield();
            this.status = AIJobStatus.Success;
            base.OnUpdate();
        }
    }

    public float shieldOfflineTime = 5f;
    public float playerSuperchargeTime = 10f;

    /// <summary>
    /// Static, so every station shares one supercharge objective, and CreateObjective builds it
    /// only while the reference is null.
    /// </summary>
    public static Objective getSuperchargedObjective;

    public float cooldown = 5f;
    private float shieldCurrentHeight = 10f;

    public float domeRadius;

    float cooldownTimer = 0;

    public SphereCollider shieldDome;
    public Renderer domeRenderer;

    private GateGeneratorCooler[] coolers;
    public float coolerFrequency = 10f;
    public GateGeneratorCooler coolerPrefab;

    public float coolerHealthPoints = 10;

    public int coolerCount = 4;

    private bool hasAliveCoolers = true;
    public GameObject generatorSpinner;
    public float spinnerSpeed = 25f;
    [Tooltip("Cooler vent distance from the main dick relative to the shield dome radius")]
    public float coolerDistance = 0.65f;
    private GameObject spacer;

    public SuperchargeEffect[] superChargeEffects;

    void StartEffects()
    {
        for (int i = 0; i < superChargeEffects.Length; i++)
            superChargeEffects[i].Play();
    }

    void StopEffects()
    {
        for (int i = 0; i < superChargeEffects.Length; i++)
            superChargeEffects[i].Stop();
    }

    void Start()
    {
        // The dome's scale equals domeRadius, so its localScale.x is used below as the radius for
        // placing the vents and the spacer.
        shieldDome.transform.localScale = Vector3.one * domeRadius;

        coolerCount = Session.current.currentLevel.difficultyInfo.gateGeneratorCoolingVentCount;
        shieldOfflineTime = Session.current.currentLevel.difficultyInfo.gateGeneratorShieldOfflineTime;
        coolerFrequency = Session.current.currentLevel.difficultyInfo.gateGeneratorCoolerPopupFrequency;
        coolerHealthPoints = Session.current.currentLevel.difficultyInfo.gateGeneratorCoolingVentHP;

        var parent = coolerPrefab.transform.parent;
        for (int i = 0; i < coolerCount; i++)
        {
            var newCooler = GameObject.Instantiate(coolerPrefab);
            newCooler.transform.parent = parent;
            // Vents sit at equal angles on a circle of radius domeRadius times coolerDistance.
            // Example: 4 vents, domeRadius 10 and coolerDistance 0.65 give angles of 0, 90, 180
            // and 270 degrees at 6.5 units out.
            newCooler.transform.localPosition = new Vector3(Mathf.Cos(i * (360f / coolerCount) * Mathf.Deg2Rad), 0, Mathf.Sin(i * (360f / coolerCount) * Mathf.Deg2Rad)) * shieldDome.transform.localScale.x * coolerDistance;
            newCooler.transform.rotation = Quaternion.LookRotation(newCooler.transform.parent.position - newCooler.transform.position, Vector3.up);
            newCooler.health = coolerHealthPoints;
            newCooler.energyStation = this;
        }
        // The template is removed at once so the GetComponentsInChildren call below does not count
        // it.
        GameObject.DestroyImmediate(coolerPrefab.gameObject);

        coolers = GetComponentsInChildren<GateGeneratorCooler>();

        // Started by name, so OnDisableShield can stop it by name.
        StartCoroutine("UpdateCoolers");

        // The spacer is a pathfinding-blocking sphere over the generator that exists only until
        // the game state reaches Running.
        spacer = new GameObject("Spacer");
        spacer.transform.parent = transform;
        spacer.AddComponent<SphereCollider>().radius = shieldDome.transform.localScale.x * 0.65f;
        spacer.gameObject.layer = LayerMask.NameToLayer("AIPathfindingBlock");
        spacer.transform.localPosition = Vector3.zero;
        spacer.gameObject.transform.Translate(new Vector3(0, 1, 0));
        spacer.gameObject.transform.Translate(new Vector3(0, -1, 0));

        StartEffects();
    }

    public static void CreateObjective()
    {
        if (getSuperchargedObjective == null && VotePillar.instance != null && VotePillar.instance.health > 0)
        {
            getSuperchargedObjective = Objective.Generate("CORE_SUPERCHARGE");
            ObjectiveManager.Instance.Intercept(getSuperchargedObjective);
        }
    }

    protected override void Update()
    {
        // Runs once: after Destroy the spacer reference compares equal to null, so the objective
        // is created on the first Running frame only.
        if (Game.Instance.gameState == Game.GameState.Running && spacer != null)
        {
            Destroy(spacer.gameObject);
            CreateObjective();
        }

        if (cooldownTimer > 0)
        {
            // When the cooldown runs out, the effects stopped in OnTriggerEnter restart.
            cooldownTimer -= Time.deltaTime;
            if (cooldownTimer <= 0)
            {
                StartEffects();
                cooldownTimer = 0;
            }
        }

        base.Update();

        domeRenderer.material.SetFloat("_Height", shieldCurrentHeight);
        // Height eases toward 10 while the dome collider is enabled and toward 500 while it is
        // disabled. At 60 fps the factor is about 0.33, so about a third of the gap closes each
        // frame.
        shieldCurrentHeight = Mathf.Lerp(shieldCurrentHeight, shieldDome.enabled ? 10 : 500, Time.deltaTime * 20);

        if (null != generatorSpinner)
        {
            generatorSpinner.transform.Rotate(0, 0, spinnerSpeed * Time.deltaTime);
        }
    }

    void OnTriggerEnter(Collider c)
    {
        // Nothing happens during the cooldown, so at most one charge is granted per cooldown
        // period.
        if (cooldownTimer > 0)
            return;

        var player = c.gameObject.GetComponent<PlayerController>();
        if (player != null)
        {
            player.Supercharge(playerSuperchargeTime);
            cooldownTimer = cooldown;
            StopEffects();

            if (getSuperchargedObjective != null)
            {
                getSuperchargedObjective.status = Objective.ObjectiveStatus.Success;
            }

            // Each supercharge issues a new shield objective and replaces the static reference.
            VotePillarShield.disableWithSuperchargeObjective = Objective.Generate("DISABLE_VOTEPILLAR_SHIELD");
            ObjectiveManager.Instance.Intercept(VotePillarShield.disableWithSuperchargeObjective);
        }
    }

    void OnCollisionEnter(Collision data)
    {

    }

    private IEnumerator UpdateCoolers()
    {
        while (true)
        {
            if (hasAliveCoolers)
            {
                // Retries random indices until it lands on a vent with health left.
                int i = Random.Range(0, coolers.Length);
                while (coolers[i].health <= 0) i = Random.Range(0, coolers.Length);
                coolers[i].Rise();
            }

            yield return new WaitForSeconds(coolerFrequency);
        }
    }

    /// <summary>
    /// Drops the shield unless it is already down. While vents survive, the shield comes back after
    /// shieldOfflineTime; with none left the vent cycle stops and the shield stays down.
    /// </summary>
    public void OnDisableShield()
    {
        int aliveCoolers = 0;
        for (int i = 0; i < coolers.Length; i++)
        {
            if (coolers[i].health > 0)
                aliveCoolers++;
        }

        // Checked before the shield test, as the last vent may die while the shield is down.
        if (aliveCoolers == 0)
        {
            hasAliveCoolers = false;
            StopCoroutine("UpdateCoolers");
        }

        if (!shieldDome.enabled)
            return;

        shieldDome.enabled = false;

        if (aliveCoolers > 0)
        {
            AddJob(new EnableShield()
            {
                startDelay = shieldOfflineTime
            });
        }
    }

    public void OnEnableShield()
    {
        // A pending re-enable does nothing once no vent is left.
        shieldDome.enabled = hasAliveCoolers;
    }
}
