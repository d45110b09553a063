/*
 * SaveGame is 0 and therefore the default; Forever is 1.
 */
using UnityEngine;
using Rewired;

public enum UnlockDuration {
    SaveGame,
    Forever
}
