/*
 * Active is 0 and therefore the default; Inactive is 1 and Dead is 2.
 */
using UnityEngine;
using Rewired;

public enum PlayerState {
    Active,
    Inactive,
    Dead
}
