// Stands in for the Unity engine: immediate-mode GUI (nothing is drawn; a button is true on the frame the host clicks its text,
// a click on a field's label focuses the field and the text the host types replaces its content, a click on a toggle flips it).
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public static class GUI
	{
		public delegate void WindowFunction(int id);

		static GUISkin s_Skin;
		static readonly List<string> s_Clicks = new List<string>();
		static readonly List<string> s_Drawn = new List<string>();
		static string[] s_LastDrawn = new string[0];

		// The label drawn last names the fields after it: "Label", then "Label#2", "Label#3".
		static string s_Label = "";
		static int s_LabelEntry = -1;
		static int s_FieldsAfterLabel;

		// The field that a click focused, by its name; it keeps the focus while it is drawn.
		static string s_Focus;
		static bool s_FocusDrawn;
		static string s_Typed;

		public static bool enabled = true;
		public static Color color = Color.white;
		public static int depth;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		/// <summary>The skin in use; a default one when none is set.</summary>
		public static GUISkin skin
		{
			get
			{
				if (s_Skin == null)
				{
					s_Skin = ScriptableObject.CreateInstance<GUISkin>();
				}
				return s_Skin;
			}
			set { s_Skin = value; }
		}

		/// <summary>
		/// Called by the host between frames: in the next frame's OnGUI calls, the first enabled
		/// button drawn with this text returns true, or the field of that name takes the focus, or the
		/// toggle of that text flips.
		/// </summary>
		public static void Click(string text)
		{
			s_Clicks.Add(text);
		}

		/// <summary>Host: the focused field returns this text in the next frame, as if it had been typed over its content.</summary>
		public static void Type(string text)
		{
			s_Typed = text;
		}

		/// <summary>Host: whether a field has the focus.</summary>
		public static bool hasFocus
		{
			get { return s_Focus != null; }
		}

		/// <summary>Host: what the last frame's OnGUI calls drew: labels, [buttons], "field values" after their label, toggles.</summary>
		public static string[] texts
		{
			get { return s_LastDrawn; }
		}

		/// <summary>Called by the frame loop after each frame's OnGUI calls: unused clicks are dropped, and the focus of a field no longer drawn.</summary>
		internal static void ClearClick()
		{
			s_Clicks.Clear();
			Event.s_Current = null;
			s_LastDrawn = s_Drawn.ToArray();
			s_Drawn.Clear();
			s_Label = "";
			s_LabelEntry = -1;
			if (!s_FocusDrawn)
			{
				s_Focus = null;
				s_Typed = null;
			}
			s_FocusDrawn = false;
		}

		internal static bool TakeClick(string text)
		{
			if (!enabled || text == null)
			{
				return false;
			}
			return s_Clicks.Remove(text.Trim());
		}

		internal static void DrawLabel(string text)
		{
			s_Label = (text ?? "").Trim();
			s_FieldsAfterLabel = 0;
			s_LabelEntry = s_Drawn.Count;
			s_Drawn.Add(s_Label);
		}

		internal static bool DrawButton(string text)
		{
			if (!string.IsNullOrEmpty(text))
			{
				s_Drawn.Add("[" + text + "]");
			}
			return TakeClick(text);
		}

		internal static bool DrawToggle(bool value, string text)
		{
			if (TakeClick(text))
			{
				value = !value;
			}
			s_Drawn.Add((value ? "[x] " : "[ ] ") + text.Trim());
			return value;
		}

		/// <summary>
		/// A text field, named after the label before it; a click on its name focuses it, and while it has the focus
		/// the text typed replaces its content.
		/// </summary>
		internal static string DrawField(string text)
		{
			s_FieldsAfterLabel++;
			string name = s_Label + (s_FieldsAfterLabel > 1 ? "#" + s_FieldsAfterLabel : "");
			if (TakeClick(name))
			{
				s_Focus = name;
			}
			bool focused = s_Focus == name && !s_FocusDrawn;
			if (focused)
			{
				s_FocusDrawn = true;
				if (s_Typed != null && enabled)
				{
					text = s_Typed;
					s_Typed = null;
				}
			}
			string shown = "\"" + text + (focused ? "|" : "") + "\"";
			if (s_LabelEntry >= 0 && s_LabelEntry == s_Drawn.Count - 1)
			{
				s_Drawn[s_LabelEntry] += " " + shown;
			}
			else
			{
				s_Drawn.Add(shown);
			}
			return text;
		}

		/// <summary>A slider is a field of its number.</summary>
		internal static float DrawSlider(float value, float min, float max)
		{
			string text = DrawField(value.ToString(CultureInfo.InvariantCulture));
			float typed;
			if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out typed))
			{
				value = Mathf.Clamp(typed, Mathf.Min(min, max), Mathf.Max(min, max));
			}
			return value;
		}

		public static void Label(Rect position, string text) { DrawLabel(text); }
		public static void Label(Rect position, string text, GUIStyle style) { DrawLabel(text); }

		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, string text, GUIStyle style) { }

		public static bool Button(Rect position, string text) { return DrawButton(text); }
		public static bool Button(Rect position, string text, GUIStyle style) { return DrawButton(text); }

		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }

		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }

		/// <summary>Calls the window's function at once, as the window's contents are laid out.</summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			func(id);
			return clientRect;
		}

		public static void BringWindowToFront(int windowID) { }
		public static void FocusWindow(int windowID) { }

		public static void FocusControl(string name) { }
	}

	public enum EventType
	{
		ScrollWheel = 6,
		Repaint = 7
	}

	public class Event
	{
		internal static Event s_Current;

		public EventType type = EventType.Repaint;
		public Vector2 mousePosition;

		/// <summary>This frame's GUI event: a repaint, with the mouse in GUI space (y down from the top).</summary>
		public static Event current
		{
			get
			{
				if (s_Current == null)
				{
					Vector3 mouse = Input.mousePosition;
					s_Current = new Event();
					s_Current.mousePosition = new Vector2(mouse.x, Screen.height - mouse.y);
				}
				return s_Current;
			}
		}
	}
}
