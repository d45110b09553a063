/*
 * Adds nothing to ProjectileHitVFX and inherits its pooled hit-effect playback unchanged.
 */
using UnityEngine;

public class FireVFX : ProjectileHitVFX {
}
