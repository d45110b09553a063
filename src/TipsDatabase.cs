using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tip texts; RandomTip shows one of them.
/// </summary>
public class TipsDatabase : ScriptableObject
{
	public List<string> tips = new List<string>();
}
