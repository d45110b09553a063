using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// A campaign level's "game" scene with its players, as the loading screen starts it: the keyboard
/// player joins at the title screen, a save with the level is made, "game" is loaded and
/// Game.SignalGameStart creates the players. The city is not generated (that takes minutes here):
/// players stand in an empty level, and as the stand-in's physics has no ground contact, gravity is
/// off so they stay on the level's plane.
/// </summary>
public static class PlayerLevel
{
	public static Game game;

	/// <summary>The gamepad of the second player (Start with pads: 1), for Joysticks.Press/SetAxis.</summary>
	public static int pad;

	/// <summary>The keyboard player joins at the title screen, and with pads 1 a gamepad joins as the
	/// loadout and lobby menus join one.</summary>
	public static void Join(int pads = 0)
	{
		GameBoot.Boot();
		Assert.True(GameBoot.RunUntil(() => GameBoot.Logged("TitleScreen::FadeOut completed")), "no title screen");
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => PlayersManager.GetActivePlayerCount() == 1, 120), "the keyboard player did not join");
		for (int i = 0; i < pads; i++)
		{
			pad = Joysticks.Attach();
			PlayerSlot slot = PlayersManager.GetNextFreeSlot();
			PlayersManager.SetController(slot, Rewired.ReInput.controllers.GetController<Rewired.Joystick>(pad));
			PlayersManager.CreatePlayerProfile(slot, () => { });
		}
		Assert.True(GameBoot.RunUntil(() => PlayersManager.GetActivePlayerCount() == 1 + pads, 120), "the gamepad did not join");
	}

	public static PlayerController Start(Action<PlayerSlot> loadout = null, int pads = 0)
	{
		Join(pads);
		Session.current.save = SavesManager.CreateNewSave(0, false);
		loadout?.Invoke(PlayersManager.GetActiveSlots()[0]);
		Session.current.save.locations[0].levels.Add(new SaveLevel { levelType = LevelType.Normal });
		Session.current.currentLevel = new RENDAREN.Level { seed = 1234, info = new LevelInfo { size = 2 }, locationID = 0, levelIndex = 0, deathsquadIndex = -1 };
		Session.current.currentLevel.difficultyInfo = ChapterDatabase.GetLevelDifficultyInfo(Session.current.currentLevel.levelType);
		SceneManager.LoadScene("game");
		Runtime.Frame();
		Physics.gravity = Vector3.zero;
		game = Game.Instance;
		game.SignalGameStart();
		Runtime.Frame();
		Assert.True(Game.isRunning);
		return game.players[0];
	}

	public static void Frames(float seconds) { GameBoot.Frames(Mathf.CeilToInt(seconds * 60f)); }
}

// Players, weapons, projectiles, explosions, abilities and pickups.
public class CombatTests
{
	static void Frames(float seconds) => PlayerLevel.Frames(seconds);

	static EnemyController Enemy(Vector3 position, float health)
	{
		var go = new GameObject("Enemy");
		go.transform.position = position;
		go.AddComponent<SphereCollider>().radius = 0.5f;
		var enemy = go.AddComponent<EnemyController>();
		enemy.health = health;
		return enemy;
	}

	// An automatic magazine weapon from the weapon database fires while the trigger is held,
	// spends a round a shot, reloads on an empty clip and comes back full after reloadTime.
	[Fact]
	public void AutoWeaponFiresSpendsRoundsAndReloadsFull()
	{
		GameBoot.Boot();
		Weapon weapon = WeaponDatabase.Create("Bolter", true).weapon;
		weapon.Activate(null);
		Assert.Equal(20, weapon.ammo);

		for (int i = 0; i < 30; i++) { weapon.HandleInput(true, false, 0f); Runtime.Frame(); }
		int fired = Object.FindObjectsOfType<Projectile>().Length;
		Assert.InRange(fired, 3, 4);                      // 6 shots a second for half a second
		Assert.Equal(20 - fired, weapon.ammo);

		for (int i = 0; i < 240 && !weapon.isReloading; i++) { weapon.HandleInput(true, false, 0f); Runtime.Frame(); }
		Assert.True(weapon.isReloading);
		Assert.Equal(0, weapon.ammo);
		weapon.HandleInput(false, false, 0f);
		Frames(1.6f);
		Assert.False(weapon.isReloading);
		Assert.Equal(20, weapon.ammo);
	}

