using UnityEngine;

/// <summary>
/// The game's side of the web portal's API. isConnected is set once the portal's API has loaded;
/// off the portal nothing sets it, and stats go to the page only while connected.
/// </summary>
public static class Kongregate
{
	public static bool isConnected;

	public static void SubmitStat(string statName, int value)
	{
		if (isConnected)
		{
			Application.ExternalCall("kongregate.stats.submit", statName, value);
		}
	}
}
