/// <summary>
/// Holds the achievement identifiers as string constants, each equal to its own name except ach17,
/// whose value is "17". Events passes the same strings as literals to the Steam stat calls and to
/// PlatformSupport.AchievementManager.UnlockAchievement rather than reading these constants. A
/// value changed here is therefore not picked up there, and the two places must be kept in step by
/// hand.
/// </summary>
public class Achievements
{
	public const string Walk_in_a_park = "Walk_in_a_park";

	public const string Day_at_the_docks = "Day_at_the_docks";

	public const string Fluxisle = "Fluxisle";

	public const string Resistance_is_futile = "Resistance_is_futile";

	public const string Salvation_by_slaughter = "Salvation_by_slaughter";

	/// <summary>
	/// The only constant whose value differs from its name; SendPlayerDeath in Events unlocks this
	/// same "17" value when a player dies on difficulty 1.
	/// </summary>
	public const string ach17 = "17";

	public const string You_can_do_better = "You_can_do_better";

	public const string Not_bad_for_a_can_of_tin = "Not_bad_for_a_can_of_tin";

	public const string Defender_of_Man = "Defender_of_Man";

	public const string Saviour_of_Humanity = "Saviour_of_Humanity";

	public const string Glory_for_Chaos = "Glory_for_Chaos";

	public const string The_power_of_friendship = "The_power_of_friendship";

	public const string Machine_servant = "Machine_servant";

	public const string Automata = "Automata";

	public const string Android = "Android";

	public const string Mr_Roboto = "Mr_Roboto";

	public const string Try_to_have_some_fun = "Try_to_have_some_fun";

	public const string Around_we_go = "Around_we_go";

	public const string Its_a_trap = "Its_a_trap";

	public const string Dodgy = "Dodgy";

	public const string Untouchable = "Untouchable";

	public const string How_is_that_even_possible = "How_is_that_even_possible";

	public const string Trans_organ_Express = "Trans_organ_Express";

	public const string Danger_High_Voltage = "Danger_High_Voltage";

	public const string Gunkata = "Gunkata";

	public const string Mincer = "Mincer";

	public const string Repairbot = "Repairbot";

	public const string Conductor = "Conductor";

	public const string Broadside = "Broadside";

	public const string Would_you_like_a_drink = "Would_you_like_a_drink";

	public const string Nailed_it = "Nailed_it";

	public const string Super_electric = "Super_electric";

	public const string Pacifist = "Pacifist";

	public const string Dangerzone = "Dangerzone";

	public const string Bullet_sponge = "Bullet_sponge";

	public const string Medbots = "Medbots";
}
