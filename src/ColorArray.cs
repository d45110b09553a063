/*
 * Asset-menu ScriptableObject holding a plain, editable array of colors.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Asset/Array/Color")]
public class ColorArray : ScriptableObject {
	public Color[] items;
}
