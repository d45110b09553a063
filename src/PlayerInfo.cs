/*
 * Models a player's profile and how its abilities run in play. Ability pairs a database entry with
 * an upgrade tier and a button. PlayerInfo keeps a list of them along with experience, level, part
 * loadout and colours, and ActiveAbility wraps one button ability for a live PlayerController.
 * ActiveAbility.Activate starts a cooldown and a duration, spends energy, and spawns or toggles
 * the effect picked by the ability id. Its Update counts both timers down and calls OnAbilityEnd
 * to undo toggled player states when the duration runs out. PlayerColor is a set of colours copied
 * field by field.
 */
using System.Collections.Generic;
using System;
using System.Reflection;
using UnityEngine;
using Rewired;

public class Ability
{
    public enum Button
    {
        /// <summary>
        /// One to Three equal 0 to 2, matching zero-based slots; None (-1) marks an ability with no
        /// button.
        /// </summary>
        None = -1,
        One = 0,
        Two = 1,
        Three = 2
    }

    public AbilityInfo info;

    public int tier;
    public Button button;

    /// <summary>
    /// Indexes the info's tier table by the current tier, which starts at 0 for a new Ability.
    /// </summary>
    public AbilityTierInfo tierInfo { get { return info.tiers[tier]; } }
    
    public string id           { get { return info.id; } }
    public string displayName  { get { return info.displayName; } }
    public bool isActive        { get { return info.isActive; } }
    public bool isPassive      { get { return info.isPassive; } }

    public bool isFull         { get { return info.IsFull(tier); } }

    public Ability(AbilityInfo info)
    {
        this.info = info;
    }

    public Ability(string id)
    {
        // Resolves the id through AbilityDatabase; the button defaults to One, the enum's zero
        // value, unless the caller sets it.
        this.info = AbilityDatabase.GetAbility(id);
    }

    public void Upgrade()
    {
        // Does nothing once IsFull reports the current tier as full.
        if (info.IsFull(tier))
            return;

        tier += 1;
    }
}

public class ActiveAbility
{
    public Ability ability;

    public PlayerController playerController;

    public AbilityInfo info { get { return ability.info; } }
    public int tier { get { return ability.tier; } }

    public AbilityTierInfo tierInfo { get { return ability.tierInfo; } }

    public string id { get { return info.id; } }
    public float duration { get { return tierInfo.duration; } }
    public float cooldownTime { get { return tierInfo.cooldown; } }

    public Ability.Button button { get { return ability.button; } }

    private float cooldownLeft_;
    private float activeTimer_;

    public bool isActive { get { return activeTimer_ > 0f; } }
    /// <summary>
    /// Fraction of the cooldown still left, clamped to 0..1: 4 s left of a 10 s cooldown gives 0.4.
    /// </summary>
    public float cooldownState { get { return Mathf.Clamp01(cooldownLeft_ / cooldownTime); } }

    public float cooldownLeft { get { return cooldownLeft_; } }

    /// <summary>
    /// Whole seconds rounded up, so 2.3 s shows "3". It is empty when the cooldown is over, and
    /// also while the ability still runs if its cooldown waits for the end.
    /// </summary>
    public string cooldownDisplayValue { get { return cooldownLeft_ > 0f && (activeTimer_ <= 0f || !info.startCooldownAfterAbility) ? Mathf.CeilToInt(cooldownLeft_).ToString() : ""; } }

    public ActiveAbility(Ability ability, PlayerController playerController)
    {
        // Both checks only log, so the object is still built with the bad ability.
        if (ability.isPassive)
            Debug.LogError("Invalid Ability Type");

        if (ability.button == Ability.Button.None)
            Debug.LogError("Invalid ability button");

        this.ability = ability;
        this.playerController = playerController;
    }

