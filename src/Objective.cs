using System;
using UnityEngine;

/// <summary>
/// One live objective of the current level, made from its data entry in the ObjectiveManager. It is
/// a component under the manager, so it dies with the level's scene and static references to it
/// turn false, which is how GateGenerator knows to make a new one for the next level.
/// </summary>
public class Objective : MonoBehaviour
{
	public enum ObjectiveStatus
	{
		InProgress,
		Success,
	}

	[Serializable]
	public struct ObjectiveMessageValuePair
	{
		public string key;
		public string value;
	}

	/// <summary>
	/// The fixed part of an objective, set up per id in the ObjectiveManager. The description may
	/// hold keys such as "%" that UpdateDescription fills in.
	/// </summary>
	[Serializable]
	public class ObjectiveData
	{
		public string id;
		public string caption;
		public string description;
		/// <summary>
		/// Zero or less uses the manager's objectivePopupTime.
		/// </summary>
		public float popupTime;
		public bool noPopup;
		/// <summary>
		/// Stays shown until the objective succeeds.
		/// </summary>
		public bool sticky;
		public SoundEffect sound;
	}

	public ObjectiveData data;

	public string description;

	public ObjectiveStatus status;

	public static Objective Generate(string id)
	{
		ObjectiveManager manager = ObjectiveManager.Instance;
		Objective objective = new GameObject("Objective " + id).AddComponent<Objective>();
		objective.transform.SetParent(manager.transform, false);
		objective.data = manager.GetData(id);
		objective.description = objective.data.description;
		return objective;
	}

	/// <summary>
	/// Rebuilds the description from the data's text each time, so the keys can be filled again
	/// with new values (the deathsquad timer does so every frame).
	/// </summary>
	public void UpdateDescription(params ObjectiveMessageValuePair[] values)
	{
		string text = data.description;
		for (int i = 0; i < values.Length; i++)
		{
			text = text.Replace(values[i].key, values[i].value);
		}
		description = text;
	}
}
