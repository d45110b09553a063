/*
 * Inspector flags for tutorial, meta-map display, AI, player damage and player movement; this
 * class only holds them.
 */
using UnityEngine;

public class Overrides : MonoBehaviour {

	public bool alwaysTutorial = false;
	public bool showFinalLevelStuffInMetaMap = false;

	public bool enableAI = true;
	public bool allowPlayerDamage = true;
	public bool allowPlayerMovement = true;
}
