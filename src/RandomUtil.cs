/*
 * Saves Unity's global random state, lets callers reseed, and restores the saved state on
 * RevertState. Only the first save before a revert is kept, so several reseeds in a row still
 * revert to the state from before the first one.
 */
using UnityEngine;

public static class RandomUtil
{
	private static bool stateSaved;
	private static Random.State savedState;
	
	public static void SaveState()
	{
		if (stateSaved)
			return;

		savedState = Random.state;
		stateSaved = true;
	}

	public static int InitState()
	{
		// Seeds from the truncated tick count and returns the seed so it can be reused.
		return InitState((int)System.DateTime.Now.Ticks);
	}

	public static int InitState(int seed)
    {
        if (!stateSaved)
		{
			savedState = Random.state;
			stateSaved = true;
		}

		Random.InitState(seed);

		return seed;
	}

	public static void RevertState()
	{
		if (!stateSaved)
			return;

		Random.state = savedState;
		stateSaved = false;
	}
}
