/*
 * Stores per-locale level layouts and level difficulty tables in an asset reached through the Core
 * singleton, and picks difficulty rows for the running session. The two fetch methods request one
 * worksheet per locale from the spreadsheet and pass the locale index along as ID. The callbacks
 * parse the returned JSON rows into layoutData[ID] or levelDifficultyData[ID]. Lookups index those
 * arrays by the save's locationID, so the arrays must match the locale list and be filled before
 * gameplay queries them. A target difficulty is built from the game difficulty modifier, the total
 * player level and a multiplier chosen by player count, and the nearest suitable row is returned.
 */
using System.Collections.Generic;
using UnityEngine;
using MapGenerator.Locales;

[CreateAssetMenu(fileName="ChapterDatabase", menuName="Asset/Chapter Database")]
public class ChapterDatabase : ScriptableObject
{
    /// <summary>
    /// Null outside play mode or when Core does not exist; the static helpers below dereference it
    /// without checking, so they only work during play with Core present.
    /// </summary>
    public static ChapterDatabase Instance { get { return Application.isPlaying && Singleton<Core>.Exists ? Singleton<Core>.Instance.chapterDatabase : null; } }
    const string chapterWorksheet = "Levels";
    const string levelDifficultyDataWorksheet = "LevelDifficulties";
    public Spreadsheet spreadsheet;
    public MetamapLayoutData[] layoutData = new MetamapLayoutData[0];
    public LevelDifficultyWrapper[] levelDifficultyData = new LevelDifficultyWrapper[0];
    public List<GameDifficultyLevel> gameDifficulties = new List<GameDifficultyLevel>();
    public List<LevelDifficultyRating> levelDifficulties = new List<LevelDifficultyRating>();
    /// <summary>
    /// Indexed by active player count minus one, so the four entries cover one to four players.
    /// </summary>
    public float[] playerAmountDifficultyModifiers = new float[4];
    public static float GetPlayerAmountModifier()
    {
        // Example: three players with entry [2] = 0.8 gives 3 * 0.8 = 2.4. With zero active
        // players the index is -1, whereas GetLevelDifficultyInfo clamps it with Mathf.Max.
        return PlayersManager.GetActivePlayerCount() * Instance.playerAmountDifficultyModifiers[PlayersManager.GetActivePlayerCount() - 1];
    }
    public static MetamapLayoutData GetLayoutData(SaveData save) { return GetLayoutData(save.locationID); }
    public static MetamapDifficultyData GetMetamapDifficultyData(SaveData save)
    {
        MetamapLayoutData data = GetLayoutData(save.locationID);
        if (data == null) return null;
        // difficultyLevel indexes the location's difficulties list directly, with no range check.
        return data.difficulties[save.difficultyLevel];
    }
    public static MetamapLayoutData GetLayoutData(int locationID)
    {
        // Resizes layoutData to the locale count, which can drop trailing entries, and fills every
        // empty slot with a default MetamapLayoutData. Any valid locationID therefore returns a
        // non-null entry, and this changes the asset's data while playing.
        if (Instance.layoutData == null) Instance.layoutData = new MetamapLayoutData[LocaleManager.Instance.locales.Count];
        else if (Instance.layoutData.Length != LocaleManager.Instance.locales.Count)
        {
            System.Array.Resize(ref Instance.layoutData, LocaleManager.Instance.locales.Count);
        }
        for(int i = 0; i < Instance.layoutData.Length; i++)
        {
            if (Instance.layoutData[i] != null) continue;
            Instance.layoutData[i] = new MetamapLayoutData();
        }
        return Instance.layoutData[locationID];
    }
    /// <summary>
    /// Uses the current session's difficulty level; the overload below takes an explicit index.
    /// </summary>
    public static GameDifficultyLevel GetDifficultyInfo() { return Instance.gameDifficulties[Session.current.difficultyLevel]; }
    public static GameDifficultyLevel GetDifficultyInfo(int level) { return Instance.gameDifficulties[level]; }
    public static LevelDifficultyInfo GetLevelDifficultyInfo(LevelType type)
    {
        int numPlayers = PlayersManager.GetActivePlayerCount();
        int totalPlayerLevel = PlayersManager.GetTotalPlayerLevel();
        float baseMod = GetDifficultyInfo().modifier;
        // Example: total player level 10, base modifier 1.5 and two players with entry [1] = 0.9
        // gives ceil(13.5) = 14. Tutorial is mapped to Normal before the lookup, so tutorial
        // levels use the normal rows.
        float final = Mathf.Ceil(totalPlayerLevel * baseMod * Instance.playerAmountDifficultyModifiers[Mathf.Max(0, numPlayers - 1)]);
        return GetLevelDifficultyInfo(type == LevelType.Tutorial ? LevelType.Normal : type, final);
    }
    public static LevelDifficultyInfo GetLevelDifficultyInfo(LevelType type, float difficultyValue)
    {
        LevelDifficultyInfo best = null;
        // Rows come from the current save's location rather than from a parameter.
        List<LevelDifficultyInfo> lddata = Instance.levelDifficultyData[Session.current.save.locationID].data;
        foreach (var info in lddata)
        {
            // The Tutorial branch here only matters when a caller passes Tutorial directly.
            if (info.levelType == type || (type == LevelType.Tutorial && info.levelType == LevelType.Normal))
            { //valid option
                // While best is below the target, any harder row replaces it; once best reaches
                // the target, only a lower row that still reaches it does. The result is the
                // lowest difficulty at or above the target, or the highest row if none reach it.
                // Example: rows 5, 12, 20 with target 10 go 5, then 12, and 20 is rejected, giving
                // 12; with target 25 the result is 20.
                if (best == null) best = info;
                else if (best.difficulty < difficultyValue && info.difficulty > best.difficulty) best = info;
                else if (best.difficulty >= difficultyValue && info.difficulty >= difficultyValue && info.difficulty < best.difficulty) best = info;
            }
        }
        // When no row has the requested type, the error is logged and the first row is returned
        // instead; an empty list still fails on lddata[0].
        if (best == null)
        {
            Debug.LogError("Difficulty Data Error: GetLevelDifficultyInfo(Type: " + type + ", Value: " + difficultyValue + ") [Location: " + Session.current.save.locationID + "]");
            best = lddata[0];
        }
        return best;
    }
    /// <summary>
    /// Returns the first layer in list order with a matching ring, or null when there is none.
    /// </summary>
    public static MapLayerInfo GetFirstLayerForRing(MetamapLayoutData data, int ring)
    {
        foreach(var layer in data.layers)
        {
            if (layer.ring == ring) return layer;
        }
        return null;
    }

