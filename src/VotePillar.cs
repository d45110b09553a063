/*
 * Runs the boss pillar fight and what follows it. Each running frame, Update does a one-time
 * setup, eases the boss shield effect toward the shield collider's state, and, once allowed,
 * crowns the last active player. Supercharged players ramming the pillar deal damage through
 * TakeDamage, which is blocked while the shield collider is enabled; at zero health it swaps
 * models and starts EndingCinematics. That coroutine plays explosions, shows a localized error
 * screen, then calls InitiateDeathmatch, which turns players against each other and sets
 * allowNewMasterAI so Update can pick the winner.
 */
using UnityEngine;
using System.Collections;
using MapGenerator.Locales;

public class VotePillar : MonoBehaviour, iDestroyableObject 
{

	/// <summary>
	/// Set in Awake, so the most recently awakened pillar is the one stored.
	/// </summary>
	public static VotePillar instance { get; private set; }

	public float health;

	/// <summary>
	/// Extra health per active player beyond the first, added once during setup: with 10 base
	/// health, 0.25 and three players, health becomes 10.5.
	/// </summary>
	public float healthIncreaseByPlayerCount = 0.25f;
	public FinalBossShieldController finalBossShieldController;

	public float superchargedDamage;
	public Collider shieldCollider;
	public GameObject spacer;
	public GameObject aliveModel;
	public GameObject deadModel;

	public SuperchargeEffect superChargeEffect;

	public Explosion explosionPrefab;

	/// <summary>
	/// Explosions scatter up to plus or minus this value on x and z around the pillar; the vertical
	/// field bounds height from 0 to 6.
	/// </summary>
	private float explosionHorizontalOffset = 4;
	private float explosionVerticalOffset = 6;

	Objective finishLevelObjective;

	Objective killOthersObjective;

	/// <summary>
	/// Stays false until EndingCinematics finishes, so Update cannot choose a last survivor during
	/// the boss fight itself.
	/// </summary>
	bool allowNewMasterAI = false;

	public EnemyHealthBar healthBar;

	void Awake()
    {
		instance = this;
	}

	// Use this for initialization
	void Start () 
	{
		
	}

	/// <summary>
	/// Makes the overlord selection in Update happen at most once.
	/// </summary>
	private bool hasNewOverlord = false;

	void Update()
	{
		if(Game.Instance.gameState == Game.GameState.Running)
		{
			// The spacer doubles as a run-once flag: once destroyed, Unity's null check fails from
			// the next frame, so objectives are created and health scaled only on the first
			// running frame.
			if(spacer)
			{
				Destroy(spacer.gameObject);

				killOthersObjective = Objective.Generate("CORE_KILL_FRIENDS");
				finishLevelObjective = Objective.Generate("CORE_UPDATE_AI");

				ObjectiveManager.Instance.Push(finishLevelObjective);

				// Adjust health by player count.
				health += healthIncreaseByPlayerCount * (PlayersManager.GetActivePlayerCount() - 1);

				// The bar receives the scaled value as both its base and its current health.
				healthBar.baseHealth = health;
				healthBar.SetHealth(health);
			}
			if(finalBossShieldController)
			{
				// Eases shieldDistanceState toward 0 while the shield collider is on and toward 1
				// while it is off, at ten times the frame time per frame, so the visual follows
				// shield drops smoothly.
				finalBossShieldController.shieldDistanceState = Mathf.Lerp(finalBossShieldController.shieldDistanceState, shieldCollider.enabled ? 0f : 1f, Time.deltaTime * 10f);
			}

			if (Game.Instance.alivePlayerCount == 1 && allowNewMasterAI)
			{
				if (Game.Instance.alivePlayerCount == 1)
				{
					PlayerController newOverlord = null;
					// Keeps the last enabled and active player in the list; with one player alive
					// this is that survivor.
					for (int i = 0; i < Game.Instance.players.Count; i++)
					{
						if (Game.Instance.players[i].enabled && Game.Instance.players[i].isActive == true)
						{
							newOverlord = Game.Instance.players[i];
						}
					}

					if (null != newOverlord && !hasNewOverlord)
					{
						Debug.Log(newOverlord.name + " is new overlord! hurrah!");

						{
							// Aims the supercharge effect at the winner in their main color.
							this.superChargeEffect.SetColor(newOverlord.info.color.mainColor, newOverlord.info.color.mainColor);
							this.superChargeEffect.overrideTarget = newOverlord.transform;
							this.superChargeEffect.Play();
						}
						{
							// Immortal so nothing can kill the winner during the 3 second wait
							// before TransformPlayerToOverlord takes away their controls.
							newOverlord.isImmortal = true;
							newOverlord.Supercharge(90);

							StartCoroutine(this.TransformPlayerToOverlord(newOverlord));
						}
						hasNewOverlord = true;
					}
				}
			}
		}
	}

