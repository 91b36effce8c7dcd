using System;
using System.ComponentModel;
using System.Xml.Serialization;

/// <summary>
/// One object placed in a spawn pattern: the cell (row * 64 + col) and the index of its object
/// definition in WorldDefinition.ObjectDefinitions.
/// </summary>
[Serializable]
public class WorldObj
{
	[XmlAttribute("gridIdx")]
	public int gridIdx;
	[XmlAttribute("classIdx")]
	public int classIdx;

	[DefaultValue(false)]
	[XmlAttribute("disabled")]
	public bool disabled = false;

	public WorldObj()
	{
	}

	public WorldObj(int GridIdx, int ClassIdx)
	{
		gridIdx = GridIdx;
		classIdx = ClassIdx;
	}
}
