/*
 * Assigns controllers between Rewired players and the system player, which serves as the pool for
 * every unclaimed device. Initialize creates one instance from a prefab and keeps it across
 * scenes. On its first Update the manager gathers all joysticks into the system player, and newly
 * connected joysticks that are not already claimed go there too. Players join or switch by
 * pressing actions read from the system player, and the controller that reported the press is
 * moved to that player. Keyboard and mouse always move together through the hasMouse flag and map
 * enabling, while the ids of claimed joysticks are kept in assignedJoysticks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Rewired;
using Rewired.Data;
using Rewired.Platforms;
using UnityEngine;

public class ControllerManager : MonoBehaviour
{
	private const bool allowMouseAndKeyboard = true;

	public static ControllerManager instance { get; private set;  }
	public static bool initialized { get; private set; }

	/// <summary>
	/// Callbacks queued by CallAfterInit, invoked from Awake when an instance registers.
	/// </summary>
	private static Action onInitialized;

	public string[] maps = new string[]
	{
		"Menu",
		"Gameplay"
	};

	/// <summary>
	/// Set in Awake so the full joystick sweep is deferred to the next Update.
	/// </summary>
	private bool assignAllJoysticksToSystemPlayer;

	/// <summary>
	/// Ids of joysticks handed to players. OnControllerConnected skips these ids, so such a
	/// joystick is not pulled back into the system pool.
	/// </summary>
	private List<int> assignedJoysticks = new List<int>();

	public static void Initialize(ControllerManager prefab)
	{
		// Any call after the manager exists does nothing.
		if (instance) return;

		// The XInput setting lives on the prefab's config. It is swapped in from the user settings
		// only for the Instantiate call and restored right after, so the prefab keeps its own
		// value.
		ConfigVars configVars = prefab.GetComponent<InputManager>().userData.ConfigVars;
		bool useXInput = configVars.useXInput;
		if (Settings.current != null)
			configVars.useXInput = Settings.current.useXInput;

		ControllerManager manager = Instantiate(prefab);
		configVars.useXInput = useXInput;
		manager.gameObject.name = "InputManager";
		DontDestroyOnLoad(manager.gameObject);
	}

	/// <summary>
	/// If initialization has already happened, the callback runs immediately. It is still added to
	/// onInitialized, which Awake invokes when an instance registers.
	/// </summary>
	public static void CallAfterInit(Action callback)
	{
		if (initialized)
		{
			callback();
		}
		onInitialized += callback;
	}

	private void Awake()
	{
		// Guards against a repeated Awake on the registered instance. Any other copy destroys
		// itself, so only one manager holds the static reference.
		if (this == instance) return;
		
		if (null != instance)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;
		initialized = true;
		// Pending callbacks run before the connect handler is attached and before the joysticks
		// are gathered into the system player.
		if (onInitialized != null)
			onInitialized();

		ReInput.ControllerConnectedEvent += OnControllerConnected;

		assignAllJoysticksToSystemPlayer = true;
	}

	private void OnControllerConnected(ControllerStatusChangedEventArgs args)
	{
		// Only joysticks not handed to a player join the system pool. Passing true removes the
		// joystick from any other player first.
		if (args.controllerType == ControllerType.Joystick && assignedJoysticks.Contains(args.controllerId) == false)
			ReInput.players.GetSystemPlayer().controllers.AddController<Joystick>(args.controllerId, true);
	}

	private void AssignAllJoysticksToSystemPlayer(bool removeFromOtherPlayers)
	{
		foreach (Joystick joystick in ReInput.controllers.Joysticks)
		{
			// Update passes true, so this sweep takes every joystick back from the players into
			// the system pool.
			ReInput.players.GetSystemPlayer().controllers.AddController(joystick, removeFromOtherPlayers);
		}
	}

	private void Update()
	{
		if (assignAllJoysticksToSystemPlayer)
        {
			AssignAllJoysticksToSystemPlayer(true);
			assignAllJoysticksToSystemPlayer = false;
		}
	}

	/// <summary>
	/// Returns null unless the system player pressed JoinGame this frame, so only devices still in
	/// the unclaimed pool can trigger a join.
	/// </summary>
	public static Controller DetectJoin()
	{
		if (ReInput.players.GetSystemPlayer().GetButtonDown("JoinGame"))
			return instance.DetectController();
		return null;
	}

	public static Controller DetectInitialJoin()
    {
		if (ReInput.players.GetSystemPlayer().GetButtonDown("InitialJoinGame"))
			return instance.DetectController(true);
		return null;
    }

	public static void DetectControllerSwitch(Player player)
	{
		if (player == null)
			return;
		Player system = ReInput.players.GetSystemPlayer();
		// While the system player still holds keyboard and mouse, any keyboard key counts as a
		// switch request.
		if (system.GetButtonDown("SwitchController") || (system.controllers.hasMouse && system.controllers.Keyboard.GetAnyButtonDown()))
			instance.AssignNewController(player);
    }

	/// <summary>
	/// A null controller clears the player. Keyboard and mouse share one path, so passing either
	/// one enables both for the player.
	/// </summary>
	public static void SetController(Player player, Controller controller)
    {
		if (controller != null)
        {
			player.isPlaying = true;
			if (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse)
			{
				instance.SetKeyboardAndMouseEnabled(player, true);
			}
			else if (controller.type == ControllerType.Joystick)
			{
				instance.AssignJoystickToPlayer(player, controller as Joystick);
			}
        } else
        {
			ClearPlayer(player);
        }
    }

	public static void ClearPlayer(Player player)
	{
		if (player == null)
			return;
		player.isPlaying = false;
		RemoveControllers(player);
	}

	/// <summary>
	/// Passing false leaves the player's joystick list untouched while the loop runs. The clear at
	/// the end is what detaches the joysticks from the player.
	/// </summary>
	public static void RemoveControllers(Player player)
    {
		if (player.controllers.hasMouse)
			instance.SetKeyboardAndMouseEnabled(player, false);
		foreach (Joystick joystick in player.controllers.Joysticks)
        {
			ReInput.players.GetSystemPlayer().controllers.AddController(joystick, false);
			if (instance.assignedJoysticks.Contains(joystick.id))
				instance.assignedJoysticks.Remove(joystick.id);
		}
		player.controllers.ClearControllersOfType(ControllerType.Joystick);
    }

	/// <summary>
	/// Uses the first controller currently driving JoinGame on the system player. Returns false
	/// when there is none.
	/// </summary>
	public static bool DetectReplace(Player player)
    {
		IList<InputActionSourceData> list = ReInput.players.GetSystemPlayer().GetCurrentInputSources("JoinGame");
		if (list.Count > 0)
        {
			instance.ReplaceController(player, list[0].controller);
			return true;
        }
		return false;
    }

	/// <summary>
	/// Keyboard and mouse sources map to the mouse controller, which SetController treats as the
	/// whole keyboard-and-mouse pair. The first keyboard, mouse or joystick source in list order
	/// wins.
	/// </summary>
	private Controller DetectController(bool initial = false)
	{
		IList<InputActionSourceData> list = ReInput.players.GetSystemPlayer().GetCurrentInputSources(initial ? "InitialJoinGame" : "JoinGame");
		foreach (InputActionSourceData data in list)
		{
			if (data.controllerType == ControllerType.Keyboard || data.controllerType == ControllerType.Mouse)
				return ReInput.controllers.Mouse;
			if (data.controllerType == ControllerType.Joystick)
				return data.controller;
		}
		return null;
	}

	private bool ContainsController(Player player, Controller controller)
	{
		// While the player has keyboard and mouse enabled, any non-joystick controller counts as
		// held, since the two move together.
		return (controller.type != ControllerType.Joystick && player.controllers.hasMouse) || player.controllers.ContainsController(controller);
	}

	private void RemoveController(Player player, Controller controller)
	{
		if (controller.type != ControllerType.Joystick)
			SetKeyboardAndMouseEnabled(player, false);
		else
			UnassignJoystick(player, controller as Joystick);
	}

	/// <summary>
	/// If the player already holds the controller, nothing changes. Otherwise the controller is
	/// taken from any player holding it, this player's current devices go back to the pool, stale
	/// ids are pruned, and the controller is then given to the player.
	/// </summary>
	private void ReplaceController(Player player, Controller controller)
	{
		if (ContainsController(player, controller))
			return;

		foreach (Player other in ReInput.players.Players)
        {
			if (ContainsController(other, controller))
            {
				RemoveController(other, controller);
            }
        }

		// Same stripping as RemoveControllers: keyboard and mouse are disabled, and joysticks
		// return to the system pool before being cleared from the player.
		if (player.controllers.hasMouse)
			instance.SetKeyboardAndMouseEnabled(player, false);
		foreach (Joystick joystick in player.controllers.Joysticks)
		{
			ReInput.players.GetSystemPlayer().controllers.AddController(joystick, false);
			if (instance.assignedJoysticks.Contains(joystick.id))
				instance.assignedJoysticks.Remove(joystick.id);
		}
		player.controllers.ClearControllersOfType(ControllerType.Joystick);

		FixAssignedJoystickIds();

		if (controller.type != ControllerType.Joystick)
			SetKeyboardAndMouseEnabled(player, true);
		else if (controller.type == ControllerType.Joystick)
			AssignJoystickToPlayer(player, controller as Joystick);
	}

	/// <summary>
	/// Drops ids whose joystick is no longer present. For example, with ids [3,5,7] and joystick 5
	/// gone, index 1 is removed and i steps back to 0, so 7, now at index 1, is still checked.
	/// </summary>
	public void FixAssignedJoystickIds()
    {
		for (int i = 0; i < assignedJoysticks.Count; i++)
        {
			bool found = false;
			foreach (Joystick stick in ReInput.controllers.Joysticks)
            {
				if (stick.id == assignedJoysticks[i])
                {
					found = true;
					break;
                }
			}
			if (!found)
            {
				assignedJoysticks.RemoveAt(i--);
            }
        }
    }

	/// <summary>
	/// A keyboard press takes priority over the SwitchController sources. After that, only the
	/// first keyboard, mouse or joystick source is used.
	/// </summary>
	private void AssignNewController(Player player)
	{
		Player system = ReInput.players.GetSystemPlayer();

		if (system.controllers.hasMouse && system.controllers.Keyboard.GetAnyButtonDown())
        {
			ClearPlayer(player);
			SetKeyboardAndMouseEnabled(player, true);
			player.isPlaying = true;
			return;
		}
		IList<InputActionSourceData> list = system.GetCurrentInputSources("SwitchController");
		foreach (InputActionSourceData data in list)
        {
			if (data.controllerType == ControllerType.Keyboard || data.controllerType == ControllerType.Mouse)
            {
				ClearPlayer(player);
				SetKeyboardAndMouseEnabled(player, true);
				player.isPlaying = true;
				return;
			}
			if (data.controllerType == ControllerType.Joystick)
            {
				ClearPlayer(player);
				AssignJoystickToPlayer(player, data.controller as Joystick);
				player.isPlaying = true;
				return;
            }
        }
    }

	/// <summary>
	/// Keyboard and mouse belong either to this player or to the system pool, never both. Enabling
	/// them on the player turns off the system player's hasMouse and its Assignment maps, and
	/// disabling does the reverse. Players with keyboard and mouse enabled are also excluded from
	/// automatic controller assignment.
	/// </summary>
	private void SetKeyboardAndMouseEnabled(Player player, bool enabled)
	{
		player.controllers.hasMouse = enabled;
		ReInput.players.GetSystemPlayer().controllers.hasMouse = !enabled;

		player.controllers.excludeFromControllerAutoAssignment = enabled;

		foreach (string map in maps)
		{
			player.controllers.maps.SetMapsEnabled(enabled, ControllerType.Keyboard, map);
			player.controllers.maps.SetMapsEnabled(enabled, ControllerType.Mouse, map);
		}
		// Bindings are reapplied only when enabling.
		if (Settings.current != null & enabled)
			Settings.current.ApplyBindings(player);

		ReInput.players.GetSystemPlayer().controllers.maps.SetMapsEnabled(!enabled, ControllerType.Keyboard, "Assignment");
		ReInput.players.GetSystemPlayer().controllers.maps.SetMapsEnabled(!enabled, ControllerType.Mouse, "Assignment");
	}

	private void AssignJoystickToPlayer(Player player, Joystick joystick)
	{
		// Passing true removes the joystick from every other player, including the system pool,
		// before its id is recorded.
		player.controllers.AddController(joystick, true);
		if (Settings.current != null)
			Settings.current.ApplyBindings(player);
		assignedJoysticks.Add(joystick.id);
	}

	private void UnassignJoystick(Player player, Joystick joystick)
	{
		// Adding the joystick to the system player with removal from other players is what
		// detaches it from the player.
		ReInput.players.GetSystemPlayer().controllers.AddController(joystick, true);
		if (assignedJoysticks.Contains(joystick.id))
			assignedJoysticks.Remove(joystick.id);
	}
}
