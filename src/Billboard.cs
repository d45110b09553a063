using UnityEngine;

/// <summary>
/// Empty component; Start and Update do nothing, so attaching it changes no behaviour.
/// </summary>
public class Billboard : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
