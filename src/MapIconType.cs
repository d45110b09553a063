/*
 * Eight icon kinds numbered 0 to 7; None is the default.
 */
using UnityEngine;
using Rewired;

public enum MapIconType {
    None,
    Start,
    Goal,
    Generator,
    FuelStation,
    Depot,
    Core,
    EnergyStation
}
