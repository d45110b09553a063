using System;
using UnityEngine;

/// <summary>
/// The header of a save file, written as the first tag before the save data, so the save list can
/// show location, difficulty, date and player levels without loading whole saves.
/// </summary>
public class SaveInfo
{
    public string file;
    public int locationID;
    public int difficulty;
    /// <summary>
    /// UTC time of the last write.
    /// </summary>
    public DateTime lastSaved;
    /// <summary>
    /// Level of each of the four players; -1 for none.
    /// </summary>
    public int[] levels = new int[4] { -1, -1, -1, -1 };

    public BDM GetTag()
    {
        BDM tag = BDM.Object();
        tag.Set("locationID", locationID);
        tag.Set("difficulty", difficulty);
        tag.Set("lastSaved", lastSaved.Ticks);
        tag.Set("levels", BDM.Array(levels));
        return tag;
    }

    /// <summary>
    /// Reads the first tag of a save file. Returns false when the bytes do not hold a save info.
    /// </summary>
    public bool SetBytes(byte[] bytes)
    {
        try
        {
            BDM tag = new BDM(bytes);
            if (!tag.isObject)
            {
                Debug.LogError("SaveInfo '" + file + "': not a save (no object tag)");
                return false;
            }

            locationID = tag.GetIntValue("locationID");
            difficulty = tag.GetIntValue("difficulty");
            lastSaved = new DateTime(tag.GetLongValue("lastSaved"), DateTimeKind.Utc);
            if (tag.Contains("levels"))
            {
                int[] savedLevels = tag["levels"].intArray;
                for (int i = 0; i < levels.Length && i < savedLevels.Length; i++)
                    levels[i] = savedLevels[i];
            }
            return true;
        }
        catch (Exception ex)
        {
            Debug.LogError("SaveInfo '" + file + "': " + ex.Message);
            return false;
        }
    }
}
