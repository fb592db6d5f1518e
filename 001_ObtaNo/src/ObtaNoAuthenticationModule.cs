/*
 * Unity component that, on Start, queries the registry's verification endpoint with the app ID and
 * developer key and reports the outcome through two events. An empty response body counts as
 * success. Any other body is read as an error page whose first h1 text becomes the message. The
 * latest Awake sets the static instance.
 */
using System.Collections;
using UnityEngine;
using ObtaNo;
using ObtaNo.Util.Logging;

public delegate void AuthenticationComplete(System.Boolean result);
public delegate void AuthenticationError(string errorMessage);

public class ObtaNoAuthenticationModule : MonoBehaviour
{
	
	static ILogger logger = LoggerFactory.GetLogger ("ObtaNoAuthenticationModule");
	
	public static ObtaNoAuthenticationModule instance;

    public string appID;
    public string devKey;

    /// <summary>
    /// Starts true, so the app counts as verified until a response body reports failure; a request
    /// error only logs and leaves it unchanged.
    /// </summary>
    private bool isAppVerfied = true;

    public event AuthenticationComplete AuthenticationCompleteEvent;
    public event AuthenticationError AuthenticationErrorEvent;

	public void Awake ()
	{
		instance = this;
	}
	
	public static ObtaNoAuthenticationModule Instance
	{
		get
		{
			return instance;
		}
	}

    public bool IsAppVerified 
    {
        get 
        {
            return isAppVerfied;
        }
    }

    public void Start()
    {
        // The check runs as a coroutine, so its result arrives on a later frame through the
        // events.
        StartCoroutine(CheckWebService());
    }
	
	public void LogStat(StatTypes statType, params object[] parameters) {
	}

    IEnumerator CheckWebService()
    {

		string baseURL = "http://" + SettingsManager.GetRegistryURL() + ":8080/bmregistry/BMVerify?app=" + appID + "&devKey=" + devKey;
        WWW www = new WWW(baseURL);
        yield return www;

        if (www.error != null)
        {
            logger.Error("Error in getting data: " + www.error);
        }
        else
        {	
            if (www.data.ToString().Length > 0)
            {
				
                string message = www.data.ToString();
                int firstH1 = message.IndexOf("<h1>") + 4;
                int lastH1 = message.IndexOf("</h1>");

                // Example: "<h1>Bad key</h1>" gives firstH1 4 and lastH1 11, so the message is
                // "Bad key".
                message = message.Substring(firstH1, lastH1 - firstH1);

                logger.Error("Authentication request failed with message: " + message);
                isAppVerfied = false;
                if (AuthenticationErrorEvent != null)
                {
                    AuthenticationErrorEvent(message);
                }
            }
            else
            {
                // Successful
                logger.Debug("Successful authentication");
                isAppVerfied = true;
                if (AuthenticationCompleteEvent != null)
                {
                    AuthenticationCompleteEvent(isAppVerfied);
                }
            }
        }
       yield return null;
       
    }
}
