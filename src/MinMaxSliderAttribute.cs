using System;
using UnityEngine;

// Attribute used to make a float or int variable in a script be restricted to a specific minimum and maximum value.
public class MinMaxSliderAttribute : PropertyAttribute
{
	/// <summary>
	/// Bounds are stored as given, as floats, even for int fields.
	/// </summary>
	public MinMaxSliderAttribute( Single min, Single max )
	{
		this.min = min;
		this.max = max;
	}

	public readonly Single max;
	public readonly Single min;
}
