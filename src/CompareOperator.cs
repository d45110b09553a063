/*
 * Six global comparison kinds numbered 0 to 5; NotEqual sits at index 1.
 */
using UnityEngine;
using Rewired;

public enum CompareOperator {
    Equal,
    NotEqual,
    LessThan,
    GreaterThan,
    LessOrEqual,
    GreaterOrEqual
}