	// A single-fire shotgun spends one round for all its pellets and does not refire while held;
	// the reload button refills a part-spent clip.
	[Fact]
	public void SingleFirePelletsTakeOneRoundAndReloadButtonRefills()
	{
		GameBoot.Boot();
		Weapon weapon = WeaponDatabase.Create("Flechette", false).weapon;
		weapon.Activate(null);
		for (int i = 0; i < 3; i++) { weapon.HandleInput(true, false, 0f); Runtime.Frame(); }
		Assert.Equal(6, Object.FindObjectsOfType<Projectile>().Length);
		for (int i = 0; i < 120; i++) { weapon.HandleInput(true, false, 0f); Runtime.Frame(); }
		Assert.Equal(5, weapon.ammo);

		weapon.HandleInput(false, true, 0f);
		Runtime.Frame();
		Assert.True(weapon.isReloading);
		Frames(1.6f);
		Assert.Equal(6, weapon.ammo);
	}

	// Explosions: damage follows the curve over the squared horizontal distance of the
	// closest point over the squared radius; nothing reaches past the radius.
	[Fact]
	public void ExplosionDamageFallsWithDistance()
	{
		GameBoot.Boot();
		EnemyController near = Enemy(new Vector3(1f, 0, 0), 10f);
		EnemyController far = Enemy(new Vector3(0, 3f, -2.5f), 10f);
		EnemyController outside = Enemy(new Vector3(-6f, 0, 0), 10f);

		int kills = Explosion.CalculateExplosion(Vector3.zero, 4f, 8f, AnimationCurve.Linear(0f, 1f, 1f, 0f), DamageSource.Unknown, "test");

		Assert.Equal(0, kills);
		Assert.Equal(10f - 8f * (1f - 0.25f / 16f), near.health, 3);  // closest point 0.5 out
		Assert.Equal(10f - 8f * (1f - 4f / 16f), far.health, 3);      // 2 out; height ignored
		Assert.Equal(10f, outside.health);
	}

	// A shield dome between the blast and a target blocks it entirely; another body in the way
	// halves it (blockedExplosionDamageReduction 0.5).
	[Fact]
	public void ExplosionIsBlockedByShieldDomeAndHalvedByABodyInTheWay()
	{
		GameBoot.Boot();
		var dome = new GameObject("Dome");
		dome.transform.position = new Vector3(2f, 0, 0);
		dome.AddComponent<SphereCollider>().radius = 0.5f;
		dome.AddComponent<ShieldDome>();
		EnemyController shielded = Enemy(new Vector3(3.5f, 0, 0), 10f);
		Enemy(new Vector3(0, 0, 2f), 100f);
		EnemyController behind = Enemy(new Vector3(0, 0, 3.5f), 10f);

		Explosion.CalculateExplosion(Vector3.zero, 5f, 8f, null, DamageSource.Unknown, "test");

		Assert.Equal(10f, shielded.health);
		Assert.Equal(6f, behind.health, 3);
	}

	// The slow a hit leaves (2 -> 0 over a second) wears off linearly and is gone after its
	// duration; of overlapping effects the strongest counts.
	[Fact]
	public void StatusEffectsWearOffAndStrongestCounts()
	{
		GameBoot.Reset();
		var effects = new GameObject("Target").AddComponent<StatusEffects>();
		effects.ApplyEffect(StatusEffect.Create(StatusEffect.Effect.Slowed, 1f, 2f, 0f));
		effects.ApplyEffect(StatusEffect.Create(StatusEffect.Effect.Armored, 2f, 0.3f));
		effects.ApplyEffect(StatusEffect.Create(StatusEffect.Effect.Armored, 0.8f, 0.6f));
		Frames(0.5f);
		Assert.True(effects.isSlowed);
		Assert.Equal(1f, effects.GetEffectValue(StatusEffect.Effect.Slowed), 1);
		Assert.Equal(0.6f, effects.GetEffectValue(StatusEffect.Effect.Armored));
		Frames(0.55f);
		Assert.False(effects.isSlowed);
		Assert.Equal(0f, effects.GetEffectValue(StatusEffect.Effect.Slowed));
		Assert.Equal(0.3f, effects.GetEffectValue(StatusEffect.Effect.Armored));
		Assert.False(effects.isFrozen || effects.isStunned);
	}

	// Level-up: experience past the target raises the level and gives an ability point per
	// level, keeping the leftover; at level 64 experience stops at the full bar.
	[Fact]
	public void ExperienceRaisesLevelsAndStopsAtTheCap()
	{
		GameBoot.Boot();
		PlayerInfo info = new PlayerSlot(0).info;
		info.AddExp(100 + 114 + 10);
		Assert.Equal(2, info.level);
		Assert.Equal(2, info.abilityPoints);
		Assert.Equal(10, info.exp);

		info.level = 64;
		info.AddExp(5000);
		Assert.Equal(64, info.level);
		Assert.Equal(info.targetExp, info.exp);
	}

