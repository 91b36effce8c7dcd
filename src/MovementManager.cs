/*
 * Moves and rotates spawned objects over time, using one shared static pool of MovementInstance
 * records. StartMovement and StartRotation attach at most one record to each object, stored in its
 * moveInstanceParms, and add it to activeMovements. UpdateAll runs each frame and walks that list
 * round-robin, doing at most 250 updates per call. It steps each record's position and rotation,
 * and spaces out updates for far or irrelevant objects when the list is large. Records whose move
 * and rotation are both done, or whose object is gone, are reset and pushed back to the pool;
 * Cleanup returns every record at once. init fills the pool ahead of time; if the pool runs dry,
 * new records are allocated instead.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class MovementManager : MonoBehaviour 
{
	/// <summary>
	/// One record holds an object's move and its rotation together, so both can run at once. The
	/// moving and rotating flags tell which half is still live, and the record is released only
	/// when both are false.
	/// </summary>
	public class MovementInstance
	{
		public RotateObjectParameters rotateParms				= null;
		public MoveObjectParameters movementParms				= null;
		public SpawnObjectScriptBase movingObject				= null;
		public Transform moveTargetTransform					= null;
		/// <summary>
		/// For a target other than the object itself, this is the start position relative to the
		/// target's world position, so the path's start follows the target as it moves.
		/// </summary>
		public Vector3 moveStartOffsetPos						= Vector3.zero;
		public Vector3 targetPosition							= Vector3.zero;
		public float moveTimeLeft								= 0.0f;
		public bool moving										= false;
		public Vector3 velocity									= Vector3.zero;

		public float rotateTimeLeft								= 0.0f;
		public Quaternion rotateStart 							= Quaternion.identity;
		public Quaternion targetRotation						= Quaternion.identity;
		public Transform rotateTargetTransform					= null;
		public int rotationUniqueID								= 0;
		public int movementUniqueID								= 0;
		public bool rotating									= false;
		/// <summary>
		/// lastUpdateTime is the currentTime of the last step applied; deltaTime is measured from
		/// it. nextUpdateFrame is the earliest frame on which the record may step again.
		/// </summary>
		public float lastUpdateTime								= 0;
		public int nextUpdateFrame								= 0;
		public LinkedListNode<MovementInstance> activeListNode	= null;

	}

	static GameState gameState;
	/// <summary>
	/// Capacity and initial fill of the pool.
	/// </summary>
	static int NUM_MOVEMENTS = 350;

	static Stack<MovementInstance> movementParmsPool	= new Stack<MovementInstance>(NUM_MOVEMENTS);
	static List<MovementInstance> activeMovements		= new List<MovementInstance>(NUM_MOVEMENTS);

	static int movementCurrentID						= 0;
	static int rotate_CurrentID						= 0;


	static float currentTime							= 0;
	static int currentFrame								= 0;
	/// <summary>
	/// Cursor into activeMovements that persists between calls. When the 250-update cap ends a
	/// pass, the next frame resumes from here.
	/// </summary>
	static int nextUpdateIndex							= 0;




	public static void init()
	{
		//pool memorz so we don't call allocs every frame.
		for (int i = 0; i < NUM_MOVEMENTS; i++)
		{
			movementParmsPool.Push(new MovementInstance());
		}
		gameState = GameState.Instance();
	}

	/// <summary>
	/// Reuses the object's existing record, so starting a move keeps any running rotation. The
	/// target is computed in world space, then converted into the parent's local space, because
	/// localPosition is what gets written. With Interpolate_Time &lt;= 0 and a type other than
	/// Accelerate, the object snaps to the target and moving stays false. UpdateAll then releases
	/// the record on its next visit unless a rotation is running.
	/// </summary>
	public static MovementInstance StartMovement(SpawnObjectScriptBase moveObject, GameObject targetObject, MoveObjectParameters movementParms)
	{
		MovementInstance moveInstance = GetAndScheduleMovementInstance(moveObject);
		moveInstance.movementParms = movementParms;
		moveInstance.movementUniqueID = movementCurrentID++;

		Transform movingTransform = moveObject.myTransform;
		Vector3 targetOffset = movementParms.offset.ToVector();
		OffsetSpace offsetSpace = movementParms.targetOffsetSpace;
		Vector3 movingStartPos = movingTransform.localPosition;

		Vector3 moveStartOffset = movingStartPos;
		moveInstance.moveTargetTransform = targetObject ? targetObject.transform : null;

		if (targetObject && targetObject != moveObject.gameObject)
		{
			//offset the target offset by the delta of the current position

			moveStartOffset = movingStartPos - moveInstance.moveTargetTransform.position;

		}

		float timeToInterpolate = movementParms.Interpolate_Time;

		moveInstance.moveTimeLeft = timeToInterpolate;
		moveInstance.moveStartOffsetPos = moveStartOffset;
		moveInstance.velocity = Vector3.zero;

		// With no target object, CalcTargetPosWorld returns the offset itself, so the offset acts
		// as an absolute world point.
		moveInstance.targetPosition = CalcTargetPosWorld(moveInstance.moveTargetTransform, targetOffset, offsetSpace);

		//if the move target isn't the object's parent, it needs to be transformed into local coordinates
		if (movingTransform.parent != null)
		{
			moveInstance.targetPosition = movingTransform.parent.transform.InverseTransformPoint(moveInstance.targetPosition) ;
		}

		// Accelerate is never snapped because it ignores the interpolation time; it always starts
		// in the moving state.
		if (movementParms.Interpolate_Time <= 0.0f && movementParms.moveType != MoveObjectType.Accelerate)
		{
			movingTransform.localPosition = moveInstance.targetPosition;
			moveInstance.moving = false;
		}
		else
		{
			moveInstance.moving = true;
		}

		return moveInstance;
	}

	/// <summary>
	/// Reuses the object's record only while that record still names this object. A released record
	/// may have been handed to another object, and this check catches that case. A new record's
	/// lastUpdateTime is set to currentTime, so its first deltaTime is measured from the last
	/// UpdateAll.
	/// </summary>
	static MovementInstance GetAndScheduleMovementInstance(SpawnObjectScriptBase moveObject)
	{

		//shortcut. grab this instance if it's not there

		if (moveObject.moveInstanceParms == null || moveObject.moveInstanceParms.movingObject != moveObject)
		{
			//grab a new move instance
			moveObject.moveInstanceParms = GetAMovementInstance();
			activeMovements.Add(moveObject.moveInstanceParms);
			moveObject.moveInstanceParms.movingObject = moveObject;
			moveObject.moveInstanceParms.lastUpdateTime = currentTime;
		}

		return moveObject.moveInstanceParms;
	}

	/// <summary>
	/// Pops from the pool, or allocates a new record when the pool is empty; the warning is logged
	/// only in editor debug builds.
	/// </summary>
	static MovementInstance GetAMovementInstance()
	{
		MovementInstance theInstance = null;

		if (movementParmsPool.Count > 0)
		{
			theInstance = movementParmsPool.Pop();
		}
		else 
		{
			if (Debug.isDebugBuild && Application.isEditor)
				Debug.LogWarning("Spawning MoveInstance at runtime! Are you leaking something?");
			
			theInstance = new MovementInstance();
		}

		return theInstance;
	}

	/// <summary>
	/// In Local space the offset is turned by the target's orientation before being added. Example:
	/// a target at (10,0,0) rotated 90 degrees about Y, with offset (0,0,5), gives (5,0,0) +
	/// (10,0,0) = (15,0,0). In any other space the offset is added unchanged.
	/// </summary>
	public static Vector3 CalcTargetPosWorld(Transform targetObj, Vector3 offset, OffsetSpace targetOffsetSpace)
	{
		Vector3 result = offset;

		if (targetObj)
		{

			if (targetOffsetSpace == OffsetSpace.Local)
			{
				result = targetObj.position + targetObj.TransformDirection(offset);
			}
			else
			{
				result = targetObj.position + offset;
			}
		}

		return result;
	}

	/// <summary>
	/// Uses the target's localRotation, not its world rotation, and applies offsetRot after it.
	/// With no target, offsetRot is returned as an absolute rotation.
	/// </summary>
	public static Quaternion CalcTargetRotation(Transform targetObj, Quaternion offsetRot)
	{
		Quaternion result = offsetRot;

		if (targetObj)
		{
			result = targetObj.localRotation * offsetRot;
		}

		return result;
	}
			
	/// <summary>
	/// Faces the object along its velocity only above 1 unit per second, so slow drift does not set
	/// the facing. The factor of 10 only moves the look point farther out; the direction is
	/// unchanged.
	/// </summary>
	static void UpdateFacingRotation(MoveObjectParameters moveParms, Vector3 velocity, Transform movingTransform)
	{
		if (moveParms.faceMovementDirection == true && velocity.magnitude > 1.0f )
		{
			movingTransform.LookAt(movingTransform.position + (velocity * 10.0f), Vector3.up);
		}
	}

	/// <summary>
	/// Runs in one of two modes. Timed interpolation re-evaluates its start and end points each
	/// step, so it tracks a moving target. Accelerate instead steers toward the target with limited
	/// speed until it gets within 1 unit.
	/// </summary>
	static void UpdateLocation(MovementInstance instance)
	{
		Transform movingTransform				= instance.movingObject.myTransform;
		Transform targetTransform				= instance.moveTargetTransform;

		Vector3 targetOffset					= instance.movementParms.offset.ToVector();
		OffsetSpace targetOffsetSpace			= instance.movementParms.targetOffsetSpace;

		bool moveTargetIsSelf					= targetTransform != null && targetTransform == movingTransform;
		float timeToInterpolate					= instance.movementParms.Interpolate_Time;
		bool movingTransformHasParent			= movingTransform.parent != null;
		// Measured since this record's own last step, so a throttled record that skipped frames
		// takes one larger step.
		float deltaTime							= currentTime - instance.lastUpdateTime;

		if (instance.movementParms.moveType != MoveObjectType.Accelerate)
		{
			if (instance.moveTimeLeft > 0.0f)
			{
				// Clamped at zero so the final step lands lerpAmount at exactly 1.
				instance.moveTimeLeft = Mathf.Max(0.0f, instance.moveTimeLeft - deltaTime);

				// The position before this step, kept so velocity can be derived after the step.
				Vector3 movingStartPositon			= movingTransform.localPosition;
				Vector3 moveStartOffset				= instance.moveStartOffsetPos;
				//offset the startoffset if not self target
				if (targetTransform != null && targetTransform != movingTransform)
				{
					moveStartOffset = targetTransform.position + instance.moveStartOffsetPos;
				}
				//update target position if not self target
				if (!moveTargetIsSelf)
				{
					instance.targetPosition = CalcTargetPosWorld(targetTransform, targetOffset, targetOffsetSpace);
					//if the move target isn't the object's parent, it needs to be transformed into local coordinates
					if (movingTransformHasParent)
					{
						instance.targetPosition = movingTransform.parent.transform.InverseTransformPoint(instance.targetPosition);
					}
				}

				// Fraction of the interpolation time that has passed. Example: Interpolate_Time 2
				// and moveTimeLeft 0.5 give (2 - 0.5) / 2 = 0.75.
				float lerpAmount = (timeToInterpolate - instance.moveTimeLeft) / timeToInterpolate;

				// Remaps the linear fraction onto an easing curve; any other type stays linear.
				switch (instance.movementParms.moveType)
				{
					case MoveObjectType.Interpolate_Smooth:
						lerpAmount = Mathf.SmoothStep(0.0f, 1.0f, lerpAmount);
						break;
					case MoveObjectType.Interpolate_EaseIn:
						lerpAmount = GameEventBase.EaseInSine(lerpAmount);
						break;
					case MoveObjectType.Ineterpolate_EaseInSteep:
						lerpAmount = GameEventBase.EaseInQuadratic(lerpAmount);
						break;
					default:
						break;

				}

				// Lerps from the fixed start point to the current target, not from the current
				// position, so the curve's shape holds even while the target moves.
				instance.movingObject.myTransform.localPosition = Vector3.Lerp(moveStartOffset, instance.targetPosition, lerpAmount);

				if (deltaTime > 0.0f)
				{
					// Blends this step's velocity into a running average with weight 5 *
					// deltaTime. At deltaTime 0.02 the weight is 0.1, so the result is 90% the old
					// velocity and 10% the new one.
					Vector3 targetVelocity = (movingTransform.localPosition - movingStartPositon) / deltaTime;
					float falloff = deltaTime * 5.0f;
					instance.velocity = instance.velocity * (1.0f - falloff) + (targetVelocity * falloff);
				
					UpdateFacingRotation(instance.movementParms, instance.velocity, movingTransform);
				}

				// When time runs out moving clears, and UpdateAll releases the record unless it is
				// also rotating.
				instance.moving = instance.moveTimeLeft > 0.0f;
			}
		}
		else
		{
			//recalculate the target pos
			instance.targetPosition = CalcTargetPosWorld(targetTransform, targetOffset, targetOffsetSpace);
			// The target is recomputed every step in Accelerate mode as well, and converted into
			// parent-local space.
			if (movingTransformHasParent)
			{
				instance.targetPosition = movingTransform.parent.transform.InverseTransformPoint(instance.targetPosition);
			}

			//accelerate is a special case, accelerates until reaching the target and stops
			Vector3 deltaPosition = instance.targetPosition - movingTransform.localPosition;
			// Within 1 unit, the object snaps to the target and stops.
			if (deltaPosition.magnitude < 1.0f)
			{
				instance.movingObject.myTransform.localPosition = instance.targetPosition;
				instance.moving = false;
			}
			else
			{
				// Adds Acceleration * deltaTime toward the target, then caps the speed at
				// Accelerate_MaxSpeed. Example: Acceleration 100 at deltaTime 0.02 adds 2 units
				// per second each step.
				instance.velocity += deltaPosition.normalized * instance.movementParms.Acceleration * deltaTime;
				if (instance.velocity.magnitude > instance.movementParms.Accelerate_MaxSpeed)
				{
					instance.velocity = instance.velocity.normalized * instance.movementParms.Accelerate_MaxSpeed;
				}
			
				//set the position
				instance.movingObject.myTransform.localPosition = movingTransform.localPosition + instance.velocity * deltaTime;
				UpdateFacingRotation(instance.movementParms, instance.velocity, movingTransform);
			}
		}
	}

	/// <summary>
	/// Works like StartMovement, but for rotation, and shares the object's record with any running
	/// move. The target rotation is the target's localRotation times the Euler offset; with a null
	/// target the offset is used as an absolute rotation. A time of 0 or less snaps at once.
	/// </summary>
	public static MovementInstance StartRotation(SpawnObjectScriptBase rotateObject, Transform targetTransform, RotateObjectParameters rotateParms)
	{
		MovementInstance moveInstance = GetAndScheduleMovementInstance(rotateObject);
		moveInstance.rotateParms = rotateParms;
		moveInstance.rotationUniqueID = rotate_CurrentID++;

		Transform rotatingTransform = rotateObject.myTransform;
		Quaternion movingStartRotation = rotatingTransform.localRotation;
	
		bool bRotateTargetIsSelf = targetTransform == rotatingTransform;
		Quaternion rotationOffset = Quaternion.Euler(rotateParms.rotationOffset.ToVector());
		Quaternion targetRotation = CalcTargetRotation(targetTransform, rotationOffset);

		float timeToInterpolate = rotateParms.Interpolate_Time;

		moveInstance.rotateTimeLeft = timeToInterpolate;
		moveInstance.rotateStart = movingStartRotation;
		moveInstance.targetRotation = targetRotation;
		moveInstance.rotateTargetTransform = targetTransform;

		if (timeToInterpolate <= 0.0f)
		{
			rotatingTransform.localRotation = targetRotation;
			moveInstance.rotating = false;
		}
		else
		{
			moveInstance.rotating = true;
		}

		return moveInstance;
	}

	/// <summary>
	/// Returns the new local rotation through the out parameter, lerping from the fixed start
	/// rotation to the target. The target is re-evaluated each step unless the target is the object
	/// itself. While no time is left, the result stays identity.
	/// </summary>
	static void UpdateRotation(MovementInstance instance, out Quaternion resultLocalRotation)
	{
		resultLocalRotation = Quaternion.identity;

		if (instance.rotateTimeLeft > 0.0f)
		{
			Quaternion rotationOffset	= Quaternion.Euler(instance.rotateParms.rotationOffset.ToVector());


			float deltaTime				= currentTime - instance.lastUpdateTime;
			float timeToInterpolate		= instance.rotateParms.Interpolate_Time;

			instance.rotateTimeLeft = Mathf.Max(0.0f, instance.rotateTimeLeft - deltaTime);



			//update target rotation if target isn't self
			if (instance.rotateTargetTransform != instance.movingObject.myTransform)
			{
				instance.targetRotation = CalcTargetRotation(instance.rotateTargetTransform, rotationOffset);
			}

			// Same time fraction as in UpdateLocation, e.g. 1 second of 4 elapsed gives 0.25
			// before easing.
			float lerpAmount = (timeToInterpolate - instance.rotateTimeLeft) / timeToInterpolate;

			switch (instance.rotateParms.moveType)
			{
				case MoveObjectType.Interpolate_Smooth:
					lerpAmount = Mathf.SmoothStep(0.0f, 1.0f, lerpAmount);
					break;
				case MoveObjectType.Interpolate_EaseIn:
					lerpAmount = GameEventBase.EaseInSine(lerpAmount);
					break;
				case MoveObjectType.Ineterpolate_EaseInSteep:
					lerpAmount = GameEventBase.EaseInQuadratic(lerpAmount);
					break;
				default:
					break;

			}

			resultLocalRotation = Quaternion.Lerp(instance.rotateStart, instance.targetRotation, lerpAmount);
			instance.rotating = instance.rotateTimeLeft > 0.0f;
		}
	}

	/// <summary>
	/// Stops after 250 real updates, or after as many visits as there were records when the call
	/// began. Records that are waiting for a later frame use up a visit but not an update.
	/// </summary>
	public static void UpdateAll()
	{
		int maxUpdatesPerFrame = 250;

		currentTime = Time.timeSinceLevelLoad;
		currentFrame = Time.frameCount;


		bool optSteps = false;
		float playerPosX = 0;
		WorldSpawnManager spawnManager = null;

		// Update spacing only kicks in when a player exists and more than 250 records are active.
		if (GameState.Instance().mPlayer && activeMovements.Count > maxUpdatesPerFrame)
		{
			optSteps = true;
			playerPosX = GameState.Instance().mPlayer.transform.position.x;
			spawnManager = GameState.Instance().spawnManager;
		}

		// Pulls the cursor back into range after records were removed since the last call.
		nextUpdateIndex = Mathf.Clamp(nextUpdateIndex, 0, activeMovements.Count - 1);

		int updateCount = 0;
		int tryCount = 0;

		//perf stuff
		if (Debug.isDebugBuild && activeMovements.Count > 300)
		{
			Debug.LogWarning("active movements: " + activeMovements.Count);
		}

		int activeMovementsNum = activeMovements.Count;
 
		while (activeMovements.Count > 0 && updateCount < maxUpdatesPerFrame && tryCount < activeMovementsNum)
		{
			MovementInstance instance = activeMovements[nextUpdateIndex];

			SpawnObjectScriptBase movingObject = instance.movingObject;
			// A record stays live only while it is flagged, its object still exists, still points
			// back to it, and is active in the hierarchy. Otherwise both flags are cleared, so the
			// record is released below; deactivating an object therefore ends its movement.
			if ((instance.moving || instance.rotating) && movingObject && movingObject.moveInstanceParms == instance && movingObject.gameObject.activeInHierarchy)
			{
				if (instance.nextUpdateFrame <= currentFrame)
				{
					updateCount++;

					if (instance.moving)
					{
						UpdateLocation(instance);						
					}
					if (instance.rotating)
					{
						Quaternion localRotation;
						UpdateRotation(instance, out localRotation);
						instance.movingObject.myTransform.localRotation = localRotation;
					}

					//calc new update rate
					float deltaX = instance.movingObject.myTransform.position.x - playerPosX;
					int stepUpdates = 0;
					if (optSteps)
					{
						//throttle updates for objects behind the player
						if (spawnManager.ObjectIsRelevantToPlayer(instance.movingObject.myTransform.position, instance.movingObject.radius) == false)
						{
							stepUpdates = 5;
						}
						else if (deltaX > 1500)
						{
							stepUpdates = 4;
						}
						else if (deltaX > 1000)
						{
							stepUpdates = 3;
						}
						else if (deltaX > 800)
						{
							stepUpdates = 2;
						}
					};

					instance.nextUpdateFrame = currentFrame + stepUpdates;
					// Set after the step, so the next deltaTime covers every frame that was
					// skipped.
					instance.lastUpdateTime = currentTime;
				}
				//if it's either not movingObject(dead) or wrong instanceParams(dead), mark as dead
			}
			else
			{
				instance.moving = false;
				instance.rotating = false;

			}

			//go and cleanup movement instance if neither move or rotate remains
			if (!instance.moving && !instance.rotating)
			{
				// RemoveAt shifts later records down a slot. The decrement cancels the increment
				// below, so the record that moved into this slot is visited next.
				activeMovements.RemoveAt(nextUpdateIndex);
				nextUpdateIndex--;

				if (instance.movingObject)
				{
					// Clearing the object's reference lets the next StartMovement or StartRotation
					// fetch a fresh record.
					instance.movingObject.moveInstanceParms = null;
				}

				instance.movingObject = null;
				instance.movementUniqueID = -1;
				instance.rotationUniqueID = -1;

				movementParmsPool.Push(instance);
			}

			nextUpdateIndex++;
			tryCount++;

			// Wraps the cursor, so a pass can continue from the start of the list.
			if (nextUpdateIndex >= activeMovements.Count)
				nextUpdateIndex = 0;
		}
	}

	/// <summary>
	/// Returns every active record to the pool, taking them from the end of the list so no elements
	/// shift, and resets the cursor.
	/// </summary>
	public static void Cleanup()
	{
		while (activeMovements.Count > 0)
		{
			MovementInstance instance = activeMovements[activeMovements.Count - 1];

			if (instance.movingObject)
			{
				instance.movingObject.moveInstanceParms = null;
			}
			instance.movingObject = null;
			instance.moving = false;
			instance.rotating = false;
			instance.movementUniqueID = -1;
			instance.rotationUniqueID = -1;

			movementParmsPool.Push(instance);
			activeMovements.RemoveAt(activeMovements.Count - 1);
		}

		nextUpdateIndex = 0;
	}
}
