using UnityEngine;

/// <summary>
/// The user a player slot plays as: a signed-in platform user, whose progress can be saved, or a
/// guest. Profiles are compared by reference.
/// </summary>
public class PlayerProfile
{
    /// <summary>
    /// Platform user id; -1 for a guest.
    /// </summary>
    public int userId = -1;
    public string name;
    public bool canSave;
    /// <summary>
    /// False once the profile's user has signed out.
    /// </summary>
    public bool isActive = true;
    /// <summary>
    /// The slot that plays as this profile.
    /// </summary>
    public PlayerSlot slot;
}
