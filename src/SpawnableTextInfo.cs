/*
 * Serialized spawn-object info that adds a title and a subtitle text, both stored as XML
 * attributes.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class SpawnableTextInfo : SpawnObjectSerializedInfo
{
	[XmlAttribute("titleText")]
	public string titleText = "HEADER TEXT";
	[XmlAttribute("subtitleText")]
	public string subtitleText = "";
}