    public void Activate()
    {
        // Both timers restart on every call, and the tier's energy cost is taken from the owner's
        // shared pool.
        cooldownLeft_ = cooldownTime;
        activeTimer_ = duration;
        playerController.activeAbilities.energy -= tierInfo.energyCost;

        // Sound
        var activationSound = info.GetActivationSound(tier);

        // The sound plays at the player's position only when one exists and has a clip.
        if (activationSound != null && activationSound.hasClip)
            AudioCore.Play(activationSound, playerController.transform.position);

        // The id picks the effect; an id with no case here still gets its cooldown, timer, energy
        // cost and sound.
        switch (info.id)
        {
            case "Timestop":
            {
                GameObject timestopFieldGO = Pool.Instantiate(info.GetGameObject(tier));
                timestopFieldGO.transform.position = playerController.transform.position;
                TimeField timestopField = timestopFieldGO.GetComponent<TimeField>();
                timestopField.info = info;
                    timestopField.range = tierInfo.range;
                    timestopField.duration = tierInfo.duration;
                    timestopField.Initialize();
                    break;
                }
            case "HealingStation":
                {
                    GameObject healingStationGO = Pool.Instantiate(info.GetGameObject(tier));
                    healingStationGO.transform.position = playerController.transform.position;
                    HealingStation healingStation = healingStationGO.GetComponent<HealingStation>();
                    healingStation.info = info;
                    healingStation.range = tierInfo.range;
                    healingStation.duration = tierInfo.duration;
                    healingStation.power = tierInfo.modifier;
                    healingStation.playerController = playerController;
                    healingStation.Initialize();
                    break;
                }
            case "Immortal":
                {
                    // Reverted by OnAbilityEnd when the duration runs out or Stop is called.
                    playerController.isImmortal = true;
                    break;
                }
            case "TimeAcceleration":
                {
                    GameObject timeaccelerationFieldGO = Pool.Instantiate(info.GetGameObject(tier));
                    timeaccelerationFieldGO.transform.position = playerController.transform.position;
                    TimeField timeaccelerationField = timeaccelerationFieldGO.GetComponent<TimeField>();
                    timeaccelerationField.info = info;
                    timeaccelerationField.range = tierInfo.range;
                    timeaccelerationField.duration = tierInfo.duration;
                    timeaccelerationField.modifier = tierInfo.modifier;
                    timeaccelerationField.player = playerController;
                    timeaccelerationField.Initialize();
                    break;
                }
            case "Minefield":
                {
                    List<Collider> colliders = new List<Collider>();
                    colliders.Add(playerController.GetComponent<Collider>());

                    // modifier2 is the mine count, modifier3 the total spread in degrees, and
                    // range scales the throw impulse.
                    for (int i = 0; i < tierInfo.modifier2; i++)
                    {
                        Mine mine = Pool.Instantiate(info.GetGameObject(tier)).GetComponent<Mine>();
                        mine.transform.position = playerController.transform.position + Vector3.up;
                        mine.damage = tierInfo.modifier;
                        mine.lifetime = tierInfo.duration;
                        mine.player = playerController;

                        var collider = mine.GetComponent<Collider>();

                        // Each new mine ignores collisions with the player and with every earlier
                        // mine, so a volley does not knock itself apart on spawn.
                        foreach (var c in colliders)
                            Physics.IgnoreCollision(c, collider);

                        colliders.Add(collider);

                        var mineBody = mine.GetComponent<Rigidbody>();
                        mineBody.isKinematic = false;

                        // Mines fan evenly across the spread around the torso direction: three
                        // mines with a 60 degree spread get offsets of -30, 0 and 30, and a single
                        // mine gets no offset.
                        float angle = (playerController.torsoRotation - 90f + (tierInfo.modifier2 > 1f ? -tierInfo.modifier3 * 0.5f + (tierInfo.modifier3 / (tierInfo.modifier2 - 1f)) * i : 0f)) * Mathf.Deg2Rad;
                        // Cosine and negated sine turn the angle into a horizontal direction, with
                        // a fixed 0.5 upward part that gives an arc.
                        mineBody.AddForce(new Vector3(Mathf.Cos(angle), 0.5f, -Mathf.Sin(angle)) * tierInfo.range * 2f, ForceMode.Impulse);
                    }
                    break;
                }
            case "Dash":
                {
                    playerController.Dash(tierInfo.duration, tierInfo.modifier2, tierInfo.modifier3, tierInfo.modifier);
                    break;
                }
            case "HealingNova":
                {
                    GameObject healingNovaGO = Pool.Instantiate(info.GetGameObject(tier));
                    healingNovaGO.transform.position = playerController.transform.position + Vector3.up * 0.2f;
                    // The visual effect returns to the pool after one second, while the healing
                    // below is applied at once.
                    Pool.Destroy(healingNovaGO, 1f);

                    float sqrDistance = tierInfo.range * tierInfo.range;
                    foreach (var col in Physics.OverlapSphere(playerController.transform.position, tierInfo.range))
                    {
                        PlayerController otherPlayer = col.GetComponent<PlayerController>();
                        // Negative damage heals. The amount is modifier scaled by
                        // CoreUtil.SqrDistance01Inv of the squared offset against the squared
                        // range, for each collider in the sphere whose object has a
                        // PlayerController.
                        if (otherPlayer != null)
                            otherPlayer.TakeDamage(-tierInfo.modifier * CoreUtil.SqrDistance01Inv(otherPlayer.transform.position - playerController.transform.position, sqrDistance), DamageSource.PlayerAbility, this.id, playerController);
                    }

                    break;
                }
            case "AmmoDispenser":
                {
                    var ammoDispenser = Pool.Instantiate<AmmoDispenser>(info.GetGameObject(tier));
                    ammoDispenser.transform.position = playerController.transform.position;
                    ammoDispenser.info = info;
                    ammoDispenser.range = tierInfo.range;
                    ammoDispenser.duration = tierInfo.duration;
                    ammoDispenser.playerController = playerController;
                    ammoDispenser.Initialize();
                    break;
                }
            case "Shieldbubble":
                {
                    var bubble = Pool.Instantiate<Shieldbubble>(info.GetGameObject(tier));
                    bubble.transform.position = playerController.transform.position;
                    bubble.info = info;
                    bubble.range = tierInfo.range;
                    bubble.duration = tierInfo.duration;
                    bubble.player = playerController;
                    bubble.Initialize();
                    break;
                }
            case "Nanostorm":
                {
                    for (int i = 0; i < tierInfo.modifier2; i++)
                    {
                        var drone = Pool.Instantiate<MeleeDrone>(info.GetGameObject(tier));
                        drone.transform.position = playerController.transform.position;
                        // Spaces drones evenly around a circle: four drones get 0, 90, 180 and 270
                        // degrees.
                        drone.angle = (360f / tierInfo.modifier2) * i;
                        drone.duration = tierInfo.duration;
                        drone.playerController = playerController;
                        drone.damage = tierInfo.modifier;
                        drone.damageInterval = tierInfo.modifier3;
                    }
                    break;
                }
            case "ShootingDrone":
                {
                    for (int i = 0; i < tierInfo.modifier2; i++)
                    {
                        var drone = Pool.Instantiate<ShooterDrone>(info.GetGameObject(tier));
                        drone.transform.position = playerController.transform.position;

                        // The first two drones sit at 0 and 180. From the third on, angles step by
                        // 180/(count-1) from 0, so with four drones the last two get 60 and 120.
                        drone.angle = i == 0 ? 0f : i == 1 ? 180f : (180f / (tierInfo.modifier2 - 1f)) * (i - 1);

                        drone.duration = tierInfo.duration;
                        drone.playerController = playerController;
                        drone.damage = tierInfo.modifier;
                        drone.info = info;
                    }
                    break;
                }
            case "Artillery":
                {
                    var beacon = Pool.Instantiate(info.GetGameObject(tier)).GetComponent<ArtilleryBeacon>();
                    beacon.transform.position = playerController.transform.position + Vector3.up;
                    beacon.playerController = playerController;
                    // modifier is the grenade count, and modifier2 and modifier3 are the base
                    // explosion damage and radius, scaled by the player's multipliers.
                    beacon.grenadeCount = (int)tierInfo.modifier;
                    beacon.explosionDamage = tierInfo.modifier2 * playerController.explosionDamageMultiplier;
                    beacon.explosionRadius = tierInfo.modifier3 * playerController.explosionRadiusMultiplier;

                    var collider = playerController.GetComponent<Collider>();
                    
                    Physics.IgnoreCollision(collider, beacon.GetComponent<Collider>());

                    float angle = (playerController.torsoRotation - 90f) * Mathf.Deg2Rad;
                    // Thrown along the torso direction like the mines, with the player's current
                    // velocity added so it keeps up with a moving player.
                    beacon.body.velocity = new Vector3(Mathf.Cos(angle), 0.5f, -Mathf.Sin(angle)) * tierInfo.range * 2f + playerController.body.velocity;
                    break;
                }
            case "HoloPlayer":
                {
                    var holo = Pool.Instantiate(info.GetGameObject(tier)).GetComponent<HoloPlayer>();
                    holo.transform.position = playerController.transform.position;
                    holo.playerController = playerController;
                    holo.duration = tierInfo.duration;
                    holo.threatMultiplier = tierInfo.modifier;
                    holo.explosionRadius = tierInfo.modifier3 * playerController.explosionRadiusMultiplier;
                    holo.explosionDamage = tierInfo.modifier2 * playerController.explosionDamageMultiplier;
                    holo.range = tierInfo.range;
                    holo.Activate();
                    break;
                }
            case "Stealth":
                {
                    playerController.isStealthed = true;
                    // OnAbilityEnd sets the external threat back to 0.
                    playerController.externalThreatValue = -playerController.aiThreatValue;

                    // The tinted stealth material is built once per player and reused on later
                    // activations.
                    if (null == playerController.stealthMaterial_)
                    {
                        playerController.stealthMaterial_ = new Material(playerController.stealthMaterial);
                        playerController.stealthMaterial_.SetColor("_Color", playerController.info.color.mainColor);
                    }

                    playerController.model.OverrideMaterial(playerController.stealthMaterial_);
                    break;
                }
            case "Taunt":
                {
                    // External threat becomes aiThreatValue times the tier modifier until
                    // OnAbilityEnd resets it to 0.
                    playerController.externalThreatValue = playerController.aiThreatValue * tierInfo.modifier;
                    playerController.tauntParticles.Play();
                    break;
                }
        }
    }

