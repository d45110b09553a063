using System.Collections.Generic;
using UnityEngine;
using MapGenerator;

public class Session
{
    private SaveData save_;
    public RENDAREN.Level currentLevel;
    public static void Start()
    {
        current = new Session();
    }
    public static Session current
    {
        get; private set;
    }
    /// <summary>
    /// The save file for the current session. This might be null.
    /// </summary>
    public SaveData save
    {
        get { return save_; }
        // A new save means the meta map has to be generated again for it.
        set
        {
            save_ = value;
            metamapGenerated = false;
        }
    }
    //Has any map been generated
    public bool metamapGenerated;
    /// <summary>
    /// Is the current session playing from a save
    /// </summary>
    public bool savedGame
    {
        // True only when a save exists and it belongs to a profile that can save. A session
        // started with no save reports false.
        get
        {
            return save != null && save.profile != null && save.profile.canSave;
        }
    }
    public int difficultyLevel
    {
        get
        {
            // With no save (a versus match from the main menu) the neutral Normal difficulty, the
            // new game's default.
            return save != null ? save.difficultyLevel : 1;
        }
    }

    /// <summary>
    /// Save the current state of the session. This function will do nothing for a session that is not playing from a save.
    /// </summary>
    public void Save()
    {
        if (!savedGame || !PlayersManager.canSave)
            return;
        SavesManager.SaveGame(save);
    }

    /// <summary>
    /// Lists only the parts that consume fuel, taken from the locked parts, or from the unlocked
    /// parts when none are locked. The shuffle runs inside a saved and restored random state so the
    /// global random sequence is left as it was.
    /// </summary>
    public static List<string> GenerateDepotItemArray()
    {
        ItemInfo[] items = PartDatabase.GetArray(Part.Type.None, Part.Filter.Locked);
        if (items.Length == 0)
        {
            items = PartDatabase.GetArray(Part.Type.None, Part.Filter.Unlocked);
        }
        var itemNames = new List<string>();
        for (int i = 0; i < items.Length; ++i)
        {
            if (items[i].fuelConsumption <= 0)
                continue;
            itemNames.Add(items[i].id);
        }

        RandomUtil.SaveState();
        CoreUtil.Shuffle(itemNames);
        RandomUtil.RevertState();
        return itemNames;
    }

    //Get random item from the active list of PartDatabase ItemInfos
    //if ignore is not empty string, we drop the "ignore" part from our "active" list
    public static string GetRandomItem(string ignore = null)
    {
        ItemInfo[] items = PartDatabase.GetArray(Part.Type.None, Part.Filter.Locked);
        if (items.Length == 0)
        {
            items = PartDatabase.GetArray(Part.Type.None, Part.Filter.Unlocked);
        }
        var itemNames = new List<string>();
        for (int i = 0; i < items.Length; ++i)
        {
            if (items[i].id == ignore)
                continue;
            itemNames.Add(items[i].id);
        }
        if (itemNames.Count == 0)
            return "";

        RandomUtil.SaveState();
        string item = itemNames[UnityEngine.Random.Range(0, itemNames.Count)];
        RandomUtil.RevertState();
        return item;
    }
}
