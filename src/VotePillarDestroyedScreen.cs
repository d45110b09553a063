/*
 * Keeps a static instance, stores the label's authored text and hides itself; Update then copies
 * errorMessage to the label every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class VotePillarDestroyedScreen : MonoBehaviour{

	public static VotePillarDestroyedScreen instance;

	public Text errMsg;
	public string errorMessage;
	
	private void Awake(){
		errorMessage = errMsg.text;
		instance = this;
		gameObject.SetActive( false );
	}

	private void Start (){
	}
	
	private void Update (){
		errMsg.text = errorMessage;
	}
}
