// Stand-in for the Google Analytics plugin for Unity scripts (Google.analytics and its IGALogger
// interface). No analytics service is called: each hit is written to the log with Debug.Log.
using UnityEngine;

public interface IGALogger
{
	void log(string data);
	void logStartRequest(string url);
	void logSuccessfulRequest(string url);
	void logFailedRequest(string url, string error);
}

public class Google
{
	static GoogleAnalyticsTracker tracker;

	/// <summary>
	/// The tracker, made on first use.
	/// </summary>
	public static GoogleAnalyticsTracker analytics
	{
		get
		{
			if (!tracker)
			{
				tracker = ScriptableObject.CreateInstance<GoogleAnalyticsTracker>();
			}
			return tracker;
		}
	}
}

public class GoogleAnalyticsTracker : ScriptableObject
{
	public void logEvent(string page, string category, string action, string label)
	{
		Debug.Log("Analytics event: page=" + page + " category=" + category + " action=" + action + " label=" + label);
	}

	public void logEvent(string page, string category, string action, string label, int value)
	{
		Debug.Log("Analytics event: page=" + page + " category=" + category + " action=" + action + " label=" + label + " value=" + value);
	}

	public void logPageView(string page)
	{
		Debug.Log("Analytics page view: " + page);
	}
}
