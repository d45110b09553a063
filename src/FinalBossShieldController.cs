/*
 * Spawns shieldCount copies of shieldPrefab as children spread evenly around the Y axis, then
 * spins this holder each frame. Each copy's MeshCollider child is eased along its local forward
 * axis toward a distance between nearDistance and farDistance, chosen by shieldDistanceState.
 */
using UnityEngine;

public class FinalBossShieldController : MonoBehaviour {

    public int shieldCount = 1;

    public GameObject shieldPrefab;

    GameObject[] shields;

    Transform[] shieldDomes;

    public float rotationSpeed = 25.0f;

    public float nearDistance;

    public float farDistance = 3;

    [HideInInspector]
    public float shieldDistanceState;
        
	void Start () {
        shields = new GameObject[shieldCount];
        shieldDomes = new Transform[shieldCount];

        if (shieldCount > 0)
        {
            for (int i = 0; i < shields.Length; i++)
            {
                shields[i] = Object.Instantiate(shieldPrefab) as GameObject;
                shields[i].transform.parent = transform;
                shields[i].transform.localPosition = Vector3.zero;
                // The copies are spaced evenly: with shieldCount 3 they face 0, 120 and 240
                // degrees.
                shields[i].transform.localRotation = Quaternion.Euler( 0, i * 360f / shieldCount, 0 );

                shieldDomes[i] = shields[i].GetComponentInChildren<MeshCollider>().transform;
            }
        }

        shieldPrefab.SetActive(false);
	}

    void Update()
    {
        transform.Rotate( new Vector3( 0, rotationSpeed * Time.deltaTime, 0 ), Space.World );

        for( int i=0; i<shieldDomes.Length; i++ )
        {
            // The target is nearDistance when shieldDistanceState is 0 and farDistance when it is
            // 1. Lerping by deltaTime × 10 each frame closes a large share of the remaining gap,
            // so the dome glides toward the target instead of snapping.
            shieldDomes[i].localPosition = Vector3.Lerp(shieldDomes[i].localPosition, Vector3.forward * Mathf.Lerp(nearDistance, farDistance, shieldDistanceState), Time.deltaTime * 10);
        }
    }
}
