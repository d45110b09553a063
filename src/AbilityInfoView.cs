/*
 * Shows the name, numeral and description of an ability's next tier, and decides which of the
 * upgrade, select and bind buttons and the bind popup are visible. A tier of -1 stands for an
 * ability the player has not learned yet.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityInfoView : MonoBehaviour
{
	public Text titleText;

	public Text descriptionText;

	public GameObject upgradeButton;

	public GameObject selectButton;

	public GameObject bindButton;

	public GameObject bindPopup;

	public void SetAbilityInfo(AbilityInfo info, int tier, bool locked, int abilityPoints)
	{
		// The numeral is one-based and names the next tier: a learned tier 0 asks ClampTier for 1
		// and shows "II". An unlearned ability (-1) asks for 0, which shows "I" unless ClampTier
		// changes it.
		string text = " " + CoreUtil.IntToRoman(info.ClampTier(tier + 1) + 1).ToUpper();
		titleText.text = info.displayName + text;
		descriptionText.text = info.GetParsedDescription(info.ClampTier(tier + 1));
		bindPopup.SetActive(value: false);
		if (locked) {
			upgradeButton.SetActive(value: false);
			bindButton.SetActive(value: false);
			selectButton.SetActive(value: false);
		}
		else if (tier == -1) {
			upgradeButton.SetActive(value: false);
			bindButton.SetActive(value: false);
			selectButton.SetActive(abilityPoints > 0);
		}
		else if (info.IsFull(tier)) {
			upgradeButton.SetActive(value: false);
			bindButton.SetActive(info.type == AbilityType.Active);
			selectButton.SetActive(value: false);
		}
		else {
			upgradeButton.SetActive(abilityPoints > 0);
			bindButton.SetActive(info.type == AbilityType.Active);
			selectButton.SetActive(value: false);
		}
	}

	/// <summary>
	/// While the popup is open, the bind and upgrade buttons are hidden. On close, upgrade comes
	/// back only if points remain and the ability is not full.
	/// </summary>
	public void Bind(bool visible, bool isFull, int abilityPoints)
	{
		bindPopup.SetActive(visible);
		bindButton.SetActive(!visible);
		upgradeButton.SetActive(!visible && abilityPoints > 0 && !isFull);
	}
}
