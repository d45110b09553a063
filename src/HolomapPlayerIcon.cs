/*
 * Gives the player at index their parts and a private copy of sourceMaterial tinted with their
 * holomap colour. The copy is created and coloured only on the first call.
 */
using UnityEngine;

public class HolomapPlayerIcon : MonoBehaviour
{
	public Material sourceMaterial;

	public PlayerModel model;

	public int index;

	private Material material;

	public void UpdateModel()
	{
		model.SetAllParts(Singleton<PlayersManager>.Instance.playerSlots[index].info.parts);
		if (null == material)
		{
			material = new Material(sourceMaterial);
			material.SetColor("_Color", Singleton<Core>.Instance.playerColors[index].holomap);
		}
		model.OverrideMaterial(material);
	}
}
