// A small replacement for the NGUI UI library: tracks a button's state (normal, hover, pressed, disabled); no colours are drawn.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	public State state = State.Normal;

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; state = value ? State.Normal : State.Disabled; }
	}

	public void OnSelect(bool isSelected)
	{
		if (isEnabled)
		{
			state = isSelected ? State.Hover : State.Normal;
		}
	}

	public void OnPress(bool isPressed)
	{
		if (isEnabled)
		{
			state = isPressed ? State.Pressed : (UICamera.selectedObject == gameObject ? State.Hover : State.Normal);
		}
	}
}
