/*
 * Three stages numbered 0 to 2; NotStarted is the default.
 */
using UnityEngine;
using Rewired;

public enum ProgressStatus {
    NotStarted,
    InProgress,
    Done
}
