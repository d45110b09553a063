/*
 * Pause menu view with three list buttons cloned from a hidden template: continue, settings and
 * quit. The settings and quit buttons hide this view, pass this view's slot to the next view, and
 * record selectOnShow so the same button is selected again when the pause menu comes back. Up and
 * down input moves the selection, and the pause or start button unpauses.
 */
using UnityEngine;

public class PauseMenu : MenuView {
    public ContentScroll menuScroll;
    public UIButton itemTemplate;
    public int selectOnShow;

    #region View
    protected override void OnInitialize() {
        // The template stays hidden, and only its clones appear in the list.
        itemTemplate.gameObject.SetActive(false);

        AddListItem("CONTINUE", b => {
            MenuSounds.Play(MenuSounds.Event.Unpause);
            GameUI.Instance.Unpause();
        });
        
		AddListItem("SETTINGS", b => {
            MenuSounds.Play(MenuSounds.Event.Continue);
            // 1 is this button's position in the list, given the order of the AddListItem calls,
            // so returning from settings selects SETTINGS again.
            selectOnShow = 1;
			Hide();
			root.GetViewByType<SettingsMenu>().GetViewByName("Menu").slot = slot;
			root.Show("Settings");
		});
        
		AddListItem("QUIT", b => { 
          MenuSounds.Play(MenuSounds.Event.Quit);
          // 2 is QUIT's position, so backing out of the prompt lands on QUIT.
          selectOnShow = 2;
          Hide(); 
          root.GetViewByType<QuitPrompt>().slot = slot;
          root.Show("QuitPrompt");
        });
    }
    #endregion

    void AddListItem(string name, System.Action<UIButton> onClick) {
        // Clones are added in call order, which fixes the indices that selectOnShow refers to.
        var button = GameObject.Instantiate(itemTemplate);
        button.gameObject.SetActive(true);
        button.textElement.text = name;
		menuScroll.list.Add(button.transform);
        button.onClick += onClick;
		button.onSelect += OnButtonSelect;
    }

	void OnButtonSelect(UIButton button) {
		// Only play sounds when navigating with the controller
		if (button.selectedWith != UIButton.SelectedWith.Script)
			return;
        MenuSounds.Play(MenuSounds.Event.SelectionChanged);
    }

    protected override void OnShow() {
        menuScroll.list.Get<UIButton>(selectOnShow).Select(UIButton.SelectedWith.Script);
        // Reset to 0 after use, so a later pause opens on CONTINUE.
        selectOnShow = 0;
        MenuSounds.Play(MenuSounds.Event.Pause);
    }

    protected override void OnHide() {
    }

    protected override void OnUpdate() {
        var input = this.input;

        if (input.GetButtonDown(RWAction.UIVerticalNeg))
            UIButton.SelectPrev(menuScroll.list.items);
        else if (input.GetButtonDown(RWAction.UIVerticalPos))
            UIButton.SelectNext(menuScroll.list.items);

        if (input.GetButtonDown(RWAction.SystemPause) || input.GetButtonDown(RWAction.SystemStart)) {
            MenuSounds.Play(MenuSounds.Event.Unpause);
            GameUI.Instance.Unpause();
        }
    }
}
