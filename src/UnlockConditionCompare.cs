/*
 * Five comparisons with no NotEqual, so its numbering differs from CompareOperator.
 */
using UnityEngine;
using Rewired;

public enum UnlockConditionCompare {
    Equal,
    LessThan,
    LessOrEqual,
    GreaterThan,
    GreaterOrEqual
}
