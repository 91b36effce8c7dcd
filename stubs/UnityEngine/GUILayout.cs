// Stands in for the Unity engine: automatic-layout GUI (nothing is laid out or drawn; the controls take the host's clicks and typing as GUI's do).
namespace UnityEngine
{
	/// <summary>Nothing is laid out, so an option holds nothing.</summary>
	public sealed class GUILayoutOption
	{
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(); }

		public static void Label(string text, params GUILayoutOption[] options) { GUI.DrawLabel(text); }

		public static void Box(string text, params GUILayoutOption[] options) { }
		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { }

		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.DrawButton(text); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.DrawButton(text); }

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.DrawToggle(value, text); }

		public static string TextField(string text, params GUILayoutOption[] options) { return GUI.DrawField(text); }

		public static float VerticalSlider(float value, float topValue, float bottomValue, params GUILayoutOption[] options) { return GUI.DrawSlider(value, topValue, bottomValue); }

		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }

		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }

		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }

		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }

		/// <summary>Nothing scrolls: the position given comes back.</summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
	}

	public static class GUILayoutUtility
	{
		static Rect s_LastRect = new Rect(0f, 0f, 1f, 1f);

		/// <summary>Nothing is laid out: a rect of the size asked for, at the origin.</summary>
		public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
		{
			s_LastRect = new Rect(0f, 0f, width, height);
			return s_LastRect;
		}

		public static Rect GetLastRect()
		{
			return s_LastRect;
		}
	}
}
