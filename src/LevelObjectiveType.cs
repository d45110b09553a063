/*
 * Fuel is 0 and therefore the default; Depot is 1.
 */
using UnityEngine;
using Rewired;

public enum LevelObjectiveType {
    Fuel,
    Depot
}
