/*
 * Normal, Gate and Core take 0 to 2; Tutorial is fixed at 0x29a.
 */
using UnityEngine;
using Rewired;

public enum LevelType {
    Normal,
    Gate,
    Core,
    Tutorial = 0x29a
}
