/*
 * Windowed is 0 and therefore the default; WindowedBorderless is 2.
 */
using UnityEngine;
using Rewired;

public enum WindowMode {
    Windowed,
    Fullscreen,
    WindowedBorderless
}
