using System;
using Steamworks;
using UnityEngine;

/// <summary>
/// Starts the Steam API and runs its callbacks every frame. Initialize creates the one manager
/// object, which lives for the whole run.
/// </summary>
public class SteamManager : MonoBehaviour
{
    static SteamManager instance;

    public static bool Initialized { get; private set; }

    /// <summary>
    /// Starts Steam once; later calls only report. The callback, when given, gets whether Steam is
    /// running.
    /// </summary>
    public static void Initialize(Action<bool> callback)
    {
        if (instance == null)
        {
            GameObject go = new GameObject("SteamManager");
            DontDestroyOnLoad(go);
            go.AddComponent<SteamManager>();
        }

        if (callback != null)
            callback(Initialized);
    }

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;

        Initialized = SteamAPI.Init();
        if (!Initialized)
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Steam must be running to play this game.");
    }

    void Update()
    {
        if (Initialized)
            SteamAPI.RunCallbacks();
    }

    void OnDestroy()
    {
        if (instance != this)
            return;
        instance = null;

        if (Initialized)
        {
            SteamAPI.Shutdown();
            Initialized = false;
        }
    }
}
