/*
 * Exposes a city object's lower-cased GameObject name as the key that PostgameWorldmap matches
 * against location names.
 */
using UnityEngine;

public class PostgameWorldmapCity : MonoBehaviour {
    public string cityName {
        get {
            return gameObject.name.ToLower();
        }
    }
}
