/*
 * Scales one device's copy of the control-scheme XML to its screen and indexes its buttons by
 * name. Each button's x, y, width and height are read as fractions and rewritten in the same
 * document as rounded pixels, so the XML that is sent holds pixels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// One device's copy of the control scheme: its buttons by name, placed in the device's pixels.
/// </summary>
public class BMControlLayout
{
    internal XmlDocument document;
    /// <summary>
    /// Holds the XML as last sent; a document equal to it needs no update.
    /// </summary>
    internal string sentXml;
    private Dictionary<string, BMDisplayObject> displayObjects = new Dictionary<string, BMDisplayObject>();

    internal BMControlLayout(XmlDocument document, int screenWidth, int screenHeight)
    {
        this.document = document;

        foreach (XmlElement button in document.DocumentElement.GetElementsByTagName("button"))
        {
            ToPixels(button, "x", screenWidth);
            ToPixels(button, "y", screenHeight);
            ToPixels(button, "width", screenWidth);
            ToPixels(button, "height", screenHeight);

            displayObjects[button.GetAttribute("name")] = new BMDisplayObject(button);
        }
    }

    private static void ToPixels(XmlElement button, string attribute, int size)
    {
        float fraction = float.Parse(button.GetAttribute(attribute), CultureInfo.InvariantCulture);
        // Example: 0.25 on a 640-pixel width gives 160.
        button.SetAttribute(attribute, ((int)Math.Round(fraction * size)).ToString(CultureInfo.InvariantCulture));
    }

    public BMDisplayObject GetDisplayObject(string name)
    {
        BMDisplayObject displayObject;
        // Null when no button has that name.
        displayObjects.TryGetValue(name, out displayObject);
        return displayObject;
    }
}
