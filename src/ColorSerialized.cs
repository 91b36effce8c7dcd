using System;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A colour kept as 0-255 channels, so it can be written to world files.
/// </summary>
[Serializable]
public class ColorSerialized
{
	[XmlAttribute("r")]
	public int r;
	[XmlAttribute("g")]
	public int g;
	[XmlAttribute("b")]
	public int b;
	[XmlAttribute("a")]
	public int a = 255;

	public ColorSerialized()
	{
	}

	public ColorSerialized(int R, int G, int B)
	{
		r = R;
		g = G;
		b = B;
	}

	public ColorSerialized(int R, int G, int B, int A)
	{
		r = R;
		g = G;
		b = B;
		a = A;
	}

	public Color ToColor()
	{
		return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
	}
}