    /// <summary>
    /// Keeps existing layout entries and only resizes the array, so refetching overwrites fields on
    /// the same objects. The results arrive later through ChapterDataReceived with the locale
    /// index.
    /// </summary>
    public void FetchChapterData()
    {
        if (layoutData == null) layoutData = new MetamapLayoutData[LocaleManager.Instance.locales.Count];
        else if (layoutData.Length != LocaleManager.Instance.locales.Count)
        {
            System.Array.Resize(ref layoutData, LocaleManager.Instance.locales.Count);
        }
        for(int i = 0; i < LocaleManager.Instance.locales.Count; i++)
        {
            Debug.Log("Fetching Chapter Data for " + LocaleManager.Instance.locales[i].name);
            // An empty per-locale sheet name falls back to the default worksheet.
            spreadsheet.Fetch(string.IsNullOrEmpty(LocaleManager.Instance.locales[i].chapterDataSheetName) ? chapterWorksheet : LocaleManager.Instance.locales[i].chapterDataSheetName, ChapterDataReceived, i);
        }
    }
    public void FetchLevelDifficultyData()
    {
        // Replaces the whole array, so each locale's entry stays null until its callback has
        // parsed the data.
        levelDifficultyData = new LevelDifficultyWrapper[LocaleManager.Instance.locales.Count];
        for (int i = 0; i < LocaleManager.Instance.locales.Count; i++)
        {
            Debug.Log("Fetching Level Difficulty Data...");
            spreadsheet.Fetch(string.IsNullOrEmpty(LocaleManager.Instance.locales[i].difficultyDataSheetName) ? levelDifficultyDataWorksheet : LocaleManager.Instance.locales[i].difficultyDataSheetName, LevelDifficultyDataReceived, i);
        }
    }
    void ChapterDataReceived(LitJson.JsonData[] list, int ID)
    {
        Debug.Log("Chapter Data Received (" + list.Length + ")");
        ParseChapterData(list, ID);
    }
    void LevelDifficultyDataReceived(LitJson.JsonData[] list, int ID)
    {
        Debug.Log("Level Difficulty Data Received (" + list.Length + ")");
        ParseLevelDifficultyData(list, ID);
    }
    /// <summary>
    /// Rows without both a chapter and a levelNumber column are skipped. Any exception stops the
    /// remaining rows and logs the last key and value that were being set.
    /// </summary>
    void ParseChapterData(LitJson.JsonData[] list, int ID)
    {
        string key = null;
        string value = null;
        try
        {
            if (layoutData[ID] == null) layoutData[ID] = new MetamapLayoutData();
            foreach (var row in list)
            {
                if (row.Keys.Contains("chapter") && row.Keys.Contains("levelNumber"))
                {
                    // Sheet numbers are 1-based, so chapter 3 becomes index 2. The list is padded
                    // with placeholder chapters whose ids are "1", "2", "3", so gaps still get
                    // entries.
                    int chapter = ((int)row["chapter"]) - 1;
                    while (layoutData[ID].chapters.Count <= chapter) { layoutData[ID].chapters.Add(new ChapterInfo() { id = "" + (layoutData[ID].chapters.Count + 1) }); }
                    var chapterInfo = layoutData[ID].chapters[chapter];

                    int levelID = ((int)row["levelNumber"]) - 1;
                    // Levels are padded the same way and named "Level 1", "Level 2" and so on; an
                    // existing level is reused, so a second fetch updates it rather than adding a
                    // duplicate.
                    while (chapterInfo.levels.Count <= levelID) { chapterInfo.levels.Add(new LevelInfo() { name = "Level " + (chapterInfo.levels.Count + 1) }); }
                    var level = chapterInfo.levels[levelID];

                    foreach (var k in row.Keys)
                    {
                        // The name column is skipped, so the generated level name stays. Every
                        // other cell is passed as text to CoreUtil.SetFieldValue together with its
                        // column key.
                        if (k == "chapter" || k == "levelNumber" || k == "name") continue;
                        // key and value are assigned inline so the catch block can report the pair
                        // that failed.
                        CoreUtil.SetFieldValue(level, key = k, value = row[k].ToString());
                    }
                }
            }
        }
        catch(System.Exception ex)
        {
            Debug.LogError("Error: " + key + " = " + value + ": " + ex.Message);
        }
    }
    /// <summary>
    /// Each row becomes a new LevelDifficultyInfo, appended in sheet order. Columns that
    /// SetFieldValue rejects are logged, and the rest of the row is still applied.
    /// </summary>
    void ParseLevelDifficultyData(LitJson.JsonData[] list, int ID)
    {
        string field = "";
        try
        {
            levelDifficultyData[ID] = new LevelDifficultyWrapper();
            foreach (var row in list)
            {
                LevelDifficultyInfo info = new LevelDifficultyInfo();
                foreach (var k in row.Keys)
                {
                    // Records the current cell for the error message in the catch block.
                    field = k + "=" + row[k];
                    if (!CoreUtil.SetFieldValue(info, k, row[k].ToString()))
                    {
                        Debug.LogError("No field '" + k + "' in 'LevelDifficultyInfo'");
                        continue;
                    }
                }
                // Because rows are appended in sheet order, the first sheet row is the fallback
                // used by GetLevelDifficultyInfo.
                levelDifficultyData[ID].data.Add(info);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error: " + ex.Message + " (" + field + ")");
        }
    }
}

/// <summary>
/// One entry per locale. Its difficulties list is indexed by the save's difficultyLevel, and its
/// chapters and levels are filled from the chapter worksheet.
/// </summary>
[System.Serializable]
public class MetamapLayoutData
{
    public Metamap.ColorGroup normalColor;
    public Metamap.ColorGroup disabledColor;
    public Metamap.ColorGroup nextChapterColor;
    public Metamap.ColorGroup selectedColor;
    public Metamap.ColorGroup connectedColor;
    public Metamap.ColorGroup lastLevelColor;
    public Metamap.ColorGroup completedColor;

