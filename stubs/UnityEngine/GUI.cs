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
			return s_Clicks.Remove(text);
		}

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }

		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, string text, GUIStyle style) { }

		public static bool Button(Rect position, string text) { return TakeClick(text); }
		public static bool Button(Rect position, string text, GUIStyle style) { return TakeClick(text); }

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
