/*
 * Per-player in-game HUD view that places itself in one screen quadrant and shows the energy fill,
 * the melee cooldown, ability icons with button glyphs, the player color and the level. SetToIndex
 * hides the ability template, and SetPlayer then reuses that template as the first icon, so
 * calling SetToIndex after SetPlayer would hide that icon. OnUpdate polls the player each frame
 * and fades the no-energy flash that FlashEnergyBar starts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerHUD : MenuView {
	[Header("Energy")]
	public RectTransform energyImageTransform;
	public Image energyFillImage;
	public Image energyBorderImage;
	public Image noEnergyFlashTarget;
	Color originalFlashColor;
    public Color flashColor = Color.white;
	float flashTimer;
	public float flashTime = 1f;
	public SoundEffect noEnergySound;

	[Header("PlayerLevel")]
	public RectTransform playerLevelTextPosition;
	public Text playerLevelText;

	[Header("Cooldown")]
    public Image meleeCooldownImage;
    public Image playerColorTarget;

	[Header("Mirror")]
	public RectTransform mirrorTransform;

	[Header("Ability")]
	public AbilityItemHUD abilityTemplate;
	List<AbilityItemHUD> abilities = new List<AbilityItemHUD>();
	public AbilityResource[] resources;
	public RectTransform[] abilitySlots;

	PlayerController player;

	/// <summary>
	/// Indices 0 and 2 are the left-hand quadrants by the anchors SetToIndex sets; index 0 keeps
	/// the view's default anchors.
	/// </summary>
	public bool isLeft
		{ get { return slot.index == 0 || slot.index == 2; } }

	#region View Functions
	protected override void OnInitialize() {
	}
	
	protected override void OnUpdate() {
		if (player != null) {
			if (null != energyFillImage) {
				energyFillImage.fillAmount = player.activeAbilities.energyState;
			}

			if (meleeCooldownImage) {
				meleeCooldownImage.fillAmount = player.melee.hitCooldownState;
			}
		}

		if (flashTimer > 0f) {
			// Counts down in unscaled time, and the lerp weight falls from 1 to 0: with a
			// flashTime of 1 and 0.25 s gone, the color is 0.75 of the way to flashColor.
			flashTimer = Mathf.Clamp(flashTimer - Time.unscaledDeltaTime, 0f, flashTime);
			noEnergyFlashTarget.color = Color.Lerp(originalFlashColor, flashColor, flashTimer / flashTime);
		}
	}
	#endregion

	public void SetToIndex(int index) {
		// Index 0 has no case and keeps the prefab layout. The mirror scales multiply the current
		// scale, so calling again with the same index flips it back.
		switch (index) {
			case 1:
				rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
				rectTransform.anchorMax = new Vector2(1, 1);
				mirrorTransform.localScale = new Vector3(mirrorTransform.localScale.x * -1f, mirrorTransform.localScale.y, 1);
				energyImageTransform.localRotation = Quaternion.Euler(0f, 0f, 90f);
				// The fill direction is reversed for the right-hand quadrants 1 and 3.
				energyFillImage.fillClockwise = false;
				break;

			case 2:
				rectTransform.anchorMin = new Vector2(0, 0);
				rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
				mirrorTransform.localScale = new Vector3(mirrorTransform.localScale.x * 1f, mirrorTransform.localScale.y * -1f, 1);
				energyImageTransform.localRotation = Quaternion.Euler(0f, 0f, -90f);
				break;

			case 3:
				rectTransform.anchorMin = new Vector2(0.5f, 0f);
				rectTransform.anchorMax = new Vector2(1f, 0.5f);
				mirrorTransform.localScale = new Vector3(mirrorTransform.localScale.x * -1f, mirrorTransform.localScale.y * -1f, 1);
				energyImageTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);
				energyFillImage.fillClockwise = false;
				break;
		}

		Menu.SetElementToIndex(energyImageTransform, index);
		Menu.SetElementToIndex(mirrorTransform, index);
		
		for (var i = 0; i < abilitySlots.Length; i++) {
			Menu.SetElementToIndex(abilitySlots[i], index);
		}

		abilityTemplate.gameObject.SetActive(false);
	}

	public void SetPlayer(PlayerController player) {
		this.player = player;

		var template = abilityTemplate.GetComponent<RectTransform>();
		
		for (var i = 0; i < 3; i++) {
			// On the right side the order of the buttons is reversed, so icon slot 0 gets button
			// number 2 and slot 2 gets button number 0.
			var buttonNumber = isLeft ? i : 2 - i;
			Ability.Button button = (Ability.Button) buttonNumber ;
			var slotIndex = i;
			var ability = player.activeAbilities.GetAbility(button);
			if (ability != null) {
				AbilityItemHUD abilityHUD = null;
				// Instantiate as needed
				if (abilities.Count == 0) {
					abilityHUD = abilityTemplate;
				} else {
					abilityHUD = GameObject.Instantiate(abilityTemplate);
					abilityHUD.transform.SetParent(abilityTemplate.transform.parent, false);
					abilityHUD.GetComponent<RectTransform>().anchoredPosition = abilitySlots[slotIndex].anchoredPosition;
				}
				abilityHUD.gameObject.SetActive(true);
				abilities.Add(abilityHUD);

				abilityHUD.ability = ability;
				// resources is indexed by button number, so it needs an entry for each of button
				// numbers 0 to 2.
				abilityHUD.SetColors(resources[buttonNumber]);
			}
		}

		for (var i = 0; i < abilities.Count; i++) {
			var hud = abilities[i];
			
			var buttonIndex = 0;
			// Each ability button maps to a fixed glyph index passed to GlyphDatabase; any other
			// button value leaves 0.
			switch (hud.ability.button) {
				case Ability.Button.One: buttonIndex = 13; break;
				case Ability.Button.Two: buttonIndex = 14; break;
				case Ability.Button.Three: buttonIndex = 15; break;
			}

			hud.buttonImage.sprite = GlyphDatabase.Instance.GetImage(player.input.input, buttonIndex, Rewired.Pole.Positive);
			// Reparented to this view's parent while keeping its world position, so the glyph is
			// no longer a child of its icon.
			hud.buttonImage.transform.SetParent(this.transform.parent, true);
		}
		
		var color = player.info.color.mainColor;

		// Only RGB is taken from the player color, and each image keeps its own alpha.
		energyFillImage.color = new Color(color.r, color.g, color.b, energyFillImage.color.a);
		noEnergyFlashTarget.color = new Color(color.r, color.g, color.b, noEnergyFlashTarget.color.a);
		// Stored after tinting, so the flash fades back to the player-colored value rather than
		// the prefab color.
		originalFlashColor = noEnergyFlashTarget.color;
		// Moving to last sibling draws the mirror group over the ability icons added above.
		mirrorTransform.SetAsLastSibling();

		if (playerColorTarget) {
			playerColorTarget.color = color;
		}
		if (playerLevelText) {
			playerLevelText.text = player.info.level.ToString();
			if(playerLevelTextPosition)	{
				playerLevelText.rectTransform.position = playerLevelTextPosition.position;
			}
			playerLevelText.rectTransform.SetAsLastSibling();
		}
	}
	
	public void FlashEnergyBar() {
		// Restarts the fade at full flash color, even if a flash is already running.
		flashTimer = flashTime;
        if(noEnergySound != null && noEnergySound.hasClip) {
			AudioCore.Play(noEnergySound);
        }
	}

	[System.Serializable]
	public class AbilityResource {
		public Color iconColor = Color.white;
		public Color backgroundColor = Color.white;
		public Color borderColor = Color.white;
		public Color buttonColor = Color.white;
	}
}
