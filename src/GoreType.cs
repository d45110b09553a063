/*
 * Three settings numbered 0 to 2; Off is zero and the default.
 */
using UnityEngine;
using Rewired;

public enum GoreType {
    Off,
    Normal,
    Cartoon
}
