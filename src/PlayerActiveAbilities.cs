/*
 * Holds a player's usable abilities with a shared energy pool and cooldown rate; Update refills
 * energy and ticks each ability, and StopAll ends them.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class PlayerActiveAbilities
{
    public List<ActiveAbility> abilities = new List<ActiveAbility>();

    public PlayerController playerController;
    
    public float energy;
    public float maxEnergy;
    public float rechargeRate;

    public float cooldownMultiplier = 1f;

    public int count { get { return abilities.Count; } }
    /// <summary>
    /// Zero when maxEnergy is not positive, which avoids dividing by zero.
    /// </summary>
    public float energyState { get { return maxEnergy > 0f ? energy / maxEnergy : 0f; } }

    public void Clear()
    {
        playerController = null;

        abilities.Clear();
    }

    public void Add(Ability ability)
    {
        // Binds the current playerController, so it must be set before adding; Clear nulls it.
        abilities.Add(new ActiveAbility(ability, playerController));
    }

    public void Add(List<Ability> abilities)
    {
        // Only active abilities bound to a button are added; the others are skipped.
        foreach (var ability in abilities)
        {
            if (ability.isActive && ability.button != Ability.Button.None)
                Add(ability);
        }
    }

    public ActiveAbility GetAbility(int index)
    {
        // An index past the end gives null instead of throwing.
        return index < abilities.Count ? abilities[index] : null;
    }

    public ActiveAbility GetAbility(Ability.Button button)
    {
        for (int i = 0; i < abilities.Count; i++)
        {
            if (abilities[i].button == button)
                return abilities[i];
        }

        return null;
    }

    public bool IsActivatable(int index)
    {
        // Checks only the cooldown, not energy.
        return index < abilities.Count && abilities[index].cooldownLeft <= 0f;
    }

    public void Update()
    {
        // Energy
        if (energy < maxEnergy)
            energy = Mathf.Min(energy + Time.deltaTime * rechargeRate, maxEnergy);

        // Abilities
        foreach (var ability in abilities)
        {
            ability.Update();
        }
    }

    public void StopAll()
    {
        foreach (var ability in abilities)
        {
            ability.Stop();
        }
    }

}