	// Projectiles: a shot flies from the muzzle along the aim and damages the enemy it
	// hits, then is put back in the pool; a rocket explodes on the enemy it hits and its blast
	// also damages an enemy beside it, once.
	[Fact]
	public void ProjectilesHitEnemiesAndRocketsSplash()
	{
		PlayerLevel.Start();   // the level's hit effects manager shows the blast
		Weapon bolter = WeaponDatabase.Create("Speargun", true).weapon;
		bolter.Activate(null);
		bolter.root.transform.position = new Vector3(0f, 0f, 20f);
		Vector3 muzzle = bolter.transform.position;
		EnemyController target = Enemy(muzzle + new Vector3(6f, 0, 0), 10f);
		bolter.HandleInput(true, false, 0f);
		Runtime.Frame();
		Projectile shot = Object.FindObjectsOfType<Projectile>().Single();
		GameBoot.RunUntil(() => !shot.gameObject.activeSelf, 120);
		Assert.False(shot.gameObject.activeSelf);
		Assert.Equal(10f - 2f, target.health, 3);

		Weapon launcher = WeaponDatabase.Create("rocketLauncher", false).weapon;
		launcher.Activate(null);
		launcher.root.transform.position = new Vector3(20f, 0f, 20f);
		muzzle = launcher.transform.position;
		EnemyController hit = Enemy(muzzle + new Vector3(0, 0, -8f), 10f);
		EnemyController beside = Enemy(muzzle + new Vector3(1.5f, 0, -8f), 10f);
		launcher.HandleInput(true, false, 90f);
		Runtime.Frame();
		Projectile rocket = Object.FindObjectsOfType<Projectile>().Single();
		Assert.True(GameBoot.RunUntil(() => !rocket.gameObject.activeSelf, 90), "the rocket never hit");
		GameBoot.Frames(30);
		Assert.Equal(10f - 3f - 3f, hit.health, 1);                  // its hit and one blast
		Assert.InRange(beside.health, 7.01f, 9.99f);
	}

	// Control: keys move the mech, the run button makes it faster and each fire button
	// fires its own arm.
	[Fact]
	public void KeysMoveRunAndFireBothArms()
	{
		PlayerController player = PlayerLevel.Start();
		Vector3 start = player.transform.position;
		Keys.Hold("D", 30);
		PlayerLevel.Frames(0.5f);
		float walked = player.transform.position.x - start.x;
		Assert.InRange(walked, 2.5f, 4f);                                  // 7 a second
		Assert.Equal(0f, player.transform.position.z - start.z, 2);

		start = player.transform.position;
		Keys.Hold("W", 30);
		Keys.Hold("LeftShift", 30);
		PlayerLevel.Frames(0.5f);
		Assert.True(player.transform.position.z - start.z > walked * 1.2f, "running is not faster");

		int left = player.weapons[0].ammo, right = player.weapons[1].ammo;
		Keys.Press("Space");
		PlayerLevel.Frames(0.1f);
		Assert.Equal(left - 1, player.weapons[0].ammo);
		Assert.Equal(right, player.weapons[1].ammo);
		Keys.Hold("LeftControl", 6);
		PlayerLevel.Frames(0.1f);
		Assert.True(player.weapons[1].ammo < right);
	}

	// Aim, melee, dash, ability buttons: the mouse turns the torso toward the point under
	// it, the melee key zaps the enemy in front (not the one behind); a dash goes the way the mech
	// last walked, even from standing, and hurts the enemy in its path; each of the three ability
	// keys uses the ability on its button, and one without the energy for it does nothing.
	[Fact]
	public void MouseAimsMeleeZapsDashHitsAndEachAbilityKeyWorks()
	{
		PlayerController player = PlayerLevel.Start(slot =>
		{
			slot.info.abilities.Add(new Ability("Dash") { button = Ability.Button.One });
			slot.info.abilities.Add(new Ability("Taunt") { button = Ability.Button.Two });
			slot.info.abilities.Add(new Ability("Stealth") { button = Ability.Button.Three });
		});
		Vector3 at = player.transform.position;
		Keys.mousePosition = Camera.main.WorldToScreenPoint(at + new Vector3(0f, 1f, -6f));   // aim plane is y 1
		EnemyController ahead = Enemy(at + new Vector3(0f, 0f, -1.5f), 10f), behind = Enemy(at + new Vector3(0f, 0f, 1.5f), 10f);
		PlayerLevel.Frames(0.5f);
		Assert.InRange(Mathf.Repeat(player.torsoRotation, 360f), 178f, 182f);   // facing -z
		Keys.Press("V");
		PlayerLevel.Frames(0.1f);
		Assert.Equal(10f - 1f, ahead.health);
		Assert.Equal(10f, behind.health);

		Keys.Hold("A", 6);
		PlayerLevel.Frames(0.2f);
		at = player.transform.position;
		EnemyController inPath = Enemy(at + new Vector3(-2.5f, 0f, 0f), 10f);
		Keys.Press("Alpha1");
		PlayerLevel.Frames(0.4f);
		Assert.True(player.transform.position.x < at.x - 2f, "the dash did not follow the last walk");
		Assert.Equal(10f - 1f, inPath.health);

		Keys.Press("Alpha2");
		PlayerLevel.Frames(0.1f);
		Assert.True(player.externalThreatValue > 0f);                      // taunting
		Assert.True(player.activeAbilities.energy < 2f);                   // 3 - 1 - 1, recharging
		Keys.Press("Alpha3");
		PlayerLevel.Frames(0.1f);
		Assert.False(player.isStealthed);                                  // costs 2
		player.activeAbilities.energy = player.activeAbilities.maxEnergy;
		Keys.Press("Alpha3");
		PlayerLevel.Frames(0.1f);
		Assert.True(player.isStealthed);
	}

