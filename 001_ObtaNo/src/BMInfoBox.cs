/*
 * Shows a popup drawn with immediate-mode GUI. Show puts the component on a new GameObject, and
 * Start fades a full-screen backdrop in over half a second, then fades the box itself in after a
 * short real-time delay. Both fades run through BMiTween, which calls OnUpdateBG and OnUpdateAlpha
 * by name to write bgAlpha and alpha. OnGUI reads those two values every frame to draw. The static
 * textures must be set before the first draw, as BMAssets.Awake does.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class BMInfoBox : MonoBehaviour
{
    /// <summary>
    /// Holds the live popup so Show can refuse to open a second one.
    /// </summary>
    protected static BMInfoBox instance;
    protected ObtaNo.BMDevice device;
    protected string message;

    public static Texture2D FullScreenBG;
    public static Texture2D background;
    public static Texture2D closeButton;
    public static Font font;
    public static GUIStyle style;

    /// <summary>
    /// Both opacities start at 0, so nothing is drawn until the tweens begin; alpha is the box,
    /// bgAlpha the backdrop.
    /// </summary>
    protected float alpha = 0.0f;
    protected float bgAlpha = 0.0f;

    public static void Show()
    {
        if (instance != null) return;

        //disable BMDevicesAvailable if it's visible
        BMDevicesAvailable.Instance.hide();

        // The popup lives on a bare new GameObject, and destroying that object removes it.
        GameObject go = new GameObject();
        instance = go.AddComponent<BMInfoBox>();
    }

    protected void Start()
    {
        ObtaNo.BMiTween.ValueTo(gameObject, ObtaNo.BMiTween.Hash(
                                    "from", bgAlpha, "to", 1,
                                    "onupdate", "OnUpdateBG",
                                    "name", "bgAlpha",
                                    "time", 0.5f,
                                    "ignoretimescale", true,
                                    "easetype", ObtaNo.BMiTween.EaseType.easeOutSine
                                ));
        // The box fade starts 0.35 s after the backdrop fade, so the two 0.5 s fades overlap by
        // 0.15 s.
        StartCoroutine(delayAlpha(0.35f, 1.0f));
    }

    /// <summary>
    /// Destroys the object at once, with no fade-out.
    /// </summary>
    protected void Hide()
    {
        //start listening for new connections
        BMConnection.getInstance().hasFatalError = false;

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Waits on real time rather than scaled time, so the delay still ends while the game is
    /// paused, matching the tweens' ignoretimescale setting.
    /// </summary>
    protected IEnumerator delayAlpha(float delay, float target)
    {

        float st = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < st + delay)
        {
            yield return new WaitForEndOfFrame();
        }

        ObtaNo.BMiTween.ValueTo(gameObject, ObtaNo.BMiTween.Hash(
                                    "from", alpha, "to", target,
                                    "onupdate", "OnUpdateAlpha",
                                    "name", "alpha",
                                    "time", 0.5f,
                                    "ignoretimescale", true,
                                    "oncomplete", "OnCompleteAlpha",
                                    "easetype", ObtaNo.BMiTween.EaseType.easeOutSine
                                ));

        yield return null;
    }

    public void OnGUI()
    {
        // A lower depth draws on top of OnGUI scripts that use a higher depth.
        GUI.depth = -1000;
        drawWindow(0);
    }

    protected void drawWindow(int id)
    {
        int width = background.width;
        int height = background.height;
        // The close button sits 10 px right and 15 px down from the box's top-left corner. For
        // example, on a 1024x768 screen with a 400x500 box it lands at (322, 149).
        float closeLeft = (Screen.width - width) * 0.5f + 10;
        float closeTop = (Screen.height - height) * 0.5f + 15;

        // Skips drawing while both fades are still at zero, such as in the frames before the
        // tweens start.
        if (alpha == 0.0 && bgAlpha == 0.0f)
        {
            return;
        }

        //Scale up as the box fades in
        float scale = (alpha * 0.10f) + 0.9f;
        GUI.color = new Color(1, 1, 1, bgAlpha);
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), FullScreenBG);
        // The scale runs from 0.9 at alpha 0 to 1.0 at alpha 1, giving 0.95 at alpha 0.5. It
        // pivots on the screen center so the box grows in place, and the matrix also applies to
        // the close button drawn after EndGroup.
        GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
        GUI.depth = -1001;
        GUI.color = new Color(1, 1, 1, alpha);
        GUI.BeginGroup(new Rect((Screen.width - width) * 0.5f, (Screen.height - height) * 0.5f, width, height));
        GUI.DrawTexture(new Rect(0, 0, width, height), background);

        // An empty button with the label style acts as an invisible hit area over part of the
        // background texture. Its position is in group coordinates, relative to the box's corner.
        if (GUI.Button(new Rect(60, 340, 250, 70), "", "label"))
        {
            Application.OpenURL("http://www.controllerapp.example/getApp");
        }

        GUI.EndGroup();

        if (GUI.Button(new Rect(closeLeft, closeTop, closeButton.width, closeButton.height), closeButton, "label"))
        {
            Hide();
        }
    }

    protected void OnUpdateBG(float amt)
    {
        bgAlpha = amt;
    }

    protected void OnUpdateAlpha(float amt)
    {
        alpha = amt;
    }

    /// <summary>
    /// BMiTween calls this when the alpha tween ends; Start only tweens alpha toward 1, so the
    /// destroy happens only if a tween ran to 0.
    /// </summary>
    protected void OnCompleteAlpha()
    {
        // A box faded out to nothing is gone.
        if (alpha == 0) Destroy(gameObject);
    }
}
