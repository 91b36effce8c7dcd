// Stands in for the cInput input manager: named actions and axes bound to key names, read through UnityEngine.Input.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each action has two bindings, slot 1 (keyboard/primary) and slot 2 (joystick/secondary). A binding
/// is a KeyCode name, "Mouse Wheel Up"/"Mouse Wheel Down", a joystick axis such as "Joy Axis 1-" or
/// "Joy2 Axis 3+" (read through Input.GetAxis without the sign), or "None". A changed binding is kept in
/// PlayerPrefs as "cInput_&lt;action&gt;" = "primary*secondary" until the inputs are reset.
/// </summary>
public static class cInput
{
	public static bool useGenericJoysticks;
	public static bool allowDuplicates;
	public static bool scanning;

	const float AxisPressThreshold = 0.5f;
	const string PrefPrefix = "cInput_";

	static Dictionary<string, string[]> keys = new Dictionary<string, string[]>();
	static Dictionary<string, string[]> defaultKeys = new Dictionary<string, string[]>();
	static Dictionary<string, string[]> axes = new Dictionary<string, string[]>();
	static Dictionary<string, string[]> defaultAxes = new Dictionary<string, string[]>();
	static HashSet<KeyCode> forbiddenKeys = new HashSet<KeyCode>();

	// Last seen pressed state of each binding, for the Down/Up edges of non-key bindings.
	static Dictionary<string, bool> seenPressed = new Dictionary<string, bool>();
	static Dictionary<string, int> seenFrame = new Dictionary<string, int>();
	static Dictionary<string, bool> seenBefore = new Dictionary<string, bool>();

	static string scanAction;
	static int scanSlot;
	static int scanStartFrame;
	static cInputScanner scanner;

	/// <summary>
	/// Sets the action's default binding; a binding the player changed, kept in PlayerPrefs, stays in force.
	/// </summary>
	public static void SetKey(string action, string primary, string secondary = "None")
	{
		defaultKeys[action] = new string[] { primary, secondary };
		string kept = PlayerPrefs.GetString(PrefPrefix + action, "");
		keys[action] = kept.Length > 0 ? kept.Split('*') : new string[] { primary, secondary };
	}

	/// <summary>
	/// The axis reads +1 while the positive action is held and -1 while the negative one is.
	/// </summary>
	public static void SetAxis(string axis, string negativeAction, string positiveAction)
	{
		axes[axis] = new string[] { negativeAction, positiveAction };
		if (!defaultAxes.ContainsKey(axis))
			defaultAxes[axis] = new string[] { negativeAction, positiveAction };
	}

	public static void ChangeKey(string action, string primary, string secondary)
	{
		keys[action] = new string[] { primary, secondary };
		Keep(action);
	}

	static void Keep(string action)
	{
		PlayerPrefs.SetString(PrefPrefix + action, keys[action][0] + "*" + keys[action][1]);
	}

	/// <summary>
	/// Starts an interactive rebinding: the next accepted key pressed after this frame becomes the
	/// binding of the slot. Escape cancels and keeps the old binding.
	/// </summary>
	public static void ChangeKey(string action, int slot)
	{
		if (scanner == null)
		{
			GameObject go = new GameObject("cInput");
			UnityEngine.Object.DontDestroyOnLoad(go);
			scanner = go.AddComponent<cInputScanner>();
		}
		scanAction = action;
		scanSlot = slot;
		scanStartFrame = Time.frameCount;
		scanning = true;
	}

