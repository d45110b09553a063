/*
 * Keeps this rect just left of target's rendered text, in the editor too, treating target's
 * anchored position as the text's center.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class TextPrefix : MonoBehaviour {

	public Text target;
	public Vector2 offset;

	[System.NonSerialized]
	private RectTransform rectTransform_;
	public RectTransform rectTransform{ get { return rectTransform_ ?? (rectTransform_ = GetComponent<RectTransform>()); } }

	void LateUpdate () {
		if (null == target) {
			return;
		}

		// Example: preferredWidth 200 and own width 40 place this 120 units left of target, before
		// offset.
		rectTransform.anchoredPosition = target.rectTransform.anchoredPosition +
			new Vector2( -target.preferredWidth * 0.5f - rectTransform.rect.width * 0.5f, 0.0f) +
			offset;
	}
}
