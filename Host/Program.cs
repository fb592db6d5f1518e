// The start: plays Unity's part. It builds the game's scene (or, with --event-editor, the event
// editor's), then reads input lines from standard input and runs frames at a fixed step, printing
// the log lines and what the GUI draws.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

static class Program
{
	/// <summary>
	/// The GUI text list printed last; Print compares each new list against it so an unchanged GUI
	/// is not printed again.
	/// </summary>
	static List<string> shownGUI = new List<string>();

	static void Main(string[] args)
	{
		EngineHost.IsDebugBuild = args.Contains("--debug");
		EngineHost.RegisterScene(args.Contains("--event-editor") ? GameScene.BuildEventEditor : GameScene.Build);
		EngineHost.LoadScene();
		string line;
		// The loop ends when the game asks to quit, when standard input ends, or on a line that is
		// just "quit" (surrounding spaces ignored).
		while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			// The text after the first word, inner spaces kept: "button  Fire Left" gives "Fire
			// Left".
			string rest = line.Trim().Substring(words[0].Length).Trim();
			// Only "frames", "click" and a bare number set this, so every other command just
			// queues input until a later line runs frames.
			int frames = 0;
			try
			{
				switch (words[0])
				{
					case "frames": frames = int.Parse(words[1]); break;
					case "key": EngineHost.PressKey(Key(words[1])); break;
					case "hold": EngineHost.HoldKey(Key(words[1]), true); break;
					case "release": EngineHost.HoldKey(Key(words[1]), false); break;
					case "axis": EngineHost.SetAxis(words[1], float.Parse(words[2], CultureInfo.InvariantCulture)); break;
					case "button": EngineHost.PressButton(rest); break;
					case "holdbutton": EngineHost.HoldButton(rest, true); break;
					case "releasebutton": EngineHost.HoldButton(rest, false); break;
					case "click": EngineHost.Click(rest); frames = 1; break;
					case "type": EngineHost.Type(rest); break;
					// The first argument is the index and the rest is the text: "typeat 2 hello
					// world" types "hello world" at 2.
					case "typeat": EngineHost.Type(rest.Substring(words[1].Length).Trim(), int.Parse(words[1])); break;
					case "slider": EngineHost.Slide(int.Parse(words[1]), float.Parse(words[2], CultureInfo.InvariantCulture)); break;
					case "mouse": EngineHost.SetMouse(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)); break;
					case "mousedown": EngineHost.PressMouse(int.Parse(words[1])); break;
					default:
						// A bare number such as "30" runs that many frames; a failed TryParse
						// leaves frames at 0, so nothing runs.
						if (!int.TryParse(words[0], out frames)) Console.WriteLine("unknown input: " + line);
						break;
				}
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) { Console.WriteLine("bad input: " + line); }
			// Zero or negative counts run nothing and print nothing.
			if (frames <= 0) continue;
			EngineHost.RunFrames(frames);
			Print();
		}
		// When input ends without the game quitting, a quit is requested and one more frame runs,
		// so that frame's log and GUI are printed below.
		if (!EngineHost.QuitRequested) { Application.Quit(); EngineHost.RunFrame(); }
		Print();
		Environment.Exit(0);
	}

	/// <summary>
	/// Case-insensitive ("space" gives KeyCode.Space); an unknown name throws ArgumentException,
	/// which the loop reports as bad input.
	/// </summary>
	static KeyCode Key(string name) { return Enum.Parse<KeyCode>(name, true); }

	static void Print()
	{
		foreach (string entry in EngineHost.TakeLog()) Console.WriteLine("LOG: " + entry);
		List<string> gui = EngineHost.LastGUI;
		// The GUI is printed only when it differs, item by item, from the last list printed;
		// newlines are escaped so each drawn text stays on one line.
		if (gui.SequenceEqual(shownGUI)) return;
		shownGUI = gui;
		foreach (string text in gui) Console.WriteLine("GUI: " + text.Replace("\n", "\\n"));
	}
}
