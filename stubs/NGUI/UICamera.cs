// A small replacement for the NGUI UI library: the UI event state (selection, control scheme) and controller input.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ControlScheme
	{
		Mouse,
		Touch,
		Controller,
	}

	/// <summary>
	/// A pointer (mouse, touch or controller) and the object it is on.
	/// </summary>
	public class MouseOrTouch
	{
		public GameObject current;
	}

	public delegate void OnSelectionChanged(GameObject go);
	public delegate float GetAxisFunc(string axisName);

	public static ControlScheme currentScheme = ControlScheme.Mouse;
	public static MouseOrTouch controller = new MouseOrTouch();
	public static MouseOrTouch currentTouch;

	/// <summary>
	/// While set, the camera handles no input.
	/// </summary>
	public static bool disableInput;

	public static OnSelectionChanged onSelectionChanged;

	/// <summary>
	/// Reads the controller axes; the camera does not navigate until one is set.
	/// </summary>
	public static GetAxisFunc GetAxis;

	// The axis names that the game's axis function reads.
	const string HorizontalAxis = "Horiz";
	const string VerticalAxis = "Vert";

	public bool useMouse = true;
	public bool useTouch = true;
	public KeyCode submitKey0 = KeyCode.Return;
	public KeyCode submitKey1 = KeyCode.JoystickButton0;

	static readonly KeyCode[] ArrowKeys = { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow };

	static GameObject mSelected;
	GameObject mPressed;
	float mLastHorizontal;
	float mLastVertical;

	/// <summary>
	/// Setting it sends OnSelect(false) to the old object, tells onSelectionChanged, and sends
	/// OnSelect(true) to the new one. A handler that selects another object ends the change.
	/// </summary>
	public static GameObject selectedObject
	{
		get { return mSelected != null ? mSelected : null; }
		set
		{
			if (mSelected == value)
			{
				return;
			}
			GameObject old = mSelected;
			mSelected = value;
			if (old != null)
			{
				Notify(old, "OnSelect", false);
			}
			if (mSelected != value)
			{
				return;
			}
			if (onSelectionChanged != null)
			{
				onSelectionChanged(value);
			}
			if (value != null && mSelected == value)
			{
				Notify(value, "OnSelect", true);
			}
		}
	}

	/// <summary>
	/// True while the selected object is a text input.
	/// </summary>
	public static bool inputHasFocus
	{
		get
		{
			GameObject sel = selectedObject;
			if (sel == null)
			{
				return false;
			}
			UIInput input = sel.GetComponent<UIInput>();
			return input != null && input.enabled && sel.activeInHierarchy;
		}
	}

	/// <summary>
	/// Sends the message to an active object; one without a receiver is fine.
	/// </summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy)
		{
			return;
		}
		if (obj == null)
		{
			go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Controller input: a submit key presses and, on release, clicks the selected object; an arrow
	/// key is sent to it as OnKey; an axis pushed past half way moves the selection along its
	/// UIKeyNavigation links.
	/// </summary>
	void Update()
	{
		float h = GetAxis != null ? GetAxis(HorizontalAxis) : 0f;
		float v = GetAxis != null ? GetAxis(VerticalAxis) : 0f;
		bool pushedH = Mathf.Abs(h) > 0.5f && Mathf.Abs(mLastHorizontal) <= 0.5f;
		bool pushedV = Mathf.Abs(v) > 0.5f && Mathf.Abs(mLastVertical) <= 0.5f;
		mLastHorizontal = h;
		mLastVertical = v;

		if (disableInput || inputHasFocus)
		{
			return;
		}

		GameObject sel = selectedObject;
		if (sel != null && (Input.GetKeyDown(submitKey0) || Input.GetKeyDown(submitKey1)))
		{
			currentScheme = ControlScheme.Controller;
			currentTouch = controller;
			controller.current = sel;
			mPressed = sel;
			Notify(sel, "OnPress", true);
			currentTouch = null;
		}
		if (mPressed != null && (Input.GetKeyUp(submitKey0) || Input.GetKeyUp(submitKey1)))
		{
			GameObject pressed = mPressed;
			mPressed = null;
			currentTouch = controller;
			Notify(pressed, "OnPress", false);
			if (pressed == selectedObject)
			{
				Notify(pressed, "OnClick", null);
			}
			controller.current = null;
			currentTouch = null;
			return;
		}

		// An arrow key pressed goes to the selected object as OnKey (a slider moves by it).
		foreach (KeyCode key in ArrowKeys)
		{
			if (sel != null && Input.GetKeyDown(key))
			{
				Notify(sel, "OnKey", key);
			}
		}

		if ((pushedH || pushedV) && sel != null)
		{
			UIKeyNavigation nav = sel.GetComponent<UIKeyNavigation>();
			if (nav != null)
			{
				GameObject next = pushedV ? (v > 0f ? nav.onUp : nav.onDown) : (h > 0f ? nav.onRight : nav.onLeft);
				if (next != null && next.activeInHierarchy)
				{
					currentScheme = ControlScheme.Controller;
					selectedObject = next;
				}
			}
		}
	}
}
