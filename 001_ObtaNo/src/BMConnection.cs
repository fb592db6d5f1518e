/*
 * Runs one persistent component that opens a socket connection, registers a host device with a
 * discovery registry, and admits touch controller devices up to a set limit. Awake keeps a single
 * instance. Start checks the app ID, sets up popups and settings, picks a random host id, and then
 * calls Setup. Setup builds the connection and, once per process, the host device, its byte
 * channel and the DeviceManager. Devices found by DeviceManager go through DM_DeviceAdded and
 * ConnectDevice. State changes then drive OnDeviceConnected and OnDeviceDisconnected, which keep
 * the static ControllerDevices list, the registry and notifications in step. Remote calls go out
 * through the host device's MessageHandler, and layouts are sent as bytes on channel 5.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using System.Net;
using System.Net.Sockets;

using ObtaNo;
using ObtaNo.IO;
using ObtaNo.Discovery;
using ObtaNo.Devices;
using ObtaNo.Util;
using ObtaNo.Util.Logging;

/// <summary>
/// Start reads the authentication module with GetComponent, so this attribute makes sure it exists
/// on the same GameObject.
/// </summary>
[RequireComponent(typeof(ObtaNoAuthenticationModule))]
[RequireComponent(typeof(BMDevicesAvailable))]

public class BMConnection : MonoBehaviour
{
    public Texture2D bmLogo;
    public Texture2D bmLogoWithDevice;
    public Texture2D bmLogoError;
    public Texture2D bmLogoWithConnection;
    public Texture2D bmLogoColor;
    public Texture2D infoIcon;
    public Texture2D errorIcon;
    public Texture2D connectIcon;
    public Texture2D disconnectIcon;

    public string ApplicationName = "ObtaNo App";
    /// <summary>
    /// DM_DeviceAdded kills a newly found device once ControllerDevices holds this many. With the
    /// default of 1, a second device is refused while one is connected.
    /// </summary>
    public int DevicesAllowed = 1;
    public LogLevel LoggingLevel = LogLevel.DEBUG;

    protected bool AutoDisplayOnAvailable = true;

    /// <summary>
    /// This list is static, so it outlives scene loads and is shared by every copy of the
    /// component. OnDeviceConnected adds to it and OnDeviceDisconnected removes from it, while
    /// Reconnect and ReleaseControllingDevices empty it.
    /// </summary>
    public static List<TouchDevice> ControllerDevices = new List<TouchDevice>();

    /// <summary>
    /// Returns the first entry, or null when the list is empty. Null is what the rest of the class
    /// reads as "no controller".
    /// </summary>
    public static TouchDevice ControllerDevice
    {
        get
        {
            if (ControllerDevices.Count > 0) { return ControllerDevices[0]; }

            return null;
        }
    }

    protected ObtaNo.Discovery.SocketDiscoveryService registryServer;
    protected ObtaNo.IO.SmartConnection connection;
    private static BMConnection instance = null;
    /// <summary>
    /// Set by ReleaseControllingDevices and read by resetDevice 1.5 seconds later, after the list
    /// has already been cleared.
    /// </summary>
    private TouchDevice deviceToReset;

    /// <summary>
    /// Static and created only once, inside the brassInitialized block, so the same host device is
    /// reused after Reconnect.
    /// </summary>
    private static UnityDevice unityDevice;
    protected static TouchDevice dToConnect;

    private static DeviceManager DM = null;

    protected string deviceId = "";
    protected string portalId = "";

    protected bool keyboardControl = true;
    public bool ForceWebDetection = true;

    private ByteChannel byteChannel;
    private object messageClient = null;
    protected Rect buttonRect = new Rect();
    /// <summary>
    /// Capability bit flags for each device, filled by setCapabilities and dropped when that device
    /// disconnects.
    /// </summary>
    private Dictionary<BMDevice, int> capabilities = new Dictionary<BMDevice, int>();

    protected bool iconIsNotifying = false;
    protected Vector2 iconOffset = Vector2.zero;
    public Vector2 LogoPosition = new Vector2(10, 10);
    protected bool buttonVisible = true;
    

    private Vector2 scrollP = Vector2.zero;
    public bool showLog = false;

    private bool debugMode = true;

    private string outD = "";

    public bool hasFatalError = false;
    public static string fatalErrorMsg = "";

    public object MessageHandler
    {
        get { return messageClient; }
        set { messageClient = value; }
    }

    public Rect ButtonRect { get { return buttonRect; } }

    public bool DebugMode
    {
        get { return debugMode; }
        set { debugMode = value; }
    }    

    private static ObtaNo.Util.Logging.ILogger logger = new UnityLogger();

    /// <summary>
    /// Lets the host-device and discovery setup in Setup run only once per process. Later Setup
    /// calls, such as the one from startupConnection, only rebuild the connection.
    /// </summary>
    private static bool brassInitialized = false;

    /// <summary>
    /// Returns the cached instance. If there is none, it searches the scene, and when nothing is
    /// found it logs an error and returns null.
    /// </summary>
    public static BMConnection getInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType(typeof(BMConnection)) as BMConnection;
            if (!instance)
            {
                logger.Error("There needs to be one active ObtaNoDetection script on a GameObject in your scene.");
            }
        }
        return instance;
    }

    public event ObtaNo.IO.DeviceConnectionStateEvent DeviceStateChange;
    public event BMStatusEventDelegate BMStatusChange;
    public event ObtaNo.IO.ServerErrorEvent ServerError;

    public event CapabilitiesReceivedHandler CapabilitiesReceived;

    protected void Awake()
    {
        // A second copy destroys its own GameObject at once, so the first copy, kept across scenes
        // by DontDestroyOnLoad, stays the only one.
        if (instance != null)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            LoggerFactory.LogLevel = LoggingLevel;

            instance = this;
            DontDestroyOnLoad(this.gameObject);

            // The logo is 117 by 47 pixels, and its y is measured up from the screen bottom. For
            // example, a screen height of 600 with LogoPosition (10,10) gives y = 600 - 10 - 47 =
            // 543, which puts the logo's lower edge 10 pixels above the bottom.
            buttonRect = new Rect(LogoPosition.x, Screen.height - LogoPosition.y - 47, 117, 47);
        }            
    }
    
    protected void ThrowError(string msg, bool isFatal)
    {
        // Passing false for isFatal clears the error flag, but the message is still replaced.
        hasFatalError = isFatal;
        fatalErrorMsg = msg;
    }

    public void Setup()
    {
        // The policy check applies to web players, or to any platform when ForceWebDetection is
        // true.
        bool shouldUsePolicyServer = ForceWebDetection
            || Application.platform == RuntimePlatform.OSXWebPlayer
            || Application.platform == RuntimePlatform.WindowsWebPlayer;

        logger.Info("Setting up ObtaNo: {0}", Application.platform);

        if (connection == null)
        {
            connection = new SmartConnection(9049, 9013);
        }

        // The connection object survives earlier Setup calls, so its events are cleared before
        // both handlers are attached again.
        connection.clearEvents();
        
        connection.DeviceStateChange += new DeviceConnectionStateEvent(OnDeviceStateChange);
        connection.ServerError += new ServerErrorEvent(OnServerError);

        // If the connection cannot be established, brassInitialized stays false, so a later Setup
        // call attempts the full host setup again.
        if (!connection.EstablishConnection()) { return; }
        
        if (!brassInitialized)
        {
            brassInitialized = true;

            logger.Debug("SET DEVICE ID: " + deviceId);

            // The host device takes deviceId as it stands now, so SetHostId must come before the
            // first successful Setup. Start assigns a random id first.
            unityDevice = new UnityDevice(ApplicationName, deviceId);
            connection.ConnectDevice(unityDevice);

            byteChannel = new ByteChannel();
            unityDevice.AddChannel(byteChannel);

            // Messages arriving for the host device are handed to this component.
            unityDevice.MessageHandler.Client = this;

            // The registry address is the first address returned for a fixed host name, used on
            // port 8088. GetHostEntry throws if the name cannot be resolved, and an empty address
            // list would make the [0] index throw.
            System.Net.IPHostEntry ipHostEntry = System.Net.Dns.GetHostEntry("registry.service.example");
            System.Net.IPAddress[] IPAddresses = ipHostEntry.AddressList;

            SocketDiscoveryService.RegistryServiceAddress = new BMAddress(IPAddresses[0].ToString(), 8088, 8088);

            bool usingFlash = Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor;

            // Discovery starts on iPhone, or when no policy check is needed, or when the policy
            // fetch from the registry on port 843 succeeds, or in the editor. Because of
            // short-circuiting, the fetch is only attempted on non-iPhone platforms that need the
            // check.
            if (Application.platform == RuntimePlatform.IPhonePlayer || (!shouldUsePolicyServer || 
                Security.PrefetchSocketPolicy(SocketDiscoveryService.RegistryServiceAddress.address.ToString(), 843) || usingFlash))
            {
                registryServer = new SocketDiscoveryService(unityDevice);
                DM = DeviceManager.GetInstance().Initialize(registryServer);
                // Both handlers are attached before DM.Start, so devices found immediately still
                // reach DM_DeviceAdded.
                DM.DeviceAdded += DM_DeviceAdded;
                DM.DeviceKilled += DM_DeviceKilled;

                DM.Start();
            }
            else
            {
                // On this branch no discovery runs, and brassInitialized is already true, so later
                // Setup calls do not retry it.
                logger.Error("FAILED TO GET POLICY" + SocketDiscoveryService.RegistryServiceAddress.address.ToString());
                BMNotification.Show("Failed to get policy from Registry", BMNotificationType.ERROR);
            }
        }        
    }

    public void SetHostId(string id)
    {
        deviceId = id;
        logger.Debug("Set the host ID: " + id);
    }

    public void SetPortalId(string id)
    {
        portalId = id;
        logger.Debug("Set the portal ID: " + id);
    }

    public string GetPortalId()
    {
        return portalId;
    }

    protected IEnumerator Start()
    {
        ObtaNoAuthenticationModule bmt = GetComponent<ObtaNoAuthenticationModule>();

        // An empty app ID stops startup here, and Setup is never called.
        if (bmt.appID == "")
        {
            logger.Error("No authentication data found for ObtaNo.  Please complete the registration form on the ObtaNo prefab.");
            yield break;
        }
        
        BMPopupNotification.startPositionX = LogoPosition.x;
        // Popups start 120 pixels above the bottom, measured from the same LogoPosition as the
        // logo.
        BMPopupNotification.startPositionY = Screen.height  - LogoPosition.y - 120;

        BMPopupNotification.infoIcon = infoIcon;
        BMPopupNotification.errorIcon = errorIcon;
        BMPopupNotification.disconnectIcon = disconnectIcon;
        BMPopupNotification.connectIcon = connectIcon;
        
        SettingsManager.UID = bmt.appID;
        SettingsManager.isSeriouslyFunControlled = true;
        SettingsManager.WRITE_BUFFER_SIZE = 1024;
        
        LoggerFactory.SetLogger(logger);

        logger.Debug("Incoming src: {0}", Application.srcValue);

        // Range with ints excludes the maximum, so ids run from UnityPlayer0 to
        // UnityPlayer19999999.
        deviceId = "UnityPlayer" + UnityEngine.Random.Range(0, 20000000);

        // When the page's source value asks for ids, the page is called instead and this method
        // returns without calling Setup.
        if (Application.srcValue.Length > 0 && Application.srcValue.Contains("requestIds"))
        {
            Application.ExternalCall("bmRequestIds", new object[] { "" });
            yield break;
        }

        Setup();
    }

    public void onKillEvent(string deviceId)
    {
        KillDevice(deviceId);
    }

    public void KillDevice(string deviceId)
    {
        // An id missing from the DeviceStore is ignored.
        BMDevice device = DeviceStore.GetInstance().GetDevice(deviceId);
        
        if (device != null)
        {
            connection.KillDevice(device);
        }
    }

    public void ShowSlotId(int slot) {
        BMSlotDisplay.Instance.DisplaySlotColor(slot);
    }

    private void DM_DeviceKilled(BMDevice device) { }    

    private void DM_DeviceAdded(BMDevice device)
    {
        // Only connected devices are counted, since the list grows in OnDeviceConnected. Devices
        // found before any of them connects all pass this check.
        if (ControllerDevices.Count >= DevicesAllowed)
        {
            KillDevice(device.GetDeviceId());
            return;
        }
        
        ConnectDevice(device);
    }

    internal void iPhonesAvailable_SFCStatusChange(BMStatusEvent status, TouchDevice device) {
        if (BMStatusChange != null) {
            BMStatusChange(status, device);
        }
    }    

    internal void OnServerError(ObtaNoException exception)
    {
        // Subscribers hear about the error before it is classified and before any fatal state is
        // set.
        if (ServerError != null)
        {
            ServerError(exception);
        }

        logger.Error("FATAL ERROR: {0} -- {1}", exception.type, exception.message);
        if (exception.type == ObtaNoException.SOCKET_ERROR)
        {
            ObtaNoSocketException bmse = exception as ObtaNoSocketException;

            SocketException socketException = bmse.exception;

            // A socket error while the first controller is connected is ignored; an address already
            // in use with no live controller marks the connection as already bound.
            if (ControllerDevice != null && ControllerDevice.GetConnectionState() == ConnectionState.CONNECTED) { }
            else if (socketException.SocketErrorCode == SocketError.AddressAlreadyInUse)
            {
                // Releasing the controller comes first. The message is only set when no fatal
                // error is already showing, so the first fatal message stays on screen.
                ReleaseControllingDevices();                

                if (!hasFatalError)
                {
                    hasFatalError = true;
                    fatalErrorMsg = "This connection is already bound.\n  Make sure only one instance of the game\n is running or try and\n restart your browser.";
                }
            }
        }
        else if (exception.type == ObtaNoException.FATAL_ERROR)
        {
            ReleaseControllingDevices();

            if (!hasFatalError)
            {
                hasFatalError = true;
                fatalErrorMsg = exception.message;
            }
        }
        else if (exception.type == ObtaNoException.ACK_TIMEOUT)
        {
            //we ignore this now in favor of the registry's ping sequence
        }
    }

    internal void OnDeviceStateChange(INetConnection connection, BMDevice device, ConnectionState fromState, ConnectionState toState)
    {
        // The local handlers run before the public event, so subscribers see ControllerDevices
        // already updated. Other states are only forwarded.
        switch (toState)
        {
            case ConnectionState.AVAILABLE: { logger.Debug("DEVICE AVAILABLE" + device); OnDeviceAvailable(device as TouchDevice); break; }
            case ConnectionState.CONNECTED: { logger.Debug("DEVICE CONNECTED"); OnDeviceConnected(device as TouchDevice); break; }
            case ConnectionState.DISCONNECTED: { logger.Debug("DEVICE DISCONNECTED"); OnDeviceDisconnected(device as TouchDevice); break; }
        }

        if (DeviceStateChange != null)
        {
            DeviceStateChange(connection, device, fromState, toState);
        }
    }

    public void UpdateRegistryDetails()
    {
        registryServer.update();
    }

    public void SetHostVisible(bool visible)
    {
        if (registryServer != null)
        {
            registryServer.SetHostVisible(visible);
        }
    }

    public void SetControlMode(BMDevice device, ControlMode mode)
    {
        SetControlMode(device, mode, "");
    }

    public void SetControlMode(BMDevice device, ControlMode mode, string param)
    {
        // The mode goes out as its int value together with the parameter; the two-argument
        // overload sends an empty string.
        unityDevice.MessageHandler.Call(device, "SetControlMode", new object[] { (int)mode, param });
    }

    public void SetLogoVisible(bool visible)
    {
        buttonVisible = visible;
    }

    public void SetLogoPosition(Vector2 position)
    {
        LogoPosition = position;
        // This uses the same bottom-based formula as Awake; OnGUI recomputes x and y every frame
        // from LogoPosition.
        buttonRect = new Rect(position.x, Screen.height - position.y - 47, 117, 47);
    }

    protected void OnGUI()
    {
        // In Unity, a lower depth draws on top, so the logo sits above most other GUI.
        GUI.depth = -998;

        if (buttonVisible)
        {
            Texture2D iconToDraw = bmLogo;

            bool deviceExists = DeviceStore.GetInstance().Size() > 0;

            if (deviceExists) { iconToDraw = bmLogoWithDevice; }            

            //always overrules false positives
            if (ControllerDevice != null)
            {
                iconToDraw = bmLogoWithConnection;
            }

            if (hasFatalError)
            {
                iconToDraw = bmLogoError;
                BMErrorBox.ShowError(fatalErrorMsg);
            }

            buttonRect.x = LogoPosition.x;
            // A positive iconOffset.y lifts the logo; UpdateNotification changes it while it runs.
            buttonRect.y = Screen.height - LogoPosition.y - 47 - iconOffset.y;

            GUI.DrawTexture(buttonRect, iconToDraw);

            // A transparent button over the logo opens the info box. The colour overlay is then
            // drawn tinted with the current slot colour.
            if (GUI.Button(buttonRect, "", "label")) { BMInfoBox.Show(); }
            GUI.color = BMSlotDisplay.GetSlotColor(SocketDiscoveryService.slotId);
            GUI.DrawTexture(buttonRect, bmLogoColor);
        }

        if (DebugMode && showLog) LogGUI();
    }

    protected void LogGUI()
    {
        if (logger is InGameLogger)
        {
            outD = (logger as InGameLogger).Output;
        }

        GUI.Box(new Rect(300, 25, 500, Screen.height - 60), "Log Output");

        // The content area is 5,000,000 pixels high so the text area can keep growing inside the
        // scroll view.
        scrollP = GUI.BeginScrollView(new Rect(301, 50, 499, Screen.height - 101), scrollP, new Rect(0, 0, 500, 5000000));
        outD = GUI.TextArea(new Rect(10, 20, 490, 5000000), outD);
        GUI.EndScrollView();
    }

    /// <summary>
    /// Shakes the logo in three bursts of 30 frames each, with a 0.25 second real-time pause after
    /// each burst.
    /// </summary>
    private IEnumerator UpdateNotification()
    {
        iconIsNotifying = true;

        for (int j = 0; j < 3; j++)
        {
            for (float i = 0; i < 30; i += 1)
            {
                // sin(2π·10·i/30) equals sin(2πi/3), so the offset repeats every 3 frames. For i =
                // 0, 1 and 2 it gives 0, about +5.2 and about −5.2 pixels.
                iconOffset.y = Mathf.Sin((Mathf.PI * 2 * (i / 30)) * 10) * 6;

                yield return new WaitForEndOfFrame();
            }

            float startTime = Time.realtimeSinceStartup;

            // Real time is used, so the pause is not affected by Time.timeScale.
            while (Time.realtimeSinceStartup - 0.25f < startTime)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        iconOffset.y = 0;
        iconIsNotifying = false;

        yield return null;
    }

    internal void ShowNotification()
    {
        // This guard keeps two shake coroutines from writing iconOffset at the same time.
        if (iconIsNotifying) { return; }

        StartCoroutine(UpdateNotification());
    }

    internal void OnDeviceAvailable(TouchDevice device)
    {
        logger.Debug("Device available: " + device);
    }

    internal void OnDeviceConnected(TouchDevice device)
    {
        logger.Debug("DEVICE CONNECTED " + device + " " + ControllerDevices + " " + device.MessageHandler);

        try
        {
            // Each connected device gets its own UnityTouchManager on this GameObject.
            // OnDeviceDisconnected destroys that component again.
            ControllerDevices.Add(device);
            device.MessageHandler.Client = this;
            device.TouchManager = gameObject.AddComponent<UnityTouchManager>();

            registryServer.update();

            BMNotification.Show(device.GetDeviceName() + " has connected", BMNotificationType.CONNECT);
        }
        catch (Exception e)
        {
            // Errors in the steps above are only logged, and the host device is hidden in every
            // case.
            logger.Error("GOT AN ERROR: " + e);
        }

        unityDevice.SetVisible(false);
    }

    internal void OnDeviceDisconnected(TouchDevice device)
    {
        logger.Debug("DEVICE DISCONNECTED :" + keyboardControl + ":");

        BMNotification.Show(device.GetDeviceName() + " has disconnected", BMNotificationType.DISCONNECT);

        // The device's layout, capabilities and touch manager are dropped before it leaves the
        // list.
        BMControlScheme.Instance.RemoveLayoutForDevice(device);
        capabilities.Remove(device);

        if (device.TouchManager is UnityTouchManager) { Destroy(device.TouchManager as UnityTouchManager); }

        // This test needs the device still in the list, which is why the removal comes after it.
        // Only the first controller makes the host visible again.
        if (device == ControllerDevice)
        {
            unityDevice.SetVisible(true);
            ControllerDevice.MessageHandler.Client = this;
        }

        ControllerDevices.Remove(device);
        
        DeviceStore.GetInstance().RemoveDevice(device);
        registryServer.update();        
    }

    public void Reconnect()
    {
        hasFatalError = false;
        ControllerDevices.Clear();
            
        // The connection stays null for the 5 seconds before startupConnection runs, so methods
        // that use connection must not be called in that window.
        connection.Dispose();
        connection = null;

        // Invoke finds the method by its name string, so renaming startupConnection would stop the
        // reconnect from happening.
        Invoke("startupConnection", 5);
    }

    // Rebuilds the connection Reconnect dropped; the host device sends through the new one.
    private void startupConnection()
    {
        Setup();

        // With brassInitialized already true, Setup does not connect the host device, so that step
        // is done here.
        if (unityDevice != null) { connection.ConnectDevice(unityDevice); }
    }

    public void DisconnectDevice(BMDevice device)
    {
        connection.KillDevice(device);
        ControllerDevices.Remove(device as TouchDevice);
    }

    public void ReleaseControllingDevices()
    {
        if (ControllerDevice != null)
        {                                        
            // The device is marked disconnected at once, and the list is cleared at once, so
            // ControllerDevice returns null straight away. The kill waits 1.5 seconds, and
            // resetDevice is again found by its name string.
            ControllerDevice.UpdateConnectionState(ConnectionState.DISCONNECTED);

            deviceToReset = ControllerDevice;

            Invoke("resetDevice", 1.5f);
            
            ControllerDevices.Clear();
        }
    }

    // The released controller's link is closed and it leaves the store, so the registry can offer
    // it again.
    private void resetDevice()
    {
        if (connection != null) { connection.KillDevice(deviceToReset); }
    }
    
    public void ConnectDevice(BMDevice device)
    {
        // Keyboard control is turned off even when one of the checks below returns early.
        keyboardControl = false;

        logger.Debug("Connecting " + device);

        // Devices already in the list, already connected or still connecting are skipped, so
        // repeated discovery does not open a second link.
        if (ControllerDevices.Contains(device as TouchDevice)) { return; }

        if (device.GetConnectionState() == ConnectionState.CONNECTED || device.GetConnectionState() == ConnectionState.CONNECTING) { return; }
        
        bool shouldUsePolicyServer = ForceWebDetection 
            || Application.platform == RuntimePlatform.OSXWebPlayer 
            || Application.platform == RuntimePlatform.WindowsWebPlayer;

        int POLICY_PORT = 9010;

        // iPhone never fetches a policy. Elsewhere the fetch goes to the device's own address on
        // port 9010 with an 8000 ms timeout, and the editor connects even when the fetch fails.
        shouldUsePolicyServer = shouldUsePolicyServer && Application.platform != RuntimePlatform.IPhonePlayer;
        
        if (shouldUsePolicyServer)
        {
            bool usingFlash = Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor;

            if (Security.PrefetchSocketPolicy(device.GetAddress().address.ToString(), POLICY_PORT, 8000) || usingFlash)
            {
                connection.ConnectDevice(device);
            }
            else
            {
                logger.Error("FAILED TO GET POLICY FILE on " + POLICY_PORT + "!!! " + device.GetAddress().address.ToString());
                BMNotification.Show("Failed to connect to " + device.GetAddress().address.ToString(), BMNotificationType.ERROR);
            }
        }
        else
        {
            connection.ConnectDevice(device);
        }
    }
    
    protected void OnApplicationQuit()
    {
        // The DeviceManager is disposed even if Setup never initialized it.
        DeviceManager.GetInstance().Dispose();

        if (connection != null) { connection.Dispose(); }
    }

    #region from controller
    public void bmPause()
    {
        if (BMStatusChange != null)
        {
            // The device is the one whose message is being handled right now; the `as` cast makes
            // it null if that device is not a TouchDevice.
            BMStatusChange(
                BMStatusEvent.PAUSE,
                MessageChannel.CurrentDevice as TouchDevice
               );
        }
    }
    
    public void Vibrate(BMDevice device)
    {
        unityDevice.MessageHandler.Call(device, "vibrate");
    }

    public void GetCookie(BMDevice device, string key)
    {
        unityDevice.MessageHandler.Call(device, "getCookie", key);
    }

    public void SetCookie(BMDevice device, string key, string cookieData)
    {
        // The limit checks cookieData.Length, which counts chars. For example, 901 chars throws
        // ArgumentException before anything is sent.
        if (cookieData.Length > 900) { throw new ArgumentException("Cookie data must not be greater than 900 bytes", "cookieData"); }

        unityDevice.MessageHandler.Call(device, "setCookie", key, cookieData);
    }

    public void SetTouchInterval(BMDevice device, float timeInSeconds)
    {
        unityDevice.MessageHandler.Call(device, "setTouchInterval", timeInSeconds);
    }
   
    public void EnableGyro(BMDevice device, bool enabled)
    {
        unityDevice.MessageHandler.Call(device, "enableGyro", (Responder)null, enabled);
    }

    public void SetGyroInterval(BMDevice device, float interval)
    {
        unityDevice.MessageHandler.Call(device, "setGyroInterval", (Responder)null, interval);
    }
    
    public void EnableOrientation(BMDevice device, bool enabled)
    {
        unityDevice.MessageHandler.Call(device, "enableOrientation", (Responder)null, enabled);
    }

    public void SetOrientationInterval(BMDevice device, float interval)
    {
        unityDevice.MessageHandler.Call(device, "setOrientationInterval", (Responder)null, interval);
    }
    
    public delegate void CapabilitiesReceivedHandler(BMDevice device);

    public bool HasCapabilities(BMDevice device)
    {
        return capabilities.ContainsKey(device);
    }

    public bool HasCapability(BMDevice device, BMCapability feature)
    {
        // The indexer throws KeyNotFoundException for a device with no flags yet, so call
        // HasCapabilities first. The feature's int value picks the bit to test. For example, flags
        // 5 (binary 101) gives true for feature 2, because 5 & 4 = 4, and false for feature 1,
        // because 5 & 2 = 0.
        int flags = capabilities[device];
        return (flags & (1 << (int)feature)) != 0;

    }

    public void SetIncomingReliability(BMDevice device, ConnectionReliability touchReliability, ConnectionReliability accelReliability)
    {
        unityDevice.MessageHandler.Call(device, "setReliabilityForTouch", (int)touchReliability, (int)accelReliability);
    }


    public void onControlSchemeParsed(string deviceId)
    {
        if (BMStatusChange != null)
        {
            BMStatusChange(
                BMStatusEvent.CONTROLSCHEMEPARSED,
                MessageChannel.CurrentDevice as TouchDevice
               );
        }
    }
    #endregion

    #region from device
    public void RequestXML(int screenWidth, int screenHeight, string DeviceId)
    {
        logger.Debug("Got the request for control scheme", screenWidth, screenHeight, DeviceId);

        BMDevice deviceToSendXMLTo = DeviceStore.GetInstance().GetDevice(DeviceId);

        if (deviceToSendXMLTo != null)
        {
            BMControlScheme scheme = BMControlScheme.Instance;
            // The layout is built for the size the device reports and sent as "testXML" on channel
            // 5. If the device is not found, nothing is sent, but INITIALIZED is still raised with
            // a null device.
            scheme.CreateLayoutForDevice(deviceToSendXMLTo, screenWidth, screenHeight);
        
            ByteChannel byteChannel = unityDevice.GetChannel(5) as ByteChannel;
            byteChannel.SendBytes(deviceToSendXMLTo, "testXML", scheme.GetXmlForDevice(deviceToSendXMLTo), 64000);
        }
        else
        {
            logger.Error("No device found for XML");
        }

        if (BMStatusChange != null)
        {
            BMStatusChange(
                BMStatusEvent.INITIALIZED,
            deviceToSendXMLTo as TouchDevice
            );
        }

        // When a MessageHandler is set, the device's later messages go to it instead of to this
        // component.
        if (MessageHandler != null && deviceToSendXMLTo != null)
        {
            (deviceToSendXMLTo as TouchDevice).MessageHandler.Client = MessageHandler;
        }
    }

    // A device that lost its layout asks for it again: the copy kept for it is resent as it is now.
    public void RequestData(string DeviceId)
    {
        BMDevice device = DeviceStore.GetInstance().GetDevice(DeviceId);

        if (device != null && BMControlScheme.Instance.HasLayoutForDevice(device))
        {
            ByteChannel byteChannel = unityDevice.GetChannel(5) as ByteChannel;
            byteChannel.SendBytes(device, "testXML", BMControlScheme.Instance.GetXmlForDevice(device), 64000);
        }
    }

    public void setCapabilities(int flags)
    {
        BMDevice device = MessageChannel.CurrentDevice;
        // Flags are stored under the device whose message is being handled and replace any earlier
        // flags, then CapabilitiesReceived fires.
        capabilities[device] = flags;

        if (CapabilitiesReceived != null)
        {
            CapabilitiesReceived(device);
        }
    }

    public void UpdateControlScheme(BMDevice device)
    {
        ByteChannel byteChannel = unityDevice.GetChannel(5) as ByteChannel;

        byte[] data = BMControlScheme.Instance.GetUpdateXmlForDevice(device);

        // Only non-null update data is sent, as "updateXML" on the same channel 5 used for full
        // layouts.
        if (data != null)
        {
            byteChannel.SendBytes(device, "updateXML", data, 64000);
        }
    }
    #endregion
}
