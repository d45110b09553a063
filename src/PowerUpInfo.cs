/*
 * Power-up record read from the Powerups worksheet: effect type and its value.
 */
using UnityEngine;

[System.Serializable]
public class PowerUpInfo: ItemInfo
{
  public enum Type
  {
    None,
    Health,
    Fuel
  }
  
  public GameObject model;
  public Type type;
  public float value;

  /// <summary>
  /// Case-insensitive; unknown strings yield Type.None.
  /// </summary>
  public static Type ParseType(string type)
  {
    switch (type.ToLower())
    {
      case "health":
        return Type.Health;
      case "fuel":
        return Type.Fuel;
      default:
        return Type.None;
    }
  }
}
