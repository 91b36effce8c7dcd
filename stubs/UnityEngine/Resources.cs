// Stands in for the Unity engine: Resources, reading ./Assets/Resources (text files as TextAssets, ScriptableObjects from JSON); other assets are missing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		readonly string m_Text;

		internal TextAsset(byte[] bytes, string name)
		{
			m_Bytes = bytes;
			m_Text = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
			m_Name = name;
		}

		public string text
		{
			get { return m_Text; }
		}

		public byte[] bytes
		{
			get { return m_Bytes; }
		}

		public override string ToString()
		{
			return m_Text;
		}
	}

	public static class Resources
	{
		static readonly string[] s_TextExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv" };
		static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		/// <summary>The same asset for the same path and type, as long as it is not destroyed.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			Object asset;
			if (s_Loaded.TryGetValue(key, out asset) && asset)
			{
				return asset;
			}
			asset = null;
			// Only Assets/Resources under the current working directory is read, where Unity
			// searches every Resources folder in the project.
			string file = Path.Combine(Directory.GetCurrentDirectory(), "Assets", "Resources", path);
			if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance))
			{
				// A ScriptableObject is filled from a .json file at the path, where Unity loads
				// the project's own asset data.
				if (!systemTypeInstance.IsAbstract && File.Exists(file + ".json"))
				{
					asset = ScriptableObject.CreateInstance(systemTypeInstance);
					JsonUtility.FromJsonOverwrite(File.ReadAllText(file + ".json"), asset);
					asset.m_Name = Path.GetFileName(path);
				}
			}
			else if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				foreach (string ext in s_TextExtensions)
				{
					if (File.Exists(file + ext))
					{
						asset = new TextAsset(File.ReadAllBytes(file + ext), Path.GetFileName(path));
						break;
					}
				}
			}
			if (asset != null)
			{
				s_Loaded[key] = asset;
			}
			return asset;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is unloaded and the operation is done at once, where Unity frees
			// unreferenced assets in the background.
			AsyncOperation op = new AsyncOperation();
			op.m_Done = true;
			return op;
		}

		internal static void Reset()
		{
			s_Loaded.Clear();
		}
	}
}
