using System.Collections.Generic;
using UnityEngine;
using MapGenerator;

/// <summary>
/// A barrier across a street, from point0 to point1 (the two street edges). When a living player
/// comes within activationRadius of the barrier line, the gate starts to open: the AI threat is
/// maximized for info.threatTime seconds and the barrier drops after info.openTime seconds.
/// Gates controlled by the tutorial wait for the tutorial to call Open. A gate that is not
/// indestructible also opens at once when its health is shot down.
/// </summary>
public class StreetGate : MonoBehaviour, iDestroyableObject
{
    /// <summary>
    /// An extra defence the city generator may add around a gate: a minefield at both ends of the
    /// barrier, sewer turrets, or wall turrets on the nearby building faces.
    /// </summary>
    [System.Serializable]
    public class GatePerk
    {
        public enum GatePerkType
        {
            Minefield,
            SewerTurret,
            WallTurret
        }

        public GatePerkType perkType;
        [Tooltip("Threat value of the perk, compared with the level's unit threat range. -1 allows the perk at any difficulty")]
        public float threatValue = -1f;
        public int mineRings = 2;
        public int minesPerRing = 3;
        public float mineDamage = 1f;
    }

    private enum GateState
    {
        Closed,
        Opening,
        Open
    }

    public CityGenerator.GateInfo info;
    public Vector3 point0;
    public Vector3 point1;

    public bool isControlledByTutorial;

    [Range(0f, 1f)]
    public float perkRate;
    public GatePerk[] perks;

    [HideInInspector]
    public Transform[] turrets;
    [HideInInspector]
    public List<Mine> mines = new List<Mine>();

    [Tooltip("The barrier object; it is stretched along its X axis from point0 to point1 and switched off when the gate opens")]
    public GameObject barrier;
    public float activationRadius = 4f;
    public float health = 10f;

    private bool indestructible;
    private GateState state = GateState.Closed;
    private float openTimer;
    private GameObject spacer;

    void Start()
    {
        if (barrier)
        {
            Vector3 span = point1 - point0;
            span.y = 0f;
            Vector3 mid = Vector3.Lerp(point0, point1, 0.5f);
            mid.y = transform.position.y;
            barrier.transform.position = mid;
            // Looking along span x up puts the barrier's X axis on the point0 -> point1 line.
            barrier.transform.rotation = Quaternion.LookRotation(Vector3.Cross(span, Vector3.up), Vector3.up);
            Vector3 scale = barrier.transform.localScale;
            scale.x = span.magnitude;
            barrier.transform.localScale = scale;
        }
    }

    void Update()
    {
        // The spacer only keeps props off the barrier line while the level is built.
        if (spacer && Singleton<Game>.Instance.gameState == Game.GameState.Running)
        {
            Destroy(spacer);
            spacer = null;
        }

        if (!Game.isRunning)
        {
            return;
        }

        switch (state)
        {
            case GateState.Closed:
                if (!isControlledByTutorial && PlayerNearby())
                {
                    BeginOpening();
                }
                break;
            case GateState.Opening:
                openTimer -= Time.deltaTime;
                if (openTimer <= 0f)
                {
                    Open();
                }
                break;
        }
    }

    private bool PlayerNearby()
    {
        List<PlayerController> players = Singleton<Game>.Instance.players;
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].health > 0f && DistanceToLine(players[i].transform.position) < activationRadius)
            {
                return true;
            }
        }
        return false;
    }

    private void BeginOpening()
    {
        state = GateState.Opening;
        openTimer = info.openTime;
        MasterAI.Instance.MaximizeThreat(info.threatTime);
    }

    /// <summary>
    /// Drops the barrier at once.
    /// </summary>
    public void Open()
    {
        state = GateState.Open;
        if (barrier)
        {
            barrier.SetActive(false);
        }
    }

    public void SetIndestructible(bool value)
    {
        indestructible = value;
    }

    public void TakeDamage(float d, PlayerController sender, Vector3 hitPoint, float setOnFireProb = 0f)
    {
        if (indestructible || state == GateState.Open)
        {
            return;
        }

        health -= d;
        if (health <= 0f)
        {
            Open();
        }
    }

    /// <summary>
    /// Keeps props off the barrier line while the level is built: a box on the PropSpacer layer
    /// from point0 to point1, 2 units wide and high.
    /// </summary>
    public void CreateSpacer()
    {
        spacer = new GameObject("Spacer");
        spacer.transform.parent = transform;
        spacer.layer = LayerMask.NameToLayer("PropSpacer");
        Vector3 span = point1 - point0;
        spacer.transform.position = Vector3.Lerp(point0, point1, 0.5f);
        spacer.transform.rotation = Quaternion.LookRotation(span, Vector3.up);
        spacer.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, span.magnitude);
    }

    /// <summary>
    /// The smallest distance between an end point of this gate and an end point of the other.
    /// </summary>
    public float MinDistanceTo(StreetGate other)
    {
        return Mathf.Min(
            Mathf.Min(Vector3.Distance(point0, other.point0), Vector3.Distance(point0, other.point1)),
            Mathf.Min(Vector3.Distance(point1, other.point0), Vector3.Distance(point1, other.point1)));
    }

    /// <summary>
    /// Distance on the ground plane from p to the segment point0 - point1.
    /// </summary>
    private float DistanceToLine(Vector3 p)
    {
        Vector2 a = new Vector2(point0.x, point0.z);
        Vector2 b = new Vector2(point1.x, point1.z);
        Vector2 q = new Vector2(p.x, p.z);
        Vector2 ab = b - a;
        float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(q - a, ab) / ab.sqrMagnitude) : 0f;
        return Vector2.Distance(q, a + ab * t);
    }
}
