/*
 * Types loreText into textField one character at a time: 1–3 ms per character, and 0.3 s after
 * each full stop. The panel is destroyed when Space is held or any player presses Interact, which
 * also ends the typing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LorePanel : MonoBehaviour
{
	public Text textField;
	public string loreText;

	private void Start()
	{
		StartCoroutine(FillTextField());
	}

	private void Update()
	{
		if (Input.GetKey(KeyCode.Space)) {
			Object.Destroy(base.gameObject);
		}
		foreach (PlayerController player in Singleton<Game>.Instance.players) {
			if (player.info.input.GetButtonDown(RewiredActions.Interact)) {
				Object.Destroy(base.gameObject);
			}
		}
	}

	/// <summary>
	/// The waits use scaled time, so typing halts while the time scale is 0.
	/// </summary>
	private IEnumerator FillTextField()
	{
		for (int i = 0; i < loreText.Length; i++) {
			textField.text += loreText[i];
			float delay = Random.Range(0.001f, 0.003f);
			if (loreText[i] == '.') {
				delay = 0.3f;
			}
			yield return new WaitForSeconds(delay);
		}
		yield return null;
	}
}
