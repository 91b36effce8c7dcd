using UnityEngine;

/// <summary>
/// The planar shadow of an object, cast by the light onto the shadow plane.
/// WorldSpawnManager.SetupShadowComponent assigns the camera, light, plane and renderer.
/// </summary>
public class PlaneShadow : MonoBehaviour
{
	public Camera cam;
	public Light theLight;
	public Transform plane;
	public Renderer objToProjectRenderer;

	public bool IsSetup
	{
		get { return cam != null && theLight != null && plane != null; }
	}

	public void SetEnabled(bool visible)
	{
		enabled = visible;
	}
}
