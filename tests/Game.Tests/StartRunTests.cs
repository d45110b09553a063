using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Issue 10's runs through the start: the key lines a user pipes into `dotnet run --project start` (the
// scripts in the closing notes), taken by the start's own line handling (Program.Run / Program.Line) after
// the start's own boot, until Application.Quit or the frame count, as the process does.
public class StartRunTests
{
	/// <summary>A new process (GameBoot.Reset; keepData: the same data folder, as a second start), the scene
	/// table and "splash" as Program.Main does, then the lines; returns what the process prints.</summary>
	static string Start(int frames, bool keepData, params string[] lines)
	{
		GameBoot.Reset(keepData);
		GameBoot.Start();
		IEnumerator<string> next = ((IEnumerable<string>)lines).GetEnumerator();
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try { Program.Run(() => next.MoveNext() ? next.Current : null, frames); }
		finally { Console.SetOut(console); }
		return output.ToString();
	}

	static string[] Keys(params string[] lines) => new[] { "wait 200", "Return", "wait 30" }.Concat(lines).ToArray();

	/// <summary>The value printed on the line after the label's (a toggle's Label, then its Value).</summary>
	static string ValueAfter(string output, string label)
	{
		string[] lines = output.Split('\n');
		int i = Array.FindLastIndex(lines, l => l.StartsWith("text ") && l.TrimEnd().EndsWith(": " + label));
		Assert.True(i >= 0 && i + 1 < lines.Length, label + " not on screen:\n" + output);
		return lines[i + 1].Substring(lines[i + 1].LastIndexOf(": ") + 2).TrimEnd();
	}

	// Run 1: join, SETTINGS > DISPLAY, LOCK MOUSE TO WINDOW turned ON, back out (saved on leaving), QUIT
	// ends the process before its frames are up; the next start shows the setting ON.
	[Fact]
	public void SettingsChangedWithKeysAreBackAtTheNextStart()
	{
		string first = Start(1000, false, Keys("DownArrow", "DownArrow", "Return", "wait 10", "Return", "wait 10",
			"DownArrow", "DownArrow", "DownArrow", "screen", "RightArrow", "wait 5", "screen",
			"Escape", "wait 10", "Escape", "wait 10", "DownArrow", "Return", "wait 30"));
		Assert.Equal("ON", ValueAfter(first, "LOCK MOUSE TO WINDOW"));
		Assert.Contains("Value: OFF", first);
		Assert.True(Runtime.QuitRequested);
		Assert.InRange(Time.frameCount, 300, 999);

		string second = Start(400, true, Keys("DownArrow", "DownArrow", "Return", "wait 10", "Return", "wait 10", "screen"));
		Assert.Equal("ON", ValueAfter(second, "LOCK MOUSE TO WINDOW"));
	}

	// Run 5: VERSUS opens the lobby, a gamepad joins, the keyboard player sets SCORE LIMIT to 1 (Q to the
	// settings, down to it, left to Unlimited, right once; E back to the card), both ready; the match starts,
	// the pad player aims at the keyboard player and fires: the kill reaches the score limit, the winner is
	// announced, time stops and the results show.
	[Fact]
	public void VersusDeathmatchFromTheMainMenuEndsOnItsScoreLimit()
	{
		bool results = false;
		Action watch = () => results |= Game.Exists && Game.Instance is Selnoto.PVP.PVPGame match && match.ruleset.resultScreen.gameObject.activeInHierarchy;
		Runtime.AfterFrame += watch;
		string output;
		try
		{
			output = Start(1500, false, Keys("DownArrow", "Return", "wait 30", "pad attach", "pad 0 A", "wait 30",
				"Q", "DownArrow", "DownArrow", "LeftArrow", "LeftArrow", "LeftArrow", "LeftArrow", "LeftArrow", "LeftArrow",
				"LeftArrow", "LeftArrow", "LeftArrow", "LeftArrow", "LeftArrow", "LeftArrow", "RightArrow", "screen",
				"E", "Return", "wait 5", "pad 0 A", "wait 300",
				"pad 0 axis Right Stick X -1", "pad 0 axis Right Stick Y -0.38", "wait 60", "pad 0 axis Left Trigger 1", "wait 120",
				"pad 0 axis Left Trigger 0", "pad 0 X", "wait 120", "pad 0 axis Left Trigger 1", "wait 100", "screen"));
		}
		finally { Runtime.AfterFrame -= watch; }
		Assert.Equal("1", ValueAfter(output, "SCORE LIMIT"));
		Assert.Contains("Loading localmultiplayer", output);
		Assert.Contains("Announcer/Text: PLAYER 2 WINS!", output);
		Assert.True(results, "no results");
		Assert.Equal(0f, Time.timeScale);
	}

