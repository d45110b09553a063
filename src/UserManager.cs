using System;
using UnityEngine;

/// <summary>
/// The platform users signed in on this machine. On PC that is one user, the one running the game,
/// signed in from the start; its profile can save.
/// </summary>
public static class UserManager
{
    public const int localUserId = 0;

    static PlayerProfile localProfile;

    public static bool initialized { get; private set; }

    /// <summary>
    /// Sets up the local user. The callback, when given, gets the result.
    /// </summary>
    public static void Initialize(Action<bool> callback)
    {
        if (!initialized)
        {
            localProfile = new PlayerProfile { userId = localUserId, name = Environment.UserName, canSave = true };
            initialized = true;
        }

        if (callback != null)
            callback(true);
    }

    /// <summary>
    /// The profile of a signed-in user, or null for an unknown id.
    /// </summary>
    public static PlayerProfile GetProfile(int userId)
    {
        return userId == localUserId ? localProfile : null;
    }
}