	void OnCollisionEnter(Collision data)
	{
		PlayerController playerController = data.gameObject.GetComponent<PlayerController>();
		// Only supercharged players hurt the pillar, and each hit uses up their supercharge; the
		// damage is placed at the first contact point.
		if(playerController && this.health > 0 && playerController.isSupercharged)
		{
			playerController.EndSupercharge();
			TakeDamage(superchargedDamage, playerController, data.contacts[0].point);
		}
	}

	public void TakeDamage(float d, PlayerController sender, Vector3 hitPoint, float f = 0)
	{
		// Damage without a sending player is ignored entirely.
		if(!sender) return;

		// While the shield collider is enabled, or after death, hits change nothing, including the
		// sender's stats.
		if(health > 0 && !shieldCollider.enabled)
		{
			if(sender != null)
			{
				// Credits the full amount to the sender even when it exceeds the remaining health.
				sender.stats.votePillarDamage += d;
			}
			health -= d;

			healthBar.SetHealth(health);

			// Runs once: later hits fail the health check above.
			if(health <= 0)
			{
				MiniMap.instance.HideMarkers();

				aliveModel.SetActive(false);
				deadModel.SetActive(true);
				superChargeEffect.Stop();

				InitiateEndSequence();
				ObjectiveManager.Instance.Pause();
				healthBar.gameObject.SetActive(false);
				// finishLevelObjective is only assigned by the setup block in Update, so the
				// pillar must not die before the first running frame.
				finishLevelObjective.status = Objective.ObjectiveStatus.Success;

				// Surviving players become immortal for the cinematic; InitiateDeathmatch clears
				// this again.
				for (int i = 0; i < Game.Instance.players.Count; i++)
				{
					if (Game.Instance.players[i].enabled && Game.Instance.players[i].isActive)
					{
						Game.Instance.players[i].isImmortal = true;
					}
				}
			}
		}
	}

	public void InitiateEndSequence()
	{
		StartCoroutine(EndingCinematics());
	}

