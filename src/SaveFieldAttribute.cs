using System;

/// <summary>
/// Key a field is saved under instead of its name (PlayerStats uses short keys such as
/// "fDamage").
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class SaveFieldAttribute : Attribute
{
	public string key;

	public SaveFieldAttribute(string key)
	{
		this.key = key;
	}
}
