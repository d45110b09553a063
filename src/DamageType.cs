/*
 * Six kinds numbered 0 to 5; None is zero and the default.
 */
using UnityEngine;
using Rewired;

public enum DamageType {
    None,
    Melee,
    Bullet,
    Energy,
    Explosion,
    Other
}
