// Stands in for the Unity engine: GUI styles and skins (styles are found by name; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIStyle
	{
		public string name = "";

		/// <summary>A style named in the current skin.</summary>
		public static implicit operator GUIStyle(string str)
		{
			return GUI.skin.GetStyle(str);
		}
	}

	public class GUISkin : ScriptableObject
	{
		readonly List<GUIStyle> m_Styles = new List<GUIStyle>();

		/// <summary>The style by name; one the skin lacks is added blank (the skin's art is not here).</summary>
		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle s = m_Styles.Find(x => string.Equals(x.name, styleName, System.StringComparison.OrdinalIgnoreCase));
			if (s == null)
			{
				s = new GUIStyle();
				s.name = styleName;
				m_Styles.Add(s);
			}
			return s;
		}
	}
}
