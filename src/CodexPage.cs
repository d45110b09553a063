/*
 * Shows the codex: a list built from the codex database on the left and the selected entry's text
 * on the right. Changing the selection does not swap the text at once. It sets targetText, and
 * OnUpdate fades the text out, swaps it and fades it back in. Showing or hiding the page skips any
 * pending fade. Gamepad stick, up/down buttons and scroll widgets drive both panes.
 */
using UnityEngine;
using UnityEngine.UI;

public class CodexPage : MenuView
{
	public Text nameText;

	public Listbox codexList;

	public ContentScroll codexContent;

	public CanvasGroup textCanvasGroup;

	public float textFadeTime = 0.1f;

	public float textScrollSpeed = 1f;

	public float scrollSpeedMultiplier = 1f;

	private string targetText;

	private int listMove;

	public UIButton loadoutMenuButton;

	public UIScroll codexScrollInput;

	public UIScroll contentScrollInput;

	public GameObject[] gamepadInputGuideObjects;

	protected override void OnInitialize()
	{
		codexList.template.gameObject.SetActive(value: false);
		for (int i = 0; i < Singleton<Core>.Instance.codexDatabase.items.Count; i++) {
			UIButton uIButton = Object.Instantiate(codexList.template);
			uIButton.textElement.text = Singleton<Core>.Instance.codexDatabase.items[i].name;
			codexList.Add(uIButton, true);
		}
		codexList.Rearrange();
		// The text handler is added before Select(0), so the first entry's text is loaded. The
		// sound handler is added after it, so no sound plays during setup.
		codexList.selectionChanged += OnSelectionChanged;
		codexList.Select(0);
		codexList.selectionChanged += (int index) => {
			MenuSounds.Play(MenuSounds.Event.SelectionChanged);
		};
		loadoutMenuButton.onClick += OnLoadoutMenuButtonClick;
		codexScrollInput.onScroll += ScrollList;
		contentScrollInput.onScroll += ScrollContent;
	}

	protected override void OnShow()
	{
		if (slot.isActive) {
			nameText.text = slot.name;
			GameObject[] array = gamepadInputGuideObjects;
			for (int i = 0; i < array.Length; i++) {
				// The input guides are shown only for gamepad players, and the scrollbar can be
				// dragged only with keyboard and mouse.
				array[i].SetActive(slot.inputSourceType == InputSourceType.Joystick);
			}
			codexContent.verticalScrollbar.interactable = slot.inputSourceType == InputSourceType.KeyboardAndMouse;
		}
		if (targetText != null) {
			SetContentText(targetText, instant: true);
		}
		textCanvasGroup.alpha = 1f;
	}

	protected override void OnHide()
	{
		if (targetText != null) {
			SetContentText(targetText, instant: true);
		}
		textCanvasGroup.alpha = 1f;
	}

	protected override void OnUpdate()
	{
		float axis = input.GetAxis(RewiredActions.ScrollY);
		// A 0.25 dead zone stops stick drift from scrolling the text.
		if (Mathf.Abs(axis) > 0.25f) {
			ScrollContent(axis * Time.unscaledDeltaTime * textScrollSpeed);
		}
		if (input.GetButtonDown(RewiredActions.Up)) {
			codexList.SelectPrevious();
		}
		if (input.GetButtonDown(RewiredActions.Down)) {
			codexList.SelectNext();
		}
		if (targetText != null) {
			// The fade runs at 1/textFadeTime per second each way. With 0.1, going out takes 0.1 s
			// and coming back in takes another 0.1 s. The text is swapped only when alpha reaches
			// 0.
			textCanvasGroup.alpha -= Time.unscaledDeltaTime * (1f / textFadeTime);
			if (textCanvasGroup.alpha <= 0f) {
				codexContent.content.GetComponent<Text>().text = targetText;
				targetText = null;
				textCanvasGroup.alpha = 0f;
			}
		}
		else if (textCanvasGroup.alpha < 1f) {
			textCanvasGroup.alpha += Time.unscaledDeltaTime * (1f / textFadeTime);
		}
	}

	/// <summary>
	/// Turns a distance in pixels into a change of the 0–1 scroll value by dividing by the overflow
	/// height. Example: with 1000 px of content in a 400 px view, a scroll of 60 with multiplier 1
	/// moves the value by 60/600 = 0.1. The result is clamped to 0–1.
	/// </summary>
	private void ScrollContent(float scroll)
	{
		codexContent.value = Mathf.Clamp01(codexContent.value - scroll * scrollSpeedMultiplier / (codexContent.content.GetComponent<RectTransform>().rect.height - codexContent.GetComponent<RectTransform>().rect.height));
	}

	private void ScrollList(float scroll)
	{
		Listbox obj = codexList;
		obj.contentScroll.value = Mathf.Clamp01(obj.contentScroll.value - scroll * scrollSpeedMultiplier / (obj.contentScroll.content.GetComponent<RectTransform>().rect.height - obj.contentScroll.GetComponent<RectTransform>().rect.height));
	}

	public void OnSelectionChanged(int index)
	{
		SetContentText(Singleton<Core>.Instance.codexDatabase.items[index].content);
	}

	private void OnLoadoutMenuButtonClick(UIButton button)
	{
		MenuSounds.Play(MenuSounds.Event.Back);
		parent.Show("Loadout");
	}

	/// <summary>
	/// The instant path sets the text and full alpha at once and cancels any pending fade. The
	/// other path only queues the text for OnUpdate.
	/// </summary>
	private void SetContentText(string text, bool instant = false)
	{
		if (instant) {
			codexContent.content.GetComponent<Text>().text = text;
			targetText = null;
			textCanvasGroup.alpha = 1f;
		}
		else {
			targetText = text;
		}
	}
}
