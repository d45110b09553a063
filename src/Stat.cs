/*
 * Nine stat kinds numbered 0 to 8; Speed is the default.
 */
using UnityEngine;
using Rewired;

public enum Stat {
    Speed,
    Health,
    Energy,
    EnergyRecharge,
    Toughness,
    Acceleration,
    MagazineSize,
    ReloadSpeed,
    Cells
}