	// Damage: TakeDamage scales by the difficulty (Casual takes half), armour and the
	// self-damage factors; the hit is capped at the health left; at zero health a spare part is lost
	// (a lone player is rebuilt at once and is briefly invulnerable); with no parts left the player
	// dies and drops what is left as pickups.
	[Fact]
	public void DamageScalesCostsPartsAndKills()
	{
		PlayerController player = PlayerLevel.Start();
		GameDifficultyLevel casual = ChapterDatabase.GetDifficultyInfo();
		Assert.Equal(0.5f, casual.takeDamageMultiplier);
		float health = player.health;

		Assert.Equal(0.05f, player.TakeDamage(0.1f, DamageSource.Enemy, "test").damage, 4);
		player.statusEffects.ApplyEffect(StatusEffect.Create(StatusEffect.Effect.Armored, 10f, 0.5f));
		Assert.Equal(0.025f, player.TakeDamage(0.1f, DamageSource.Enemy, "test").damage, 4);
		Assert.Equal(0.1f * 0.5f * 0.5f * 0.5f * 0.5f, player.TakeDamage(0.1f, DamageSource.SelfWeapon, "test", player).damage, 4);
		Assert.Equal(health - 0.05f - 0.025f - 0.00625f, player.health, 4);
		Assert.Equal(player.health, player.TakeDamage(100f, DamageSource.Enemy, "test").damage, 3);   // capped at the health left

		Assert.False(player.model.HasPart(Part.Position.Head));
		Assert.Equal(PlayerState.Active, player.state);
		Assert.Equal(player.maxHealth * Core.Instance.reassemblyHealth, player.health, 4);
		Assert.Equal(0f, player.TakeDamage(100f, DamageSource.Enemy, "test").damage);   // invulnerable

		for (int i = 0; i < 10 && !player.isDead; i++)
		{
			PlayerLevel.Frames(player.invulnerabilityTime + 0.1f);
			player.TakeDamage(100f, DamageSource.Enemy, "test");
		}
		Assert.True(player.isDead);
		// Head and arms went as spares; the torso is destroyed and the legs are left to pick up.
		Assert.Contains(Object.FindObjectsOfType<PickUp>(), p => p.target.GetComponent<Part>()?.partInfo?.type == Part.Type.Legs);
	}

	// Pickups: holding the action button over a dropped weapon swaps it onto its arm (the
	// old one is dropped); walking onto a repair kit and holding the button heals.
	[Fact]
	public void PartPickupSwapsTheArmAndRepairKitHeals()
	{
		PlayerController player = PlayerLevel.Start();
		Weapon oldLeft = player.weapons[0];
		Part flechette = WeaponDatabase.Create("Flechette", true);
		flechette.transform.position = player.transform.position;
		PickUp.Attach(flechette.gameObject);
		PlayerLevel.Frames(0.1f);
		Keys.Hold("E", 90);
		PlayerLevel.Frames(1.5f);
		Assert.Equal("Flechette", player.weapons[0].info.id);
		Assert.True(player.weapons[0].isActive);
		Assert.Contains(Object.FindObjectsOfType<PickUp>(), p => p.target == oldLeft.root);

		player.TakeDamage(0.2f, DamageSource.Enemy, "test");
		float hurt = player.health;
		PowerUpInfo kit = PartDatabase.Instance.powerUps[0];
		GameObject obj = Pool.Instantiate(kit.model);
		obj.GetComponent<PowerUp>().info = kit;
		obj.transform.position = player.transform.position + Vector3.right * 3f;
		PlayerLevel.Frames(0.1f);
		Keys.Hold("D", 30);
		PlayerLevel.Frames(0.6f);
		Keys.Hold("E", 90);
		PlayerLevel.Frames(1.5f);
		Assert.Equal(Mathf.Min(player.maxHealth, hurt + kit.value), player.health, 3);
		Assert.False(obj.activeSelf);
	}

