/*
 * Loads localized strings from an XML text resource into a static key-value table and serves them
 * by key. LoadStrings fills the raw table. SetReplacement records substitution tokens, and
 * ProcessStringReplacements rebuilds a second table from every raw string with those tokens
 * applied. Both loading steps fire OnLoadStrings, and GetString prefers the processed table over
 * the raw one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StringManager : MonoBehaviour
{
	/// <summary>
	/// The empty default delegate lets this be invoked when nothing has subscribed.
	/// </summary>
	public static Action OnLoadStrings = delegate
	{
	};

	private static Dictionary<string, string> stringDict;

	private static Dictionary<string, string> processedStringDict = new Dictionary<string, string>();

	private static Dictionary<string, string> stringReplacementMap = new Dictionary<string, string>(20);

	private static SystemLanguage currentLanguage;

	public static SystemLanguage CurrentLanguage
	{
		get
		{
			return currentLanguage;
		}
	}

	public static void LoadStrings(SystemLanguage language)
	{
		// The folder name is the enum name, for example English; if the asset is missing, only a
		// warning is logged and the previous table and language stay in place.
		string path = "Localized/" + language.ToString() + "/Strings";
		TextAsset textAsset = (TextAsset)Resources.Load(path, typeof(TextAsset));
		if (textAsset)
		{
			currentLanguage = language;
			XMLParser parser = new XMLParser();
			XMLNode root = parser.Parse(textAsset.text);
			// Expects a resources element holding string elements; each one's name attribute
			// becomes the key and its text the value.
			XMLNodeList nodeList = ((XMLNode)root.GetNodeList("resources")[0]).GetNodeList("string");
			stringDict = new Dictionary<string, string>(nodeList.Count);
			foreach (XMLNode item in nodeList)
			{
				string key = (string)item["@name"];
				string value = (string)item["_text"];
				// A duplicate name is logged and skipped, so the first occurrence wins.
				if (stringDict.ContainsKey(key))
				{
					Debug.LogError("Found the same string name twice: " + key);
				}
				else
				{
					stringDict.Add(key, value);
				}
			}
			Debug.Log(" Strings loaded: " + stringDict.Count);
			OnLoadStrings();
		}
		else
		{
			Debug.LogWarning("Could not find Strings file at Resources path " + path);
		}
	}

	public static string GetString(string key, bool warnIfMissing = true)
	{
		if (stringDict == null)
		{
			Debug.LogWarning("Strings not loaded, request for string with key:" + key);
			return null;
		}
		// Checked before the raw table, so a processed entry shadows the raw one; before
		// ProcessStringReplacements has run, lookups fall through to the raw value.
		if (processedStringDict.ContainsKey(key))
		{
			return processedStringDict[key];
		}
		if (!stringDict.ContainsKey(key))
		{
			// A missing key returns null either way; warnIfMissing only controls the error log.
			if (warnIfMissing)
			{
				Debug.LogError("Couldn't find string with key: " + key);
			}
			return null;
		}
		return stringDict[key];
	}

	public static bool IsLanguageSupported(SystemLanguage language)
	{
		bool result = false;
		// Only English is accepted; any other language returns false and logs a warning.
		if (language == SystemLanguage.English)
		{
			result = true;
		}
		else
		{
			Debug.LogWarning("Race the Sun does not currently support " + language.ToString() + " localization!");
		}
		return result;
	}

	private static string ProcessString(string rawValue)
	{
		string result = rawValue;
		// Only strings containing the [BTN_ marker go through substitution.
		if (rawValue.Contains("[BTN_"))
		{
			result = ProcessButtonReplacement(rawValue);
		}
		return result;
	}

	private static string ProcessButtonReplacement(string rawValue)
	{
		foreach (KeyValuePair<string, string> item in stringReplacementMap)
		{
			if (rawValue.Contains(item.Key))
			{
				rawValue = rawValue.Replace(item.Key, item.Value);
			}
		}
		return rawValue;
	}

	public static void SetReplacement(string key, string val)
	{
		// Takes effect in GetString only after ProcessStringReplacements rebuilds the processed
		// table.
		if (!stringReplacementMap.ContainsKey(key))
		{
			stringReplacementMap.Add(key, val);
		}
		else
		{
			stringReplacementMap[key] = val;
		}
	}

	public static void ProcessStringReplacements()
	{
		if (stringDict != null)
		{
			// Rebuilt from scratch, so tokens set since the last call apply to every string.
			processedStringDict.Clear();
			foreach (KeyValuePair<string, string> item in stringDict)
			{
				string value = ProcessString(item.Value);
				processedStringDict.Add(item.Key, value);
			}
			OnLoadStrings();
		}
		else
		{
			Debug.Log("StringManager.ProcessStringPresplacements called before loading strings!");
		}
	}
}
