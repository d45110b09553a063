using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One level of a location's map as stored in the save: its type and side objectives. isNew marks a
/// level the map has not filled in yet.
/// </summary>
public class SaveLevel
{
    public LevelType levelType;
    public bool isNew;
    public List<LevelObjective> objectives = new List<LevelObjective>();

    public bool hasFuelObjective
    {
        get { return CountObjectives(LevelObjectiveType.Fuel) > 0; }
    }

    /// <summary>
    /// The objectives of the given type, in list order.
    /// </summary>
    public List<LevelObjective> GetObjectives(LevelObjectiveType type)
    {
        List<LevelObjective> result = new List<LevelObjective>();
        foreach (LevelObjective objective in objectives)
        {
            if (objective.type == type)
                result.Add(objective);
        }
        return result;
    }

    public int CountObjectives(LevelObjectiveType type)
    {
        int count = 0;
        foreach (LevelObjective objective in objectives)
        {
            if (objective.type == type)
                count++;
        }
        return count;
    }

    /// <summary>
    /// The items of this level's depot objectives that have one.
    /// </summary>
    public List<string> GetDepotItems()
    {
        List<string> items = new List<string>();
        foreach (LevelObjective objective in objectives)
        {
            if (objective.type == LevelObjectiveType.Depot && !string.IsNullOrEmpty(objective.item))
                items.Add(objective.item);
        }
        return items;
    }

    public BDM GetTag()
    {
        BDM tag = BDM.Object();
        tag.Set("levelType", (int)levelType);
        tag.Set("isNew", isNew);
        BDM objectivesTag = BDM.Array(BDM.Type.Object);
        foreach (LevelObjective objective in objectives)
            objectivesTag.Add(objective.GetTag());
        tag.Set("objectives", objectivesTag);
        return tag;
    }

    public void Load(BDM tag)
    {
        levelType = (LevelType)tag.GetIntValue("levelType");
        isNew = tag.GetBoolValue("isNew");
        objectives.Clear();
        if (tag.Contains("objectives"))
        {
            BDM objectivesTag = tag["objectives"];
            for (int i = 0; i < objectivesTag.length; i++)
            {
                LevelObjective objective = new LevelObjective();
                objective.Load(objectivesTag[i]);
                objectives.Add(objective);
            }
        }
    }
}