	// XP: tokens an enemy leaves fly to the player near them and are counted for him and
	// for the level.
	[Fact]
	public void XpTokensFlyToThePlayerAndCount()
	{
		PlayerController player = PlayerLevel.Start();
		EnemyDatabase enemies = Core.Instance.enemyDatabase;
		int levelCount = enemies.collectedXP;
		enemies.SpawnXPTokens(player.transform.position + new Vector3(1.5f, 0f, 0.5f), 5, Color.white);
		PlayerLevel.Frames(3f);
		Assert.Equal(5, player.info.collectedExp);
		Assert.Equal(levelCount + 5, enemies.collectedXP);
		Assert.Empty(Object.FindObjectsOfType<XPCollectible>());
	}

	static int Active<T>() where T : Component => Object.FindObjectsOfType<T>().Length;

	// Abilities: each active ability on a button activates from its key, takes its energy,
	// starts its cooldown and has its effect; during the cooldown the key does nothing.
	[Fact]
	public void EachActiveAbilityActivatesWithEnergyCooldownAndEffect()
	{
		PlayerController player = PlayerLevel.Start();
		Vector3 start = player.transform.position;
		var effects = new Dictionary<string, Func<bool>>
		{
			{ "Dash", () => (player.transform.position - start).magnitude > 1f },
			{ "Stealth", () => player.isStealthed && player.externalThreatValue < 0f },
			{ "Timestop", () => Active<TimeField>() == 1 },
			{ "TimeAcceleration", () => Active<TimeField>() == 2 },
			{ "HoloPlayer", () => Active<HoloPlayer>() == 1 },
			{ "Taunt", () => player.externalThreatValue > 0f },
			{ "Immortal", () => player.isImmortal },
			{ "Minefield", () => Active<Mine>() == 3 },
			{ "Artillery", () => Active<ArtilleryBeacon>() == 1 },
			{ "HealingNova", () => player.health == player.maxHealth },
			{ "HealingStation", () => Active<HealingStation>() == 1 },
			{ "AmmoDispenser", () => Active<AmmoDispenser>() == 1 },
			{ "Shieldbubble", () => Active<Shieldbubble>() == 1 },
			{ "Nanostorm", () => Active<MeleeDrone>() == 2 },
			{ "ShootingDrone", () => Active<ShooterDrone>() == 2 },
		};
		foreach (var effect in effects)
		{
			player.activeAbilities.StopAll();
			player.activeAbilities.Clear();
			player.activeAbilities.playerController = player;
			player.activeAbilities.Add(new Ability(effect.Key) { button = Ability.Button.One });
			ActiveAbility ability = player.activeAbilities.GetAbility(0);
			player.activeAbilities.energy = player.activeAbilities.maxEnergy;
			if (effect.Key == "HealingNova") player.TakeDamage(0.2f, DamageSource.Enemy, "test");
			start = player.transform.position;

			Keys.Press("Alpha1");
			PlayerLevel.Frames(0.2f);
			Assert.True(effect.Value(), effect.Key + " had no effect");
			float left = player.activeAbilities.maxEnergy - ability.tierInfo.energyCost;
			Assert.InRange(player.activeAbilities.energy, left - 0.01f, left + 0.1f);   // recharging since
			Assert.True(ability.cooldownLeft > 0f, effect.Key + " has no cooldown");

			float energy = player.activeAbilities.energy;
			Keys.Press("Alpha1");
			PlayerLevel.Frames(0.1f);
			Assert.True(player.activeAbilities.energy >= energy, effect.Key + " activated again during its cooldown");
		}
	}

	// Revive, self-destruct: with two players a lost part leaves the mech down; the teammate
	// standing by presses the self-destruct button and rebuilds it; a downed mech alone holds both
	// triggers to self-destruct.
	[Fact]
	public void TeammateRevivesADownedMechAndAloneItSelfDestructs()
	{
		PlayerController mine = PlayerLevel.Start(pads: 1);
		PlayerController mate = PlayerLevel.game.players[1];
		mate.transform.position = mine.transform.position + Vector3.right;
		mine.TakeDamage(100f, DamageSource.Enemy, "test");
		Assert.Equal(PlayerState.Inactive, mine.state);
		Assert.False(mine.weapons[1].isActive);

		Joysticks.Press(PlayerLevel.pad, "A");
		PlayerLevel.Frames(mine.rebuildTime + 0.5f);
		Assert.Equal(PlayerState.Active, mine.state);
		Assert.True(mine.weapons[1].isActive);

		mate.transform.position = mine.transform.position + Vector3.right * 10f;
		PlayerLevel.Frames(mine.invulnerabilityTime + 0.1f);
		mine.TakeDamage(100f, DamageSource.Enemy, "test");
		Assert.Equal(PlayerState.Inactive, mine.state);
		PlayerLevel.Frames(0.1f);   // triggers held when the part is lost do not count
		Keys.Hold("Space", 60 * 4);
		Keys.Hold("LeftControl", 60 * 4);
		PlayerLevel.Frames(2f);
		Assert.Equal(PlayerState.Inactive, mine.state);
		PlayerLevel.Frames(1.5f);
		Assert.True(mine.isDead);
	}

