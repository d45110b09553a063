/*
 * A fuel-station objective that players hack by standing near it. Start pulls timing, range and
 * fuel values from the current level's difficulty info and prepares four beam copies. Once the
 * game reaches Running, Update pushes a HACK_FUEL objective, or treats the station as done when
 * there is no fuel to give. A player inside the trigger presses Interact to start. The timer then
 * counts down while anyone stays in range, with a beam drawn to each of them. At zero the station
 * reserves fuel, marks its level objective complete, raises threat and completes the level. The
 * trigger callbacks keep the playersInRange list that Update reads.
 */
using UnityEngine;
using System.Collections.Generic;

public class FuelStation : MonoBehaviour
{

    public int objectiveID;

    public float hackingTime = 15;

    public bool reverseHackingWhenNoPlayersAround = false;

    /// <summary>
    /// Counts down from hackingTime to 0 and is shown on progressBar as its health.
    /// </summary>
    private float currentHackTime;

    public bool isHacking;

    public bool isHacked;

    public float hackingRadius;

    public int fuelAmount = 5;

    public Transform hackAreaIndicator;

    public EnemyHealthBar progressBar;

    GameUI ui;

    public GameObject startHackTip;

    [Tooltip( "The hacking keeps going while at least one player is inside this area" )]
    public SphereCollider hackTrigger;

    public LightningBolt hackBeamPrefab;

    LightningBolt[] beams;

    List<PlayerController> playersInRange;

    public GameObject mapMarker;

    public TextMesh[] holoTexts;

    public ParticleSystem onHackedParticles;

    Objective hackObjective;

    void Start()
    {
        if (isHacked)
        {
            hackAreaIndicator.gameObject.SetActive(false);
        }

        // Any positive difficulty value turns on the refill of the timer while nobody is hacking.
        reverseHackingWhenNoPlayersAround = Session.current.currentLevel.difficultyInfo.fuelStationReverseHacking > 0;
        hackingTime = Session.current.currentLevel.difficultyInfo.fuelStationHackingTime;
        // Matching baseHealth to hackingTime means a full bar stands for no progress.
        progressBar.baseHealth = hackingTime;

        // Rounds up after scaling by player count: for example, 4 × 1.1 = 4.4 gives 5 fuel.
        fuelAmount = Mathf.CeilToInt(Session.current.currentLevel.difficultyInfo.fuelStationFuelAmount * ChapterDatabase.GetPlayerAmountModifier());
        hackingRadius = Session.current.currentLevel.difficultyInfo.fuelStationHackRange;

        playersInRange = new List<PlayerController>();

        currentHackTime = hackingTime;

        // Beams are indexed by info.playerIndex, so this code expects player indices from 0 to 3.
        beams = new LightningBolt[4];

        for (int i = 0; i < 4; i++)
        {
            beams[i] = Instantiate(hackBeamPrefab, transform.position, Quaternion.identity) as LightningBolt;
            beams[i].gameObject.SetActive(false);
            // Each copy sits at the origin of the prefab's parent, so every beam starts from the
            // same point.
            beams[i].transform.parent = hackBeamPrefab.transform.parent;
            beams[i].transform.localPosition = Vector3.zero;
        }

        hackBeamPrefab.gameObject.SetActive(false);

        hackTrigger.radius = hackingRadius;
        // The indicator's scale is a diameter: a radius of 5 gives a scale of 10.
        hackAreaIndicator.localScale = Vector3.one * 2 * hackingRadius;
    }

    bool isInitialized;

    public GameObject spacer;

    void Update()
    {
        // One-time setup that waits until the game is Running, so the objective is pushed only
        // once play has begun.
        if (false == isInitialized && Singleton<Game>.Instance.gameState == Game.GameState.Running)
        {
            isInitialized = true;
            
            // A fuel amount of 0 or less marks the station as already hacked, so no objective is
            // pushed and the later logic is skipped.
            if (fuelAmount > 0)
            {
                hackObjective = Objective.Generate("HACK_FUEL");

                ObjectiveManager.Instance.Push(hackObjective);
            }
            else
            {
                // level has been completed already
                isHacked = true;
                if (mapMarker) Destroy(mapMarker);
            }

            GameObject.Destroy(spacer.gameObject);
        }

        // The UI is searched for every frame until it is found. The hack tip is then moved under
        // it and centred on screen once.
        if (!ui)
        {
            ui = FindObjectOfType<GameUI>();

            if (ui)
            {
                RectTransform r = startHackTip.GetComponent<RectTransform>();
                r.SetParent( ui.transform );
                (( Component )r).transform.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f);
                r.localScale = Vector3.one;
                r.localRotation = Quaternion.identity;
            }
        }

        if (isHacked)
            return;

        progressBar.SetHealth(currentHackTime);

        // The trigger is 4 units wide while idle and widens to the hack range once hacking starts.
        // The area where a hack can begin can therefore differ from the area that keeps it going.
        SetTriggerSize();

