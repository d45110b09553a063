/*
 * Spawns decorative console popups at random screen positions, each showing a fake vote log for a
 * random name from outputTexts with a random yes percentage. Each frame rolls popupProbability,
 * but a roll only counts once Time.time passes lastTime, the cooldown set on each spawn.
 */
using UnityEngine;

public class BackgroundOutputs : MonoBehaviour{

	public MenuBackgroundOutputConsole prefab;
	public float popupFrequency = 3;
	public float popupProbability = 0.033f;
	private float lastTime;
	public string[] outputTexts;

	void Start(){
	}
	
	void Update(){
		if( outputTexts.Length > 0 && Random.Range( 0f, 1f ) <= popupProbability && Time.time > lastTime ){
			// The next spawn is allowed 0.5 to 1.2 times popupFrequency later; with 3 that is 1.5
			// to 3.6 seconds.
			lastTime = Time.time + popupFrequency * Random.Range( 0.5f, 1.2f );

			var c = Instantiate( prefab ) as MenuBackgroundOutputConsole;
			c.rect.SetParent( prefab.rect.parent );
			c.rect.localScale = Vector3.one * Random.Range( 0.75f, 1 );
			c.rect.localPosition = new Vector3( Random.Range( -1200, 1200 ), Random.Range( -600, 600 ), 0 );

			// Integer Random.Range excludes the upper bound, so this is 0 to 99, and exactly 50
			// prints Rejected.
			var resultIndex = Random.Range( 0, 100 );

			var name = outputTexts[ Random.Range( 0, outputTexts.Length ) ];

			c.outputText = 
				"Initializing vote\n" +
				name + "\n\n" +
				"Vote starting...\n\n" +
				"Procesisng votes for " + name + "\n\n" +
				"Votes are in\n\n" +
				"Result: " + resultIndex + "% Yes\n" + 
				name + " has been " + ( resultIndex > 50 ? "Accepted" : "Rejected" ) + "\n\n" +
				"Vote has been finished.\n\n" +
				"Have a nice day.\n";
			c.gameObject.SetActive( true );
		}
	}
}
