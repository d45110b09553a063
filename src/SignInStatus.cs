/*
 * Success is 0 and therefore the default status; the two other outcomes follow.
 */
using UnityEngine;
using Rewired;

public enum SignInStatus {
    Success,
    UserInteractionRequired,
    UserCancel
}
