// A small replacement for the NGUI UI library: a scroll view moves its panel; nothing is dragged by hand here.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
	}

	public Movement movement = Movement.Horizontal;

	Vector3 mStartPosition;
	Vector2 mStartClipOffset;

	void Awake()
	{
		mStartPosition = transform.localPosition;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			mStartClipOffset = panel.clipOffset;
		}
	}

	/// <summary>
	/// Scrolls back to where the view started.
	/// </summary>
	public void ResetPosition()
	{
		transform.localPosition = mStartPosition;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			panel.clipOffset = mStartClipOffset;
		}
	}
}
