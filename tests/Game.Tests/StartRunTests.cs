using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Runs through the start: the key lines a user pipes into `dotnet run --project start`, taken by the start's own line handling (Program.Run / Program.Line) after
// the start's own boot, until Application.Quit or the frame count, as the process does.
public class StartRunTests
{
	/// <summary>A new process (GameBoot.Reset; keepData: the same data folder, as a second start), the scene
	/// table and "splash" as Program.Main does, then the lines; returns what the process prints.</summary>
	static string Start(int frames, bool keepData, params string[] lines) => Start(frames, keepData, (IEnumerable<string>)lines);

	static string Start(int frames, bool keepData, IEnumerable<string> lines)
	{
		GameBoot.Reset(keepData);
		GameBoot.Start();
		IEnumerator<string> next = lines.GetEnumerator();
		return GameBoot.Printed(() => Program.Run(() => next.MoveNext() ? next.Current : null, frames));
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

	// Join, SETTINGS > DISPLAY, LOCK MOUSE TO WINDOW turned ON, back out (saved on leaving), QUIT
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

	// VERSUS opens the lobby, a gamepad joins, the keyboard player sets SCORE LIMIT to 1 (Q to the
	// settings, down to it, left to Unlimited, right once; E back to the card), both ready; the match starts,
	// the pad player aims at the keyboard player and fires: the kill reaches the score limit, the winner is
	// announced, time stops and the results show, with the winner's name.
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
		Assert.Contains("ResultScreen/WinnerName: Player 2 WINS!", output);
		Assert.True(results, "no results");
		Assert.Equal(0f, Time.timeScale);
	}

	// On the title screen, gamepad button 6 held for over 3 s opens the MapSpammer scene, which
	// generates maps one after another.
	[Fact]
	public void HoldingPadButtonSixOnTheTitleOpensTheMapSpammer()
	{
		Start(420, false, "wait 200", "hold JoystickButton6 200", "wait 210");
		Assert.True(GameBoot.Logged("2 maps generated"), string.Join("\n", GameBoot.Log.TakeLast(10)));
	}

	// A pad joins player one on the title; the line `pad 0 detach` unplugs it and the
	// disconnect popup names that player.
	[Fact]
	public void PadDetachLineShowsTheDisconnectPopupForItsPlayer()
	{
		string output = Start(300, false, "wait 200", "pad attach", "pad 0 Start", "wait 30", "pad 0 detach", "wait 5", "screen");
		Assert.Contains("text Menu/Disconnect/Name: Player 1", output);
	}

	// A key that no map binds and a name that is no key change nothing on the main menu; a file in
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

	// The player's eyes: what stands where in the level, turned into the lines a player types while looking at
	// the screen (the mouse on a screen point, W/A/S/D toward a spot).
	static PlayerController Me => Game.Instance.players[0];

	/// <summary>The mouse where the right arm's shots cross the target: the arm fires from ~0.8 m right of the body,
	/// parallel to the aim, so the aim point lies that far left of the target.</summary>
	static string AimRightArm(Vector3 at)
	{
		Vector3 d = at - Me.transform.position; d.y = 0; d.Normalize();
		Vector3 s = Camera.main.WorldToScreenPoint(at + new Vector3(-d.z, 0, d.x) * 0.8f);
		return FormattableString.Invariant($"mouse {s.x:0} {s.y:0}");
	}

	static IEnumerable<string> WalkTo(Func<Vector3> to, float near, int frames = 900)
	{
		for (int f = 0; f < frames && Game.isRunning; f += 6)
		{
			Vector3 d = to() - Me.transform.position;
			if (new Vector2(d.x, d.z).magnitude < near) yield break;
			if (Mathf.Abs(d.x) > 0.3f) yield return d.x > 0 ? "hold D 6" : "hold A 6";
			if (Mathf.Abs(d.z) > 0.3f) yield return d.z > 0 ? "hold W 6" : "hold S 6";
			yield return "wait 5";
		}
	}

	/// <summary>Where to walk from the spot toward the goal: the next street cell, as the map shows them (its
	/// neighbour nearer the goal), or the goal itself from its cell.</summary>
	static Vector3 NextStreetCell(Vector3 from)
	{
		MapGenerator.CityGenerator generator = MapGenerator.CityGenerator.current;
		MapGenerator.CityGenerator.Cell cell = generator.activeCells.OrderBy(c => Vector3.Distance(c.position, from)).First();
		MapGenerator.CityGenerator.Cell next = cell.GetNeighbors().Where(c => c.isActive).OrderBy(c => c.distanceToGoal).FirstOrDefault();
		return next == null || next.distanceToGoal >= cell.distanceToGoal ? generator.goalArea.transform.position : next.position;
	}

