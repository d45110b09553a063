/*
 * Turns a player's Rewired input into per-frame movement, aim and ability presses for the owning
 * PlayerController. Update samples the state once per frame. GetAngle then converts aim into a
 * facing angle in degrees, either by raycasting the mouse onto a horizontal plane or by using the
 * stick. After aim input has been idle for a while, it can fall back to facing the movement
 * direction.
 */
using Rewired;
using UnityEngine;

public class InputController : MonoBehaviour
{
	public Player input
	{
		get
		{
			return (null != playerController) ? playerController.info.input : null;
		}
	}

	public PlayerController playerController;

	private void Awake()
	{
		// Plane(normal, d) holds the points where dot(n, p) + d = 0, so mouse aim is projected
		// onto the plane y = 1.
		plane = new Plane(Vector3.up, -1f);
		sqrDeadZone = deadZone * deadZone;
	}

	public void Update()
	{
		if (input == null) return;
		oldState = currentState;

		// The state is reset every frame, so while disabled every field reads as zero or false.
		currentState = default(InputState);
		if (isEnabled)
		{
			currentState.movement = input.GetAxis2D(RewiredActions.MoveX, RewiredActions.MoveY);

			// Keyboard movement is normalized so diagonals are no faster than straight moves.
			if (input.controllers.hasMouse)
				currentState.movement = currentState.movement.normalized;

			if (currentState.movement.magnitude < deadZone)
				currentState.movement = Vector2.zero;

			// Mouse aim holds a screen position while stick aim holds a direction, and GetAngle
			// handles the two differently.
			currentState.aim = input.controllers.hasMouse ? input.controllers.Mouse.screenPosition : input.GetAxis2D(10, 11);
			// The mouse always counts as aiming.
			currentState.hasAim = input.controllers.hasMouse || currentState.aim.sqrMagnitude >= sqrDeadZone;

			if (currentState.hasAim)
				noAimInputTimer = 0;
			else
				noAimInputTimer += Time.deltaTime;
		}
	}

	#region Movement

	public Vector2 GetMovement()
	{
		if (!isEnabled)
			return Vector2.zero;

		return currentState.movement;
	}

	public float deadZone = 0.01f;

	private float sqrDeadZone;
	#endregion

	#region Rotation

	public float GetAngle()
	{
		if (!isEnabled)
			return 0f;

		bool movementTurning = false;
		Vector2 aim = Vector2.zero;
		if (input.controllers.hasMouse)
		{
			Ray ray = Camera.main.ScreenPointToRay(currentState.aim);
			float dst;
			if (plane.Raycast(ray, out dst))
			{
				Vector3 p = ray.GetPoint(dst);
				aim = new Vector2(p.x, p.z) - new Vector2(transform.position.x, transform.position.z);
			}
		}
		else
		{
			aim = currentState.aim;
			if (!currentState.hasAim)
			{
				// Falls back to the movement direction only when the setting is on, aim has been
				// idle for turnToMovementDirectionDelay seconds, and movement clears the dead
				// zone. Otherwise the last angle is kept and HasAngle reports false.
				if (Settings.current.turnToMovementDirection && noAimInputTimer >= turnToMovementDirectionDelay && currentState.movement.sqrMagnitude >= sqrDeadZone)
				{
					aim = currentState.movement;
					movementTurning = true;
				} else
                {
					hasAngle = false;
					return savedAngle;
                }
			}
		}
		hasAngle = true;

		// Y is negated, so an aim of (1,1) gives -45 degrees.
		float angle = Mathf.Atan2(-aim.y, aim.x) * Mathf.Rad2Deg;
		// Turning toward movement is smoothed by turnSpeed, while direct aim snaps at once.
		if (movementTurning) angle = Mathf.LerpAngle(savedAngle, angle, Time.deltaTime * playerController.turnSpeed);

		// Rounds to hundredths of a degree, so 12.3456 becomes 12.35.
		savedAngle = Mathf.Round(angle / 0.01f) * 0.01f;
		return savedAngle;
	}

	public bool HasAngle()
    {
		return hasAngle;
    }

	private Plane plane;

	private float savedAngle;
	private bool hasAngle;

	public float turnToMovementDirectionDelay = .5f;
	private float noAimInputTimer;
	#endregion

	#region State
	private InputState oldState;
	private InputState currentState;
	#endregion

	#region Abilities

	/// <summary>
	/// Only indices 0 to 2 map to actions.
	/// </summary>
	public bool AbilityDown(int index)
	{
		if (!isEnabled)
			return false;

		switch (index)
		{
			case 0:
				return input.GetButtonDown(RewiredActions.Ability0);
			case 1:
				return input.GetButtonDown(RewiredActions.Ability1);
			case 2:
				return input.GetButtonDown(RewiredActions.Ability2);
		}
		return false;
	}
	#endregion

	#region Misc

	public bool isEnabled = true;
	#endregion
}
