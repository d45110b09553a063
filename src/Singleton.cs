/*
 * A generic base that gives a MonoBehaviour type one scene instance, found on first use and
 * cached. An error is logged when the scene holds none.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T instance;

    /// <summary>
    /// Access singleton instance through this property.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                // Searches the scene only while the cache is empty, so later reads cost nothing
                // until the cached object is gone.
                instance = (T)FindObjectOfType(typeof(T));
                if (instance == null)
				{
					if(!EditorLoad())
						Debug.LogError("An instance of " + typeof(T) + " is needed in the scene, but there is none.");
				}
			}

            return instance;
        }
    }
	/// <summary>
	/// Checks only the cached field, so it is false until Instance has found an object or a
	/// subclass sets instance.
	/// </summary>
	public static bool Exists { get { return null != instance; } }

	protected static bool EditorLoad()
	{
		return false;
	}
}
