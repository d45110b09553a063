/*
 * Checks the fallbacks and error logging of the data code: a level type with no difficulty row,
 * and worksheets whose shape, fields or enemy names don't fit. The sheet test serves its own
 * worksheets through DataJobTests.Serve and starts three fetches. It waits on the log until each
 * has reported, then checks that only the bad rows were skipped.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules and error paths of the data lookups and the sheet imports.
public class DataRuleTests
{
	[Fact]
	public void LevelDifficultyWithoutARowOfTheTypeIsLoggedAndFallsBackToTheFirstRow()
	{
		GameBoot.Boot(beforeStart: () =>
		{
			// Core rows are removed from every locale before start, so the lookup has no match and
			// must fall back.
			foreach (LevelDifficultyWrapper locale in Resources.Load<ChapterDatabase>("ChapterDatabase").levelDifficultyData)
				locale.data.RemoveAll(row => row.levelType == LevelType.Core);
		});
		Session.current.save = SavesManager.CreateNewSave(1);

		LevelDifficultyInfo info = ChapterDatabase.GetLevelDifficultyInfo(LevelType.Core);

		Assert.Same(ChapterDatabase.Instance.levelDifficultyData[0].data[0], info);
		Assert.True(GameBoot.Logged("Difficulty Data Error: GetLevelDifficultyInfo(Type: Core"));
	}

	[Fact]
	public void SheetRowsThatDoNotFitAreLoggedAndSkipped()
	{
		GameBoot.Boot();
		Core core = Core.Instance;
		// GunStatistics is a lone object instead of an array and is rejected whole; the difficulty
		// row's known field still applies despite the unknown one.
		var sheets = new Dictionary<string, string>
		{
			["GunStatistics"] = "{\"Id\":\"Railgun\",\"FireRate\":\"9\"}",
			["LevelDifficulties"] = "[{\"difficulty\":\"5\",\"bogus\":\"1\"}]",
			["EnemyValues"] = "[{\"Name\":\"Ghost\",\"health\":\"5\"},{\"Name\":\"Shooter\",\"nosuchfield\":\"1\"}]",
		};
		using (DataJobTests.Serve(core.weaponDatabase.spreadsheet, sheets))
		{
			core.weaponDatabase.FetchWeaponData();
			core.chapterDatabase.FetchLevelDifficultyData();
			core.enemyDatabase.FetchEnemyData();
			int locales = core.locationDatabase.locales.Count;
			// Difficulty data arrives once per locale, so the wait needs one received line per
			// locale.
			Assert.True(GameBoot.RunUntilSeconds(() => GameBoot.Logged("could not parse") && GameBoot.Logged("Enemy Data Received")
				&& GameBoot.Log.Count(l => l.StartsWith("Level Difficulty Data Received")) == locales, 20));
		}

		Assert.NotEqual(9f, core.weaponDatabase.GetWeapon("Railgun").fireRate);
		Assert.True(GameBoot.Logged("No field 'bogus' in 'LevelDifficultyInfo'"));
		Assert.Equal(5f, Assert.Single(core.chapterDatabase.levelDifficultyData[0].data).difficulty);
		Assert.True(GameBoot.Logged("Enemy 'Ghost' missing"));
		Assert.True(GameBoot.Logged("No field 'nosuchfield' in 'Shooter'"));
	}
}
