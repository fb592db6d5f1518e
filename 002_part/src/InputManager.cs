/*
 * Single source of thruster input and "any key" for the game, built on static state that outlives
 * scene loads. Awake creates the ObtaNo or OSC prefab according to Config. ObtaNo callbacks place
 * connected touch devices into five slots and switch each device's layout between menu and game.
 * GetButton maps a thruster name to a slot id, then asks, in order, a Bot if the scene has one,
 * the device in that slot, the OSC inputs, and finally Unity's Input buttons.
 */
using UnityEngine;
using ObtaNo;
using ObtaNo.IO;
using ObtaNo.Devices;

public class InputManager : MonoBehaviour 
{
	public GameObject oscInputPrefab;
	public GameObject obtaNoPrefab;

	/// <summary>
	/// Slot index equals thruster id 0..4.
	/// </summary>
	private static TouchDevice[] devices = new TouchDevice[5];
	/// <summary>
	/// This gives the order in which slots are filled as devices connect: the first goes to slot 0,
	/// then 4, 1, 3 and finally 2.
	/// </summary>
	private static int[] deviceMapping = new int[]{ 0, 4, 1, 3, 2 };

	/// <summary>
	/// Set per scene by Start and OnLevelWasLoaded. When non-null it replaces all human input in
	/// GetThruster.
	/// </summary>
	private static Bot bot;

	/// <summary>
	/// Assigned only when Awake instantiates the OSC prefab itself.
	/// </summary>
	private static OSCInput oscInput;

	/// <summary>
	/// Only one input source is checked: ObtaNo wins over OSC, and the keyboard is used only
	/// when both are off.
	/// </summary>
	public static bool anyKey
	{
		get
		{
			if(Config.Get<bool>(Config.Property.ObtaNoEnabled))
			{
				// Any touch on any connected device counts.
				for(int i = 0; i < devices.Length; i ++)
				{
					if(devices[i] != null)
					{
						if(devices[i].touchCount > 0)
						{
							return true;
						}
					}
				}
			}
			else if(Config.Get<bool>(Config.Property.OscInputEnabled))
			{
				for(int i = 0; i < oscInput.inputs.Length; i ++)
				{
					if(oscInput.inputs[i])
					{
						return true;
					}
				}
			}
			else
			{
				if(Input.anyKey)
				{
					return Input.anyKey;
				}
			}

			return false;
		}
	}

	private void Awake()
	{
		if(Config.Get<bool>(Config.Property.ObtaNoEnabled))
		{
			//create obtano only if it isn't already in the scene
			if(!FindObjectOfType(typeof(BMConnection)))
			{
				GameObject obtaNoInstance = Instantiate(obtaNoPrefab) as GameObject;
				obtaNoInstance.transform.parent = transform.parent;
				// Callbacks are subscribed only on the path that creates the ObtaNo instance, so
				// they are wired once.
				BMConnection.getInstance().DeviceStateChange += OnDeviceStateChange;
				BMControlScheme.Instance.OnDeviceLayoutCreated += OnDeviceLayoutCreated;
				//set the minimum required version for ObtaNo to run on
				SettingsManager.SetRequiredVersion(new System.Version(1, 2, 0));
			}
		}

		if(Config.Get<bool>(Config.Property.OscInputEnabled))
		{
			if(!FindObjectOfType(typeof(OSCInput)))
			{
				GameObject obtaNoInstance = Instantiate(oscInputPrefab) as GameObject;
				obtaNoInstance.transform.parent = transform.parent;

				// The prefab is expected to carry an OSCInput component, which reads its host and
				// ports from Config in its own Start.
				oscInput = obtaNoInstance.GetComponent<OSCInput>();
			}
		}
	}

	private void Start()
	{
		// If the scene has no Bot, this stays null and player input is used.
		bot = FindObjectOfType(typeof(Bot)) as Bot;
	}
	
	/// <summary>
	/// called when a new level is loaded
	/// </summary>
	/// <param name="lvlId">the index of the currently level</param>
	private void OnLevelWasLoaded(int lvlId)
	{
		// The Bot belongs to the scene just loaded, so it is found again. Each connected device
		// with a layout is then switched to the menu layout if a MenuGUI exists, or to its game
		// layout otherwise, and its updated scheme is sent.
		bot = FindObjectOfType(typeof(Bot)) as Bot;

		for(int i = 0; i < devices.Length; i ++)
		{
			if(devices[i] != null && BMControlScheme.Instance.HasLayoutForDevice(devices[i]))
			{
				BMControlLayout layout = BMControlScheme.Instance.GetLayoutForDevice(devices[i]);
				if(FindObjectOfType(typeof(MenuGUI)))
				{
					SetLayoutMenu(layout);
				}
				else
				{
					SetLayoutGame(devices[i], layout);
				}
				BMConnection.getInstance().UpdateControlScheme(devices[i]);
			}
		}
	}

