using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// One campaign save: difficulty, fuel, unlocks, the state of every location, the campaign stats
/// and the progress of the four campaign players. The players' progress lives in the player slots
/// while playing, so GetTag reads it from there and Load writes it back.
/// </summary>
public class SaveData
{
    const int VERSION = 1;
    const int numOfPlayers = 4;

    /// <summary>
    /// Totals over the whole campaign, shown on the final results.
    /// </summary>
    public class Stats
    {
        public double timePlayed;
        public int wins;
        public int losses;
        public int minPlayers;
        public int maxPlayers;
    }

    /// <summary>
    /// File name in the save folder; null until the save is first written.
    /// </summary>
    public string file;
    public PlayerProfile profile;
    /// <summary>
    /// True for a save made in this session that has not been shown on the level menu yet.
    /// </summary>
    public bool isNewSave;

    public int difficultyLevel;
    public bool friendlyFireEnabled = true;
    public float fuel;
    public int locationID;
    public List<SaveLocationData> locations = new List<SaveLocationData>();
    /// <summary>
    /// Items unlocked for this save only.
    /// </summary>
    public List<string> unlocks = new List<string>();
    public Stats stats = new Stats();
    public PlayerStats[] playerStats = new PlayerStats[numOfPlayers] { new PlayerStats(), new PlayerStats(), new PlayerStats(), new PlayerStats() };
    /// <summary>
    /// The slots that have played a level of this save; the save's player stats count only these.
    /// </summary>
    public bool[] activeSlots = new bool[numOfPlayers];

    /// <summary>
    /// The state of the current location.
    /// </summary>
    public SaveLocationData locationData
    {
        get { return locations[locationID]; }
    }

    public int selectedLevel
    {
        get { return locationData.selectedLevel; }
    }

    public int lastCompletedLevel
    {
        get { return locationData.lastCompletedLevel; }
    }

    public int levelsPlayed
    {
        get { return stats.wins + stats.losses; }
    }

    /// <summary>
    /// Mean progress over all locations, 0 to 1.
    /// </summary>
    public float totalProgress
    {
        get
        {
            if (locations.Count == 0)
                return 0f;

            float total = 0f;
            foreach (SaveLocationData location in locations)
                total += location.progress;
            return total / locations.Count;
        }
    }

