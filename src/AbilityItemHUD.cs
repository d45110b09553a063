using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One bound active ability on a player's HUD: its icon, its button glyph and its cooldown, which
/// fills cooldownImage from 1 down to 0 and counts down in cooldownText.
/// </summary>
public class AbilityItemHUD : MonoBehaviour {
	public ActiveAbility ability;

	public Image icon;
	public Image background;
	public Image border;
	public Image buttonImage;
	public Image cooldownImage;
	public Text cooldownText;

	public void SetColors(PlayerHUD.AbilityResource resource) {
		icon.color = resource.iconColor;
		background.color = resource.backgroundColor;
		border.color = resource.borderColor;
		buttonImage.color = resource.buttonColor;
	}

	void Update() {
		if (ability == null)
			return;

		icon.sprite = ability.info.icon;
		cooldownImage.fillAmount = ability.cooldownState;
		cooldownText.text = ability.cooldownDisplayValue;
	}
}
