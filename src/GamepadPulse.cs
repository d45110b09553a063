/*
 * Holds a strength, a length and a curve, and turns elapsed time into a scaled curve sample; the
 * int constants number pulse kinds, with None as -1.
 */
using UnityEngine;

[System.Serializable]
public class GamepadPulse
{
    public const int None = -1;
    public const int Reload = 0;
    public const int Damage = 1;
    public const int PartLost = 2;
    public const int Death = 3;
    public const int LowHealth = 4;

    public enum Side
    {
        None,
        Left,
        Right,
        Both
    }

    public float power = 1f;
    public float duration = 1f;

    public AnimationCurve curve = AnimationCurve.Linear(0f, 1f, 1f, 0f);

    /// <summary>
    /// Time is divided by duration before sampling, so with the default curve and power 2, time 0.5
    /// of a 1-second pulse gives 0.5 × 2 = 1; zero or negative power or duration yields 0.
    /// </summary>
    public float GetValue(float time)
    {
        if (power <= 0f)
            return 0f;
        if (duration <= 0f)
            return 0f;

        return curve.Evaluate(time / duration) * power;
    }
}
