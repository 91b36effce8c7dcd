// A small replacement for the NGUI UI library: tracks a button's state (normal, hover, pressed); no colours are drawn.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
	}

	public State state = State.Normal;

	public virtual bool isEnabled
	{
		get { return enabled; }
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
