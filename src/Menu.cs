/*
 * Static helpers: one loads a scene and records a menu for Core to open, the others move a UI
 * element or view to a corner or quarter of its parent by index.
 */
using UnityEngine;

public class Menu {

	public static void Load(string scene, string menu = null) {
		// Resets time scale and the audio pause so a scene loaded from a paused menu does not
		// start frozen.
		Time.timeScale = 1;
		AudioCore.isPaused = false;
		// The requested menu is stored on the Core singleton before the scene load starts.
		Singleton<Core>.Instance.targetMenu = menu;
		UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
	}

	/// <summary>
	/// Index 1 anchors to the top-right corner and flips x, 2 to bottom-left and flips y, 3 to
	/// bottom-right and flips both; any other index changes nothing. A second call flips the
	/// position again.
	/// </summary>
	public static void SetElementToIndex(RectTransform rectTr, int index) {
		switch(index) {
		case 1:
			rectTr.anchorMax = rectTr.anchorMin = new Vector2(1f, 1f);
			rectTr.anchoredPosition = new Vector2(-rectTr.anchoredPosition.x, rectTr.anchoredPosition.y);
			break;
		case 2:
			rectTr.anchorMax = rectTr.anchorMin = new Vector2(0f, 0f);
			rectTr.anchoredPosition = new Vector2(rectTr.anchoredPosition.x, -rectTr.anchoredPosition.y);
			break;
		case 3:
			rectTr.anchorMax = rectTr.anchorMin = new Vector2(1f, 0f);
			rectTr.anchoredPosition = new Vector2(-rectTr.anchoredPosition.x, -rectTr.anchoredPosition.y);
			break;
		}
	}

	/// <summary>
	/// Moves a view to a quarter of its parent (1 upper right, 2 lower left, 3 lower right) and
	/// mirrors its offsets; offsetMin is saved first because it is overwritten before offsetMax is
	/// computed from it.
	/// </summary>
	public static void SetViewToIndex(RectTransform rectTr, int index) {
		Vector2 offsetMin = rectTr.offsetMin;
		switch(index) {
		case 1:
			rectTr.anchorMin = new Vector2(0.5f, 0.5f);
			rectTr.anchorMax = new Vector2(1f, 1f);
			rectTr.offsetMin = new Vector2(-rectTr.offsetMax.x, offsetMin.y);
			rectTr.offsetMax = new Vector2(-offsetMin.x, rectTr.offsetMax.y);
			break;
		case 2:
			rectTr.anchorMin = new Vector2(0f, 0f);
			rectTr.anchorMax = new Vector2(0.5f, 0.5f);
			rectTr.offsetMin = new Vector2(offsetMin.x, -rectTr.offsetMax.y);
			rectTr.offsetMax = new Vector2(rectTr.offsetMax.x, -offsetMin.y);
			break;
		case 3:
			rectTr.anchorMin = new Vector2(0.5f, 0f);
			rectTr.anchorMax = new Vector2(1f, 0.5f);
			rectTr.offsetMin = -rectTr.offsetMax;
			rectTr.offsetMax = -offsetMin;
			break;
		}
	}
}
