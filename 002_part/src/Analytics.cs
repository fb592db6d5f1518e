/*
 * Sends game events and page views to Google analytics in non-debug builds only, and adds the
 * prefix set once through Init to each category or page.
 */
using UnityEngine;

public class Analytics : MonoBehaviour {
    // Use this for initialization
    void Start () {
    }

    static string mCategoryPrefix = string.Empty;
    // Update is called once per frame
    void Update () {
    }

    /// <summary>
    /// Call this before tracking. Passing null turns prefixing off, while the default empty prefix
    /// adds nothing to categories.
    /// </summary>
    public static void Init( string categoryPrefix )
    {
        mCategoryPrefix = categoryPrefix;
    }

    public static void TrackEvent( string category, string action, string opt_label = null, int val = -1 )
    {
        if (UnityEngine.Debug.isDebugBuild == false)
        {
            if (Google.analytics == false)
            {
                Debug.LogError("There was a problem with Google analytics");
                return;
            }

            if (mCategoryPrefix != null)
            {
                category = mCategoryPrefix + category;
            }
            
            // The overload with a value is used only when a label is given and the value is not
            // -1, since -1 means no value.
            if ( opt_label != null && val != -1 )
            {
                Google.analytics.logEvent("RaceTheSun", category, action, opt_label, val);
            }
            else
            {
                Google.analytics.logEvent("RaceTheSun", category, action, opt_label);
            }
        }
    }

    public static void TrackPageView( string page )
    {
        if (UnityEngine.Debug.isDebugBuild == false)
        {
            // With the default empty prefix, the page "menu" becomes "/menu".
            if (mCategoryPrefix != null)
            {
                page = mCategoryPrefix + "/" + page;
            }

            Google.analytics.logPageView(page);
        }
    }
}
