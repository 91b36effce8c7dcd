/*
 * Pins the chosen axes of one object's position to another object's position plus a fixed offset,
 * every frame, for as long as both objects exist. Execute resolves both links against the event
 * source. It then hands the per-frame loop to the moved object's own SpawnObjectScriptBase as a
 * coroutine and finishes at once, so the event does not wait for the tracking to end. OnGUI edits
 * the links, the offset and the three axis flags that the loop reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GE_MaintainOffset : GameEventBase
{
	public GameObjectLink objectToMove = new GameObjectLink();
	public GameObjectLink targetObject = new GameObjectLink();
	public Vector3Serialized offset = new Vector3Serialized();
	public bool clampX = true;
	public bool clampY = true;
	public bool clampZ = true;

	public override void OnGUI()
	{
		base.OnGUI();
		GameEventEditor.DrawHeaderTitle("Maintain Offset");
		GameEventEditor.DoGUIGameObjectLink("Object To Move:", ref objectToMove);
		GameEventEditor.DoGUIGameObjectLink("Target Object", ref targetObject);
		GameEventEditor.DoGUIVector("Offset:", ref offset);

		GameEventEditor.DoGUIBool("Maintain X (forward) offset:", ref clampX);
		GameEventEditor.DoGUIBool("Maintain Y (vertical) offset:", ref clampY);
		GameEventEditor.DoGUIBool("Maintain Z (side-to-side) offset:", ref clampZ);
	}

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
	{
		GameObject sourceObj = source.gameObject;
		GameObject moveObj = FindObjectFromLink(objectToMove, sourceObj, contextID);
		GameObject targObj = FindObjectFromLink(targetObject, sourceObj, contextID);

		if (moveObj == null)
		{
			Debug.LogError("GE_MaintainObjectOffset couldn't find object to move: " + objectToMove);
			yield break;
		}

		if (targObj == null)
		{
			Debug.LogError("GE_MaintainObjectOffset with name [" + eventID + "] couldn't find object to match movement to " + moveObj);
			yield break;
		}

		SpawnObjectScriptBase moveScript = moveObj.GetComponent<SpawnObjectScriptBase>();

		// The tracking coroutine belongs to the moved object's component, so it ends with that
		// component's coroutines and not with the event's source.
		if (moveScript)
		{
			moveScript.StartCoroutine(MaintainOffset(moveObj, targObj, offset.ToVector(), clampX, clampY, clampZ));

		}
		else
		{
			Debug.LogWarning("Couldn't execute GE_MaintainOffset on " + moveObj.name + " because it wasn't a spawnable type.");
		}

		yield break;
	}

	public IEnumerator MaintainOffset(GameObject moveObject, GameObject targetObject, Vector3 offset, bool clampX, bool clampY, bool clampZ)
	{
		Transform targetT = targetObject.transform;
		// Unity's overloaded bool test ends the loop once either object is destroyed. Axes that
		// are not selected keep the mover's current value; e.g. target (10,2,0), offset (5,0,0),
		// only X selected, mover (0,7,3) becomes (15,7,3).
		while (moveObject && targetObject)
		{
			Vector3 newPos = moveObject.transform.position;

			if (clampX)
			{
				newPos.x = targetT.position.x + offset.x;
			}

			if (clampY)
			{
				newPos.y = targetT.position.y + offset.y;
			}

			if (clampZ)
			{
				newPos.z = targetT.position.z + offset.z;
			}

			moveObject.transform.position = newPos;

			yield return null;
		}
	}
}
