/*
 * Removes its GameObject on the first frame a Game exists and is Running.
 */
using UnityEngine;

public class DestroyWhenLevelLoaded : MonoBehaviour {
	void Update(){
		if (Singleton<Game>.Exists && Game.Instance.gameState == Game.GameState.Running)
			Destroy (gameObject);
	}
}
