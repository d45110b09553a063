using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the objective data of the level scene and feeds live objectives to the ObjectivePopup:
/// pushed objectives wait their turn, one after another; an intercepting objective is shown at once.
/// While paused (the ending cinematic) the popup is hidden and nothing new is shown.
/// </summary>
public class ObjectiveManager : Singleton<ObjectiveManager>
{
	public List<Objective.ObjectiveData> objectives = new List<Objective.ObjectiveData>();

	/// <summary>
	/// How long a popup stays when its objective has no popupTime of its own.
	/// </summary>
	public float objectivePopupTime = 5f;

	private Queue<Objective> queue = new Queue<Objective>();

	private Objective shown;

	private bool shownTaken;

	private bool paused;

	public Objective.ObjectiveData GetData(string id)
	{
		for (int i = 0; i < objectives.Count; i++)
		{
			if (objectives[i].id == id)
			{
				return objectives[i];
			}
		}
		Debug.LogError("ObjectiveManager: no objective with id " + id);
		return null;
	}

	public void Push(Objective objective)
	{
		if (!objective.data.noPopup)
		{
			queue.Enqueue(objective);
		}
	}

	public void Intercept(Objective objective)
	{
		if (paused || objective.data.noPopup || ObjectivePopup.instance == null)
		{
			Push(objective);
			return;
		}
		Show(objective);
	}

	public void Pause()
	{
		paused = true;
		if (ObjectivePopup.instance != null)
		{
			ObjectivePopup.instance.gameObject.SetActive(false);
		}
	}

	public void Unpause()
	{
		paused = false;
		if (ObjectivePopup.instance != null)
		{
			ObjectivePopup.instance.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// At the end of a level: the waiting objectives are dropped. The popup keeps what it shows.
	/// </summary>
	public void Cleanup()
	{
		queue.Clear();
		shown = null;
	}

	private void Show(Objective objective)
	{
		shown = objective;
		shownTaken = false;
		ObjectivePopup.instance.OnObjectiveUpdate(objective);
	}

	private void Update()
	{
		if (paused || ObjectivePopup.instance == null)
		{
			return;
		}
		// The popup takes a new objective only once its panel is hidden again; it is taken when its
		// visible time starts, and done when that time has run out.
		if (shown != null && !shownTaken)
		{
			if (ObjectivePopup.instance.visibleTime > 0f)
			{
				shownTaken = true;
			}
			return;
		}
		if (ObjectivePopup.instance.visibleTime <= 0f && queue.Count > 0)
		{
			Show(queue.Dequeue());
		}
	}
}
