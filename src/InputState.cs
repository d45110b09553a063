/*
 * Mutable value struct of two Vector2 fields and a bool; assignment copies it.
 */
using UnityEngine;
using Rewired;

public struct InputState {
    public Vector2 movement;
    public Vector2 aim;
    public bool hasAim;
}
