/*
 * None is 0 and therefore the default; four condition kinds follow it.
 */
using UnityEngine;
using Rewired;

public enum UnlockConditionType {
    None,
    PlayerLevel,
    ChapterIndex,
    DepotDrop,
    Achievement
}