    public float globalDensity = 1f;
    public List<MapLayerInfo> layers = new List<MapLayerInfo>();
    public List<ChapterInfo> chapters = new List<ChapterInfo>();
    public List<MetamapDifficultyData> difficulties = new List<MetamapDifficultyData>();
}
[System.Serializable]
public class MetamapDifficultyData
{
    [System.Serializable]
    public class DeathsquadData
    {
        public int spawnDelay;
        public int spawnLayerIndex = -1;
        public int spawnAmount = 1;
    }
    public int deathsquadMoveInterval;
    public List<DeathsquadData> deathsquads;
    public float fuelLevelFrequency = 0.25f;
    public float depotLevelFrequency = 0.25f;
}
[System.Serializable]
public class MapLayerInfo
{
    public bool isGate;
    public int ring;
    public float density = 1;
    public float size = 1;
    public float levelSize = 1;
}
[System.Serializable]
public class LevelDifficultyWrapper
{
    [SerializeField]
    public List<LevelDifficultyInfo> data;
    public LevelDifficultyWrapper()
    {
        data = new List<LevelDifficultyInfo>();
    }
}
[System.Serializable]
public class LevelDifficultyInfo
{
    public float difficulty;
    public float LevelCompletionXP;
    public LevelType levelType;
    public bool enableEndGate;
    public int fuelStationReverseHacking;

