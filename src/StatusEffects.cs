using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The timed effects (armour, freeze, slow, stun) currently on a player or enemy. Effects of one
/// kind overlap; the strongest current value counts.
/// </summary>
public class StatusEffects : MonoBehaviour
{
	private List<StatusEffect> effects = new List<StatusEffect>();

	public bool isFrozen { get { return HasEffect(StatusEffect.Effect.Frozen); } }

	public bool isSlowed { get { return HasEffect(StatusEffect.Effect.Slowed); } }

	public bool isStunned { get { return HasEffect(StatusEffect.Effect.Stunned); } }

	public void ApplyEffect(StatusEffect effect)
	{
		effect.time = 0f;
		effects.Add(effect);
	}

	private bool HasEffect(StatusEffect.Effect effect)
	{
		for (int i = 0; i < effects.Count; ++i)
		{
			if (effects[i].effect == effect)
				return true;
		}
		return false;
	}

	/// <summary>
	/// The highest current value among the effects of this kind; 0 when there is none.
	/// </summary>
	public float GetEffectValue(StatusEffect.Effect effect)
	{
		bool found = false;
		float value = 0f;
		for (int i = 0; i < effects.Count; ++i)
		{
			if (effects[i].effect == effect)
			{
				value = found ? Mathf.Max(value, effects[i].value) : effects[i].value;
				found = true;
			}
		}
		return value;
	}

	private void Update()
	{
		for (int i = effects.Count - 1; i >= 0; --i)
		{
			effects[i].time += Time.deltaTime;
			if (effects[i].isOver)
				effects.RemoveAt(i);
		}
	}
}
