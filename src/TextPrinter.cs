/*
 * Types sourceText into the Text one character per 1/speed seconds of unscaled time, so it keeps
 * running while timeScale is zero. Play clears the text and starts, Update feeds frame time to
 * UpdateProgress, and reaching the end, or having empty text, calls Stop, which fires the stored
 * callback once.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextPrinter : MonoBehaviour {

	public float speed = 1f;
	public bool ignoreSpaces = true;
	[TextArea( 3, 10 )]
	public string sourceText;

	private Text text_;
	public Text text{ get { return text_ ?? (text_ = GetComponent<Text>()); } }

	private bool isPlaying_;
	public bool isPlaying{ get { return isPlaying_; } }

	private System.Action callback;
	
	private float timer;
	private int index;

	public void SetText( string str ){
		sourceText = str;
		index = 0;
	}

	/// <summary>
	/// A null callback keeps whatever callback an earlier Play stored.
	/// </summary>
	public void Play( System.Action callback = null ){
		if( callback != null ){
			this.callback = callback;
		}

		isPlaying_ = true;
		text.text = "";
		timer = 1f / speed;
		index = 0;
	}

	public void Stop(){
		isPlaying_ = false;

		if( callback != null ){
			// Cleared before the call so the callback can call Play with a new callback without it
			// being erased.
			var tempCallback = callback;
			callback = null;
			tempCallback();
		}
	}

	private void Update(){
		if( isPlaying ){
			UpdateProgress( Time.unscaledDeltaTime );
		}
	}

	public void UpdateProgress( float time ){
		if( string.IsNullOrEmpty( sourceText ) ){
			Stop();
			return;
		}
		
		timer -= time;
		if( timer <= 0 ){
			// Newlines, and spaces when ignoreSpaces is set, are appended without waiting, so they
			// never use a tick; at most one other character is added per call, even after a long
			// frame.
			while( sourceText[ index ] == '\n' ||
				 ( ignoreSpaces && sourceText[ index ] == ' ' ) ){
				text.text += sourceText[ index++ ].ToString();				
				if( index >= sourceText.Length ){
					index = 0;
					Stop();
					return;
				}
			}

			timer = 1f / speed;
			text.text += sourceText[ index++ ].ToString();

			if( index >= sourceText.Length ){
				index = 0;
				Stop();
			}
		}
	}	
}
