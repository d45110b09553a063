// The start: plays the Unity player's part. It registers the scene table (each scene's root objects come from
// the scene file Data/Resources/Scenes/<name>.json, written in the prefab format of the stand-in's Resources
// reader), loads "splash" and runs frames until Application.Quit or --frames N. Standard input feeds the
// stand-in keyboard: one key name a line (Return, Escape, UpArrow, W ...), "wait N" lets N frames pass, and
// "screen" prints the active UI (each active Text and each active UIButton's label).
using System;
using System.Collections.Concurrent;
using System.Linq;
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
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--frames" && i + 1 < args.Length) frames = int.Parse(args[++i]);
			else { Console.Error.WriteLine("usage: start [--frames N]  (keys on standard input)"); return 2; }
		}

		RegisterScenes();
		SceneManager.LoadScene("splash");

		bool piped = Console.IsInputRedirected;
		var lines = new BlockingCollection<string>();
		var reader = new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true };
		reader.Start();

		int wait = 0;
		for (int frame = 0; (frames < 0 || frame < frames) && !Runtime.QuitRequested; frame++)
		{
			// Piped input is taken in step with the frames (so a run repeats); typed input as it comes.
			while (wait == 0)
			{
				string line;
				if (piped ? !lines.TryTake(out line, -1) : !lines.TryTake(out line)) break;
				line = line.Trim();
				if (line.Length == 0) continue;
				if (line == "screen") PrintScreen();
				else if (line.StartsWith("wait ")) wait = int.Parse(line.Substring(5));
				else { Keys.Press(line); wait = 1; }
			}
			Runtime.Frame();
			if (wait > 0) wait--;
			if (!piped) Thread.Sleep(16);
		}
		return 0;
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
				Console.WriteLine("button " + PathOf(b.transform) + ": " + ((button.GetField("textElement").GetValue(b) as Text)?.text ?? ""));
	}

	static string PathOf(Transform t)
	{
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}
}
