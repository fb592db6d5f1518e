// Stand-in for XMLParser, XMLNode and XMLNodeList, a small XML reader for Unity scripts that gives
// a document as nested hashtables. Only what StringManager uses; the parsing is handed on to
// System.Xml.
using System.Collections;
using System.Xml;

/// <summary>
/// An element: "@name" keys hold its attributes, "_text" its text, and each child tag name an
/// XMLNodeList of the children with that tag. A parsed document is a node holding the root element.
/// </summary>
public class XMLNode : Hashtable
{
	public XMLNodeList GetNodeList(string tag)
	{
		return (XMLNodeList)this[tag];
	}
}

public class XMLNodeList : ArrayList
{
}

public class XMLParser
{
	public XMLNode Parse(string content)
	{
		XmlDocument document = new XmlDocument();
		document.LoadXml(content);
		XMLNode documentNode = new XMLNode();
		AddChild(documentNode, document.DocumentElement);
		return documentNode;
	}

	static void AddChild(XMLNode parent, XmlElement element)
	{
		XMLNode node = new XMLNode();
		foreach (XmlAttribute attribute in element.Attributes)
		{
			node["@" + attribute.Name] = attribute.Value;
		}

		string text = string.Empty;
		foreach (XmlNode child in element.ChildNodes)
		{
			if (child is XmlElement)
			{
				AddChild(node, (XmlElement)child);
			}
			else if (child is XmlText || child is XmlCDataSection)
			{
				text += child.Value;
			}
		}
		node["_text"] = text;

		XMLNodeList siblings = (XMLNodeList)parent[element.Name];
		if (siblings == null)
		{
			siblings = new XMLNodeList();
			parent[element.Name] = siblings;
		}
		siblings.Add(node);
	}
}
