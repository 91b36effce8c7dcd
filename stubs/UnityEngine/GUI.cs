// Stands in for the Unity engine: immediate-mode GUI (nothing is drawn; fields return the value given, a button is true on the frame the host clicks its text).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		public delegate void WindowFunction(int id);

		static GUISkin s_Skin;
		static readonly List<string> s_Clicks = new List<string>();

		public static bool enabled = true;
		public static bool changed;
		public static Color color = Color.white;
		public static Color backgroundColor = Color.white;
		public static Color contentColor = Color.white;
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
		/// button drawn with this text returns true.
		/// </summary>
		public static void Click(string text)
		{
			s_Clicks.Add(text);
		}

		/// <summary>Called by the frame loop after each frame's OnGUI calls: unused clicks are dropped.</summary>
		internal static void ClearClick()
		{
			s_Clicks.Clear();
			Event.s_Current = null;
		}

		internal static bool TakeClick(string text)
		{
			if (!enabled || text == null)
			{
				return false;
			}
			if (s_Clicks.Remove(text))
			{
				changed = true;
				return true;
			}
			return false;
		}

		internal static string TextOf(GUIContent content)
		{
			return content != null ? content.text : null;
		}

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content) { }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { }
		public static void Label(Rect position, Texture image) { }
		public static void Label(Rect position, Texture image, GUIStyle style) { }

		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, string text, GUIStyle style) { }
		public static void Box(Rect position, GUIContent content) { }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { }
		public static void Box(Rect position, Texture image) { }
		public static void Box(Rect position, Texture image, GUIStyle style) { }

		public static bool Button(Rect position, string text) { return TakeClick(text); }
		public static bool Button(Rect position, string text, GUIStyle style) { return TakeClick(text); }
		public static bool Button(Rect position, GUIContent content) { return TakeClick(TextOf(content)); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return TakeClick(TextOf(content)); }
		public static bool Button(Rect position, Texture image) { return false; }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return false; }

		public static bool Toggle(Rect position, bool value, string text) { return value; }
		public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return value; }
		public static bool Toggle(Rect position, bool value, GUIContent content) { return value; }
		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) { return value; }

		public static string TextField(Rect position, string text) { return text; }
		public static string TextField(Rect position, string text, int maxLength) { return text; }
		public static string TextField(Rect position, string text, GUIStyle style) { return text; }
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return text; }

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) { return value; }

		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }

		public static void BeginGroup(Rect position) { }
		public static void BeginGroup(Rect position, GUIStyle style) { }
		public static void EndGroup() { }

		/// <summary>Calls the window's function at once, as the window's contents are laid out.</summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			func(id);
			return clientRect;
		}

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
		{
			return Window(id, clientRect, func, text);
		}

		public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content)
		{
			return Window(id, clientRect, func, TextOf(content));
		}

		public static void BringWindowToFront(int windowID) { }
		public static void FocusWindow(int windowID) { }

		public static void FocusControl(string name) { }
	}

	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public string tooltip = "";

		public static GUIContent none { get { return new GUIContent(""); } }

		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
		public GUIContent(Texture image, string tooltip) { this.image = image; this.tooltip = tooltip; }
		public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
		public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }
	}

	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		Ignore = 11,
		Used = 12
	}

	public class Event
	{
		internal static Event s_Current;

		public EventType type = EventType.Repaint;
		public Vector2 mousePosition;
		public Vector2 delta;
		public int button;
		public KeyCode keyCode;
		public char character;
		public bool shift;
		public bool control;
		public bool alt;
		public int clickCount;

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
			set { s_Current = value; }
		}

		public bool isMouse { get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; } }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }

		public void Use()
		{
			type = EventType.Used;
		}
	}
}
