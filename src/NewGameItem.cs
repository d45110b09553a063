/*
 * Holds scene references for a new-game entry's texts, buttons, difficulty list and flash color.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewGameItem : MonoBehaviour
{
	public Text saveLimitText;
	public UIButton continueButton;
	public UIButton friendlyFireToggle;
	public UIButton difficultyButtonTemplate;
	public ListLayout difficultyList;
	public Color flashColor = Color.red;
}
