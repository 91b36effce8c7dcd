using System;
using System.Xml.Serialization;

/// <summary>
/// An event's reference to an object, resolved when the event runs by
/// GameEventBase.FindObjectFromLink. optionalObjectName is used by NamedObject only.
/// </summary>
[Serializable]
public class GameObjectLink
{
	[XmlAttribute("type")]
	public GameObjectType type;

	[XmlAttribute("optionalObjectName")]
	public string optionalObjectName = "";

	public GameObjectLink()
	{
	}

	public GameObjectLink(GameObjectType Type, string OptionalObjectName)
	{
		type = Type;
		optionalObjectName = OptionalObjectName;
	}
}
