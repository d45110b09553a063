/*
 * Five aggregations numbered 0 to 4; Value is zero and the default.
 */
using UnityEngine;
using Rewired;

public enum StatOperator {
    Value,
    Sum,
    Avg,
    Min,
    Max
}
