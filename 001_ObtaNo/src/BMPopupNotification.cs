/*
 * Shows short-lived toast messages stacked out from a start point, each as its own object under
 * the connection object. Show caps how many are alive, records the new one in a shared list and
 * places it, and each toast's index in that list decides its position. After 4 or 8 seconds a
 * toast fades out and removes itself from the list, and the remaining toasts slide into the freed
 * slots.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;

public class BMPopupNotification : MonoBehaviour
{
	public static Texture2D infoIcon;
	public static Texture2D connectIcon, disconnectIcon,errorIcon;
	protected static GUIStyle style;

	public string msg;
	public BMNotificationType type;

	protected float alpha=0f;
	/// <summary>
	/// Order in this list is the stacking order, and index 0 sits at the start position.
	/// </summary>
	protected static List<BMPopupNotification> notifications = new List<BMPopupNotification>();
	protected static float yDirection =-1;
	protected static float xDirection =0;
	public static float startPositionY =20;
	public static float startPositionX =20;
	protected static float width =200;
	protected static float height =60;
	protected static int maxNotifications = 8; 

	public static void Show(string msg)
	{
		BMPopupNotification.Show (msg, BMNotificationType.INFO);
	}

	public static void Show(string msg, BMNotificationType type)
	{
		// At eight live toasts, further messages are dropped, not queued.
		if(maxNotifications <= notifications.Count)
	    	return;

		GameObject go = new GameObject();
		go.transform.parent = BMConnection.getInstance ().transform;
		BMPopupNotification notification = go.AddComponent<BMPopupNotification>();
		notifications.Add(notification);

		notification.ShowNotification(msg, type);
	}

	public void Start()
	{
		if (style == null) {
			style = new GUIStyle ();
			style.wordWrap = true;
			style.normal.textColor = Color.white;
			style.alignment = TextAnchor.UpperLeft;
			style.padding = new RectOffset ( 5,5,5,5);
		}
	}

	public static void SetDirection(float x, float y)
	{
		yDirection =y;
		xDirection = x;
	}


	protected static void Remove(BMPopupNotification notification)
	{
		notifications.Remove (notification);
		foreach (BMPopupNotification noti in notifications) {
			noti.UpdatePosition(false);
		}
	}

	protected static void PositionNotification()
	{

	}

	public void UpdatePosition(bool immediate)
	{
		int i = notifications.IndexOf (this);
		if (immediate) {
			// Each slot is offset by the toast size plus a 5-pixel gap along the direction. With
			// SetDirection(0, 1), index 2 lands at (20, 20 + 2 * 65) = (20, 150).
			transform.position = new Vector3 (startPositionX + (float)i * (width + 5.0f)*xDirection, startPositionY + (float)i * (height + 5.0f) *yDirection, 0);
		} else {
			// Toasts that shift after a removal slide to their new slot over one second.
			ObtaNo.BMiTween.MoveTo (gameObject, new Vector3 (startPositionX + (float)i * (width + 5.0f)*xDirection, startPositionY + (float)i * (height + 5.0f) *yDirection, 0), 1.0f);
		}
	}

	protected void ShowNotification(string msg, BMNotificationType type)
	{
		// A new toast is placed at once before it fades in, so it never slides into place.
		UpdatePosition (true);
		
		this.msg = msg;
		this.type = type;


		ObtaNo.BMiTween.ValueTo(gameObject, ObtaNo.BMiTween.Hash("from",alpha,
           								"to", 1.0f,
          						 		"onupdate", "updateAlpha"));

		StartCoroutine(Fade());
	}

	protected IEnumerator Fade()
	{

		// Errors stay eight seconds before fading and every other type four. This wait follows the
		// game's time scale.
		yield return new WaitForSeconds(type==BMNotificationType.ERROR?8:4);
		
		ObtaNo.BMiTween.ValueTo(gameObject, ObtaNo.BMiTween.Hash("from",alpha,
           								"to", 0f,
		           						"onupdate", "updateAlphaFade"));

	}

	public void updateAlpha(float alpha)
	{
		this.alpha=alpha;
	}

	public void updateAlphaFade(float alpha)
	{
		this.alpha=alpha;
		// The toast is unlisted and destroyed only when the fade-out reaches exactly zero, and the
		// others then close the gap.
		if(alpha == 0)
		{
			Remove(this);
			Destroy(gameObject);
		}
	}

    public void OnGUI()
    {
		GUI.depth =-1004;
		// INFO and any type not matched below use the info icon.
		Texture2D icon = infoIcon;
		if(type == BMNotificationType.ERROR)
			icon = errorIcon;
		else if(type == BMNotificationType.DISCONNECT)
			icon = disconnectIcon;
		else if(type == BMNotificationType.CONNECT)
			icon = connectIcon;

		GUI.color = new Color(1, 1, 1, alpha);
        // The transform position set by UpdatePosition is used directly as GUI screen coordinates.
        Vector3 pos = this.transform.position;

        GUI.BeginGroup(new Rect(pos.x, transform.position.y, width, height));
        GUI.Box(new Rect(0, 0, width, height), "");
        GUI.DrawTexture(new Rect(5, 5, 25, 25), icon);
        GUI.Label(new Rect(35, 0, width - 35, height), msg, style);
        GUI.EndGroup();
    }


}
