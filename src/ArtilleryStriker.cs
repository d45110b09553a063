/*
 * Inspector-only data: the beacon type and three timing values, with no behaviour of its own.
 */
using UnityEngine;

public class ArtilleryStriker : MonoBehaviour
{
    public enum BeaconType { Artillery, Spear }

    public BeaconType beaconType;

    public float hangTime = 1.0f;

    public float restrikeTime = 10.0f;

    public float artillerySummonTime = 6.0f;
}