	IEnumerator EndingCinematics()
	{
		// Ten harmless explosions at random points within 4 units horizontally and 0 to 6 up, each
		// with a vfxID from 9 to 12 and radius 1.25 to 3.5, spaced 0.15 to 0.75 seconds apart.
		for(int i = 0; i < 10; i++)
		{
			var tempExplosion = Instantiate(explosionPrefab, transform.position, Quaternion.identity);
			tempExplosion.vfxID = Random.Range(9, 13);
			tempExplosion.damage = 0;
			tempExplosion.splashRadius = Random.Range(1.25f, 3.5F);
			tempExplosion.Explode(transform.position + new Vector3(Random.Range(-1f, 1f) * explosionHorizontalOffset, Random.Range(0f, explosionVerticalOffset), Random.Range(-1f, 1f) * explosionHorizontalOffset));
			yield return new WaitForSeconds(Random.Range(0.15f, 0.75f));
		}

		// The camera is switched off for the error screen and back on at the end of whichever
		// locale branch runs.
		CameraController.Instance.cam.enabled = false;

		MasterAI.Instance.OnGameEnd();
		
		EnemySquad[] squadList = FindObjectsOfType<EnemySquad>();
		for (int l = 0; l < squadList.Length; l++)
		{
			if (squadList[l].gameObject.activeSelf)
			{
				squadList[l].OnGameEnded();
			}
		}
		
		// Lines enabled players up 10 units behind the pillar on the ground, facing forward, one
		// unit apart along x; with integer division the offset is i - count/2 + 0.5, so three
		// players sit at -0.5, 0.5 and 1.5, and four at -1.5 to 1.5.
		for(int i = 0; i < Game.Instance.activePlayerCount; i++)
		{
			if (Game.Instance.players[i].enabled)
			{
				Game.Instance.players[i].DisableControls();

				Vector3 newPosition = this.transform.position + (Vector3.back * 10) + (Vector3.right * (i - Game.Instance.activePlayerCount / 2 + .5f));
				newPosition.y = 0;
				Game.Instance.players[i].transform.position = newPosition;
				Game.Instance.players[i].transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
			}
			
		}

		// The screen text is built by appending, so it grows from whatever errorMessage already
		// holds.
		var bluescreen = VotePillarDestroyedScreen.instance;
		bluescreen.gameObject.SetActive(true);

		// Locale 0 and any unlisted id share the first branch; the branches differ only in
		// wording, and each spends 10 seconds in waits (1 + 0.5 + 0.25 + ten 0.25 ticks + 0.75 + 1
		// + 1 + 3) before restoring the camera and hiding the screen.
		switch (LocaleManager.Instance.CurrentLocation().ID)
		{
			default:
			case 0:
				bluescreen.errorMessage += "HelOS system has encountered an error and needs to reboot\n";
				bluescreen.errorMessage += "FATAL ERROR: Connection to HelOS main vote pillar lost\n";
				bluescreen.errorMessage += "errmsg: 0xffffuuuu (Main AI Unit destroyed)";
				yield return new WaitForSeconds(1f);
				bluescreen.errorMessage += "\n\nAn unexpected error has happened in: Vote mainframe..";
				yield return new WaitForSeconds(0.5f);
				bluescreen.errorMessage += "\nAttempt bypass 0:";
				yield return new WaitForSeconds(0.25f);
				// Ten progress bars, a quarter second apart.
				for (int i = 0; i < 10; i++)
				{
					bluescreen.errorMessage += "|";
					yield return new WaitForSeconds(0.25f);
				}
				bluescreen.errorMessage += " Failure!";
				yield return new WaitForSeconds(0.75f);
				bluescreen.errorMessage += "\nA new unit is required to replace the Vote for optimal HelOS system function!";
				yield return new WaitForSeconds(1f);
				bluescreen.errorMessage += "\n\nPlease clear the area of spare robots & insert hardware for the new system!";
				yield return new WaitForSeconds(1f);
				bluescreen.errorMessage += "\n\nHave a nice day!";
				yield return new WaitForSeconds(3f);
				CameraController.Instance.cam.enabled = true;
				bluescreen.gameObject.SetActive(false);
				break;

			case 1:
				bluescreen.errorMessage += "CyCorgi-system has encountered an error and needs to shut down\n";
				bluescreen.errorMessage += "FATAL ERROR: Connection to CyCorgi mainframe has been lost\n";
				bluescreen.errorMessage += "errmsg: 0xffffuuuu (Main AI Unit destroyed)";
				yield return new WaitForSeconds(1f);
				bluescreen.errorMessage += "\n\nAn unexpected error has happened in: CyCorgi mainframe..";
				yield return new WaitForSeconds(0.5f);
				bluescreen.errorMessage += "\nAttempt bypass 0:";
				yield return new WaitForSeconds(0.25f);
				for(int i = 0; i < 10; i++)
				{
					bluescreen.errorMessage += "|";
					yield return new WaitForSeconds(0.25f);
				}
				bluescreen.errorMessage += " Failure!";
				yield return new WaitForSeconds(0.75f);
				bluescreen.errorMessage += "\nA new unit is required to replace the CyCorgi for optimal system function!";
				yield return new WaitForSeconds(1f);
				bluescreen.errorMessage += "\n\nPlease clear the area of spare robots & insert hardware for the new system!";
				yield return new WaitForSeconds(1f);
				bluescreen.errorMessage += "\n\nHave a nice day!";
				yield return new WaitForSeconds(3f);
				CameraController.Instance.cam.enabled = true;
				bluescreen.gameObject.SetActive(false);
				break;

			case 2:
				bluescreen.errorMessage += "GambIT-system has encountered an error and needs to shut down\n";
				bluescreen.errorMessage += "FATAL ERROR: Connection to GambIT mainframe has been lost\n";
				bluescreen.errorMessage += "errmsg: 0xffffuuuu (Main AI Unit destroyed)";
				yield return new WaitForSeconds(1f);
				bluescreen.errorMessage += "\n\nAn unexpected error has happened in: GambIT mainframe..";
				yield return new WaitForSeconds(0.5f);
				bluescreen.errorMessage += "\nAttempt bypass 0:";
				yield return new WaitForSeconds(0.25f);
				for (int i = 0; i < 10; i++)
				{
					bluescreen.errorMessage += "|";
					yield return new WaitForSeconds(0.25f);
				}
				bluescreen.errorMessage += " Failure!";
				yield return new WaitForSeconds(0.75f);
				bluescreen.errorMessage += "\nA new unit is required to replace the GambIT for optimal system function!";
				yield return new WaitForSeconds(1f);
				bluescreen.errorMessage += "\n\nPlease clear the area of spare robots & insert hardware for the new system!";
				yield return new WaitForSeconds(1f);
				bluescreen.errorMessage += "\n\nHave a nice day!";
				yield return new WaitForSeconds(3f);
				CameraController.Instance.cam.enabled = true;
				bluescreen.gameObject.SetActive(false);
				break;

			case 3:
				bluescreen.errorMessage += "IllumITnati-system has encountered an error and needs to shut down\n";
				bluescreen.errorMessage += "FATAL ERROR: Connection to IllumITnati mainframe has been lost\n";
				bluescreen.errorMessage += "errmsg: 0xffffuuuu (Main AI Unit destroyed)";
				yield return new WaitForSeconds(1f);
				bluescreen.errorMessage += "\n\nAn unexpected error has happened in: IllumITnati mainframe..";
				yield return new WaitForSeconds(0.5f);
				bluescreen.errorMessage += "\nAttempt bypass 0:";
				yield return new WaitForSeconds(0.25f);
				for (int i = 0; i < 10; i++)
				{
					bluescreen.errorMessage += "|";
					yield return new WaitForSeconds(0.25f);
				}
				bluescreen.errorMessage += " Failure!";
				yield return new WaitForSeconds(0.75f);
				bluescreen.errorMessage += "\nA new unit is required to replace the IllumITnati for optimal system function!";
				yield return new WaitForSeconds(1f);
				bluescreen.errorMessage += "\n\nPlease clear the area of spare robots & insert hardware for the new system!";
				yield return new WaitForSeconds(1f);
				bluescreen.errorMessage += "\n\nHave a nice day!";
				yield return new WaitForSeconds(3f);
				CameraController.Instance.cam.enabled = true;
				bluescreen.gameObject.SetActive(false);
				break;
		}

		// Players regain control only here, after the screen closes; allowNewMasterAI is set last,
		// so the winner check in Update starts only now.
		InitiateDeathmatch();
		ObjectiveManager.Instance.Unpause();
		allowNewMasterAI = true;
	}