	/// <summary>What `screen` prints now.</summary>
	static string Screen()
	{
		TextWriter was = Console.Out, screen = new StringWriter();
		Console.SetOut(screen); Program.Line("screen"); Console.SetOut(was);
		return screen.ToString();
	}

	// CAMPAIGN > NEW GAME plays the tutorial: the player shoots the enemies coming down the street, breaks
	// the Weapon car, stands on its part (the HOLD prompt shows) and holds E, walks down the street to the goal:
	// the level menu, the game saved; back to the main menu, QUIT. The next start loads the save.
	[Fact]
	public void NewGameTutorialPlayerFightsPicksUpAPartReachesTheGoalAndTheSaveLoadsNextStart()
	{
		string prompt = null, fight = "no level", walk = "no walk"; bool picked = false;
		IEnumerable<string> Play()
		{
			foreach (string line in Keys("Return", "wait 30", "Return")) yield return line;
			for (int f = 0; f < 3000 && !(Game.Exists && Game.isRunning && Game.Instance.players.Count > 0); f++) yield return null;
			for (int f = 0; f < 3000 && !GameBoot.Logged("Tutorial state: Artillery"); f += 10)
			{
				EnemyController enemy = UnityEngine.Object.FindObjectsOfType<EnemyController>().Where(e => e.isActiveAndEnabled && e.health > 0)
					.OrderBy(e => Vector3.Distance(e.transform.position, Me.transform.position)).FirstOrDefault();
				fight = enemy == null ? "no enemy" : "nearest enemy " + Vector3.Distance(enemy.transform.position, Me.transform.position) + " m";
				if (enemy != null) { yield return AimRightArm(enemy.transform.position); yield return "hold LeftControl 10"; }
				if (enemy != null && f > 600 && Vector3.Distance(enemy.transform.position, Me.transform.position) > 12f) yield return "hold D 10";
				else if (f % 600 == 590) { yield return f % 1200 == 590 ? "hold W 30" : "hold S 30"; yield return "wait 30"; }   // a lamp post in the line of fire: a step aside
				yield return "wait 9";
			}
			LevelProp car = Tutorial.Instance.tutorialCars[0];
			Vector3 carAt = car.transform.position, street = Me.transform.position;
			foreach (string line in WalkTo(() => new Vector3(carAt.x, 0, street.z), 0.5f)) yield return line;
			for (int f = 0; f < 2400 && car; f += 10)
			{
				// A lamp post in the line of fire: a step aside.
				if (f % 300 == 290) foreach (string line in WalkTo(() => new Vector3(carAt.x + (f % 600 == 290 ? 2f : -2f), 0, street.z), 0.5f, 120)) yield return line;
				yield return AimRightArm(carAt); yield return "hold LeftControl 10"; yield return "wait 9";
			}
			walk = "the car " + (car ? "stands" : "broken") + ", at " + Me.transform.position + ", the car at " + carAt;
			PickUp pickup = UnityEngine.Object.FindObjectsOfType<PickUp>().FirstOrDefault(p => p.isActiveAndEnabled && p.target && p.target.GetComponent<Part>());
			if (pickup == null) yield break;
			Part part = pickup.target.GetComponent<Part>();
			for (int i = 0; i < 3 && !picked; i++)
			{
				foreach (string line in WalkTo(() => pickup.transform.position, 0.4f)) yield return line;
				yield return "wait 2";
				prompt = Screen();
				yield return "hold E 90"; yield return "wait 100";
				picked = part && part.transform.IsChildOf(Me.transform);
				walk = "at " + Me.transform.position + ", the part at " + (part ? part.transform.position.ToString() : "none");
			}
			foreach (string line in WalkTo(() => new Vector3(carAt.x + 3, 0, street.z), 0.5f)) yield return line;
			// Down the streets to the goal, street cell by street cell (as the map shows them), firing ahead.
			Vector3 goal = MapGenerator.CityGenerator.current.goalArea.transform.position;
			for (int f = 0; f < 60 && Game.isRunning; f++)
			{
				Vector3 to = NextStreetCell(Me.transform.position);
				walk = "at " + Me.transform.position + ", to " + to + ", goal " + goal + ", " + Tutorial.Instance.state;
				yield return AimRightArm(to);
				yield return "hold LeftControl 60";
				foreach (string line in WalkTo(() => to, 2f, 120)) yield return line;
				if (!Game.isRunning) break;
			}
			foreach (string line in new[] { "wait 100", "Return", "wait 30", "Escape", "wait 60", "DownArrow", "DownArrow", "DownArrow", "Return" }) yield return line;
		}
		string output = Start(12000, false, Play());
		Assert.True(GameBoot.Logged("SendEnemyKilled("), "no tutorial enemy killed: " + fight);
		Assert.True(prompt != null && prompt.Contains("TO PICK-UP"), "no pick-up prompt: " + walk);
		Assert.True(picked, "the part was not picked up: " + walk);
		Assert.True(GameBoot.Logged("Tutorial state: Generator"), "the goal not reached: " + walk);
		Assert.True(GameBoot.Logged("Application.Quit"), "QUIT not reached: " + walk);

		output = Start(800, true, Keys("Return", "wait 60", "DownArrow", "wait 5", "Return", "wait 300", "screen"));
		Assert.True(GameBoot.Logged("Loading save:"));
		Assert.Contains("CityName: OUTSKIRTS", output);
	}

