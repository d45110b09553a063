using System;
using UnityEngine;

/// <summary>
/// One timed effect on a player or enemy, held by StatusEffects. Its value runs linearly from
/// startValue to endValue over duration (a hit's slow wears off), or stays at one value.
/// </summary>
[Serializable]
public class StatusEffect
{
	public enum Effect
	{
		Armored,
		Frozen,
		Slowed,
		Stunned
	}

	public Effect effect;
	public float duration;
	public float startValue;
	public float endValue;

	[NonSerialized]
	public float time;

	public float value
	{
		get { return duration > 0f ? Mathf.Lerp(startValue, endValue, time / duration) : endValue; }
	}

	public bool isOver
	{
		get { return time >= duration; }
	}

	public static StatusEffect Create(Effect effect, float duration, float value)
	{
		return Create(effect, duration, value, value);
	}

	public static StatusEffect Create(Effect effect, float duration, float startValue, float endValue)
	{
		return new StatusEffect() { effect = effect, duration = duration, startValue = startValue, endValue = endValue };
	}
}