	/// <summary>
	/// After 3 seconds the winner loses control and the end game screen begins its output for them.
	/// </summary>
	IEnumerator TransformPlayerToOverlord(PlayerController plr)
	{
		yield return new WaitForSeconds(3f);
		plr.DisableControls();
		EndGameScreen.instance.BeginOutput(plr);
	}

	public void InitiateDeathmatch()
	{
		// Game-wide XP and fuel are settled first, then each enabled player is reconfigured for
		// the fight between players.
		Game.Instance.ReserveXP();
		Game.Instance.RefundFuel();
		PlayerController player = null;
		
		for(int i = 0; i < Game.Instance.players.Count; i++)
		{
			player = Game.Instance.players[i];
			
			if (player.enabled)
			{
				// Undoes the DisableControls from EndingCinematics and the immortality granted at
				// the pillar's death, and switches off healing, part pickups and stat recording.
				player.EnableControls();
				player.disableHealing = true;

				player.ignoreFriendlyDamageToggle = true;
				player.canConsumePartPickUps = false;
				player.canConsumePlayerParts = false;
				player.explodeWhenInactive = true;

				player.recordStats = false;
				
				player.isImmortal = false;
			}
		}

		// With one active player there is nobody to fight, so the kill objective succeeds at once;
		// otherwise it goes through the manager's Intercept rather than Push.
		if(Game.Instance.activePlayerCount == 1)
		{
			killOthersObjective.status = Objective.ObjectiveStatus.Success;
		}
		else
		{
			ObjectiveManager.Instance.Intercept(killOthersObjective);
		}
	}
}
