using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ArtilleryStrike : MonoBehaviour
{
    // Grenade
    public ArtilleryGrenade grenadePrefab;
    List<ArtilleryGrenade> grenades;

    // Ground markers placed around the strike area
    public Transform[] pointerProjectors;

    // Current rotation of the ground markers
    float pointerRotation = 0;

    // Max radius to offset grenades from this transform position. 
    float maxRadius = 0;

    // How far away the grenades are from this origin transform. Increases and moves based on how far the player is moving. Capped to maxRadius.
    float currentRadius = 0;

    // How much to anticipate.
    float currentAnticipation = 0;

    // The target player to focus around.
    Transform primaryTarget = null;
    [HideInInspector] public Transform customTarget = null;

    Vector3 targetDeltaPos;
    Vector3 positionEstimation;

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="T:ArtilleryStrike"/> allows a strike.
    /// </summary>
    /// <value><c>true</c> if allow strike; otherwise, <c>false</c>.</value>
    public bool allowStrike { get; private set; }

    public SoundEffect sound;

    [HideInInspector] public ArtilleryBeacon beacon;

    public float anticipation = 80;
    public float minRadius = 3;
    public float followSpeed = 2.0f;
    public float tightenRate = 2.0f;
    public float loosenThreshold = 2.0f;
    public float loosenRate = 3.0f;
    private float fireRate = 1.0f;

    void Awake()
    {
        allowStrike = true;
    }

    private void Update()
    {
    }

    /// <summary>
    /// Strikes at the given position with a grenadeCount and an explosion radius.
    /// </summary>
    /// <param name="position">Position.</param>
    public void Strike(Vector3 position, int grenadeCount, float radius = 10.0f, float heightVariation = 10.0f, float fireRate = 1.0f)
    {
        // Only one strike runs at a time; calls made during a strike are ignored.
        if (!allowStrike) { return; }
        this.fireRate = fireRate;
        currentAnticipation = anticipation;
        allowStrike = false;
        // Grenades always drop from height 20, which ArtilleryGrenade.Launch takes as its base
        // height.
        position.y = 20.0f;
        StopAllCoroutines();
        transform.position = position;
        if (null == grenades) { grenades = new List<ArtilleryGrenade>(); }
        // The pool only grows; grenades are never destroyed here, only reused.
        while (grenadeCount > grenades.Count)
        {
            var grenade = Instantiate(grenadePrefab);
            grenade.owner = this;
            grenade.transform.rotation = Quaternion.identity;
            grenade.gameObject.SetActive(false);
            grenades.Add(grenade);
        }
        for (int i = 0; i < pointerProjectors.Length; i++)
        {
            pointerProjectors[i].gameObject.SetActive(true);
        }
        maxRadius = radius;
        currentRadius = minRadius;
        // A custom target takes priority; otherwise a random player is chosen. The players list
        // must not be empty.
        primaryTarget = null != customTarget ? customTarget : Singleton<Game>.Instance.players[UnityEngine.Random.Range(0, Singleton<Game>.Instance.players.Count)].transform;
        targetDeltaPos = primaryTarget.transform.position;
        StartCoroutine(UpdateFiringPosition());
        StartCoroutine(DoStrike(grenadeCount, radius, heightVariation));
        sound.Play();
    }

    IEnumerator UpdateFiringPosition()
    {
        while (true)
        {
            Vector3 position = primaryTarget.position;
            position.y = 0.0f;

            Vector3 center = transform.position;
            center.y = 0.0f;

            Vector3 delta = position - center;

            RaycastHit hit;
            // Lead is shortened to 80% of the distance to a building in the direction of the
            // target, so shots are not led into walls.
            if (Physics.Raycast(new Vector3(primaryTarget.position.x, 0.5f, primaryTarget.position.z), delta, out hit, anticipation, 1 << LayerMask.NameToLayer("BuildingCollider")))
            {
                currentAnticipation = hit.distance * 0.8f;
            }
            else
            {
                currentAnticipation = Mathf.Lerp(currentAnticipation, anticipation, Time.deltaTime * 20);
            }
            // targetDeltaPos holds the target's position of the previous frame, so the lead
            // follows the target's movement.
            positionEstimation = (primaryTarget.position - targetDeltaPos) * currentAnticipation;
            targetDeltaPos = primaryTarget.position;
            float mag = delta.magnitude;
            center += delta * Time.deltaTime * followSpeed;
            // The ring widens while the target is far from the centre and narrows back to
            // minRadius when they are close.
            if (mag > loosenThreshold || allowStrike)
            {
                currentRadius = Mathf.Clamp(currentRadius + delta.magnitude * Time.deltaTime * loosenRate, minRadius, maxRadius);
            }
            else
            {
                currentRadius = Mathf.Clamp(currentRadius - Time.deltaTime * tightenRate, minRadius, maxRadius);
            }
            center.y = transform.position.y;
            transform.position = center;
            for (int i = 0; i < pointerProjectors.Length; i++)
            {
                // Markers are spaced evenly on a circle of currentRadius and turn one radian a
                // second.
                pointerProjectors[i].localPosition = new Vector3(Mathf.Cos((i * 360.0f / pointerProjectors.Length) * Mathf.Deg2Rad + pointerRotation), -19.98f, Mathf.Sin((i * 360.0f / pointerProjectors.Length) * Mathf.Deg2Rad + pointerRotation)) * currentRadius;
                pointerProjectors[i].position = new Vector3(pointerProjectors[i].position.x, 0.02f, pointerProjectors[i].position.z);
            }
            pointerRotation += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Updates the target player to the next player.
    /// </summary>
    void UpdateTargetPlayer()
    {
        // Tries eight random picks at most and keeps the previous target if none can be targeted.
        int giveUp = 8;
        while (giveUp > 0)
        {
            giveUp--;
            PlayerController player = Singleton<Game>.Instance.players[UnityEngine.Random.Range(0, Singleton<Game>.Instance.players.Count)];
            if (player.isTargetable)
            {
                primaryTarget = player.transform;
                return;
            }
        }
    }

    IEnumerator DoStrike(int grenadeCount, float radius = 10.0f, float heightVariation = 10.0f)
    {
        yield return new WaitForSeconds(0.5f);
        while (grenadeCount > 0)
        {
            if (null == customTarget)
            {
                // Half of the shots may switch to another player when no custom target is set.
                if (Random.Range(0.0f, 1.0f) > 0.5f)
                {
                    UpdateTargetPlayer();
                }
            }
            Vector3 randCircle = new Vector3(Random.Range(-1.0f, 1.0f), 0, Random.Range(-1.0f, 1.0f)).normalized * Random.Range(0.0f, currentRadius);

            // Grenades are launched from the end of the pool so the count doubles as the index.
            grenades[grenadeCount - 1].Launch(transform.position + randCircle + positionEstimation);
            grenadeCount--;
            // fireRate is grenades per second; zero would make the wait infinite.
            yield return new WaitForSeconds(1.0f / fireRate);
        }
        allowStrike = true;
        for (int i = 0; i < pointerProjectors.Length; i++)
        {
            if (allowStrike)
            {
                pointerProjectors[i].gameObject.SetActive(false);
            }
        }
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Abort this instance.
    /// </summary>
    public void Abort()
    {
        // Coroutines stop but allowStrike stays false and the markers stay active, so later Strike
        // calls are ignored.
        StopAllCoroutines();
    }
}
