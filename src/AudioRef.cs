/*
 * Serializable pairing of a string id with an AudioClip asset.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioRef
{
	public string id;
	public AudioClip audioClip;
}
