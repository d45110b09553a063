/*
 * Acts as the persistent singleton that boots shared services and runs deferred work each frame.
 * Awake keeps only the first instance, which runs Initialize to set frame rate, audio defaults,
 * session, players, saves and title state. Completion is marked only once ControllerManager
 * reports it is ready; at that point onInitialized listeners run and settings are applied. Start
 * builds the cumulative drop table and the list of unlockable items from the databases. Each
 * Update runs late-init listeners once, advances saves and input, then runs queued and due delayed
 * callbacks, while LateUpdate steps the input skip across frames.
 */
using Rewired;
using Selnoto.PVP;
using MapGenerator;
using MapGenerator.Locales;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class Core : Singleton<Core>
{
    /// <summary>
    /// Holds the current frame's batch while it runs, so a callback queued from inside a callback
    /// lands in callbackQueue and waits for the next Update.
    /// </summary>
    private Queue<System.Action> tempCallbackQueue = new Queue<System.Action>();
    private Queue<System.Action> callbackQueue = new Queue<System.Action>();
    /// <summary>
    /// Timed callbacks are compared against unscaled time, so changes to Time.timeScale do not
    /// delay or speed them up.
    /// </summary>
    private List<DelayedCall> delayedCallbacks = new List<DelayedCall>();

    public int targetFramerate = 60;

    public string[] teamNames = new string[4] { "Team Blue", "Team Red", "Team Green", "Team White" };

    public WeaponDatabase weaponDatabase;
    public PartDatabase partDatabase;
    public AbilityDatabase abilityDatabase;
    public ChapterDatabase chapterDatabase;
    public EnemyDatabase enemyDatabase;
    public RewardDatabase rewardDatabase;
    public CodexDatabase codexDatabase;
    public LocaleManager locationDatabase;
    public PVPDatabase pvpDatabase;
    public GlyphDatabase glyphDatabase;
    public float itemDropRate = .1f;
    public List<ItemDropInfo> dropInfos = new List<ItemDropInfo>();

    public static bool unlockAll = false;
    public static bool unlockAllAbilities = false;

    public Overrides overrides;

    public MapLayoutPreset tutorialMap;

    public MenuSounds menuSounds;

    public ControllerManager controllerManagerPrefab;
    public CCursor cursorManagerPrefab;

    public bool loadLastSeed = false;

    public float basePlayerMovementSpeed = 7f;

    public float maxPlayerMovementSpeed = 10f;

    public float basePlayerHealth = 1f;

    public float singlePlayerHealthMultiplier = 1f;

    public float reassemblyHealth = 1f;

    public float runSpeedModifier = 1.5f;

    public float minAbilityEnergy = 1f;

    public PlayerColor[] playerColors;
    public PlayerColor[] teamColors;

    public Material buildingStencilMaterial = null;
    public Material buildingShapeMaterial = null;

    public GameObject standardLightPrefab = null;
    public Material restrictedAreaMaterial = null;

    public string targetMenu;

    /// <summary>
    /// Sum of all enabled drop rates, rebuilt by CalculateDropRates; it equals the last dropValue
    /// in dropInfos whenever the table has entries.
    /// </summary>
    public float dropRateTotal = 0;

    public bool sendFocusChangedEvent = true;

    public AudioMixerGroup defaultAudioMixerGroup;
    [Range(0, 360)]
    public float defaultAudioSpread;
    public float defaultAudioSpatialBlend = 1f;
    public AudioMixer masterMixer;
    public AnimationCurve volumeValueCurve;

    public Guid sessionGuid;

    private System.Action LateInitializeEvent;
    private bool lateInitialized = false;

    private List<ItemInfo> unlockItems = new List<ItemInfo>();

    /// <summary>
    /// beginInputFrameSkip and _skipInputFrame back skipInputFrame; LateUpdate moves a request from
    /// the first to the second, then clears the second one frame later.
    /// </summary>
    private static bool beginInputFrameSkip;
    private static bool _skipInputFrame;

    private static Action onInitialized;
    private bool initialized = false;

    public static bool showEndCredits = false;

    public static bool returningToSplashScreen = false;

    private struct DelayedCall
    {
        public System.Action callback;
        public float time;
    }

    /// <summary>
    /// Runs the callback in the next Core Update, after callbacks queued before it.
    /// </summary>
    public static void Callback(System.Action callback)
    {
        Instance.callbackQueue.Enqueue(callback);
    }

    /// <summary>
    /// Runs the callback in the first Update where unscaled time reaches now plus time; a time of 0
    /// means the next Update.
    /// </summary>
    public static void Callback(System.Action callback, float time)
    {
        Instance.delayedCallbacks.Add(new DelayedCall() { callback = callback, time = Time.unscaledTime + time });
    }

    public static Coroutine Coroutine(IEnumerator coroutine)
    {
        return Instance.StartCoroutine(coroutine);
    }

    public static void SetTargetFrameRate(int targetFramerate)
    {
        // Zero is mapped to -1, Unity's value for no explicit frame target, so both values leave
        // the frame rate uncapped.
        if (targetFramerate == 0)
            targetFramerate = -1;

        if (targetFramerate == -1)
            Debug.Log("FPS not capped");
        else
            Debug.Log("FPS capped at " + targetFramerate);

        Application.targetFrameRate = targetFramerate;
    }

    public static string SCID { get { return "BD3MENU00"; } }

    public static string titleIdHex { get { return "99DE6B6E"; } }

    public static uint titleIdInt { get { return 0u; } }

    private PlayersManager playersManager;
    private SavesManager savesManager;
    private TitleStateManager stateManager;

    /// <summary>
    /// The getter also reads true whenever returningToSplashScreen is set, and the setter raises
    /// both flags so the skip is visible at once.
    /// </summary>
    public static bool skipInputFrame
    {
        get { return _skipInputFrame || returningToSplashScreen; }
        set { beginInputFrameSkip = _skipInputFrame = value; }
    }

    public static int LocalPlayerCount
    {
        get { return PlayersManager.GetActivePlayerCount(); }
    }

    /// <summary>
    /// Before the first Update the callback is stored and fired there; after that it runs
    /// immediately.
    /// </summary>
    public void CallOnLateInitialize(System.Action callback)
    {
        if (lateInitialized)
        {
            callback();
            return;
        }

        LateInitializeEvent += callback;
    }

    public static void CallAfterInit(System.Action callback)
    {
        if (instance != null && instance.initialized)
            callback();

        onInitialized += callback;
    }

    /// <summary>
    /// initialized becomes true only inside the ControllerManager callback at the end, not when
    /// this method returns.
    /// </summary>
    public void Initialize()
    {
        if (initialized)
            return;

        SetTargetFrameRate(targetFramerate);

        DontDestroyOnLoad(gameObject);

        Application.runInBackground = true;

        AudioCore.Instance.defaultAudioMixerGroup = defaultAudioMixerGroup;
        AudioCore.Instance.defaultSpatialBlend = defaultAudioSpatialBlend;
        AudioCore.Instance.defaultSpread = defaultAudioSpread;

        sessionGuid = Guid.NewGuid();
        Session.Start();

        SteamManager.Initialize(null);
        UserManager.Initialize(null);
        // ControllerManager is initialized only once user storage creation is reported.
        SavesManager.onUserStorageCreated += (bool result) =>
        {
            ControllerManager.Initialize(controllerManagerPrefab);
        };

        Instantiate(cursorManagerPrefab);

        playersManager = gameObject.AddComponent<PlayersManager>();
        playersManager.Initialize();

        savesManager = new SavesManager();
        savesManager.Initialize();

        stateManager = new TitleStateManager();
        stateManager.Initialize();

        // Completion is deferred until ControllerManager is ready; only then are onInitialized
        // listeners invoked and current settings applied.
        ControllerManager.CallAfterInit(() =>
        {
            Debug.Log("Core Initialization Completed");
            initialized = true;
            if (onInitialized != null)
                onInitialized();

            if (Settings.current != null)
                Settings.current.ApplySettings();

            CCursor.instance.isVisible = true;
        });
    }

    void Awake ()
    {
        // A second Core destroys itself before Initialize and leaves the first instance in charge;
        // its OnDestroy skips disposal because initialized stays false.
        if (Core.instance != this && Core.instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        Initialize();
    }

    void Start()
    {
        // Runs in Start rather than Awake; CheckUnlocks depends on the list collected here.
        CalculateDropRates();
        CollectUnlockItems();

        MenuSounds.instance = menuSounds;
    }

    void Update()
    {
        // The late-init event fires once, in the first Update, and is then cleared, so callbacks
        // registered later run immediately.
        if (!lateInitialized)
        {
            lateInitialized = true;
            if (LateInitializeEvent != null)
                LateInitializeEvent();

            LateInitializeEvent = null;
        }

        savesManager.Update();

        CInput.Update();

        // Moving everything into the temporary queue first fixes the batch before any callback
        // runs.
        while (callbackQueue.Count > 0)
        {
            tempCallbackQueue.Enqueue(callbackQueue.Dequeue());
        }

        for (int i = 0; i < delayedCallbacks.Count; i++)
        {
            if (delayedCallbacks[i].time <= Time.unscaledTime)
            {
                tempCallbackQueue.Enqueue(delayedCallbacks[i].callback);
                // Decrementing i makes up for the removal, so the element that shifts into slot i
                // is still checked.
                delayedCallbacks.RemoveAt(i--);
            }
        }

        while (tempCallbackQueue.Count > 0)
        {
            tempCallbackQueue.Dequeue().Invoke();
        }
    }

    void LateUpdate()
    {
        // Example: if skipInputFrame is set during frame N's Update, this LateUpdate turns the
        // request into _skipInputFrame. That flag stays true through frame N+1 and is cleared in
        // that frame's LateUpdate.
        if (beginInputFrameSkip)
        {
            beginInputFrameSkip = false;
            _skipInputFrame = true;
        }
        else if (_skipInputFrame)
        {
            _skipInputFrame = false;
        }
    }

    void OnDestroy()
    {
        // Disposal is skipped unless initialization completed, which covers duplicates destroyed
        // in Awake that never created their managers.
        if (initialized)
        {
            stateManager.Dispose();
            savesManager.Dispose();
        }
    }

    void OnApplicationFocus(bool focusStatus)
    {
        if (sendFocusChangedEvent && onAppFocusChanged != null)
            onAppFocusChanged(focusStatus);
    }

    public static Action<bool> onAppFocusChanged;

    /// <summary>
    /// Builds a cumulative table: each enabled weapon, part and power-up adds its dropRate to the
    /// running total and stores that sum as its dropValue. Example: rates 2, 3 and 5 give
    /// dropValues 2, 5 and 10 with dropRateTotal 10, so each item owns the slice between the
    /// previous sum and its own.
    /// </summary>
    void CalculateDropRates()
    {
        dropRateTotal = 0;

        dropInfos.Clear();

        foreach (var item in weaponDatabase.items)
        {
            if (!item.disabled)
            {
                dropRateTotal += item.dropRate;
                dropInfos.Add(new ItemDropInfo() { dropValue = dropRateTotal, item = item });
            }
        }

        foreach (var item in partDatabase.items)
        {
            if (!item.disabled)
            {
                dropRateTotal += item.dropRate;
                dropInfos.Add(new ItemDropInfo() { dropValue = dropRateTotal, item = item });
            }
        }

        foreach (var powerUp in partDatabase.powerUps)
        {
            if (!powerUp.disabled)
            {
                dropRateTotal += powerUp.dropRate;
                dropInfos.Add(new ItemDropInfo() { dropValue = dropRateTotal, item = powerUp });
            }
        }
    }

    /// <summary>
    /// Keeps only enabled weapons, parts and codex entries with at least one unlock condition, so
    /// CheckUnlocks visits nothing else.
    /// </summary>
    void CollectUnlockItems()
    {
        foreach (var item in weaponDatabase.items)
        {
            if (!item.disabled && item.unlockConditions.Count > 0)
            {
                unlockItems.Add(item);
            }
        }

        foreach (var item in partDatabase.items)
        {
            if (!item.disabled && item.unlockConditions.Count > 0)
            {
                unlockItems.Add(item);
            }
        }

        foreach (var item in codexDatabase.items)
        {
            if (!item.disabled && item.unlockConditions.Count > 0)
            {
                unlockItems.Add(item);
            }
        }
    }

    public void CheckUnlocks()
    {
        foreach (ItemInfo item in unlockItems)
        {
            item.CheckUnlockState();
        }
    }

    public static void Quit()
    {
        Application.Quit();
    }
}