    private void OnAbilityEnd()
    {
        // Only Immortal, Stealth and Taunt set player state that needs undoing; other ids have
        // nothing to undo here.
        switch (info.id)
        {
            case "Immortal":
                {
                    playerController.isImmortal = false;
                    break;
                }
            case "Stealth":
                {
                    playerController.isStealthed = false;
                    playerController.externalThreatValue = 0f;
                    playerController.model.OverrideMaterial(null);
                    break;
                }
            case "Taunt":
                {
                    playerController.externalThreatValue = 0f;
                    break;
                }
        }
    }

    public void Stop()
    {
        // Ends the ability at once and runs its end logic even if it was not active; the cooldown
        // keeps counting.
        activeTimer_ = 0f;
        OnAbilityEnd();
    }

    public void Reset()
    {
        // Clears both timers without running OnAbilityEnd, so any toggled player state stays as it
        // is.
        cooldownLeft_ = 0f;
        activeTimer_ = 0f;
    }

    public void Update()
    {
        if (activeTimer_ > 0f)
        {
            activeTimer_ -= Time.deltaTime;

            // Only the frame where the timer crosses zero calls OnAbilityEnd, since later frames
            // skip this block.
            if (activeTimer_ <= 0f)
            {
                OnAbilityEnd();
            }
        }

        // With startCooldownAfterAbility the cooldown waits until the ability ends. At
        // cooldownMultiplier 1, a 3 s duration and a 10 s cooldown make 13 s before reuse, against
        // 10 s otherwise.
        if (cooldownLeft_ > 0f && (!isActive || !info.startCooldownAfterAbility))
            cooldownLeft_ -= Time.deltaTime * playerController.activeAbilities.cooldownMultiplier;
    }
}

