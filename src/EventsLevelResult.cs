/*
 * Defeat is 0 and therefore the default result; Victory is 1.
 */
using UnityEngine;
using Rewired;

public enum EventsLevelResult {
    Defeat,
    Victory
}