	internal static void Scan()
	{
		if (!scanning || Time.frameCount == scanStartFrame || !Input.anyKeyDown)
			return;
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			scanning = false;
			return;
		}
		foreach (KeyCode code in Enum.GetValues(typeof(KeyCode)))
		{
			if (code == KeyCode.None || forbiddenKeys.Contains(code) || !Input.GetKeyDown(code))
				continue;
			string name = code.ToString();
			if (!allowDuplicates && IsBoundElsewhere(name))
				continue;
			if (!keys.ContainsKey(scanAction))
				keys[scanAction] = new string[] { "None", "None" };
			keys[scanAction][scanSlot == 2 ? 1 : 0] = name;
			Keep(scanAction);
			scanning = false;
			return;
		}
	}

	static bool IsBoundElsewhere(string name)
	{
		foreach (KeyValuePair<string, string[]> pair in keys)
		{
			if (pair.Key != scanAction && (pair.Value[0] == name || pair.Value[1] == name))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Slot 1 is the keyboard/primary binding, slot 2 the joystick/secondary one. "None" when unbound.
	/// </summary>
	public static string GetText(string action, int slot)
	{
		string[] bound;
		if (!keys.TryGetValue(action, out bound))
			return "None";
		return slot == 2 ? bound[1] : bound[0];
	}

	public static bool IsKeyDefined(string action)
	{
		return keys.ContainsKey(action);
	}

	/// <summary>
	/// Restores every action and axis to its default binding, and forgets the kept ones.
	/// </summary>
	public static void ResetInputs()
	{
		foreach (string action in keys.Keys)
			PlayerPrefs.DeleteKey(PrefPrefix + action);
		keys.Clear();
		foreach (KeyValuePair<string, string[]> pair in defaultKeys)
			keys[pair.Key] = (string[])pair.Value.Clone();
		axes.Clear();
		foreach (KeyValuePair<string, string[]> pair in defaultAxes)
			axes[pair.Key] = (string[])pair.Value.Clone();
		scanning = false;
	}

	public static void ForbidKey(KeyCode key)
	{
		forbiddenKeys.Add(key);
	}

	public static void UnforbidKey(KeyCode key)
	{
		forbiddenKeys.Remove(key);
	}

	/// <summary>
	/// The KeyCode of that name, or KeyCode.None when the name is not a KeyCode.
	/// </summary>
	public static KeyCode String2Key(string name)
	{
		KeyCode code;
		if (name != null && Enum.TryParse(name, out code) && Enum.IsDefined(typeof(KeyCode), code))
			return code;
		return KeyCode.None;
	}

	public static bool GetButton(string action)
	{
		return Strength(action) >= AxisPressThreshold;
	}

	public static bool GetButtonDown(string action)
	{
		return AnyBinding(action, true);
	}

	public static bool GetButtonUp(string action)
	{
		return AnyBinding(action, false);
	}

	public static bool GetKeyUp(string action)
	{
		return GetButtonUp(action);
	}

	public static float GetAxis(string axis)
	{
		return GetAxisRaw(axis);
	}

	/// <summary>
	/// The positive action's strength less the negative one's: +1, -1, or 0 when both or neither are
	/// held; a joystick axis binding gives its analog value.
	/// </summary>
	public static float GetAxisRaw(string axis)
	{
		string[] pair;
		if (axis == null || !axes.TryGetValue(axis, out pair))
			return 0.0f;
		return Mathf.Clamp(Strength(pair[1]) - Strength(pair[0]), -1.0f, 1.0f);
	}

	static float Strength(string action)
	{
		string[] bound;
		if (!keys.TryGetValue(action, out bound))
			return 0.0f;
		return Mathf.Max(BindingValue(bound[0]), BindingValue(bound[1]));
	}

	static bool AnyBinding(string action, bool down)
	{
		string[] bound;
		if (!keys.TryGetValue(action, out bound))
			return false;
		bool result = false;
		foreach (string name in bound)
		{
			KeyCode code = String2Key(name);
			if (code != KeyCode.None)
				result |= down ? Input.GetKeyDown(code) : Input.GetKeyUp(code);
			else if (name != "None" && !string.IsNullOrEmpty(name))
			{
				bool now = BindingValue(name) >= AxisPressThreshold;
				bool before = WasPressed(name, now);
				result |= down ? (now && !before) : (!now && before);
			}
		}
		return result;
	}

	/// <summary>
	/// The pressed state of the binding before this frame, as last seen.
	/// </summary>
	static bool WasPressed(string name, bool now)
	{
		int frame = Time.frameCount;
		int lastFrame;
		if (!seenFrame.TryGetValue(name, out lastFrame) || lastFrame != frame)
		{
			bool last;
			seenPressed.TryGetValue(name, out last);
			seenBefore[name] = last;
			seenFrame[name] = frame;
		}
		seenPressed[name] = now;
		return seenBefore[name];
	}

	static float BindingValue(string name)
	{
		if (string.IsNullOrEmpty(name) || name == "None")
			return 0.0f;
		KeyCode code = String2Key(name);
		if (code != KeyCode.None)
			return Input.GetKey(code) ? 1.0f : 0.0f;
		if (name == "Mouse Wheel Up")
			return Input.mouseScrollDelta.y > 0.0f ? 1.0f : 0.0f;
		if (name == "Mouse Wheel Down")
			return Input.mouseScrollDelta.y < 0.0f ? 1.0f : 0.0f;
		char sign = name[name.Length - 1];
		if (name.StartsWith("Joy") && (sign == '+' || sign == '-'))
		{
			float value;
			try
			{
				value = Input.GetAxis(name.Substring(0, name.Length - 1));
			}
			catch (ArgumentException)
			{
				return 0.0f;
			}
			return Mathf.Max(0.0f, sign == '+' ? value : -value);
		}
		return 0.0f;
	}
}

/// <summary>
/// Hidden helper that drives cInput's interactive rebinding every frame.
/// </summary>
public class cInputScanner : MonoBehaviour
{
	void Update()
	{
		cInput.Scan();
	}
}