[Serializable]
public class PlayerInfo
{
    public PlayerSlot slot;
    
    public PlayerController playerController;

    public double exp;
    public int level;
    public int abilityPoints;

    public float reservedFuel;

    /// <summary>
    /// One part index per slot, with -1 meaning an empty slot.
    /// </summary>
    public int[] parts = new int[5];

    public List<Ability> abilities = new List<Ability>();

    public int selectedCategory;
    public int selectedAbilityTree;
    public int selectedAbility;

    public AbilityPage abilityPage;

    public int teamID;
    public bool useTeamColor;

    public double collectedExp;

    public string name { get { return slot.name; } }
    public int playerIndex { get { return slot.index; } }
    public Player input { get { return slot.input; } }
    public PlayerColor color { get { return Core.Instance.playerColors[slot.index]; } }

    /// <summary>
    /// Falls back to the slot colour unless team colours are on and a team is set (teamID not -1).
    /// </summary>
    public PlayerColor teamColor { get { return useTeamColor && teamID != -1 ? Core.Instance.teamColors[teamID] : color; } }

    // General Player Data
    public int targetExp { get { return AbilityDatabase.Instance.GetTargetExp(level); } }
    /// <summary>
    /// Progress to the next level as a fraction, or 0 when the target is not positive.
    /// </summary>
    public float expState { get { return targetExp > 0 ? (float)(exp / (double)targetExp) : 0f; } }

