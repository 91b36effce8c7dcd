using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// The world editor's event panel: the tree of events on the left, the selected event's own
/// editor on the right. The static helpers draw one labelled field each, for the events' and the
/// world editor's GUI, and write the edited value back through ref.
/// </summary>
public class GameEventEditor : ScriptableObject
{
	const int WINDOW_ID_COLORPICKER = 5;
	const float COLOR_PICKER_WIDTH = 300f;
	const float COLOR_PICKER_HEIGHT = 240f;

	public GameEventsCollection eventContainer;

	GameEventBase selectedEvent;
	Vector2 controlsScrollPos = Vector2.zero;
	Vector2 contentScrollPos = Vector2.zero;
	Vector2 typePickerScrollPos = Vector2.zero;

	// the group that the event type picker adds to, while it is open
	static GameEventGroup typePickerGroup;

	// the colour picker edits a copy; OK hands it to the DoGUIColor call with the same key
	static bool colorPickerOpen;
	static bool colorPickerPicked;
	static string colorPickerKey;
	static ColorSerialized colorPickerColor;

	// the label of the clip list that is unfolded
	static string openClipListLabel;

	// text typed into number fields, per owner and label, so partial input such as "-" survives
	static ConditionalWeakTable<object, Dictionary<string, string>> fieldTexts = new ConditionalWeakTable<object, Dictionary<string, string>>();

	void OnDestroy()
	{
		typePickerGroup = null;
	}

	public void DrawControls()
	{
		bool prevEnabled = GUI.enabled;
		GUI.enabled = !DrawingOverlay();

		GUILayout.Box("", "dividerwhite", GUILayout.Height(1), GUILayout.ExpandWidth(true));
		DrawHeaderTitle("EVENTS");

		controlsScrollPos = GUILayout.BeginScrollView(controlsScrollPos);
		if (!DrawEventTree(eventContainer.rootGroup, 0))
		{
			// the selected event has been removed from the tree
			selectedEvent = eventContainer.rootGroup;
		}
		GUILayout.EndScrollView();

		GUI.enabled = prevEnabled;
	}

	/// <summary>
	/// Returns whether the selected event is in this branch.
	/// </summary>
	bool DrawEventTree(GameEventBase e, int depth)
	{
		bool prevEnabled = GUI.enabled;
		bool isSelected = (e == selectedEvent);

		GUILayout.BeginHorizontal();
		GUILayout.Space(depth * 12f);
		GUI.enabled = prevEnabled && !isSelected;
		GUI.color = e.GetHeaderColorTint();
		if (GUILayout.Button(e.GetInlineTitle(), "ListButton", GUILayout.ExpandWidth(true)))
		{
			selectedEvent = e;
			isSelected = true;
		}
		GUI.color = Color.white;
		GUI.enabled = prevEnabled;
		GUILayout.EndHorizontal();

		bool foundSelected = isSelected;
		List<GameEventBase> children = e.GetChildrenEvents();
		if (children != null)
		{
			for (int i = 0; i < children.Count; ++i)
			{
				if (children[i] != null)
				{
					foundSelected |= DrawEventTree(children[i], depth + 1);
				}
			}
		}
		return foundSelected;
	}

	public void DrawContent(float w, float h)
	{
		GUI.Box(new Rect(0, 0, w, h), "");

		if (typePickerGroup != null)
		{
			// the rest of the editor is disabled while the picker is open
			bool prevEnabled = GUI.enabled;
			GUI.enabled = true;
			DrawEventTypePicker();
			GUI.enabled = prevEnabled;
			return;
		}

		if (selectedEvent == null)
		{
			selectedEvent = eventContainer.rootGroup;
		}

		contentScrollPos = GUILayout.BeginScrollView(contentScrollPos);
		selectedEvent.OnGUI();
		GUILayout.EndScrollView();
	}

	void DrawEventTypePicker()
	{
		DrawHeaderTitle("ADD EVENT TO: " + typePickerGroup.GetInlineTitle());

		typePickerScrollPos = GUILayout.BeginScrollView(typePickerScrollPos);
		foreach (Type type in GameEventsCollection.allEventTypes)
		{
			// the list also holds non-event types that world files need
			if (typeof(GameEventBase).IsAssignableFrom(type) && GUILayout.Button(type.ToString(), "ListButton"))
			{
				typePickerGroup.AddChild(type);
				typePickerGroup = null;
				break;
			}
		}
		GUILayout.EndScrollView();

		if (GUILayout.Button("Cancel"))
		{
			typePickerGroup = null;
		}
	}

