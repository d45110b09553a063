/*
 * Holds game options as public fields and moves them between memory, a settings.bdm tag file and
 * the running game. Load and Save use app storage when there is no profile and the current user
 * storage otherwise, and they walk every public field by reflection, with oldValues as the last
 * synced snapshot. Save writes only when a field differs from that snapshot or a key binding
 * changed. It also stores the first Rewired player's Gameplay controller maps in the bindings tag.
 * ApplyBindings turns that tag back into element maps for a player, and ApplySettings pushes the
 * audio, vibration, frame rate and camera values into the game.
 */
using UnityEngine;
using System.Collections;
using System;
using Rewired;
using RFS;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// These settings are stored in players local storage
/// </summary>
public class Settings
{
    /// <summary>
    /// Values last loaded or saved. Save compares against it to decide whether anything changed,
    /// and Load copies fields from it. It is private, so the reflection over public fields skips
    /// it.
    /// </summary>
    Settings oldValues;
    const string GAMESETTINGSFOLDER = "";
    const string SETTINGSFOLDER = "";
    /// <summary>
    /// File name used in both app and user storage.
    /// </summary>
    const string SETTINGSNAME = "settings.bdm";

    public float soundVolume = 1f;
    public float musicVolume = 1f;
    public bool enableCopyrightedMusic = true;

    public string fullscreenResolution = "";
    public string windowedResolution = "";

    public bool enableVibrations = true;
    public bool enableCameraShake = true;
    [PlatformField(PlatformFlags.PC)]
    public bool useXInput = true;

    public bool enableTitleScreen = true;
    public bool enableStoryScreen = true;
    public bool friendlyFireEnabled = true;
    public bool turnToMovementDirection = true;
    public GoreType goreType = GoreType.Normal;

    public bool metamapIntro = false;
    public bool loadoutIntro = false;
    public bool abilityIntro = false;
    public bool tutorialMapPlayed = false;
    
    /// <summary>
    /// Sets maximum frame rate on platforms where this can be set.
    /// </summary>
    public byte fpsLimit;
    /// <summary>
    /// Turns mouse cursor lock to game on or off
    /// </summary>
    public byte mouseLock;

    /// <summary>
    /// Becomes the camera's zoomOutLimit in ApplyInGame.
    /// </summary>
    public float zoomOut;

    public static Settings current {
        // Resolves through SavesManager, so it returns whichever of the user or app settings is
        // active, not a particular instance.
        get { return SavesManager.settings; }
    }

    /// <summary>
    /// Null for app-wide settings and the user storage's profile for user settings; Save uses it to
    /// pick the storage again.
    /// </summary>
    public PlayerProfile profile { get; private set; }
    
    /// <summary>
    /// Loads settings values from standard location using local user id
    /// </summary>
    public void Load(bool userSettings, Action<bool> callback)
    {
        //Create settings for local user
        if (oldValues == null)
        {
            // Created on first use and then reused, so a field missing from a later file keeps the
            // value from the previous load.
            oldValues = new Settings();
        }

        DataStorage storage = null;
        string folder = null;

        if (userSettings == false)
        {
            //Loading settings that are not user related and are stored in the application storage
            profile = null;
            storage = SavesManager.appStorage;
            folder = GAMESETTINGSFOLDER;
        }
        else
        {
            profile = SavesManager.userStorage.profile;
            storage = SavesManager.userStorage;
            folder = SETTINGSFOLDER;
        }

        // Without the chosen storage the callback gets false and the fields keep their current
        // values.
        if(storage == null)
        {
            callback(false);
            return;
        }

        storage.GetData(folder, SETTINGSNAME, (data, op) =>
        {
            BDM tag = null;
            if (op.success)
            {
                // A file that does not read as a tag object counts as missing, so the defaults stay.
                try
                {
                    tag = new BDM(data[0].Value);
                    if (!tag.isObject)
                        tag = null;
                }
                catch (Exception)
                {
                    tag = null;
                }
            }

            //Copy current values to old values and set new values
            foreach (var field in GetType().GetFields())
            {
                // A value found in the file goes into oldValues first, then this instance copies
                // the field from oldValues. A field missing from the file takes oldValues' value,
                // which is the default on a first load. Afterwards oldValues matches this
                // instance, so an immediate Save finds no change.
                if (tag != null && tag.Contains(field.Name))
                {
                    field.SetValue(oldValues, tag.GetValue(field.Name));
                }
                field.SetValue(this, field.GetValue(oldValues));
            }
            // The raw bindings tag is kept. It is applied to active slots right away only if the
            // controller manager is initialized; otherwise ApplyBindings has to run later for it
            // to take effect.
            if (tag != null && tag.Contains("bindings"))
            {
                bindings = tag["bindings"];

                if (ControllerManager.initialized)
                {
                    PlayersManager.CallForActiveSlots((playerSlot) =>
                    {
                        ApplyBindings(playerSlot.input);
                    });
                }
            }

            // Reports true whether or not the file existed or could be read, because missing data
            // just leaves the defaults.
            callback(true);
        });
    }