	// CAMPAIGN > NEW GAME (Casual) after the first game, the world map's first level with a gamepad
	// joined in the loadout. Both players go down the streets toward the goal, the keyboard player firing at
	// the nearest enemy (or ahead when something stops him), the pad player following and firing past him,
	// each rebuilding the other; the director's squads attack.
	// Played until a kill has counted and a part is lost, each try ending in game over or completion (the
	// result screen, then the game-over screen's Continue back to the loadout); back to the main menu
	// (saved), QUIT. The next start loads the save: every try's end, the kills, the parts lost and the XP.
	[Fact]
	public void TwoPlayersPlayTheFirstLevelUntilAKillAndALostPartAndTheSaveKeepsTheirStats()
	{
		int tries = 0, kills = 0, lost = 0, wins = 0; bool attacked = false; string at = "no level", ends = "";
		var xp = new (double exp, int level)[2];
		bool Ready(int slot) => GameUI.Instance.GetViewByName("Result").children.OfType<PlayerResultView>().ElementAt(slot).ready;
		IEnumerable<string> Play()
		{
			foreach (string line in Keys()) yield return line;
			// A player's settings after the first game: the tutorial played, the intros seen.
			Settings.current.tutorialMapPlayed = Settings.current.metamapIntro = Settings.current.loadoutIntro = Settings.current.abilityIntro = true;
			Settings.current.enableStoryScreen = false;
			foreach (string line in new[] { "Return", "wait 30", "LeftArrow", "wait 5", "Return" }) yield return line;   // CAMPAIGN, Casual, NEW GAME
			for (int f = 0; f < 1200 && !(GameBoot.View("LevelMenu") != null && !LevelMenu.isTransitioning); f++) yield return null;
			foreach (string line in new[] { "wait 30", "Return", "wait 30", "pad attach", "wait 2", "pad 0 Start", "wait 30" }) yield return line;
			while (tries < 4 && (kills == 0 || lost == 0))
			{
				tries++;
				yield return "Return"; yield return "pad 0 A";   // both READY
				for (int f = 0; f < 6000 && !(Game.Exists && Game.isRunning && Game.Instance.players.Count == 2); f++) yield return null;
				EnemyController[] enemies = null; Vector3 last = Me.transform.position; bool stuck = false;
				for (int f = 0; f < 12000 && Game.isRunning; f += 10)
				{
					PlayerController me = Me, mate = Game.Instance.players[1], lead = me.isActive ? me : mate;
					if (f % 120 == 0) { stuck = Vector3.Distance(last, me.transform.position) < 1f; last = me.transform.position; }
					if (f % 300 == 0) enemies = UnityEngine.Object.FindObjectsOfType<EnemyController>(true);
					EnemyController enemy = enemies.Where(e => e && e.isActiveAndEnabled && e.health > 0).OrderBy(e => Vector3.Distance(e.transform.position, lead.transform.position)).FirstOrDefault();
					bool near = enemy != null && Vector3.Distance(enemy.transform.position, lead.transform.position) < 14f;
					attacked |= near;
					Vector3 to = NextStreetCell(lead.transform.position);
					at = "try " + tries + ", frame " + f + ": " + me.state + " at " + me.transform.position + ", " + mate.state + " at " + mate.transform.position + ", to " + to;
					if (me.isActive)
					{
						Vector3 d = (mate.state == PlayerState.Inactive ? mate.transform.position : to) - me.transform.position;
						yield return AimRightArm(near ? enemy.transform.position : to);
						if (near || (stuck && mate.state != PlayerState.Inactive)) { yield return "hold LeftControl 10"; yield return "hold Space 10"; }   // (stuck: a street gate or a car in the way)
						if (mate.state == PlayerState.Inactive && new Vector2(d.x, d.z).magnitude < 1.2f) yield return "E";
						else
						{
							if (Mathf.Abs(d.x) > 0.3f) yield return d.x > 0 ? "hold D 10" : "hold A 10";
							if (Mathf.Abs(d.z) > 0.3f) yield return d.z > 0 ? "hold W 10" : "hold S 10";
							if (!near && !stuck) yield return "hold LeftShift 10";
						}
					}
					if (mate.isActive)
					{
						Vector3 d = me.transform.position - (me.isActive ? new Vector3(1.5f, 0, 0) : Vector3.zero) - mate.transform.position; d.y = 0;
						if (!me.isActive && d.magnitude < 1.2f) d = Vector3.zero;
						if (d.magnitude > 1f) d.Normalize(); else d = Vector3.zero;
						yield return FormattableString.Invariant($"pad 0 axis Left Stick X {d.x:0.00}");
						yield return FormattableString.Invariant($"pad 0 axis Left Stick Y {d.z:0.00}");
						if (!me.isActive && d == Vector3.zero) yield return "pad 0 A";
						// Fires at the nearest enemy when the keyboard player is not in the line of fire.
						Vector3 aim = near ? enemy.transform.position - mate.transform.position : Vector3.zero, mine = me.transform.position - mate.transform.position;
						bool clear = near && (!me.isActive || Vector3.Angle(aim, mine) > 30f || mine.magnitude > aim.magnitude);
						if (clear) { aim.y = 0; aim.Normalize(); yield return FormattableString.Invariant($"pad 0 axis Right Stick X {aim.x:0.00}"); yield return FormattableString.Invariant($"pad 0 axis Right Stick Y {aim.z:0.00}"); }
						yield return "pad 0 axis Right Trigger " + (clear ? "1" : "0");
					}
					yield return "wait 9";
				}
				yield return "pad 0 axis Left Stick X 0"; yield return "pad 0 axis Left Stick Y 0"; yield return "pad 0 axis Right Trigger 0";
				kills += Game.Instance.players.Sum(p => p.stats.kills);
				lost += Game.Instance.players.Sum(p => p.stats.partsLost);
				if (Game.Instance.gameState == Game.GameState.LevelCompleted) wins++;
				ends += " {" + Game.Instance.gameState + ", " + at + ", " + kills + " kills, " + lost + " parts lost}";
				for (int f = 0; f < 600 && !GameBoot.Showing("Result"); f++) yield return null;
				// Both READY; a Space (Continue) held by the last steps may already have readied the keyboard player.
				yield return "wait 30";
				if (!Ready(0)) yield return "Return";
				if (!Ready(1)) yield return "pad 0 A";
				for (int f = 0; f < 600 && !GameBoot.Showing("GameOver"); f++) yield return null;
				yield return "Return";   // Continue
				for (int f = 0; f < 600 && GameBoot.View("LoadoutMenu") == null; f++) yield return null;
				yield return "wait 60";
			}
			for (int i = 0; i < 2; i++) xp[i] = (PlayersManager.GetSlot(i).info.exp, PlayersManager.GetSlot(i).info.level);
			// Back (Escape is Help here) to the level menu and to the main menu, which saves; QUIT.
			yield return "Backspace";
			for (int f = 0; f < 600 && !(GameBoot.View("LevelMenu") != null && !LevelMenu.isTransitioning); f++) yield return null;
			foreach (string line in new[] { "wait 30", "Backspace" }) yield return line;
			for (int f = 0; f < 600 && GameBoot.View("MainMenu") == null; f++) yield return null;
			ends += "\n" + Screen();
			foreach (string line in new[] { "wait 30", "DownArrow", "DownArrow", "DownArrow", "Return" }) yield return line;
		}
		Start(200000, false, Play());
		Assert.True(attacked, "no enemy came: " + ends);
		Assert.True(kills > 0 && lost > 0, "tries:" + ends);
		Assert.True(GameBoot.Logged("Application.Quit"), "QUIT not reached: " + ends);

		var loaded = new (double exp, int level)[2];
		IEnumerable<string> Load()
		{
			foreach (string line in Keys("Return", "wait 60", "DownArrow", "wait 5", "Return", "wait 300")) yield return line;
			for (int i = 0; i < 2; i++) loaded[i] = (PlayersManager.GetSlot(i).info.exp, PlayersManager.GetSlot(i).info.level);
		}
		Start(800, true, Load());
		Assert.True(GameBoot.Logged("Loading save:"));
		SaveData save = Session.current.save;
		Assert.Equal(tries, save.stats.wins + save.stats.losses);
		Assert.Equal(wins, save.stats.wins);
		// (a shot still in flight when a try ends may kill after its stats were taken)
		Assert.InRange(save.playerStats.Sum(p => p.kills), 1, kills);
		Assert.InRange(save.playerStats.Sum(p => p.partsLost), 1, lost);
		Assert.Equal(xp, loaded);
	}
}
