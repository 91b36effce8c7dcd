// Stands in for the Unity engine: GUI styles and skins (values are kept; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FontStyle
	{
		Normal,
		Bold,
		Italic,
		BoldAndItalic
	}

	public class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;

		public RectOffset() { }

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public RectOffset margin = new RectOffset();
		public RectOffset padding = new RectOffset();
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap;
		public bool richText = true;
		public float fixedWidth;
		public float fixedHeight;

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = Copy(other.normal);
			hover = Copy(other.hover);
			active = Copy(other.active);
			margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			richText = other.richText;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
		}

		static GUIStyleState Copy(GUIStyleState s)
		{
			GUIStyleState c = new GUIStyleState();
			c.background = s.background;
			c.textColor = s.textColor;
			return c;
		}

		public static GUIStyle none { get { return new GUIStyle(); } }

		/// <summary>A style named in the current skin.</summary>
		public static implicit operator GUIStyle(string str)
		{
			return GUI.skin.GetStyle(str);
		}

		/// <summary>Nothing is measured: about 8 by 16 pixels a character, plus padding.</summary>
		public Vector2 CalcSize(GUIContent content)
		{
			int length = content != null && content.text != null ? content.text.Length : 0;
			return new Vector2(length * 8f + padding.horizontal, 16f + padding.vertical);
		}
	}

	public class GUISkin : ScriptableObject
	{
		public GUIStyle box = Named("box");
		public GUIStyle button = Named("button");
		public GUIStyle toggle = Named("toggle");
		public GUIStyle label = Named("label");
		public GUIStyle textField = Named("textfield");
		public GUIStyle textArea = Named("textarea");
		public GUIStyle window = Named("window");
		public GUIStyle scrollView = Named("scrollview");
		public GUIStyle[] customStyles = new GUIStyle[0];

		static GUIStyle Named(string name)
		{
			GUIStyle s = new GUIStyle();
			s.name = name;
			return s;
		}

		IEnumerable<GUIStyle> Styles()
		{
			yield return box;
			yield return button;
			yield return toggle;
			yield return label;
			yield return textField;
			yield return textArea;
			yield return window;
			yield return scrollView;
			if (customStyles != null)
			{
				foreach (GUIStyle s in customStyles)
				{
					yield return s;
				}
			}
		}

		public GUIStyle FindStyle(string styleName)
		{
			foreach (GUIStyle s in Styles())
			{
				if (s != null && string.Equals(s.name, styleName, System.StringComparison.OrdinalIgnoreCase))
				{
					return s;
				}
			}
			return null;
		}

		/// <summary>The style by name; one the skin lacks is added blank (the skin's art is not here).</summary>
		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle s = FindStyle(styleName);
			if (s == null)
			{
				s = Named(styleName);
				List<GUIStyle> list = new List<GUIStyle>(customStyles ?? new GUIStyle[0]);
				list.Add(s);
				customStyles = list.ToArray();
			}
			return s;
		}

		public GUIStyle this[string styleName]
		{
			get { return GetStyle(styleName); }
		}
	}
}
