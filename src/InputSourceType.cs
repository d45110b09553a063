/*
 * None is 0 and the default; the two device kinds follow.
 */
using UnityEngine;
using Rewired;

public enum InputSourceType {
    None,
    KeyboardAndMouse,
    Joystick
}
