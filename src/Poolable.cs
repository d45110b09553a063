using UnityEngine;

/*
# Note: Usage
Instead of using Instantiate, use Pool's static functions:
- Prepool(GameObject prefab, int amount = 0) | populates the pool with enough objects to cover at least 'amount'. If amount is omitted, it will use initialPooledAmount.
- Instantiate<T>(GameObject prefab) | takes from or creates the specified prefab and adds it to the pool
- Destroy(GameObject obj, float time = 0.0f) | recycles obj for later use
- New C# 4 syntax for Property Initializers might also be useful when needed: 
  
  var p = Pool.Instantiate<PlayerController>(prefab);
  p.transform.position = Vector3.zero;
  p.transform.rotation = Quaternion.identity;
  p.health = 100.0f; // <- Can be done inline, giving a nicer readability
*/

public class Poolable : MonoBehaviour
{
    /// <summary>
    /// Count Prepool uses when it is called with amount 0.
    /// </summary>
    public int initialPooledAmount = 1;
}


/// <summary>
/// Static front for PoolManager.instance, which creates a manager on first use if none is in the
/// scene.
/// </summary>
public class Pool
{
    /// <summary>
    /// Retrieves a GameObject instance from the pool, or creates a new one if there are no inactive objects left
    /// </summary>
    /// <param name="prefab">The prefab to create an instance from</param>
    /// <returns>The spawned object</returns>
    public static GameObject Instantiate(GameObject prefab)
    {
        return PoolManager.instance.GetObject(prefab);
    }

    /// <summary>
    /// Retrieves a GameObject instance from the pool, or creates a new one if there are no inactive objects left
    /// </summary>
    /// <param name="prefab">The prefab to create an instance from</param>
    /// <returns>The spawned object</returns>
    public static T Instantiate<T>(T prefab) where T : MonoBehaviour
    {
        // Returns null if the pooled instance has no T.
        return (T)(PoolManager.instance.GetObject(prefab.gameObject).GetComponent<T>());
    }

    /// <summary>
    /// Retrieves a GameObject instance from the pool, or creates a new one if there are no inactive objects left
    /// </summary>
    /// <param name="prefab">The prefab to create an instance from</param>
    /// <returns>The spawned object</returns>
    public static T Instantiate<T>(GameObject prefab) where T : MonoBehaviour
    {
        return PoolManager.instance.GetObject(prefab).GetComponent<T>();
    }

    /// <summary>
    /// Destroy the specified gameobject or recycles it for later use
    /// </summary>
    /// <param name="obj">Object to be recycled</param>
    /// <param name="time">Time in seconds until the object is recycled</param>
    public static void Destroy(GameObject obj, float time = 0.0f)
    {
        // With time 0 the object is deactivated immediately. Otherwise PoolManager.Update
        // deactivates it once time seconds have passed.
        PoolManager.instance.Recycle(obj, time);
    }

    /// <summary>Prepools a certain amount of a prefab</summary>
    /// <param name="prefab">Prefab that pool should contain</param>
    /// <param name="amount">Amount that should be pooled, overrides poolable settings (if not equal)</param>
    public static void Prepool(GameObject prefab, int amount = 0)
    {
        // Does nothing when pooling is off or prefab is null.
        if (!PoolManager.instance.poolingEnabled || null == prefab)
        {
            return;
        }

        // Registers the prefab if it is new, so the index below is always valid.
        var index = PoolManager.instance.GetPrefabIndex(prefab);

        // amount 0 means use Poolable.initialPooledAmount, or 1 without a Poolable. A negative
        // amount pools nothing.
        if (amount == 0)
        {
            Poolable p = prefab.GetComponent<Poolable>();
            if (null != p)
            {
                amount = p.initialPooledAmount;
            }
            else
            {
                amount = 1; // Default behaviour is to pool 1 object
            }
        }

        for (int i = 0; i < amount; i++)
        {
            // Spares are made inactive and parented to the manager. worldPositionStays false keeps
            // the prefab's local transform values.
            PoolManager.instance.PoolNewObject(index).transform.SetParent(PoolManager.instance.transform, false);
        }
    }
}
