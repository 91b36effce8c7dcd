/*
 * Serializable pairing of a string id with a prefab GameObject.
 */
using System;
using UnityEngine;

[Serializable]
public class SpawnableRef
{
	public string id;
	public GameObject prefab;
}
