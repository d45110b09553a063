using System.IO;
using System.Linq;
using PlatformSupport;
using Rewired;
using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Boot, settings, saves, profile, stats and achievements, controllers, audio - each through the booted game.
public class PlatformJobTests
{
	/// <summary>
	/// Title input is only taken once the fade-out is logged, so every test that sends keys or pad
	/// buttons starts from here.
	/// </summary>
	static void ToTitleScreen()
	{
		GameBoot.Boot();
		Assert.True(GameBoot.RunUntil(() => GameBoot.Logged("TitleScreen::FadeOut completed")), "title screen never took input");
	}

	[Fact]
	public void BootInitializesCoreAppliesSettingsAndOpensTheTitleScreen()
	{
		ToTitleScreen();

		Assert.True(GameBoot.Logged("TitleScreen::WaitForState completed"));
		// Core caps at 60 first; the settings (fpsLimit 0 = uncapped) are applied after it.
		Assert.Equal(-1, Application.targetFrameRate);
		Assert.True(MusicPlayer.Instance.enabled);
		Assert.True(CCursor.instance.isVisible);
	}

	[Fact]
	public void ChangedSettingsAreSavedAndAppliedAtTheNextStart()
	{
		GameBoot.Boot();
		Settings settings = Settings.current;
		settings.soundVolume = 0.25f;
		settings.fpsLimit = 30;
		settings.enableCopyrightedMusic = false;
		settings.Save();
		// Polled until a file has content, because a second boot started earlier could read an
		// empty or missing file.
		Assert.True(GameBoot.RunUntil(() => GameBoot.Files("settings.bdm").Any(f => new FileInfo(f).Length > 0), 10));

		// keepData reuses the data folder, so every assert below checks values loaded from disk:
		// fpsLimit 30 becomes the target frame rate.
		GameBoot.Boot(keepData: true);

		Assert.Equal(0.25f, Settings.current.soundVolume);
		Assert.Equal(30, Application.targetFrameRate);
		Assert.False(MusicPlayer.Instance.enableCopyrightedMusic);
		Core core = Core.Instance;
		// The mixer takes dB, so volume 0.25 must land strictly between silence (-80) and full
		// (0), not at either end.
		Assert.True(core.masterMixer.GetFloat("soundVol", out float db));
		Assert.True(db > -80f && db < 0f, "soundVol " + db + " dB");
	}

	[Fact]
	public void SaveIsCreatedListedLoadedAndDeleted()
	{
		GameBoot.Boot();
		GameBoot.WaitForSaveList();
		SaveData created = SavesManager.CreateNewSave(2, false);
		SavesManager.SaveGame(created);
		// Exactly one file is expected; the listing before it was awaited so it holds no earlier
		// saves.
		Assert.True(GameBoot.RunUntil(() => GameBoot.Files("*.save").Length == 1, 10));
		Assert.Equal("Saves", Path.GetFileName(Path.GetDirectoryName(GameBoot.Files("*.save")[0])));

		GameBoot.Boot(keepData: true);
		GameBoot.WaitForSaveList();
		// Assert.Single also fails if the restart listed the save twice or not at all.
		SaveInfo info = Assert.Single(SavesManager.saveInfos);
		Assert.Equal(created.file, info.file);
		Assert.Equal(2, info.difficulty);

		SaveData loaded = null;
		// Loading completes through the callback, which sets both the session's save and the local
		// that the next line polls.
		SavesManager.LoadGame(info.file, save => Session.current.save = loaded = save);
		Assert.True(GameBoot.RunUntil(() => loaded != null, 10));
		Assert.Equal(2, Session.current.difficultyLevel);
		Assert.False(loaded.friendlyFireEnabled);
		Assert.Equal(created.fuel, loaded.fuel);
		// Seeds are compared in order, so the generated locations must come back in the same
		// order.
		Assert.Equal(created.locations.Select(l => l.seed), loaded.locations.Select(l => l.seed));
		Assert.True(GameBoot.Logged("Save '" + info.file + "' Loaded"));

		SavesManager.DeleteSave(info.file);
		Assert.True(GameBoot.RunUntil(() => GameBoot.Files("*.save").Length == 0, 10));
		Assert.Empty(SavesManager.saveInfos);
	}

