// A small replacement for the NGUI UI library: a slider is a progress bar that the player drags, or moves by the arrow keys while it is selected.
using UnityEngine;

public class UISlider : UIProgressBar
{
	/// <summary>
	/// Left and right move the value down and up by one step, or by an eighth without steps.
	/// </summary>
	void OnKey(KeyCode key)
	{
		float step = numberOfSteps > 1 ? 1f / (numberOfSteps - 1) : 0.125f;
		if (key == KeyCode.LeftArrow)
		{
			value = value - step;
		}
		else if (key == KeyCode.RightArrow)
		{
			value = value + step;
		}
	}
}
