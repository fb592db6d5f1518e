using System;
using System.Collections.Generic;
using ObtaNo;
using ObtaNo.Discovery;
using ObtaNo.Util.Logging;
using ObtaNo.Devices;
using ObtaNo.IO;
using System.Collections;
using LitJson;


/// <summary>
/// Polls the HTTP registry from Unity's frame loop instead of a timer.
/// </summary>
public class UnityWebDiscoveryService : UnityAbstractDiscoveryService, IDiscoveryService
{
	public static string HostURL = "http://203.0.113.10:8080/bmregistry/BMRegistry";
    /// <summary>
    /// Seconds between polls.
    /// </summary>
    public static float CheckUpdateDuration = 10f;
    private static ILogger log = LoggerFactory.GetLogger("UnityWebService");
	public event DiscoveryCompleteEvent DiscoveryComplete;
	protected bool isChecking = false;
    protected float checkTime = 0f;

	public UnityWebDiscoveryService()
		: base()
	{
        // About 1e9 ms (roughly 11.6 days), so non-connected devices practically never time out.
        PingAliveTimer = 1000000000;
	}

	public UnityWebDiscoveryService(string serviceURL) : this()
	{
		// Static, so this overwrites the URL for every instance.
		HostURL = serviceURL;
	}

	public override void StartDiscovery()
	{
		isChecking = true;
        // Setting the time to now makes the first poll run on the next Update.
        checkTime = UnityEngine.Time.realtimeSinceStartup;
		base.StartDiscovery();
	}


    protected void Update()
    {
        if (isChecking && UnityEngine.Time.realtimeSinceStartup >= checkTime)
        {
            StartCoroutine(CheckWeb());
            // The next poll is scheduled as soon as the coroutine starts, so requests can overlap
            // if one takes longer than CheckUpdateDuration.
            checkTime = UnityEngine.Time.realtimeSinceStartup + CheckUpdateDuration;
        }
    }

	protected IEnumerator CheckWeb()
	{
		//Build the string that will be used to make the get request
		//call the object's method, while also waiting for the www object to come back
		String URL = "";
		// Under isValviRoControlled the SFCUID list is fetched first. Each list raises
		// DiscoveryComplete separately.
		if (SettingsManager.isValviRoControlled)
        {
            URL = HostURL + "?action=list&app=" + SettingsManager.SFCUID;
            UnityEngine.WWW w = new UnityEngine.WWW(URL);
            yield return w;
            // The response was invalid
            if (w.error != null)
            {
                log.Error(w.error);
            }
            else
            {
                ParseWebResponse(w.text);
            }
        }
        URL = HostURL + "?action=list&app=" + SettingsManager.UID;
        UnityEngine.WWW w2 = new UnityEngine.WWW(URL);
        yield return w2;
        // The response was invalid
        if (w2.error != null)
        {
            log.Error(w2.error);
        }
        else
        {
            ParseWebResponse(w2.text);
        }
	}

    protected void ParseWebResponse(string str)
    {
        // Parse the JSON into a ResponseDeviceNode
        ResponseDeviceNode[] responses = JsonMapper.ToObject<ResponseDeviceNode[]>(str);

        // Go through the response and get the list of devices
        List<BMDevice> devices = new List<BMDevice>();

        foreach (ResponseDeviceNode node in responses)
        {
            log.Debug(node.name+" "+node.localAddress);
            // int.Parse and IPAddress.Parse throw on malformed values. That ends the whole
            // response, and no event is raised.
            BMDevice device = DeviceFactory.GetFactory((DeviceType)int.Parse(node.type)).NewDevice(node.name, node.id);

            // since the ip address is stored as a string, we have to make it into an IPAddress
            device.CreateChannels(new BMAddress(System.Net.IPAddress.Parse(node.localAddress), node.unreliablePort, node.reliablePort));

            device.UpdateConnectionState(ConnectionState.AVAILABLE);

            // add it to the device list
            devices.Add(device);
        }

        // Raised even when the list is empty.
        if (DiscoveryComplete != null)
        {
            DiscoveryComplete(devices);
        }
    }


	public override void StopDiscovery()
	{
        UnityAbstractDiscoveryService.logger.Debug("STOPPING UNITY WEB DISCOVERY");
		isChecking = false;
		base.StopDiscovery();
	}

    public override void KillDevice(BMDevice device)
    {
        base.KillDevice(device);
        // DeviceKilled is raised first, then the removal request to the registry is started.
        StartCoroutine(RemoveDevice(device));
    }

    protected IEnumerator RemoveDevice(BMDevice device)
    {
        //Build the string that will be used to make the get request
        String URL = HostURL + "?action=remove&app=" + SettingsManager.UID +
            "&id=" + device.GetDeviceId();
        UnityEngine.WWW w = new UnityEngine.WWW(URL);
        yield return null;
    }

	private void op_DiscoveryComplete(List<BMDevice> devices)
	{
		if (DiscoveryComplete != null && devices != null)
		{
			DiscoveryComplete(devices);
		}
	}
}
