/*
 * Holds reward and end-of-game stat definitions in an asset reached through the Core singleton.
 * Each reward or end stat is checked per player by requiring all of its RewardConditions to pass.
 * A condition compares one of that player's game stats against either a constant or a second stat.
 * A passing reward then computes its XP from its reward type and an optional stat-based modifier.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName="RewardDatabase", menuName="Asset/Reward Database")]
public class RewardDatabase : ScriptableObject {
    public static RewardDatabase Instance { get { return Application.isPlaying && Singleton<Core>.Exists ? Singleton<Core>.Instance.rewardDatabase : null; } }

    public List<RewardInfo> rewards = new List<RewardInfo>();
    public List<EndStatInfo> stats = new List<EndStatInfo>();
}
[System.Serializable]
public class RewardInfo
{
    public enum DrawRule
    {
        RewardAll, //All players recieve reward on completed (i.e. All players get a mastery)
        DivideReward, //Win conditions will be divided amongst chosen players (i.e. All players recieve XP)
        RewardNone //No players recieve reward (Default, nobody gets special points or something)
    }
    public enum ModifierOperator
    {
        None,
        Multiply,
        Divide,
    }
    public string name;
    public Sprite icon;
    //Shared rewards are ones where the final result is added to a total, and then divided by X amount of players.
    public bool sharedReward;
    public DrawRule drawRule;
    public RewardType rewardType;
    public float xpReward;
    public ModifierOperator rewardModifier;
    public GameStat modifierStat;
    public StatOperator modifierOp;
    public List<RewardCondition> conditions = new List<RewardCondition>();

    public bool Validate(int playerIndex)
    {
        float f;
        return Validate(playerIndex, out f);
    }
    /// <summary>
    /// Returns false with xp 0 as soon as any condition fails; an empty list passes. Example:
    /// PercentageOfDifficultyXP with xpReward 0.5 and a LevelCompletionXP of 200 gives 100, and
    /// Divide by a stat value of 4 then gives 25. Reward types not listed below leave xp at 0 but
    /// still return true.
    /// </summary>
    public bool Validate(int playerIndex, out float xp)
    {
        xp = 0f;
        foreach (var c in conditions) {
            if (!c.Validate(playerIndex)) return false;
        }

        switch (rewardType)
        {
            case RewardType.XP: xp = xpReward; break;
            case RewardType.DifficultyXP: xp = Session.current.currentLevel.difficultyInfo.LevelCompletionXP; break;
            case RewardType.PercentageOfDifficultyXP: xp = Session.current.currentLevel.difficultyInfo.LevelCompletionXP * xpReward; break;
        }

        if(xp > 0f && rewardModifier != ModifierOperator.None)
        {
            // The modifier stat is read without the player index, unlike the condition stats.
            float statValue = StatUtil.GetGameStat(modifierStat, modifierOp, false);
            // A zero stat value skips the division and leaves xp unchanged.
            if (rewardModifier == ModifierOperator.Divide && statValue != 0f)
            {
                xp = xp / statValue;
            }
            else if (rewardModifier == ModifierOperator.Multiply)
            {
                xp = xp * statValue;
            }
        }

        return true;
    }
}
[System.Serializable]
public class RewardCondition
{
    public GameStat stat;
    public StatOperator op;
    public CompareOperator compare;
    public bool constant = true;
    public GameStat stat2;
    public StatOperator op2;
    public float value;

    public bool Validate(int playerIndex)
    {
        float value1 = StatUtil.GetGameStat(stat, playerIndex, op, false);
        // When constant is set the fixed value is used; otherwise the second stat is read for the
        // same player.
        float value2 = constant ? value : StatUtil.GetGameStat(stat2, playerIndex, op2, false);
        // Stays false for any compare operator not handled below.
        bool result = false;
        switch (compare)
        {
            case CompareOperator.Equal:
                result = value1 == value2;
                break;
            case CompareOperator.NotEqual:
                result = !(value1 == value2);
                break;
            case CompareOperator.LessThan:
                result = value1 < value2;
                break;
            case CompareOperator.GreaterThan:
                result = value1 > value2;
                break;
            case CompareOperator.LessOrEqual:
                result = value1 <= value2;
                break;
            case CompareOperator.GreaterOrEqual:
                result = value1 >= value2;
                break;
        }
        return result;
    }
}
[System.Serializable]
public class EndStatInfo
{
    public string name;
    public GameStat stat;
    public bool negativeValue;
    public List<RewardCondition> conditions = new List<RewardCondition>();

    /// <summary>
    /// Every condition must pass for this player; an empty list always passes.
    /// </summary>
    public bool Validate(int playerIndex)
    {
        foreach (var c in conditions) if (!c.Validate(playerIndex)) return false;
        return true;
    }
}
