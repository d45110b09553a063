using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One chapter (ring) of a location's map: the levels a map level of that ring is picked from, and
/// the story text shown when the campaign starts in it.
/// </summary>
[System.Serializable]
public class ChapterInfo
{
    public string id;
    public string description;
    public List<LevelInfo> levels = new List<LevelInfo>();
}
