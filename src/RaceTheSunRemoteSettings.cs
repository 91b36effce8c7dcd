/*
 * Holds inspector-set int and string defaults on the GameState object and answers key lookups from
 * them. While mInitalized is false, GetInt and GetString return the first entry with a matching
 * key, or 0 or "" if none match; otherwise they return 0 or "". InitializeFirebase copies both
 * lists into one dictionary and logs the local time zone names.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

public class RaceTheSunRemoteSettings : MonoBehaviour 
{
	[System.Serializable]
	public struct IntDefault
	{
		public string key;
		public int value;
	}
	[System.Serializable]
	public struct StringDefault
	{
		public string key;
		public string value;
	}
	
	public List<IntDefault> mIntDefaults = new List<IntDefault>();
	public List<StringDefault> mStringDefault = new List<StringDefault>();
	public Dictionary<string, object> mRemoteSettingsDefaults = new Dictionary<string, object>();
	
	public static System.Action<bool> mFinishedFetch;
	
	private static RaceTheSunRemoteSettings _instance;
	static bool mSyncing = false;
	static bool mInitalized = false;
	static bool mFetched = false;
	
	public static void InitializeFirebase()
	{
		Dictionary<string, System.Object> defaults = new Dictionary<string, System.Object>();
		
		foreach (IntDefault iter in Instance().mIntDefaults)
		{
			// Dictionary.Add throws on a repeated key, including a key that appears in both lists.
			defaults.Add(iter.key, iter.value);
		}
		
		foreach (StringDefault iter in Instance().mStringDefault)
		{
			defaults.Add(iter.key, iter.value);
		}

		Debug.Log("*****************************  " + System.TimeZoneInfo.Local.StandardName + " " + System.TimeZoneInfo.Local.DisplayName);
	}
	
	static void FetchComplete(Task fetchTask) 
	{
	}
	
	public static int GetInt(string key)
	{
		if (mInitalized == false)
		{
			foreach (IntDefault iter in Instance().mIntDefaults)
			{
				if (iter.key == key)
				{
					return iter.value;
				}
			}
			return 0;
		}
		return 0;
	}

    public static string GetString(string key)
	{
		if (mInitalized == false)
		{
			foreach (StringDefault iter in Instance().mStringDefault)
			{
				if (iter.key == key)
				{
					return iter.value;
				}
			}
			return "";
		}
		return "";
	}
	
	
	public static RaceTheSunRemoteSettings Instance()
	{
		if (_instance == null)
		{
			// Needs an object named GameState with this component in the scene; the result is
			// cached after the first lookup.
			_instance = GameObject.Find("GameState").GetComponent<RaceTheSunRemoteSettings>();
		}
		return _instance;
	}
	
	void Start () 
	{

	}
	
	void Update () 
	{

	}
}
