/*
 * Float is 0 here, the reverse of PlatformSupport.StatType, where Int is 0.
 */
using System;
using UnityEngine;
using Rewired;

public enum StatType {
    Float,
    Int,
    Bool,
    String
}
