// A small replacement for the NGUI UI library: springs a panel to a position, here at once.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	/// <summary>
	/// Moves the panel's transform to pos and its clip region the other way, so the clipped area
	/// stays put while the content scrolls.
	/// </summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null)
		{
			sp = go.AddComponent<SpringPanel>();
		}

		Transform t = go.transform;
		Vector3 delta = pos - t.localPosition;
		t.localPosition = pos;

		UIPanel panel = go.GetComponent<UIPanel>();
		if (panel != null)
		{
			panel.clipOffset -= new Vector2(delta.x, delta.y);
		}
		return sp;
	}
}
