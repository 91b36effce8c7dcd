/*
 * MaterialRef keeps only its id when serialized, since its material is excluded from both standard
 * and XML serialization. MaterialRefSerialized stores the material and a main texture id as well.
 */
using System;

using UnityEngine;

[Serializable]
public class MaterialRef
{
	public string id;
	[NonSerialized]
	[System.Xml.Serialization.XmlIgnore]
	public Material material;
	
	public MaterialRef()
	{
		id = "";
		material = null;
	}
	
	public MaterialRef(string ID, Material mat)
	{
		id = ID;
		material = mat;
	}
}

[Serializable]
public class MaterialRefSerialized
{
	public string id;
	public Material material;
	public string mainTextureID;
}
