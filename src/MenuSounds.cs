/*
 * Plays a menu sound for a UI event from one shared asset.
 */
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu(menuName = "Asset/Menu Sounds")]
public class MenuSounds : ScriptableObject
{
    /// <summary>
    /// Must be assigned before Play is called; Play dereferences it without a check.
    /// </summary>
    public static MenuSounds instance = null;

    public enum Event
    {
        TitleScreenJoin,
        NewGameContinue,
        LoadGameContinue,
        StartGame,
        LoadingStartGame,
        ResultAllReady,
        Continue,
        Back,
        SwitchUser,
        PlayerJoins,
        PlayerLeaves,
        SelectionChanged,
        SliderClick,
        ChangeLevel,
        ChangeAbility,
        Ready,
        NotReady,
        Pause,
        Unpause,
        Restart,
        Quit,
        OpenPrompt,
        CancelPrompt,
        OpenAbilities,
        OpenCodex,
        CategoryChanged,
        ItemChanged,
        AbilityUpgrade,
        AbilityBind,
        AbilityBound,
        DeleteSave,
        UndoAbility,
        NotEnoughCells,
        LockedPart,
    }

    public bool menuSoundsEnabled = true;
    public AudioMixerGroup mixerGroup;
    /// <summary>
    /// Indexed by Event's numeric value, so entry order must match the enum order; an array shorter
    /// than the enum throws in Play for the later events.
    /// </summary>
    public AudioClip[] clips;

    public static void Play(Event e)
    {
        if (!instance.menuSoundsEnabled) return;
        // An empty slot simply plays nothing.
        if(null == instance.clips[(int)e])
        {
            return;
        }
        AudioCore.Play(instance.clips[(int)e], instance.mixerGroup, 1f, 1f);
    }
}
