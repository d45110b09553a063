/*
 * Serializable pair that links a pulse action id with a name.
 */
using System;

[Serializable]
public class GamepadPulseAction
{
    public int id;
    public string name;
}
