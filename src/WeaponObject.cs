/*
 * Holds a weapon's side flag and barrel points, and clears an attached Animation's autoplay setup
 * in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WeaponObject : MonoBehaviour {
    public bool isLeft;
    public Transform barrelEnd;
    public Transform barrelRoot;

    void Reset() {
        // Only outside play mode; a missing Animation component is skipped.
        if (!Application.isPlaying) {
            Animation anim = GetComponent<Animation>();
            if (anim) {
                anim.playAutomatically = false;
                anim.clip = null;
            }
        }
    }

    // Use this for initialization
    void Start () {
        
    }
	
	// Update is called once per frame
	void Update () {
        
    }
}