	// Charge laser, shield, heat: the railgun charges while the trigger is held and fires a
	// beam on release whose damage follows the charge, through every enemy on its line; the shield
	// raises its dome while the trigger is held, heats up and drops it on release.
	[Fact]
	public void ChargedLaserPiercesAndShieldHeatsUp()
	{
		PlayerLevel.Start();   // the beam's trace pools its particles under the level's Game
		Weapon railgun = WeaponDatabase.Create("Railgun", true).weapon;
		railgun.Activate(null);
		railgun.root.transform.position = new Vector3(0f, 0f, 20f);
		Vector3 muzzle = railgun.transform.position;
		EnemyController first = Enemy(muzzle + new Vector3(5f, 0, 0), 10f);
		EnemyController second = Enemy(muzzle + new Vector3(9f, 0, 0), 10f);
		for (int i = 0; i < 30; i++) { railgun.HandleInput(true, false, 0f); Runtime.Frame(); }
		Assert.InRange(railgun.charge, 0.4f, 0.6f);
		Assert.Equal(10f, first.health);
		railgun.HandleInput(false, false, 0f);
		GameBoot.Frames(3);
		float damage = 10f - first.health;
		// The curve over the charge, which decays from 0.5 for the frame after the release.
		Assert.InRange(damage, railgun.info.damageCurve.Evaluate(0.45f), railgun.info.damageCurve.Evaluate(0.5f) + 0.01f);
		Assert.Equal(first.health, second.health, 3);
		Assert.Equal(2, railgun.ammo);

		Weapon shield = WeaponDatabase.Create("Shield", false).weapon;
		shield.Activate(null);
		shield.HandleInput(true, false, 0f);
		GameBoot.Frames(2);
		Assert.True(shield.isShieldActive);
		for (int i = 0; i < 30; i++) { shield.HandleInput(true, false, 0f); Runtime.Frame(); }
		Assert.True(shield.heat > 0f);
		shield.HandleInput(false, false, 0f);
		GameBoot.Frames(2);
		Assert.False(shield.isShieldActive);
	}

	// Kills: an explosion credited to a player counts the enemies it kills, returns the
	// count and adds them to the player's kills; enemies that survive are not counted.
	[Fact]
	public void CreditedExplosionReturnsAndCountsKills()
	{
		PlayerController player = PlayerLevel.Start();
		MasterAI.Instance.Reset();   // as when a level starts
		GameObject shooter = Resources.Load<GameObject>("Prefabs/Enemies/Shooter");
		Vector3 blast = player.transform.position + new Vector3(0f, 0f, 20f);
		EnemyController[] enemies = new[] { new Vector3(1f, 0, 0), new Vector3(-1f, 0, 0), new Vector3(0, 0, 1f) }
			.Select(offset => Object.Instantiate(shooter, blast + offset, Quaternion.identity).GetComponent<EnemyController>()).ToArray();
		PlayerLevel.Frames(0.1f);
		enemies[2].health = 1000f;
		int kills = player.stats.kills;

		Assert.Equal(2, Explosion.CalculateExplosion(blast, 4f, 100f, DamageSource.PlayerWeapon, "test", player));
		Assert.Equal(kills + 2, player.stats.kills);
		Assert.True(enemies[0].health <= 0f && enemies[1].health <= 0f);
		Assert.True(enemies[2].health > 0f);
	}

	// Ricochet: a shot that hits a shield bounces back off it instead of passing.
	[Fact]
	public void ShotsRicochetOffShields()
	{
		GameBoot.Boot();
		Weapon bolter = WeaponDatabase.Create("Bolter", true).weapon;
		bolter.Activate(null);
		Vector3 muzzle = bolter.transform.position;
		var dome = new GameObject("Dome") { tag = "Shield" };
		dome.transform.position = muzzle + new Vector3(5f, 0, 0);
		dome.AddComponent<SphereCollider>().radius = 1f;
		dome.AddComponent<ShieldDome>().maxEnergy = 5f;
		GameBoot.Frames(2);
		bolter.HandleInput(true, false, 0f);
		Runtime.Frame();
		bolter.HandleInput(false, false, 0f);
		Projectile shot = Object.FindObjectsOfType<Projectile>().Single();
		Assert.True(shot.GetComponent<Rigidbody>().velocity.x > 0f);
		GameBoot.Frames(20);
		Assert.True(shot.GetComponent<Rigidbody>().velocity.x < 0f, "the shot did not bounce");
		Assert.True(shot.transform.position.x < dome.transform.position.x - 1f);
	}

