/*
 * Adds self-healing, an intro heal pose and a shared arena dome to a boss enemy, working with the
 * EnemyController and AIAgent on the same object. HealSelf only starts healing: it plays HealStart
 * and sets isHealing. Update then adds healSelfPerSecond × deltaTime to health each frame until
 * health reaches baseHealth, after which StopHealing plays HealEnd and raises OnHealingEnd.
 * CreateDome builds or reuses one GateDome held by MasterAI and sizes it around the players.
 */
using UnityEngine;
using System.Collections;

using gardador.AI;
using gardador.Pathfinding;


public class Miniboss : MonoBehaviour {
    public delegate void OnHealingDoneDelegate();

    EnemyController enemyController;
    AIAgent aiAgent;

    public EnemyHealthBar healthBar;

    public float evadeDistance = 32f;
    public float healSelfPerSecond = 1f;

    public float domeProbability;
    public float domeRadius = 10f;
    public GateDome domePrefab;
    public GateDome dome { get; protected set; }

    public ParticleSystem healingVfx;

    public GameObject healingObject;

    /// <summary>
    /// Does nothing in the tutorial or while the death squad is active. A dome already registered
    /// with MasterAI is reused instead of building another.
    /// </summary>
    public void CreateDome() {
        if(Singleton<Tutorial>.Exists)
            return;

        if(MasterAI.Instance.deathSquadActive)
            return;

        if(!dome) {
            if(MasterAI.Instance.currentMinibossDome) {
                dome = MasterAI.Instance.currentMinibossDome;
                return;
            }

            if(domePrefab) {
                dome = Instantiate(domePrefab, Singleton<Game>.Instance.AveragePlayerPosition(), Quaternion.identity) as GateDome;
                MasterAI.Instance.currentMinibossDome = dome;

                // maxDist becomes the largest distance between any two players; with a single
                // player every pair is skipped and it stays 0. The radius is max(domeRadius·2,
                // maxDist/2); for example, domeRadius 10 with players 50 apart gives max(20, 25) =
                // 25.
                float maxDist = 0;
                for(int i = 0; i < Singleton<Game>.Instance.players.Count; i++) {
                    for(int j = 0; j < Singleton<Game>.Instance.players.Count; j++) {
                        if(i == j)
                            continue;

                        float dist = Vector3.Distance(Singleton<Game>.Instance.players[i].transform.position, Singleton<Game>.Instance.players[j].transform.position);

                        if(dist > maxDist)
                            maxDist = dist;
                    }
                }
                dome.PlaceImmediately(Singleton<Game>.Instance.AveragePlayerPosition(), Mathf.Max(domeRadius * 2f, (maxDist * 0.5f)));

                MasterAI.Instance.OnMinibossDomePlaced();
            }
        }
    }

    public bool alive {
        get { return enemyController.health > 0f; }
    }

    public OnHealingDoneDelegate OnHealingEnd { get; set; }

    bool isHealing;

    /// <summary>
    /// Returns true while healing is active or has just begun. It returns false, after calling
    /// StopHealing, once health is already full. Health itself only changes in Update.
    /// </summary>
    public bool HealSelf(float dt) {
        if(isHealing)
            return true;

        if(enemyController.health < enemyController.baseHealth) {
            if(!isHealing) {
                aiAgent.animator.Play("HealStart", 0);
                isHealing = true;
            }
            return true;
        }
        else {
            StopHealing();
            return false;
        }
    }

    /// <summary>
    /// The VFX stop, the HealEnd animation and the OnHealingEnd event run only when healing was
    /// active, so repeated calls raise the event once. The healing object is hidden in every case.
    /// </summary>
    public void StopHealing() {
        if(isHealing) {
            if(healingVfx && healingVfx.isPlaying)
                healingVfx.Stop();

            isHealing = false;
            aiAgent.animator.Play("HealEnd", 0);

            OnHealingEnd?.Invoke();
        }
        if(healingObject)
            healingObject.SetActive(false);
    }

    public bool badassStartComplete;
    public void BadassStart() {
        // Components are fetched here as well as in Start, so this works even if it is called
        // first.
        enemyController = GetComponent<EnemyController>();
        healthBar = GetComponentInChildren<EnemyHealthBar>();
        aiAgent = GetComponent<AIAgent>();

        badassStartComplete = false;

        if(healingObject)
            healingObject.SetActive(true);
        // isHealing is not set here, so Update adds no health. Unless healing begins in the
        // meantime, the delayed StopHealing only hides the healing object.
        aiAgent.animator.Play("HealStart");

        StartCoroutine(BadassStartLoop());
    }

    IEnumerator BadassStartLoop(float time = 3f) {
        yield return new WaitForSeconds(time);
        StopHealing();

        badassStartComplete = true;
    }

    void Start () {
        enemyController = GetComponent<EnemyController>();
        healthBar = GetComponentInChildren<EnemyHealthBar>();
        aiAgent = GetComponent<AIAgent>();

        if(healthBar) {
            healthBar.baseHealth = enemyController.baseHealth;
            healthBar.SetHealth(enemyController.health);
        }

        if(healingObject)
            healingObject.SetActive(false);
    }

    void Update () {
        if(isHealing) {
            if(healingObject)
                healingObject.SetActive(true);

            // Healing stops as soon as health reaches baseHealth, with no further increment.
            if(enemyController.health < enemyController.baseHealth) {
                if(healingVfx && !healingVfx.isPlaying)
                    healingVfx.Play();

                // The clamp keeps health within 0..baseHealth. At 1 per second and 60 fps each
                // frame adds about 0.017.
                enemyController.health = Mathf.Clamp(enemyController.health + (healSelfPerSecond * Time.deltaTime), 0f, enemyController.baseHealth);
            }
            else
                StopHealing();
        }

        // The health bar is refreshed every frame, whether or not healing is active.
        if(healthBar) {
            healthBar.SetHealth(enemyController.health);
        }
    }
}
