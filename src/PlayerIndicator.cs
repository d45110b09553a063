/*
 * Passes colour and health fill to the RingMesh on this object, and each frame turns the health
 * ring and two weapon rings with the player's torso, as set by two flags.
 */
using UnityEngine;

public class PlayerIndicator : MonoBehaviour
{
    public bool rotateAmmoRings = true;
    public bool rotateHealthRing = true;
    public PlayerController playerController;
    public RingMesh[] weaponInfos;

    float health;
    /// <summary>
    /// Looks the component up on every access rather than caching it.
    /// </summary>
    RingMesh mesh {
        get {
            return GetComponent<RingMesh>();
        }
    }

    public void SetColor(Color color) {
        mesh.color = color;
    }
    public void SetHealth(float health_) {
        health = health_;
        mesh.fillAmount = health;
    }

    private void Update()
    {
        if (rotateHealthRing) {
            transform.localRotation = Quaternion.Euler(90, playerController.torsoRotation, 0);
            if (!rotateAmmoRings) {
                // The opposite yaw undoes this transform's turn, so these rings hold still when
                // they are its children; weaponInfos needs at least two entries.
                weaponInfos[0].transform.localRotation = Quaternion.Euler(0, -playerController.torsoRotation, 0);
                weaponInfos[1].transform.localRotation = Quaternion.Euler(0, -playerController.torsoRotation, 0);
            }
        } else if (rotateAmmoRings) {
            weaponInfos[0].transform.localRotation = Quaternion.Euler(0, playerController.torsoRotation, 0);
            weaponInfos[1].transform.localRotation = Quaternion.Euler(0, playerController.torsoRotation, 0);
        }
    }
}
