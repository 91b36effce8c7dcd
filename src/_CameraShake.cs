using UnityEngine;
using ThinksquirrelSoftware.Utilities;	// Load the Utilities namespace (the namespace this is in was planned for the eventual addition of more utility classes.)

/// <summary>
/// Concrete subclass so the component appears in the menu.
/// </summary>
[AddComponentMenu("Utilities/Camera Shake")]	// Add the class to the menu for easier access.
public class _CameraShake : ThinksquirrelSoftware.Utilities.CameraShake {}
