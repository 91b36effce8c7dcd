// A small replacement for the NGUI UI library: helpers for UI objects.
using UnityEngine;

public static class NGUITools
{
	/// <summary>
	/// The UI sound volume; nothing sounds.
	/// </summary>
	public static float soundVolume = 1f;

	/// <summary>
	/// A new child of parent, a copy of prefab when one is given, at the parent's origin and on
	/// its layer.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab = null)
	{
		GameObject go = prefab != null ? Object.Instantiate(prefab) : new GameObject();
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}
}
