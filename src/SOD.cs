using UnityEngine;

/// <summary>
/// Sign-out deferral handed to the onUserSignOutStarted handlers; a handler completes it once it
/// has finished with the user. No platform here waits on it, so completing it has nothing to
/// release.
/// </summary>
public class SOD
{
    public void Complete()
    {
    }
}
