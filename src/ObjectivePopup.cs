/*
 * Shows the current objective in a panel that slides between hiddenPosition and visiblePosition,
 * and fills a fixed set of task list rows. OnObjectiveUpdate only stores the objective. Update
 * starts a new popup once the panel is back at the hidden position with no time left; it then
 * plays the objective's sound and sets how long the panel stays out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ObjectivePopup : MonoBehaviour
{
	private static ObjectivePopup instance_;

	public Vector3 visiblePosition = new Vector3(0f, 0f, 0f);

	public Vector3 hiddenPosition = new Vector3(0f, 250f, 0f);

	public Text objectiveText;

	public Text titleText;

	public float popupSpeed = 40f;

	public float visibleTime;

	private Queue<Objective> msgQueue = new Queue<Objective>();

	public Objective currentObjective;

	private Objective lastActiveObjective;

	private float popupDelayTime;

	public GameObject[] tasklistItems;

	/// <summary>
	/// Found with FindObjectOfType on first access and cached until that object is destroyed.
	/// </summary>
	public static ObjectivePopup instance
	{
		get
		{
			if (null == instance_)
			{
				instance_ = Object.FindObjectOfType<ObjectivePopup>();
			}
			return instance_;
		}
	}

	private void Start()
	{
		base.transform.localPosition = hiddenPosition;
	}

	private void Update()
	{
		// sqrMagnitude under 5 means within about 2.24 units, so a new objective waits until the
		// previous popup has slid away.
		if (visibleTime <= 0f && (base.transform.localPosition - hiddenPosition).sqrMagnitude < 5f && currentObjective != lastActiveObjective)
		{
			lastActiveObjective = currentObjective;
			if (currentObjective.data.sound.hasClip)
			{
				currentObjective.data.sound.Play();
			}
			// A popupTime of zero or less falls back to the ObjectiveManager default.
			visibleTime = ((!(currentObjective.data.popupTime <= 0f)) ? currentObjective.data.popupTime : ObjectiveManager.Instance.objectivePopupTime);
		}
		if ((bool)currentObjective)
		{
			titleText.text = currentObjective.data.caption;
			objectiveText.text = currentObjective.description;
			if (!currentObjective.data.noPopup)
			{
				// Sticky objectives hold the panel out with visibleTime 1 until their status is
				// Success; others count down, and noPopup keeps the panel hidden.
				if (!currentObjective.data.sticky)
				{
					visibleTime = Mathf.Max(0f, visibleTime - Time.deltaTime);
				}
				else if (currentObjective.status == Objective.ObjectiveStatus.Success)
				{
					visibleTime = 0f;
				}
				else
				{
					visibleTime = 1f;
				}
			}
			else
			{
				visibleTime = 0f;
			}
		}
		else
		{
			visibleTime = 0f;
		}
		if (popupDelayTime <= 0f)
		{
			// Vector3.Lerp clamps t, so with popupSpeed 40 at 60 fps t is about 1.33 and the panel
			// jumps straight to its target.
			base.transform.localPosition = Vector3.Lerp(base.transform.localPosition, (visibleTime > 0f) ? visiblePosition : hiddenPosition, Time.deltaTime * popupSpeed * 2f);
		}
		else
		{
			popupDelayTime -= Time.deltaTime;
		}
	}

	public void OnObjectiveUpdate(Objective o, float timeToShow = 10f, string title = "Objective updated")
	{
		currentObjective = o;
	}

	public void UpdateTasklist(string[] taskList)
	{
		for (int i = 0; i < tasklistItems.Length; i++)
		{
			tasklistItems[i].GetComponentInChildren<Text>().text = "";
			tasklistItems[i].SetActive(value: false);
		}
		for (int j = 0; j < taskList.Length; j++)
		{
			// Tasks beyond the row count are dropped, so five tasks with three rows show three;
			// unused rows stay cleared and hidden.
			if (j <= tasklistItems.Length - 1)
			{
				tasklistItems[j].GetComponentInChildren<Text>().text = taskList[j];
				tasklistItems[j].SetActive(value: true);
			}
		}
	}
}
