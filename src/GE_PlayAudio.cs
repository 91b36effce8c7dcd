/*
 * Plays a named audio clip from the game's asset library as 3D sound on an object resolved from a
 * link, which defaults to the main camera. Execute fetches the clip, gets or adds an AudioSource
 * on that object, and applies the distance, Doppler and spatial settings. It then either plays the
 * clip as the source's own clip or fires it as a one-shot, going through the MusicGenerator when
 * one exists. OnGUI edits these settings and keeps the Doppler level within 0 to 1.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GE_PlayAudio : GameEventBase
{
	public GameObjectLink sourceObject = new GameObjectLink(GameObjectType.MainCamera, "");
	[XmlAttribute("audioReferenceName")]
	public string audioReferenceName = "";
	[XmlAttribute("loop")]
	public bool loop = false;
	[XmlAttribute("volume")]
	public float volume = 1.0f;
	[XmlAttribute("max_distance")]
    public float maxDistance = 1000;
    [XmlAttribute("min_distance")]
    public float minDistance = 500;
	[XmlAttribute("doppler_scale")]
	public float dopplerScale;

	public override IEnumerator Execute(SpawnObjectScriptBase scriptable, int contextID)
	{
		GameObject obj = scriptable.gameObject;
		AudioClip clip = GameState.Instance().mAssetLibrary.FindAudioClip(audioReferenceName);

		if (clip)
		{
			GameObject playObj = FindObjectFromLink(sourceObject, obj, contextID);
			if (playObj)
			{
				AudioSource source = playObj.GetComponent<AudioSource>();

				// An AudioSource is added only when the object lacks one, so repeat runs reuse and
				// reconfigure the same component.
				if (!source)
				{
					source = playObj.AddComponent<AudioSource>();
				}

                source.minDistance = minDistance;
                source.maxDistance = maxDistance;
				source.dopplerLevel = dopplerScale;
				// A spatial blend of 1 makes the sound fully 3D, so the min and max distances
				// govern its falloff.
				source.spatialBlend = 1.0f;

				if (loop)
				{
					// The looping branch replaces whatever clip the object's shared AudioSource
					// held before.
					source.clip = clip;
					source.volume = volume;
					source.Play();			
				}
				else
				{
					MusicGenerator mg = GameState.Instance().mMusicGenerator;
					if (mg)
					{
						mg.PlayOneShotFX(clip, source, volume);
					}
					else
					{
						source.PlayOneShot(clip, volume);
					}
				}
			}
			else
			{
				Debug.Log("GE_PlayAudio couldn't find source object: " + sourceObject.type);
			}
		}
		else
		{
			Debug.LogError("Couldn't find audio clip: " + audioReferenceName);
		}

		yield break;
	}

	public override void OnGUI()
	{
		base.OnGUI();
		GameEventEditor.DrawHeaderTitle("Audio Parameters");
		GameEventEditor.DoGUIAudioReference("Clip:", ref audioReferenceName);
		GameEventEditor.DoGUIGameObjectLink("Source Object: ", ref sourceObject);
		GameEventEditor.DoGUIBool("Loop:", ref loop);
		GameEventEditor.DoGUIFloat("Volume:", ref volume, this);
        GameEventEditor.DoGUIFloat("Min Distance:", ref minDistance, this);
		GameEventEditor.DoGUIFloat("Max Distance:", ref maxDistance, this);
		GameEventEditor.DoGUIFloat("Doppler Level (0-1)", ref dopplerScale, this);

		dopplerScale = Mathf.Clamp01(dopplerScale);
	}
}
