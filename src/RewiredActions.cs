/*
 * Holds Rewired action ids as integer constants, so code can refer to actions by name instead of
 * raw numbers. Each value must equal the id that Rewired's input data gives the action. The
 * ActionIdFieldInfo attribute on each constant records its category and display name. The
 * constants are const, so callers compile the number into their own code, and changing a value
 * means rebuilding the code that uses it. The ids are not in declaration order, and the values 19
 * to 23 and 38 are not assigned here.
 */
using Rewired;
using Rewired.Dev;

public static class RewiredActions {
    /// <summary>
    /// Category0 holds ids 42 to 44, which are declared first although they are the highest of this
    /// group.
    /// </summary>
    [ActionIdFieldInfo(categoryName = "Category0", friendlyName = "JoinGame")]
    public const int JoinGame = 0x2a;
    [ActionIdFieldInfo(categoryName = "Category0", friendlyName = "SwitchController")]
    public const int SwitchController = 0x2b;
    [ActionIdFieldInfo(categoryName = "Category0", friendlyName = "InitialJoinGame")]
    public const int InitialJoinGame = 0x2c;
    /// <summary>
    /// The Gameplay ids run 4 to 18 in order, then jump to 24, 25 and 45.
    /// </summary>
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "FireLeft")]
    public const int FireLeft = 4;
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "FireRight")]
    public const int FireRight = 5;
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "ReloadLeft")]
    public const int ReloadLeft = 6;
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "ReloadRight")]
    public const int ReloadRight = 7;
    /// <summary>
    /// The X and Y parts of movement and aim are separate ids, 8 and 9 for movement and 10 and 11
    /// for aim.
    /// </summary>
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "MoveX")]
    public const int MoveX = 8;
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "MoveY")]
    public const int MoveY = 9;
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "AimX")]
    public const int AimX = 10;
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "AimY")]
    public const int AimY = 11;
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Interact")]
    public const int Interact = 12;
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Ability0")]
    public const int Ability0 = 13;
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Ability1")]
    public const int Ability1 = 14;
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Ability2")]
    public const int Ability2 = 15;
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Cruise")]
    public const int Cruise = 16;
    /// <summary>
    /// 0x11 is 17 and 0x12 is 18, which continue straight on from Cruise's 16.
    /// </summary>
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Pause")]
    public const int Pause = 0x11;
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Map")]
    public const int Map = 0x12;
    /// <summary>
    /// NextLoadout 24 and PrevLoadout 25 skip the values 19 to 23.
    /// </summary>
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "NextLoadout")]
    public const int NextLoadout = 0x18;
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "PrevLoadout")]
    public const int PrevLoadout = 0x19;
    /// <summary>
    /// Melee is 45, which lies numerically between InitialJoinGame 44 and PreviewX 46.
    /// </summary>
    [ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Melee")]
    public const int Melee = 0x2D;
    /// <summary>
    /// The Menu ids 0 to 3 are the lowest in the class, so Continue is the zero action id.
    /// </summary>
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Continue")]
    public const int Continue = 0;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Back")]
    public const int Back = 1;
    /// <summary>
    /// The display name has a space although the constant name does not; only the attribute carries
    /// the display text.
    /// </summary>
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Next Category")]
    public const int NextCategory = 2;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Previous Category")]
    public const int PrevCategory = 3;
    /// <summary>
    /// Up through Bind use consecutive decimal ids 26 to 32.
    /// </summary>
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Up")]
    public const int Up = 26;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Down")]
    public const int Down = 27;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Left")]
    public const int Left = 28;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Right")]
    public const int Right = 29;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Help")]
    public const int Help = 30;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Undo")]
    public const int Undo = 31;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Bind")]
    public const int Bind = 32;
    /// <summary>
    /// ScrollX is 37 while ScrollY is 33, so the X id is higher than the Y id here.
    /// </summary>
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "ScrollX")]
    public const int ScrollX = 0x25;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "ScrollY")]
    public const int ScrollY = 0x21;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "DeleteSave")]
    public const int DeleteSave = 0x22;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "AbilityMenu")]
    public const int AbilityMenu = 0x23;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "CodexMenu")]
    public const int CodexMenu = 0x24;
    /// <summary>
    /// NodeX 39 and NodeY 40 leave 38 unassigned.
    /// </summary>
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "NodeX")]
    public const int NodeX = 0x27;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "NodeY")]
    public const int NodeY = 0x28;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "SignIn")]
    public const int SignIn = 0x29;
    /// <summary>
    /// PreviewX 46 and StartGame 47 are the highest ids in the class.
    /// </summary>
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "PreviewX")]
    public const int PreviewX = 0x2E;
    [ActionIdFieldInfo(categoryName = "Menu", friendlyName = "StartGame")]
    public const int StartGame = 0x2F;
}
