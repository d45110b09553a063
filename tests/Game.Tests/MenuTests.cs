using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static GameBoot;

// Menus driven by keys from the start: title and join, saves, level menu, loadout,
// abilities, codex, settings, bindings, pause and the rest.
public class MenuTests
{
	static bool Shown(string name) => View(name) != null;

	static string[] Texts(string view) =>
		View(view).GetComponentsInChildren<Text>().Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)).Select(t => t.text).ToArray();

	/// <summary>Boot, the title screen, Return joins the keyboard player: the main menu is up.</summary>
	static void ToMainMenu(bool keepData = false)
	{
		GameBoot.Boot(keepData);
		Assert.True(GameBoot.RunUntil(() => GameBoot.Logged("TitleScreen::FadeOut completed")), "no title screen");
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("MainMenu"), 120), "no main menu");
	}

	// Splash, the menu scene and the title; a key joins player one and the main menu shows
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
	// CAMPAIGN opens the save list with the new-game row and the difficulties; the first new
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

	// Settings > DISPLAY, down to LOCK MOUSE TO WINDOW, right turns it ON; Escape goes back
	// to the category list, a second one leaves the settings (mended: the player slot's MAIN MENU
	// button took the first Escape too), which saves them, and the next start reads them back.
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
		Assert.True(Shown("Settings"));
		Assert.Contains("DISPLAY", Texts("Settings"));
		Key("Escape");
		Assert.True(Shown("MainMenu"));
		Assert.NotEmpty(Directory.GetFiles(GameBoot.DataPath, "settings.bdm", SearchOption.AllDirectories));

		ToMainMenu(keepData: true);
		Assert.Equal(1, Settings.current.mouseLock);
	}
	static string[] SaveFiles() =>
		Directory.GetFiles(GameBoot.DataPath, "*", SearchOption.AllDirectories).Where(f => f.Contains("Saves")).ToArray();

	// Saves: once the tutorial is played a new game is written at once and goes through the story
	// screen, which types its line within a few seconds (mended: no speed in menu.json, one
	// character a second); the next start lists it below the new-game row; Delete and Yes remove
	// it from storage and from the list.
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
		Text story = View("StoryScreen").GetComponent<StoryScreen>().printer.text;
		Assert.True(GameBoot.RunUntil(() => story.text == StoryScreen.storyText, 150), "the story line was not typed within 2.5 s: " + story.text);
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
		Assert.True(GameBoot.RunUntil(() => Shown("LevelMenu") && !LevelMenu.isTransitioning && !MetamapHolo.isGenerating && Session.current.currentLevel != null, 600), "no world map");
		GameBoot.Frames(10);
		return View("LevelMenu").GetComponent<LevelMenu>();
	}

	// The world map of a new save: the start level is selected, the current level is rolled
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
	// Load: a saved game is listed on the next start below the new-game row; Return on it
	// loads it from storage and opens its world map, with the saved city, fuel and map.
	[Fact]
	public void SavedGameLoadsIntoItsWorldMap()
	{
		ToLevelMenu();
		SaveData saved = Session.current.save;
		Assert.Single(SaveFiles());

		ToMainMenu(keepData: true);
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("LoadGame"), 120), "no save list");
		Key("DownArrow");
		Key("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("LevelMenu") && !MetamapHolo.isGenerating && Session.current.currentLevel != null, 600), "no world map");
		Assert.True(GameBoot.Logged("Loading save: " + saved.file));
		Assert.NotSame(saved, Session.current.save);
		Assert.Equal(saved.file, Session.current.save.file);
		Assert.Equal(saved.fuel, Session.current.save.fuel);
		Assert.Equal(saved.locations[0].seed, Session.current.save.locations[0].seed);
		Assert.Equal(saved.selectedLevel, View("LevelMenu").GetComponent<LevelMenu>().holoMap.group.selectedIndex);

		// Back (Backspace) on the world map is the main slot's MAIN MENU button: it saves and leaves.
		DateTime written = System.IO.File.GetLastWriteTimeUtc(SaveFiles()[0]);
		System.Threading.Thread.Sleep(20);
		Key("Backspace");
		Assert.True(Shown("MainMenu"));
		Assert.True(GameBoot.RunUntil(() => System.IO.File.GetLastWriteTimeUtc(SaveFiles()[0]) > written, 60), "not saved");
	}

	/// <summary>Back to the world map as the game goes there after a level (Menu.Load), once it is
	/// generated and the enemy turn is over.</summary>
	static LevelMenu ReturnToLevelMenu()
	{
		LevelMenu old = Object.FindObjectOfType<LevelMenu>();
		Menu.Load("menu", "LevelMenu");
		Assert.True(GameBoot.RunUntil(() => Object.FindObjectOfType<LevelMenu>() is LevelMenu m && m != old && m.holoMap.levels.Count > 0
			&& !MetamapHolo.isGenerating && !LevelMenu.isTransitioning && !Session.current.save.locationData.enemyTurn, 600), "no world map");
		return View("LevelMenu").GetComponent<LevelMenu>();
	}

	/// <summary>A joined player and a new Normal save whose first city has the given map seed, on the world map.</summary>
	static LevelMenu NewSaveOnLevelMenu(int seed)
	{
		ToMainMenu();
		Settings.current.metamapIntro = Settings.current.loadoutIntro = Settings.current.abilityIntro = true;
		Session.current.save = SavesManager.CreateNewSave(1, false);
		Session.current.save.locations[0].seed = seed;
		return ReturnToLevelMenu();
	}

	// After a level: the start level is entered, completed, and the game returns to the world map.
	// On the enemy turn a death squad spawns, as the completed-level count reaches its spawn delay;
	// the completed level and the levels linked to it are open, the rest locked, and the city can no
	// longer be switched. Return does not enter the completed level again; an arrow moves the
	// selection to a linked level, which becomes the current level and lists its side missions.
	[Fact]
	public void EnemyTurnAndSelectionAfterALevel()
	{
		LevelMenu menu = NewSaveOnLevelMenu(12345);
		SaveData save = Session.current.save;
		int start = save.selectedLevel;
		foreach (NodeItem link in menu.holoMap.group.nodes[start].links)
		{
			link.node.levelData.objectives.Clear();
			link.node.levelData.objectives.Add(new LevelObjective { type = LevelObjectiveType.Fuel });
			link.node.levelData.objectives.Add(new LevelObjective { type = LevelObjectiveType.Depot, item = "Visor" });
		}
		MetamapDifficultyData.DeathsquadData spawn = ChapterDatabase.GetMetamapDifficultyData(save).deathsquads[0];
		Key("Return");
		Assert.True(Shown("LoadoutMenu"));
		save.locationData.levelsCompleted = spawn.spawnDelay - 1;
		save.CompleteLevel();

		menu = ReturnToLevelMenu();
		NodeGroup group = menu.holoMap.group;
		Assert.Equal(spawn.spawnAmount, save.locationData.deathsquads.Count);
		var open = group.nodes[start].links.Select(n => n.node.levelIndex).Append(start).OrderBy(i => i);
		Assert.Equal(open, group.nodes.Where(n => !n.locked).Select(n => n.node.levelIndex).OrderBy(i => i));
		Assert.False(menu.nextCityButton.gameObject.activeSelf);
		Key("Return");
		Assert.True(Shown("LevelMenu"));
		Assert.False(menu.loadoutButton.gameObject.activeSelf);

		Key("LeftArrow", 30);
		Assert.Contains(group.selectedNode, group.nodes[start].links);
		Assert.Equal(LevelType.Normal, group.selectedNode.node.levelType);
		Assert.Equal(group.selectedIndex, Session.current.currentLevel.levelIndex);
		float fuel = ChapterDatabase.GetLevelDifficultyInfo(LevelType.Normal).fuelStationFuelAmount * ChapterDatabase.Instance.playerAmountDifficultyModifiers[0];
		PartInfo visor = PartDatabase.GetItem("Visor") as PartInfo;
		Assert.Equal(new[] { "Depot", "Side Mission", "Hack Fuel Station", ((int)fuel).ToString(), "Steal " + visor.type + ": " + visor.displayName, visor.fuelConsumption.ToString() },
			Texts("LevelMenu").Where(t => t != "" && t != "OUTSKIRTS" && t != "LOADOUT" && !t.Contains("$")));
		Assert.True(menu.loadoutButton.gameObject.activeSelf);
	}

	// Switching city: on a new save the next-city key (E) takes the world map to the next
	// city: its name shows, its map is generated and its start level becomes the current level;
	// the previous-city key (Q) brings back the first city. The last city, the final one, is left
	// out of the cycle.
	[Fact]
	public void CitySwitchOnANewSave()
	{
		LevelMenu menu = NewSaveOnLevelMenu(12345);
		var locales = MapGenerator.Locales.LocaleManager.Instance.locales;
		Assert.True(locales.Count > 2, "no second city before the final one");
		Assert.True(menu.nextCityButton.gameObject.activeSelf);

		Key("E");
		Assert.True(GameBoot.RunUntil(() => !MetamapHolo.isGenerating && !LevelMenu.isTransitioning, 600), "no map of the next city");
		Assert.Equal(1, Session.current.save.locationID);
		Assert.Contains(locales[1].name.ToUpper(), Texts("LevelMenu"));
		Assert.Equal(1, menu.holoMap.generatedLocationID);
		Assert.Equal(1, Session.current.currentLevel.locationID);
		Assert.True(menu.holoMap.selectedLevelNode.isStart);

		Key("Q");
		Assert.True(GameBoot.RunUntil(() => !MetamapHolo.isGenerating && !LevelMenu.isTransitioning, 600), "no map of the first city");
		Assert.Equal(0, Session.current.save.locationID);
		Assert.Equal(0, Session.current.currentLevel.locationID);
		Assert.Contains(locales[0].name.ToUpper(), Texts("LevelMenu"));
	}

	// Rule (enemy turn, Deathsquad.MoveToNextLevel): a squad moves one level toward the selected
	// level only every (move interval + 1) turns; a squad that steps onto the completed level locks
	// every other level, and the loadout opens on that level as a death-squad level.
	[Fact]
	public void DeathSquadReachingTheCompletedLevelLocksTheMap()
	{
		LevelMenu menu = NewSaveOnLevelMenu(12345);
		SaveData save = Session.current.save;
		int start = save.selectedLevel;
		int interval = ChapterDatabase.GetMetamapDifficultyData(save).deathsquadMoveInterval;
		int[] links = menu.holoMap.group.nodes[start].links.Where(n => n.node.levelType == LevelType.Normal).Select(n => n.node.levelIndex).ToArray();
		save.locationData.deathsquads.Add(new SaveDeathsquad { levelIndex = links[0], step = interval });
		save.locationData.deathsquads.Add(new SaveDeathsquad { levelIndex = links[1], step = 0 });
		Key("Return");
		save.CompleteLevel();

		menu = ReturnToLevelMenu();
		Assert.Equal(start, save.locationData.deathsquads[0].levelIndex);
		Assert.Equal(links[1], save.locationData.deathsquads[1].levelIndex);
		Assert.Equal(1, save.locationData.deathsquads[1].step);
		Assert.True(menu.deathsquadLevel);
		Assert.Equal(new[] { start }, menu.holoMap.group.nodes.Where(n => !n.locked).Select(n => n.node.levelIndex));
		Key("UpArrow", 30);
		Key("LeftArrow", 30);
		Assert.Equal(start, menu.holoMap.group.selectedIndex);
		Assert.Equal(0, Session.current.currentLevel.deathsquadIndex);
		Key("Return");
		Assert.True(Shown("LoadoutMenu"));
	}

	// The loadout of the one player: the page shows the chosen parts and the fuel left;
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
	// Part and weapon choices: on the loadout the right-arrow key steps the left arm to the
	// next unlocked weapon: the slot's part and the item title follow; E goes on
	// to the right arm, whose list starts at its current weapon.
	[Fact]
	public void LoadoutItemKeysChangeTheSlotsParts()
	{
		ToLevelMenu();
		Key("Return");
		Assert.True(Shown("Loadout"));
		GameBoot.Frames(10);
		PlayerInfo info = PlayersManager.mainSlot.info;
		LoadoutPage page = View("Loadout").GetComponent<LoadoutPage>();
		ItemInfo[] weapons = PartDatabase.GetArray(Part.Type.Arm);
		int at = Array.FindIndex(weapons, w => w.index == info.parts[0]);
		ItemInfo next = weapons[(at + 1) % weapons.Length];

		Key("RightArrow", 30);
		Assert.Equal(next.index, info.parts[0]);
		Assert.Equal(next.displayName, page.itemScroll.titleText.text);

		Key("E", 30);
		Assert.Equal((int)Part.Position.RightArm, info.selectedCategory);
		Assert.Equal(weapons.First(w => w.index == info.parts[1]).displayName, page.itemScroll.titleText.text);
	}

	// A player with ability points enters the loadout on the ability tree. The selected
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
	// Bind: B on an owned active ability opens the bind popup, which names the ability on
	// each button; the ability key 1 binds the selected ability to the first button and the ability
	// that held it takes the selected one's old button (a swap); U undoes the swap.
	[Fact]
	public void AbilityTreeBindSwapsButtonsAndUndo()
	{
		ToLevelMenu();
		PlayerInfo info = PlayersManager.mainSlot.info;
		AbilityTree tree = Singleton<Core>.Instance.abilityDatabase.GetAbilityTrees()[0];
		AbilityInfo first = tree.rows[0][0], other = tree.rows[1].First(a => a.isActive);
		info.UpgradeAbility(first.id);
		info.UpgradeAbility(other.id);
		info.SetAbilityButton(other.id, Ability.Button.One);
		info.abilityPoints = 1;
		Key("Return");
		Assert.True(Shown("Abilities"));
		GameBoot.Frames(10);
		AbilityPage page = View("Abilities").GetComponent<AbilityPage>();
		Assert.Equal(first.id, page.treeViews[0].selectedAbilityView.ability.id);

		Key("B");
		Assert.True(page.infoView.bindPopup.activeSelf);
		Assert.Equal(new[] { other.displayName, "[EMPTY]", "[EMPTY]" }, page.bindButtons.Select(b => b.textElement.text));
		Key("Alpha1");
		Assert.False(page.infoView.bindPopup.activeSelf);
		Assert.Equal(Ability.Button.One, info.GetAbility(first.id).button);
		Assert.Equal(Ability.Button.None, info.GetAbility(other.id).button);

		Key("U");
		Assert.Equal(Ability.Button.None, info.GetAbility(first.id).button);
		Assert.Equal(Ability.Button.One, info.GetAbility(other.id).button);
	}

	// Keys: with three points the arrows move over the tree's open abilities (Down stays on
	// Dash while row 1 is locked), Return buys the selected one, B and the ability key 2 bind it to
	// the second button and close the popup, E goes to the next tree; Backspace back to the main
	// menu saves, and the save loaded at the next start holds them (mended: the tree's selection
	// range was shorter than its spacing, so no arrow found an ability, and locked ones were not
	// skipped).
	[Fact]
	public void AbilityTreeArrowsChooseWhatIsBoughtAndBoundAndTheSaveKeepsIt()
	{
		ToLevelMenu();
		AbilityTree[] trees = Singleton<Core>.Instance.abilityDatabase.GetAbilityTrees();
		AbilityInfo dash = trees[0].rows[0][0], bolt = trees[0].rows[0][1], other = trees[1].rows[0][0];
		PlayersManager.mainSlot.info.abilityPoints = 3;
		Key("Return");
		Assert.True(Shown("Abilities"));
		GameBoot.Frames(10);
		AbilityPage page = View("Abilities").GetComponent<AbilityPage>();

		Key("DownArrow");
		Assert.Equal(dash.displayName + " I", page.infoView.titleText.text);
		Key("Return");
		Key("RightArrow");
		Assert.Equal(bolt.displayName + " I", page.infoView.titleText.text);
		Key("Return");
		Key("LeftArrow");
		Key("B");
		Assert.True(page.infoView.bindPopup.activeSelf);
		Key("Alpha2");
		Assert.False(page.infoView.bindPopup.activeSelf);
		Key("E", 30);
		Key("Return");
		Assert.Equal(0, PlayersManager.mainSlot.info.abilityPoints);
		Key("Backspace");
		Key("Backspace");
		Assert.True(GameBoot.RunUntil(() => Shown("LevelMenu") && !LevelMenu.isTransitioning, 300), "no world map");
		GameBoot.Frames(10);
		Key("Backspace");
		Assert.True(Shown("MainMenu"));

		ToMainMenu(keepData: true);
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("LoadGame"), 120), "no save list");
		Key("DownArrow");
		Key("Return");
		Assert.True(GameBoot.RunUntil(() => Shown("LevelMenu") && Session.current.currentLevel != null, 600), "no world map");
		PlayerInfo info = PlayersManager.mainSlot.info;
		Assert.Equal(Ability.Button.Two, info.GetAbility(dash.id).button);
		Assert.NotNull(info.GetAbility(bolt.id));
		Assert.NotNull(info.GetAbility(other.id));
		Assert.Equal(0, info.abilityPoints);
	}

	// Rule (AbilityPage.UpgradeAbility, mended slip): a newly bought active ability takes the first
	// free button, Three included; with all three taken it takes the button of the first bound
	// ability, which is unbound; one undo reverts both the purchase and the unbinding.
	[Fact]
	public void NewActiveAbilityTakesAFreeButtonElseTheFirstBound()
	{
		ToLevelMenu();
		PlayerInfo info = PlayersManager.mainSlot.info;
		AbilityTree tree = Singleton<Core>.Instance.abilityDatabase.GetAbilityTrees()[0];
		AbilityInfo[] actives = tree.rows.SelectMany(r => r).Where(a => a.isActive).ToArray();
		info.UpgradeAbility(actives[0].id);
		info.SetAbilityButton(actives[0].id, Ability.Button.One);
		info.UpgradeAbility(actives[1].id);
		info.SetAbilityButton(actives[1].id, Ability.Button.Two);
		info.abilityPoints = 2;
		Key("Return");
		Assert.True(Shown("Abilities"));
		GameBoot.Frames(10);
		NodeGroup group = View("Abilities").GetComponent<AbilityPage>().treeViews[0].group;
		void Buy(AbilityInfo ability)
		{
			group.Select(group.nodes.FindIndex(n => n.GetComponent<AbilityItemView>().ability == ability));
			Key("Return");
		}

		Buy(actives[2]);
		Assert.Equal(Ability.Button.Three, info.GetAbility(actives[2].id).button);
		Buy(actives[3]);
		Assert.Equal(Ability.Button.One, info.GetAbility(actives[3].id).button);
		Assert.Equal(Ability.Button.None, info.GetAbility(actives[0].id).button);

		Key("U");
		Assert.Null(info.GetAbility(actives[3].id));
		Assert.Equal(Ability.Button.One, info.GetAbility(actives[0].id).button);
		Assert.Equal(1, info.abilityPoints);
	}

	// C on the loadout opens the codex: it lists the codex entries and shows the first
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
	// Settings > CONTROLS > BINDINGS lists the gameplay actions, Move Left first for the
	// keyboard player; Return on it waits for a key and K replaces A, the first of Move Left's two
	// keys (LeftArrow the second), in the keyboard's Gameplay map; holding K then moves left;
	// leaving saves the bindings with the settings and the next start applies them to the same
	// entries, so K moves left again (mended: every saved key of an action went onto its first
	// entry).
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
		Rewired.Player player = PlayersManager.mainSlot.input;
		KeyCode[] MoveLeft() => player.controllers.maps.GetMap(Rewired.ControllerType.Keyboard, 0, "Gameplay", "Default")
			.GetElementMapsWithAction(RewiredActions.MoveX).Where(e => e.axisContribution == Rewired.Pole.Negative).Select(e => e.keyCode).ToArray();
		Assert.Equal(new[] { KeyCode.A, KeyCode.LeftArrow }, MoveLeft());

		Key("Return");
		Key("K");
		Assert.Equal(new[] { KeyCode.K, KeyCode.LeftArrow }, MoveLeft());
		Keys.Hold("K", 3);
		GameBoot.Frames(1);
		Assert.True(player.GetAxis(RewiredActions.MoveX) < 0);

		GameBoot.Frames(5);
		Key("Escape");
		Assert.False(Shown("Bindings"));

		ToMainMenu(keepData: true);
		player = PlayersManager.mainSlot.input;
		Assert.Equal(new[] { KeyCode.K, KeyCode.LeftArrow }, MoveLeft());
		Keys.Hold("K", 3);
		GameBoot.Frames(1);
		Assert.True(player.GetAxis(RewiredActions.MoveX) < 0);
	}
	// In a level the HUD has one PlayerHUD per slot, the first for the joined player; Escape
	// pauses (game state, time scale, the pause list); QUIT opens the quit prompt and Back returns
	// to the pause menu; CONTINUE resumes. Items are confirmed with Space: the keyboard map also
	// binds Return to StartGame, which closes the pause menu.
	[Fact]
	public void PauseMenuAndQuitPromptInALevel()
	{
		PlayerLevel.Start();
		GameBoot.Frames(5);
		Assert.True(Shown("GameHUD"));
		Assert.Equal(4, GameHUD.Instance.huds.Count);
		Assert.Same(PlayersManager.mainSlot, GameHUD.Instance.huds[0].slot);
		Assert.True(GameHUD.Instance.huds[0].gameObject.activeSelf);
		AudioClip clip = new AudioClip { length = 60f };
		AudioSource sound = AudioCore.Play(clip);

		Key("Escape");
		Assert.True(Shown("Pause"));
		Assert.False(sound.isPlaying);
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
		Assert.True(sound.isPlaying && sound.clip == clip, "the sound paused with the game did not resume");
	}
	// HUD values: the player's HUD shows the player's level and one ability item per bound
	// ability, and its energy gauge follows the player's energy.
	[Fact]
	public void PlayerHUDShowsLevelAbilitiesAndEnergy()
	{
		PlayerController player = PlayerLevel.Start(slot =>
		{
			slot.info.abilities.Add(new Ability("Dash") { button = Ability.Button.One });
			slot.info.abilities.Add(new Ability("Taunt") { button = Ability.Button.Two });
		});
		GameBoot.Frames(2);
		PlayerHUD hud = GameHUD.Instance.huds[0];
		Assert.Equal(player.info.level.ToString(), hud.playerLevelText.text);
		Assert.Equal(new[] { "Dash", "Taunt" }, hud.GetComponentsInChildren<AbilityItemHUD>().Select(a => a.ability.info.id).OrderBy(id => id));

		player.activeAbilities.energy = player.activeAbilities.maxEnergy / 4;
		GameBoot.Frames(1);
		Assert.InRange(hud.energyFillImage.fillAmount, 0.2f, 0.3f);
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
	// Credits: Settings > CREDITS shows the credits; Escape goes back to the settings
	// (mended: the player slot's MAIN MENU button took it too); opened again, they scroll up and,
	// once past the top, fade back to the settings menu they were opened from.
	[Fact]
	public void CreditsScrollAndReturnToSettings()
	{
		ToMainMenu();
		Key("DownArrow"); Key("DownArrow");
		Key("Return");
		for (int i = 0; i < 4; i++) Key("DownArrow");
		Key("Return");
		Assert.True(Shown("Credits"));
		Key("Escape");
		Assert.True(GameBoot.RunUntil(() => !Shown("Credits") && Shown("Settings"), 120), "Escape did not go back to the settings");
		Assert.False(Shown("MainMenu"));
		Key("Return");
		Assert.True(Shown("Credits"));
		RectTransform content = View("Credits").GetComponent<Credits>().content;
		float y = content.anchoredPosition.y;
		GameBoot.Frames(2);
		Assert.True(content.anchoredPosition.y > y);
		Assert.True(GameBoot.RunUntil(() => !Shown("Credits") && Shown("Settings"), 1200), "the credits did not end");
		Assert.Null(Credits.continueToMenu);
	}
	// Minimap: the small map's camera is over the player; M
	// switches the minimap to the large map (perspective camera rendering into
	// the full-screen target, large view up, small view down) and back; pausing forces it small.
	[Fact]
	public void MinimapTogglesLargeAndPauseForcesSmall()
	{
		PlayerController player = PlayerLevel.Start();
		MiniMap map = MiniMap.instance;
		GameBoot.Frames(2);
		Assert.Equal(MiniMap.MinimapMode.Small, map.mode);
		Assert.True(map.mapCamera.orthographic);
		Vector3 over = map.mapCamera.transform.position - Vector3.up * map.smallModeZoom + Vector3.forward * map.smallModeOffset;
		Assert.True(Vector3.Distance(player.transform.position, over) < 0.5f, "the small map is not over the player");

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
	// Minimap values: generating a city builds the minimap's road mesh, centred on the
	// mean of the active cells and spanning their extent.
	[Fact]
	public void MinimapRoadMeshFollowsTheCity()
	{
		CityLevel.Boot(LevelType.Normal);
		Assert.True(CityLevel.Generate(), CityLevel.Tail());
		MiniMap map = MiniMap.instance;
		var cells = CityLevel.generator.activeCells;
		Vector3 centre = cells.Aggregate(Vector3.zero, (a, c) => a + c.centerPont) / cells.Count;
		Assert.True(Vector3.Distance(centre, map.transform.position) < 0.01f);
		Bounds mesh = map.GetComponent<MeshFilter>().sharedMesh.bounds;
		Vector3 middle = map.transform.TransformPoint(mesh.center);
		Assert.InRange(middle.x, cells.Min(c => c.centerPont.x), cells.Max(c => c.centerPont.x));
		Assert.InRange(middle.z, cells.Min(c => c.centerPont.z), cells.Max(c => c.centerPont.z));
		Assert.True(mesh.size.x > 0 && mesh.size.z > 0, "no road mesh");
	}

	// Disconnect: the second player's gamepad is pulled in a level: the game pauses and the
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

		// A key binding saved now is applied to every active slot, the one without a controller too.
		Assert.True(second.isActive);
		KeyBindingMenu.bindingChanged = true;
		Settings.current.Save();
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
