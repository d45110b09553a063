/*
 * Sets the CanvasGroup alpha from value through alphaCurve. During play, FadeIn and FadeOut move
 * value toward 1 or 0; in edit mode value is only applied. Callbacks from both methods queue up
 * and all fire once, when the current direction finishes or SetValue is called.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof( CanvasGroup ) )]
[ExecuteInEditMode]
public class UIFade : MonoBehaviour{

	public enum FadeDirection{
		None,
		FadeIn,
		FadeOut
	}

	public float time = 1;
	public AnimationCurve alphaCurve = AnimationCurve.Linear( 0, 0, 1, 1 );
	private CanvasGroup fadeTarget_;
	[Range( 0.0f, 1.0f )]
	public float value;
	public FadeDirection direction;
	private System.Action fadeDoneCallback;

	private CanvasGroup fadeTarget{
		get{ return null != fadeTarget_ ? fadeTarget_ : fadeTarget_ = GetComponent<CanvasGroup>();}
	}

	void Update(){
		if( Application.isPlaying ){
			if( direction == FadeDirection.FadeIn && value < 1 ){
				// With time 0.5, value moves 2 per second, so a full fade takes 0.5 seconds.
				value += Time.unscaledDeltaTime * (1f / time);
			}else if( direction == FadeDirection.FadeOut && value > 0 ){
				value -= Time.unscaledDeltaTime * (1f / time);
			}

			value = Mathf.Clamp01( value );
		}
		
		if( null != fadeTarget ){
			fadeTarget.alpha = alphaCurve.Evaluate( value );
		}

		// This is also true at once when fading toward a value already reached, so the callback
		// fires on the next frame.
		if( ( direction == FadeDirection.FadeIn && value >= 1 ) ||
		    ( direction == FadeDirection.FadeOut && value <= 0 ) ){

			direction = FadeDirection.None;
			if( fadeDoneCallback != null ){
				// Cleared before the call so a callback can start another fade with a new
				// callback.
				var temp = fadeDoneCallback;
				fadeDoneCallback = null;
				temp();
			}
		}	
	}

	public void FadeOut( System.Action callback = null ){
		direction = FadeDirection.FadeOut;
		if( callback != null ){
			// Added to any pending callback, including one queued for the other direction, so both
			// fire when this fade ends.
			fadeDoneCallback += callback;
		}
	}

	public void FadeIn( System.Action callback = null ){
		direction = FadeDirection.FadeIn;
		if( callback != null ){
			fadeDoneCallback += callback;
		}
	}

	public void SetValue( float value_ ){
		this.value = value_;
		if( null != fadeTarget ){
			fadeTarget.alpha = alphaCurve.Evaluate( this.value );
		}
	
		this.direction = FadeDirection.None;
		if( fadeDoneCallback != null ){
			var temp = fadeDoneCallback;
			fadeDoneCallback = null;
			temp();
		}
	}
}
