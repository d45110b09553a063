/*
 * Twelve members numbered 0 to 11 by position; Enemy is the default, and reordering changes the
 * stored integers.
 */
using System;
using UnityEngine;
using Rewired;

public enum DamageSource {
    Enemy,
    PlayerWeapon,
    SelfWeapon,
    Environment,
    Unknown,
    PlayerAbility,
    PlayerRicochet,
    PlayerOther,
    SelfAbility,
    SelfRicochet,
    SelfOther,
    Item
}
