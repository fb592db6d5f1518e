using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using UnityEngine;
using ObtaNo;

/// <summary>
/// The phones' control layouts. Loads the control-scheme XML from Resources ("ObtaNoControlScheme"),
/// keeps one copy of it per device (its BMControlLayout) and writes that copy's current state out as
/// the XML sent to the device.
/// </summary>
public class BMControlScheme
{
    private static BMControlScheme instance;

    public static BMControlScheme Instance
    {
        get
        {
            if (instance == null) { instance = new BMControlScheme(); }

            return instance;
        }
    }

    public event Action<BMDevice, BMControlLayout> OnDeviceLayoutCreated;

    private XmlDocument scheme = new XmlDocument();
    private Dictionary<BMDevice, BMControlLayout> layouts = new Dictionary<BMDevice, BMControlLayout>();

    protected BMControlScheme()
    {
        TextAsset asset = (TextAsset)Resources.Load("ObtaNoControlScheme");
        scheme.LoadXml(asset.text);
    }

    /// <summary>
    /// A new copy of the scheme for the device's screen replaces any it had.
    /// </summary>
    public void CreateLayoutForDevice(BMDevice device, int width, int height)
    {
        BMControlLayout layout = new BMControlLayout((XmlDocument)scheme.CloneNode(true), width, height);
        layouts[device] = layout;

        if (OnDeviceLayoutCreated != null)
        {
            OnDeviceLayoutCreated(device, layout);
        }
    }

    public bool HasLayoutForDevice(BMDevice device)
    {
        return layouts.ContainsKey(device);
    }

    public BMControlLayout GetLayoutForDevice(BMDevice device)
    {
        BMControlLayout layout;
        layouts.TryGetValue(device, out layout);
        return layout;
    }

    public void RemoveLayoutForDevice(BMDevice device)
    {
        layouts.Remove(device);
    }

    /// <summary>
    /// The layout as it is now; it counts as sent.
    /// </summary>
    public byte[] GetXmlForDevice(BMDevice device)
    {
        BMControlLayout layout = layouts[device];
        layout.sentXml = layout.document.OuterXml;
        return Encoding.UTF8.GetBytes(layout.sentXml);
    }

    /// <summary>
    /// Null when the layout is as it was last sent.
    /// </summary>
    public byte[] GetUpdateXmlForDevice(BMDevice device)
    {
        if (layouts[device].document.OuterXml == layouts[device].sentXml) { return null; }

        return GetXmlForDevice(device);
    }
}
