// Plain stand-in for the Unity engine: PlayerPrefs (kept in one text file), Resources (files under
// Assets/Resources as TextAssets), and WWW/WWWForm (real HTTP run in the background).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object gate = new object();
		static Dictionary<string, object> values;

		static Dictionary<string, object> Values { get { if (values == null) Load(); return values; } }

		// file lines: key TAB type (i, f, s) TAB value, with \\, \t, \n escaped
		internal static void Load()
		{
			lock (gate)
			{
				values = new Dictionary<string, object>();
				if (!File.Exists(EngineHost.PlayerPrefsPath)) return;
				foreach (string line in File.ReadAllLines(EngineHost.PlayerPrefsPath))
				{
					string[] parts = line.Split('\t');
					if (parts.Length != 3) continue;
					string key = Unescape(parts[0]), value = Unescape(parts[2]);
					if (parts[1] == "i") values[key] = int.Parse(value, CultureInfo.InvariantCulture);
					else if (parts[1] == "f") values[key] = float.Parse(value, CultureInfo.InvariantCulture);
					else values[key] = value;
				}
			}
		}

		public static void Save()
		{
			lock (gate)
			{
				StringBuilder text = new StringBuilder();
				foreach (KeyValuePair<string, object> pair in Values)
				{
					string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
					string value = pair.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
					text.Append(Escape(pair.Key)).Append('\t').Append(type).Append('\t').Append(Escape(value)).Append('\n');
				}
				File.WriteAllText(EngineHost.PlayerPrefsPath, text.ToString());
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else b.Append(s[i]);
			}
			return b.ToString();
		}

		/// <summary>
		/// Each set rewrites the whole file at once, whereas Unity keeps changes in memory until
		/// Save is called or the application quits.
		/// </summary>
		static void Set(string key, object value) { lock (gate) Values[key] = value; Save(); }
		static T Get<T>(string key, T defaultValue) { lock (gate) return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue; }

		public static bool HasKey(string key) { lock (gate) return Values.ContainsKey(key); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		/// <summary>
		/// Clearing also rewrites the file at once, where Unity waits for Save or for the
		/// application to quit.
		/// </summary>
		public static void DeleteAll() { lock (gate) Values.Clear(); Save(); }
	}

	public class TextAsset : Object
	{
		internal byte[] content = new byte[0];
		public byte[] bytes { get { return content; } }
		public string text
		{
			get
			{
				int skip = content.Length >= 3 && content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(content, skip, content.Length - skip);
			}
		}
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		// the file Assets/Resources/<path>.<any extension>, as a TextAsset
		public static Object Load(string path, Type systemTypeInstance)
		{
			// Only TextAsset or a base type of it can be asked for, and any other type gives null,
			// whereas Unity's Resources.Load also returns textures, prefabs and other asset types.
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			string full = Path.Combine(EngineHost.ResourcesRoot, path);
			string directory = Path.GetDirectoryName(full), stem = Path.GetFileName(full);
			if (!Directory.Exists(directory)) return null;
			string[] files = Directory.GetFiles(directory, stem + ".*");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				if (Path.GetFileNameWithoutExtension(file) != stem || file.EndsWith(".meta")) continue;
				return new TextAsset { name = stem, content = File.ReadAllBytes(file) };
			}
			return null;
		}
	}

	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		internal HttpContent Content() { return new FormUrlEncodedContent(fields); }
	}

	public class WWW
	{
		static readonly HttpClient client = new HttpClient();
		readonly object gate = new object();
		byte[] received;
		string failure;
		bool done;
		Texture2D loadedTexture;

		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form)
		{
			lock (flights) inFlight++;
			Task.Run(async () =>
			{
				byte[] body = null;
				string error = null;
				try
				{
					using (HttpResponseMessage response = form == null ? await client.GetAsync(url) : await client.PostAsync(url, form.Content()))
					{
						body = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception e) { error = e.InnerException != null ? e.InnerException.Message : e.Message; }
				lock (gate) { received = body ?? new byte[0]; failure = error; done = true; }
				lock (flights) { inFlight--; Monitor.PulseAll(flights); }
			});
		}

		// while a request is under way a frame lasts at least its step in real time, so the game's
		// frame-counted timeouts meet the real network
		static readonly object flights = new object();
		static int inFlight;
		static readonly Stopwatch sinceFrame = Stopwatch.StartNew();

		internal static void PaceFrame(float step)
		{
			lock (flights)
			{
				while (inFlight > 0)
				{
					int remaining = (int)(step * 1000 - sinceFrame.ElapsedMilliseconds);
					if (remaining <= 0) break;
					Monitor.Wait(flights, remaining);
				}
			}
			sinceFrame.Restart();
		}

		public bool isDone { get { lock (gate) return done; } }
		public string error { get { lock (gate) return failure; } }
		public byte[] bytes { get { lock (gate) return received ?? new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public string data { get { return text; } }
		public Texture2D texture
		{
			get
			{
				lock (gate) if (loadedTexture == null && done) loadedTexture = Texture2D.FromBytes(received ?? new byte[0]);
				return loadedTexture;
			}
		}

		public static string EscapeURL(string s)
		{
			return System.Text.RegularExpressions.Regex.Replace(System.Web.HttpUtility.UrlEncode(s, Encoding.UTF8), "%[0-9a-f]{2}", m => m.Value.ToUpperInvariant());
		}
	}
}
