using UnityEngine;

/// <summary>
/// A side objective of one map level: a fuel station to hack, or a depot holding item.
/// </summary>
public class LevelObjective
{
    public LevelObjectiveType type;
    /// <summary>
    /// Id of the item a depot holds; unused by fuel objectives.
    /// </summary>
    public string item;
    public bool completed;

    public BDM GetTag()
    {
        BDM tag = BDM.Object();
        tag.Set("type", (int)type);
        if (item != null)
            tag.Set("item", item);
        tag.Set("completed", completed);
        return tag;
    }

    public void Load(BDM tag)
    {
        type = (LevelObjectiveType)tag.GetIntValue("type");
        item = tag.GetStringValue("item");
        completed = tag.GetBoolValue("completed");
    }
}