	// Run 6: on the title screen, gamepad button 6 held for over 3 s opens the MapSpammer scene, which
	// generates maps one after another.
	[Fact]
	public void HoldingPadButtonSixOnTheTitleOpensTheMapSpammer()
	{
		Start(420, false, "wait 200", "hold JoystickButton6 200", "wait 210");
		Assert.True(GameBoot.Logged("2 maps generated"), string.Join("\n", GameBoot.Log.TakeLast(10)));
	}

	// Run 7: a key that no map binds and a name that is no key change nothing on the main menu; a file in
	// the save folder that is not a save is skipped (logged) and CAMPAIGN still lists the new-game row.
	[Fact]
	public void UnboundKeysAndABrokenSaveFileAreHarmless()
	{
		string output = Start(500, false, Keys("F7", "Foo", "wait 5", "screen"));
		Assert.Contains("ItemTemplate(Clone): CAMPAIGN  (selected)", output);
		Assert.True(GameBoot.Logged("Keys.Press: unknown key 'Foo'"));

		string saves = Path.Combine(GameBoot.DataPath, "Storage", "user-0", "Saves");
		Directory.CreateDirectory(saves);
		File.WriteAllText(Path.Combine(saves, "20260101_01.save"), "not a save");
		output = Start(500, true, Keys("Return", "wait 60", "screen"));
		Assert.True(GameBoot.Logged("SaveInfo '20260101_01.save'"));
		Assert.Contains(": NEW GAME", output);
		Assert.Empty(SavesManager.saveInfos);
	}

	// --frames N: the run ends after N frames as the player does when it closes; the tutorial level's
	// pathfinding worker thread ends with it.
	[Fact]
	public void FrameCountEndsTheRunAndThePathfindingWorker()
	{
		Start(450, false, Keys("Return", "wait 30", "Return"));
		Assert.Equal(450, Time.frameCount);
		Assert.True(GameBoot.Logged("Level loaded"));
		Assert.True(GameBoot.Logged("SteamAPI.Shutdown"));
		var worker = (Thread)typeof(gardador.Pathfinding.PathfindingService).GetField("asyncPathfinderThread", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		Assert.NotNull(worker);
		Assert.True(worker.Join(2000), "the pathfinding worker still runs");
	}

	// Run 2, the part that plays every time: CAMPAIGN > NEW GAME starts the tutorial; the player, spawned on the
	// street inside the spawn area (not put back to the map origin), aims east with the mouse a little north of
	// itself (the right arm fires from beside the body) and fires the Bolter at the tutorial enemies coming down
	// the street until one dies, then walks east down the street without running into buildings.
	[Fact]
	public void NewGameTutorialPlayerShootsAnEnemyAndWalksDownTheStreet()
	{
		Vector3 spawn = default, start = default, last = default; float radius = 0;
		Action watch = () =>
		{
			if (!Game.Exists || !Game.isRunning || Game.Instance.players.Count == 0) return;
			last = Game.Instance.players[0].transform.position;
			if (start == default) { start = last; spawn = MapGenerator.CityGenerator.current.spawnArea.transform.position; radius = MapGenerator.CityGenerator.current.spawnArea.GetComponent<PlayerSpawnArea>().radius; }
		};
		Runtime.AfterFrame += watch;
		try { Start(1830, false, Keys("Return", "wait 30", "Return", "wait 400", "mouse 1149 585", "hold LeftControl 1000", "wait 1000", "hold D 160", "wait 160")); }
		finally { Runtime.AfterFrame -= watch; }
		Assert.True(GameBoot.Logged("Tutorial state: Enemies"));
		Assert.True(Vector3.Distance(start, spawn) <= radius, "spawned at " + start + ", spawn area at " + spawn);
		Assert.True(GameBoot.Logged("SendEnemyKilled("), "no tutorial enemy killed");
		Assert.True(last.x - start.x > 15f, "walked from " + start + " to " + last);
		Assert.False(GameBoot.Logged("Teleporting Player"));
	}
}
