using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The campaign state of one location (locale) in a save: the seed its map is built from, the
/// levels of that map, which level was completed and selected last, and its deathsquads.
/// </summary>
public class SaveLocationData
{
    public int seed;
    public List<SaveLevel> levels = new List<SaveLevel>();
    /// <summary>
    /// -1 until a map has been generated for the location; the map then selects its start level.
    /// </summary>
    public int selectedLevel = -1;
    /// <summary>
    /// -1 while no level has been completed, so the start level is the only one open.
    /// </summary>
    public int lastCompletedLevel = -1;
    public int levelsCompleted;
    /// <summary>
    /// Set when a level is completed; the level menu then moves and spawns the deathsquads once.
    /// </summary>
    public bool enemyTurn;
    public bool completed;
    /// <summary>
    /// Best progress reached in this location, 0 to 1.
    /// </summary>
    public float progress;
    public List<SaveDeathsquad> deathsquads = new List<SaveDeathsquad>();

    public bool isStarted
    {
        get { return levelsCompleted > 0; }
    }

    /// <summary>
    /// The objectives of the given type over all levels that match the predicate.
    /// </summary>
    public List<LevelObjective> GetObjectives(LevelObjectiveType type, Func<LevelObjective, bool> predicate)
    {
        List<LevelObjective> result = new List<LevelObjective>();
        foreach (SaveLevel level in levels)
        {
            foreach (LevelObjective objective in level.objectives)
            {
                if (objective.type == type && predicate(objective))
                    result.Add(objective);
            }
        }
        return result;
    }

    public BDM GetTag()
    {
        BDM tag = BDM.Object();
        tag.Set("seed", seed);
        tag.Set("selectedLevel", selectedLevel);
        tag.Set("lastCompletedLevel", lastCompletedLevel);
        tag.Set("levelsCompleted", levelsCompleted);
        tag.Set("enemyTurn", enemyTurn);
        tag.Set("completed", completed);
        tag.Set("progress", progress);

        BDM levelsTag = BDM.Array(BDM.Type.Object);
        foreach (SaveLevel level in levels)
            levelsTag.Add(level.GetTag());
        tag.Set("levels", levelsTag);

        BDM squadsTag = BDM.Array(BDM.Type.Object);
        foreach (SaveDeathsquad squad in deathsquads)
            squadsTag.Add(squad.GetTag());
        tag.Set("deathsquads", squadsTag);
        return tag;
    }

    public void Load(BDM tag)
    {
        seed = tag.GetIntValue("seed");
        selectedLevel = tag.GetIntValue("selectedLevel", -1);
        lastCompletedLevel = tag.GetIntValue("lastCompletedLevel", -1);
        levelsCompleted = tag.GetIntValue("levelsCompleted");
        enemyTurn = tag.GetBoolValue("enemyTurn");
        completed = tag.GetBoolValue("completed");
        progress = tag.GetFloatValue("progress");

        levels.Clear();
        if (tag.Contains("levels"))
        {
            BDM levelsTag = tag["levels"];
            for (int i = 0; i < levelsTag.length; i++)
            {
                SaveLevel level = new SaveLevel();
                level.Load(levelsTag[i]);
                levels.Add(level);
            }
        }

        deathsquads.Clear();
        if (tag.Contains("deathsquads"))
        {
            BDM squadsTag = tag["deathsquads"];
            for (int i = 0; i < squadsTag.length; i++)
            {
                SaveDeathsquad squad = new SaveDeathsquad();
                squad.Load(squadsTag[i]);
                deathsquads.Add(squad);
            }
        }
    }
}