	[Fact]
	public void ProfileUnlocksAndProgressAreStoredAndReadBack()
	{
		GameBoot.Boot();
		// UpdateProgress needs a current save; the 0.5 is stored under its difficulty, read back
		// at index 1 below.
		Session.current.save = SavesManager.CreateNewSave(1);
		Assert.False(PartDatabase.GetItem("Railgun").isUnlocked);   // locked in the data
		ItemInfo.UnlockItem("Railgun", UnlockDuration.Forever);
		SavesManager.UpdateProgress(0.5f);
		Assert.True(GameBoot.RunUntil(() => GameBoot.Files("profile.bdm").Length == 1, 10));

		GameBoot.Boot(keepData: true);

		Assert.Contains("Railgun", SavesManager.userData.unlocks);
		Assert.True(PartDatabase.GetItem("Railgun").isUnlocked);   // for every save of the profile
		Assert.Equal(0.5f, SavesManager.userData.progress[1]);
	}

	[Fact]
	public void GameEventsUpdateSteamStatsAndUnlockTheirAchievements()
	{
		GameBoot.Boot();
		// Stats and achievements are only sent once the manager is initialized, which can take up
		// to 120 here.
		Assert.True(GameBoot.RunUntil(() => AchievementManager.initialized, 120));
		PlayerSlot slot = PlayersManager.GetSlot(0);

		// Expected effects, traced in the asserts: the kill adds 2 to EnemyKills and RailgunKills,
		// the Core victory counts one city, and the level-up sets MaxLevel to 9.
		CoreUtil.Events.SendKill(slot, 0, "Shooter", DamageSource.SelfWeapon, "Railgun", 2, 3);
		CoreUtil.Events.SendLevelEnd("save", LevelType.Core, 0, 1, 4, EventsLevelResult.Victory);
		CoreUtil.Events.SendAbilityTreeFull(slot, "Scout");
		CoreUtil.Events.SendLevelUp(slot, 9);

		Assert.Equal(2, Stat("EnemyKills"));
		Assert.Equal(2, Stat("RailgunKills"));
		Assert.Equal(1, Stat("CitiesCompleted"));
		Assert.Equal(9, Stat("MaxLevel"));
		foreach (string id in new[] { "Gunkata", "Defender_of_Man", "Glory_for_Chaos", "Dangerzone" })
			Assert.True(Achieved(id), id);
		// One achievement stays locked, so the events must not unlock everything.
		Assert.False(Achieved("Saviour_of_Humanity"));
		Assert.True(GameBoot.RunUntil(() => GameBoot.Logged("[Steam stand-in] StoreStats"), 60));
	}

	/// <summary>
	/// The flag GetStat returns is not checked; the out value is returned as is.
	/// </summary>
	static int Stat(string name) { SteamUserStats.GetStat(name, out int value); return value; }

	/// <summary>
	/// The game's achievement id is mapped to its Steam API name first; Steam is only asked by that
	/// name.
	/// </summary>
	static bool Achieved(string id)
	{
		SteamUserStats.GetAchievement(AchievementManager.instance.data.GetAchievement(id).steamAPIName, out bool achieved);
		return achieved;
	}

	[Fact]
	public void KeyPressJoinsPadSwitchesInAndItsLossOpensTheDisconnectPopup()
	{
		ToTitleScreen();
		Keys.Press("Return");
		Assert.True(GameBoot.RunUntil(() => TitleStateManager.state == TitleState.MainMenu, 120), "no join on Return");
		PlayerSlot slot = PlayersManager.GetSlot(0);
		Assert.True(slot.isActive && slot.isMain);
		// Joining from the keyboard gives the slot the mouse.
		Assert.True(slot.input.controllers.hasMouse);

		int pad = Joysticks.Attach();
		// Two frames let the attached pad register before its button is pressed.
		GameBoot.Frames(2);
		Joysticks.Press(pad, "Back");
		Assert.True(GameBoot.RunUntil(() => slot.input.controllers.joystickCount == 1, 10), "no controller switch");
		// Switching to the pad takes the mouse away from the slot.
		Assert.False(slot.input.controllers.hasMouse);

		Joysticks.Detach(pad);
		Assert.True(GameBoot.RunUntil(() => DisconnectPopup.isOpen, 30), "no disconnect popup");
	}

