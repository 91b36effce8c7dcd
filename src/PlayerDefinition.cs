using System;

/// <summary>
/// A world's settings for the player's craft. Speeds are in world units per second; the craft
/// flies along +x, and the camera offset and rotation are local to the craft.
/// </summary>
[Serializable]
public class PlayerDefinition
{
	/// <summary>
	/// Euler angles of the camera in VR, where the headset does the looking.
	/// </summary>
	public static Vector3Serialized DEFAULT_CAMERA_ORIENTATION = new Vector3Serialized(0.0f, 0.0f, 0.0f);

	public float maxSpeed = 400.0f;
	public float acceleration = 100.0f;
	public float strafeAccel = 400.0f;
	public float maxStrafeSpeed = 120.0f;
	public float strafeBrakeFriction = 5.0f;
	public float speedIncreasePerRegion = 0.2f;
	public float floatHeight = 2.0f;
	public float playerScale = 1.0f;

	/// <summary>
	/// Behind and above the craft.
	/// </summary>
	public Vector3Serialized cameraOffset = new Vector3Serialized(0.0f, 6.0f, -20.0f);

	/// <summary>
	/// Euler angles in degrees; 10 on x tilts the camera down towards the craft.
	/// </summary>
	public Vector3Serialized cameraRotation = new Vector3Serialized(10.0f, 0.0f, 0.0f);
}
