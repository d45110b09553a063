using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On-screen prompt with a button glyph: the pickup prompt (GameHUD.GetButtonPrompt), the
/// revive help prompt and the self-destruct prompt, whose image fills while both triggers are
/// held.
/// </summary>
public class ButtonPrompt : MonoBehaviour
{
	/// <summary>
	/// The button glyph; also the fill gauge of hold prompts.
	/// </summary>
	public Image image;

	public Image fireLeftIcon;

	public Image fireRightIcon;

	/// <summary>
	/// The action line ("HOLD").
	/// </summary>
	public Text text;

	/// <summary>
	/// What the action does ("TO PICK-UP\n" and the item).
	/// </summary>
	public Text itemText;

	public void SetText(string text_, string itemText_)
	{
		text.text = text_;
		itemText.text = itemText_;
	}
}
