/*
 * Each frame until either object is destroyed, sets the selected axes of one object's position to
 * the target's position plus the offset and leaves the other axes as they were. The coroutine runs
 * on whatever behaviour starts it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MaintainOffsetHelper : MonoBehaviour
{
	public IEnumerator MaintainOffset(GameObject moveObject, GameObject targetObject, Vector3 offset, bool clampX, bool clampY, bool clampZ)
	{
		Transform targetT = targetObject.transform;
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
