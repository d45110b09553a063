using System;

/// <summary>
/// One tab of a TabScroll: its title, and the state its GraphicState shows (e.g. 1 for a locked
/// part).
/// </summary>
[Serializable]
public class TabScrollItemData
{
	public string title;
	public int stateIndex;
}
