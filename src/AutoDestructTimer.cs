using UnityEngine;

/// <summary>
/// PVP countdown over a player who has lost both arms (PlayerController shows it then and hides
/// it when an arm is picked up again). When it runs out the player self-destructs.
/// </summary>
public class AutoDestructTimer : MonoBehaviour
{
	public float duration = 10f;

	/// <summary>
	/// Shows the whole seconds left.
	/// </summary>
	public TextMesh text;

	private float timer;

	private PlayerController player_;

	private PlayerController player
	{
		get { return player_ ?? (player_ = GetComponentInParent<PlayerController>()); }
	}

	private void OnEnable()
	{
		timer = duration;
	}

	private void Update()
	{
		timer -= Time.deltaTime;
		if (null != text)
			text.text = Mathf.CeilToInt(Mathf.Max(0f, timer)).ToString();
		if (timer <= 0f)
		{
			gameObject.SetActive(false);
			player.SelfDestructPVP(true);
		}
	}
}
