// Plain stand-in for the Unity engine: Application, Debug, Time, Screen and SystemInfo, whose values
// are settings of the start (EngineHost).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, LinuxPlayer = 13
	}

	public static class Application
	{
		public static RuntimePlatform platform { get { return EngineHost.Platform; } }
		public static bool isWebPlayer { get { return platform == RuntimePlatform.OSXWebPlayer || platform == RuntimePlatform.WindowsWebPlayer; } }
		public static bool isEditor { get { return platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor; } }
		public static bool isPlaying { get { return true; } }
		public static int loadedLevel { get; private set; }
		public static string loadedLevelName { get { return "Game"; } }
		public static int levelCount { get { return 1; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string srcValue { get { return ""; } }
		public static string absoluteURL { get { return ""; } }
		public static string dataPath { get { return Path.Combine(Directory.GetCurrentDirectory(), "Assets"); } }
		public static bool runInBackground { get; set; }

		public static void LoadLevel(int index)
		{
			Debug.Log("Application.LoadLevel(" + index + ")");
			loadedLevel = index;
			EngineHost.RequestLoadLevel(index);
		}

		public static void OpenURL(string url) { Record("OpenURL " + url); }
		public static void ExternalCall(string functionName, params object[] args) { Record("ExternalCall " + functionName + "(" + string.Join(", ", args ?? new object[0]) + ")"); }
		public static void ExternalEval(string script) { Record("ExternalEval " + script); }

		static void Record(string what)
		{
			lock (EngineHost.OpenedURLs) EngineHost.OpenedURLs.Add(what);
			Debug.Log("Application." + what);
		}

		public static void Quit()
		{
			EngineHost.QuitRequested = true;
			Debug.Log("Application.Quit called");
		}

		public static void CaptureScreenshot(string filename, int superSize) { Debug.Log("Application.CaptureScreenshot " + filename + " x" + superSize + " (nothing is rendered)"); }
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return EngineHost.IsDebugBuild; } }
		public static void Log(object message) { EngineHost.WriteLog(message == null ? "Null" : message.ToString()); }
		public static void LogError(object message) { EngineHost.WriteLog("ERROR: " + (message == null ? "Null" : message.ToString())); }
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; } = 1f / 60f;
		public static float fixedDeltaTime { get; set; } = 1f / 60f;
		public static float timeScale { get; set; } = 1f;
		public static float time { get { return (float)EngineHost.time; } }
		// the frame clock unscaled: the frames run at a fixed step
		public static float realtimeSinceStartup { get { return (float)EngineHost.unscaledTime; } }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }
		public static bool showCursor { get; set; } = true;
		public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080 }; } }
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width; Screen.height = height; fullScreen = fullscreen;
		}
	}

	public static class SystemInfo
	{
		public static int graphicsShaderLevel { get { return 30; } }
	}

	public static class Security
	{
		public static bool PrefetchSocketPolicy(string ip, int atPort) { return true; }
		public static bool PrefetchSocketPolicy(string ip, int atPort, int timeout) { return true; }
	}
}