	public static void ShowEventTypePicker(GameEventGroup group)
	{
		GameEventsCollection.InitializeEventTypes();
		typePickerGroup = group;
	}

	public static bool DrawingOverlay()
	{
		return typePickerGroup != null || colorPickerOpen;
	}

	public static void DrawHeaderTitle(string title)
	{
		GUILayout.Label(title);
	}

	/// <summary>
	/// A labelWidth of 0 lets the label take its own width.
	/// </summary>
	public static void DoGUIString(string label, ref string v, float labelWidth = 0f)
	{
		GUILayout.BeginHorizontal();
		if (labelWidth > 0f)
		{
			GUILayout.Label(label, GUILayout.Width(labelWidth));
		}
		else
		{
			GUILayout.Label(label);
		}
		v = GUILayout.TextField(v, GUILayout.ExpandWidth(true));
		GUILayout.EndHorizontal();
	}

	public static void DoGUIInt(string label, ref int v, object owner, int min = int.MinValue, int max = int.MaxValue)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(label);
		v = IntField(owner, label, v, min, max);
		GUILayout.EndHorizontal();
	}

	public static void DoGUIFloat(string label, ref float v, object owner)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(label);
		v = FloatField(owner, label, v);
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Returns whether the value changed.
	/// </summary>
	public static bool DoGUIBool(string label, ref bool v)
	{
		bool newValue = GUILayout.Toggle(v, label);
		bool changed = (newValue != v);
		v = newValue;
		return changed;
	}

	/// <summary>
	/// Returns whether the value changed.
	/// </summary>
	public static bool DoGUIVector(string label, ref Vector3Serialized v)
	{
		float x = v.x;
		float y = v.y;
		float z = v.z;

		GUILayout.BeginHorizontal();
		GUILayout.Label(label);
		v.x = FloatField(v, "x", v.x);
		v.y = FloatField(v, "y", v.y);
		v.z = FloatField(v, "z", v.z);
		GUILayout.EndHorizontal();

		return v.x != x || v.y != y || v.z != z;
	}

	/// <summary>
	/// The button opens the colour picker on a copy of the colour; id tells apart fields that
	/// share a label.
	/// </summary>
	public static void DoGUIColor(string label, ref ColorSerialized c, int id = 0)
	{
		string key = label + id;
		if (colorPickerPicked && colorPickerKey == key)
		{
			c = colorPickerColor;
			colorPickerPicked = false;
			colorPickerKey = null;
			colorPickerColor = null;
		}

		GUILayout.BeginHorizontal();
		GUILayout.Label(label);
		Color tint = c.ToColor();
		tint.a = 1.0f;
		GUI.color = tint;
		if (GUILayout.Button(c.r + "," + c.g + "," + c.b + "," + c.a, GUILayout.Width(120f)))
		{
			colorPickerKey = key;
			colorPickerColor = new ColorSerialized(c.r, c.g, c.b, c.a);
			colorPickerOpen = true;
			colorPickerPicked = false;
		}
		GUI.color = Color.white;
		GUILayout.EndHorizontal();
	}

	public static void DoColorPicker(float w, float h)
	{
		if (!colorPickerOpen)
		{
			return;
		}

		Rect pickerRect = new Rect((w - COLOR_PICKER_WIDTH) / 2f, (h - COLOR_PICKER_HEIGHT) / 2f, COLOR_PICKER_WIDTH, COLOR_PICKER_HEIGHT);
		GUI.BringWindowToFront(WINDOW_ID_COLORPICKER);
		GUI.Window(WINDOW_ID_COLORPICKER, pickerRect, DrawColorPickerWindow, "");
	}

	static void DrawColorPickerWindow(int windowID)
	{
		DrawHeaderTitle("COLOR");

		DoGUIInt("Red:", ref colorPickerColor.r, colorPickerColor, 0, 255);
		DoGUIInt("Green:", ref colorPickerColor.g, colorPickerColor, 0, 255);
		DoGUIInt("Blue:", ref colorPickerColor.b, colorPickerColor, 0, 255);
		DoGUIInt("Alpha:", ref colorPickerColor.a, colorPickerColor, 0, 255);

		Color tint = colorPickerColor.ToColor();
		tint.a = 1.0f;
		GUI.color = tint;
		GUILayout.Box("", GUILayout.Height(30), GUILayout.ExpandWidth(true));
		GUI.color = Color.white;

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("OK"))
		{
			colorPickerOpen = false;
			colorPickerPicked = true;
		}
		else if (GUILayout.Button("Cancel"))
		{
			colorPickerOpen = false;
			colorPickerKey = null;
			colorPickerColor = null;
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// compact draws one button that steps to the next value, for use inside a row; otherwise
	/// every value gets a button.
	/// </summary>
	public static void DoGUIEnum(string label, ref int value, Type enumType, bool compact = false)
	{
		string[] names = Enum.GetNames(enumType);

		GUILayout.BeginHorizontal();
		if (label != "")
		{
			GUILayout.Label(label);
		}

		if (compact)
		{
			string current = (value >= 0 && value < names.Length) ? names[value] : value.ToString();
			if (GUILayout.Button(current))
			{
				value = (value + 1) % names.Length;
			}
		}
		else
		{
			bool prevEnabled = GUI.enabled;
			for (int i = 0; i < names.Length; ++i)
			{
				GUI.enabled = prevEnabled && (i != value);
				if (GUILayout.Button(names[i]))
				{
					value = i;
				}
			}
			GUI.enabled = prevEnabled;
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// The icon opens the world editor's material picker, which sets the id and material of mat.
	/// The third argument is not used: the one caller that passes it passes null.
	/// </summary>
	public static void DoGUIMaterial(string label, ref MaterialRef mat, object unused = null)
	{
		WorldEditor editor = GameState.Instance().editor;

		Texture icon = null;
		foreach (PickableObject p in editor.iconList_Materials)
		{
			if (p.id == mat.id)
			{
				icon = p.tex;
				break;
			}
		}

		if (editor.DrawPickerIcon(icon, mat.id, label, false))
		{
			editor.DoMaterialPick(forMaterial: mat);
		}
	}

	public static void DoGUIGameObjectLink(string label, ref GameObjectLink link)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(label);

		int type = (int)link.type;
		DoGUIEnum("", ref type, typeof(GameObjectType), true);
		link.type = (GameObjectType)type;

		if (link.type == GameObjectType.NamedObject)
		{
			link.optionalObjectName = GUILayout.TextField(link.optionalObjectName, GUILayout.ExpandWidth(true));
		}
		GUILayout.EndHorizontal();
	}

	public static void DoGUIAudioReference(string label, ref string id)
	{
		DoGUIClipReference(label, ref id, GameState.Instance().mAssetLibrary.mAudioClips);
	}

	public static void DoGUIMusicReference(string label, ref string id)
	{
		DoGUIClipReference(label, ref id, GameState.Instance().mAssetLibrary.mMusicClips);
	}

	/// <summary>
	/// The button shows the current id and unfolds the list of clips to pick from.
	/// </summary>
	static void DoGUIClipReference(string label, ref string id, AudioRef[] clips)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(label);
		if (GUILayout.Button(string.IsNullOrEmpty(id) ? "(none)" : id))
		{
			openClipListLabel = (openClipListLabel == label) ? null : label;
		}
		GUILayout.EndHorizontal();

		if (openClipListLabel == label)
		{
			foreach (AudioRef clip in clips)
			{
				if (clip != null && GUILayout.Button(clip.id, "ListButton"))
				{
					id = clip.id;
					openClipListLabel = null;
				}
			}
		}
	}

	static float FloatField(object owner, string key, float v)
	{
		Dictionary<string, string> texts = fieldTexts.GetOrCreateValue(owner);
		string text;
		float parsed;
		// typed text is kept while it does not parse or still matches; a value set elsewhere
		// replaces it
		if (!texts.TryGetValue(key, out text) || (ParseFloat(text, out parsed) && parsed != v))
		{
			text = v.ToString(CultureInfo.InvariantCulture);
		}

		text = GUILayout.TextField(text, GUILayout.MinWidth(60f));
		texts[key] = text;

		if (ParseFloat(text, out parsed))
		{
			v = parsed;
		}
		return v;
	}

	static int IntField(object owner, string key, int v, int min, int max)
	{
		Dictionary<string, string> texts = fieldTexts.GetOrCreateValue(owner);
		string text;
		int parsed;
		if (!texts.TryGetValue(key, out text) || (ParseInt(text, out parsed) && parsed != v))
		{
			text = v.ToString(CultureInfo.InvariantCulture);
		}

		text = GUILayout.TextField(text, GUILayout.MinWidth(60f));
		texts[key] = text;

		if (ParseInt(text, out parsed))
		{
			v = Mathf.Clamp(parsed, min, max);
		}
		return v;
	}

	static bool ParseFloat(string text, out float value)
	{
		return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	static bool ParseInt(string text, out int value)
	{
		return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
	}
}
