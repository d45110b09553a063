using UnityEngine;

/// <summary>
/// A deathsquad on the campaign map: the level it stands on and how many enemy turns it has waited
/// since it last moved.
/// </summary>
public class SaveDeathsquad
{
    public int levelIndex;
    public int step;

    public BDM GetTag()
    {
        BDM tag = BDM.Object();
        tag.Set("levelIndex", levelIndex);
        tag.Set("step", step);
        return tag;
    }

    public void Load(BDM tag)
    {
        levelIndex = tag.GetIntValue("levelIndex");
        step = tag.GetIntValue("step");
    }
}
