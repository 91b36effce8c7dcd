// Stands in for the Unity engine: PlayerPrefs, kept in PlayerPrefs.xml under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_Prefs;

		static string FilePath
		{
			// Unity keeps these preferences in a store for each platform, such as the Windows
			// registry, not in an XML file under persistentDataPath.
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.xml"); }
		}

		/// <summary>Loaded from the file on first use.</summary>
		static Dictionary<string, object> Prefs
		{
			get
			{
				if (s_Prefs == null)
				{
					s_Prefs = new Dictionary<string, object>();
					if (File.Exists(FilePath))
					{
						foreach (XElement e in XDocument.Load(FilePath).Root.Elements("pref"))
						{
							string type = (string)e.Attribute("type");
							string v = e.Value;
							s_Prefs[(string)e.Attribute("key")] = type == "int" ? int.Parse(v, CultureInfo.InvariantCulture)
								: type == "float" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
						}
					}
				}
				return s_Prefs;
			}
		}

		internal static void Reset()
		{
			s_Prefs = null;
		}

		public static void Save()
		{
			XElement root = new XElement("prefs");
			foreach (KeyValuePair<string, object> p in Prefs)
			{
				string type = p.Value is int ? "int" : p.Value is float ? "float" : "string";
				string v = p.Value is float ? ((float)p.Value).ToString("R", CultureInfo.InvariantCulture) : System.Convert.ToString(p.Value, CultureInfo.InvariantCulture);
				root.Add(new XElement("pref", new XAttribute("key", p.Key), new XAttribute("type", type), v));
			}
			new XDocument(root).Save(FilePath);
		}

		internal static void Set(string key, object value)
		{
			// Each change rewrites the whole file at once, where Unity keeps changes in memory
			// until Save is called or the application quits.
			Prefs[key] = value;
			Save();
		}

		static T Get<T>(string key, T defaultValue)
		{
			object v;
			return Prefs.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Set(key, value ?? "");
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Get(key, defaultValue);
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			return Get(key, defaultValue);
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Get(key, defaultValue);
		}

		public static void DeleteKey(string key)
		{
			if (Prefs.Remove(key))
			{
				Save();
			}
		}

		public static void DeleteAll()
		{
			Prefs.Clear();
			Save();
		}
	}
}
