using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Menus driven by keys from the start (issue 9): title and join, saves, level menu, loadout,
// abilities, codex, settings, bindings, pause and the rest.
public class MenuTests
{
	static MenuView View(string name) =>
		Object.FindObjectsOfType<MenuView>().FirstOrDefault(v => v.name == name && v.gameObject.activeInHierarchy);

	static bool Shown(string name) => View(name) != null;

	static string[] Texts(string view) =>
		View(view).GetComponentsInChildren<Text>().Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)).Select(t => t.text).ToArray();

	static void Key(string key, int frames = 10) { Keys.Press(key); GameBoot.Frames(frames); }

	/// <summary>Boot, the title screen, Return joins the keyboard player: the main menu is up.</summary>
	static void ToMainMenu(bool keepData = false)
	{
		GameBoot.Boot(keepData);
		Assert.True(GameBoot.RunUntil(() => GameBoot.Logged("TitleScreen::FadeOut completed")), "no title screen");
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("MainMenu"), 120), "no main menu");
	}

	// Job 1: splash, the menu scene and the title; a key joins player one and the main menu shows
	// its four items with the first one selected.
	[Fact]
	public void BootToTitleAndJoin()
	{
		GameBoot.Boot();
		Assert.True(GameBoot.RunUntil(() => GameBoot.Logged("TitleScreen::FadeOut completed")), "no title screen");
		Assert.True(GameBoot.Logged("Menu Scene Loading Done") && GameBoot.Logged("Destroying Splash Screen"));
		Assert.Contains("PRESS START", Texts("TitleScreen"));
		Assert.Equal(0, PlayersManager.GetActivePlayerCount());

		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("MainMenu"), 120), "no main menu");
		Assert.False(Shown("TitleScreen"));
		Assert.Equal(new[] { "CAMPAIGN", "VERSUS", "SETTINGS", "QUIT" }, Texts("MainMenu"));
		Assert.True(View("MainMenu").GetComponent<MainMenu>().menuList.Get<UIButton>(0).isSelected);
		Assert.True(PlayersManager.mainSlot.isActive);
		Assert.Equal(1, PlayersManager.GetActivePlayerCount());
	}
	// Job 2: CAMPAIGN opens the save list with the new-game row and the difficulties; the first new
	// game (tutorial not yet played) takes the selected difficulty and starts the tutorial level
	// through the loading scene, without writing a save.
	[Fact]
	public void FirstNewGameStartsTheTutorial()
	{
		ToMainMenu();
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("LoadGame"), 120), "no save list");
		Assert.Equal(new[] { "NEW GAME", "Casual", "Normal", "Hard", "Insane" }, Texts("LoadGame").Where(t => t != "CAMPAIGN" && t != "BACK" && t != "OFF" && t != "ON"));

		Key("RightArrow");
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => GameBoot.Logged("Loading game"), 300), "the tutorial was not loaded");
		Assert.Equal(2, Session.current.save.difficultyLevel);
		Assert.True(Session.current.currentLevel.isTutorial);
		Assert.DoesNotContain(Directory.GetFiles(GameBoot.DataPath, "*", SearchOption.AllDirectories), f => f.Contains("Saves"));
	}

	// Job 7: Settings > DISPLAY, down to LOCK MOUSE TO WINDOW, right turns it ON; leaving the
	// settings saves them, and the next start reads them back.
	[Fact]
	public void SettingsChangeIsSavedOnLeaving()
	{
		ToMainMenu();
		Key("DownArrow"); Key("DownArrow");
		Key("Return");
		Assert.True(Shown("Settings"));
		Assert.Contains("DISPLAY", Texts("Settings"));
		Key("Return");
		Assert.Contains("LOCK MOUSE TO WINDOW", Texts("Settings"));
		Key("DownArrow"); Key("DownArrow"); Key("DownArrow");
		Key("RightArrow");
		Assert.Equal(1, Settings.current.mouseLock);
		Assert.Contains("ON", Texts("Settings"));
		Key("Escape");
		Key("Escape");
		Assert.True(Shown("MainMenu"));
		Assert.NotEmpty(Directory.GetFiles(GameBoot.DataPath, "settings.bdm", SearchOption.AllDirectories));

		ToMainMenu(keepData: true);
		Assert.Equal(1, Settings.current.mouseLock);
	}
	static string[] SaveFiles() =>
		Directory.GetFiles(GameBoot.DataPath, "*", SearchOption.AllDirectories).Where(f => f.Contains("Saves")).ToArray();

	// Saves: once the tutorial is played a new game is written at once and goes through the story
	// screen; the next start lists it below the new-game row; Delete and Yes remove it from storage
	// and from the list.
	[Fact]
	public void LaterNewGameIsSavedListedAndDeleted()
	{
		ToMainMenu();
		Settings.current.tutorialMapPlayed = true;
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("LoadGame"), 120), "no save list");
		GameBoot.Frames(5);
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("StoryScreen"), 120), "no story screen");
		Assert.False(string.IsNullOrEmpty(StoryScreen.storyText));
		Assert.True(GameBoot.RunUntil(() => SaveFiles().Length == 1, 120), "no save written");
		Assert.Equal(1, Session.current.save.difficultyLevel);

		ToMainMenu(keepData: true);
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("LoadGame"), 120), "no save list");
		var rows = View("LoadGame").GetComponentsInChildren<SaveItem>();
		Assert.Single(rows);
		Assert.Equal(Path.GetFileName(SaveFiles()[0]), Path.GetFileName(rows[0].file));
		Key("DownArrow");
		Key("Delete");
		Assert.True(View("LoadGame").GetComponent<LoadGameMenu>().deletePrompt.activeSelf);
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => SaveFiles().Length == 0 && Shown("LoadGame"), 120), "the save was not deleted");
		Assert.Empty(View("LoadGame").GetComponentsInChildren<SaveItem>());
	}
	/// <summary>Tutorial played, intros seen, no story screen: a new game goes straight to the world map.</summary>
	static LevelMenu ToLevelMenu()
	{
		ToMainMenu();
		Settings.current.tutorialMapPlayed = Settings.current.metamapIntro = Settings.current.loadoutIntro = Settings.current.abilityIntro = true;
		Settings.current.enableStoryScreen = false;
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("LoadGame"), 120), "no save list");
		GameBoot.Frames(5);
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("LevelMenu") && !LevelMenu.isTransitioning && Session.current.currentLevel != null, 600), "no world map");
		return View("LevelMenu").GetComponent<LevelMenu>();
	}

	// Job 3: the world map of a new save: the start level is selected, the current level is rolled
	// from that node's chapter, the city name and cell count are shown, the other levels stay
	// locked so the stick cannot leave the start level; Return goes on to the loadout.
	[Fact]
	public void LevelMenuSelectsTheStartLevelAndContinues()
	{
		LevelMenu menu = ToLevelMenu();
		NodeGroup group = menu.holoMap.group;
		Assert.Equal(group.selectedIndex, Session.current.save.selectedLevel);
		Assert.False(group.selectedNode.locked);
		Metamap.LevelNode node = menu.holoMap.selectedLevelNode;
		Assert.Equal(node.ring, Session.current.currentLevel.ring);
		Assert.Contains(Session.current.currentLevel.info, ChapterDatabase.GetLayoutData(Session.current.save).chapters[node.ring].levels);
		Assert.Contains(MapGenerator.Locales.LocaleManager.Instance.locales[Session.current.save.locationID].name.ToUpper(), Texts("LevelMenu"));

		int first = group.selectedIndex;
		Keys.Hold("LeftArrow", 10);
		GameBoot.Frames(15);
		Assert.Equal(first, group.selectedIndex);

		Key("Return");
		Assert.True(Shown("LoadoutMenu"));
	}
	// Job 4: the loadout of the one player: the page shows the chosen parts and the fuel left;
	// Return readies the player, which takes the loadout's fuel consumption from the save, and all
	// players ready launches the level through the loading scene.
	[Fact]
	public void LoadoutReadyConsumesFuelAndLaunches()
	{
		ToLevelMenu();
		Key("Return");
		Assert.True(Shown("LoadoutMenu"));
		GameBoot.Frames(10);
		float fuel = Session.current.save.fuel;
		PlayerSlot slot = PlayersManager.mainSlot;
		Assert.Contains("Speargun", Texts("LoadoutMenu"));
		Assert.Contains(fuel.ToString("0") + " <color=#0000>$</color>", Texts("LoadoutMenu"));
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => GameBoot.Logged("Player 1 fuel consumption = "), 30), "not readied");
		slot.info.UpdateFuelConsumption();
		Assert.True(slot.info.reservedFuel > 0);
		Assert.Equal(fuel - slot.info.reservedFuel, Session.current.save.fuel, 3);
		Assert.True(GameBoot.RunUntil(() => GameBoot.Logged("Loading game"), 300), "the level was not launched");
	}
	// Job 5: a player with ability points enters the loadout on the ability tree. The selected
	// ability is owned at its first tier, so UPGRADE is offered; Return spends a point on it, U
	// undoes the upgrade and gives the point back.
	[Fact]
	public void AbilityTreeUpgradeAndUndo()
	{
		ToLevelMenu();
		PlayerSlot slot = PlayersManager.mainSlot;
		AbilityTree tree = Singleton<Core>.Instance.abilityDatabase.GetAbilityTrees()[0];
		string id = tree.rows[0][0].id;
		slot.info.UpgradeAbility(id);
		slot.info.abilityPoints = 2;
		Key("Return");
		Assert.True(Shown("Abilities"));
		GameBoot.Frames(10);
		AbilityPage page = View("Abilities").GetComponent<AbilityPage>();
		Assert.Equal(id, page.treeViews[0].selectedAbilityView.ability.id);
		Assert.True(page.infoView.upgradeButton.activeSelf);
		int tier = slot.info.GetAbility(id).tier;

		Key("Return");
		Assert.Equal(tier + 1, slot.info.GetAbility(id).tier);
		Assert.Equal(1, slot.info.abilityPoints);
		Assert.Contains("1", Texts("Abilities"));

		Key("U");
		Assert.Equal(tier, slot.info.GetAbility(id).tier);
		Assert.Equal(2, slot.info.abilityPoints);
	}
	// Job 6: C on the loadout opens the codex: it lists the codex entries and shows the first
	// one's content; Down selects the next entry and its content replaces the text.
	[Fact]
	public void CodexBrowsesEntries()
	{
		ToLevelMenu();
		Key("Return");
		Assert.True(Shown("Loadout"));
		Key("C");
		Assert.True(Shown("Codex"));
		GameBoot.Frames(20);
		var items = Singleton<Core>.Instance.codexDatabase.items;
		CodexPage page = View("Codex").GetComponent<CodexPage>();
		Text content = page.codexContent.content.GetComponent<Text>();
		string[] texts = Texts("Codex");
		Assert.Contains(items[0].name, texts);
		Assert.Contains(items[1].name, texts);
		Assert.Equal(items[0].content, content.text);

		Key("DownArrow", 30);
		Assert.Equal(items[1].content, content.text);
	}
	// Job 8: Settings > CONTROLS > BINDINGS lists the gameplay actions (Move Left first for the
	// keyboard player); on the Interact row Return waits for a key and K replaces E in the
	// keyboard's Gameplay map; holding K then interacts; leaving saves the bindings with the
	// settings and the next start applies them.
	[Fact]
	public void KeyBindingRebindsAnAction()
	{
		ToMainMenu();
		Key("DownArrow"); Key("DownArrow");
		Key("Return");
		for (int i = 0; i < 3; i++) Key("DownArrow");
		Key("Return");
		Assert.Contains("BINDINGS", Texts("Settings"));
		Key("DownArrow");
		Key("Return");
		Assert.True(Shown("Bindings"));
		Assert.Equal(new[] { "Move Left", "Move Right", "Move Up", "Move Down", "Fire Left" }, Texts("Bindings").Take(5));
		for (int i = 0; i < 9; i++) Key("DownArrow");
		var row = View("Bindings").GetComponentsInChildren<ListBindingItem>().First(r => r.uiButton.isSelected);
		Assert.Equal("Interact", row.textElement.text);
		Rewired.Player player = PlayersManager.mainSlot.input;
		var map = player.controllers.maps.GetMap(Rewired.ControllerType.Keyboard, 0, "Gameplay", "Default");
		Assert.Equal(new[] { KeyCode.E }, map.GetElementMapsWithAction(RewiredActions.Interact).Select(e => e.keyCode));

		Key("Return");
		Key("K");
		Assert.Equal(new[] { KeyCode.K }, map.GetElementMapsWithAction(RewiredActions.Interact).Select(e => e.keyCode));
		Keys.Hold("K", 3);
		GameBoot.Frames(1);
		Assert.True(player.GetButton(RewiredActions.Interact));

		GameBoot.Frames(5);
		Key("Escape");
		Assert.False(Shown("Bindings"));

		ToMainMenu(keepData: true);
		map = PlayersManager.mainSlot.input.controllers.maps.GetMap(Rewired.ControllerType.Keyboard, 0, "Gameplay", "Default");
		Assert.Equal(new[] { KeyCode.K }, map.GetElementMapsWithAction(RewiredActions.Interact).Select(e => e.keyCode));
	}
	// Job 9: in a level the HUD has one PlayerHUD per slot, the first for the joined player; Escape
	// pauses (game state, time scale, the pause list); QUIT opens the quit prompt and Back returns
	// to the pause menu; CONTINUE resumes. Items are confirmed with Space: the keyboard map also
	// binds Return to StartGame, which closes the pause menu (see the report).
	[Fact]
	public void PauseMenuAndQuitPromptInALevel()
	{
		PlayerLevel.Start();
		GameBoot.Frames(5);
		Assert.True(Shown("GameHUD"));
		Assert.Equal(4, GameHUD.Instance.huds.Count);
		Assert.Same(PlayersManager.mainSlot, GameHUD.Instance.huds[0].slot);
		Assert.True(GameHUD.Instance.huds[0].gameObject.activeSelf);

		Key("Escape");
		Assert.True(Shown("Pause"));
		Assert.Equal(Game.GameState.Paused, Game.Instance.gameState);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(new[] { "CONTINUE", "SETTINGS", "QUIT" }, Texts("Pause"));

		Key("DownArrow"); Key("DownArrow");
		Key("Space");
		Assert.True(Shown("QuitPrompt"));
		Assert.False(Shown("Pause"));
		Key("Escape");
		Assert.True(Shown("Pause"));
		Assert.False(Shown("QuitPrompt"));
		Assert.Equal(0f, Time.timeScale);

		Key("UpArrow"); Key("UpArrow");
		Key("Space");
		Assert.False(Shown("Pause"));
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(Game.GameState.Running, Game.Instance.gameState);
	}
	// Rule (PlayerPageManager.OnReadyButtonClick): readying without enough fuel for the loadout is
	// refused: the player stays unready, no fuel is taken and nothing is launched.
	[Fact]
	public void ReadyNeedsEnoughFuel()
	{
		ToLevelMenu();
		Key("Return");
		Assert.True(Shown("LoadoutMenu"));
		GameBoot.Frames(10);
		PlayerPageManager page = View("LoadoutMenu").GetComponentsInChildren<PlayerPageManager>().First(p => p.slot == PlayersManager.mainSlot);
		Session.current.save.fuel = 1;
		page.readyButton.Click();
		Assert.False(page.readyState);
		Assert.Equal(1f, Session.current.save.fuel);
		GameBoot.Frames(30);
		Assert.False(GameBoot.Logged("Loading game"));
		Assert.True(Shown("LoadoutMenu"));
	}

	// Rule (LoadGameMenu.OnUpdate): on the new-game row Left stops at the first difficulty, Right
	// past the last one moves to the friendly-fire toggle and Left from the toggle comes back to
	// the last difficulty.
	[Fact]
	public void DifficultyRowNavigation()
	{
		ToMainMenu();
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("LoadGame"), 120), "no save list");
		GameBoot.Frames(5);
		LoadGameMenu menu = View("LoadGame").GetComponent<LoadGameMenu>();
		UIButton friendlyFire = menu.GetComponentsInChildren<UIButton>().First(b => b.name == "FriendlyFire");
		int Selected() => menu.difficultyButtons.FindIndex(b => b.isSelected);
		Assert.Equal(1, Selected());
		Key("LeftArrow"); Key("LeftArrow");
		Assert.Equal(0, Selected());
		int last = menu.difficultyButtons.Count - 1;
		for (int i = 0; i < last; i++) Key("RightArrow");
		Assert.Equal(last, Selected());
		Key("RightArrow");
		Assert.Equal(-1, Selected());
		Assert.True(friendlyFire.isSelected);
		Key("LeftArrow");
		Assert.Equal(last, Selected());
		Assert.False(friendlyFire.isSelected);
	}

	// Mend (ResultScreen hands each PlayerResultView its slot): in a level the result view shows
	// the joined player; its ready toggle (Return) makes the screen go on once every active
	// player is ready.
	[Fact]
	public void ResultViewGetsItsSlotAndReadyGoesOn()
	{
		PlayerLevel.Start();
		ResultScreen screen = GameUI.Instance.GetViewByType<ResultScreen>();
		PlayerResultView view = screen.GetComponentInChildren<PlayerResultView>(true);
		Assert.Same(PlayersManager.GetSlot(0), view.slot);
		GameUI.Instance.Show(screen.name);
		GameBoot.Frames(3);
		Assert.True(Shown(screen.name));
		Assert.Equal(PlayersManager.GetSlot(0).name, view.nameText.text);
		Key("Return");
		Assert.True(view.ready);
		Assert.False(Shown(screen.name));
		Assert.True(Shown(screen.nextView));
	}
	// Job 9 (credits): Settings > CREDITS shows the credits, which scroll up and, once past the
	// top, fade back to the settings menu they were opened from.
	[Fact]
	public void CreditsScrollAndReturnToSettings()
	{
		ToMainMenu();
		Key("DownArrow"); Key("DownArrow");
		Key("Return");
		for (int i = 0; i < 4; i++) Key("DownArrow");
		Key("Return");
		Assert.True(Shown("Credits"));
		RectTransform content = View("Credits").GetComponent<Credits>().content;
		float y = content.anchoredPosition.y;
		GameBoot.Frames(2);
		Assert.True(content.anchoredPosition.y > y);
		Assert.True(GameBoot.RunUntil(() => !Shown("Credits") && Shown("Settings"), 1200), "the credits did not end");
		Assert.Null(Credits.continueToMenu);
	}
	// Job 9 (minimap): M switches the minimap to the large map (perspective camera rendering into
	// the full-screen target, large view up, small view down) and back; pausing forces it small.
	[Fact]
	public void MinimapTogglesLargeAndPauseForcesSmall()
	{
		PlayerLevel.Start();
		MiniMap map = MiniMap.instance;
		GameBoot.Frames(2);
		Assert.Equal(MiniMap.MinimapMode.Small, map.mode);
		Assert.True(map.mapCamera.orthographic);

		Key("M", 2);
		Assert.Equal(MiniMap.MinimapMode.Large, map.mode);
		Assert.False(map.mapCamera.orthographic);
		Assert.Same(map.fullscreenMapTarget, map.mapCamera.targetTexture);
		Assert.True(map.largeMinimap.activeSelf);
		Assert.False(map.smallMinimap.activeSelf);

		Key("Escape", 2);
		Assert.True(Shown("Pause"));
		Assert.Equal(MiniMap.MinimapMode.Small, map.mode);
		Assert.True(map.mapCamera.orthographic);
		Assert.Null(map.mapCamera.targetTexture);
	}
	// Job 9 (disconnect): the second player's gamepad is pulled in a level: the game pauses and the
	// disconnect popup names that player; holding Back for about a second drops the player and
	// opens the pause menu for the keyboard player (the dropped player's mech self-destructs).
	[Fact]
	public void DisconnectPopupDropsThePlayerOnHoldingBack()
	{
		PlayerLevel.Start(pads: 1);
		PlayerSlot second = PlayersManager.GetSlot(1);
		Assert.True(second.isActive);
		GameBoot.Frames(2);
		Joysticks.Detach(PlayerLevel.pad);
		GameBoot.Frames(2);
		Assert.True(Shown("Disconnect"));
		Assert.Contains(second.name, Texts("Disconnect"));
		Assert.Equal(Game.GameState.Paused, Game.Instance.gameState);

		Keys.Hold("Escape", 90);
		Assert.True(GameBoot.RunUntil(() => !Shown("Disconnect"), 120), "the popup stayed");
		GameBoot.Frames(2);
		Assert.True(Shown("Pause"));
		Assert.Same(PlayersManager.mainSlot, GameUI.Instance.GetViewByType<PauseMenu>().slot);
		Assert.True(second.ignoreDisconnect);
	}
	// Rule (TitleScreen join, mended slip): when the joining user's profile cannot save, the join
	// shows the save warning instead of the main menu; its Continue (Return) goes on to the main
	// menu.
	[Fact]
	public void JoinWithoutSavingShowsTheSaveWarning()
	{
		GameBoot.Boot();
		Assert.True(GameBoot.RunUntil(() => GameBoot.Logged("TitleScreen::FadeOut completed")), "no title screen");
		PlayersManager.GetSlot(0).profile.canSave = false;
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("SaveWarning"), 120), "no save warning");
		Assert.False(Shown("MainMenu"));
		GameBoot.Frames(5);
		Key("Return");
		Assert.True(Shown("MainMenu"));
		Assert.False(Shown("SaveWarning"));
	}
}
