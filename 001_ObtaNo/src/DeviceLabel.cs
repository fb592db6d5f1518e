/*
 * Draws one row of the device list: a header with the device's name and connection icon that, when
 * clicked, opens a tray with a cancel button and a connect or disconnect button. Draw returns the
 * row's bottom so rows can be stacked. Tweens drive height and alpha through OnUpdateHeight and
 * OnUpdateAlpha. The shared selectedID keeps only one tray open, and Remove fades a row out before
 * it drops itself from deviceList and is destroyed.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;
using ObtaNo.Devices;
using ObtaNo.IO;

public class DeviceLabel : MonoBehaviour {
	public static int padding =0;

	public static Texture2D bg;
	public static Texture2D dropBG;
	public static Texture2D connectedIcon, disconnectedIcon;

	public static Texture2D connectButton, disconnectButton, cancelButton;
    public ObtaNo.BMDevice device;
    protected bool selected = false;
	protected float lastTop =0;
	 private float height = 0; //drop down height
  	 private float buttonHeight = 55; //title bar

	public bool isOpening = false;
	public float alpha = 0;
	
	public float Height
	{
		set{
			height = value;
		}
		get{
			// Full row height is the 55-pixel header plus the tray's current open height.
			return buttonHeight+height;
		}
	}
	
	
    /// <summary>
    /// This list is shared by all rows. OnCompleteAlpha removes a row from it once the row's
    /// fade-out ends.
    /// </summary>
    public static List<DeviceLabel> deviceList;
    /// <summary>
    /// Holds the id of the most recently opened row. Other rows that see a different id close their
    /// trays.
    /// </summary>
    public static string selectedID;


    /// <summary>
    /// Real time of the last connect or disconnect press, used to ignore repeat presses within one
    /// second.
    /// </summary>
    private float lastClick =0;


    public void Init(string deviceID)
    {
		alpha = 0;
        height = 0;
        lastClick = 0;
        device = DeviceStore.GetInstance().GetDevice(deviceID);
		
		ObtaNo.BMiTween.ValueTo(gameObject, ObtaNo.BMiTween.Hash(   "from",alpha,
		                                                                   "to", 1,
		                                                                   "onupdate","OnUpdateAlpha",
		                                                                   "name", "alpha", 
		                                                                   "time", 0.5f, 
		                                                                   "ignoretimescale", true,
		                                                                   
		                                                                   "easetype", ObtaNo.BMiTween.EaseType.easeOutSine));

    }


	public void Remove()
	{
		 ObtaNo.BMiTween.ValueTo(gameObject, ObtaNo.BMiTween.Hash( "from",alpha,
		                                                                   "to", 0,
	                                                                    "oncomplete", "OnCompleteAlpha",
		                                                                   "onupdate","OnUpdateAlpha",
		                                                                   "name", "alpha", 
		                                                                   "time", 0.25f, 
		                                                                   "ignoretimescale", true,
		                                                                   "easetype", ObtaNo.BMiTween.EaseType.easeOutSine));
		
	}

    protected void closeTray()
    {
        selected = false;
        // Stopping the running height tween first keeps an opening tween from fighting the close.
        ObtaNo.BMiTween.Stop(gameObject, "height");
        ObtaNo.BMiTween.ValueTo(gameObject, ObtaNo.BMiTween.Hash( "from",height,
                                                                "to", 0,
		                                                        "onupdate","OnUpdateHeight",
                                                                "name", "height", 
                                                                "time", 0.25f, 
                                                                "ignoretimescale", true,
                                                                 "easetype", ObtaNo.BMiTween.EaseType.easeOutSine));
    }

    protected void DrawTray(bool isConnected, bool canConnect)
    {
		// Buttons react only once the row has fully faded in.
		bool highlight = alpha == 1;
		float scale = 1.18f;
        // The tray starts 12 pixels above the header's bottom edge, so the header, drawn later,
        // covers its top strip.
        GUI.BeginGroup(new Rect(20, buttonHeight-12,270, height));
    
		// The background is anchored to the tray's bottom, so it slides down as height grows.
		GUI.DrawTexture(new Rect(0, height-55 ,270, 55), dropBG);

			if (GUI.Button(new Rect(20,height-37*scale-6,83*scale,37*scale), cancelButton,"label") )
			{	
			    if(highlight)
					closeTray();
		}

		// Connect and disconnect also wait one second after the last such press, while cancel does
		// not.
		highlight = highlight && Time.realtimeSinceStartup > lastClick +1;

		// A connecting device counts as connected, so it offers disconnect, not connect.
		if(isConnected)
		{
			if( GUI.Button(new Rect(106, height - disconnectButton.height*scale - 6, disconnectButton.width*scale, disconnectButton.height*scale), disconnectButton,"label") )
			{
				if(highlight)
				{
					BMConnection.getInstance().DisconnectDevice(device);
					closeTray();
					lastClick = Time.realtimeSinceStartup;
				}
			}
		}
		else
		{
			if( GUI.Button(new Rect(106, height - connectButton.height*scale - 6, connectButton.width*scale, connectButton.height*scale), connectButton,"label") )
			{
				if(highlight)
				{
					// When canConnect is false, the press does nothing.
					if(canConnect)
					{
						BMConnection.getInstance().ConnectDevice(device);
						closeTray();
						lastClick = Time.realtimeSinceStartup;
					}
				}
			}
		}
		
		GUI.EndGroup();
		
	}
	
	
    public float Draw(float top, bool canConnect)
    {
		float currentTop = top;
		// Upward moves are eased, covering 60% of the gap per call, while downward moves jump at
		// once. Moving from lastTop 200 to top 100, the row draws at 200 - 100 * 0.4 = 160, then
		// at 136.
		if(lastTop > top)
		{
			currentTop=lastTop- (lastTop-currentTop)*0.4f;
			
		}
			
	
        Texture2D logo = disconnectedIcon;
        bool isConnectedOrConnecting = false;
        if (device.GetConnectionState() == ConnectionState.CONNECTED)
        {
            logo = connectedIcon;
            isConnectedOrConnecting = true;
        }
        if (device.GetConnectionState() == ConnectionState.CONNECTING)
        {
            logo = connectedIcon;
            isConnectedOrConnecting = true;
        }

        GUI.BeginGroup(new Rect(20, currentTop, 332, Height));

        // The tray is drawn before the header, so the header paints over it.
        if (height > 0)
        {
            DrawTray(isConnectedOrConnecting, canConnect);
        }

        // Another row has been opened since this one. Because closeTray clears selected, this
        // fires only once.
        if (selected && selectedID != device.GetDeviceId())
        {
            closeTray();
        }
        
        if (GUI.Button(new Rect(0, 0,332, 55), bg,"label"))
        {
            if (false == selected)
            {
				// isOpening stays true until the open tween completes in OnCompleteHeight.
				isOpening = true;
                selected = true;
                selectedID = device.GetDeviceId();


                ObtaNo.BMiTween.Stop(gameObject, "height");
                // The tray opens to the full height of its background texture.
                ObtaNo.BMiTween.ValueTo(gameObject, ObtaNo.BMiTween.Hash( "from",height,
                                                                "to", dropBG.height,
                                                                "oncomplete","OnCompleteHeight", //using unity camelcase for method naming convention (against iTween convention).
		                                                        "onupdate","OnUpdateHeight",
                                                                "name", "height", 
                                                                "time", 0.25f, 
                                                                "ignoretimescale", true,
                                                                 "easetype", ObtaNo.BMiTween.EaseType.easeOutSine));
            }
            else
            {
                closeTray();
            }
         
        }
        

        GUI.DrawTexture(new Rect(6, 4, logo.width, logo.height), logo);
        GUI.Label(new Rect(54, 18, 300, 55), device.GetDeviceName());

        GUI.EndGroup();
		lastTop = currentTop;
        // Returns the row's bottom edge, including any open tray, to serve as the next row's top.
        return currentTop + Height;
    }
    public void OnCompleteHeight()
    {
		isOpening= false;
    }

    public void OnUpdateHeight(float amt)
    {
        height = amt;
    }

    public void OnUpdateAlpha(float amt)
	{

		alpha = amt;
	}
	
	public void OnCompleteAlpha()
	{
		deviceList.Remove(this);
		Destroy(gameObject);
    } 
}
