/*
 * Loads key=value settings from BMConfig.config in the data folder into a static dictionary.
 * ReadConfig parses the file synchronously, but only in the macOS or Windows editor. GetConfig
 * loads the same path through WWW as a coroutine that the caller must run. HasKey and GetKey load
 * lazily, retrying ReadConfig while settings is null.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using ObtaNo;

namespace ObtaNo.SFC {
	
	/// <summary>
	/// Basic class which is read by ObtaNo itself
	/// </summary>
	internal class BMConfig {
		
		// Settings parsed from BMConfig.config
		protected static Dictionary<string, string> settings;
		
		/// <summary>
		/// Outside the editor this returns false without touching the file, and ParseFile runs only
		/// if the file exists.
		/// </summary>
		internal static bool ReadConfig() {
		// On OSX if a file is missing it returns a 0 length file rather than the expected file not found exception
		
			return ( (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor || 
					UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor) &&
					File.Exists(UnityEngine.Application.dataPath + "/BMConfig.config") &&
					ParseFile(UnityEngine.Application.dataPath + "/BMConfig.config"));
		}
		
		internal static System.Collections.IEnumerator GetConfig () {
			UnityEngine.Debug.Log("getting config");
			UnityEngine.WWW www = new UnityEngine.WWW(UnityEngine.Application.dataPath + "/BMConfig.config");
			yield return www;
			if(string.IsNullOrEmpty(www.error)) { 
				settings = new Dictionary<string, string>();
				// Blank lines are dropped here by RemoveEmptyEntries, whereas ParseFile rejects
				// them.
				foreach(string line in www.text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
					string[] values = line.Split('=');
					if(values.Length != 2) {
						UnityEngine.Debug.LogError("Failed to parse BMConfig.config");
						settings = null;
						yield break;
					}
					settings[values[0].Trim()] = values[1].Trim();
				}
				UnityEngine.Debug.Log("got the values");
			} else {
				UnityEngine.Debug.Log(www.error);
			}
			yield return null;
		}
		
		protected static bool ParseFile(string path) {
			
			settings = new Dictionary<string, string>();
			
			StreamReader input = new StreamReader(path);
			
			string line;
			while((line = input.ReadLine()) != null) {
			
				// A line needs exactly one '='. For example, "a=b=c" splits into three parts and
				// fails, and a blank line gives one part and fails. Duplicate keys keep the last
				// value.
				string[] values = line.Split('=');
				
				if(values.Length != 2) {
					UnityEngine.Debug.LogError("Failed to parse BMConfig.config");
					settings = null;
					input.Close();
					return false;
				} else {
					settings[values[0].Trim()] = values[1].Trim();
				}
			}
			
			input.Close();
			return true;
		}
		
		protected static bool hasConfig() {
			return (settings != null);
		}
		
		internal static bool HasKey(string key) {
			if(!hasConfig()) {
				ReadConfig();
			}
			
			return (hasConfig() && settings.ContainsKey(key));
		}
		
		internal static string GetKey(string key) {
			if(!hasConfig()) {
				ReadConfig();
			}
			
			if(hasConfig()) {
				// Throws KeyNotFoundException when a config is loaded but lacks the key; "" is
				// returned only when no config is loaded.
				return settings[key];
			} else {
				return "";
			}
		}
	}
}