    public void AddExp(double add)
    {
        exp += add;
        // The test is strictly greater, so exp equal to the target does not level up. Example: at
        // level 0 with target 100 and 90 exp, adding 150 gives 240, then 140 at level 1 with one
        // more ability point, and it stops there if level 1 needs 200. At level 64, exp is pinned
        // to the target and the loop ends.
        while (exp > targetExp)
        {
            if (level >= 64)
            {
                exp = targetExp;
                break;
            }
            exp -= targetExp;
            level++;

            abilityPoints++;

            // Sent once per level gained, so a large gain can fire several events.
            CoreUtil.Events.SendLevelUp(slot, level);
        }
    }

    public void UpdateFuelConsumption()
    {
        // A CellCost ability scales every part's consumption by its tier modifier; without it the
        // factor is 1.
        Ability cellCostAbility = GetAbility("CellCost");
        float abilityMultiplier = cellCostAbility != null ? cellCostAbility.tierInfo.modifier : 1f;

        float res = 0;
        for (int i=0;i<parts.Length;i++)
        {
            // Empty slots are skipped, and the first two slots are looked up with the flag set to
            // true.
            if (parts[i] != -1)
                res += PartDatabase.GetByIndex(parts[i], i < 2).fuelConsumption * abilityMultiplier;
        }
        // The total is rounded to a whole number: parts using 10 and 12.5 with modifier 0.8 give
        // 18.
        reservedFuel = Mathf.RoundToInt(res);
    }

    public void SetAbility(string id, int tier, Ability.Button button = Ability.Button.None)
    {
        // Acts only on the first entry with this id. A tier of 0 or more sets it, any negative
        // tier removes it, and an existing entry keeps its button.
        for (int i=0;i<abilities.Count;i++)
        {
            if (abilities[i].id.Equals(id))
            {
                if (tier > -1)
                {
                    abilities[i].tier = tier;
                } else
                {
                    abilities.RemoveAt(i);
                }
                return;
            }
        }
        // Missing ids are added only for a non-negative tier, using the given button.
        if (tier > -1)
            abilities.Add(new Ability(id) { tier = tier, button = button });
    }

    public void SetAbilityButton(string id, Ability.Button button)
    {
        for (int i = 0; i < abilities.Count; i++)
        {
            // Does nothing when no ability has this id.
            if (abilities[i].id.Equals(id))
            {
                abilities[i].button = button;
                return;
            }
        }
    }

    public Ability GetAbility(string id)
    {
        for (int i = 0; i < abilities.Count; i++)
        {
            if (abilities[i].id.Equals(id))
            {
                return abilities[i];
            }
        }
        return null;
    }

    public Ability GetAbility(Ability.Button button)
    {
        // Returns the first ability bound to this button in list order.
        for (int i = 0; i < abilities.Count; i++)
        {
            if (abilities[i].button == button)
            {
                return abilities[i];
            }
        }
        return null;
    }

    public void UpgradeAbility(string id)
    {
        Ability profileAbility = GetAbility(id);

        // An ability not yet owned is added at tier 0 with no button instead of being upgraded.
        if (profileAbility == null)
        {
            SetAbility(id, 0);
            return;
        }

        profileAbility.Upgrade();
    }

    // Clear
    public void Clear()
    {
        // slot, teamID and collectedExp are kept; everything else returns to a fresh profile with
        // the default part loadout.
        playerController = null;

        useTeamColor = false;

        exp = 0d;
        level = 0;
        parts = PartDatabase.Instance.GetDefaultLoadout();
        abilityPoints = 0;
        abilities.Clear();
        reservedFuel = 0f;

        selectedCategory = 0;
        selectedAbilityTree = 0;
        selectedAbility = 0;

        // The ability page's undo history is cleared only when one is assigned.
        if (abilityPage)
            abilityPage.ClearUndo();
    }
}

[Serializable]
public class PlayerColor
{
    public Color mainColor = Color.white;
    public Color decal1 = Color.grey;
    public Color decal2 = Color.grey;
    public Color decal3 = Color.grey;
    public Color rim = Color.grey;
    public float rimPos = 2f;
    public float rimStrength = 1f;
    public Color uiText = Color.black;
    public Color holomap = Color.white;

    public void CopyTo(PlayerColor other)
    {
        // Copies the value of each field that CoreUtil.Reflection.GetFields lists for this
        // instance's type onto other.
        var fields = CoreUtil.Reflection.GetFields(GetType());

        for (int i = 0; i < fields.Length; i++)
        {
            fields[i].SetValue(other, fields[i].GetValue(this));
        }
    }
}
