using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start's part in the game's tests: the game's scene loaded as Host loads it, and the clicks it gives.
/// </summary>
static class GameRun
{
	public static readonly string Resources = FindResources();

	static string FindResources()
	{
		string root = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(root, "Assets", "Resources"))) { root = Path.GetDirectoryName(root.TrimEnd('/')); }
		return Path.Combine(root, "Assets", "Resources");
	}

	// the game's scene (GameScene.Build) on its own PlayerPrefs file; ObtaNo's connection (ports, registry) is one
	// per process and is the ObtaNo tests' to use: with no appID, BMConnection's Start leaves it alone
	public static void LoadGame(string prefsPath, bool debugBuild)
	{
		EngineHost.Reset();
		EngineHost.ResourcesRoot = Resources;
		EngineHost.PlayerPrefsPath = prefsPath;
		EngineHost.IsDebugBuild = debugBuild;
		EngineHost.RegisterScene(GameScene.Build);
		EngineHost.LoadScene();
		((ObtaNoAuthenticationModule)UnityEngine.Object.FindObjectOfType(typeof(ObtaNoAuthenticationModule))).appID = "";
	}

	// the update offer comes when a web backend answers a newer version
	public static void DeclineUpdate()
	{
		for (int i = 0; i < 300 && !GameState.Instance().bFinishedVersionCheck; i++) { EngineHost.RunFrame(); }
		EngineHost.RunFrames(10);
		if (Shows("Update!")) { Click("NO"); }
	}

	public static void QuitGame()
	{
		if (!EngineHost.QuitRequested) { Application.Quit(); }
		EngineHost.RunFrame();
		EngineHost.Reset();
	}

	// a click, then frames for the HUD's 0.1 s input debounce to pass
	public static void Click(string text)
	{
		EngineHost.Click(text);
		EngineHost.RunFrames(10);
	}

	public static bool Shows(string text) { return EngineHost.LastGUI.Contains(text); }
}