    /// <summary>
    /// Save settings to the standard location using local user id
    /// </summary>
    public void Save()
    {
        if (oldValues == null)
        {
            oldValues = new Settings();
        }

        // Returns without writing when the storage for this instance's kind is gone: app storage
        // when profile is null, user storage otherwise.
        if(profile == null)
        {
            if (SavesManager.appStorage == null)
                return;
        }
        else
        {
            if (SavesManager.userStorage == null)
                return;
        }


        bool anyChanges = false;
        //try to find any changed data
        var fields = GetType().GetFields();
        foreach (var field in fields)
        {
            // Equals on the boxed values compares by value, and the scan stops at the first
            // difference.
            if (!field.GetValue(this).Equals(field.GetValue(oldValues)))
            {
                anyChanges = true;
                break;
            }
        }
        // A pending key binding change forces a write even when no field changed.
        if (anyChanges || KeyBindingMenu.bindingChanged)
        {
            //Changes happened, try to save changed data
            BDM tag = BDM.Object();

            // The tag stores a version number alongside the fields.
            tag.Set<int>("version", 2);

            //Create a tag that contains all the data
            foreach (var field in fields)
            {
                var value = field.GetValue(this);
                // oldValues is updated as each field is written, so a later Save with no edits
                // writes nothing.
                field.SetValue(oldValues, value);

                // Enum fields are stored as their int value.
                if(CoreUtil.Reflection.IsEnum(value))
                {
                    tag.SetValue(field.Name, (int)value);
                }
                else
                {
                    tag.SetValue(field.Name, value);
                }

            }
            if (bindings == null)
                bindings = BDM.Object();
            tag.Set<BDM>("bindings", bindings);
            
            // Bindings are always read from the first Rewired player's Gameplay maps, whichever
            // slot changed them.
            Player player = ReInput.players.GetPlayer(0);
            foreach (var map in player.controllers.maps.GetAllMapsInCategory("Gameplay"))
            {
                BDM maps = BDM.Array(BDM.Type.Object);
                //Use string for key since its less effort, also we dont need maps that are not created by player
                bindings.Set<BDM>(map.controllerType.ToString().ToLower() + (map.controllerType == Rewired.ControllerType.Joystick ?  player.controllers.GetController<Joystick>(map.controllerId).hardwareTypeGuid.ToString() : ""), maps);

                foreach (var element in map.AllMaps)
                {
                    BDM elementMap = BDM.Object();
                    maps.Add(elementMap);

                    elementMap.Set<byte>("type", (byte)map.controllerType);
                    elementMap.Set<short>("actionId", (short)element.actionId);
                    // axisRange is written only for axis elements; ApplyBindings checks for it to
                    // choose the joystick ElementAssignment constructor.
                    if(element.elementType == ControllerElementType.Axis)
                        elementMap.Set<byte>("axisRange", (byte)element.axisRange);
                    elementMap.Set<byte>("axisContribution", (byte)element.axisContribution);
                    // Keyboard entries store the key code; other controller types store the
                    // element identifier id.
                    elementMap.Set<short>("element", map.controllerType == ControllerType.Keyboard ? (short)element.keyCode : (short)element.elementIdentifierId);
                }
            }
            // The flag is cleared before the bindings are re-applied to every active slot, so the
            // next Save without edits writes nothing.
            if(KeyBindingMenu.bindingChanged)
            {
                KeyBindingMenu.bindingChanged = false;
                PlayersManager.CallForActiveSlots((playerSlot) =>
                {
                    ApplyBindings(playerSlot.input);
                });
            }
            //Save data to standard location using local user id
            DataStorage storage = null;
            string folder = null;
            if (profile == null)
            {
                storage = SavesManager.appStorage;
                folder = GAMESETTINGSFOLDER;
            }
            else
            {
                storage = SavesManager.userStorage;
                folder = SETTINGSFOLDER;
            }
            // The write is asynchronous and errors are only logged. oldValues already holds the
            // new values at this point, so a later Save does not repeat a failed write unless
            // something changes again.
            storage.SubmitData(folder, SETTINGSNAME, tag.GetBytes(), (op) =>
            {
                if(!op.success)
                {
                    Debug.LogError("Settings.Save(): Error: " + op.error);
                }
            });
        }
    }

