/*
 * Object pool keyed by prefab. prefabs and objects are parallel lists, so the pool for prefabs[i]
 * is objects[i], and GetPrefabIndex creates an empty pool the first time a prefab is seen.
 * GetObject reactivates the first inactive instance in a pool or instantiates and records a new
 * one. Recycle deactivates an object at once or queues it with a delay that Update checks each
 * frame. The instance property finds or creates the single manager on first use.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoolManager : MonoBehaviour
{
    /// <summary>
    /// When false, GetObject instantiates without tracking and Update skips the deactivation queue.
    /// </summary>
    public bool poolingEnabled = true;

	[HideInInspector]
	public List<GameObject> prefabs = new List<GameObject>();
    [HideInInspector]
    public List<List<GameObject>> objects = new List<List<GameObject>>();
    /// <summary>
    /// Pending delayed recycles, each with its delay, the Time.time when it was queued and the
    /// object.
    /// </summary>
    List<InvokeTimer> deactivationQueue = new List<InvokeTimer>();

    class InvokeTimer
    {
        public float delay;
        public float time;
        public GameObject obj;
    }

    private static PoolManager instance_;

	public static PoolManager instance
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed manager as missing, so it is
            // looked up again or recreated on a new "Pool" object.
            if(null == instance_)
            {
                instance_ = GameObject.FindObjectOfType<PoolManager>();
                if(null == instance_)
                {
                    GameObject obj = new GameObject("Pool");
                    instance_ = obj.AddComponent<PoolManager>();
                }
            }
            return instance_;
        }
    }

	/// <summary>
	/// Drops the first matching reference found in any pool and stops; the object itself is not
	/// destroyed.
	/// </summary>
	public void Remove(GameObject obj)
	{
		for(int i = 0; i < objects.Count; i ++)
		{
			for(int j = 0; j < objects[i].Count; j ++)
			{
				if(objects[i][j] == obj)
				{
					objects[i].RemoveAt(j);
					return;
				}
			}
		}
	}

	public void Add(GameObject prefab, GameObject obj)
	{
		// Registers the prefab if it is new; the object is then added unless it is already in that
		// pool.
		int index = GetPrefabIndex(prefab);
		for(int i = 0; i < objects[index].Count; i ++)
		{
			if(objects[index][i] == obj)
				return;
		}
		objects[index].Add(obj);
	}

	/// <summary>
	/// Linear search by reference, so the first prefab seen gets index 0; with add false, an
	/// unknown prefab returns -1 instead of getting a new pool.
	/// </summary>
	public int GetPrefabIndex(GameObject prefab, bool add = true)
	{
		for(int i = 0; i < prefabs.Count; i ++)
		{
			if(prefabs[i] == prefab)
				return i;
		}
		if (!add)
			return -1;

		prefabs.Add(prefab);
		objects.Add(new List<GameObject>());
		return prefabs.Count - 1;
	}

    public List<GameObject> GetPool(GameObject prefab)
    {
        int index = GetPrefabIndex(prefab);
        return objects[index];
    }
    
    public int GetPoolSize(GameObject prefab)
    {
        int index = GetPrefabIndex(prefab);
        return objects[index].Count;
    }

    public GameObject GetObject(GameObject prefab)
    {
        if(!poolingEnabled)
        {
            return GameObject.Instantiate(prefab);
        }

        int index = GetPrefabIndex(prefab);

        GameObject obj = null;

        // An instance counts as free only when it is inactive itself (activeSelf), whatever its
        // parents' state.
        for (int i = 0; i < objects[index].Count; i ++)
		{
			if(!objects[index][i].activeSelf)
			{
				obj = objects[index][i];
				break;
			}
		}

        if(null != obj)
        {
            obj.SetActive(true);
        }
        else
        {
            obj = CreateObject(index);
            objects[index].Add(obj);
        }

        return obj;
    }

    /// <summary>
    /// Same reuse rule by index; the index must already exist and poolingEnabled is not checked.
    /// </summary>
    public GameObject GetObject(int index)
    {
        GameObject obj = null;

        for (int i = 0; i < objects[index].Count; i++)
        {
            if (!objects[index][i].activeSelf)
            {
                obj = objects[index][i];
                break;
            }
        }

        if (null != obj)
        {
            obj.SetActive(true);
        }
        else
        {
            obj = CreateObject(index);
            objects[index].Add(obj);
        }

        return obj;
    }

    /// <summary>
    /// Creates an inactive instance for prepooling, so it is available to the next GetObject.
    /// </summary>
    public GameObject PoolNewObject(int index)
    {
        GameObject obj = CreateObject(index);

        obj.SetActive(false);
        objects[index].Add(obj);

        return obj;
    }

    GameObject CreateObject(int index)
    {
        return GameObject.Instantiate(prefabs[index]);
    }

    public void Recycle(GameObject obj, float time = 0.0f)
    {
        if(!poolingEnabled)
        {
            Destroy(obj, time);
        }

        // With a delay, the object stays active and is queued; Update deactivates it once the
        // delay has passed.
        if(time > 0.0f)
        {
            deactivationQueue.Add(new InvokeTimer{
                delay = time,
                time  = Time.time,
                obj   = obj
            });

            return;
        }
        else
        {
            // An immediate recycle cancels any pending delayed entry for the same object before
            // deactivating it.
            for (int i = 0; i < deactivationQueue.Count; i ++)
            {
                if(deactivationQueue[i].obj == obj)
                {
                    deactivationQueue.RemoveAt(i);
                    break;
                }
            }
        }

        obj.SetActive(false);
    }

    void Update()
    {
        if(!poolingEnabled)
        {
            return;
        }

        // Entries whose object is already inactive in the hierarchy are dropped; i-- keeps the
        // index right after RemoveAt. E.g. a 2-second delay queued at time 10 is deactivated on
        // the first frame with Time.time of 12 or more.
        for (int i = 0; i < deactivationQueue.Count; i++)
        {
            if(!deactivationQueue[i].obj.activeInHierarchy)
            {
                deactivationQueue.RemoveAt(i);
                i --;
            }
            else if(deactivationQueue[i].delay <= Time.time - deactivationQueue[i].time)
            {
                deactivationQueue[i].obj.SetActive(false);
                deactivationQueue.RemoveAt(i);
                i--;
            }
        }
    }
}
