using UnityEngine;

/// <summary>
/// The steering mode in VR: the gamepad axis, or tilting the head. The mode is kept in the save
/// under "VRControlMode".
/// </summary>
public static class VRControls
{
	private enum ControlMode
	{
		Gamepad,
		HeadTilt
	}

	private const string CONTROL_MODE_KEY = "VRControlMode";
	// Head roll in degrees that gives full lock.
	private const float MAX_HEAD_TILT = 30f;

	private static ControlMode mControlMode = ControlMode.Gamepad;

	/// <summary>
	/// True, with the steering value, when head tilt steers instead of the axis. Tilting right
	/// (a negative roll) steers right.
	/// </summary>
	public static bool GetVRSteering(out float value)
	{
		value = 0;
		if (mControlMode != ControlMode.HeadTilt || !UnityEngine.XR.XRSettings.enabled || Camera.main == null)
		{
			return false;
		}

		value = Mathf.Clamp(-Player.clamp180(Camera.main.transform.eulerAngles.z) / MAX_HEAD_TILT, -1f, 1f);
		return true;
	}

	public static void LoadControlMode()
	{
		mControlMode = (ControlMode)SaveGame.GetInt(CONTROL_MODE_KEY, (int)ControlMode.Gamepad);
	}

	public static void ToggleControls()
	{
		mControlMode = (mControlMode == ControlMode.Gamepad) ? ControlMode.HeadTilt : ControlMode.Gamepad;
		SaveGame.SetInt(CONTROL_MODE_KEY, (int)mControlMode);
		SaveGame.Save();
	}

	public static string GetControlModeDesc()
	{
		return (mControlMode == ControlMode.HeadTilt) ? "Controls: Head Tilt" : "Controls: Gamepad";
	}
}
