/*
 * Applies a picked-up item by its type, then returns the object to the pool; other types are just
 * removed.
 */
using UnityEngine;

public class PowerUp : MonoBehaviour
{
	public PowerUpInfo info;
    private void OnPickUp(PlayerController byPlayer) {
		switch (info.type)
		{
            case PowerUpInfo.Type.Fuel:
                FuelManager.ReserveFuel(info.value, true);
                byPlayer.OnFuelPickup();
                break;
            case PowerUpInfo.Type.Health:
                // Health passes its value negated as damage.
                byPlayer.TakeDamage(-info.value, DamageSource.Item, info.id);
                break;
            default:
                break;
        }

        Pool.Destroy(gameObject);
    }
}
