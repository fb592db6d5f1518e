using System.Xml;
using UnityEngine;

/// <summary>
/// One button of a device's layout; what is set here is written into the layout's XML (images by
/// their texture's name).
/// </summary>
public class BMDisplayObject
{
    private XmlElement element;
    private Texture2D upImage;
    private Texture2D downImage;

    internal BMDisplayObject(XmlElement element)
    {
        this.element = element;
    }

    public bool hidden
    {
        get { return element.GetAttribute("hidden") == "true"; }
        set { element.SetAttribute("hidden", value ? "true" : "false"); }
    }

    public Texture2D UpImage
    {
        get { return upImage; }
        set { upImage = value; element.SetAttribute("up", value.name); }
    }

    public Texture2D DownImage
    {
        get { return downImage; }
        set { downImage = value; element.SetAttribute("down", value.name); }
    }
}
