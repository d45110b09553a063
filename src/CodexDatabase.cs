using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The codex entries, listed in this order by the codex page.
/// </summary>
public class CodexDatabase : ScriptableObject
{
	public List<CodexInfo> items = new List<CodexInfo>();
}
