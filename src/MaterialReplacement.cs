using System;
using UnityEngine;

/// <summary>
/// Pairs a material with the version of it that is clipped at the water line.
/// </summary>
[Serializable]
public class MaterialReplacement
{
	public Material original;
	public Material replacement;
}
