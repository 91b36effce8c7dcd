/*
 * Spawns a pooled copy of a world-defined object at an offset from a linked object, with optional
 * parenting, a per-tag cap, a follow-up event and a timed recycle. Execute checks the object ID
 * against the world definition and the count registered under the limit tag. It then takes an
 * instance from the spawn manager's bucket and registers it for cleanup and counting. Parenting
 * ties the spawn to the nearest SpawnObjectScriptBase found by FindParentScriptable, so it is
 * recycled along with it. DoRecycleAfterTime returns the spawn to its bucket when its lifetime
 * runs out.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class SpawnableObjectReference
{
	[XmlAttribute("objectID")]
	public string objectID; // objectID (within the serialized structure)
}

[Serializable]
public class GE_Spawn : GameEventBase
{
	public Vector3Serialized offset = new Vector3Serialized();

	public SpawnableObjectReference spawnObjRef = new SpawnableObjectReference();
	public GameObjectLink relativeToObj = new GameObjectLink();

	[XmlAttribute("attachToRelativeObj")]
	public bool attachToRelativeObj = true;

	[XmlAttribute("spawnedObjectName")]
	public string spawnedObjectName = "";
	[XmlAttribute("lifetime")]
	public float lifetime = 30.0f;
	[XmlAttribute("spawnedLimit")]
	public int spawnedLimit = 0;
	[XmlAttribute("spawnedLimitTag")]
	public string spawnedLimitIDTag;
	[XmlAttribute("spawnFireEvent")]
	public string fireEvent = "";

	/// <summary>
	/// Walks up from t itself through its parents and returns the first SpawnObjectScriptBase
	/// found, or null once past the root.
	/// </summary>
	SpawnObjectScriptBase FindParentScriptable(Transform t)
	{
		for (Transform T = t; T; T = T.parent)
		{
			SpawnObjectScriptBase script = T.gameObject.GetComponent<SpawnObjectScriptBase>();
			if (script)
			{
				return script;
			}
		}

		return null;
	}

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
	{
		GameObject sourceObj = source.gameObject;
		GameObject relativeObj = FindObjectFromLink(relativeToObj, sourceObj, contextID);

		if (spawnObjRef.objectID == null)
		{
			Debug.LogError("GE_Spawn: invalid state for spawning");
			yield break;
		}

		WorldDefinition worldDef = GameState.Instance().worldDef;

		if (worldDef == null)
		{
			yield break;
		}

		int objectIdx = worldDef.GetSpawnObjectIndex(spawnObjRef.objectID);
		if (objectIdx < 0)
		{
			Debug.LogWarning("Couldn't find spawn object for GE_Spawn event: " + spawnObjRef.objectID);
			yield break;
		}

		SpawnObjectInfo objInfo = worldDef.ObjectDefinitions[objectIdx];
		GameObject spawnPrefab = objInfo != null ? objInfo.prefab : null;

		if (spawnPrefab == null)
		{
			Debug.LogError("Couldn't find ref object: " + spawnObjRef.objectID);
			yield break;
		}

		WorldSpawnManager worldSpawns = GameState.Instance().spawnManager;

		// Spawns are counted under the object ID unless a separate limit tag is set, which lets
		// several events share one cap.
		string spawnedObjectsTag = spawnObjRef.objectID;

		if (!String.IsNullOrEmpty(spawnedLimitIDTag))
		{
			spawnedObjectsTag = spawnedLimitIDTag;
		}

		int currentSpawnCount = worldSpawns.GetSpawnCountForObjectDef(spawnedObjectsTag);
		// A limit of 0 or less means no cap; e.g. a limit of 3 with 3 already counted spawns
		// nothing.
		if (spawnedLimit > 0 && currentSpawnCount >= spawnedLimit)
		{
			yield break;
		}

		Vector3 finalOffset = offset.ToVector();
		// With no relative object, the offset is used as a world position.
		Vector3 spawnPos = finalOffset;
		Quaternion finalRot = Quaternion.identity;

		if (relativeObj)
		{
			finalRot = relativeObj.transform.rotation * spawnPrefab.transform.rotation;			
			// The offset is turned by the relative object's rotation so that it follows that
			// object's facing, and the spawn's rotation stacks the prefab's own rotation on top.
			spawnPos = relativeObj.transform.position + (relativeObj.transform.TransformDirection(finalOffset));
		}

		SpawnObjectScriptBase script = worldSpawns.GetBuildingFromBucket(objectIdx, spawnPos, finalRot);
		if (script)
		{
			script.GE_SpawnID = spawnedObjectsTag;
			script.noEarlyCull = true;
			worldSpawns.AddRoundCleanupObj(script.gameObject);

			worldSpawns.RegisterSpawnEventForObjectDef(spawnedObjectsTag);

			if (spawnedObjectName != "")
			{
				// The context ID is appended, so the name Drone with context 7 gives Drone7.
				script.gameObject.name = spawnedObjectName + contextID;
			}
			else
			{
				if (Debug.isDebugBuild)
				{
					script.gameObject.name = objInfo.name + " " + objInfo.id + " (GE_Spawn)";
				}
			}

			if (attachToRelativeObj && relativeObj)
			{
				script.transform.parent = relativeObj.transform;

				// The search starts at the relative object itself, so a spawnable parent registers
				// the spawn to be recycled with it.
				SpawnObjectScriptBase parentScript = FindParentScriptable(relativeObj.transform);

				if(parentScript)
				{
					parentScript.AddNotifyOnRecycle(script);
					script.recycleSelfWhenParentRecycled = true;
				}	
			}

			if (fireEvent != "")
			{
                // The follow-up event runs on the new spawn with context ID -1, not with the
                // caller's context.
                GameEventStateManager.Instance().ExecuteEvent(fireEvent, script, -1, true);
			}

			// A lifetime of 0 or below, such as the -1 offered in the editor, starts no timed
			// recycle.
			if(lifetime > 0)
			{
				script.StartCoroutine(DoRecycleAfterTime(lifetime, script, objectIdx));
			}
		}
		else
		{
			Debug.LogError("Couldn't spawn copy of object from GE_Spawn. Object: " + spawnObjRef.objectID);
		}
		yield break;
	}

	IEnumerator DoRecycleAfterTime(float delay, SpawnObjectScriptBase obj, int classIdx)
	{
		yield return new WaitForSeconds(delay);
		// A spawn that was destroyed or already recycled in the meantime is left alone. Otherwise
		// it is detached first and then returned to the bucket under its definition index.
		if(obj && !obj.recycled)
		{
			obj.myTransform.parent = null;
			GameState.Instance().spawnManager.RecycleBuildingIntoBucket(obj, classIdx, true);
		}
	}

	[OnDeserializing()]
	void OnDeserialize(StreamingContext sc)
	{
		//starting in beta, spawnedObjectname can be null. make sure it's always "" instead
		if (spawnedObjectName == null)
		{
			spawnedObjectName = "";
		}
	}

	public void IconPicked(int index)
	{
		// Callback for the icon picker, where index selects an entry in the editor's spawnable
		// list.
		spawnObjRef.objectID = GameState.Instance().editor.iconList_Spawnables[index].id;

	}

	public override void OnGUI()
	{
		base.OnGUI();
		GameEventEditor.DrawHeaderTitle("Spawn Parameters");

		WorldEditor editor = GameState.Instance().editor;
		int spawnIdx = editor.FindSpawnableIndex(spawnObjRef.objectID);

		if (editor.DrawPickerIcon(editor.iconList_Spawnables, spawnIdx, "Spawn Object"))
		{
			editor.DoIconPick(editor.iconList_Spawnables, true, false, true, spawnIdx, IconPicked);
		}

		GameEventEditor.DoGUIVector("Offset: ", ref offset);

		// When the link is null, the remaining fields are not drawn.
		if (relativeToObj == null)
		{
			Debug.Log("relativeToObj is null?!");
			return;
		}

		GameEventEditor.DoGUIGameObjectLink("Relative To Object:", ref relativeToObj);
		GameEventEditor.DoGUIBool("Attach To Relative Object", ref attachToRelativeObj);
		GameEventEditor.DoGUIString("Spawned Object Name: ", ref spawnedObjectName, 150.0f);
		GameEventEditor.DoGUIString("Spawned Game Event: ", ref fireEvent, 150.0f);
		GameEventEditor.DoGUIInt("Max Spawned in world: ", ref spawnedLimit, this);
		GameEventEditor.DoGUIString("Max Spawned ID: ", ref spawnedLimitIDTag, 150.0f);
		GameEventEditor.DoGUIFloat("Object Lifetime: (-1 for infinite)", ref lifetime, this);
	}
}