    //Enemy Army
    public float minibossMinThreat;
    [Range(0f, 1f)]
    public float unitTypeBalance = 0.5f; //0: more guns, 1: more lasers
    public float unitMinThreat = 1f;
    public float unitMaxThreat = 2f;
    public float levelMaxThreat = 10f;
    public float levelMaxThreatTime = 10f;
    public float levelThreatIncreaseRate = .15f;
    public float levelThreatDissipationRate = .15f;
    public int maxEnemyUnits = 10;
    public float spawnRate = 10f;
    public int minGates = 1;
    public int maxGates = 16;
    public float gateProbability = 50f;
    public float gateOpenTime = 5f;
    public float gateThreatTime = 4f;
    public float endGateOpenTime = 10f;
    public float endGateThreatTime = 10f;

    //Static Defence Spawns
    [Range(0f, 100f)]
    public float staticDefenceFrequency = 25f;
    [Range(0.001f, float.MaxValue)]
    public float staticDefenceDifficulty = 1f;

    //Artillery
    public float artilleryFrequency = 100f;
    public int artilleryAmount = 20;
    public float artilleryFireRate = 1f;
    public float artilleryCooldown = 10f;

    //Dome (bombardment zone)
    public float domeChance = 50f;
    public float domeDiameter = 8f;
    public float domeLifetime = 10f;
    public float domeDelay = 2f;
    public float domeArtilleryChance = 50f;
    public float domeCooldown = 10f;

    //Gate Generators
    public int gateGeneratorCount = 3;
    public float gateGeneratorHP = 10f;
    //Gate Generator Cooling Vents
    public int gateGeneratorCoolingVentCount = 3;
    public float gateGeneratorShieldOfflineTime = 5;
    public float gateGeneratorCoolingVentHP = 10;
    public float gateGeneratorCoolingVentDuration = 5;
    public float gateGeneratorCoolerPopupFrequency = 10;

    //Fuel Stations
    public float fuelStationHackingTime = 15f;
    public int fuelStationFuelAmount = 5;
    public float fuelStationHackRange = 15;

    //Vote Pillars
    public float votePillarShieldDownTime = 5f;

    //Minibosses
    public float minibossFrequency = 1f;
    public float minibossMaxThreat = 1f;

    public int collectibleXPCap = 100;

    public float deathsquadEncounterTime = 60f;
    public float deathsquadMinibossSpawnFrequency = 15f;
    public int maxDeathsquadMinibosses = 4;
}
[System.Serializable]
public class LevelInfo
{
    public enum MapPreferredDirection
    {
        RightToLeft = -1,
        LeftToRight = 1,
        BottomToTop = -11,
        TopToBottom = 11
    }
    /// <summary>
    /// Not stored by Unity serialization, so it is not kept with the asset.
    /// </summary>
    [System.NonSerialized]
    public int seed;
    public string name;
    public bool disableProps;
    public int startBiomeID;
    public int endBiomeID;
    public int size = 32;
    public float spacing = 1f;
    public float offsetScale = 0.15f;
    public int branchCount = 8;
    public int branchLength = 3;
    public int minBuildingHeight = 3;
    public int maxBuildingHeight = 5;
    public int propFrequency = 50;
    public int maxPropsPerNode = 50;
    public float minEnergyCost = 1f;
    public float maxEnergyCost = 2f;
    public int middleBiomeID = 1;
    public MapPreferredDirection preferredDirection = MapPreferredDirection.LeftToRight;
}
[System.Serializable]
public class GameDifficultyLevel
{
    public string name;
    public string description;

    public float modifier;
    public bool allowRestart;
    public bool friendlyFireToggle;
    public int startFuel;
    public float friendlyDamage = 1f;
    public float selfDamage = 1f;
    public float dropChange = 0.1f;
    public float fuelDropRate = 1f;
    public float healthDropRate = 1f;
    public float weaponDropRate = 1f;

    public float takeDamageMultiplier = 1f;
    public float maxReceiveDPS = 5f;

    public float enemyProjectileThickness = 0.05f;
    public float playerProjectileThickness = 0.15f;
}
[System.Serializable]
public class LevelDifficultyRating
{
    public enum Limit
    {
        Between,
        LessThan,
        GreaterThan
    }
    public string name;
    public Limit limits;
    public float min;
    public float max;
    /// <summary>
    /// Between is inclusive at both ends, while LessThan and GreaterThan are strict and ignore the
    /// other bound. Example: with min 5 and max 10, Between accepts 5 and 10, and LessThan accepts
    /// 9.9 but not 10. Any other limit value returns false.
    /// </summary>
    public bool IsInLimits(float v)
    {
        switch(limits)
        {
            case Limit.LessThan: return v < max;
            case Limit.Between: return v >= min && v <= max;
            case Limit.GreaterThan: return v > min;
        }
        return false;
    }
    public Color color = Color.white;
}
