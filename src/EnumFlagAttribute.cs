/*
 * Property attribute with an optional enumName that stays null without arguments.
 */
using UnityEngine;

public class EnumFlagAttribute : PropertyAttribute {
	public EnumFlagAttribute() {
	}
	public EnumFlagAttribute(string name) {
		enumName = name;
	}
	
	public string enumName;
}
