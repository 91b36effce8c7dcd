// A small replacement for the NGUI UI library: a checkbox that keeps its value and runs onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	/// <summary>
	/// The toggle whose onChange list is running.
	/// </summary>
	public static UIToggle current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mValue;

	public bool value
	{
		get { return mValue; }
		set
		{
			if (mValue != value)
			{
				mValue = value;
				UIToggle prev = current;
				current = this;
				EventDelegate.Execute(onChange);
				current = prev;
			}
		}
	}

	/// <summary>
	/// A click flips the value.
	/// </summary>
	public void OnClick()
	{
		if (enabled)
		{
			value = !value;
		}
	}
}
