/*
 * Marks a circular spawn zone: CreateSpacer adds a sphere collider of the same radius on the
 * PropSpacer layer, Update removes it once the game is running, and GetSpawnPosition returns a
 * random point within radius.
 */
using UnityEngine;

public class PlayerSpawnArea : MonoBehaviour
{
    public float radius = 5f;

    GameObject spacer;

    void Start()
    {
        
    }

    public void CreateSpacer()
    {
        spacer = new GameObject("Spacer");
        spacer.gameObject.layer = LayerMask.NameToLayer("PropSpacer");
        spacer.transform.parent = transform;
        spacer.transform.localPosition = Vector3.zero;
        SphereCollider c = spacer.AddComponent<SphereCollider>();
        c.radius = radius;
    }


    void Update()
    {
        if(Game.Instance.gameState == Game.GameState.Running && spacer)
        {
            Destroy(spacer);
        }
    }

    public Vector3 GetSpawnPosition()
    {
        // y is zeroed in local space before TransformPoint, so the disc follows the object's
        // rotation and scale.
        Vector3 v = Random.insideUnitSphere * radius;
        v.y = 0;
        return transform.TransformPoint(v);
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
