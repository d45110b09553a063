/*
 * Attaches one GameModifierType to a GameObject, naming one of ten PVP match settings such as
 * score limit or map.
 */
using UnityEngine;

public class PVPGameModifierSettings : MonoBehaviour {

    public GameModifierType modifierType;

    public enum GameModifierType {
        gameMode, scoreLimit, timeLimit, enableAbilities, startingHealth, friendlyFireMultiplier, spawnTime, itemDropRate, trapRate, map
    }

}
