using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

// The stand-in and the game keep their state in statics: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Shared in-process boot for the tests. Reset() stands for a fresh process: the stand-in is reset
/// (Runtime.Reset), the game's own statics get back the values they had when the test assembly
/// loaded (as Unity's domain reload does), and persistentDataPath points at a new empty folder
/// (or the same one with keepData, for "the next start"). Boot() starts the game as start/Program.cs
/// does and runs frames until Core has initialized.
/// </summary>
public static class GameBoot
{
	public static string DataPath { get; private set; }
	/// <summary>Every Debug.Log/Warning/Error line since the last Reset.</summary>
	public static readonly List<string> Log = new List<string>();

	static readonly List<(FieldInfo field, object value)> pristine = new List<(FieldInfo, object)>();

	[ModuleInitializer]
	internal static void Snapshot()
	{
		Application.logMessageReceived += (message, stack, type) => { lock (Log) Log.Add(message); };
		foreach (Type type in GameTypes())
		{
			try { RuntimeHelpers.RunClassConstructor(type.TypeHandle); } catch (Exception) { continue; }
			foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsLiteral)
					pristine.Add((f, Copy(f.GetValue(null))));
		}
	}

	// The game's types, with each closed generic base (Singleton<Core> ...) that holds its own statics.
	static IEnumerable<Type> GameTypes()
	{
		var types = new HashSet<Type>();
		foreach (Type t in typeof(Core).Assembly.GetTypes())
		{
			if (!t.ContainsGenericParameters) types.Add(t);
			for (Type b = t.BaseType; b != null; b = b.BaseType)
				if (b.IsGenericType && !b.ContainsGenericParameters && b.Assembly == typeof(Core).Assembly) types.Add(b);
		}
		return types;
	}

	static object Copy(object v)
	{
		if (v is Array a) return a.Clone();
		if (v is ICollection && !(v is Array) && v.GetType().IsGenericType)
		{
			// List<T>, Queue<T>, HashSet<T>, Dictionary<K,V>: a new instance with the same items.
			var ctor = v.GetType().GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType.IsGenericType && c.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				?? v.GetType().GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType.Name.StartsWith("IDictionary"));
			if (ctor != null) return ctor.Invoke(new[] { v });
		}
		return v;
	}

	static void Restore(FieldInfo f, object value)
	{
		if (!f.IsInitOnly) { f.SetValue(null, Copy(value)); return; }
		// A readonly collection is refilled in place.
		object live = f.GetValue(null);
		if (live is IList list && !(live is Array)) { list.Clear(); foreach (object o in (IEnumerable)value) list.Add(o); }
		else if (live is IDictionary dict) { dict.Clear(); foreach (DictionaryEntry e in (IDictionary)value) dict.Add(e.Key, e.Value); }
		else if (live is Array arr) Array.Copy((Array)value, arr, arr.Length);
	}

	public static void Reset(bool keepData = false)
	{
		if (!keepData || DataPath == null)
		{
			if (DataPath != null)
				try { Directory.Delete(DataPath, true); } catch (IOException) { }
			DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataPath);
		}
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
		Runtime.Reset();
		foreach (var (field, value) in pristine)
			Restore(field, value);
		lock (Log) Log.Clear();
	}

	/// <summary>As the start does: the scene table, then "splash".</summary>
	public static void Start()
	{
		Program.RegisterScenes();
		SceneManager.LoadScene("splash");
	}

	/// <summary>Runs frames until the condition holds (checked after each frame) or maxFrames have run.</summary>
	public static bool RunUntil(Func<bool> condition, int maxFrames = 600)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			Runtime.Frame();
			if (condition()) return true;
		}
		return false;
	}

	/// <summary>Runs frames until the condition holds or the wall-clock time is up: for waits on a real
	/// outside service (the sheet server), which answers in real time, not in frames.</summary>
	public static bool RunUntilSeconds(Func<bool> condition, double seconds)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (clock.Elapsed.TotalSeconds < seconds)
		{
			Runtime.Frame();
			if (condition()) return true;
			System.Threading.Thread.Sleep(1);
		}
		return false;
	}

	public static string[] Files(string pattern) => Directory.GetFiles(DataPath, pattern, SearchOption.AllDirectories);

	public static void WaitForSaveList()
	{
		bool done = false;
		SavesManager.WaitForSaveList(ok => done = true);
		Assert.True(RunUntil(() => done, 120), "save list never loaded");
	}

	public static void Frames(int n) { for (int i = 0; i < n; i++) Runtime.Frame(); }

	public static bool Logged(string part) { lock (Log) return Log.Any(l => l.Contains(part)); }

	/// <summary>A key pressed as the start presses it, then the frames.</summary>
	public static void Key(string key, int frames = 10) { Keys.Press(key); Frames(frames); }

	/// <summary>What run printed to standard output (the start's screen lines and prints).</summary>
	public static string Printed(Action run)
	{
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try { run(); }
		finally { Console.SetOut(console); }
		return output.ToString();
	}

	/// <summary>The active menu view of that name, or null.</summary>
	public static MenuView View(string name) =>
		UnityEngine.Object.FindObjectsOfType<MenuView>().FirstOrDefault(v => v.name == name && v.gameObject.activeInHierarchy);

	/// <summary>Whether the game UI shows that view.</summary>
	public static bool Showing(string view) => GameUI.Instance.GetViewByName(view).isVisible;

	/// <summary>Fresh process (see Reset), start, and frames until Core logs its initialization.
	/// beforeStart runs between the reset and the start (e.g. to change a data asset loaded with Resources.Load).</summary>
	public static void Boot(bool keepData = false, Action beforeStart = null)
	{
		Reset(keepData);
		beforeStart?.Invoke();
		Start();
		Assert.True(RunUntil(() => Logged("Core Initialization Completed")), "Core did not initialize:\n" + string.Join("\n", Log.TakeLast(20)));
	}
}