        if (!isHacking)
        {
            progressBar.gameObject.SetActive(false);
            hackAreaIndicator.gameObject.SetActive(false);
            if (startHackTip)
            {
                startHackTip.SetActive(playersInRange.Count > 0);
            }

            if (playersInRange.Count > 0)
            {
                for (int i = 0; i < playersInRange.Count; i++)
                {
                    // The first player in the list who presses Interact starts the hack; break
                    // stops the check of the others.
                    if (playersInRange[i].info.input.GetButtonDown(RewiredActions.Interact))
                    {
                        isHacking = true;
                        hackAreaIndicator.gameObject.SetActive(true);
                        for (int j = 0; j < holoTexts.Length; j++)
                        {
                            holoTexts[j].text = "CELL";
                        }

                        break;
                    }
                }
            }
        }

            

        if (false == isHacked)
        {
            if (isHacking)
            {
                progressBar.gameObject.SetActive(true);

                // The countdown runs at the same rate no matter how many players are in range; at
                // least one is enough.
                if (playersInRange.Count > 0)
                {
                    for (int i = 0; i < playersInRange.Count; i++)
                    {
                        beams[playersInRange[i].info.playerIndex].gameObject.SetActive(true);
                        beams[playersInRange[i].info.playerIndex].targetPoint = playersInRange[i].transform.position;
                        beams[playersInRange[i].info.playerIndex].controlPoint = Vector3.Lerp(beams[playersInRange[i].info.playerIndex].transform.position, playersInRange[i].transform.position, 0.5f);
                    }

                    // At 60 frames per second, a hackingTime of 15 takes about 900 frames.
                    currentHackTime -= Time.deltaTime;
                    if (currentHackTime <= 0)
                    {
                        progressBar.gameObject.SetActive(false);

                        if (onHackedParticles)
                            onHackedParticles.Play();

                        if (mapMarker)
                            Destroy(mapMarker);

                        FuelManager.ReserveFuel(fuelAmount, false);

                        // objectiveID picks this station's entry in the level's list of fuel
                        // objectives.
                        Session.current.currentLevel.levelData.GetObjectives(LevelObjectiveType.Fuel)[objectiveID].completed = true;

                        MasterAI.Instance.MaximizeThreat();

                        isHacked = true;

                        for (int i = 0; i < holoTexts.Length; i++)
                        {
                            holoTexts[i].text = "ERROR";
                        }

                        hackAreaIndicator.gameObject.SetActive(false);

                        for (int i = 0; i < playersInRange.Count; i++)
                        {
                            beams[playersInRange[i].info.playerIndex].gameObject.SetActive(false);
                        }

                        Objective hackCompleted = Objective.Generate("HACK_SUCCESS");

                        hackCompleted.UpdateDescription(new Objective.ObjectiveMessageValuePair[]
                        {
                            new Objective.ObjectiveMessageValuePair{key = "%", value = fuelAmount.ToString("0") }
                        });

                        ObjectiveManager.Instance.Intercept(hackCompleted);

                        Singleton<Game>.Instance.LevelCompleted();
                    }
                }
                else
                {
                    // When everyone leaves, the hack is cancelled but currentHackTime is kept. A
                    // new hack resumes from there unless reverse hacking refills the timer in the
                    // meantime.
                    progressBar.gameObject.SetActive(false);
                    isHacking = false;

                    hackAreaIndicator.gameObject.SetActive(false);

                    for (int i = 0; i < playersInRange.Count; i++)
                    {
                        beams[playersInRange[i].info.playerIndex].gameObject.SetActive(false);
                    }

                    ObjectiveManager.Instance.Intercept(Objective.Generate("HACK_FAILED"));
                }
            }
            else
            {
                progressBar.gameObject.SetActive(false);
                if (reverseHackingWhenNoPlayersAround)
                {
                    // The timer refills at real-time speed up to hackingTime: 3 idle seconds add 3
                    // seconds.
                    currentHackTime = Mathf.Clamp(currentHackTime + Time.deltaTime, 0, hackingTime);
                }
            }

            if (isHacking)
            {
                if (startHackTip)
                {
                    startHackTip.SetActive(false);
                }

                System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(currentHackTime);

                for (int i = 0; i < holoTexts.Length; i++)
                {
                    // Only the seconds part (0–59) and the milliseconds are shown: 7.5 s reads
                    // "07:500".
                    holoTexts[i].text = timeSpan.Seconds.ToString("00") + ":" + timeSpan.Milliseconds.ToString("00");
                }
            }
        }
    }

    public void OnTriggerEnter(Collider c)
    {
        var player = c.GetComponent<PlayerController>();

        // The Contains check means a player with several colliders is added only once.
        if( player && false == playersInRange.Contains( player ) )
        {
            playersInRange.Add( player );
        }

    }

    public void OnTriggerExit(Collider c)
    {
        var player = c.GetComponent<PlayerController>();

        if (player && playersInRange.Contains(player))
        {
            // The leaving player's beam is hidden here, because Update only touches beams of
            // players still in the list.
            beams[player.info.playerIndex].gameObject.SetActive(false);
            playersInRange.Remove(player);
        }
    }

    /// <summary>
    /// Called every frame before hacking starts or continues, so the trigger's size follows
    /// isHacking.
    /// </summary>
    void SetTriggerSize()
    {
        if (isHacking)
        {
            hackTrigger.radius = Session.current.currentLevel.difficultyInfo.fuelStationHackRange;
        }
        else
        {
            hackTrigger.radius = 4;
        }
    }

}