	// Bursts, spread: a timed burst fires its rounds one at a time, ammoInterval apart, for
	// a single round of the clip; with Even spread the shots are spaced evenly edge to edge.
	[Fact]
	public void BurstFiresOverTimeForOneRoundWithEvenSpread()
	{
		GameBoot.Boot();
		Weapon weapon = WeaponDatabase.Create("Bolter", true).weapon;
		WeaponInfo info = weapon.info.Clone();
		info.fireType = Weapon.FireType.SingleFire;
		info.ammoFired = 3; info.ammoInterval = 0.1f; info.burstSize = 1;
		info.spreadType = Weapon.SpreadType.Even; info.spread = 20f;
		weapon.info = info;
		weapon.Activate(null);
		weapon.HandleInput(true, false, 0f);
		Runtime.Frame();
		Assert.Single(Object.FindObjectsOfType<Projectile>());
		Assert.Equal(19, weapon.ammo);
		for (int i = 0; i < 14; i++) { weapon.HandleInput(true, false, 0f); Runtime.Frame(); }
		Projectile[] shots = Object.FindObjectsOfType<Projectile>();
		Assert.Equal(19, weapon.ammo);
		Assert.Equal(new[] { -10f, 0f, 10f }, shots.Select(p => p.GetComponent<Rigidbody>().velocity)
			.Select(v => Mathf.Round(Mathf.Atan2(v.z, v.x) * Mathf.Rad2Deg)).OrderBy(a => a));
	}

	// Heat: a held shield heats a step a shot; at the clip size it overheats, drops the
	// dome and cools back to zero over the reload time before it can be raised again.
	[Fact]
	public void ShieldOverheatsDropsAndCoolsDown()
	{
		GameBoot.Boot();
		Weapon shield = WeaponDatabase.Create("Shield", false).weapon;
		shield.Activate(null);
		for (int i = 0; i < 240 && !shield.isReloading; i++) { shield.HandleInput(true, false, 0f); Runtime.Frame(); }
		Assert.True(shield.isReloading, "the shield never overheated");
		Assert.Equal(5f, shield.heat, 1);
		GameBoot.Frames(2);
		Assert.False(shield.isShieldActive);
		Frames(1f);
		Assert.True(shield.isReloading);
		Frames(0.6f);
		Assert.False(shield.isReloading);
		Assert.Equal(0f, shield.heat);
		Assert.True(GameBoot.RunUntil(() => { shield.HandleInput(true, false, 0f); return shield.isShieldActive; }, 30));
	}

	// Minefield: the thrown mines fall, plant themselves on the ground as triggers, and one goes
	// off when an enemy walks into it, hurting it.
	[Fact]
	public void MinesLandArmAndGoOffOnAnEnemy()
	{
		PlayerController player = PlayerLevel.Start(slot => slot.info.abilities.Add(new Ability("Minefield") { button = Ability.Button.One }));
		Physics.gravity = new Vector3(0f, -9.81f, 0f);   // mines fall; the player's Y is frozen
		Keys.Press("Alpha1");
		Frames(1.5f);
		Mine[] mines = Object.FindObjectsOfType<Mine>();
		Assert.Equal(3, mines.Length);
		Assert.All(mines, m => Assert.True(m.transform.position.y == 0f && m.sphereCollider.isTrigger && m.GetComponent<Rigidbody>().isKinematic));

		EnemyController enemy = Enemy(mines[0].transform.position + new Vector3(0f, 0f, -5f), 10f);
		for (int i = 0; i < 10 && mines[0].gameObject.activeSelf; i++) { enemy.transform.position += new Vector3(0f, 0f, 0.5f); Frames(0.05f); }
		Assert.False(mines[0].gameObject.activeSelf);
		Assert.InRange(enemy.health, 8f, 9.99f);
		Assert.Equal(2, Object.FindObjectsOfType<Mine>().Length);
	}

	// Artillery: the ability key throws a beacon; where it lands a strike comes down around it and
	// the blasts hurt the enemy there; the beacon goes when the strike is done.
	[Fact]
	public void ArtilleryBeaconStrikeComesDownAndDamages()
	{
		PlayerController player = PlayerLevel.Start(slot => slot.info.abilities.Add(new Ability("Artillery") { button = Ability.Button.One }));
		Physics.gravity = new Vector3(0f, -9.81f, 0f);   // the beacon is thrown in an arc; the player's Y is frozen
		// The level's ground box, as the city generator sizes it (top at height 0).
		BoxCollider ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ground") }.AddComponent<BoxCollider>();
		ground.size = new Vector3(100f, 10f, 100f);
		ground.center = new Vector3(0f, -5f, 0f);
		Keys.Press("Alpha1");
		PlayerLevel.Frames(0.1f);
		ArtilleryBeacon beacon = Object.FindObjectsOfType<ArtilleryBeacon>().Single();
		Assert.True(GameBoot.RunUntil(() => beacon.body.velocity == Vector3.zero, 120), "the beacon did not come down");
		Assert.InRange(beacon.transform.position.y, 0f, 0.5f);   // it lands on the ground box and rests there
		EnemyController enemy = Enemy(beacon.transform.position, 10f);
		PlayerLevel.Frames(3f);
		Assert.NotEmpty(Object.FindObjectsOfType<ArtilleryGrenade>());
		PlayerLevel.Frames(3.5f);
		Assert.Empty(Object.FindObjectsOfType<ArtilleryGrenade>());
		Assert.False(beacon.gameObject.activeSelf);
		Assert.InRange(enemy.health, 0f, 8f);                // 4 grenades of 2 within radius 3
		Assert.Equal(player.maxHealth, player.health);       // thrown well out of the blasts
	}

