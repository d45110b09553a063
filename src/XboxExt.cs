using UnityEngine;

/// <summary>
/// Platform user helpers for player slots.
/// </summary>
public static class XboxExt
{
    /// <summary>
    /// The user id of the slot's profile, or -1 when the slot has no signed-in user.
    /// </summary>
    public static int GetUserId(PlayerSlot slot)
    {
        if (slot == null || slot.profile == null)
            return -1;
        return slot.profile.userId;
    }
}
