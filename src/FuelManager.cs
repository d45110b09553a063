/*
 * Tracks the saved fuel pool: sums part consumption, expresses it as a share of current fuel, adds
 * or spends fuel, and books match gains and end-of-match reserves on the running Game when one
 * exists.
 */
using UnityEngine;

public class FuelManager
{
	public static float GetConsumption(params PartInfo[] parts)
	{
		float total = 0f;
		for (int i = 0; i < parts.Length; i++)
		{
			total += parts[i].fuelConsumption;
		}
		return total;
	}

	public static float GetConsumptionShare(params PartInfo[] parts)
	{
		// With no fuel left the share is 1, which also keeps the division off zero.
		if (Session.current.save.fuel <= 0f)
		{
			return 1f;
		}
		return GetConsumption(parts) / Session.current.save.fuel;
	}

	public static float GetConsumptionShare(float totalConsumption)
	{
		if (Session.current.save.fuel <= 0f)
		{
			return 1f;
		}
		return totalConsumption / Session.current.save.fuel;
	}

	public static void AddFuel(float amount, bool multiplyByPlayers)
	{
		if (multiplyByPlayers)
		{
			// Scaled by the player modifier and rounded up, e.g. 5 with modifier 1.5 gives 7.5,
			// then 8.
			amount = Mathf.Ceil(amount * ChapterDatabase.GetPlayerAmountModifier());
		}
		Session.current.save.fuel += amount;
		if (Game.Exists)
		{
			Game.Instance.fuelGained += amount;
		}
	}

	public static bool ConsumeFuel(float amount)
	{
		if (Session.current.save.fuel >= amount)
		{
			Session.current.save.fuel -= amount;
			return true;
		}
		return false;
	}

	public static void ReserveFuel(float amount, bool multiplyByPlayers)
	{
		if (multiplyByPlayers)
		{
			amount = Mathf.Ceil(amount * ChapterDatabase.GetPlayerAmountModifier());
		}
		if (Game.Exists)
		{
			Game.Instance.reservedFuel += amount;
		}
	}
}
