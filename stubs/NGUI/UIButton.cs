// A small replacement for the NGUI UI library: a button runs its onClick list when it is clicked while enabled.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	/// <summary>
	/// The button whose onClick list is running.
	/// </summary>
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>
	/// Enabled while the component and its collider, if it has one, are enabled.
	/// </summary>
	public override bool isEnabled
	{
		get
		{
			if (!enabled)
			{
				return false;
			}
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
	}

	public void OnClick()
	{
		if (isEnabled)
		{
			UIButton prev = current;
			current = this;
			EventDelegate.Execute(onClick);
			current = prev;
		}
	}
}
