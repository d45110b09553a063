/*
 * Forwards vertical mouse-wheel scrolling from Unity's event system to the onScroll callback, only
 * while interactable and the parent menu's input source is keyboard and mouse. The parent menu and
 * RectTransform are looked up lazily and cached.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIScroll : MonoBehaviour, IScrollHandler {
  public bool interactable = true;
  private MenuView menu_;
  public Action<float> onScroll;
  public MenuView menu {
    get {
      // If GetParent returns null, nothing is cached and the lookup repeats next access.
      return menu_ ?? (menu_ = MenuView.GetParent(transform));
    }
  }
  private RectTransform rectTransform_;
  /// <summary>
  /// Without a parent menu this yields None, so OnScroll ignores every event.
  /// </summary>
  public InputSourceType inputSourceType => menu
      ? CInput.GetInputSourceType(menu.input) : InputSourceType.None;
  public RectTransform rectTransform {
    get {
      if (null == rectTransform_) {
        rectTransform_ = GetComponent<RectTransform>();
      }
      return rectTransform_;
    }
  }
  public void OnScroll(PointerEventData eventData) {
    if (InputSourceType.KeyboardAndMouse != inputSourceType || !interactable) {
      return;
    }
    // Purely horizontal scrolls, with a y delta of 0, are dropped.
    if (0 != eventData.scrollDelta.y && null != onScroll) {
      onScroll(eventData.scrollDelta.y);
    }
  }
  private void Start() {

  }
  private void Update() {

  }
}
