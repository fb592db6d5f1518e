using System.Collections.Generic;
using UnityEngine;
using ObtaNo;
using ObtaNo.Devices;

/// <summary>
/// The device list panel: one DeviceLabel row per device in the DeviceStore, drawn one under the
/// other; a row's tray connects or disconnects its device. A row fades in when its device arrives
/// (the panel shows itself then) and fades out when it leaves. hide() puts the panel away.
/// </summary>
public class BMDevicesAvailable : MonoBehaviour
{
    public static BMDevicesAvailable Instance;

    public Texture2D rowBackground;
    public Texture2D trayBackground;
    public Texture2D connectedIcon;
    public Texture2D disconnectedIcon;
    public Texture2D connectButton;
    public Texture2D disconnectButton;
    public Texture2D cancelButton;

    protected bool visible = false;

    // Rows whose device is still in the store; DeviceLabel.deviceList also holds the ones fading out.
    private List<DeviceLabel> rows = new List<DeviceLabel>();

    protected void Awake()
    {
        Instance = this;
        DeviceLabel.deviceList = new List<DeviceLabel>();
    }

    protected void Start()
    {
        DeviceLabel.bg = rowBackground;
        DeviceLabel.dropBG = trayBackground;
        DeviceLabel.connectedIcon = connectedIcon;
        DeviceLabel.disconnectedIcon = disconnectedIcon;
        DeviceLabel.connectButton = connectButton;
        DeviceLabel.disconnectButton = disconnectButton;
        DeviceLabel.cancelButton = cancelButton;
    }

    public void hide()
    {
        visible = false;
    }

    protected void Update()
    {
        List<BMDevice> devices = DeviceStore.GetInstance().ToList();

        foreach (DeviceLabel row in rows.ToArray())
        {
            if (!devices.Contains(row.device))
            {
                rows.Remove(row);
                row.Remove();
            }
        }

        foreach (BMDevice device in devices)
        {
            if (rows.Exists(row => row.device == device)) { continue; }

            GameObject go = new GameObject("DeviceLabel");
            go.transform.parent = transform;
            DeviceLabel label = go.AddComponent<DeviceLabel>();
            label.Init(device.GetDeviceId());
            rows.Add(label);
            DeviceLabel.deviceList.Add(label);
            visible = true;
        }
    }

    protected void OnGUI()
    {
        if (!visible) { return; }

        // Under the info and error boxes and the logo.
        GUI.depth = -997;

        bool canConnect = BMConnection.ControllerDevices.Count < BMConnection.getInstance().DevicesAllowed;
        float top = 20;

        foreach (DeviceLabel row in DeviceLabel.deviceList)
        {
            GUI.color = new Color(1, 1, 1, row.alpha);
            top = row.Draw(top, canConnect);
        }
    }
}