    /// <summary>
    /// Index of the first location not completed yet, or -1 when all are.
    /// </summary>
    public int nextUncompletedLocation
    {
        get
        {
            for (int i = 0; i < locations.Count; i++)
            {
                if (!locations[i].completed)
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// No player of this save has taken damage so far.
    /// </summary>
    public bool noDamage
    {
        get
        {
            foreach (PlayerStats playerStat in playerStats)
            {
                if (playerStat.damageTaken > 0f)
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// No player of this save has died so far.
    /// </summary>
    public bool noDeaths
    {
        get
        {
            foreach (PlayerStats playerStat in playerStats)
            {
                if (playerStat.deaths > 0)
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Marks the current level as the last completed one of its location and gives the enemies
    /// their turn on the map.
    /// </summary>
    public void CompleteLevel()
    {
        SaveLocationData location = locationData;
        location.lastCompletedLevel = Session.current.currentLevel.levelIndex;
        location.levelsCompleted++;
        location.enemyTurn = true;
    }

    /// <summary>
    /// Records the player count of a finished level in the min and max counts, and marks the slots
    /// that played it.
    /// </summary>
    public void UpdatePlayerCount(int count)
    {
        if (stats.minPlayers == 0 || count < stats.minPlayers)
            stats.minPlayers = count;
        if (count > stats.maxPlayers)
            stats.maxPlayers = count;

        for (int i = 0; i < numOfPlayers; i++)
        {
            if (PlayersManager.IsSlotActive(i))
                activeSlots[i] = true;
        }
    }

    public BDM GetTag()
    {
        BDM tag = BDM.Object();
        tag.Set("version", VERSION);
        tag.Set("difficultyLevel", difficultyLevel);
        tag.Set("friendlyFireEnabled", friendlyFireEnabled);
        tag.Set("fuel", fuel);
        tag.Set("locationID", locationID);
        tag.Set("unlocks", BDM.Array(unlocks.ToArray()));

        BDM locationsTag = BDM.Array(BDM.Type.Object);
        foreach (SaveLocationData location in locations)
            locationsTag.Add(location.GetTag());
        tag.Set("locations", locationsTag);

        BDM statsTag = BDM.Object();
        statsTag.Set("timePlayed", stats.timePlayed);
        statsTag.Set("wins", stats.wins);
        statsTag.Set("losses", stats.losses);
        statsTag.Set("minPlayers", stats.minPlayers);
        statsTag.Set("maxPlayers", stats.maxPlayers);
        tag.Set("stats", statsTag);

        tag.Set("activeSlots", BDM.Array(activeSlots));

        BDM playerStatsTag = BDM.Array(BDM.Type.Object);
        foreach (PlayerStats playerStat in playerStats)
            playerStatsTag.Add(GetFieldsTag(playerStat));
        tag.Set("playerStats", playerStatsTag);

        BDM playersTag = BDM.Array(BDM.Type.Object);
        for (int i = 0; i < numOfPlayers; i++)
            playersTag.Add(GetPlayerTag(PlayersManager.GetSlot(i).info));
        tag.Set("players", playersTag);

        return tag;
    }

    public void Load(BDM tag)
    {
        difficultyLevel = tag.GetIntValue("difficultyLevel");
        friendlyFireEnabled = tag.GetBoolValue("friendlyFireEnabled", true);
        fuel = tag.GetFloatValue("fuel");
        locationID = tag.GetIntValue("locationID");
        unlocks = tag.Contains("unlocks") ? new List<string>(tag["unlocks"].stringArray) : new List<string>();

        locations.Clear();
        if (tag.Contains("locations"))
        {
            BDM locationsTag = tag["locations"];
            for (int i = 0; i < locationsTag.length; i++)
            {
                SaveLocationData location = new SaveLocationData();
                location.Load(locationsTag[i]);
                locations.Add(location);
            }
        }

        if (tag.Contains("stats"))
        {
            BDM statsTag = tag["stats"];
            stats.timePlayed = statsTag.GetDoubleValue("timePlayed");
            stats.wins = statsTag.GetIntValue("wins");
            stats.losses = statsTag.GetIntValue("losses");
            stats.minPlayers = statsTag.GetIntValue("minPlayers");
            stats.maxPlayers = statsTag.GetIntValue("maxPlayers");
        }

        if (tag.Contains("activeSlots"))
        {
            bool[] slots = tag["activeSlots"].boolArray;
            for (int i = 0; i < numOfPlayers && i < slots.Length; i++)
                activeSlots[i] = slots[i];
        }

        if (tag.Contains("playerStats"))
        {
            BDM playerStatsTag = tag["playerStats"];
            for (int i = 0; i < numOfPlayers && i < playerStatsTag.length; i++)
                LoadFields(playerStats[i], playerStatsTag[i]);
        }

        if (tag.Contains("players"))
        {
            BDM playersTag = tag["players"];
            for (int i = 0; i < numOfPlayers && i < playersTag.length; i++)
                LoadPlayer(PlayersManager.GetSlot(i).info, playersTag[i]);
        }
    }

    /// <summary>
    /// The int and float fields of obj, each under its SaveField key or else its name.
    /// </summary>
    static BDM GetFieldsTag(object obj)
    {
        BDM tag = BDM.Object();
        foreach (FieldInfo field in CoreUtil.Reflection.GetFields(obj.GetType()))
        {
            if (field.FieldType == typeof(int) || field.FieldType == typeof(float))
                tag.SetValue(GetSaveKey(field), field.GetValue(obj));
        }
        return tag;
    }

    static void LoadFields(object obj, BDM tag)
    {
        foreach (FieldInfo field in CoreUtil.Reflection.GetFields(obj.GetType()))
        {
            string key = GetSaveKey(field);
            if (!tag.Contains(key))
                continue;
            if (field.FieldType == typeof(int))
                field.SetValue(obj, tag[key].intVal);
            else if (field.FieldType == typeof(float))
                field.SetValue(obj, tag[key].floatVal);
        }
    }

    static string GetSaveKey(FieldInfo field)
    {
        SaveFieldAttribute attribute = (SaveFieldAttribute)System.Attribute.GetCustomAttribute(field, typeof(SaveFieldAttribute));
        return attribute != null ? attribute.key : field.Name;
    }

    static BDM GetPlayerTag(PlayerInfo info)
    {
        BDM tag = BDM.Object();
        tag.Set("exp", info.exp);
        tag.Set("level", info.level);
        tag.Set("abilityPoints", info.abilityPoints);
        tag.Set("parts", BDM.Array(info.parts));

        BDM abilitiesTag = BDM.Array(BDM.Type.Object);
        foreach (Ability ability in info.abilities)
        {
            BDM abilityTag = BDM.Object();
            abilityTag.Set("id", ability.id);
            abilityTag.Set("tier", ability.tier);
            abilityTag.Set("button", (int)ability.button);
            abilitiesTag.Add(abilityTag);
        }
        tag.Set("abilities", abilitiesTag);
        return tag;
    }

    static void LoadPlayer(PlayerInfo info, BDM tag)
    {
        info.exp = tag.GetDoubleValue("exp");
        info.level = tag.GetIntValue("level");
        info.abilityPoints = tag.GetIntValue("abilityPoints");
        if (tag.Contains("parts"))
            info.parts = tag["parts"].intArray;

        info.abilities.Clear();
        if (tag.Contains("abilities"))
        {
            BDM abilitiesTag = tag["abilities"];
            for (int i = 0; i < abilitiesTag.length; i++)
            {
                BDM abilityTag = abilitiesTag[i];
                info.abilities.Add(new Ability(abilityTag.GetStringValue("id"))
                {
                    tier = abilityTag.GetIntValue("tier"),
                    button = (Ability.Button)abilityTag.GetIntValue("button", -1)
                });
            }
        }
    }
}
