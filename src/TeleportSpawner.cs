using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pooled teleport effect. Objects added to spawnObjects wait inactive while the effect plays for
/// spawnDelay seconds, then are shown (a miniboss starts its intro), and the spawner returns to
/// the pool after lifetime seconds.
/// </summary>
public class TeleportSpawner : MonoBehaviour
{
    public List<AIAgent> spawnObjects = new List<AIAgent>();

    [Tooltip("Seconds the teleport effect plays before the objects appear")]
    public float spawnDelay = 1.0f;

    [Tooltip("Seconds the effect lingers after the objects appeared")]
    public float lifetime = 2.0f;

    void OnEnable()
    {
        StartCoroutine(Spawn());
    }

    IEnumerator Spawn()
    {
        yield return new WaitForSeconds(spawnDelay);

        for (int i = 0; i < spawnObjects.Count; i++)
        {
            spawnObjects[i].gameObject.SetActive(true);

            Miniboss miniboss = spawnObjects[i].GetComponent<Miniboss>();
            if (miniboss)
            {
                miniboss.BadassStart();
            }
        }

        spawnObjects.Clear();
        Pool.Destroy(gameObject, lifetime);
    }
}