    /// <summary>
    /// Raw tag of saved bindings keyed by controller; null until a file with bindings is loaded or
    /// a Save runs.
    /// </summary>
    BDM bindings { get; set; }

    /// <summary>
    /// A player with a mouse gets the keyboard and mouse bindings; any other player gets joystick
    /// bindings. Each saved entry either replaces the element map that matches its action and axis
    /// contribution or creates a new one.
    /// </summary>
    public void ApplyBindings(Rewired.Player input)
    {
        if (bindings == null)
            return;

        if (input.controllers.hasMouse)
        {
            //->Apply mouse and keyboard bindings
            var keyboardMap = input.controllers.maps.GetMap(ControllerType.Keyboard, 0, "Gameplay", "Default");
            var mouseMap = input.controllers.maps.GetMap(ControllerType.Mouse, 0, "Gameplay", "Default");

            if (bindings.Contains("keyboard"))
            {
                var kMaps = bindings["keyboard"];
                // Entries already given a saved key are skipped, so an action with two keys gets
                // its second saved key on its second entry.
                var applied = new System.Collections.Generic.HashSet<int>();
                for (int i = 0; i < kMaps.length; ++i)
                {
                    //Remove from opposite map
                    DeleteActionMap(mouseMap, kMaps[i].GetShortValue("actionId", 0), (Pole)kMaps[i].GetByteValue("axisContribution", 0));
                    var actionMap = GetActionMap(keyboardMap, kMaps[i].GetShortValue("actionId", 0), (Pole)kMaps[i].GetByteValue("axisContribution", 0), applied);
                    if (actionMap != null)
                    {
                        keyboardMap.ReplaceElementMap(new ElementAssignment((KeyCode)kMaps[i].GetShortValue("element", 0), ModifierKeyFlags.None, kMaps[i].GetShortValue("actionId", 0), (Pole)kMaps[i].GetByteValue("axisContribution", 0), actionMap.id));
                    }
                    else
                    {
                        keyboardMap.CreateElementMap(new ElementAssignment((KeyCode)kMaps[i].GetShortValue("element", 0), ModifierKeyFlags.None, kMaps[i].GetShortValue("actionId", 0), (Pole)kMaps[i].GetByteValue("axisContribution", 0)), out actionMap);
                    }
                    // Newly created maps are recorded too. With three saved keys for an action
                    // that has two maps, the first two entries replace those maps and the third
                    // creates a new one.
                    applied.Add(actionMap.id);
                }
            }
            if (bindings.Contains("mouse"))
            {
                var mMaps = bindings["mouse"];
                for (int i = 0; i < mMaps.length; ++i)
                {
                    //Remove from opposite map
                    DeleteActionMap(keyboardMap, mMaps[i].GetShortValue("actionId", 0), (Pole)mMaps[i].GetByteValue("axisContribution", 0));
                    // Mouse entries use no skip set, so several entries for the same action and
                    // pole all replace the first matching map.
                    var actionMap = GetActionMap(mouseMap, mMaps[i].GetShortValue("actionId", 0), (Pole)mMaps[i].GetByteValue("axisContribution", 0));
                    if (actionMap != null)
                    {
                        mouseMap.ReplaceElementMap(new ElementAssignment((int)mMaps[i].GetShortValue("element", 0), mMaps[i].GetShortValue("actionId", 0), (Pole)mMaps[i].GetByteValue("axisContribution", 0), actionMap.id));
                    }
                    else
                    {
                        mouseMap.CreateElementMap(new ElementAssignment((int)mMaps[i].GetShortValue("element", 0), mMaps[i].GetShortValue("actionId", 0), (Pole)mMaps[i].GetByteValue("axisContribution", 0)));
                    }
                }
            }
        }
        else
        {
            //->Apply joystick bindings
            System.Collections.Generic.IEnumerable<ControllerMap> maps = input.controllers.maps.GetAllMapsInCategory("Gameplay", Rewired.ControllerType.Joystick);
            ControllerMap map = null;
            // After the loop, map holds the last joystick Gameplay map, or null when there is
            // none.
            foreach(var m in maps)
            {
                map = m;
            }
            // Only the first joystick's bindings are applied, and only when a joystick is
            // assigned.
            if(input.controllers.Joysticks.Count > 0 && bindings.Contains("joystick" + input.controllers.Joysticks[0].hardwareTypeGuid.ToString()) && map != null)
            {
                var kMaps = bindings["joystick" + input.controllers.Joysticks[0].hardwareTypeGuid.ToString()];
                for (int i = 0; i < kMaps.length; ++i)
                {
                    // The saved action id is resolved through Rewired's mapping, and the resolved
                    // action's id is used from here on.
                    var action = ReInput.mapping.GetAction(kMaps[i].GetShortValue("actionId", 0));
                    var actionMap = GetActionMap(map, action.id, (Pole)kMaps[i].GetByteValue("axisContribution", 0));
                    if (actionMap != null)
                    {
                        // Entries that carry axisRange, which are written only for axis elements,
                        // use the constructor that takes the range.
                        if (kMaps[i].Contains("axisRange"))
                            map.ReplaceElementMap(new ElementAssignment((int)kMaps[i].GetShortValue("element", 0), (AxisRange)kMaps[i].GetByteValue("axisRange", 0), action.id, (Pole)kMaps[i].GetByteValue("axisContribution", 0), actionMap.id));
                        else
                            map.ReplaceElementMap(new ElementAssignment((int)kMaps[i].GetShortValue("element", 0), action.id, (Pole)kMaps[i].GetByteValue("axisContribution", 0), actionMap.id));
                    }
                    else
                    {
                        if (kMaps[i].Contains("axisRange"))
                            map.CreateElementMap(new ElementAssignment((int)kMaps[i].GetShortValue("element", 0), (AxisRange)kMaps[i].GetByteValue("axisRange", 0), action.id, (Pole)kMaps[i].GetByteValue("axisContribution", 0)));
                        else
                            map.CreateElementMap(new ElementAssignment((int)kMaps[i].GetShortValue("element", 0), action.id, (Pole)kMaps[i].GetByteValue("axisContribution", 0)));
                    }
                }
            }
        }
    }

    
    /// <summary>
    /// Returns the first element map with the given action and pole whose id is not in skip, or
    /// null when none match.
    /// </summary>
    ActionElementMap GetActionMap(ControllerMap map, int actionId, Pole axisContribution, System.Collections.Generic.HashSet<int> skip = null)
    {
        foreach (var mapping in map.AllMaps)
        {
            if (mapping.actionId == actionId && mapping.axisContribution == axisContribution && (skip == null || !skip.Contains(mapping.id)))
            {
                return mapping;
            }
        }
        return null;
    }
    void DeleteActionMap(ControllerMap map, int actionId, Pole axisContribution)
    {
        // Removes at most one element map, the first match.
        var m = GetActionMap(map, actionId, axisContribution);
        if (m != null)
        {
            map.DeleteElementMap(m.id);
        }
    }

    /// <summary>
    /// Applies the fetched settings
    /// </summary>
	public void ApplySettings()
    {
        AudioCore.soundVolume = soundVolume;
        AudioCore.musicVolume = musicVolume;
        Singleton<MusicPlayer>.Instance.enableCopyrightedMusic = enableCopyrightedMusic;
        Singleton<MusicPlayer>.Instance.UpdatePlaylist();
        // The vibration flag is set through Core.Callback after a 0.1 second delay.
        Core.Callback(() =>
        {
            Singleton<GamepadManager>.Instance.vibrationsEnabled = enableVibrations;
        }, 0.1f);
        // fpsLimit is a byte, so the target frame rate passed in is between 0 and 255.
        Core.SetTargetFrameRate(fpsLimit);
        ApplyInGame();
    }

    /// <summary>
    /// Applies the settings affecting ingame content.
    /// </summary>
    public void ApplyInGame()
    {
        // Without a running Game the camera value is skipped until ApplyInGame is called while one
        // exists.
        if (!Singleton<Game>.Exists) return;
        Singleton<CameraController>.Instance.zoomOutLimit = zoomOut;
    }
}
