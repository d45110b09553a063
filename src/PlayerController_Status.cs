/*
 * Holds running and penalty state, status effects, on-screen prompt prefabs and instances, and the
 * cached rigidbody used by movement and input.
 */
using UnityEngine;

public partial class PlayerController : MonoBehaviour
{
	public bool isRunning = false;
	private bool requireRunButtonRelease = false;
	
	private float movementPenaltyValue = 0;
	private float turningPenaltyValue = 0;

	[HideInInspector]
	public StatusEffects statusEffects;

	public ButtonPrompt selfDestructionPromptPrefab;
	private ButtonPrompt selfDestructionPrompt;
	public ButtonPrompt helpPromptPrefab;
	private ButtonPrompt helpPrompt;

	private Rigidbody body_;
}
