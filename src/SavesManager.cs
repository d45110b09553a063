/*
 * Keeps a player's saves, settings and user data in two storages: an app-wide one created from
 * appStorageProfile, and one for the main profile that can save. Each storage is set up by a chain
 * of asynchronous steps. App storage is followed by app settings, and user storage by user data,
 * user settings and the list of save files in the Saves folder. Each chain has a status field and
 * a callback delegate: the WaitFor methods answer at once when the status is Done, and otherwise
 * queue the callback, which is invoked once with the result and then cleared. Initialize
 * subscribes to PlayersManager user and profile events so that user storage is rebuilt or user
 * settings are dropped as players change, and the first Update starts app storage. A save file
 * holds a SaveInfo tag followed by the SaveData tag, and the in-memory SaveInfos are kept newest
 * first.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;

/// <summary>
/// Manages a set of files for saving a players progress.
/// A save file is slightly modified binary tag file.
/// </summary>
public class SavesManager
{
    /// <summary>
    /// If true, saving will be ignored
    /// </summary>
    public static bool disableSaving = false;
    /// <summary>
    /// Folder inside user storage where every save file is listed, read, written and deleted.
    /// </summary>
    const string SAVEFOLDER = "Saves";
    static SavesManager instance;
    /// <summary>
    /// Set by Initialize and null until then; SaveGame goes through it when it has to generate a
    /// new file name.
    /// </summary>
    public static SavesManager Instance { get { return instance; } }

    /// <summary>
    /// Contains save file informations. Should be sorted by SaveInfo.lastSaved from newest to oldest.
    /// </summary>
    public static List<SaveInfo> saveInfos = new List<SaveInfo>();
    public static Settings settings
    {
        get
        {
            // User settings take priority once loaded. Before a profile's settings load, or after
            // ClearUserSettings, the app-wide settings from LoadSettings are returned, and those
            // are null until app storage is ready.
            return userSettings == null ? localSettings : userSettings;
            
        }
    }

    /// <summary>
    /// If creation has finished, the callback runs at once with whether app storage exists.
    /// Otherwise it is added to onAppStorageCreated, which fires once with the outcome. After the
    /// retries give up the status goes back to NotStarted, so later callbacks wait for the next
    /// CreateAppStorage run.
    /// </summary>
    public static void WaitForAppStorage(Action<bool> callback)
    {
        Debug.Log("WaitForAppStorage: " + appStorageCreationDone);
        if(appStorageCreationDone == ProgressStatus.Done)
        {
            callback(appStorage != null);
        }
        else
        {
            onAppStorageCreated += callback;
        }
    }
    
    /// <summary>
    /// Any existing app storage is disposed before a new one is requested. The retry counter is
    /// reset here, so each creation run gets a first attempt plus three retries.
    /// </summary>
    static void CreateAppStorage()
    {
        if(appStorage != null)
        {
            appStorage.Dispose();
            appStorage = null;
        }

        appStorageCreationDone = ProgressStatus.InProgress;
        appStorageCreationRetries = 0;
        RFS.DataStorage.CreateStorage(appStorageProfile, CreateAppStorageResult);
    }
    /// <summary>
    /// On success the storage is kept and app settings are loaded; the status only becomes Done
    /// when those finish. On failure, retry counts 0, 1 and 2 each start a new attempt with the
    /// same profile, so the fourth failure sends false to waiters and resets the status to
    /// NotStarted.
    /// </summary>
    static void CreateAppStorageResult(RFS.DataStorage ds, AsyncResult op)
    {
        if (op.success)
        {
            appStorage = ds;
            LoadSettings();
        }
        else
        {
            if (appStorageCreationRetries < 3)
            {
                ++appStorageCreationRetries;
                RFS.DataStorage.CreateStorage(appStorageProfile, (ds2, op2) => { CreateAppStorageResult(ds2, op2); });
            }
            else
            {
                appStorageCreationDone = ProgressStatus.NotStarted;
                if (onAppStorageCreated != null)
                    onAppStorageCreated(false);
                onAppStorageCreated = null;
            }
        }
    }
    /// <summary>
    /// The status becomes Done and waiters get true whatever Settings.Load reports, because storage
    /// exists at this point; a missing or unreadable settings file just leaves the defaults.
    /// </summary>
    static void LoadSettings()
    {
        localSettings = new Settings();
        localSettings.Load(false, (success) =>
        {
            appStorageCreationDone = ProgressStatus.Done;
            if (onAppStorageCreated != null)
                onAppStorageCreated(true);
            onAppStorageCreated = null;
        });
    }
    /// <summary>
    /// Same pattern as WaitForAppStorage, but it replays the stored result, which is false when
    /// user data or user settings failed to load.
    /// </summary>
    public static void WaitForUserStorage(Action<bool> callback)
    {
        if (userStorageCreationDone == ProgressStatus.Done)
        {
            callback(userStorageCreationResult);
        }
        else
        {
            onUserStorageCreated += callback;
        }
    }
    /// <summary>
    /// Second stage of user storage setup: user data, then user settings from the same storage,
    /// then the save list. If either load fails, the save list is reported as failed and user
    /// storage waiters get false. On success the status becomes Done once LoadSaveInfoList has been
    /// started, and its query may still be running, so callers that need the list use
    /// WaitForSaveList.
    /// </summary>
    static void LoadUserData()
    {
        userData = new UserData();
        userData.Load((success) =>
        {
            if(success)
            {
                userSettings = new Settings();
                userSettings.Load(true, (success2) =>
                {
                    if(success2)
                    {
                        // User settings are applied before the save list loads, so they take
                        // effect even if listing the saves fails.
                        userSettings.ApplySettings();
                        LoadSaveInfoList();
                    }
                    else
                    {
                        OnSaveListLoadingDone(false);
                    }
                    userStorageCreationDone = ProgressStatus.Done;
                    userStorageCreationResult = success2;
                    if (onUserStorageCreated != null)
                        onUserStorageCreated(success2);
                    onUserStorageCreated = null;
                });
            }
            else
            {
                OnSaveListLoadingDone(false);
                userStorageCreationDone = ProgressStatus.Done;
                userStorageCreationResult = success;
                if (onUserStorageCreated != null)
                    onUserStorageCreated(success);
                onUserStorageCreated = null;
            }
        });
    }
    static void OnUserSignedOut(int userId)
    {
        // Settings are cleared only when the signed-out user owns the profile of the current user
        // settings; other users signing out change nothing.
        if (userSettings != null && XboxExt.GetUserId(userSettings.profile.slot) == userId)
        {
            ClearUserSettings();
        }
    }
    /// <summary>
    /// With userSettings null, Settings.current resolves to localSettings, which are then applied.
    /// User storage and the save list are not touched here.
    /// </summary>
    public static void ClearUserSettings()
    {
        userData = null;
        if (userSettings != null)
        {
            userSettings = null;
            Settings.current.ApplySettings();
        }
    }
    static void OnUserSignOutStarted(int userId, SOD deferral)
    {
    }
    static void OnUserSignedIn(int userId)
    {
        // Storage is rebuilt only when the signed-in user is the main user.
        if (PlayersManager.mainUserId == userId)
        {
            StartUserStorageCreation(PlayersManager.mainSlot.profile);
        }
    }
    static void OnMainSlotChanged(PlayerSlot oldMainSlot)
    {
        // If the new main slot has a profile that can save and the current storage belongs to
        // another profile or does not exist, new user storage is started and the sign-out check
        // below is skipped.
        if(PlayersManager.mainSlot != null && PlayersManager.mainSlot.profile.canSave)
        {
            //User logged in to a profile, try to load these
            if(userStorage == null || userStorage.profile != PlayersManager.mainSlot.profile)
            {
                StartUserStorageCreation(PlayersManager.mainSlot.profile);
                return;
            }
        }
        if(PlayersManager.mainUserId == -1)
        {
            //Main player signed out, dispose user storage
            DisposeUserStorage();
        }
    }
    static void OnProfileChanged(PlayerSlot slot)
    {
        // Only the active main slot is handled: a real user id reloads that profile's storage,
        // while an id of -1 takes the default-profile branch.
        if(slot.isMain && slot.isActive)
        {
            if(PlayersManager.mainUserId != -1)
            {
                //Player logged into some profile, reload it
                StartUserStorageCreation(PlayersManager.mainSlot.profile);
            }
            else
            {
                //Player logged into default profile
                DisposeUserStorage();
            }
        }
    }
    static void DisposeUserStorage()
    {
    }

    public static void StartUserStorageCreation(PlayerProfile profile)
    {
        DisposeUserStorage();
        // The status is marked in progress before the asynchronous request so WaitForUserStorage
        // queues callbacks instead of replaying an older result.
        userStorageCreationDone = ProgressStatus.InProgress;
        CreateUserStorage(profile);
    }
    /// <summary>
    /// Retries use the main slot's current profile, not the one passed in. The counter goes up
    /// before the check, so the attempt that raises it to 3 ends the run: waiters get false and the
    /// status returns to NotStarted.
    /// </summary>
    static void CreateUserStorage(PlayerProfile profile)
    {
        Debug.Log("Creating storage for user: " + profile.name);
        RFS.DataStorage.CreateStorage(profile, (ds, op) =>
        {
            if(op.success)
            {
                userStorage = ds;
                LoadUserData();
            }
            else
            {
                userStorageCreationRetries++;
                if (userStorageCreationRetries < 3)
                {
                    CreateUserStorage(PlayersManager.mainSlot.profile);
                }
                else
                {
                    userStorageCreationDone = ProgressStatus.NotStarted;
                    userStorageCreationResult = false;
                    if (onUserStorageCreated != null)
                        onUserStorageCreated(false);
                    onUserStorageCreated = null;
                }
            }
        });
    }

    /// <summary>
    /// Stores the outcome, fires every queued save-list callback once and clears them, so later
    /// waiters are answered directly by WaitForSaveList.
    /// </summary>
    static void OnSaveListLoadingDone(bool success)
    {
        saveListLoadingResult = success;
        saveListLoadingDone = ProgressStatus.Done;
        if (onSaveListLoaded != null)
            onSaveListLoaded(success);
        onSaveListLoaded = null;
    }

    public static void WaitForSaveList(Action<bool> callback)
    {
        if(saveListLoadingDone == ProgressStatus.Done)
        {
            callback(saveListLoadingResult);
        }
        else
        { 
            onSaveListLoaded += callback;
        }
    }

    /// <summary>
    /// Returns amount of save in save file directory. This is only valid after the save list has been loaded.
    /// </summary>
    public static int saveCount
    {
        get
        {
            // Counts the SaveInfo entries in memory, which includes entries that SaveGame
            // inserted.
            if (saveInfos == null)
                return 0;
            return saveInfos.Count;
        }
    }
    /// <summary>
    /// Returns amount of save files that are admissable.
    /// </summary>
    public static int saveSlotsLeft
    {
        // With 100 slots and 103 saves this gives 0 rather than -3.
        get { return Mathf.Max(0, numOfSaveSlots - saveCount); }
    }

    /// <summary>
    /// Clears the list of save infos
    /// </summary>
    public static void ClearSaveInfoList()
    {
        // Resetting the status makes WaitForSaveList queue callbacks until the next
        // OnSaveListLoadingDone.
        saveListLoadingDone = ProgressStatus.NotStarted;
        if (saveInfos != null)
            saveInfos.Clear();
    }
    static void SortSaves()
    {
        if (saveInfos == null)
            return;
        // Sorts by lastSaved, newest first: a later time returns -1 and goes first, so a save from
        // the 5th comes before one from the 3rd. List.Sort is not stable, so saves with equal
        // times may swap places.
        saveInfos.Sort((a, b) =>
        {
            if (a.lastSaved == b.lastSaved)
                return 0;
            else if (a.lastSaved < b.lastSaved)
                return 1;
            return -1;
        });
    }
    
    /// <summary>
    /// Clears old entries, lists the Saves folder, keeps names ending in .save and reads them all
    /// in one request. Files that SaveInfo.SetBytes rejects are dropped without failing the list,
    /// and an empty folder still counts as success.
    /// </summary>
    static void LoadSaveInfoList()
    {
        ClearSaveInfoList();
        if(SavesManager.userStorage == null)
        {
            Debug.Log("LoadSaveInfoList: No UserStorage");
            OnSaveListLoadingDone(false);
            return;
        }
        userStorage.QueryDataInfo(SAVEFOLDER, null, (infos, result) =>
        {
            if (result.success)
            {
                List<string> saveFiles = new List<string>();
                foreach (var name in infos)
                {
                    if(IsSaveFile(name.name))
                    {
                        saveFiles.Add(name.name);
                    }
                }
                if(saveFiles.Count == 0)
                {
                    OnSaveListLoadingDone(true);
                }
                else
                {
                    userStorage.GetData(SAVEFOLDER, saveFiles.ToArray(), (data, op) =>
                    {
                        if (op.success)
                        {
                            foreach (var kvp in data)
                            {
                                SaveInfo info = new SaveInfo();
                                info.file = kvp.Key;
                                if (info.SetBytes(kvp.Value))
                                {
                                    saveInfos.Add(info);
                                }
                            }
                            SortSaves();
                            OnSaveListLoadingDone(true);
                        }
                        else
                        {
                            OnSaveListLoadingDone(false);
                        }
                    });
                }
            }
            else
            {
                OnSaveListLoadingDone(false);
            }
        });
    }
    static bool IsSaveFile(string fileName)
    {
        // Case-sensitive suffix check, so a name ending in .SAVE is ignored.
        return fileName.EndsWith(".save");
    }
    /// <summary>
    /// Builds names from the formatted current UTC date and a two-digit counter, raising the
    /// counter until no entry in saveInfos has that name. Only in-memory infos are compared, so the
    /// list is expected to be loaded first. A counter past 99 prints three digits.
    /// </summary>
    string CreateUniqueSaveFileName()
    {
        var id = 0;
        var date = DateTime.UtcNow.ToString("yyyMMdd");
        string fileName = null;
        while (true)
        {
            fileName = date + "_" + id.ToString("D2") + ".save";
            var same = false;
            foreach (var si in saveInfos)
            {
                if (si.file == fileName)
                {
                    same = true;
                    break;
                }
            }
            if (same)
                ++id;
            else
                break;
        }
        return fileName;
    }

    /// <summary>
    /// Creates a save struct that can be passed into SaveGame function
    /// </summary>
    public static SaveData CreateNewSave(int difficulty, bool friendlyFire = true)
    {
        SaveData save = new SaveData();
        // A null file makes the first SaveGame call generate a unique name.
        save.file = null;
        save.profile = PlayersManager.mainSlot.profile;
        save.isNewSave = true;

        var diff = ChapterDatabase.GetDifficultyInfo(difficulty);

        save.difficultyLevel = difficulty;
        // Friendly fire is forced on when the difficulty does not offer the toggle; otherwise the
        // caller's choice is used. For example, friendlyFireToggle false with friendlyFire false
        // gives true.
        save.friendlyFireEnabled = !diff.friendlyFireToggle || friendlyFire;
        save.fuel = diff.startFuel;

        // Each locale gets one SaveLocationData, in locale order, with a seed drawn from [0,
        // int.MaxValue); the draws happen between RandomUtil.InitState and RevertState.
        RandomUtil.InitState();
        foreach (var loc in MapGenerator.Locales.LocaleManager.Instance.locales)
        {
            var locSave = new SaveLocationData();
            locSave.seed = UnityEngine.Random.Range(0, int.MaxValue);
            save.locations.Add(locSave);
        }
        RandomUtil.RevertState();

        // Per-slot info is reset for the new game; SaveGame later copies the slot levels from it.
        foreach (var slot in PlayersManager.Instance.playerSlots)
        {
            slot.info.Clear();
        }
        return save;
    }
    /// <summary>
    /// Save game to the disk
    /// </summary>
    /// <param name="save">Save file that will be saved. If save.file is null or "" a new save file will be created</param>
    public static void SaveGame(SaveData save)
    {
        // Returns quietly when saving is disabled or there is no user storage; the caller gets no
        // error in either case.
        if (disableSaving)
            return;
        if (userStorage == null)
            return;
        //Set save.file to unique name, if its not defined
        if (string.IsNullOrEmpty(save.file))
        {
            // The generated name is written back into save, so later saves of the same SaveData
            // overwrite the same file.
            save.file = Instance.CreateUniqueSaveFileName();
        }
        //Save.file name is set, try to save it to file
        //Find the SaveInfo that we will update, if we can't, we need to create a new one
        SaveInfo info = null;
        // An existing info is updated in place. Otherwise a new one goes to the front, which
        // already fits the newest-first order before SortSaves runs.
        foreach (var si in saveInfos)
        {
            if (si.file == save.file)
            {
                info = si;
                break;
            }
        }
        if (info == null)
        {
            //This save file is new one, so we need to insert it to saveInfos list
            info = new SaveInfo();
            info.file = save.file;
            saveInfos.Insert(0, info);
        }
        info.locationID = save.locationID;
        info.difficulty = save.difficultyLevel;
        info.lastSaved = DateTime.UtcNow;
        // Expects at least four player slots and copies their levels in slot order 0 to 3.
        for (int i = 0; i < 4; ++i)
        {
            info.levels[i] = PlayersManager.Instance.playerSlots[i].info.level;
        }
        //Since we updated save.lastSaved time, sort saves so latest is first and oldest is last
        SortSaves();


        //Write the save info followed by the save data and submit the file
        var stream = new MemoryStream();
        // The stream holds the SaveInfo tag and then the SaveData tag. The list loader passes the
        // whole file to SaveInfo.SetBytes, and LoadGame reads the first tag before loading the
        // save.
        BDM tag = info.GetTag();
        tag.Save(stream, false);
        BDM saveTag = save.GetTag();
        saveTag.Save(stream, false);
        stream.Flush();
        // The write is fire-and-forget: the in-memory SaveInfo is already updated even if it
        // fails, and a failure is only logged.
        SavesManager.userStorage.SubmitData(SAVEFOLDER, save.file, stream.GetBuffer(), (op) =>
        {
            if (!op.success)
            {
                Debug.Log("SaveGame failed: " + op.errorCode);
            }
        });
    }

    /// <summary>
    /// Loads save from given file
    /// </summary>
    /// <param name="file">File to load</param>
    /// <param name="callback">Receives the loaded save, or null if loading failed</param>
    public static void LoadGame(string file, System.Action<SaveData> callback)
    {
        Debug.Log("Loading save: " + file);
        // The callback gets null when there is no user storage or the read fails.
        if (userStorage == null)
        {
            callback(null);
            return;
        }

        userStorage.GetData(SAVEFOLDER, file, (data, op) =>
        {
            if (op.success)
            {
                SaveData save = new SaveData();
                save.file = file;
                save.profile = SavesManager.userStorage.profile;

                // Only the first returned entry is used. The first BDM read consumes the SaveInfo
                // header, so the second one starts at the SaveData tag.
                var stream = new MemoryStream(data[0].Value);
                var tag = new BDM(stream, false);
                save.Load(new BDM(stream, true));

                Debug.Log("Save '" + file + "' Loaded");
                callback(save);
            }
            else
            {
                Debug.Log("Loading save failed: [0x" + op.errorCode.ToString("X") + "]");
                callback(null);
            }
        });
    }
    
    /// <summary>
    /// Deletes save file. If saveInfos are loaded, this will also remove save info from list
    /// </summary>
    public static void DeleteSave(string file, Action<bool> callback = null)
    {
        Debug.Log("Deleting save:" + file);

        // The in-memory entry is removed before the delete request, so the list stops showing it
        // even if deletion fails.
        for (int i = 0; i < saveCount; ++i)
        {
            if (saveInfos[i].file == file)
            {
                //clear the save info
                saveInfos.RemoveAt(i);
                break;
            }
        }
        SavesManager.userStorage.DeleteData(SAVEFOLDER, file, (op) =>
        {
            Debug.Log("Delete Save Result: " + (op.success ? "success" : "failed"));
            if(callback != null)
                callback(op.success);
        });
    }
    public static void DeleteSave(SaveInfo info, Action<bool> callback)
    {
        DeleteSave(info.file, callback);
    }
    public static void UpdateProgress(float progress)
    {
        // Skipped when players cannot save. Otherwise progress is recorded under the session's
        // difficulty and the new total is sent as an event.
        if (!PlayersManager.canSave)
            return;
        userData.UpdateProgress(Session.current.difficultyLevel, progress);
        // Send progress change
        CoreUtil.Events.SendProgress(userData.totalProgress);
    }

    /// <summary>
    /// Status of the chain CreateAppStorage, then LoadSettings; WaitForAppStorage reads it.
    /// </summary>
    static ProgressStatus appStorageCreationDone = ProgressStatus.NotStarted;
    static int appStorageCreationRetries = 0;
    static System.Action<bool> onAppStorageCreated;
    static Settings localSettings;

    /// <summary>
    /// Profile used by every app storage creation attempt, retries included.
    /// </summary>
    public static PlayerProfile appStorageProfile;
    public static RFS.DataStorage appStorage;


    #region UserStorageStuff
    public static RFS.DataStorage oldUserStorage;
    public static RFS.DataStorage userStorage;
    static ProgressStatus userStorageCreationDone = ProgressStatus.NotStarted;
    /// <summary>
    /// Result that WaitForUserStorage replays once the status is Done.
    /// </summary>
    static bool userStorageCreationResult = false;
    static int userStorageCreationRetries = 0;
    public static System.Action<bool> onUserStorageCreated;
    public static UserData userData;
    static Settings userSettings;
    #endregion

    #region SaveInfos
    /// <summary>
    /// Status of the save-list load; ClearSaveInfoList resets it and OnSaveListLoadingDone sets it
    /// to Done.
    /// </summary>
    static ProgressStatus saveListLoadingDone = ProgressStatus.NotStarted;
    static bool saveListLoadingResult = false;
    static System.Action<bool> onSaveListLoaded;
    #endregion

    public static bool AmFullyInitialized()
    {
        return true;
    }

    /// <summary>
    /// Calls the callback once the save manager is fully initialized
    /// </summary>
    public static void CallAfterInit(System.Action callback)
    {
        // Callbacks queued here run in order inside Initialize, after its event handlers are
        // attached.
        if(instance != null && instance.initialized)
        {
            callback();
        }
        else
        {
            initCallbackQueue.Enqueue(callback);
        }
    }
    static Queue<System.Action> initCallbackQueue = new Queue<System.Action>();
    private bool initialized = false;
    private bool lateInitialized = false;
    /// <summary>
    /// Only the first call has any effect: it publishes this object as Instance, subscribes to the
    /// PlayersManager events, then drains the CallAfterInit queue. App storage is created later,
    /// from Update.
    /// </summary>
    public void Initialize()
    {
        if (initialized)
            return;
        initialized = true;
        instance = this;
        PlayersManager.onUserSignedIn += OnUserSignedIn;
        PlayersManager.onUserSignedOut += OnUserSignedOut;
        PlayersManager.onUserSignOutStarted += OnUserSignOutStarted;
        PlayersManager.onMainSlotChanged += OnMainSlotChanged;
        PlayersManager.onProfileChanged += OnProfileChanged;
        while (initCallbackQueue.Count > 0)
        {
            initCallbackQueue.Dequeue()();
        }
    }
    public void Dispose()
    {

    }

    void LateInitialize()
    {
        CreateAppStorage(); 
    }

    public void Update()
    {
        // AmFullyInitialized returns true, so the first Update runs LateInitialize and starts app
        // storage creation; later calls do nothing.
        if(!lateInitialized && SavesManager.AmFullyInitialized())
        {
            lateInitialized = true;
            LateInitialize();
        }
    }

    /// <summary>
    /// Upper bound read by saveSlotsLeft.
    /// </summary>
    public const int numOfSaveSlots = 100;
}
