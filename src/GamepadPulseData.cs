/*
 * Serializable vibration setup for one hardware family. It holds the GUIDs it matches, the motor
 * names, and per-action pulses with the side and motor bitmask that GamepadManager uses to select
 * and drive them.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GamepadPulseData
{
    [Serializable]
    public class ActionData
    {
        public int actionId;
        public GamepadPulse.Side side;
        public int motorMask;
        public GamepadPulse pulse;
    }

    public string name;
    public bool enabled = true;
    public List<string> hardwareGuids;
    public List<string> motorNames;
    public List<ActionData> actions;
}
