using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DropObjectHelper : MonoBehaviour {

	private bool bMoving = false;
	private Vector3 mVelocity;
	private Transform mParent;

	/// <summary>
	/// Keeps the parent for measuring its speed and detaches first, then restarts the coroutine so a
	/// second drop never runs two integrations on the same object.
	/// </summary>
	public void DoDrop(GE_DropObject parameters) {

		mParent = transform.parent;
		transform.parent = null;

		StopCoroutine("DoDrop_Internal");
		StartCoroutine("DoDrop_Internal", parameters);

	}

	private IEnumerator DoDrop_Internal(GE_DropObject parameters) {
		
		bMoving = true;
		mVelocity = Vector3.zero;

		// The parent was kept in DoDrop before it was cleared, so its speed can still be measured.
		if(parameters.addParentVelocityFactor > 0.0f) {

			Transform parentTransform = mParent;
			if(parentTransform) {

				Vector3 startPos = parentTransform.position;
				float startTime = Time.time;

				// Two frames are waited so the parent has time to move and its speed can be
				// measured.
				yield return null;
				yield return null;

				float timePassed = Time.time - startTime;
				Vector3 distTraveled = parentTransform.position - startPos;
				if(timePassed > 0.0f) {
					Vector3 measuredVelocity = distTraveled / timePassed;

					mVelocity = measuredVelocity * parameters.addParentVelocityFactor;
				}

			}

		}

		// Steps by the fixed timestep once per physics tick, and stops when the object reaches or
		// passes y = 0.
		while(true) {

			Vector3 gravity = Physics.gravity * parameters.gravityScale;
			mVelocity += gravity * Time.fixedDeltaTime;

			transform.position += mVelocity * Time.fixedDeltaTime;

			if(transform.position.y <= 0.0f) {
				break;
			}

			yield return new WaitForFixedUpdate();
		}

		bMoving = false;

	}

	public bool IsMoving() {
		return bMoving;
	}

}
