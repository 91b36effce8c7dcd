// Stands in for the small community XML parser (XMLParser, XMLNode, XMLNodeList); the parsing is handed on to System.Xml.
using System.Collections;
using System.Xml;

/// <summary>
/// A parsed element: "@attr" keys hold attribute values, "_text" the inner text, and each child tag
/// name an XMLNodeList of those children. The node Parse returns holds the document element's list.
/// </summary>
public class XMLNode : Hashtable
{
	/// <summary>
	/// Follows a '&gt;'-separated path of tag names and list indices, e.g. "resources&gt;0&gt;string".
	/// Returns null where the path leads nowhere.
	/// </summary>
	public XMLNodeList GetNodeList(string path)
	{
		object current = this;
		foreach (string part in path.Split('>'))
		{
			XMLNodeList list = current as XMLNodeList;
			int index;
			if (list != null && int.TryParse(part, out index))
				current = index >= 0 && index < list.Count ? list[index] : null;
			else if (current is XMLNode)
				current = ((XMLNode)current)[part];
			else
				return null;
		}
		return current as XMLNodeList;
	}
}

public class XMLNodeList : ArrayList
{
}

public class XMLParser
{
	public XMLNode Parse(string content)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(content);
		XMLNode root = new XMLNode();
		AddChild(root, doc.DocumentElement);
		return root;
	}

	static void AddChild(XMLNode parent, XmlElement element)
	{
		XMLNode node = new XMLNode();
		foreach (XmlAttribute attr in element.Attributes)
			node["@" + attr.Name] = attr.Value;
		node["_text"] = element.InnerText;
		foreach (XmlNode child in element.ChildNodes)
		{
			if (child is XmlElement)
				AddChild(node, (XmlElement)child);
		}
		XMLNodeList list = parent[element.Name] as XMLNodeList;
		if (list == null)
		{
			list = new XMLNodeList();
			parent[element.Name] = list;
		}
		list.Add(node);
	}
}
