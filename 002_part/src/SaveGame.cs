/*
 * Wraps Unity PlayerPrefs behind a one-time lazy init that runs before every get or set, except
 * Save and ResetAll. The init wipes all stored preferences when the stored save-format number
 * differs from globalSaveVersion. It also raises isNewVersion when the build's version string has
 * changed from a non-empty stored one. Long values are stored as strings, and GetLong falls back
 * to an int entry under the same key when no string is stored.
 */
using UnityEngine;

public class SaveGame: MonoBehaviour
{
	static bool initialized;
	static int globalSaveVersion = 6;

	public static bool isNewVersion;

	static void init()
	{
		if ( !initialized )
		{
			initialized = true;

			int gameversion = PlayerPrefs.GetInt( "gameversion" );

			// On a first run GetInt returns 0, so this branch also fires then; DeleteAll has
			// nothing to clear, and 6 gets recorded.
			if ( gameversion != globalSaveVersion )
			{
				PlayerPrefs.DeleteAll();
				PlayerPrefs.SetInt( "gameversion", globalSaveVersion );
			}

			string gameVersionString = GameState.VersionString;
			string prevVersionString = PlayerPrefs.GetString( "gameversionstring" );

			if( prevVersionString != gameVersionString )
			{
				PlayerPrefs.SetString( "gameversionstring", gameVersionString );

				// An empty previous string means nothing was recorded, or the prefs were just
				// wiped above, so only a change from a real earlier version string counts as new.
				if( prevVersionString != null && prevVersionString.Length > 0 )
				{
					isNewVersion = true;
				}
			}
		}
	}

	public static void SetInt( string key, int val, bool save = true )
	{
		init();
		PlayerPrefs.SetInt( key, val );
	}

	public static int GetInt( string key, int defaultVal )
	{
		init();
		return PlayerPrefs.GetInt( key, defaultVal );
	}
	public static void SetLong( string key, long val, bool save = true )
	{
		init();
		PlayerPrefs.SetString( key, val.ToString() );

	}

	public static long GetLong( string key, long defaultVal )
	{
		init();
		long retVal = defaultVal;
		string sVal = PlayerPrefs.GetString( key, string.Empty );
		if( sVal.Length > 0 )
		{
			retVal = long.Parse( sVal );
			return retVal;
		}

		return PlayerPrefs.GetInt( key, (int)defaultVal );
	}
	public static void Save()
	{
		PlayerPrefs.Save();
	}

	public static void ResetAll()
	{
		PlayerPrefs.DeleteAll();
	}

	/// <summary>
	/// One call handles both directions: with save true it writes val, otherwise it reads into val
	/// through ref; it returns true either way.
	/// </summary>
	public static bool SerializeItem( ref int val, string key, bool save, int defaultVal )
	{
		if( save )
		{
			SetInt( key, val, false );
			return true;
		}
		else
		{
			val = GetInt( key, defaultVal );
			return true;
		}
	}
}
