/*
 * Plays vibration pulses on joysticks. SendPulse finds the pulse set for the joystick's hardware
 * and starts an ActivePulse for each matching action entry. Update then drives the motors along
 * each pulse's curve until its duration runs out, zeroes those motors and returns the pulse to a
 * pool for reuse. Motor levels are scaled by vibrationMultiplier, and pulses run on unscaled time.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class GamepadManager : Singleton<GamepadManager>
{
	private Stack<ActivePulse> pulsePool = new Stack<ActivePulse>();
	private List<ActivePulse> activePulses = new List<ActivePulse>();

	public List<GamepadPulseAction> actions;
	public GamepadPulseData generic;
	public List<GamepadPulseData> gamepads;

	public bool vibrationsEnabled = true;
	public float vibrationMultiplier = 1f;

	private void Update()
	{
		// Expired pulses zero only the motors in their mask and go back to the pool. The i-- after
		// RemoveAt keeps the next pulse from being skipped.
		for (int i = 0; i < this.activePulses.Count; i++)
		{
			GamepadManager.ActivePulse activePulse = this.activePulses[i];
			if (this.activePulses[i].timeLeft <= 0f)
			{
				for (int j = 0; j < activePulse.joystick.vibrationMotorCount; j++)
				{
					if (activePulse.IsUsingMotor(j))
					{
						activePulse.joystick.SetVibration(j, 0f);
					}
				}
				this.pulsePool.Push(this.activePulses[i]);
				this.activePulses.RemoveAt(i--);
			}
			else
			{
				this.UpdateMotors(activePulse);
			}
		}
	}

	/// <summary>
	/// Only the player's first joystick vibrates.
	/// </summary>
	public void SendPulse(global::Rewired.Player input, int pulseAction, GamepadPulse.Side side = GamepadPulse.Side.None, float power = 1f)
	{
		if (!vibrationsEnabled || vibrationMultiplier <= 0f)
			return;
		if (input == null || input.controllers.joystickCount == 0)
		{
			return;
		}
		SendPulse(input.controllers.Joysticks[0], pulseAction, side, power);
	}

	public void SendPulse(Joystick joystick, int pulseAction, GamepadPulse.Side side = GamepadPulse.Side.None, float power = 1f)
	{
		if (!vibrationsEnabled || vibrationMultiplier <= 0f)
			return;
		if (!joystick.supportsVibration)
		{
			return;
		}
		GamepadPulseData data = this.GetData(joystick);
		if (data == null)
		{
			return;
		}
		foreach (GamepadPulseData.ActionData actionData in data.actions)
		{
			// A side of None only matches entries whose side is also None. Any other side matches
			// entries sharing at least one flag bit, and each matching entry starts its own pulse.
			if (actionData.actionId == pulseAction && (side == actionData.side || (actionData.side & side) != GamepadPulse.Side.None))
			{
				ActivePulse pulse = NewActivePulse();
				pulse.joystick = joystick;
				pulse.power = power;
				pulse.side = side;
				pulse.motorMask = actionData.motorMask;
				this.activePulses.Add(pulse);
				pulse.startTime = Time.unscaledTime;
				pulse.pulseData = actionData.pulse;
				// The motors are set right away instead of waiting for the next Update.
				this.UpdateMotors(pulse);
			}
		}
	}

	private ActivePulse NewActivePulse()
    {
		return pulsePool.Count > 0 ? pulsePool.Pop() : new ActivePulse();
    }

	/// <summary>
	/// Data for specific hardware wins when its list holds the joystick's hardware GUID string. A
	/// matching entry that is disabled turns vibration off for that pad instead of falling back to
	/// the generic data.
	/// </summary>
	private GamepadPulseData GetData(Joystick joystick)
	{
		if (!joystick.supportsVibration)
		{
			return null;
		}
		GamepadPulseData gamepadPulseData = this.gamepads.Find(delegate(GamepadPulseData item)
		{
			return item.hardwareGuids.Contains(joystick.hardwareTypeGuid.ToString());
		});
		if (gamepadPulseData != null && !gamepadPulseData.enabled) return null;
		return gamepadPulseData ?? this.generic;
	}

	private void UpdateMotors(GamepadManager.ActivePulse pulse)
	{
		float motorLevel = pulse.GetMotorLevel();
		for (int i = 0; i < pulse.joystick.vibrationMotorCount; i++)
		{
			if (pulse.IsUsingMotor(i))
			{
				pulse.joystick.SetVibration(i, motorLevel * vibrationMultiplier);
			}
		}
	}

	public void StopAllVibrations()
    {
		foreach (Joystick joystick in ReInput.controllers.Joysticks)
        {
			joystick.StopVibration();
        }
    }

	public class ActivePulse
	{
		public float power = 1f;

		public Joystick joystick;

		public GamepadPulse.Side side;

		public int motorMask;

		public float startTime;

		public GamepadPulse pulseData;

		public float timeElapsed
		{
			get
			{
				return Time.unscaledTime - this.startTime;
			}
		}

		public float timeLeft
		{
			get
			{
				// For example, with a duration of 0.5 and 0.2 s elapsed this gives 0.3. From 0.5 s
				// on it stays 0, which Update treats as expired, so a zero-duration pulse ends on
				// the next Update.
				return Mathf.Clamp(this.pulseData.duration - this.timeElapsed, 0f, this.pulseData.duration);
			}
		}

		public float timeState
		{
			get
			{
				// Guards the division below against a zero duration.
				if (this.pulseData.duration <= 0f)
				{
					return 0f;
				}
				return Mathf.Clamp01(this.timeElapsed / this.pulseData.duration);
			}
		}

		public float GetMotorLevel()
		{
			// For example, a curve value of 0.5, a pulse power of 0.8 and a call power of 1 give
			// 0.4, which UpdateMotors then multiplies by vibrationMultiplier.
			return this.pulseData.curve.Evaluate(this.timeState) * this.pulseData.power * this.power;
		}

		public bool IsUsingMotor(int index)
		{
			// Bit i of motorMask selects motor i, so a mask of 5 (binary 101) drives motors 0 and
			// 2.
			return (this.motorMask & 1 << index) != 0;
		}
	}

	public static void Vibrate(Player input, int pulseAction, GamepadPulse.Side side = GamepadPulse.Side.None, float power = 1f)
    {
		Singleton<GamepadManager>.Instance.SendPulse(input, pulseAction, side, power);
	}
}
