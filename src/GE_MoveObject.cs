/*
 * Starts a movement of one object toward or relative to a target through MovementManager, and
 * keeps the event running until that movement is over. MoveObjectParameters is the serialized
 * settings block handed straight to MovementManager.StartMovement. GE_MoveObject resolves the
 * mover and target from links, starts the movement, waits out Interpolate_Time, then polls the
 * returned MovementInstance each frame. OnGUI edits those same settings, passing the enums through
 * ints.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MoveObjectParameters
{
	[XmlAttribute("moveType")]
	public MoveObjectType moveType;
    public Vector3Serialized offset = new Vector3Serialized();
	[XmlAttribute("Interpolate_Time")]
	public float Interpolate_Time;
	[XmlAttribute("Acceleration")]
	public float Acceleration;
	[XmlAttribute("Accelerate_MaxSpeed")]
    public float Accelerate_MaxSpeed;
	[XmlAttribute("targetOffsetSpace")]
	public OffsetSpace targetOffsetSpace;
    [XmlAttribute("faceMovementDirection")]
    public bool faceMovementDirection = false;
}

[Serializable]
public class GE_MoveObject : GameEventBase
{
	public GameObjectLink objectToMove = new GameObjectLink();
	public GameObjectLink targetObject = new GameObjectLink();

	public class MovementParms
	{
		public GameObject m_moveObject;
		public GameObject m_targetObj;
		public MoveObjectParameters mParms;

		public MovementParms(GameObject mover, GameObject target, MoveObjectParameters moveParms)
		{
			m_moveObject = mover;
			m_targetObj = target;
			mParms = moveParms;
		}
	}

	public MoveObjectParameters moveParms = new MoveObjectParameters();

	/// <summary>
	/// Created on the first Execute from that run's Interpolate_Time, with negative values raised
	/// to 0, and reused by every later run of this event instance.
	/// </summary>
	WaitForSeconds wait;

	public override void OnGUI()
	{
		base.OnGUI();
		GameEventEditor.DrawHeaderTitle("MOVEMENT");

		GameEventEditor.DoGUIGameObjectLink("Object To Move:", ref objectToMove);
		GameEventEditor.DoGUIGameObjectLink("Target Object", ref targetObject);
		GameEventEditor.DoGUIVector("Offset:", ref moveParms.offset);

		// The enum is round-tripped through an int because DoGUIEnum edits a ref int.
		int offsetSpace = (int)moveParms.targetOffsetSpace;
		GameEventEditor.DoGUIEnum("Offset Space (assumed to be 'world' if there is no target object):", ref offsetSpace, typeof(OffsetSpace));
		moveParms.targetOffsetSpace = (OffsetSpace)offsetSpace;
        GameEventEditor.DoGUIBool("Face Movement Direction: ", ref moveParms.faceMovementDirection);

		int mType = (int)moveParms.moveType;
		GameEventEditor.DoGUIEnum("Move Type:", ref mType, typeof(MoveObjectType));
		moveParms.moveType = (MoveObjectType) mType;

		GameEventEditor.DoGUIFloat("Interpolate Time ('Interpolate' mode only):", ref moveParms.Interpolate_Time, this);
		GameEventEditor.DoGUIFloat("Acceleration ('Accelerate' mode only):", ref moveParms.Acceleration, this);
		GameEventEditor.DoGUIFloat("Max Speed ('Accelerate' mode only):", ref moveParms.Accelerate_MaxSpeed, this);
	}

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
	{
		GameObject sourceObj = source.gameObject;
		GameObject moveObj = FindObjectFromLink(objectToMove, sourceObj, contextID);
		GameObject targObj = FindObjectFromLink(targetObject, sourceObj, contextID);

		if (moveObj == null)
		{
			Debug.LogWarning("GE_MoveObject couldn't find object to move: " + objectToMove.type + "[" + objectToMove.optionalObjectName + "]");
			yield break;
		}

		SpawnObjectScriptBase spawnComponent = moveObj.GetComponent<SpawnObjectScriptBase>();
		// The mover's SpawnObjectScriptBase is passed as found, and the target may be null when
		// its link resolves to nothing.
		MovementManager.MovementInstance moveInst = MovementManager.StartMovement(spawnComponent, targObj, moveParms);
		int moveID = moveInst.movementUniqueID;

		if (wait == null)
		{
			wait = new WaitForSeconds(Mathf.Max(0, moveParms.Interpolate_Time));
		}

		yield return wait;

		// The wait ends when the instance stops moving, or when its movementUniqueID differs from
		// the value recorded at start, even if moving is still true.
		while (moveInst.moving && moveInst.movementUniqueID == moveID)
		{
			yield return null;
		}
	}
}
