/*
 * Serializable record pairing an ability id with a tier and button.
 */
using System;
using UnityEngine;

[Serializable]
public class AbilityItem
{
	public string id;

	public int tier;

	public Ability.Button button;
}
