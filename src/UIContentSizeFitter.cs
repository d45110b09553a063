/*
 * Resizes this RectTransform every frame, in edit mode too. It fits around its active children, to
 * a Text's preferred size, or to another rect's size, with offset as padding. offset.x and
 * offset.y pad the left and bottom, and width and height pad the right and top. Each
 * anchoredPosition is treated as the center of its rect.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UIContentSizeFitter : MonoBehaviour {

	public enum Type{
		None,
		FitAllChildren,
		FitText,
		FitTransform
	}

	public Type fitType;
	/// <summary>
	/// When set, fitting runs only outside play mode.
	/// </summary>
	public bool editorOnly;
	
	public bool fitHorizontal = true;
	public bool fitVertical = true;
	public Rect offset;
	public Text sourceText;
	public RectTransform fitTransform;

	private RectTransform rectTransform_;
	public RectTransform rectTransform{ get{
		if( null == rectTransform_ ){
			rectTransform_ = GetComponent<RectTransform>();
		}
		return rectTransform_;
	}}

	void Update(){
		if( editorOnly && Application.isPlaying ){
			return;
		}

		UpdateSize();
	}

	private Rect GetContentBounds(){
		int count = 0;

		// Until the return, width and height hold the largest right and top edges found, not
		// sizes.
		var bounds = new Rect( float.MaxValue, float.MaxValue, float.MinValue, float.MinValue );
		float left;
		float bottom;
		foreach( RectTransform child in transform ){			
			if( child.gameObject.activeSelf ){
				count++;

				left = child.anchoredPosition.x - child.rect.width * 0.5f;
				bottom = child.anchoredPosition.y - child.rect.height * 0.5f;
				bounds.x = Mathf.Min( bounds.x, left );
				bounds.y = Mathf.Min( bounds.y, bottom );
				// Children centered at x -50 with width 20 and at x 100 with width 40 give left
				// -60 and right 120, so the width is 180.
				bounds.width = Mathf.Max( bounds.width, left + child.rect.width );
				bounds.height = Mathf.Max( bounds.height, bottom + child.rect.height );
			}
		}

		if( count == 0 ){
			return new Rect( 0, 0, 0, 0 );
		}

		return new Rect( bounds.x, bounds.y, bounds.width - bounds.x, bounds.height - bounds.y );
	}

	public void UpdateSize(){
		if( fitType == Type.FitAllChildren ){
			var contentBounds = GetContentBounds();
			
			contentBounds.x -= offset.x;
			contentBounds.y -= offset.y;
			contentBounds.width += offset.x + offset.width;
			contentBounds.height += offset.y + offset.height;
			
			(transform as RectTransform).sizeDelta = contentBounds.size;
			foreach( RectTransform child in transform ){
				if( child.gameObject.activeSelf ){
					var anchoredPosition = child.anchoredPosition;
					// Shifts each active child by the padded bounds' center, so the content sits
					// centered in the resized rect.
					anchoredPosition -= contentBounds.center;
					child.anchoredPosition = anchoredPosition;
				}
			}
		}else if( fitType == Type.FitText && null != sourceText ){
			Vector2 pos = rectTransform.anchoredPosition;
			Vector2 size = rectTransform.sizeDelta;
			
			if( fitHorizontal ){
				size.x = sourceText.preferredWidth + offset.x + offset.width;
				// Moving by half the growth keeps the left edge fixed: a width going from 100 to
				// 140 moves the center right by 20.
				pos.x += ( size.x - rectTransform.sizeDelta.x ) * 0.5f;
			}
			
			if( fitVertical ){
				size.y = sourceText.preferredHeight + offset.y + offset.height;
				// Subtracting keeps the top edge fixed, so the text grows downward.
				pos.y -= ( size.y - rectTransform.sizeDelta.y ) * 0.5f;
			}
			
			rectTransform.sizeDelta = size;
			rectTransform.anchoredPosition = pos;
		}else if( fitType == Type.FitTransform && fitTransform ){
			Vector2 pos = rectTransform.anchoredPosition;
			Vector2 size = rectTransform.sizeDelta;
			
			if( fitHorizontal ){
				size.x = fitTransform.rect.width + offset.x + offset.width;
				pos.x += ( size.x - rectTransform.sizeDelta.x ) * 0.5f;
			}
			if( fitVertical ){
				size.y = fitTransform.rect.height + offset.y + offset.height;
				pos.y -= ( size.y - rectTransform.sizeDelta.y ) * 0.5f;
			}
			rectTransform.sizeDelta = size;
			rectTransform.anchoredPosition = pos;
		}
	}
}
