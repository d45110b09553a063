// The start: plays the Unity player's part. It registers the scene table (each scene's root objects come from
// the scene file Data/Resources/Scenes/<name>.json, written in the prefab format of the stand-in's Resources
// reader), loads "splash" and runs frames until Application.Quit or --frames N. Standard input feeds the
// stand-in keyboard: one key name a line (Return, Escape, UpArrow, W ...), "wait N" lets N frames pass, and
// "screen" prints the active UI (each active Text and each active UIButton's label, the selected one marked);
// "hold", "mouse" and "pad" lines hold keys, place the mouse and drive stand-in gamepads (see Line and Pad).
// --import-sheets does the Unity editor's part instead: the databases' sheet imports (see ImportSheets).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
	public static readonly string[] Scenes = { "splash", "menu", "loading", "game", "localmultiplayer", "credits", "MapSpammer" };

	public static int Main(string[] args)
	{
		int frames = -1;
		bool import = false;
		string password = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--frames" && i + 1 < args.Length) frames = int.Parse(args[++i]);
			else if (args[i] == "--import-sheets") { import = true; if (i + 1 < args.Length && !args[i + 1].StartsWith("--")) password = args[++i]; }
			else { Console.Error.WriteLine("usage: start [--frames N] [--import-sheets [PASSWORD]]  (keys on standard input)"); return 2; }
		}

		RegisterScenes();
		SceneManager.LoadScene("splash");
		if (import)
		{
			ImportSheets(Path.Combine(Runtime.ResourcesRoot, "Sheets"), password);
			Runtime.Shutdown();
			return 0;
		}

		bool piped = Console.IsInputRedirected;
		var lines = new BlockingCollection<string>();
		var reader = new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true };
		reader.Start();

		// Piped input is taken in step with the frames (so a run repeats); typed input as it comes.
		Run(() => (piped ? lines.TryTake(out string l, -1) : lines.TryTake(out l)) ? l : null, frames, !piped);
		return 0;
	}

	/// <summary>Runs frames until Application.Quit or `frames` frames (-1: no end), then ends the run as the player
	/// does when it closes (OnApplicationQuit, everything destroyed: the game's worker threads end). next gives the
	/// next input line, or null when there is none (yet); each line is taken by Line. realTime paces the frames at
	/// ~60 a second.</summary>
	public static void Run(Func<string> next, int frames, bool realTime = false)
	{
		int wait = 0;
		for (int frame = 0; (frames < 0 || frame < frames) && !Runtime.QuitRequested; frame++)
		{
			string line;
			while (wait == 0 && (line = next()) != null)
				wait = Line(line);
			Runtime.Frame();
			if (wait > 0) wait--;
			if (realTime) Thread.Sleep(16);
		}
		Runtime.Shutdown();
	}

	/// <summary>One input line: a key name presses that key (held one frame, then up one frame, so the next
	/// press is a new one), "hold KEY F" holds it F frames (the next line goes on after one frame), "mouse X Y"
	/// puts the mouse at screen pixel X,Y (the keyboard player aims with it; LeftMouse/RightMouse click), "wait N"
	/// lets N frames pass, "screen" prints the active UI, "pad ..." drives a gamepad (see Pad). Returns the
	/// frames to run before the next line is taken.</summary>
	public static int Line(string line)
	{
		line = line.Trim();
		if (line.Length == 0) return 0;
		if (line == "screen") { PrintScreen(); return 0; }
		if (line.StartsWith("wait ")) return int.Parse(line.Substring(5));
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words[0] == "pad") return Pad(words);
		if (words[0] == "hold" && words.Length == 3) { Keys.Hold(words[1], int.Parse(words[2])); return 1; }
		if (words[0] == "mouse" && words.Length == 3) { Keys.mousePosition = new Vector3(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture), 0); return 1; }
		Keys.Press(line);
		return 2;
	}

	// Stand-in gamepads: "pad attach" connects one (ids count from 0), "pad N detach" unplugs it; "pad N <element>" presses a button of
	// pad N as a key is pressed; "pad N hold <element> F" holds it F frames; "pad N axis <element> V" sets a
	// stick or trigger (-1..1) until set again. Element names as in Rewired.Joystick.ElementNames ("A",
	// "Start", "D-Pad Down", "Left Stick X", "Right Trigger" ...). A hold or an axis lets the next line go on
	// after one frame, so other input can come while it lasts.
	static int Pad(string[] words)
	{
		if (words.Length == 2 && words[1] == "attach") { Console.WriteLine("pad " + Joysticks.Attach() + " attached"); return 1; }
		int id = int.Parse(words[1]);
		if (words.Length == 3 && words[2] == "detach") { Joysticks.Detach(id); return 1; }
		string element = string.Join(" ", words.Skip(3).Take(words.Length - 4));
		if (words[2] == "hold") { Joysticks.Hold(id, element, int.Parse(words[words.Length - 1])); return 1; }
		if (words[2] == "axis") { Joysticks.SetAxis(id, element, float.Parse(words[words.Length - 1], System.Globalization.CultureInfo.InvariantCulture)); return 1; }
		Joysticks.Press(id, string.Join(" ", words.Skip(2)));
		return 2;
	}

	/// <summary>The Unity editor's import buttons: once Core is up, the sheet server stand-in serves the worksheets
	/// under root (root/spreadsheet id/sheet.json) on the Spreadsheet asset's address, with the asset's password;
	/// each database's Fetch* asks for its worksheets (with password, when given, in place of the asset's); frames
	/// run until the ContinuationManager has handed on every answer; the parts database loads its files from the
	/// working folder (its other editor buttons); then the databases' values are printed, one
	/// line an item. A refused or missing sheet shows as the error the import logs.</summary>
	public static void ImportSheets(string root, string password)
	{
		bool ready = false;
		Core.CallAfterInit(() => ready = true);
		while (!ready) Runtime.Frame();
		Core core = Core.Instance;
		Spreadsheet sheet = core.weaponDatabase.spreadsheet;
		var jobs = (ICollection)typeof(ContinuationManager).GetField("jobs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		using (new SheetServer(root, sheet.password, new Uri(sheet.webServiceUrl).Port))
		{
			sheet.password = password ?? sheet.password;
			core.weaponDatabase.FetchWeaponData();
			core.partDatabase.FetchEquipmentData();
			core.partDatabase.FetchPowerUpData();
			core.chapterDatabase.FetchChapterData();
			core.chapterDatabase.FetchLevelDifficultyData();
			core.enemyDatabase.FetchEnemyData();
			core.enemyDatabase.FetchTurretData();
			while (jobs.Count > 0) { Runtime.Frame(); Thread.Sleep(1); }
		}
		core.partDatabase.LoadEquipmentData();   // the editor's load buttons: Equipment.json, Powerups.json in the working folder
		core.partDatabase.LoadPowerUpData();
		ChapterDatabase chapters = core.chapterDatabase;
		var lines = core.weaponDatabase.items.Select(w => $"weapon {w.id}: name {w.name}, reload {w.reloadTime}, fire rate {w.fireRate}, ammo fired {w.ammoFired}, clip {w.clipSize}, damage {w.damage}, range {w.range}, spread {w.spread}, drop rate {w.dropRate}, unlockable {w.unlockable}")
			.Concat(core.partDatabase.items.Select(p => $"part {p.id}: name {p.name}, slot {p.type}, health {p.health}, toughness {p.toughness}, speed {p.speed}, acceleration {p.acceleration}, drop rate {p.dropRate}, fuel consumption {p.fuelConsumption}, unlockable {p.unlockable}"))
			.Concat(core.partDatabase.powerUps.Select(p => $"power-up {p.id}: type {p.type}, value {p.value}, drop rate {p.dropRate}"))
			.Concat(core.locationDatabase.locales.SelectMany((locale, i) => chapters.layoutData[i].chapters.SelectMany((c, n) => c.levels.Select(l =>
				$"level {locale.name} chapter {n + 1} {l.name}: seed {l.seed}, size {l.size}, branches {l.branchCount}, max building height {l.maxBuildingHeight}, direction {l.preferredDirection}"))
				.Concat((chapters.levelDifficultyData[i]?.data ?? new List<LevelDifficultyInfo>()).Select(d =>
				$"level difficulty {locale.name} {d.levelType} {d.difficulty}: completion XP {d.LevelCompletionXP}, max enemy units {d.maxEnemyUnits}, unit max threat {d.unitMaxThreat}, gate generators {d.gateGeneratorCount}"))))
			.Concat(core.enemyDatabase.enemyPrefabs.Select(a => $"enemy {a.name}: threat value {a.threatValue}, walk speed {a.walkSpeed}, health {a.GetComponent<EnemyController>()?.health}, XP drops {a.GetComponent<EnemyController>()?.XPDropCount}"))
			.Concat(core.enemyDatabase.sewerTurretPrefabs.Select(t => $"sewer turret {t.name}: fire rate {t.fireRate}, search range {t.searchRange}, projectile damage {t.projectileDamage}, health {t.health}"))
			.Concat(core.enemyDatabase.wallTurretPrefabs.Select(t => $"wall turret {t.name}: fire rate {t.fireRate}, search range {t.searchRange}, projectile damage {t.projectileDamage}, health {t.health}"));
		foreach (string line in lines)
			Console.WriteLine(line);
	}

	public static void RegisterScenes()
	{
		foreach (string name in Scenes)
			Runtime.RegisterScene(name, () => BuildScene(name));
	}

	// A scene file is one holder object whose children are the scene's root objects; cloned whole, so the
	// references between roots point at the clones, then each child is made a root of the scene being loaded.
	static void BuildScene(string name)
	{
		GameObject holder = Resources.Load<GameObject>("Scenes/" + name);
		if (holder == null) return;
		GameObject scene = Object.Instantiate(holder);
		foreach (Transform root in Enumerable.Range(0, scene.transform.childCount).Select(i => scene.transform.GetChild(i)).ToList())
			root.SetParent(null, false);
		Object.DestroyImmediate(scene);
	}

	public static void PrintScreen()
	{
		foreach (Text text in Object.FindObjectsOfType<Text>())
			if (text.isActiveAndEnabled && !string.IsNullOrEmpty(text.text))
				Console.WriteLine("text " + PathOf(text.transform) + ": " + text.text);
		Type button = Type.GetType("UIButton, Game");
		if (button == null) return;
		foreach (Component b in Object.FindObjectsOfType(button).Cast<Component>())
			if (b.gameObject.activeInHierarchy)
				Console.WriteLine("button " + PathOf(b.transform) + ": " + ((button.GetField("textElement").GetValue(b) as Text)?.text ?? "")
					+ ((bool)button.GetProperty("isSelected").GetValue(b) ? "  (selected)" : ""));
	}

	static string PathOf(Transform t)
	{
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}
}
