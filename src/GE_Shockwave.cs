/*
 * Expands a sphere from a fixed point over a set duration and fires an event the first time the
 * player's path enters it. Execute checks the duration and resolves the source object. It then
 * creates either a visible sphere from the asset library or an empty root object, registers it for
 * round cleanup, adds a SpawnObjectScriptBase to it and waits while DoGrowth runs there. DoGrowth
 * grows the radius each frame and tests the player's motion since the last frame against the
 * sphere.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GE_Shockwave : GameEventBase
{
	public GameObjectLink sourceObject = new GameObjectLink();
	[XmlAttribute("startRadius")]
	public float startRadius = 0.0f;
	[XmlAttribute("endRadius")]
	public float endRadius = 0.0f;
	[XmlAttribute("duration")]
	public float duration = 1.0f;
	[XmlAttribute("drawSphere")]
	public bool drawSphere = false;
	[XmlAttribute("hitPlayerEventID")]
	public string hitPlayerEventID = "";

	public MaterialRef mShockwaveMaterial = new MaterialRef("default", null);

	static string debugSpherePrefabName = "UnitSphere";

	public override IEnumerator Execute(SpawnObjectScriptBase scriptable, int contextID)
	{
		GameObject obj = scriptable.gameObject;

		// DoGrowth divides by duration, so zero and negative values are rejected here.
		if(duration <= 0.0f)
		{
			Debug.LogError("GE_Shockwave passed non-positive duration. This is not allowed");
			yield break;
		}

		GameObject sourceObj = FindObjectFromLink(sourceObject, obj, contextID);
		Transform playerT = GameState.Instance().mPlayer ? GameState.Instance().mPlayer.transform : null;
		GameObject explosionObj = null;

		if (sourceObj)
		{
			// The center is fixed at this point, so later movement of the source does not move the
			// shockwave.
			Vector3 initialPosition = sourceObj.transform.position;

			GameObject spherePrefab = null;
			GameObject channelingSphere = null;
			Vector3 sphereRef = Vector3.one;

			if (drawSphere)
			{
				GameEventAssetLibrary eventAssets = GameState.Instance().mAssetLibrary;

				spherePrefab = eventAssets.FindGameObject(debugSpherePrefabName);

				if (spherePrefab)
				{
					channelingSphere = GameObject.Instantiate(spherePrefab, initialPosition, Quaternion.identity);

					if (mShockwaveMaterial.id != "default")
					{
						Material mat = eventAssets.FindMaterial(mShockwaveMaterial.id);
						if (mat)
						{
							channelingSphere.GetComponent<Renderer>().material = mat;
						}
					}

					GameObject.Destroy(channelingSphere, duration + 0.1f);
					explosionObj = channelingSphere;

					GameState.Instance().spawnManager.AddRoundCleanupObj(channelingSphere);

					// The prefab's own scale is kept so that DoGrowth can multiply it by the
					// radius.
					sphereRef = spherePrefab.transform.localScale;
				}
			}

			if (!explosionObj)
			{
				explosionObj = new GameObject("explosionroot");
				explosionObj.transform.position = sourceObj.transform.position;

				GameState.Instance().spawnManager.AddRoundCleanupObj(explosionObj);
			}

			// Running the growth on a component of the explosion object ties it to that object's
			// life rather than to the event source's.
			SpawnObjectScriptBase explosionScriptable = explosionObj.AddComponent<SpawnObjectScriptBase>();

			Transform sphereT = channelingSphere ? channelingSphere.transform : null;

			//do the meat of the event using the explosionScriptable which will coroutine on itself until the explosion is over
			yield return explosionScriptable.StartCoroutine(DoGrowth(explosionScriptable, scriptable, contextID, initialPosition, sphereT, sphereRef, playerT));

			if (channelingSphere)
			{
				GameObject.Destroy(channelingSphere);
			}
		}
		else
		{
			Debug.LogError("GE_Shockwave couldn't find source object");
		}
	}

	IEnumerator DoGrowth(SpawnObjectScriptBase explosionScriptable, SpawnObjectScriptBase sourceScriptable, int contextID, Vector3 position, Transform sphereT, Vector3 prefabScale, Transform playerT)
	{
		bool hitPlayer = false;

		int sourceScriptableChunkIdx = sourceScriptable.spawnedChunkIdx;
		float timeLeft = duration;
		// Starting from the current position makes the first frame's segment zero length.
		Vector3 lastPlayerPos = playerT ? playerT.position : Vector3.zero;

		while (timeLeft >= 0.0f)
		{
			if (!playerT || !explosionScriptable)
			{
				yield break;
			}

			// E.g. start radius 0, end radius 100 and duration 2: with 1.5 s left, percent is 0.25
			// and the radius is 25.
			float percentComplete = Mathf.Clamp01((duration - timeLeft)/duration);

			float sphereRadius = Mathf.Lerp(startRadius, endRadius, percentComplete);

			if (sphereT)
			{
				sphereT.localScale = sphereRadius * prefabScale;
			}

			Vector3 playerPos = playerT.position;

			// Only one hit is reported per shockwave, and none when no event ID is set.
			if (hitPlayer == false && (hitPlayerEventID != ""))
			{
				float dist = (playerPos - position).magnitude;
				// A cheap distance check, allowing 200 units beyond the radius, comes before the
				// segment test.
				if (dist < (sphereRadius + 200))
				{
					// Testing the segment from last frame's player position catches a player who
					// crosses into the sphere between frames.
					if (DoesLineSegmentIntersectSphere(lastPlayerPos, playerPos, position, sphereRadius))
					{
						hitPlayer = true;

						SpawnObjectScriptBase script;

						// A source that is gone, or whose spawnedChunkIdx has changed since the
						// start, is replaced by the explosion's own script.
						if (sourceScriptable && sourceScriptable.spawnedChunkIdx == sourceScriptableChunkIdx)
						{
							script = sourceScriptable;
						}
						else
						{
							script = explosionScriptable;
						}
						GameEventStateManager.Instance().ExecuteEvent(hitPlayerEventID, script, contextID, true);
					}

					Debug.DrawLine(position, playerPos);

				}
			}

			lastPlayerPos = playerPos;

			timeLeft -= Time.deltaTime;
			yield return null;
		}		
	}

	public override void OnGUI()
	{
		base.OnGUI();
		GameEventEditor.DrawHeaderTitle("Shockwave Parameters");
		GameEventEditor.DoGUIGameObjectLink("Source Object", ref sourceObject);
		GameEventEditor.DoGUIFloat("Start Radius:", ref startRadius, this);
		GameEventEditor.DoGUIFloat("End Radius:", ref endRadius, this);
		GameEventEditor.DoGUIFloat("Duration:", ref duration, this);
		GameEventEditor.DoGUIString("Hit Player Event ID:", ref hitPlayerEventID, 150.0f);

		GameEventEditor.DoGUIBool("Draw Shockwave Sphere: ", ref drawSphere);
		if (drawSphere)
		{
			GameEventEditor.DoGUIMaterial("Shockwave Material: ", ref mShockwaveMaterial, null);
		}
	}

	/// <summary>
	/// Clamps the closest point on the segment to the ends; a zero-length segment, a player standing
	/// still, is tested at its start point.
	/// </summary>
	bool DoesLineSegmentIntersectSphere(Vector3 LinePointStart, Vector3 LinePointEnd, Vector3 SphereCenter, float SphereRadius)
	{
		Vector3 LSE = LinePointEnd - LinePointStart;
		float LineMagnitudeSquared = LSE.sqrMagnitude;
		// u is the projection of the center onto the segment as a fraction of its length; e.g.
		// start (0,0,0), end (10,0,0), center (5,3,0) and radius 4 give u 0.5, point (5,0,0),
		// distance squared 9 ≤ 16, a hit.
		float u = LineMagnitudeSquared > 0.0f ? (((SphereCenter.x - LinePointStart.x) * LSE.x) + ((SphereCenter.y - LinePointStart.y) * LSE.y) + ((SphereCenter.z - LinePointStart.z) * LSE.z)) / LineMagnitudeSquared : 0.0f;
		if (u < 0.0f)
			u = 0.0f;
		if (u > 1.0f)
			u = 1.0f;
		Vector3 point = LinePointStart + u * (LinePointEnd - LinePointStart);
		float distSquared = (point - SphereCenter).sqrMagnitude;
		return distSquared <= SphereRadius*SphereRadius;
	}
}
