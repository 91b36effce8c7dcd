using System;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A child object placed under an object definition, named by the child's definition id.
/// </summary>
[Serializable]
public class SpawnObjectChild
{
	public string id = "";
	public Vector3Serialized localPosition = new Vector3Serialized();
	/// <summary>
	/// Euler angles in degrees.
	/// </summary>
	public Vector3Serialized localRotation = new Vector3Serialized();
	public Vector3Serialized localScale = new Vector3Serialized(1.0f, 1.0f, 1.0f);
	/// <summary>
	/// Seconds added before the child's events run.
	/// </summary>
	public float eventDelay = 0.0f;

	// runtime only
	[NonSerialized]
	[XmlIgnore]
	public SpawnObjectInfo childLink;
	[NonSerialized]
	[XmlIgnore]
	public GameObject localPrefabInstance;
}
