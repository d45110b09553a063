/*
 * Covers the rules and error paths under the platform jobs: unreadable settings and save files, a
 * new save's difficulty values, best-only progress, stats that only rise, and unknown achievement
 * and playlist ids.
 */
using System.IO;
using System.Linq;
using PlatformSupport;
using Steamworks;
using UnityEngine;
using Xunit;

// The rules and error paths the platform and data jobs rest on.
public class PlatformRuleTests
{
	[Fact]
	public void BrokenSettingsFilesGiveTheDefaultsAndTheGameStillStarts()
	{
		GameBoot.Boot();
		Settings.current.soundVolume = 0.3f;
		Settings.current.fpsLimit = 30;
		Settings.current.Save();
		Assert.True(GameBoot.RunUntil(() => GameBoot.Files("settings.bdm").Length > 0, 10));
		string[] files = GameBoot.Files("settings.bdm");
		// The first copy gets plain text, any further copies a valid BDM array that is not an
		// object, so both unreadable forms are loaded.
		File.WriteAllText(files[0], "this is not a settings file");
		for (int i = 1; i < files.Length; i++)
			File.WriteAllBytes(files[i], BDM.Array(new[] { 1, 2, 3 }).GetBytes());   // a tag, but no object

		GameBoot.Boot(keepData: true);

		// Defaults: volume 1 and fpsLimit 0, which means uncapped and so a target frame rate of
		// -1.
		Assert.Equal(1f, Settings.current.soundVolume);
		Assert.Equal(0, Settings.current.fpsLimit);
		Assert.Equal(-1, Application.targetFrameRate);
	}

	[Fact]
	public void SaveFilesThatAreNotSavesAreSkippedAndTheRestListedNewestFirst()
	{
		GameBoot.Boot();
		GameBoot.WaitForSaveList();
		SaveData older = SavesManager.CreateNewSave(0);
		SavesManager.SaveGame(older);
		// Two frames apart, so the second save is newer and, as asserted below, gets its own file.
		GameBoot.Frames(2);
		SaveData newer = SavesManager.CreateNewSave(1);
		SavesManager.SaveGame(newer);
		Assert.True(GameBoot.RunUntil(() => GameBoot.Files("*.save").Length == 2, 10));
		Assert.NotEqual(older.file, newer.file);
		string folder = Path.GetDirectoryName(GameBoot.Files("*.save")[0]);
		// An empty file, a BDM array that is no save, and a file without the .save extension.
		File.WriteAllBytes(Path.Combine(folder, "empty.save"), new byte[0]);
		File.WriteAllBytes(Path.Combine(folder, "array.save"), BDM.Array(new[] { 1, 2 }).GetBytes());
		File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a save name");

		GameBoot.Boot(keepData: true);
		GameBoot.WaitForSaveList();

		// Only the two real saves are listed, newest first; the empty file is logged, not listed.
		Assert.Equal(new[] { newer.file, older.file }, SavesManager.saveInfos.Select(i => i.file));
		Assert.True(GameBoot.Logged("SaveInfo 'empty.save'"));
	}

	[Fact]
	public void NewSaveTakesTheDifficultysFuelAndForcesFriendlyFireWhereItCannotBeToggled()
	{
		GameBoot.Boot();
		SaveData insane = SavesManager.CreateNewSave(3, false);
		SaveData casual = SavesManager.CreateNewSave(0, false);

		// Difficulty 3 forces friendly fire on although false was passed; difficulty 0 keeps
		// false.
		Assert.True(insane.friendlyFireEnabled);
		Assert.False(casual.friendlyFireEnabled);
		Assert.Equal(ChapterDatabase.GetDifficultyInfo(3).startFuel, insane.fuel);
		Assert.Equal(Core.Instance.locationDatabase.locales.Count, insane.locations.Count);
	}

	[Fact]
	public void ProfileProgressKeepsTheBestPerDifficulty()
	{
		GameBoot.Boot();
		Session.current.save = SavesManager.CreateNewSave(2);
		SavesManager.UpdateProgress(0.6f);
		SavesManager.UpdateProgress(0.3f);

		// A lower 0.3 after 0.6 leaves the best in place at difficulty index 2.
		Assert.Equal(new[] { 0f, 0f, 0.6f, 0f }, SavesManager.userData.progress);
		// The total averages the four entries: (0 + 0 + 0.6 + 0) / 4 = 0.15.
		Assert.Equal(0.15f, SavesManager.userData.totalProgress, 4);
	}

	[Fact]
	public void StatsOnlyRiseAndOnlyKnownAchievementsUnlock()
	{
		GameBoot.Boot();
		Assert.True(GameBoot.RunUntil(() => AchievementManager.initialized, 120));
		PlayerSlot slot = PlayersManager.GetSlot(0);

		CoreUtil.Events.SendLevelUp(slot, 9);
		// A lower level leaves MaxLevel at 9.
		CoreUtil.Events.SendLevelUp(slot, 4);
		CoreUtil.Events.SendKill(slot, 0, "Shooter", DamageSource.PlayerWeapon, "Shield", 1, 5);   // not its own shield, not self
		// A Gate defeat completes no city.
		CoreUtil.Events.SendLevelEnd("save", LevelType.Gate, 0, 0, 4, EventsLevelResult.Defeat);
		CoreUtil.Events.SendDeath(slot, DamageSource.Enemy, "Shooter", 1);
		CoreUtil.Events.SendAchievementUnlocked("NoSuchAchievement", slot);

		Assert.Equal(9, Stat("MaxLevel"));
		Assert.Equal(1, Stat("EnemyKills"));
		Assert.Equal(0, Stat("ShieldRicochetKills"));
		Assert.Equal(0, Stat("CitiesCompleted"));
		Assert.False(Achieved("Gunkata"));
		Assert.False(Achieved("Glory_for_Chaos"));
		// Id "17" is expected unlocked by the events above, while the kill and defeat unlock
		// neither Gunkata nor Glory_for_Chaos.
		Assert.True(Achieved("17"));
		Assert.True(GameBoot.Logged("Invalid Achievement Id 'NoSuchAchievement'"));
	}

	static int Stat(string name) { SteamUserStats.GetStat(name, out int value); return value; }

	static bool Achieved(string id)
	{
		SteamUserStats.GetAchievement(AchievementManager.instance.data.GetAchievement(id).steamAPIName, out bool achieved);
		return achieved;
	}

	[Fact]
	public void UnknownPlaylistFallsBackOrStopsPickingMusic()
	{
		GameBoot.Boot();
		MusicPlayer music = MusicPlayer.Instance;

		// An unknown id takes the fallback; without one, the current playlist becomes null.
		music.ChangePlaylist("NoSuchPlaylist", "CREDITS");
		Assert.Equal("CREDITS", music.currentPlaylistId);
		music.ChangePlaylist("NoSuchPlaylist");
		Assert.Null(music.currentPlaylistId);
		// Even enabled and with its source stopped, the player picks no track without a playlist.
		music.enabled = true;
		music.audioSource.Stop();
		GameBoot.Frames(3);
		Assert.False(music.audioSource.isPlaying);
	}
}
