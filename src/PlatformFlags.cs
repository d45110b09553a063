/*
 * Single-bit platforms combine into groups: PC 7 = 1|2|4, Console 48 = 16|32.
 */
using System;
using UnityEngine;
using Rewired;

public enum PlatformFlags {
    none = 0,
    PC = 7,
    Windows = 1,
    Linux = 2,
    Mac = 4,
    Console = 48,
    XBOX = 16,
    PS = 32
}
