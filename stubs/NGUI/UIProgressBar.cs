// A small replacement for the NGUI UI library: a 0..1 value, in steps if numberOfSteps is over 1, that runs onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	/// <summary>
	/// The bar whose onChange list is running.
	/// </summary>
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	public int numberOfSteps = 0;

	float mValue = 1f;

	public float value
	{
		get
		{
			if (numberOfSteps > 1)
			{
				return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			}
			return mValue;
		}
		set
		{
			float before = this.value;
			mValue = Mathf.Clamp01(value);
			if (before != this.value)
			{
				UIProgressBar prev = current;
				current = this;
				EventDelegate.Execute(onChange);
				current = prev;
			}
		}
	}
}
