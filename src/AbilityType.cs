/// <summary>
/// Passive abilities work all the time; active ones are bound to an Ability.Button and used.
/// </summary>
public enum AbilityType
{
	Passive,
	Active
}
