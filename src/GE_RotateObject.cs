/*
 * Starts a rotation of one object, optionally relative to another, through MovementManager, and
 * keeps the event running until the rotation ends. RotateObjectParameters carries the serialized
 * rotation settings passed to MovementManager.StartRotation. Execute resolves both links, which
 * default to the event source, starts the rotation, waits out Interpolate_Time and then polls the
 * MovementInstance each frame. OnGUI edits the links, the rotation, the move type and the
 * interpolation time.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RotateObjectParameters
{
	[XmlAttribute("moveType")]
	public MoveObjectType moveType;
	public Vector3Serialized rotationOffset = new Vector3Serialized();

	[XmlAttribute("Interpolate_Time")]
	public float Interpolate_Time;
	[XmlAttribute("Acceleration")]
	public float Acceleration;
	[XmlAttribute("Accelerate_MaxSpeed")]
	public float Accelerate_MaxSpeed;
	[XmlAttribute("targetOffsetSpace")]
	public OffsetSpace targetOffsetSpace;
}

[Serializable]
public class GE_RotateObject : GameEventBase
{
	public GameObjectLink objectToRotate = new GameObjectLink(GameObjectType.EventSource, "");
	public GameObjectLink targetObject = new GameObjectLink(GameObjectType.EventSource, "");

	public RotateObjectParameters rotateParms = new RotateObjectParameters();

	WaitForSeconds wait;


	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
	{
		GameObject sourceObj = source.gameObject;
		if (!sourceObj)
		{
			yield break;
		}

		GameObject rotObj = FindObjectFromLink(objectToRotate, sourceObj, contextID);
		GameObject targObj = FindObjectFromLink(targetObject, sourceObj, contextID);

		// A target link that resolves to nothing passes a null transform to StartRotation.
		Transform targT = targObj ? targObj.transform : null;

		if (rotObj == null)
		{
			Debug.Log("GE_Rotate couldn't find object to move: " + eventID);
			yield break;
		}
		SpawnObjectScriptBase spawnComponent = rotObj.GetComponent<SpawnObjectScriptBase>();

		MovementManager.MovementInstance moveInst = MovementManager.StartRotation(spawnComponent, targT, rotateParms);

		int rotateID = moveInst.rotationUniqueID;

		if (wait == null)
		{
			// Built once per event instance from the first run's Interpolate_Time, clamped to at
			// least 0.
			wait = new WaitForSeconds(Mathf.Max(0, rotateParms.Interpolate_Time));
		}

		yield return wait;

		// The wait also ends if rotationUniqueID changes from the value recorded at start.
		while (moveInst.rotating && moveInst.rotationUniqueID == rotateID)
		{
			yield return null;
		}
	}

	public override void OnGUI()
	{
		base.OnGUI();

		GameEventEditor.DrawHeaderTitle("Rotation Parameters");

		GameEventEditor.DoGUIGameObjectLink("Object To Rotate:", ref objectToRotate);
		GameEventEditor.DoGUIGameObjectLink("Relative to Object", ref targetObject);
		GameEventEditor.DoGUIVector("Rotation:", ref rotateParms.rotationOffset);

		int mType = (int)rotateParms.moveType;
		GameEventEditor.DoGUIEnum("Move Type:", ref mType, typeof(MoveObjectType));
		rotateParms.moveType = (MoveObjectType)mType;

		GameEventEditor.DoGUIFloat("Interpolate Time ('Interpolate' mode only):", ref rotateParms.Interpolate_Time, this);

	}
}