	#region ObtaNo

	public void OnDeviceStateChange (INetConnection connection, BMDevice device, ConnectionState fromState, ConnectionState toState)
	{
		switch (toState)
		{
		case ConnectionState.Initializing:
			{
				break;
			}
		case ConnectionState.Connected:
			{
				for(int i = 0; i < devices.Length; i++)
				{
					// Each new device takes the first empty slot in mapping order. With all five
					// filled, it is not stored. A device that is not a TouchDevice becomes null
					// and leaves the slot empty.
					if(devices[deviceMapping[i]] == null)
					{
						devices[deviceMapping[i]] = device as TouchDevice;
						break;
					}
				}
				break;
			}
		case ConnectionState.Disconnected:
			{
				for(int i = 0; i < devices.Length; i ++)
				{
					// Only the slot holding this exact device is cleared, so thruster ids of the
					// other devices stay the same.
					if(devices[i] == device)
					{
						devices[i] = null;
						break;
					}	
				}
				break;
			}
		}
	}

	/// <summary>
	/// The scene decides the layout: a MenuGUI present means the menu layout.
	/// </summary>
	void OnDeviceLayoutCreated (BMDevice device, BMControlLayout layout)
	{
		if (FindObjectOfType(typeof(MenuGUI)))
		{
			SetLayoutMenu(layout);
		}
		else
		{
			SetLayoutGame(device, layout);
		}
	}

	/// <summary>
	/// sets the layout for the menu
	/// </summary>
	/// <param name="layout">the layout to adjust</param>
	void SetLayoutMenu(BMControlLayout layout)
	{
		// Display names are 1-based, so slots 0..4 map to "thruster1".."thruster5", and all five
		// are hidden in the menu.
		for(int i = 0; i < devices.Length; i ++)
		{
			BMDisplayObject disObject = layout.GetDisplayObject("thruster"+(i+1));
			disObject.hidden = true;
		}
		BMDisplayObject rocket = layout.GetDisplayObject("rocket");
		rocket.hidden = true;
		
		BMDisplayObject start = layout.GetDisplayObject("start");
		start.hidden = false;
	}
	
	/// <summary>
	/// sets the layout for the specified level
	/// </summary>
	/// <param name="device">the device to set the layout for</param>
	/// <param name="layout">the layout to adjust</param>
	void SetLayoutGame(BMDevice device, BMControlLayout layout)
	{
		// The display only reveals the thruster tied to this device's slot, so a device in slot 4
		// shows "thruster5". The other thruster objects keep whatever state they had.
		for(int i = 0; i < devices.Length; i ++)
		{
			if(devices[i] == device)
			{
				BMDisplayObject disObject = layout.GetDisplayObject("thruster"+(i+1));
				disObject.hidden = false;
				BMDisplayObject rocket = layout.GetDisplayObject("rocket");
				rocket.hidden = false;
				BMDisplayObject start = layout.GetDisplayObject("start");
				start.hidden = true;
			}
		}
	}

	public static void VibrateAll()
	{
		// Vibration exists only for ObtaNo devices. With ObtaNo off, this does nothing.
		if(!Config.Get<bool>(Config.Property.ObtaNoEnabled))
		{
			return;
		}

		foreach(BMDevice device in BMConnection.ControllerDevices)
		{
			BMConnection.getInstance().Vibrate(device);
		}
	}

	#endregion

	/// <summary>
	/// "Thruster 1".."Thruster 5" map to ids 0..4. Any other name returns false.
	/// </summary>
	public static bool GetButton(string button)
	{
		if(button == "Thruster 1")
		{
			return GetThruster(0, button);
		}

		if(button == "Thruster 2")
		{
			return GetThruster(1, button);
		}

		if(button == "Thruster 3")
		{
			return GetThruster(2, button);
		}

		if(button == "Thruster 4")
		{
			return GetThruster(3, button);
		}

		if(button == "Thruster 5")
		{
			return GetThruster(4, button);
		}

		return false;
	}

	static bool GetThruster(int id, string buttonName)
	{
		if(bot)
		{
			return bot.GetThruster(id);
		}

		if(Config.Get<bool>(Config.Property.ObtaNoEnabled))
		{
			// An empty slot falls through to OSC and then to the keyboard, so a missing device
			// doesn't block other input.
			if(devices[id] != null)
			{
				return devices[id].touchCount > 0;
			}
		}

		if(Config.Get<bool>(Config.Property.OscInputEnabled))
		{
			// isConnected becomes true only after OSCInput's Start has registered its handlers.
			if(oscInput.isConnected)
			{
				return oscInput.inputs[id];
			}
		}

		// Here buttonName is looked up as a button name in Unity's input settings.
		return Input.GetButton(buttonName);
	}
}