	// Targets: a shot nobody owns hurts the player it hits (halved on Casual) and a shot
	// hurts the prop it hits.
	[Fact]
	public void ShotsHitPlayersAndProps()
	{
		PlayerController player = PlayerLevel.Start();
		Weapon bolter = WeaponDatabase.Create("Bolter", true).weapon;
		bolter.Activate(null);
		bolter.root.transform.position = player.transform.position + new Vector3(-6f, 0f, 0f);
		float health = player.health;
		bolter.HandleInput(true, false, 0f);
		Runtime.Frame();
		bolter.HandleInput(false, false, 0f);
		GameBoot.Frames(30);
		Assert.Equal(health - 0.5f * 0.5f, player.health, 3);

		GameBoot.Frames(30);
		LevelProp crate = Object.Instantiate(Resources.Load<GameObject>("Props/Crate"), bolter.transform.position + new Vector3(0f, -0.6f, -5f), Quaternion.identity).GetComponent<LevelProp>();
		GameBoot.Frames(2);
		bolter.HandleInput(true, false, 90f);   // toward -z
		Runtime.Frame();
		bolter.HandleInput(false, false, 90f);
		GameBoot.Frames(30);
		Assert.Equal(1f - 0.5f, crate.health, 3);
	}

	// Stick, split: a spear sticks in the enemy it hits and moves with it; a splitting shot
	// that kills goes on as two shots at +-45 degrees with half the damage each.
	[Fact]
	public void SpearsStickAndKillingShotsSplit()
	{
		PlayerController player = PlayerLevel.Start();
		Weapon spear = WeaponDatabase.Create("Speargun", true).weapon;
		spear.Activate(null);
		spear.root.transform.position = player.transform.position + new Vector3(-6f, 0f, 4f);
		EnemyController target = Enemy(spear.transform.position + new Vector3(6f, 0f, 0f), 10f);
		spear.HandleInput(true, false, 0f);
		Runtime.Frame();
		spear.HandleInput(false, false, 0f);
		Projectile stuck = Object.FindObjectsOfType<Projectile>().Single();
		GameBoot.Frames(20);
		Assert.Equal(Vector3.zero, stuck.GetComponent<Rigidbody>().velocity);
		Vector3 offset = stuck.transform.position - target.transform.position;
		target.transform.position += new Vector3(0f, 0f, 1f);
		GameBoot.Frames(2);
		Assert.True(stuck.gameObject.activeSelf);
		Assert.True((stuck.transform.position - target.transform.position - offset).magnitude < 0.01f, "the spear did not follow");

		MasterAI.Instance.Reset();
		Weapon bolter = WeaponDatabase.Create("Bolter", false).weapon;
		bolter.Activate(null);
		bolter.root.transform.position = player.transform.position + new Vector3(-6f, 0f, -4f);
		Vector3 muzzle = bolter.transform.position;
		EnemyController weak = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Enemies/Shooter"), new Vector3(muzzle.x + 3f, 0f, muzzle.z), Quaternion.identity).GetComponent<EnemyController>();
		GameBoot.Frames(2);
		weak.health = 0.1f;
		bolter.HandleInput(true, false, 0f);
		Runtime.Frame();
		bolter.HandleInput(false, false, 0f);
		Projectile shot = Object.FindObjectsOfType<Projectile>().Single(p => p != stuck);
		shot.splitOnHit = true;        // as a splitting shot's prefab sets it
		shot.destroyOnHit = false;
		Assert.True(GameBoot.RunUntil(() => weak.health <= 0f, 30));
		GameBoot.Frames(2);
		Projectile[] split = Object.FindObjectsOfType<Projectile>().Where(p => p != stuck).ToArray();
		Assert.Equal(2, split.Length);
		Assert.All(split, p => Assert.Equal(0.25f, p.damage, 3));
		Assert.Equal(90f, Vector3.Angle(split[0].GetComponent<Rigidbody>().velocity, split[1].GetComponent<Rigidbody>().velocity), 0);
	}
}
