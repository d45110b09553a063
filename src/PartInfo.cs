/*
 * Per-part stats record extending ItemInfo with slot type, model and stat modifiers filled from
 * the equipment sheet.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class PartInfo : ItemInfo {
	public string description;
	public Part.Type type;
	public GameObject model;
	public float speed;
	public float health;
	public float toughness;
	public float acceleration;
	public float reloadSpeedModifier;
	public float magazineSizeModifier;
	public float energy;
	public float energyRechargeRate;

	public List<AbilityItem> abilities = new List<AbilityItem>();

	/// <summary>
	/// Case-insensitive; any other string, including an arm slot, falls back to Head.
	/// </summary>
	public static Part.Type ParseType(string str) {
		switch (str.ToLower()) {
			case "torso": return Part.Type.Torso;
			case "legs": return Part.Type.Legs;
			case "head": return Part.Type.Head;
		}
		return Part.Type.Head;
	}
}
