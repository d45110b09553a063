/*
 * Describes an item and decides whether it is unlocked. An item needs unlocking when it has
 * condition lists or the unlockable flag. It counts as unlocked when unlockAll is set or its id is
 * in the persistent user data or in the current session's save. CheckUnlockState grants the unlock
 * when every condition in some list holds, storing it permanently or per save according to that
 * list's duration. The achievement and depot helpers edit or find those special lists.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class ItemInfo
{
    public int index = -1;
    public bool disabled;
    public bool unlockable;
    public float dropRate;

    public List<UnlockConditionList> unlockConditions = new List<UnlockConditionList>();
    public string id;

    public string name;

    public string displayName
    {
        get
        {
            // A null or empty name falls back to id. The setter writes name, so assigning null
            // restores the fallback.
            return !String.IsNullOrEmpty(name) ? name : id;
        }
        set
        {
            name = value;
        }
    }

    public float fuelConsumption;

    public bool isUnlockable
    {
        get
        {
            return unlockConditions.Count > 0 || unlockable;
        }
    }

    public bool isUnlocked
    {
        get
        {
            if (!isUnlockable || Core.unlockAll)
                return true;
            if (SavesManager.userData != null && SavesManager.userData.unlocks.Contains(id))
                return true;
            if (Session.current.save != null && Session.current.save.unlocks.Contains(id))
                return true;
            return false;
        }
    }

    public void CheckUnlockState()
    {
        if (isUnlocked)
            return;

        foreach (UnlockConditionList list in unlockConditions)
        {
            bool valid = true;
            foreach (UnlockCondition condition in list.conditions)
            {
                // Achievement conditions are not checked here and never make a list fail.
                if (condition.type == UnlockConditionType.Achievement)
                {
                }
                else if (condition.type == UnlockConditionType.ChapterIndex)
                {
                    // Passes when the current level's ring reaches intValue. Without a current
                    // level it fails.
                    if (Session.current.currentLevel != null && Session.current.currentLevel.ring >= condition.intValue)
                    {
                        continue;
                    }
                    valid = false;
                    break;
                }
                else if (condition.type == UnlockConditionType.PlayerLevel)
                {
                    // Takes the highest level among all slots, active or not, starting from 0.
                    int level = 0;
                    foreach (PlayerSlot slot in Singleton<PlayersManager>.Instance.playerSlots)
                    {
                        level = Math.Max(level, slot.info.level);
                    }
                    if (level >= condition.intValue)
                    {
                        continue;
                    }
                    valid = false;
                    break;
                }
                else if (condition.type == UnlockConditionType.DepotDrop)
                {
                    // A list containing a depot drop condition never unlocks through this check.
                    valid = false;
                    break;
                }
            }
            if (valid)
            {
                // A Forever list goes to the user data, which is then saved. Without user data it
                // falls back to the session save, as SaveGame lists do.
                if (list.duration == UnlockDuration.Forever && SavesManager.userData != null)
                {
                    SavesManager.userData.unlocks.Add(id);
                    SavesManager.userData.Save();
                }
                else if (list.duration == UnlockDuration.SaveGame || (list.duration == UnlockDuration.Forever && SavesManager.userData == null))
                {
                    if (Session.current.save != null)
                    {
                        Session.current.save.unlocks.Add(id);
                    }
                }
            }
        }
    }

    public static void UnlockItem(ItemInfo info, UnlockDuration duration)
    {
        UnlockItem(info.id, duration);
    }

    public static void UnlockItem(string id, UnlockDuration duration)
    {
        // Ids are added only when missing, and the user data is saved only then. Any other
        // duration, or Forever without user data, goes to the session save, and nothing happens if
        // there is no save.
        if (duration == UnlockDuration.Forever && SavesManager.userData != null)
        {
            if (!SavesManager.userData.unlocks.Contains(id))
            {
                SavesManager.userData.unlocks.Add(id);
                SavesManager.userData.Save();
            }
        }
        else
        {
            SaveData data = Session.current.save;
            if (data != null && !data.unlocks.Contains(id))
            {
                data.unlocks.Add(id);
            }
        }
    }

    public void SetUnlockAchievementId(string id)
    {
        // "-1" removes every achievement condition and then drops any list left empty. The j-- and
        // i-- keep each loop from skipping the element that shifts into a removed slot.
        if (id == "-1")
        {
            for (int i = 0; i < unlockConditions.Count; i++)
            {
                for (int j = 0; j < unlockConditions[i].count; j++)
                {
                    if (unlockConditions[i][j].type == UnlockConditionType.Achievement)
                    {
                        unlockConditions[i].conditions.RemoveAt(j--);
                    }
                }
                if (unlockConditions[i].count == 0)
                {
                    unlockConditions.RemoveAt(i--);
                }
            }
        }
        else
        {
            // Only the first achievement condition found receives the new id. If none exists, a
            // new Forever list holding just that condition is added.
            bool found = false;
            for (int i = 0; i < unlockConditions.Count; i++)
            {
                for (int j = 0; j < unlockConditions[i].count; j++)
                {
                    if (unlockConditions[i][j].type == UnlockConditionType.Achievement)
                    {
                        unlockConditions[i][j].strValue = id;
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            }
            if (!found)
            {
                unlockConditions.Add(new UnlockConditionList()
                {
                    conditions = new List<UnlockCondition>()
                    {
                        new UnlockCondition()
                        {
                            type = UnlockConditionType.Achievement,
                            strValue = id
                        }
                    },
                    duration = UnlockDuration.Forever
                });
            }
        }
    }

    /// <summary>
    /// Returns the first achievement id in list order, or null if there is none.
    /// </summary>
    public string GetUnlockAchievementId()
    {
        foreach (UnlockConditionList list in unlockConditions)
        {
            foreach (UnlockCondition condition in list.conditions)
            {
                if (condition.type == UnlockConditionType.Achievement)
                {
                    return condition.strValue;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the whole list that holds the first depot drop condition, so its other conditions
    /// and its duration come with it.
    /// </summary>
    public UnlockConditionList GetDepotUnlockConditionList()
    {
        foreach (UnlockConditionList list in unlockConditions)
        {
            foreach (UnlockCondition condition in list.conditions)
            {
                if (condition.type == UnlockConditionType.DepotDrop)
                {
                    return list;
                }
            }
        }
        return null;
    }
}
