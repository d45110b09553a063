/*
 * Runs one player's assembled character: Update handles regeneration, auras, abilities, input, the
 * inactive state where a nearby active player can start a rebuild, timers and screen prompts;
 * FixedUpdate moves the rigidbody or drives a dash; LateUpdate refreshes effects, threat decay and
 * position recovery. Damage and healing pass through TakeDamage, which applies team, friendly-fire
 * and difficulty scaling and a per-second cap, then hands lethal hits to HandleDeath, which gives
 * up a spare part or calls Die. Part changes go through PickUpPart, TakeSparePart and Die, and
 * UpdateStats recomputes speed, health, toughness, energy and passive effects from the equipped
 * parts and abilities.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Selnoto.PVP;
using RewiredConsts;
using Object = UnityEngine.Object;
using Pole = Rewired.Pole;

/// <summary>
/// Class to control player behaviour.
/// </summary>
public partial class PlayerController : MonoBehaviour
{
	/// <summary>
	/// Slot 0 holds the left-arm weapon and slot 1 the right-arm one, as PickUpPart and
	/// ConstructModel fill them; a slot becomes null when TakeSparePart or Die removes that arm, so
	/// the movement, input and stats code checks for null first.
	/// </summary>
	[HideInInspector]
	public Weapon[] weapons = new Weapon[2];
	public InputController input;
	public PlayerIndicator indicator;
	public bool ignoreInCamera = false;
	/// <summary>
	/// A player counts as ignored by the camera and by group teleporting while the flag is set or
	/// while dead.
	/// </summary>
	public bool isIgnoredInCamera
	{
		get { return ignoreInCamera || isDead; }
	}
	public bool destroyTorso = true;
	public bool canConsumePartPickUps = true;
	public bool canConsumePlayerParts = true;
	public bool explodeWhenOnlyTorso = true;
	/// <summary>
	/// Same test as isActive, so inactive and dead players cannot be targeted.
	/// </summary>
	public bool isTargetable { get { return state == PlayerState.Active; } }
	/// <summary>
	/// When set, totalHealth and totalMaxHealth treat each remaining head or arm as an extra ring
	/// of maxHealth on the indicator.
	/// </summary>
	public bool splitHealthRing = true;
	public float health = 1.0f;
	public float maxHealth = 1.0f;
	public float baseToughness = 1.0f;
	public float invulnerabilityTime = 1.0f;
	public float pickUpCooldownTime = 2.0f;
	public Color invulnerabilityEffectColor = new Color(0.0f, 0.5f, 1.0f, 1.0f);
	[Tooltip("The bigger, the more oil it'll spill when taking hit")]
	public float oilBleedScale = 100.0f;
	public PlayerInfo info;
	public bool disableHealing;
	public bool ignoreFriendlyDamageToggle;

	//max DPS that can be dealt.
	public float maxReceiveDPS
	{
		// Read from the current difficulty on every access; TakeDamage lets at most this much
		// damage through per one-second window.
		get
		{
			return ChapterDatabase.GetDifficultyInfo().maxReceiveDPS;
		}
	}

	//this will accumulated damages dealt.
	float accumulatedDamage;
	//Timer to count down on the damage.
	float accumulatedDamageTimer;

	/// <summary>
	/// Updates the dps.
	/// </summary>
	void UpdateDPS()
	{
		// Called each LateUpdate. TakeDamage opens a one-second window on the first hit and adds
		// to accumulatedDamage; when the window runs out the total resets. With maxReceiveDPS 0.5,
		// hits of 0.3 and 0.4 within one window deal 0.3 and 0.2, and later hits in that window
		// deal nothing.
		if(accumulatedDamageTimer > 0)
		{
			accumulatedDamageTimer -= Time.deltaTime;

			//no more attempts.
			if(accumulatedDamageTimer <= 0)
			{
				accumulatedDamage = 0;
			}
		}
	}

	public float healthState
	{
		// Fraction of the current ring only, from 0 to 1 because SetHealth clamps health to
		// maxHealth; the low-health effects in LateUpdate compare against it.
		get { return health / maxHealth; }
	}
	public float totalHealth
	{
		get
		{
			// Spare head and arms each add a full maxHealth above the current ring. With head and
			// both arms n is 3, giving 2 * maxHealth + health; with only one of them the total is
			// just health.
			if (splitHealthRing)
			{
				int n = 0;
				if (model.HasPart(Part.Position.Head)) ++n;
				if (model.HasPart(Part.Position.LeftArm)) ++n;
				if (model.HasPart(Part.Position.RightArm)) ++n;
				return (n - 1) * maxHealth + health;
			}
			return health;
		}
	}
	
	public float totalMaxHealth
	{
		get
		{
			// Three rings, one for the head and one per arm, matching the largest n in
			// totalHealth.
			if (splitHealthRing)
				return maxHealth * 3.0f;
			return maxHealth;
		}
	}
	
	public float totalHealthState
	{
		// Passed to the player indicator by SetHealth.
		get { return totalHealth / totalMaxHealth; }
	}
	
	public bool isInvulnerable
	{
		// Only isImmortal and the timer set in HandleDeath count; TakeDamage still lets healing
		// through while invulnerable.
		get { return isImmortal || invulnerabilityTimer > 0; }
	}
	
	public bool CanPickUpParts
	{
		// The cooldown is started by HandleDeath, so a player who just lost a part cannot grab a
		// replacement straight away.
		get { return pickUpCooldownTimer <= 0 && !rebuilding && isActive && enabled; }
	}
	
	public bool isSupercharged
	{
		get { return superchargeTime > 0.0f; }
	}
	
	public bool isDead
	{
		get { return state == PlayerState.Dead; }
	}
	
	public bool isActive
	{
		get { return state == PlayerState.Active; }
	}
	
	public bool canMove
	{
		// Inactive players move only when canMoveWhenInactive is set; dead players never move.
		get { return state == PlayerState.Active || (state == PlayerState.Inactive && canMoveWhenInactive); }
	}
	public bool canMoveWhenInactive = false;
	public bool explodeWhenInactive;

	public bool canSelfDestruct
	{
		// playerNear comes from Update's scan for an active player within reviveRange, so the
		// self-destruct hold is offered only when nobody is near enough to start a rebuild.
		get { return state == PlayerState.Inactive && !rebuilding && !playerNear; }
	}
	
	public bool showHelpPrompt
	{
		// Update switches this prompt between its states depending on whether a helper is near.
		get { return state == PlayerState.Inactive && !rebuilding; }
	}

	public bool isDisabled
	{
		get { return !gameObject.activeSelf; }
	}
	
	public Vector2 position
	{
		// Maps world X and Z to the 2D position; the setter also puts the player at height 0.
		get { return new Vector2(transform.position.x, (transform.position.z)); }
		set { transform.position = new Vector3(value.x, 0, (value.y)); }
	}
	
	public float torsoRotation
	{
		// Torso and legs turn through the model, while HandleAim keeps the root transform
		// unrotated.
		get { return model.torsoAngle; }
		set { model.SetTorsoAngle(value); }
	}
	
	public float legsRotation
	{
		get { return model.transform.eulerAngles.y; }
		set { model.SetLegsAngle(value); }
	}
	
	public PlayerModel model
	{
		get
		{
			// Looked up once on first access and cached in model_; melee and body use the same
			// pattern.
			return model_ ?? (model_ = GetComponentInChildren<PlayerModel>());
		}
	}
	
	public PlayerMeleeAttack melee
	{
		get
		{
			return melee_ ?? (melee_ = GetComponent<PlayerMeleeAttack>());
		}
	}
	
	public PlayerHUD hud { get; private set; }
	
	public float timeElapsedWithoutDamage
	{
		// lastDamaged is a game-time stamp set on each damaging hit and zeroed by Respawn, so
		// before the first hit this equals the whole game time.
		get { return Game.gameTime - lastDamaged; }
	}
	
	public bool wasDamaged
	{
		get { return lastDamaged > 0; }
	}
	
	public Rigidbody body
	{
		get { return body_ ?? (body_ = GetComponent<Rigidbody>()); }
	}

	public int teamID
	{
		get
		{
			// Outside competitive team games every player reports -1; TakeDamage reads info.teamID
			// directly instead of this property.
			if (Singleton<Game>.Instance.isCompetitve && PVPDatabase.CurrentRuleset.gameType == PVPGameType.Team)
			{
				return info.teamID;
			}

			return -1;
		}
	}
	
	/// <summary>
	/// Counts down in Update; HandleDeath sets it to invulnerabilityTime when a part is lost.
	/// </summary>
	public float invulnerabilityTimer = 0;
	private float pickUpCooldownTimer = 0;
	public SuperchargeEffect superchargeEffect;
	/// <summary>
	/// Seconds left; UpdateSupercharge counts it down and calls EndSupercharge once it reaches
	/// zero.
	/// </summary>
	public float superchargeTime = 0;
	public GameObject rebuildEffectTorso;
	public ParticleSystem invulnerabilityParticles;
	private Renderer[] renderers;

	private float shieldIntensity;

	public ParticleSystem splatter;
	public ParticleSystem onHitSparks;
	/// <summary>
	/// Set by each damaging hit in proportion to the damage and faded by UpdateBleeding, which uses
	/// it as the splatter emission rate.
	/// </summary>
	private float bleedAmount;
	public ParticleSystem onKilledEffect;
	public ParticleSystem healingParticles;
	public ParticleSystem fuelPickupParticles;
	public ParticleSystem teleportVFX;
	/// <summary>
	/// Active players fight; Inactive ones have lost a part and wait for a rebuild unless revived
	/// at once; Dead ones are out. SetHealth only changes health while Active.
	/// </summary>
	public PlayerState state;
	/// <summary>
	/// Seconds both triggers have been held while self-destruct is allowed; reset as soon as they
	/// are not both held.
	/// </summary>
	private float selfDestructionTimer;
	/// <summary>
	/// Set when a part is lost so triggers still held from combat do not start the self-destruct
	/// hold; cleared once both triggers are no longer held together.
	/// </summary>
	private bool requireTriggerRelease = false;
	/// <summary>
	/// Set by Respawn to block firing until both fire buttons have been released once.
	/// </summary>
	private bool requireTriggerReleaseForFiring;
	private bool playerNear;
	/// <summary>
	/// Makes melee trigger once per press; see HandleInput.
	/// </summary>
	private bool meleeButtonDown;
	/// <summary>
	/// True from the moment a helper presses the button until rebuildTimer runs out in Update.
	/// </summary>
	private bool rebuilding;
	private float rebuildTimer;
	public RebuilderDrone[] rebuildDrones;
	public SoundEffect takeDamageSound;
	/// <summary>
	/// Blocks new hit sounds until the previous clip's length has passed.
	/// </summary>
	private float takeDamageSoundTimer;
	public SoundEffect partLostSound;
	public SoundEffect deathSound;
	public float lowHealthPulseInterval;
	private float lowHealthPulseTimer;
	public float reservedXP;
	public Vector2 movementInput;
	/// <summary>
	/// Degrees in the legs' yaw convention, kept while there is no input so Dash and leg turning
	/// use the last walked direction.
	/// </summary>
	private float lastMovementDirection;
	/// <summary>
	/// Taken from the legs part in UpdateStats; Omnidirectional when the legs have no
	/// LegsController.
	/// </summary>
	private LegsController.DirectionType legsDirectionType;
	private PlayerModel model_;
	private PlayerMeleeAttack melee_;
	public bool abilityHealthRegen;
	public float abilityHealthRegenAmount;
	public float abilityHealthRegenDelay;
	public bool abilityProtectiveAura;
	public float abilityProtectiveAuraAmount;
	public float abilityProtectiveAuraRange;
	public float explosionDamageMultiplier;
	public float explosionRadiusMultiplier;
	public float backstabDamageMultiplier;
	public float toughness;
	public float slowBonus;
	/// <summary>
	/// Game time of the last damaging hit; 0 until the first one.
	/// </summary>
	public float lastDamaged;

	//True if health is below the say number.
	public ParticleSystem[] healthIndicatorVFX;
	/// <summary>
	/// Paired by index with healthIndicatorVFX, so both arrays need the same length; each entry is
	/// a healthState fraction.
	/// </summary>
	public float[] healthLowIndicatorThresholds;

	/// <summary>
	/// Creates the StatusEffects component that movement and damage code read, tints the highlight,
	/// map marker and trail with the player's main colour, and hides the rebuild drones until a
	/// rebuild begins.
	/// </summary>
	void Start()
	{
		pvpAutodestructTimer.gameObject.SetActive(false);

		statusEffects = gameObject.AddComponent<StatusEffects>();

		var material = highlightRenderer.material;
		material.SetColor("_TintColor", info.color.mainColor);
		highlightRenderer.material = material;

		mapMarkerRenderer.material.SetColor("_TintColor", info.color.mainColor);
		mapTrail.material.SetColor("_TintColor", info.color.mainColor);

		for(int i = 0; i < rebuildDrones.Length; ++i)
			rebuildDrones[i].gameObject.SetActive (false);

	}

	/// <summary>
	/// Last position the city generator reports as walkable, updated in LateUpdate; separate from
	/// lastGoodPosition, which UpdateGoodPosition uses to pull the player back.
	/// </summary>
	public Vector3 lastValidPosition { get; private set; }

	void Update()
	{
		// Nothing here, including input, timers and prompts, runs while the game is not running.
		if (!Game.isRunning)
		{
			return;
		}
		
		if (Singleton<Game>.Exists)
		{
			// Regrouping needs the city (PathfindingService.IsSpawnable), which a versus map has not.
			if(teleportToGroup && !Singleton<Game>.Instance.isCompetitve)
				TeleportToGroup();
		}

		if (isActive)
		{
			// Regeneration is negative damage through TakeDamage, so disableHealing and the clamp
			// in SetHealth still apply. It starts only after abilityHealthRegenDelay seconds
			// without a hit; an amount of 0.06 per second heals 0.001 per frame at 60 frames per
			// second.
			if (abilityHealthRegen && health < maxHealth && abilityHealthRegenDelay < timeElapsedWithoutDamage)
				TakeDamage(-abilityHealthRegenAmount * Time.deltaTime, DamageSource.PlayerAbility, "Regeneration", this);
		}
			
		if (abilityProtectiveAura)
		{
			// Every other player returned for abilityProtectiveAuraRange gets the Armored effect
			// re-applied each frame; the player itself is skipped.
			foreach (var plr in Singleton<Game>.Instance.GetPlayersInRange(position, abilityProtectiveAuraRange))
			{
				if (plr != this)
					plr.statusEffects.ApplyEffect(StatusEffect.Create(StatusEffect.Effect.Armored, 0.1f, abilityProtectiveAuraAmount));
			}
		}
		
		activeAbilities.Update();
		
		// HandleInput reads canSelfDestruct, which uses playerNear from the previous frame's scan,
		// because playerNear is cleared and recomputed only below.
		HandleInput();
		
		playerNear = false;
		
		if (state == PlayerState.Inactive)
		{
			if (!rebuilding)
			{
				if (null != helpPrompt)
					helpPrompt.GetComponent<GraphicState>().SetState(0, false);
				
				// Any other active player within reviveRange counts as near. The first one
				// pressing SelfDestruct starts the rebuild and ends the scan; otherwise the help
				// prompt switches to its second state and shows that player's button.
				Collider[] colliders = Physics.OverlapSphere(transform.position, reviveRange);
				for (int i = 0; i < colliders.Length; ++i)
				{
					PlayerController plr = colliders[i].GetComponent<PlayerController>();
					if (plr != null && plr != this && plr.isActive)
					{
						playerNear = true;
						if (plr.info.input.GetButtonDown(Action.SelfDestruct))
						{
							rebuilding = true;
						}
						if (rebuilding)
						{
							StartRebuilding();
							break;
						}
						if (null != helpPrompt)
						{
							helpPrompt.GetComponent<GraphicState>().SetState(1, false);
							GlyphDatabase.Instance.SetImage(helpPrompt.image, plr.info.input, Action.SelfDestruct, Pole.Positive);
						}
					}
				}
			}
			else
			{
				//update rebuild state
				rebuildTimer -= Time.deltaTime;
				// When the timer runs out the player is revived with reassembly health, then base
				// threat is recomputed.
				if (rebuildTimer <= 0.0f)
				{
					rebuilding = false;
					RebuildTorso();

					//update enemy aggro list
					OnEndRebuilding();
				}
			}
		}
		
		if (pickUpCooldownTimer > 0.0f)
			pickUpCooldownTimer -= Time.deltaTime;
		
		if (invulnerabilityTimer > 0.0f)
			invulnerabilityTimer -= Time.deltaTime;
		
		if (takeDamageSoundTimer > 0.0f)
			takeDamageSoundTimer -= Time.deltaTime;
		
		if (lowHealthPulseTimer > 0.0f)
			lowHealthPulseTimer -= Time.deltaTime;
		
		// lowHealthThreshold is compared with absolute health, not healthState; the pulse repeats
		// every lowHealthPulseInterval seconds while health stays low.
		if (isActive && health < lowHealthThreshold && lowHealthPulseTimer <= 0.0f)
		{
			GamepadManager.Vibrate(info.input, GamepadPulse.LowHealth, GamepadPulse.Side.None, 1);
			lowHealthPulseTimer = lowHealthPulseInterval;
		}
		
		// With explodeWhenInactive the player dies as soon as it becomes inactive, without the
		// explosion damage.
		if (state == PlayerState.Inactive && explodeWhenInactive)
		{
			SelfDestruct(false);
		}
		
		// Prompts exist only outside competitive play, and both follow the player's screen
		// position.
		if ((canSelfDestruct || showHelpPrompt) && !Singleton<Game>.Instance.isCompetitve)
		{
			Vector3 pos = transform.position;
			pos = Singleton<CameraController>.Instance.cam.WorldToScreenPoint(pos);
			
			if (canSelfDestruct)
			{
				// Created once under the HUD and afterwards only shown or hidden; its glyphs are
				// set again each time it reappears.
				if (null == selfDestructionPrompt)
				{
					selfDestructionPrompt = Object.Instantiate(selfDestructionPromptPrefab);
					selfDestructionPrompt.transform.SetParent(GameHUD.Instance.transform, false);
					
					GlyphDatabase.Instance.SetImage(selfDestructionPrompt.fireLeftIcon, info.input, Action.FireLeft, Pole.Positive);
					GlyphDatabase.Instance.SetImage(selfDestructionPrompt.fireRightIcon, info.input, Action.FireRight, Pole.Positive);
				}
				if (!selfDestructionPrompt.gameObject.activeSelf)
				{
					selfDestructionPrompt.gameObject.SetActive(true);
					
					GlyphDatabase.Instance.SetImage(selfDestructionPrompt.fireLeftIcon, info.input, Action.FireLeft, Pole.Positive);
					GlyphDatabase.Instance.SetImage(selfDestructionPrompt.fireRightIcon, info.input, Action.FireRight, Pole.Positive);
				}
				RectTransform rtran = selfDestructionPrompt.transform as RectTransform;
				pos.z = rtran.position.z;
				rtran.position = pos;
				// Fill shows hold progress: with selfDestructionTime 1 and both triggers held for
				// 0.25 seconds it is 0.25.
				selfDestructionPrompt.image.fillAmount = (selfDestructionTimer / selfDestructionTime);
			}
			else if (null != selfDestructionPrompt && selfDestructionPrompt.gameObject.activeSelf)
			{
				selfDestructionPrompt.gameObject.SetActive(false);
			}
			
			if (showHelpPrompt)
			{
				if (null == helpPrompt)
				{
					helpPrompt = Object.Instantiate(helpPromptPrefab);
					helpPrompt.transform.SetParent(GameHUD.Instance.transform, false);
				}
				if (!helpPrompt.gameObject.activeSelf)
				{
					helpPrompt.gameObject.SetActive(true);
				}
				RectTransform rtran = helpPrompt.transform as RectTransform;
				pos.z = rtran.position.z;
				// Placed 30 screen units above the player's screen point.
				pos.y += 30;
				rtran.position = pos;
			}
			else if (null != helpPrompt && helpPrompt.gameObject.activeSelf)
			{
				helpPrompt.gameObject.SetActive(false);
			}
		}
		else
		{
			if (null != selfDestructionPrompt && selfDestructionPrompt.gameObject.activeSelf)
			{
				selfDestructionPrompt.gameObject.SetActive(false);
			}
			if (null != helpPrompt && helpPrompt.gameObject.activeSelf)
			{
				helpPrompt.gameObject.SetActive(false);
			}
		}
	}

	void LateUpdate()
	{
		if (MapGenerator.CityGenerator.current && MapGenerator.CityGenerator.current.IsWalkable(transform.position))
		{
			lastValidPosition = transform.position;
		}

		UpdateInvulnerabilityVFX();
		UpdateBleeding();
		UpdateSupercharge();
		UpdateDynamicThreat();

		UpdateDPS();

		// Each effect plays while the player is active and healthState is below its threshold, and
		// is stopped otherwise. With thresholds 0.5 and 0.25 and healthState 0.3, only the first
		// plays.
		for (var i = 0; i < healthLowIndicatorThresholds.Length; ++i)
		{
			if (healthLowIndicatorThresholds[i] > healthState && isActive)
			{
				if(!healthIndicatorVFX[i].isPlaying)
					healthIndicatorVFX[i].Play();
				continue;
			}
			healthIndicatorVFX[i].Stop();
		}
		// Editor-only key U plays the drone and torso rebuild effects without changing state,
		// using the current rebuildEffectTime.
		if (Application.isEditor && Input.GetKeyDown(KeyCode.U))
		{
			StartRebuildDrones();
			StartCoroutine(PlayRebuildTorsoEffect());
		}

		// move to last valid segment in case you are placed outside the city.
		UpdateGoodPosition();

		// In competitive play the autodestruct timer shows while both arms are gone and is hidden
		// once either arm is back.
		if (Singleton<Game>.Instance.isCompetitve)
		{
			if (!model.HasPart(Part.Position.LeftArm) && !model.HasPart(Part.Position.RightArm))
			{
				if (!pvpAutodestructTimer.isActiveAndEnabled) pvpAutodestructTimer.gameObject.SetActive(true);	
			}
			else
			{
				pvpAutodestructTimer.gameObject.SetActive(false);
			}
		}
	}
	
	void HandleAim()
	{
		if (canMove && Singleton<Core>.Instance.overrides.allowPlayerMovement)
		{
			// Turns the torso toward the aim angle plus 90, which HandleInput subtracts again for
			// the weapons; turningPenaltyValue from HandleMovement slows the turn, and a penalty
			// of 1 stops it.
			torsoRotation = Mathf.LerpAngle(torsoRotation, input.GetAngle() + 90, Time.deltaTime * turnSpeed * (1.0f - turningPenaltyValue));
		}
		// The root stays unrotated; only the model's torso and legs carry rotation.
		transform.rotation = Quaternion.identity;
	}
	
	void HandleMovement()
	{
		if (!Singleton<Core>.Instance.overrides.allowPlayerMovement)
		{
			// With movement disabled globally, input is zeroed and the running state is left as it
			// is.
			movementInput = Vector2.zero;
			return;
		}
		
		if (canMove)
		{
			movementInput = input.GetMovement();
		}
		else
		{
			movementInput = Vector2.zero;
		}
		
		bool wasRunning = isRunning;
		// Once running, releasing Run keeps the player running until movement stops or a fire
		// button is held. Starting needs Run held, no fire button and no pending
		// requireRunButtonRelease from an ability activation.
		if (isRunning && !info.input.GetButton(Action.Run))
		{
			if (movementInput.magnitude <= 0 || info.input.GetButton(Action.FireLeft) || info.input.GetButton(Action.FireRight))
			{
				isRunning = false;
			}
		}
		else
		{
			if (info.input.GetButton(Action.Run) && !requireRunButtonRelease && !info.input.GetButton(Action.FireLeft) && !info.input.GetButton(Action.FireRight))
			{
				isRunning = true;
			}
		}
		
		// Weapons refresh their laser only when running starts or stops.
		if (isRunning != wasRunning)
		{
			if (null != weapons[0])
				weapons[0].UpdateLaserState();
			if (null != weapons[1])
				weapons[1].UpdateLaserState();
		}
		
		// The ability lock on running clears as soon as Run is released.
		if (!info.input.GetButton(Action.Run))
		{
			requireRunButtonRelease = false;
		}
		
		// The movement penalty is the larger of the two active weapon penalties, eased toward at 5
		// times delta time per frame, about 8 percent of the gap at 60 frames per second.
		float mp = 0.0f;
		if (null != weapons[0] && weapons[0].movementPenaltyActive)
		{
			mp = weapons[0].info.movementSpeedPenalty;
		}
		if (null != weapons[1] && weapons[1].movementPenaltyActive)
		{
			mp = Mathf.Max(weapons[1].info.movementSpeedPenalty, mp);
		}
		movementPenaltyValue = Mathf.Lerp(movementPenaltyValue, mp, Time.deltaTime * 5);
		
		// Keyboard and mouse aiming gets no turning penalty.
		if (info.slot.inputSourceType == InputSourceType.KeyboardAndMouse)
		{
			turningPenaltyValue = 0.0f;
			return;
		}
		
		mp = 0.0f;
		if (null != weapons[0] && weapons[0].turningPenaltyActive)
		{
			mp = weapons[0].info.turningSpeedPenalty;
		}
		if (null != weapons[1] && weapons[1].turningPenaltyActive)
		{
			mp = Mathf.Max(weapons[1].info.turningSpeedPenalty, mp);
		}
		turningPenaltyValue = Mathf.Lerp(turningPenaltyValue, mp, Time.deltaTime * 5);
	}

	void UpdateMovement()
	{
		// Base speed times speedModifier, times the run modifier when running, capped at the
		// global maximum, then cut by the weapon penalty and status effects. With 7, no run,
		// penalty 0.2 and Slowed 0.5 against toughness 0.2, 7 becomes 5.6, and 5.6 less 30 percent
		// is 3.92.
		float movementSpeed_ = Mathf.Min(
				movementSpeed * speedModifier * (isRunning ? Singleton<Core>.Instance.runSpeedModifier : 1.0f),
				Singleton<Core>.Instance.maxPlayerMovementSpeed);
		
		movementSpeed_ *= 1 - movementPenaltyValue;
		
		if (statusEffects.isFrozen)
		{
			movementSpeed_ *= Mathf.Clamp01(1.0f - statusEffects.GetEffectValue(StatusEffect.Effect.Frozen));
		}
		
		// Toughness subtracts from the Slowed amount, so toughness at or above it cancels the slow
		// entirely.
		if (statusEffects.isSlowed)
			movementSpeed_ = Mathf.Max(0, movementSpeed_ - (movementSpeed_ * Mathf.Max(0, statusEffects.GetEffectValue(StatusEffect.Effect.Slowed) - toughness)));
		
		// Caps input length at 1 so combined axes do not move faster than a single one.
		if (movementInput.sqrMagnitude > 1)
		{
			movementInput.Normalize();
		}
		
		if (statusEffects.isStunned)
		{
			movementSpeed_ = 0;
		}
		
		Vector3 v = Vector3.zero;
		
		if (canMove)
		{
			v = new Vector3(movementInput.x, 0, movementInput.y) * movementSpeed_;
		}
		else
		{
			movementSpeed_ = 0;
		}
		
		Vector3 velocity = body.velocity;
		// The velocity change is the exact horizontal difference, so the body reaches the target
		// speed in one step; vertical velocity is left to physics.
		Vector3 dv = v - velocity;
		dv.y = 0.0f;

		body.AddForce(dv, ForceMode.VelocityChange);
		
		if (movementSpeed_ > 0)
		{
			// Converts the input into the legs' yaw convention. This is also the direction Dash
			// uses; kept while there is no input, so a dash from standing follows the last walk.
			if (movementInput.sqrMagnitude > 0) lastMovementDirection = (Mathf.Atan2(-movementInput.y, movementInput.x) * Mathf.Rad2Deg) + 90;
			// Walk animation speed follows input length, so a half-pushed stick plays at half
			// speed.
			model.PlayWalkAnimation(movementInput.magnitude * walkAnimationSpeedModifier * speedModifier);
		}
		else
		{
			model.PlayWalkAnimation(0);
		}
	}

	void HandleInput()
	{
		// While dashing, aim, movement, firing, abilities and self-destruct input are all skipped;
		// FixedUpdate drives the dash.
		if (dashing)
			return;
		
		HandleAim();
		HandleMovement();
		
		if (isActive && Singleton<Core>.Instance.overrides.allowPlayerMovement)
		{
			// After Respawn, weapons stay silent until neither fire button is held.
			if (requireTriggerReleaseForFiring)
			{
				if (info.input.GetButton(Action.FireLeft) || info.input.GetButton(Action.FireRight))
				{
				}
				else
				{
					requireTriggerReleaseForFiring = false;
				}
			}
			
			if (!requireTriggerReleaseForFiring)
			{
				// Firing is suppressed while running; the angle undoes the 90-degree offset
				// HandleAim adds.
				if (null != weapons[0])
					weapons[0].HandleInput(info.input.GetButton(Action.FireLeft) && !isRunning, info.input.GetButton(Action.SpecialLeft), torsoRotation - 90);
				if (null != weapons[1])
					weapons[1].HandleInput(info.input.GetButton(Action.FireRight) && !isRunning, info.input.GetButton(Action.SpecialRight), torsoRotation - 90);
			}
			
			// meleeButtonDown is set only when Attack succeeds, so holding the button keeps
			// retrying until one attack lands, and another attack then needs a release.
			if (info.input.GetButtonUp(Action.Melee))
			{
				meleeButtonDown = false;
			}
			
			if (!meleeButtonDown && info.input.GetButton(Action.Melee))
			{
				if (melee.Attack())
					meleeButtonDown = true;
			}
			
			// An ability fires on its button press if it is activatable and enough energy is left;
			// activating cancels running, and if Run is still held it must be released before
			// running again. Too little energy flashes the HUD bar instead.
			for (int i = 0; i < activeAbilities.count; ++i)
			{
				var ability = activeAbilities.GetAbility(i);
				if (input.AbilityDown((int)ability.button))
				{
					if (activeAbilities.IsActivatable(i))
					{
						if (activeAbilities.energy >= ability.tierInfo.energyCost)
						{
							if (isRunning)
							{
								if (info.input.GetButton(Action.Run))
								{
									//didn't release run yet, let's enforce that
									requireRunButtonRelease = true;
								}
								isRunning = false;
							}
							ability.Activate();
						}
						else
						{
							// not enough energy to activate.
							if (null != hud)
								hud.FlashEnergyBar();
						}
					}
				}
			}
		}
		
		// Holding both triggers for selfDestructionTime while self-destruct is allowed blows up
		// the player; letting go of either resets the count.
		if (canSelfDestruct && info.input.GetButton(Action.FireLeft) && info.input.GetButton(Action.FireRight))
		{
			if (!requireTriggerRelease)
			{
				selfDestructionTimer += Time.deltaTime;
				if (selfDestructionTimer >= selfDestructionTime)
				{
					SelfDestruct(true);
				}
			}
		}
		else
		{
			requireTriggerRelease = false;
			selfDestructionTimer = 0;
		}
	}

	void FixedUpdate()
	{
		// Unlike Update, physics keeps running when no Game singleton exists.
		if (Singleton<Game>.Exists && !Game.isRunning)
		{
			return;
		}
		
		if (!dashing)
		{
			UpdateMovement();
		}
		else
		{
			if (!Singleton<Core>.Instance.overrides.allowPlayerMovement)
			{
				return;
			}
			
			if (dashDirection.sqrMagnitude > 1)
			{
				dashDirection.Normalize();
			}
			
			// Speed follows dashSpeedCurve over progress from 0 to 1: with dashTime 0.5 and 0.25
			// seconds left, the curve is read at 0.5 and multiplied by dashSpeed.
			body.velocity = new Vector3(dashDirection.x, 0, dashDirection.y) * dashSpeedCurve.Evaluate(1.0f - dashTimer / dashTime) * dashSpeed;
			
			// The sphere cast covers one step of travel ahead, using the capsule radius and
			// starting one unit above the player.
			RaycastHit[] hits = Physics.SphereCastAll(new Ray(transform.position + Vector3.up, new Vector3(dashDirection.x, 0, dashDirection.y)),
				GetComponent<CapsuleCollider>().radius,
				dashSpeed * Time.deltaTime);
			for (int i = 0; i < hits.Length; ++i)
			{
				EnemyController enemy = hits[i].collider.GetComponent<EnemyController>();
				// Each surviving enemy is hit once per dash, since Dash clears dashEnemyHits; an
				// enemy killed by the hit is not recorded.
				if (null != enemy && !dashEnemyHits.Contains(enemy))
				{
					Vector3 v = (enemy.transform.position - transform.position);
					Projectile.DamageDealt dmg = enemy.TakeDamage(dashDamage, v.normalized);
					if (!dmg.dead)
					{
						dashEnemyHits.Add(enemy);
						Vector3 force = v.normalized;
						// The push is sideways to the dash: (z, 0, -x) is the enemy direction
						// turned 90 degrees, and its sign depends on which side of the dash line
						// the enemy stands.
						bool hit = CoreUtil.IsLeftOfLine(position, position + dashDirection, new Vector2(enemy.transform.position.x, enemy.transform.position.z));
						enemy.Push(new Vector3(force.z, 0, -force.x) * dashKnockback * (hit ? 1 : -1));
					}
				}
			}
			
			dashTimer -= Time.deltaTime;
			if (dashTimer <= 0.0f)
			{
				dashing = false;
			}
		}
		if (movementInput.sqrMagnitude > 0)
		{
			if (movementInput.sqrMagnitude > 1.0f)
			{
				movementInput.Normalize();
			}

			// Omnidirectional legs never turn. Bidirectional legs face whichever of the movement
			// direction or its opposite is closer, so they can walk backwards; other legs always
			// face it. The turn is at most 10 degrees per physics step.
			if (legsDirectionType != LegsController.DirectionType.Omnidirectional)
			{
				if (legsDirectionType == LegsController.DirectionType.Bidirectional &&
				    Mathf.Abs(Mathf.DeltaAngle(model.transform.eulerAngles.y, lastMovementDirection))
				    > Mathf.Abs(Mathf.DeltaAngle(model.transform.eulerAngles.y, lastMovementDirection + 180)))
				{
					legsRotation = Mathf.MoveTowardsAngle(model.transform.eulerAngles.y, lastMovementDirection + 180, 10);
				}
				else
				{
					legsRotation = Mathf.MoveTowardsAngle(model.transform.eulerAngles.y, lastMovementDirection, 10);
				}
			}
		}
		
		// Reset every physics step, so a speed change lasts only if something sets it again before
		// the next step.
		speedModifier = 1;
	}

	private Vector3 teleporterDeltaPosition;
	private Vector3 oldPosition;
	private bool isTeleportingInProgress;
	/// <summary>
	/// Runs each Update outside competitive play. When the camera does not report the player
	/// visible for teleportToGroupThreshold, it averages the other enabled, non-ignored players,
	/// adds up to 3 units of random offset per axis, and moves there only if GroupTeleporterHelper
	/// picks this player and the point is spawnable; otherwise it tries again next frame.
	/// </summary>
	void TeleportToGroup()
	{
		teleporterDeltaPosition = transform.position - oldPosition;
		oldPosition = transform.position;
		if (Singleton<Game>.Instance.activePlayerCount <= 1 || isIgnoredInCamera)
			return;
		if (!Singleton<CameraController>.Instance.IsVisible(transform.position, teleportToGroupThreshold))
		{
			Vector3 avgPosition = Vector3.zero;
			int otherPlayerCount = 0;
			for (int i = 0; i < Singleton<Game>.Instance.players.Count; ++i)
			{
				if (this != Singleton<Game>.Instance.players[i] && !Singleton<Game>.Instance.players[i].isIgnoredInCamera && Singleton<Game>.Instance.players[i].enabled)
				{
					avgPosition += Singleton<Game>.Instance.players[i].transform.position;
					++otherPlayerCount;
				}
			}
			
			if (GroupTeleporterHelper.allowTeleporting(this))
			{
				// Max(1, otherPlayerCount) guards against dividing by zero when no other player counts.
				avgPosition /= Mathf.Max(1, otherPlayerCount);
				
				avgPosition += new Vector3(UnityEngine.Random.Range(-3.0f, 3.0f), 0.0f, UnityEngine.Random.Range(-3.0f, 3.0f));
				
				// teleport within the safe area
				if (gardador.Pathfinding.PathfindingService.IsSpawnable(avgPosition))
				{
					if (teleportVFX)
						teleportVFX.Play();
					transform.position = avgPosition;
				}
			}
		}
	}

	/// <summary>
	/// Starts at most one search coroutine at a time, and only with more than one active player.
	/// </summary>
	public void TeleportToGroupNow()
	{
		if (Singleton<Game>.Instance.activePlayerCount <= 1 || isIgnoredInCamera)
			return;
		
		if (!isTeleportingInProgress)
		{
			StartCoroutine(TryTeleportToGroup());
		}
	}

	/// <summary>
	/// Each frame it picks a random other player and tries a point up to 9 units off on each axis,
	/// looping until GroupTeleporterHelper allows it and the point is spawnable.
	/// </summary>
	IEnumerator TryTeleportToGroup()
	{
		isTeleportingInProgress = true;
		
		do
		{
			Vector3 avgPosition = Vector3.zero;
			PlayerController plr = Singleton<Game>.Instance.players[UnityEngine.Random.Range(0, Singleton<Game>.Instance.players.Count)];
			while (plr == this)
			{
				plr = Singleton<Game>.Instance.players[UnityEngine.Random.Range(0, Singleton<Game>.Instance.players.Count)];
				yield return null;
			}
			avgPosition = plr.transform.position;
			
			if (GroupTeleporterHelper.allowTeleporting(this))
			{
				avgPosition += new Vector3(UnityEngine.Random.Range(-9.0f, 9.0f), 0.0f, UnityEngine.Random.Range(-9.0f, 9.0f));
				
				if (gardador.Pathfinding.PathfindingService.IsSpawnable(avgPosition))
				{
					if (teleportVFX)
						teleportVFX.Play();
					transform.position = avgPosition;
					break;
				}
			}
			yield return null;
		} while (true);
		
		isTeleportingInProgress = false;
	}

	public void PickUpPart(Part.Position partPos, GameObject obj)
	{
		// Shield intensity is cleared on the current renderers, which GetRenderersForEffects
		// replaces after the part change.
		for (int i = 0; i < renderers.Length; ++i)
		{
			if (renderers[i])
				renderers[i].sharedMaterial.SetFloat("_ShieldIntensity", 0);
		}

		// if the arm at the current position is occupied and the other is free, anchor it on the other
		if (partPos == Part.Position.LeftArm || partPos == Part.Position.RightArm)
		{
			if (model.HasPart(partPos) && !model.HasPart(Part.OtherArm(partPos)))
			{
				// The part is recreated as a weapon from the same index for the other arm, and the
				// picked-up object goes back to the pool.
				var otherWeapon = WeaponDatabase.Create(obj.GetComponent<Part>().index, partPos == Part.Position.RightArm);
				Pool.Destroy(obj, 0.0f);
				obj = otherWeapon.gameObject;
				partPos = Part.OtherArm(partPos);
			}
		}

		// A part already in the slot is dropped as a pickup before the new one is attached.
		if (model.HasPart(partPos))
		{
			OnPartDropped(PickUp.Attach(model.Drop(partPos), 1.0f));
		}
		
		model.SetPart(partPos, obj);
		
		// The new arm's weapon replaces the old one in its slot and is activated for this player.
		if (partPos == Part.Position.LeftArm)
		{
			if (null != weapons[0])
			{
				weapons[0].Deactivate();
			}
			weapons[0] = model.GetPart(partPos).weapon;
			weapons[0].Activate(this);
		}
		else if (partPos == Part.Position.RightArm)
		{
			if (null != weapons[1])
			{
				weapons[1].Deactivate();
			}
			weapons[1] = model.GetPart(partPos).weapon;
			weapons[1].Activate(this);
		}
		
		// Stats, effect renderers and threat depend on the parts, so they are refreshed after
		// every change; a stealthed player's new parts also get the stealth material.
		UpdateStats();
		GetRenderersForEffects();
		UpdateBaseThreat();
		
		if (isStealthed)
		{
			model.OverrideMaterial(stealthMaterial_);
		}
	}
	
	public bool HasSpareParts()
	{
		return model.HasPart(Part.Position.Head) || model.HasPart(Part.Position.LeftArm) || model.HasPart(Part.Position.RightArm);
	}

	/// <summary>
	/// The head goes first. With both arms, the arm whose weapon has the lower priority is dropped,
	/// the left one on a tie: priorities 3 left and 1 right drop the right arm. Returns null when
	/// nothing is left, which HandleDeath treats as death.
	/// </summary>
	public GameObject TakeSparePart()
	{
		GameObject spare = null;
		
		if (model.HasPart(Part.Position.Head))
		{
			spare = model.Drop(Part.Position.Head);
			UpdateStats();
		}
		else if (model.HasPart(Part.Position.LeftArm) && model.HasPart(Part.Position.RightArm))
		{
			if (model.GetPart(Part.Position.LeftArm).weapon.info.priority > model.GetPart(Part.Position.RightArm).weapon.info.priority)
			{
				weapons[1].Deactivate();
				weapons[1] = null;
				UpdateStats();
				spare = model.Drop(Part.Position.RightArm);
			}
			else
			{
				weapons[0].Deactivate();
				weapons[0] = null;
				UpdateStats();
				spare = model.Drop(Part.Position.LeftArm);
			}
		}
		else if (model.HasPart(Part.Position.LeftArm))
		{
			weapons[0].Deactivate();
			weapons[0] = null;
			UpdateStats();
			spare = model.Drop(Part.Position.LeftArm);
		}
		else if (model.HasPart(Part.Position.RightArm))
		{
			weapons[1].Deactivate();
			weapons[1] = null;
			UpdateStats();
			spare = model.Drop(Part.Position.RightArm);
		}
		
		return spare;
	}

	public void RebuildTorso()
	{
		// HandleRevive makes the player active first, since SetHealth ignores inactive players.
		HandleRevive();
		
		SetHealth(maxHealth * Singleton<Core>.Instance.reassemblyHealth);
	}

	private void StartRebuildDrones()
	{
		// Each drone runs for rebuildEffectTime seconds.
		for(int i = 0; i < rebuildDrones.Length; ++i)
			rebuildDrones[i].StartRebuild(rebuildEffectTime);

	}

	private IEnumerator PlayRebuildTorsoEffect()
	{
		// Each renderer gets its own material copy, whose _RebuildState rises from 0 to 1 over
		// rebuildEffectTime, one step per frame.
		rebuildEffectTorso.SetActive(true);
		Renderer[] torsoRenderers = rebuildEffectTorso.GetComponentsInChildren<Renderer>();
		Material[] materials = new Material[torsoRenderers.Length];
		for (int i = 0; i < torsoRenderers.Length; ++i)
		{
			materials[i] = new Material(torsoRenderers[i].material);
		}
		float t = 0.0f;
		while (t < rebuildEffectTime)
		{
			t += Time.deltaTime;
			for (int i = 0; i < materials.Length; ++i)
			{
				materials[i].SetFloat("_RebuildState", t / rebuildEffectTime);
				torsoRenderers[i].material = materials[i];
			}
			yield return new WaitForEndOfFrame();
		}
		rebuildEffectTorso.SetActive(false);
	}
	
	/// <summary>
	/// Positive damage hurts and negative damage heals; both go through the same scaling, gates and
	/// result.
	/// </summary>
	public Projectile.DamageDealt TakeDamage(float damage, DamageSource damageSource, string damageSourceId, PlayerController damagedByPlayer = null)
	{
		// Assign FriendlyFireMultiplier If the game is competitive, has friendlyFireMultiplier assigned and the source was a teammate.
		// Friendly fire multiplier CAN BE 0;
		if (Singleton<Game>.Instance.isCompetitve && info.teamID > -1 && damagedByPlayer != null && info.teamID == damagedByPlayer.info.teamID && this != damagedByPlayer)
		{
			// Only for teammates in competitive play; multipliers under 0.01 count as 0, so 0.005
			// blocks friendly fire fully.
			float multiplier = PVPDatabase.gameModifiers.friendlyFireMultiplier;
			if (multiplier < 0.01f) multiplier = 0;
			
			damage *= multiplier;
		}

		var damageDealt = new Projectile.DamageDealt();
		var difficultyInfo = ChapterDatabase.GetDifficultyInfo();
		// In cooperative play, damage from another player is scaled by the difficulty's
		// friendlyDamage when friendly fire is on or ignoreFriendlyDamageToggle is set, and
		// dropped otherwise; healing from others is not scaled here.
		if (!Singleton<Game>.Instance.isCompetitve && damagedByPlayer && damagedByPlayer != this && damage > 0)
		{
			if (Session.current.save.friendlyFireEnabled || ignoreFriendlyDamageToggle)
			{
				damage *= difficultyInfo.friendlyDamage;
			}
			else
			{
				damage = 0;
			}
		}
		// Self damage is scaled twice: friendlyDamage 0.5 and selfDamage 0.5 leave a quarter.
		if (damagedByPlayer == this && damage > 0)
		{
			damage *= difficultyInfo.friendlyDamage * difficultyInfo.selfDamage;
		}
		if (disableHealing && damage < 0)
		{
			damage = 0;
		}
		
		if (!Singleton<Core>.Instance.overrides.allowPlayerDamage)
		{
			damage = 0;
		}
		
		// Zero after scaling, a disabled component or a stopped game returns an empty result
		// before any effect, timer or stat change.
		if (!enabled || !Game.isRunning || damage == 0)
		{
			return damageDealt;
		}
		
		// Invulnerability blocks damage but not healing.
		if (damage > 0 && isInvulnerable) return damageDealt;
		
		if (damage > 0 && difficultyInfo.takeDamageMultiplier != 1.0f)
		{
			damage *= difficultyInfo.takeDamageMultiplier;
		}

		damageDealt.damage = damage;
		
		if (damage > 0.0f)
		{
			// Armored removes that fraction: 0.3 turns 10 into 7.
			float armored = statusEffects.GetEffectValue(StatusEffect.Effect.Armored);
			if (armored > 0.0f)
			{
				damage -= damage * armored;
			}
			
			lastDamaged = Game.gameTime;
			
			// The reported damage cannot exceed remaining health.
			damageDealt.damage = Mathf.Min(damage, health);
			
			// Bleeding follows the post-armour damage even when it exceeds health.
			bleedAmount = oilBleedScale * damage;
			
			onHitSparks.Play();
			
			// Every damaging hit applies a Slowed effect to the player.
			statusEffects.ApplyEffect(StatusEffect.Create(StatusEffect.Effect.Slowed, 1.0f, 2.0f, 0.0f));
			
			if (isActive)
			{
				GamepadManager.Vibrate(info.input, GamepadPulse.Damage, GamepadPulse.Side.None, 1);
			}
		}
		else
		{
			if (isActive)
			{
				if (recordStats)
				{
					float h = Mathf.Min(Mathf.Max(0, maxHealth - (health - damage)), -damage);
					stats.healedDamage += h;
					if (null != damagedByPlayer && damagedByPlayer != this)
					{
						damagedByPlayer.stats.friendlyHealed += h;
					}
				}
				
				if (!healingParticles.isPlaying)
					healingParticles.Play();
			}
		}
		if (health > 0)
		{
			// Remembered only while health is above 0, for SendDelayedDeathEvent and for kill
			// credit in SelfDestructPVP.
			lastDamageSource = damageSource;
			lastDamageSourceId = damageSourceId;
			lastDamageSourcePlayer = damagedByPlayer;

			// The cap shares the one-second window with UpdateDPS; with maxReceiveDPS 1 and 0.8
			// already taken, a hit of 0.5 deals 0.2.
			if (damageDealt.damage > 0)
			{
				// clamp the maximum damage.
				damageDealt.damage = Mathf.Min(damageDealt.damage,
						Mathf.Max(0.0f, maxReceiveDPS - accumulatedDamage));

				// accumulate the damage.
				accumulatedDamage += damageDealt.damage;

				// Later hits do not extend the window; it starts on the first hit after a reset.
				if (accumulatedDamageTimer <= 0)
				{
					accumulatedDamageTimer = 1f;
				}
			}

			// SetHealth clamps to 0 through maxHealth and does nothing unless the player is
			// active, so an inactive player neither loses nor regains health.
			SetHealth(health - damageDealt.damage);
			if (health <= 0)
			{
				// Dropping to 0 costs a spare part in HandleDeath rather than killing outright.
				HandleDeath(damageSource, damageSourceId, damagedByPlayer);
			}
			damageDealt.dead = isDead;
			damageDealt.inactive = !isActive;
			if (damageDealt.damage > 0)
			{
				// Hit sounds wait for the last clip to finish and then play with probability
				// takeDamageSoundFrequency.
				if (takeDamageSoundTimer <= 0 && UnityEngine.Random.value <= takeDamageSoundFrequency)
				{
					AudioSource src = AudioCore.Play(takeDamageSound, transform.position);
					if (null != src && null != src.clip)
					{
						takeDamageSoundTimer = src.clip.length;
					}
				}
				
				// Damage from another player is counted on both sides; self damage is counted
				// separately.
				if (recordStats)
				{
					stats.damageTaken += damageDealt.damage;
					if (this == damagedByPlayer)
					{
						stats.selfDamage += damageDealt.damage;
					}
					else if (null != damagedByPlayer)
					{
						damagedByPlayer.stats.friendlyDamage += damageDealt.damage;
						stats.damageFriendly += damageDealt.damage;
					}
				}
			}
		}
		// Healing results are reported as 0 damage.
		damageDealt.damage = Mathf.Max(0.0f, damageDealt.damage);
		return damageDealt;
	}
	
	public void Tutorial_LosePart()
	{
		// Applies the part loss of a lethal hit without any damage.
		HandleDeath(DamageSource.Unknown, "Artillery", null);
	}
	
	public void OnFuelPickup()
	{
		fuelPickupParticles.Play();
	}

	/// <summary>
	/// Only isImmortal drives the shield look; the post-hit invulnerabilityTimer shows nothing
	/// here. Intensity eases toward 1 while alive and immortal and toward 0 otherwise, snapping to
	/// 0 below 0.1.
	/// </summary>
	void UpdateInvulnerabilityVFX()
	{
		if (renderers == null)
		{
			// Renderers are fetched on first use when not yet set.
			GetRenderersForEffects();
		}
		
		if (!isImmortal)
		{
			if (invulnerabilityParticles.isPlaying)
			{
				invulnerabilityParticles.Stop();
			}
			for (int i = 0; i < renderers.Length; ++i)
			{
				shieldIntensity = Mathf.Lerp(shieldIntensity, 0.0f, Time.deltaTime * 5.0f);
				if (shieldIntensity < 0.1f)
					shieldIntensity = 0.0f;
				if (renderers[i])
				{
					renderers[i].sharedMaterial.SetFloat("_ShieldIntensity", shieldIntensity);
					renderers[i].sharedMaterial.SetColor("_ShieldColor", invulnerabilityEffectColor);
				}
			}
		}
		else
		{
			if (!invulnerabilityParticles.isPlaying && health > 0)
			{
				invulnerabilityParticles.Play();
			}
			if (health <= 0 && invulnerabilityParticles.isPlaying)
			{
				invulnerabilityParticles.Stop();
			}
			for (int i = 0; i < renderers.Length; ++i)
			{
				if (health > 0)
					shieldIntensity = Mathf.Lerp(shieldIntensity, 1.0f, Time.deltaTime * 5.0f);
				else
					shieldIntensity = 0;
				if (renderers[i])
				{
					renderers[i].sharedMaterial.SetFloat("_ShieldIntensity", shieldIntensity);
					renderers[i].sharedMaterial.SetColor("_ShieldColor", invulnerabilityEffectColor);
				}
			}
		}
	}

	void UpdateBleeding()
	{
		// Fades by about a sixth of its value per frame at 60 frames per second.
		bleedAmount = Mathf.Lerp(bleedAmount, 0.0f, Time.deltaTime * 10.0f);
		splatter.emissionRate = bleedAmount;
	}
	
	public bool Supercharge(float time)
	{
		// A running supercharge has its time replaced, not extended: 3 seconds left plus
		// Supercharge(10) leaves 10. Only a new one starts the effect and returns true.
		if (isSupercharged)
		{
			superchargeTime = time;
			return false;
		}
		else
		{
			superchargeTime = time;
			OnSuperchargeStarted();
			
			return true;
		}
	}
	
	public void EndSupercharge()
	{
		// The shield objective succeeds once no enabled player is supercharged; when called from
		// UpdateSupercharge this player already counts as not supercharged, because its time is at
		// or below 0.
		if (null != VotePillarShield.disableWithSuperchargeObjective)
		{
			bool hasSupercharged = false;
			for (int i = 0; i < Singleton<Game>.Instance.players.Count; ++i)
			{
				if (Singleton<Game>.Instance.players[i].isSupercharged && Singleton<Game>.Instance.players[i].enabled)
				{
					hasSupercharged = true;
					break;
				}
			}
			if (!hasSupercharged)
			{
				VotePillarShield.disableWithSuperchargeObjective.status = Objective.ObjectiveStatus.Success;
			}
		}
		
		superchargeTime = 0.0f;
		OnSuperchargeEnded();
	}
	
	public void DisableControls()
	{
		input.isEnabled = false;
	}
	
	public void EnableControls()
	{
		input.isEnabled = true;
	}
	
	void OnSuperchargeStarted()
	{
		superchargeEffect.gameObject.SetActive(true);
		superchargeEffect.Play();
	}
	
	void OnSuperchargeEnded()
	{
		superchargeEffect.Stop();
		superchargeEffect.gameObject.SetActive(false);

		// Each end of a supercharge asks EnergyStation to create its objective.
		EnergyStation.CreateObjective();

		// As in EndSupercharge, the objective ends only once no enabled player is supercharged.
		if (null != VotePillarShield.disableWithSuperchargeObjective && !Singleton<Game>.Instance.players.Exists(p => p.isSupercharged && p.enabled))
		{
			VotePillarShield.disableWithSuperchargeObjective.status = Objective.ObjectiveStatus.Success;
		}
	}

	void UpdateSupercharge()
	{
		// Editor-only key H starts a 10-second supercharge.
		if (Application.isEditor && Input.GetKeyDown(KeyCode.H))
		{
			Supercharge(10.0f);
		}
		
		if (isSupercharged)
		{
			superchargeTime -= Time.deltaTime;
			
			if (!isSupercharged)
			{
				EndSupercharge();
			}
		}
	}

	void GetRenderersForEffects()
	{
		// All child renderers, including newly attached parts, get the shield colour; called after
		// every model change.
		renderers = GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; ++i)
		{
			renderers[i].sharedMaterial.SetColor("_ShieldColor", invulnerabilityEffectColor);
		}
	}

	public void SetInfo(PlayerInfo info_)
	{
		info = info_;
		input = GetComponent<InputController>();
		input.playerController = this;
		indicator = GetComponentInChildren<PlayerIndicator>();
		// Each player's indicator is lifted by 0.001 per player index, so the rings of several
		// players sit at different heights.
		indicator.transform.Translate(new Vector3(0.0f, 0.001f * info.playerIndex, 0.0f));
		
		// Abilities are rebuilt from info before the model, and the HUD is bound only outside
		// competitive play.
		activeAbilities.Clear();
		activeAbilities.playerController = this;
		activeAbilities.Add(info.abilities);
		
		if (!Singleton<Game>.Instance.isCompetitve)
		{
			hud = GameUI.Instance.GetViewByType<GameHUD>().huds[info.playerIndex];
			hud.SetPlayer(this);
		}
		
		ConstructModel();
		UpdateColors();

		// Both weapons are activated without checks, so ConstructModel must have found weapons on
		// both arms.
		weapons[0].Activate (this);
		weapons[1].Activate (this);
		
		UpdateStats();
		
		// Energy starts full.
		activeAbilities.energy = activeAbilities.maxEnergy;
	}
	
	public void SetHealth(float health_)
	{
		if (state == PlayerState.Active)
		{
			// Inactive and dead players keep their current health value.
			health = Mathf.Clamp(health_, 0.0f, maxHealth);
			indicator.SetHealth(totalHealthState);
		}
	}

	void HandleDeath(DamageSource damageSource, string damageSourceId, PlayerController damageSourcePlayer)
	{
		if (isActive)
		{
			// Losing a part starts the pickup cooldown and a short invulnerability.
			pickUpCooldownTimer = pickUpCooldownTime;
			invulnerabilityTimer = invulnerabilityTime;
			state = PlayerState.Inactive;
			// The spare part is destroyed, not dropped; with none left the player dies.
			GameObject replacement = TakeSparePart();
			if (null != replacement)
			{
				Pool.Destroy(replacement, 0.0f);
			}
			else
			{
				// we are out of spare parts yo, die.
				Die(damageSource, damageSourceId, damageSourcePlayer);
				return;
			}
			
			if (explodeWhenOnlyTorso)
			{
				// With explodeWhenOnlyTorso, losing the last of head and arms kills the player.
				if (!model.HasPart(Part.Position.Head) && !model.HasPart(Part.Position.LeftArm) &&
				    !model.HasPart(Part.Position.RightArm))
				{
					Die(damageSource, damageSourceId, damageSourcePlayer);
					return;
				}
			}
			
			// When the active player count is 1, or in competitive play, the player is revived at
			// once with reassembly health; otherwise its weapons stay off until a rebuild.
			if (PlayersManager.GetActivePlayerCount() == 1 || Singleton<Game>.Instance.isCompetitve)
			{
				//immediate rebuild if last player standing or pvp mode
				HandleRevive();
			}
			else
			{
				if (null != weapons[0])
					weapons[0].Deactivate();
				if (null != weapons[1])
					weapons[1].Deactivate();
			}
			
			if (state == PlayerState.Inactive && explodeWhenInactive)
			{
				Die(damageSource, damageSourceId, damageSourcePlayer);
			}
			else
			{
				// Part-loss feedback: vibration, camera shake, sound, stats and the kill effect.
				GamepadManager.Vibrate(info.input, GamepadPulse.PartLost, GamepadPulse.Side.None, 1);
				Singleton<CameraController>.Instance.Shake();
				
				partLostSound.Play(transform.position);
				
				if (recordStats)
				{
					// Stats split self-inflicted losses from those caused by another player, who
					// is charged on their side too.
					stats.partsLost++;
					if (this == damageSourcePlayer)
					{
						stats.selfPartsLost++;
					}
					else if (null != damageSourcePlayer)
					{
						damageSourcePlayer.stats.friendlyPartsLost++;
						stats.partsLostFriendly++;
					}
				}
				
				if (null != onKilledEffect)
				{
					onKilledEffect.Play();
				}
				
				requireTriggerRelease = true;
			}
			UpdateBaseThreat();
		}
	}

	public void SelfDestruct(bool doDamage)
	{
		
		if (doDamage)
		{
			// The explosion VFX is spawned only for an id above 0; the blast itself ignores the
			// owner.
			if (selfDestructExplosionVfxID > 0)
			{
				var vfx = ProjectileHitVFXManager.instance.Get(selfDestructExplosionVfxID, selfDestructRange,
						new Vector3(transform.position.x, selfDestructExplosionParticleHeight, transform.position.z));

				vfx.gameObject.SetActive(true);
			}
			Explosion.CalculateExplosion(transform.position, selfDestructRange, selfDestructDamage, DamageSource.PlayerOther, "SelfDestruct", this, 0.5f, Explosion.IgnoreOptions.IgnoreOwner);
		}
		
		// Dying by self-destruct credits the player itself.
		Die(DamageSource.PlayerOther, "SelfDestruct", this);
	}
	
	public void SelfDestructPVP(bool doDamage)
	{
		// Only in competitive play; the last other player to damage this one is reported as the
		// killer before Die runs.
		if (!Singleton<Game>.Instance.isCompetitve)
			return;
		
		if (lastDamageSourcePlayer != null && lastDamageSourcePlayer != this)
		{
			((PVPGame)Singleton<Game>.Instance).OnPlayerKilled(lastDamageSourcePlayer, this);
		}
		
		if (doDamage)
		{
			if (selfDestructExplosionVfxID > 0)
			{
				var vfx = ProjectileHitVFXManager.instance.Get(selfDestructExplosionVfxID, selfDestructRange,
						new Vector3(transform.position.x, selfDestructExplosionParticleHeight, transform.position.z));
				vfx.gameObject.SetActive(true);
			}
			Explosion.CalculateExplosion(transform.position, selfDestructRange, selfDestructDamage, DamageSource.PlayerOther, "SelfDestruct", this, 0.5f, Explosion.IgnoreOptions.IgnoreOwner);
		}
		
		Die(DamageSource.PlayerOther, "SelfDestruct", this);
	}

	void Die(DamageSource damageSource, string damageSourceId, PlayerController damageSourcePlayer)
	{
		// Repeated calls after death do nothing.
		if (!isDead)
		{
			health = 0;
			GamepadManager.Vibrate(info.input, GamepadPulse.Death, GamepadPulse.Side.None, 1);
			
			Singleton<CameraController>.Instance.Shake();
			
			AudioCore.Play(deathSound, transform.position);
			
			// In competitive play the player object is switched off and reported to the game; no
			// parts are dropped.
			if (Singleton<Game>.Instance.isCompetitve)
			{
				state = PlayerState.Dead;
				indicator.SetHealth(0);
				var vfx = ProjectileHitVFXManager.instance.Get(9, 2.0f, transform.position);
				vfx.gameObject.SetActive(true);
				gameObject.SetActive(false);

				((PVPGame)Singleton<Game>.Instance).OnPlayerKilled(damageSourcePlayer, this);

				return;
			}
			
			OnPlayerDeathEvent(damageSource, damageSourceId, damageSourcePlayer);
			
			state = PlayerState.Dead;
			indicator.SetHealth(0);
			// A cooperative death drops every part as a pickup; the torso is destroyed instead
			// when destroyTorso is set.
			OnPartDropped(PickUp.Attach(model.Drop(Part.Position.LeftArm), 1.0f));
			OnPartDropped(PickUp.Attach(model.Drop(Part.Position.RightArm), 1.0f));
			OnPartDropped(PickUp.Attach(model.Drop(Part.Position.Head), 1.0f));
			if (destroyTorso)
			{
				Pool.Destroy(model.Drop(Part.Position.Torso), 0);
			}
			else
			{
				OnPartDropped(PickUp.Attach(model.Drop(Part.Position.Torso), 1.0f));
			}
			OnPartDropped(PickUp.Attach(model.Drop(Part.Position.Legs), 1.0f));
			if (null != weapons[0])
			{
				weapons[0].Deactivate();
			}
			if (null != weapons[1])
			{
				weapons[1].Deactivate();
			}
			weapons[0] = null;
			weapons[1] = null;
			if (null != onKilledEffect)
			{
				onKilledEffect.Play();
			}
			// The collider is turned off so the dead player blocks nothing.
			GetComponent<Collider>().enabled = false;
		}
	}

	void HandleRevive()
	{
		// Only revives an inactive or dead player; weapons switched off by HandleDeath are
		// activated again.
		if (!isActive)
		{
			state = PlayerState.Active;
			SetHealth(maxHealth * Singleton<Core>.Instance.reassemblyHealth);
			if (null != weapons[0] && !weapons[0].isActive)
			{
				weapons[0].Activate(this);
			}
			if (null != weapons[1] && !weapons[1].isActive)
			{
				weapons[1].Activate(this);
			}
		}
	}

	void StartRebuilding()
	{
		rebuilding = true;
		rebuildTimer = rebuildTime;
		// The visual effects last exactly as long as the rebuild.
		rebuildEffectTime = rebuildTime;
		
		StartRebuildDrones();
		
		StartCoroutine(PlayRebuildTorsoEffect());
	}

	void OnEndRebuilding()
	{
		UpdateBaseThreat();
	}
	
	public void Respawn()
	{
		// Resets all per-life state; firing stays locked until the triggers are released.
		requireTriggerReleaseForFiring = true;
		isImmortal = false;
		state = PlayerState.Active;
		SetHealth(maxHealth);
		gameObject.SetActive(true);
		invulnerabilityTimer = 0;
		selfDestructionTimer = 0;
		recordStats = true;
		rebuilding = false;
		rebuildTimer = 0;
		lastDamaged = 0;
		accumulatedDamage = 0;
		accumulatedDamageTimer = 0;

		weapons[0].ResetState();
		weapons[1].ResetState();
		
		//biggen and small the buggen
		indicator.GetComponent<RingMesh>().thickness += 0.1f;
		indicator.GetComponent<RingMesh>().thickness -= 0.1f;
		
		// Outside versus games the player is moved to the city spawn area, whose centre becomes
		// the fallback position.
		if (!(Singleton<Game>.Instance is PVPGame))
		{
			PlayerSpawnArea spawnArea = null;
			if (null != MapGenerator.CityGenerator.current)
			{
				spawnArea = MapGenerator.CityGenerator.current.spawnArea.GetComponent<PlayerSpawnArea>();
			}
			if (null != spawnArea)
			{
				transform.position = spawnArea.GetSpawnPosition();
				// A point of the circle off the street sends the player back to the area's centre
				// (UpdateGoodPosition), not to the world origin.
				lastGoodPosition = spawnArea.transform.position;
			}
			else
			{
				Debug.LogError("Player spawn area is null!");
			}
			UpdateBaseThreat();
		}
	}

	public void UpdateColors()
	{
		indicator.SetColor(info.color.mainColor);
		if (weapons[0] != null)
			weapons[0].SetLaserColor(info.color.mainColor);
		if (weapons[1] != null)
			weapons[1].SetLaserColor(info.color.mainColor);
		
		model.UpdateColor(Part.Position.None);
	}

	public void ConstructModel()
	{
		// Builds the model from info.parts; both arms must exist, since their weapons are read
		// without checks. Effect renderers are then collected for the new parts.
		model.playerInfo = info;
		model.SetAllParts(info.parts);
		weapons = new Weapon[2];
		weapons[0] = model.GetPart(Part.Position.LeftArm).weapon;
		weapons[1] = model.GetPart(Part.Position.RightArm).weapon;
		model.PlayTorsoAnimation(0.3f);
		
		GetRenderersForEffects();
	}

	public void ConstructModel(string[] parts)
	{
		// Same as the other overload but with an explicit part list.
		model.playerInfo = info;
		model.SetAllParts(parts);
		weapons = new Weapon[2];
		weapons[0] = model.GetPart(Part.Position.LeftArm).weapon;
		weapons[1] = model.GetPart(Part.Position.RightArm).weapon;
		model.PlayTorsoAnimation(0.3f);
		
		GetRenderersForEffects();
	}

	public void UpdateStats()
	{
		// if we have abilities enabled in the competitive game
		if (Singleton<Game>.Instance.isCompetitve && PVPDatabase.gameModifiers.enableAbilities)
		{
			// lets re-generate the ability based on current equipped parts.
			info.abilities.Clear();
			
			// body base parts only
			for (int i = 2; i < 5; i++)
			{
				var part = model.GetPart((Part.Position)i);
				if (part == null) continue;
				
				foreach (var ability in part.partInfo.abilities)
				{
					info.SetAbility(ability.id, ability.tier, Ability.Button.None);
				}
			}
			
			// The first two active abilities get buttons One and Two; the loop stops once Two is
			// given, so later ones keep Button.None.
			var abilityButton = Ability.Button.One;
			foreach (var ability in info.abilities)
			{
				if (ability.isActive)
				{
					ability.button = abilityButton++;
					if (abilityButton > Ability.Button.Two) break;
				}
			}
			
			activeAbilities.Clear();
			activeAbilities.playerController = this;
			activeAbilities.Add(info.abilities);
		}
		
		// Each weapon is told about the other one.
		if (weapons.Length > 0)
		{
			if (null != weapons[0])
			{
				weapons[0].otherWeapon = weapons[1];
			}
		}
		if (weapons.Length > 0)
		{
			if (null != weapons[1])
			{
				weapons[1].otherWeapon = weapons[0];
			}
		}
		
		float speedMultiplier = 1.0f;
		float healthMultiplier = 1.0f;
		explosionDamageMultiplier = 1.0f;
		explosionRadiusMultiplier = 1.0f;
		abilityHealthRegen = false;
		abilityProtectiveAura = false;
		backstabDamageMultiplier = 1.0f;
		toughness = baseToughness;
		slowBonus = 0.0f;
		float bonusEnergy = 0.0f;
		float energyRechargeBonus = 0.0f;
		float cdMultiplier = 1.0f;
		
		// Part stats multiply across positions 2 to 4: speeds of 1.1, 0.9 and 1.0 give 0.99.
		for (int i = 2; i < 5; ++i)
		{
			Part part = model.GetPart((Part.Position)i);
			if (null != part)
			{
				speedMultiplier *= part.partInfo.speed;
				healthMultiplier *= part.partInfo.health;
				toughness *= part.partInfo.toughness;
			}
		}
		
		// The legs part must exist; its LegsController decides how the legs turn in FixedUpdate.
		LegsController legs = model.GetPart (Part.Position.Legs).GetComponent<LegsController>();
		legsDirectionType = null != legs ? legs.directionType : LegsController.DirectionType.Omnidirectional;
		
		// Only passive abilities change stats here. Multiplying ones stack; ones that assign, such
		// as extraBattery or Backstab, keep the last value found.
		foreach (Ability ability in info.abilities)
		{
			if (!ability.isActive)
			{
				switch (ability.info.id)
				{
				case "Bolt" :
					speedMultiplier *= ability.tierInfo.modifier;
					break;
				case "Juggernaut" :
					healthMultiplier *= ability.tierInfo.modifier;
					break;
				case "extraBattery" :
					bonusEnergy = ability.tierInfo.modifier;
					break;
				case "generator" :
					energyRechargeBonus = ability.tierInfo.modifier;
					break;
				case "Regeneration" :
					abilityHealthRegen = true;
					abilityHealthRegenAmount = ability.tierInfo.modifier;
					abilityHealthRegenDelay = ability.tierInfo.modifier2;
					break;
				case "ProtectiveAura" :
					abilityProtectiveAura = true;
					abilityProtectiveAuraAmount = ability.tierInfo.modifier;
					abilityProtectiveAuraRange = ability.tierInfo.range;
					break;
				case "ExplosiveBonus" :
					explosionDamageMultiplier *= ability.tierInfo.modifier;
					explosionRadiusMultiplier *= ability.tierInfo.modifier2;
					break;
				case "FasterAbilityCooldown" :
					cdMultiplier = ability.tierInfo.modifier;
					break;
				case "SlowEnemiesDown" :
					slowBonus = ability.tierInfo.modifier;
					break;
				case "IncreasedThougness" :
					toughness *= ability.tierInfo.modifier;
					break;
				case "Backstab":
					backstabDamageMultiplier = ability.tierInfo.modifier;
					break;
				}
			}
		}
		
		// Melee and weapons recompute their own stats after the player values above are set.
		melee.UpdateStats();
		if (null != weapons[0])
			weapons[0].UpdateStats();
		if (null != weapons[1])
			weapons[1].UpdateStats();
		
		movementSpeed = Singleton<Core>.Instance.basePlayerMovementSpeed * speedMultiplier;
		
		// Example: basePlayerHealth 1, parts giving 1.2 and a lone-player multiplier of 1.5 give
		// maxHealth 1.8.
		maxHealth = Singleton<Core>.Instance.basePlayerHealth * healthMultiplier *
			(Singleton<Game>.Instance.isCompetitve ? ((PVPGame)Singleton<Game>.Instance).modifiers.playerHealthMultiplier : 1.0f);
		
		if (PlayersManager.GetActivePlayerCount() == 1)
		{
			//one player is a lot more of a target to enemies...so we gotta compensate.
			maxHealth *= Singleton<Core>.Instance.singlePlayerHealthMultiplier;
		}
		
		// Energy never falls below minAbilityEnergy.
		activeAbilities.maxEnergy = Mathf.Max(Singleton<Core>.Instance.minAbilityEnergy, model.GetStat(Stat.Energy) + bonusEnergy);
		activeAbilities.rechargeRate = model.GetStat(Stat.EnergyRecharge) + energyRechargeBonus;
		activeAbilities.cooldownMultiplier = cdMultiplier;
		
		// Re-clamps current health to the new maximum.
		SetHealth(health);
	}
	
	/// <summary>
	/// Set by TakeDamage while health is above 0.
	/// </summary>
	DamageSource lastDamageSource;
	string lastDamageSourceId;
	PlayerController lastDamageSourcePlayer;
	
	public void SendDelayedDeathEvent()
	{
		// Nothing is sent before a hit has recorded a source id.
		if (null != lastDamageSourceId)
		{
			OnPlayerDeathEvent(lastDamageSource, lastDamageSourceId, lastDamageSourcePlayer);
		}
	}
	
	public void OnPlayerDeathEvent(DamageSource damageSource, string damageSourceId, PlayerController damageSourcePlayer)
	{
		// Stats and the death event are sent only while recordStats is set; self-inflicted deaths
		// are sent with the mapped self damage source.
		if (recordStats)
		{
			stats.deaths++;
			if (damageSourcePlayer == this)
			{
				stats.suicides++;
			}
			else if (null != damageSourcePlayer)
			{
				damageSourcePlayer.stats.friendlyKills++;
				stats.deathsFriendly++;
			}
			
			if (this == damageSourcePlayer)
			{
				damageSource = CoreUtil.Events.GetSelfDamageSource(damageSource);
			}
			
			CoreUtil.Events.SendDeath(info.slot, damageSource, damageSourceId, Session.current.difficultyLevel);
		}
	}
	
	public void OnEnemyKilledEvent(EnemyController enemy, DamageSource damageSource, string damageSourceId, int numOfKills, int numOfRicochets = 0)
	{
		if (recordStats)
		{
			// Counts the kill and forwards the enemy name to the events system.
			stats.kills++;
			
			CoreUtil.Events.SendKill(null, 0, enemy.name, damageSource, damageSourceId, numOfKills, numOfRicochets);
		}
	}

	public void Dash(float duration, float speed, float knockback, float damage)
	{
		// lastMovementDirection is atan2(-y, x) in degrees plus 90, so input (1, 0) gives 90 and a
		// dash along (1, 0), and input (0, 1) gives 0 and (0, 1). Speed is movementSpeed times the
		// given factor.
		dashing = true;
		dashTimer = duration;
		dashTime = duration;
		dashSpeed = movementSpeed * speed;
		dashKnockback = knockback;
		dashDamage = damage;
		dashDirection = new Vector2(Mathf.Sin(lastMovementDirection * Mathf.Deg2Rad), Mathf.Cos(lastMovementDirection * Mathf.Deg2Rad));
		dashEnemyHits.Clear();
	}

	void OnPartDropped(PickUp pickup)
	{
		// Returns early without a pickup or target; in competitive play the lifetime is set before
		// the Part check.
		if (null == pickup)
			return;
		if (null == pickup.target)
			return;
		var part = pickup.target.GetComponent<Part>();
		
		if (Singleton<Game>.Exists && Singleton<Game>.Instance.isCompetitve)
		{
			// lets destroy parts in longer timespan so that it is not cluttered.
			pickup.lifetime = 10.0f;
		}
		
		if (null == part)
			return;

		// Parts dropped by a depot spawn an objective to recover them.
		if (part.isDroppedByDepot)
		{
			var obj = Objective.Generate("PICKUP_STOLEN_PART");
			pickup.pickupObjective = obj;
			ObjectiveManager.Instance.Intercept(obj);
		}
		
		Rigidbody body = part.GetComponent<Rigidbody>();
		if (body)
		{
			// A random toss, mostly horizontal: the upward part is kept positive and scaled to
			// 0.2.
			Vector3 dir = UnityEngine.Random.insideUnitSphere;
			dir.y = Mathf.Abs(dir.y) * 0.2f;
			body.AddForce(dir * UnityEngine.Random.Range(400, 500));
		}
		UpdateBaseThreat();
	}

	private float threatMultiplier = 1.0f; 

	/// <summary>
	/// Base threat is the fuel consumption of every part and weapon under the player, with locked
	/// weapons adding 256 and locked parts 128: two weapons at 10, one locked, plus three parts at
	/// 5 give 291. A health state of 0 or less sets -666 and skips the sum. LessAggro and MoreAggro
	/// multiply threatMultiplier.
	/// </summary>
	public void UpdateBaseThreat()
	{
		if(healthState <= 0)
		{
			baseThreat = -666f;
			return;
		}

		baseThreat = 0f;
		var parts = GetComponentsInChildren<Part>();
		for (var i = 0; i < parts.Length; i++)
		{
			if (parts[i].weapon != null)
			{
				baseThreat += parts[i].weapon.info.fuelConsumption;
				if (!parts[i].weapon.info.isUnlocked)
				{
					baseThreat += 256.0f;
				}
			}
			else
			{
				baseThreat += parts[i].partInfo.fuelConsumption;
				if (!parts[i].partInfo.isUnlocked)
				{
					baseThreat += 128.0f;
				}
			}
		}
		threatMultiplier = 1f;
		Ability ability = info.GetAbility("LessAggro");
		if(ability != null)
		{
			threatMultiplier *= ability.tierInfo.modifier;
		}

		ability = info.GetAbility("MoreAggro");
		if(ability != null)
		{ 
			threatMultiplier *= ability.tierInfo.modifier; 
		}
	}

	/// <summary>
	/// Returns the aggro value.
	/// baseThreat - what the player has in their inventory + unlockables.
	/// dynamicThreat - any temporarily boost/attack.
	/// externalThreat - anything your do changes your aggro for a short time.(taking damage, etc).
	/// </summary>
	public float aiThreatValue
	{
		// Example: base 20, external 5, dynamic 3 and a multiplier of 0.5 give 14.
		get { return (baseThreat + externalThreatValue + dynamicThreatValue) * threatMultiplier; }
	}

	public ParticleSystem tauntParticles;

	void UpdateDynamicThreat()
	{
		// Dynamic threat falls linearly toward 0: a value of 3 at threatDissipationRate 1 takes 3
		// seconds.
		dynamicThreatValue = Mathf.MoveTowards(dynamicThreatValue, 0, Time.deltaTime * threatDissipationRate);
	}

	/// <summary>
	/// Last valid (walkable) position. Updated within UpdateGoodPosition function.
	/// </summary>
	private Vector3 lastGoodPosition;

	[Tooltip("Makes this player to teleport near the others if it is put outside the visible area")]
	public bool teleportToGroup = true;
	/// <summary>
	/// Passed to the camera's visibility check in TeleportToGroup.
	/// </summary>
	public float teleportToGroupThreshold = 100;

	public float movementSpeed = 7;
	public float walkAnimationSpeedModifier = 1.8f;
	public float selfDestructionTime = 1;
	public float rebuildTime = 1;
	
	/// <summary>
	/// Overwritten with rebuildTime by StartRebuilding; the editor key U uses whatever value is
	/// current.
	/// </summary>
	private float rebuildEffectTime = 2;
	
	[Range(0,1)]
	public float takeDamageSoundFrequency = 1;
	/// <summary>
	/// Absolute health, compared directly with health in Update.
	/// </summary>
	public float lowHealthThreshold = 0.1f;
	[HideInInspector]
	public bool recordStats = true;
	public PlayerStats stats = new PlayerStats();
	
	/// <summary>
	/// The speed modifier.
	/// </summary>
	public float speedModifier = 1;
	/// <summary>
	/// The turn speed in degrees per second.
	/// </summary>
	public float turnSpeed = 1;
	
	[Tooltip("How much the distance between player and enemy should affect the enemy's target selection")]
	[Range(0,1)]
	public float distanceThreatWeight = 1;

	[Tooltip("How much the player gear and activity should affect the enemy's target selection")]
	[Range(0, 1)]
	public float threatWeight = 1;

	[Tooltip("How much a kill affects on total threat value. Higher number makes enemies prefer players with most kills recently.")]
	public float killThreatWeight = 10;

	[Tooltip("Rate the temporal threat bump goes down")]
	public float threatDissipationRate = 1f;

	public Renderer highlightRenderer;
	[Range(0,1)]
	public float higlihghtColorIntensity = 0.175f;
	
	public float maximumLightIntensity = 1.6f;
	public float lightRange = 40;
	
	public float reviveRange = 2;
	
	public float selfDestructDamage = 3;
	
	public float selfDestructRange = 2;
	private float selfDestructExplosionParticleHeight = 0.05f;

	/// <summary>
	/// Ids of 0 or below skip the explosion VFX.
	/// </summary>
	public int selfDestructExplosionVfxID = 12;
	
	[HideInInspector]
	public PlayerActiveAbilities activeAbilities = new PlayerActiveAbilities();
	
	/// <summary>
	/// Enemies already hit during the current dash.
	/// </summary>
	List<EnemyController> dashEnemyHits = new List<EnemyController>();

	/// <summary>
	/// Decides who may teleport. With two active players, one standing still (stick length 0.02 or
	/// less) may; otherwise only the player whose index is not 0. With more, only the enabled
	/// player farthest from the average position; with fewer than two, nobody.
	/// </summary>
	private class GroupTeleporterHelper
	{
		public static bool allowTeleporting(PlayerController p)
		{
			if (Singleton<Game>.Instance.activePlayerCount == 2)
			{
				if (p.input.GetMovement().magnitude <= 0.02f) return true;
				if (p.info.playerIndex == 0) return false;
				return true;
			}
			
			if (Singleton<Game>.Instance.activePlayerCount > 2)
			{
				PlayerController lastPlayer = null;
				float maxDistance = 0;
				for (int i = 0; i < Singleton<Game>.Instance.players.Count; i++)
				{
					if (Singleton<Game>.Instance.players[i].enabled)
					{
						float dist = Vector3.Distance(Singleton<Game>.Instance.AveragePlayerPosition(),
						                              Singleton<Game>.Instance.players[i].transform.position);
						if (dist > maxDistance)
						{
							maxDistance = dist;
							lastPlayer = Singleton<Game>.Instance.players[i];
						}
					}
				}
				return lastPlayer == p;
			}
			return false;
		}
	}

	// for pvp
	public AutoDestructTimer pvpAutodestructTimer;
}
