/*
 * Draws one ability cell in a tree. It holds the AbilityInfo it shows and a locked flag that the
 * tree view sets, and switches the GraphicState components for sprite, colours and fill level.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityItemView : MonoBehaviour
{
	public Image icon;

	public Image background;

	public Image border;

	public GraphicState spriteState;

	public GraphicState colorState;

	public GraphicState fillState;

	public bool locked;

	public AbilityInfo ability;

	public void SetAbility(AbilityInfo info)
	{
		ability = info;
		icon.sprite = ability.icon;
		// Sprite state 0 is for passive abilities and state 1 for all others.
		spriteState.SetState(info.isPassive ? 0 : 1);
	}

	public void ApplyColors(int state)
	{
		colorState.SetState(state);
	}

	public void SetFill(int state)
	{
		fillState.SetState(state);
	}
}
