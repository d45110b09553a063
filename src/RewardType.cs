/*
 * Three kinds numbered 0 to 2; XP is the default.
 */
using UnityEngine;
using Rewired;

public enum RewardType {
    XP,
    DifficultyXP,
    PercentageOfDifficultyXP
}