	[Fact]
	public void RumbleFollowsThePulseAndStopsWhenItEnds()
	{
		ToTitleScreen();
		int pad = Joysticks.Attach();
		GameBoot.Frames(2);
		Joysticks.Press(pad, "Start");
		Assert.True(GameBoot.RunUntil(() => TitleStateManager.state == TitleState.MainMenu, 120), "no join on the pad");
		Player input = PlayersManager.GetSlot(0).input;
		Joystick joystick = input.controllers.Joysticks[0];

		GamepadManager.Vibrate(input, GamepadPulse.Damage);
		// Either motor is enough here; the pulse may drive only one side.
		Assert.True(joystick.GetVibration(0) > 0f || joystick.GetVibration(1) > 0f);
		// The pulse has to end on its own, both motors back at zero.
		Assert.True(GameBoot.RunUntil(() => joystick.GetVibration(0) == 0f && joystick.GetVibration(1) == 0f, 300), "rumble never stopped");

		// Turned off in the settings (handed on 0.1 s after they apply): no rumble.
		Settings.current.enableVibrations = false;
		Settings.current.ApplySettings();
		// Twelve frames let the delayed hand-off of the settings happen before the next pulse.
		GameBoot.Frames(12);
		GamepadManager.Vibrate(input, GamepadPulse.Damage);
		Assert.Equal(0f, joystick.GetVibration(0) + joystick.GetVibration(1));
	}

	// A pad player's reload (X) rumbles his pad (mended: the Reload pulse entries' side was None, which
	// the left or right side a weapon sends never matched).
	[Fact]
	public void APadPlayersReloadStartsARumblePulse()
	{
		PlayerLevel.Start(pads: 1);
		// With one pad, player index 1 is the pad player.
		PlayerController mate = PlayerLevel.game.players[1];
		Joystick joystick = mate.info.input.controllers.Joysticks[0];
		Joysticks.SetAxis(PlayerLevel.pad, "Left Trigger", 1f);
		GameBoot.Frames(20);
		Joysticks.SetAxis(PlayerLevel.pad, "Left Trigger", 0f);
		GameBoot.Frames(30);
		Assert.True(mate.weapons[0].heat > 0f, "the left arm did not fire");
		// Firing alone must leave no rumble, so the pulse checked below comes from the reload.
		Assert.Equal(0f, joystick.GetVibration(0) + joystick.GetVibration(1));

		Joysticks.Press(PlayerLevel.pad, "X");
		GameBoot.Frames(2);
		Assert.True(mate.weapons[0].isReloading);
		// Both motors must run, unlike the damage pulse above.
		Assert.True(joystick.GetVibration(0) > 0f && joystick.GetVibration(1) > 0f, "no reload pulse");
	}

	[Fact]
	public void MusicSwitchesPlaylistsMenuSoundsPlayAndVolumesMapThroughTheCurve()
	{
		ToTitleScreen();
		MusicPlayer music = MusicPlayer.Instance;
		Assert.True(GameBoot.RunUntil(() => music.audioSource.isPlaying, 10));
		Assert.True(Resources.Load<Playlist>("Playlists/MENU").Contains(music.audioSource.clip));

		music.ChangePlaylist("GAME");
		music.FadeOut(0.1f);
		Playlist game = Resources.Load<Playlist>("Playlists/GAME");
		// FadeOut ends the current menu track so the next clip is picked from the GAME playlist.
		Assert.True(GameBoot.RunUntil(() => music.audioSource.isPlaying && game.Contains(music.audioSource.clip), 60), "GAME playlist never played");

		MenuSounds.Play(MenuSounds.Event.PlayerJoins);
		// The clip is looked up by the event's enum value as an index.
		Assert.True(AudioCore.IsPlaying(MenuSounds.instance.clips[(int)MenuSounds.Event.PlayerJoins]));

		// Half the music volume is heard: neither silence (-80 dB) nor full (0 dB).
		AudioCore.musicVolume = 0.5f;
		Core.Instance.masterMixer.GetFloat("musicVol", out float db);
		Assert.True(db > -80f && db < 0f, "musicVol " + db + " dB");
	}
}
