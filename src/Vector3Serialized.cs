using System;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A Vector3 kept as plain fields, so it can be written to world files.
/// </summary>
[Serializable]
public class Vector3Serialized
{
	[XmlAttribute("x")]
	public float x;
	[XmlAttribute("y")]
	public float y;
	[XmlAttribute("z")]
	public float z;

	public Vector3Serialized()
	{
	}

	public Vector3Serialized(float X, float Y, float Z)
	{
		x = X;
		y = Y;
		z = Z;
	}

	public Vector3 ToVector()
	{
		return new Vector3(x, y, z);
	}
}
