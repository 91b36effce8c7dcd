using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// One object definition of a world: a primitive from the asset library with its material,
/// transform, child objects and game event. WorldDefinition builds the template from it.
/// </summary>
[Serializable]
public class SpawnObjectInfo
{
	public string id = "";
	/// <summary>
	/// The epitaph name, shown as the cause of death.
	/// </summary>
	public string name = "";
	/// <summary>
	/// Asset-library id; "empty" is a primitive without geometry.
	/// </summary>
	public string primitiveID = "";
	/// <summary>
	/// A non-empty event path makes the object dynamic.
	/// </summary>
	public string GameEventName = "";
	public MaterialRef material = new MaterialRef();
	public bool mMaterialOverrideChildren = false;
	public bool noCollision = false;
	public Vector3Serialized offset = new Vector3Serialized();
	/// <summary>
	/// Euler angles in degrees.
	/// </summary>
	public Vector3Serialized rotation = new Vector3Serialized();
	public Vector3Serialized scale = new Vector3Serialized(1.0f, 1.0f, 1.0f);
	public SpawnObjectSerializedInfo primitiveData;
	public List<SpawnObjectChild> childrenSpawnInfos = new List<SpawnObjectChild>();

	// computed when the template is built
	[XmlIgnore]
	public bool isDynamic = false;
	[XmlIgnore]
	public bool combineChildren = false;
	[XmlIgnore]
	public float complexity = 0.0f;
	[XmlIgnore]
	public bool bFullyConstructed = false;

	// runtime only
	[NonSerialized]
	[XmlIgnore]
	public GameObject prefab;
	[NonSerialized]
	[XmlIgnore]
	public GameEventBase gameEvent;
}
