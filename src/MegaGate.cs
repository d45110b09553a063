/*
 * Scales a gate dome and its colliders by radius, points every GateGenerator beam in the scene at
 * that dome, and, once city generation has succeeded, maximises threat permanently and removes
 * itself when no generator has health left.
 */
using UnityEngine;

public class MegaGate : MonoBehaviour
{
    public float radius;

    public Transform dome;
    public Transform colliderRoot;

    GateGenerator[] generators;

    void Start()
    {
        dome.localScale = Vector3.one * radius;
        colliderRoot.localScale = Vector3.one * radius;

        // Generators are collected once here, so ones created later are not watched, and an empty
        // list counts as none alive.
        generators = FindObjectsOfType<GateGenerator>();

        for(int i = 0; i < generators.Length; i++)
        {

            if (generators[i].beam)
            {
                generators[i].beam.dome = dome;
                generators[i].beam.radius = radius * 0.5f;
                generators[i].beam.rangeMultiplier = 1f;
            }
        }

    }


    void Update()
    {
        if(false == MapGenerator.CityGenerator.success)
        {
            return;
        }

        bool anyAlive = false;

        for(int i = 0; i < generators.Length; i++)
        {
            if(generators[i].health > 0)
            {
                anyAlive = true;
                break;
            }
        }

        if(false == anyAlive)
        {
            MasterAI.Instance.MaximizeThreatPermanently();
            Destroy(this.gameObject);
        }
    }
}
