using UnityEngine;

public class PropSpacer : MonoBehaviour {
    private void OnDrawGizmos() {
        // Draws the spacing radius in the editor so placement can be checked by eye.
        Gizmos.DrawWireSphere(transform.position, radius);
    }

    public float radius;

    /// <summary>
    /// Names of the colliders found by the most recent GetOverlap call, rebuilt on each call.
    /// </summary>
    public string[] overlaps;
    private SphereCollider tempCollider;

    void Awake() {
        CreateTempCollider();
    }

    public Collider[] GetOverlap(bool ignoreWalls = false) {
        int layerMask = 1 << LayerMask.NameToLayer("AIPathfindingBlock") | 
            1 << LayerMask.NameToLayer("PropSpacer");
        if (!ignoreWalls) {
            layerMask = layerMask | 1 << LayerMask.NameToLayer("BuildingCollider");
        }

        // This object's own SphereCollider sits on the PropSpacer layer at the same position, so
        // it can appear among the hits.
        Collider[] hits = Physics.OverlapSphere(transform.position, radius, layerMask);
        overlaps = new string[hits.Length];
        for (int i = 0; i < hits.Length; i++) {
            overlaps[i] = hits[i].gameObject.name;
        }

        return hits;
    }

    public void CreateTempCollider() {
        gameObject.layer = LayerMask.NameToLayer("PropSpacer");
        tempCollider = gameObject.AddComponent<SphereCollider>();
        // The radius is copied once, so later changes to radius do not resize this collider.
        tempCollider.radius = radius;
    }

    void Update() {
        // Spacers exist only before play begins and remove themselves once the game state is
        // Running.
        if (Singleton<Game>.Instance.gameState == Game.GameState.Running) {
            Destroy(gameObject);
        }
    }
}
