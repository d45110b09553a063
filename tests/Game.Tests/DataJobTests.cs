/*
 * Boots the game and checks the data it builds at start and the sheet import. The checked data is
 * the drop table over enabled weapons, parts and power-ups, part and weapon creation and lookup,
 * and the difficulty row picked from player levels. The import tests write worksheets as JSON
 * files under GameBoot.DataPath and point the weapon database's Spreadsheet at a local address.
 * They then run Program.ImportSheets and check both what it printed and what each database now
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The databases as the booted game holds them (real data assets), and the sheet imports.
public class DataJobTests
{
	[Fact]
	public void DropTableIsCumulativeOverEnabledItemsAndARollPicksTheFirstEntryAboveIt()
	{
		// The Bolter is disabled on the loaded asset before start, so the table built at start
		// must leave it out.
		GameBoot.Boot(beforeStart: () => Resources.Load<WeaponDatabase>("WeaponDatabase").GetWeapon("Bolter").disabled = true);
		Core core = Core.Instance;

		// The expected list is every enabled weapon, then enabled parts, then enabled power-ups;
		// the sequence comparison also checks that order.
		var enabled = core.weaponDatabase.items.Where(i => !i.disabled).Cast<ItemInfo>()
			.Concat(core.partDatabase.items.Where(i => !i.disabled)).Concat(core.partDatabase.powerUps.Where(i => !i.disabled)).ToList();
		Assert.Equal(enabled, core.dropInfos.Select(d => d.item));
		float sum = 0f;
		foreach (ItemDropInfo info in core.dropInfos)
			Assert.Equal(sum += ((ItemInfo)info.item).dropRate, info.dropValue, 4);
		Assert.Equal(sum, core.dropRateTotal, 4);

		// Game rolls dropRateTotal * Random.value against the table; an unlocked weapon or part drops.
		GameObject holder = new GameObject("Game");
		// The holder is inactive, so the Game component is not woken and only DropUnlockedPart
		// runs.
		holder.SetActive(false);
		Game game = holder.AddComponent<Game>();
		// The expectation below assumes every call reaches the table roll, so the item drop rate
		// is set to 1.
		core.itemDropRate = 1f;
		int drops = 0;
		for (int seed = 0; seed < 6; seed++)
		{
			// The prediction replays the method's draws: one value is discarded as its first draw,
			// and the second scales the table total.
			UnityEngine.Random.InitState(seed);
			_ = UnityEngine.Random.value;
			float roll = core.dropRateTotal * UnityEngine.Random.value;
			// The first entry at or above the roll wins: with values 2, 3 and 6, a roll of 2.5
			// picks the second item.
			object expected = core.dropInfos.First(d => roll <= d.dropValue).item;
			// The seed is reset so the method sees the same draw sequence the prediction used.
			UnityEngine.Random.InitState(seed);
			GameObject drop = game.DropUnlockedPart();
			Part part = drop == null ? null : drop.GetComponent<Part>();
			// A weapon drop is identified by its weapon's info and any other part by its partInfo;
			// no drop gives null.
			object dropped = part == null ? null : part.weapon != null ? (object)part.weapon.info : part.partInfo;
			// A rolled power-up produces no part, so it is expected as null.
			Assert.Same(expected is PowerUpInfo ? null : expected, dropped);
			if (dropped != null) drops++;
		}
		// At least two of six seeds must drop a part, so the loop can't pass by rolling only
		// power-ups.
		Assert.True(drops > 1);
	}

	[Fact]
	public void PartsAndWeaponsAreBuiltFromTheirPrefabsAndLookedUp()
	{
		GameBoot.Boot(beforeStart: () =>
		{
			PartDatabase data = Resources.Load<PartDatabase>("PartDatabase");
			// Plated becomes unlockable and so appears under Locked, not Unlocked; Striders is
			// disabled and drops out of the Enabled legs.
			data.Get("Plated").unlockable = true;
			data.Get("Striders").disabled = true;
		});

		Part torso = PartDatabase.Create(PartDatabase.GetIndex("Skeletal"));
		Assert.Same(PartDatabase.Instance.Get("Skeletal"), torso.partInfo);
		// The true argument asks for a left arm, which isLeft confirms.
		Part arm = WeaponDatabase.Create("Railgun", true);
		Assert.Equal("Railgun", arm.weapon.info.id);
		Assert.True(arm.weapon.isLeft);
		Assert.Same(arm.gameObject, arm.weapon.root);
		Assert.Same(arm.transform, arm.weapon.transform.parent);   // on the BARREL_END child, not a loose object

		Assert.IsType<WeaponInfo>(PartDatabase.GetItem("Railgun"));
		Assert.IsType<PartInfo>(PartDatabase.GetItem("HeavyBoots"));
		Assert.Null(PartDatabase.GetItem("NoSuchItem"));
		Assert.Equal(3, PartDatabase.GetIndex("Railgun"));
		Assert.Equal(4, PartDatabase.GetIndex("HeavyBoots"));
		Assert.Equal(new[] { "Skeletal", "Plated" }, Ids(PartDatabase.GetArray(Part.Type.Torso, Part.Filter.All)));
		Assert.Equal(new[] { "Skeletal" }, Ids(PartDatabase.GetArray(Part.Type.Torso, Part.Filter.Unlocked)));
		Assert.Equal(new[] { "Plated" }, Ids(PartDatabase.GetArray(Part.Type.Torso, Part.Filter.Locked)));
		Assert.Equal(new[] { "HeavyBoots" }, Ids(PartDatabase.GetArray(Part.Type.Legs, Part.Filter.Enabled)));
		Assert.Equal(WeaponDatabase.Instance.items.Select(w => w.id), Ids(PartDatabase.GetArray(Part.Type.Arm, Part.Filter.All)));
		Assert.Equal(new[] { 0, 1, 0, 2, 4 }, PartDatabase.Instance.GetDefaultLoadout());
	}

	/// <summary>
	/// Projects items to their ids so sequences compare by value and order.
	/// </summary>
	static string[] Ids(ItemInfo[] items) => items.Select(i => i.id).ToArray();

	[Fact]
	public void LevelDifficultyRowFollowsTotalPlayerLevelAndModifiers()
	{
		GameBoot.Boot();
		Session.current.save = SavesManager.CreateNewSave(2);        // Hard: modifier 1.5
		PlayerSlot one = PlayersManager.GetSlot(0), two = PlayersManager.GetSlot(1);
		one.isActive = two.isActive = true;                          // two players: modifier 0.8
		one.info.level = 5;
		two.info.level = 4;

		// ceil(9 * 1.5 * 0.8) = 11: the smallest row at or above it is 25.
		LevelDifficultyInfo normal = ChapterDatabase.GetLevelDifficultyInfo(LevelType.Normal);
		Assert.Equal(LevelType.Normal, normal.levelType);
		Assert.Equal(25f, normal.difficulty);
		// Tutorial levels are served the very row object chosen for Normal.
		Assert.Same(normal, ChapterDatabase.GetLevelDifficultyInfo(LevelType.Tutorial));
		Assert.Equal(LevelType.Gate, ChapterDatabase.GetLevelDifficultyInfo(LevelType.Gate).levelType);

		one.info.level = two.info.level = 40;                         // ceil(96) is above every row: the largest
		Assert.Equal(50f, ChapterDatabase.GetLevelDifficultyInfo(LevelType.Core).difficulty);
	}

	// Worksheets served by the sheet server stand-in: <root>/<spreadsheet id>/<sheet>.json.
	static readonly Dictionary<string, string> sheets = new Dictionary<string, string>
	{
		["GunStatistics"] = "[{\"Id\":\"Railgun\",\"FireRate\":\"3.5\"},{\"Id\":\"Harpoon\",\"Name\":\"Harpoon\"}]",
		["Equipment"] = "[{\"Id\":\"Plated\",\"Health\":\"2.5\"},{\"Id\":\"Antenna\",\"EquipmentSlot\":\"head\"}]",
		["Powerups"] = "[{\"Id\":\"Fuel\",\"Value\":\"2\"}]",
		["Levels"] = "[{\"chapter\":1,\"levelNumber\":2,\"name\":\"ignored\",\"seed\":77}]",
		["LevelDifficulties"] = "[{\"difficulty\":\"5\",\"levelType\":\"Gate\",\"maxEnemyUnits\":\"7\"}]",
		["EnemyValues"] = "[{\"Name\":\"shooter\",\"health\":\"42\",\"threatValue\":\"3\"}]",
		["SewerTurrets"] = "[{\"Name\":\"SewerTurret\",\"searchRange\":\"12\"}]",
		["WallTurrets"] = "[{\"Name\":\"WallTurret\",\"searchRange\":\"9\"}]",
	};

	/// <summary>
	/// Writes the worksheets and starts a SheetServer on their root with the spreadsheet's
	/// password. It then points the spreadsheet at that server; callers dispose the returned
	/// server, as DataRuleTests does with using.
	/// </summary>
	internal static SheetServer Serve(Spreadsheet spreadsheet, Dictionary<string, string> sheets)
	{
		var server = new SheetServer(Write(spreadsheet, sheets), spreadsheet.password);
		spreadsheet.webServiceUrl = server.Url;
		return server;
	}

	static string Write(Spreadsheet spreadsheet, Dictionary<string, string> sheets)
	{
		string root = Path.Combine(GameBoot.DataPath, "sheets");
		// CreateDirectory also makes the root and does nothing for existing folders, and
		// WriteAllText overwrites, so repeated writes reuse the same files.
		Directory.CreateDirectory(Path.Combine(root, spreadsheet.spreadsheetId));
		foreach (var sheet in sheets)
			File.WriteAllText(Path.Combine(root, spreadsheet.spreadsheetId, sheet.Key + ".json"), sheet.Value);
		return root;
	}

	/// <summary>The start's --import-sheets (Program.ImportSheets) over the worksheets above, the Spreadsheet
	/// asset's address on a free port; returns what it printed.</summary>
	static string Import(string password = null)
	{
		Spreadsheet spreadsheet = Core.Instance.weaponDatabase.spreadsheet;
		// The port comes from SheetServer.FreePort; ImportSheets is handed the written root rather
		// than a running server.
		spreadsheet.webServiceUrl = "http://127.0.0.1:" + SheetServer.FreePort() + "/";
		return GameBoot.Printed(() => Program.ImportSheets(Write(spreadsheet, sheets), password));
	}

	[Fact]
	public void SheetImportsUpdateEachDatabase()
	{
		GameBoot.Boot();
		Core core = Core.Instance;
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");   // a decimal comma: the sheets' dots still count
		string output;
		// The culture is restored in finally, so a failing import does not leave later code
		// parsing with a decimal comma.
		try { output = Import(); }
		finally { CultureInfo.CurrentCulture = culture; }

		Assert.Contains("weapon Harpoon: name Harpoon,", output);
		// The sheet names the enemy in lower case, yet the report and the update land on the
		// prefab named Shooter.
		Assert.Contains("enemy Shooter: threat value 3,", output);
		Assert.Equal(3.5f, core.weaponDatabase.GetWeapon("Railgun").fireRate);
		// Harpoon is not in the booted database, so it is added after the eight existing weapons
		// at index 8.
		Assert.Equal(8, core.weaponDatabase.GetWeapon("Harpoon").index);
		Assert.Equal(2.5f, core.partDatabase.Get("Plated").health);
		Assert.Equal(Part.Type.Head, core.partDatabase.Get("Antenna").type);
		// The new head part Antenna gets index 6.
		Assert.Equal(6, core.partDatabase.Get("Antenna").index);
		Assert.Equal(2f, core.partDatabase.powerUps.Single(p => p.id == "Fuel").value);
		// Chapter 1, level 2 maps to chapters[0].levels[1]; the sheet's seed is taken but its name
		// is not, so the name stays Level 2.
		LevelInfo level = core.chapterDatabase.layoutData[0].chapters[0].levels[1];
		Assert.Equal(77, level.seed);
		Assert.Equal("Level 2", level.name);
		// The sheet's single Gate row replaces the first locale's rows.
		LevelDifficultyInfo row = Assert.Single(core.chapterDatabase.levelDifficultyData[0].data);
		Assert.Equal(LevelType.Gate, row.levelType);
		Assert.Equal(7, row.maxEnemyUnits);
		AIAgent shooter = core.enemyDatabase.enemyPrefabs.Single(e => e.name == "Shooter");
		Assert.Equal(3f, shooter.threatValue);
		Assert.Equal(42f, shooter.GetComponent<EnemyController>().health);
		Assert.Equal(12f, core.enemyDatabase.sewerTurretPrefabs[0].searchRange);
		Assert.Equal(9f, core.enemyDatabase.wallTurretPrefabs[0].searchRange);
	}

	[Fact]
	public void WrongSheetPasswordIsLoggedAndChangesNothing()
	{
		GameBoot.Boot();
		WeaponDatabase weapons = Core.Instance.weaponDatabase;
		// A password other than the spreadsheet's fails the fetch: nothing is received, the weapon
		// count stays 8 and Railgun lacks the sheet's 3.5.
		Import("not the password");
		Assert.True(GameBoot.Logged("Incorrect Password."));
		Assert.False(GameBoot.Logged("Data Received"));
		Assert.Equal(8, weapons.items.Count);
		Assert.NotEqual(3.5f, weapons.GetWeapon("Railgun").fireRate);
	}

	// --import-sheets loads Equipment.json and Powerups.json from the working folder after the fetches, as the
	// editor's load buttons do: their values stand over the worksheets' and are printed.
	[Fact]
	public void ImportLoadsEquipmentAndPowerUpFilesFromTheWorkingFolderAfterTheSheets()
	{
		GameBoot.Boot();
		PartDatabase parts = Core.Instance.partDatabase;
		// The working folder moves to DataPath so the two files are written where the import reads
		// them; finally restores it for later tests.
		string cwd = Directory.GetCurrentDirectory(), output;
		try
		{
			Directory.SetCurrentDirectory(GameBoot.DataPath);
			File.WriteAllText("Equipment.json", "[{\"Id\":\"Plated\",\"Health\":\"3.25\"}]");
			File.WriteAllText("Powerups.json", "[{\"Id\":\"Fuel\",\"Value\":\"4\"}]");
			output = Import();
		}
		finally { Directory.SetCurrentDirectory(cwd); }

		Assert.Contains("slot Torso, health 3.25,", output);
		Assert.Contains("power-up Fuel: type Fuel, value 4,", output);
		Assert.Equal(3.25f, parts.Get("Plated").health);
		Assert.Equal(6, parts.Get("Antenna").index);   // the sheet's new part stays
	}
}
