using UnityEngine;

/// <summary>
/// A planar shadow: the object is projected along the light's direction onto the shadow plane.
/// WorldSpawnManager.SetupShadowComponent assigns the camera, light, plane and renderer.
/// </summary>
public class PlaneShadow : MonoBehaviour
{
	public Camera cam;
	public Light theLight;
	public Transform plane;
	public Renderer objToProjectRenderer;

	// Where the shadow falls on the plane, updated each frame while it is shown.
	public Vector3 shadowPosition;
	private bool shadowVisible = true;

	public bool IsSetup
	{
		get { return cam != null && theLight != null && plane != null; }
	}

	public void SetEnabled(bool visible)
	{
		shadowVisible = visible;
	}

	void LateUpdate()
	{
		if (!IsSetup || !shadowVisible)
		{
			return;
		}

		Vector3 lightDir = theLight.transform.forward;
		// A light from below the horizon casts nothing onto the plane.
		if (lightDir.y >= 0)
		{
			return;
		}

		Vector3 pos = objToProjectRenderer ? objToProjectRenderer.transform.position : transform.position;
		shadowPosition = pos + lightDir * ((plane.position.y - pos.y) / lightDir.y);
	}
}
