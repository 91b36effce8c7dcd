using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

// SaveGame controls which data gets saved and when during the game.
// The first time the game is loaded, all data is set to its default values, then any existing saved data is loaded and applied.
// Saving and Loading is done with the following keys.
// "death_tip_index" - int - The index of the death title that should be shown the next time the player sees the death screen.
// "gameversion" - int - The version of the game the save data is from.  This is difference from the version when the save version changes and doesn't change with every build.  The version is set in globalSaveVersion below. 
// "opt_music_volume" - int - The percentage of the total music volume.  Default = 100, range 0 to 100.
// "ShipIndex" - int, this is the index of the player's current ship.
// "disable_vsync" - int, 1 means vsync will be disabled.

public class SaveGame : MonoBehaviour
{		
	public static bool isNewVersion = false;			// while loading, if the game version is a new value (ex: From 0.9 -> 1.0), this will be true.
	static int globalSaveVersion = 8;		// only update between major builds
	static bool initialized = false;		// has Init() been called?
	public static bool saveVersionWasReset = false;
	public static float upgradedFromVersionString = 0.0f;
#if UNITY_WEBGL
	public static bool forceLoadDefaults = true;
#else
	public static bool forceLoadDefaults = false;
#endif
	// keep one copy of the save data in memory here while the game is running
	protected static Dictionary<string, object> saveData = new Dictionary<string, object>();
	protected static List<SaveKeySignature> allSaveKeys = new List<SaveKeySignature>();

	public static bool saveGameBroken = false;
	public static bool previousSaveImportedMessage = false;
	public static bool needsReset = false;

	[Serializable]
	public class SaveKeyValue
	{
		[SerializeField]
		public string Key;
		[SerializeField]
		public object Value;
	}

	public static Dictionary<string, object> LocalSaveData()
	{
		return saveData;
	}

	public static List<SaveKeySignature> ReadOnlySaveKeys
	{
		get { return allSaveKeys; }
	}

	// This is assumed to be called before any loading/saving happens
	public static void Init()
	{
		if(!initialized)
		{
			initialized = true;
			
			// These values are in a list so they can be saved with the old method.  The standard treatment saves/loads based on an index, not a key.
			// If you change the order or remove a key, the save data will be invalid on system.   You can only add to the end of this list.
			// The new stat system does make sure that any new additons created by a new game version are added to the state array on load.

			allSaveKeys.Add(new SaveKeySignature { key = "death_tip_index", type = SaveKeyType.Int, updateType = SaveUpdateType.Greater});
			allSaveKeys.Add(new SaveKeySignature { key = "gameversion", type = SaveKeyType.Int, updateType = SaveUpdateType.Greater, defaultVal = globalSaveVersion });
			allSaveKeys.Add(new SaveKeySignature { key = "gameversionstring", type = SaveKeyType.String, updateType = SaveUpdateType.Greater, defaultVal = GameState.VersionString});
			allSaveKeys.Add(new SaveKeySignature { key = "showed_editor_help", type = SaveKeyType.Int, updateType = SaveUpdateType.Never});
			allSaveKeys.Add(new SaveKeySignature { key = "opt_music_volume", type = SaveKeyType.Int, updateType = SaveUpdateType.Never, defaultVal = 100});
			allSaveKeys.Add(new SaveKeySignature { key = "opt_sfx_volume", type = SaveKeyType.Int, updateType = SaveUpdateType.Never, defaultVal = 100});
			allSaveKeys.Add(new SaveKeySignature { key = "disable_cloud_save", type = SaveKeyType.Int, updateType = SaveUpdateType.Never, defaultVal = 0});
			allSaveKeys.Add(new SaveKeySignature { key = "disable_vsync", type = SaveKeyType.Int, updateType = SaveUpdateType.Never, defaultVal = 0});
			allSaveKeys.Add(new SaveKeySignature { key = "BasicHighscore", type = SaveKeyType.Long, updateType = SaveUpdateType.Greater, defaultVal = (long)0});
			allSaveKeys.Add(new SaveKeySignature { key = "BasicDailyHighscore", type = SaveKeyType.Long, updateType = SaveUpdateType.Greater, defaultVal = (long)0});
			allSaveKeys.Add(new SaveKeySignature { key = "ApocalypseHighscore", type = SaveKeyType.Long, updateType = SaveUpdateType.Greater, defaultVal = (long)0});
			allSaveKeys.Add(new SaveKeySignature { key = "ApocalypseDailyHighscore", type = SaveKeyType.Long, updateType = SaveUpdateType.Greater, defaultVal = (long)0});
			allSaveKeys.Add(new SaveKeySignature { key = "LabyrinthHighscore", type = SaveKeyType.Long, updateType = SaveUpdateType.Greater, defaultVal = (long)0});
			allSaveKeys.Add(new SaveKeySignature { key = "LabyrinthDailyHighscore", type = SaveKeyType.Long, updateType = SaveUpdateType.Greater, defaultVal = (long)0});
			allSaveKeys.Add(new SaveKeySignature { key = "HasPlayed_Basic", type = SaveKeyType.Int, updateType = SaveUpdateType.Greater, defaultVal = 0});
			allSaveKeys.Add(new SaveKeySignature { key = "HasPlayed_Apocalypse", type = SaveKeyType.Int, updateType = SaveUpdateType.Greater, defaultVal = 0});
			allSaveKeys.Add(new SaveKeySignature { key = "HasPlayed_Labyrinth", type = SaveKeyType.Int, updateType = SaveUpdateType.Greater, defaultVal = 0});
			allSaveKeys.Add(new SaveKeySignature { key = "HasPlayed_Zen", type = SaveKeyType.Int, updateType = SaveUpdateType.Greater, defaultVal = 0});
			allSaveKeys.Add(new SaveKeySignature { key = "ShipIndex", type = SaveKeyType.Int, updateType = SaveUpdateType.Never, defaultVal = 0});
			allSaveKeys.Add(new SaveKeySignature { key = "TVOSCurrentControlMode", type = SaveKeyType.Int, updateType = SaveUpdateType.Never, defaultVal = 1});  // joystick by default

			GameState.Instance().mStatsLogic.RegisterSaveKeys(allSaveKeys);			// let stats get loaded as well
			Debug.Log("Init save count: " + allSaveKeys.Count);
			
		}
	}
	
	// Clears the save data and replaces it with a new blob
	public static void Load(Dictionary<string, object> keyValues)
	{
		if(keyValues == null)
		{
			Debug.LogError("SaveGame.Load passed null keyValues!");
			return;
		}
		
		// First, stick any data in keyValues into saveData.  Only keys valid for the current version are in this list.
		// SaveData will hold default values for anything not in the source info.
		// In other words, any new data that didn't previously exist will be added to the dictionary automatically.  
		// When we save, we only update the data we currently know about.  
		// Of course it is possible to remove saved keys from the dictionary if something is deprecated.
		saveData = keyValues;


		// first check global version and reset everything if the version is too old
		if(SaveGame.GetInt("gameversion", globalSaveVersion) != globalSaveVersion )
		{
			PlayerPrefs.DeleteAll();
			saveVersionWasReset = true;
		}
		SaveGame.SetInt("gameversion", globalSaveVersion );

		string currentVersionString = GameState.VersionString;	// get from code
		string savedVersionString = SaveGame.GetString("gameversionstring", currentVersionString);	// get from save data

		if(savedVersionString != currentVersionString)
		{
			SetString("gameversionstring", currentVersionString);	// override save file with in-code version.
			if(savedVersionString != null && savedVersionString.Length > 0)
			   isNewVersion = true;
		}
		
		// only try to signal the game if the game isn't running.
		// every time the user breaks out of the game, it saves the state and alerts the game that the settings have been loaded.
		if(GameState.Instance())
		{
			GameState.Instance().SendMessage("SettingsLoaded");	// send a message to update saved values in interface
		}
		
	}

	static void LoadIntPlayerPref(string key, int defaultVal)
	{
		saveData.Add(key, PlayerPrefs.GetInt(key, defaultVal));
	}

	static void LoadFloatPlayerPref(string key, float defaultVal)
	{
		saveData.Add(key, PlayerPrefs.GetFloat(key, defaultVal));
	}

	static void LoadStringPlayerPref(string key, string defaultVal)
	{
		saveData.Add(key, PlayerPrefs.GetString(key, defaultVal));
	}
	
	static void LoadLongPlayerPref(string key, long defaultVal)
	{
		long val = defaultVal;
		string stringVal = PlayerPrefs.GetString(key, "");
		if(stringVal.Length > 0)
		{
			val = Int64.Parse(stringVal);
		}
		else
		{
			val = PlayerPrefs.GetInt(key, (int)defaultVal);
		}

		saveData.Add(key, val);
	}
	
	// This loads everything out of playerprefs and into the save buffer to get started.
	// Key names must match what is used in xml files.
	public static void LoadKeysFromPlayerPrefs()
	{
		for(int i = 0; i < allSaveKeys.Count; i++)
		{
			SaveKeySignature key = allSaveKeys[i];

			switch(key.type)
			{
				case SaveKeyType.Int:
					LoadIntPlayerPref(key.key, key.defaultVal!=null?(int)key.defaultVal:0);
					break;
				case SaveKeyType.Long:
					LoadLongPlayerPref(key.key, key.defaultVal!=null?(long)key.defaultVal:0);
					break;
				case SaveKeyType.String:
					LoadStringPlayerPref(key.key, key.defaultVal!=null?(string)key.defaultVal:null);
					break;
				case SaveKeyType.Float:
					LoadFloatPlayerPref(key.key, key.defaultVal!=null?(float)key.defaultVal:0);
					break;
			}
		}
	}
	
	public static bool GetLocalScoresForLevel(string worldName, out long daily, out long alltime)
	{
		bool valid = true;
		switch(worldName)
		{
			case("Basic"):
			{
				daily = GetLong("BasicDailyHighscore", 0);
				alltime = GetLong("BasicHighscore", 0);
				break;
			}
			case("Apocalypse"):
			{
				daily = GetLong("ApocalypseDailyHighscore", 0);
				alltime = GetLong("ApocalypseHighscore", 0);
				break;
			}
			case("Labyrinth"):
			{
				daily = GetLong("LabyrinthDailyHighscore", 0);
				alltime = GetLong("LabyrinthHighscore", 0);
				break;
			}
			default:
			{
				Debug.LogError("GetLocalScoresForLevel passed invalid level name!");
				daily = 0;
				alltime = 0;
				valid = false;
				break;
			}
		}
		
		if(DailyHighscoreIsDirty())
		{
			daily = 0;
		}
		return valid;
	}
	
	public static bool DailyHighscoreIsDirty()
	{
		if(GameState.Instance().serverInfo != null)
		{
			long savedDate = SaveGame.GetLong("DailyScoreDateCode", -1);
			bool dirty = (GameState.Instance().serverInfo.dateCode != savedDate);
			return dirty;
		}
		else
		{
			return true;
		}
	}
	
	public static void RecordDateInfo()
	{
		SetString("DailyScoreDataTime", DateTime.UtcNow.ToString());
		if(GameState.Instance().serverInfo != null)
		{
			SetLong("DailyScoreDateCode", GameState.Instance().serverInfo.dateCode);
		}
	}
	public static Dictionary<string, object> KeyListToDictionary(SaveKeyValue[] keyValues)
	{
		if(keyValues == null)
		{
			Debug.Log("KeyListToDictionary passed null array!");
			return null;
		}
		
		Dictionary<string, object> dict = new Dictionary<string, object>(keyValues.Length);
		
		for(int i = 0; i < keyValues.Length; i++)
		{
			SaveKeyValue entry = keyValues[i];
			if(entry == null)
			{
				Debug.Log("KeyListToDictionary passed array with null entry at index " + i);
			}
			else
			{
				if(!dict.ContainsKey(entry.Key))
				{
					dict.Add(entry.Key, entry.Value);
				}
				else
				{
					Debug.LogWarning("KeyListToDictionary passed list with a duplicate entry! index " + i + " value: " + entry.Key);
				}
			}
		}
		
		return dict;
	}
	
	public static SaveKeyValue[] DictionaryToKeyList(Dictionary<string, object> dict)
	{
		SaveKeyValue[] keyValues = new SaveKeyValue[dict.Count];
		
		int index = 0;
		foreach(KeyValuePair<string, object> kvp in dict)
		{
			keyValues[index] = new SaveKeyValue() { Key = kvp.Key, Value = kvp.Value};
			index++;
		}
		return keyValues;
	}
	
	// This function takes local save data and cloud-based data (both sides can be null) and does any necessary merging.  
	// The server does not give should have valid default values for all data types, so the local data can be ignored for that
	// as it would only apply if the server provided no value (which means there was no save file at all on the server)
	// For local data, there is NO guarantee that all keys are valid.
	// Returns the combined dictionary.
	public static Dictionary<string, object> MergeSaveDataDictionary(Dictionary<string, object> local, Dictionary<string, object> remote)
	{
		if(local == null && remote == null)
		{
			Debug.LogError("Both save data blobs are NULL");
			return null;
		}
		if(local == null)
		{
			Debug.Log("First save data blob is NULL");
			return remote;
		}
				
		if(remote == null)
		{
			Debug.Log("Second save data blob is NULL");
			return local;
		}

		int resultCount = allSaveKeys.Count;
		Debug.Log("Merging save data. Local keys: " + local.Count + " - Remote keys: " + remote.Count + "default keys: " + allSaveKeys.Count);
	
		Dictionary<string, object> result = new Dictionary<string, object>(resultCount);
		for(int i = 0; i < allSaveKeys.Count; i++)
		{
			SaveKeySignature entry = allSaveKeys[i];
			string key = entry.key;
			
			object localVal = null;
			local.TryGetValue(key, out localVal);
			
			object remoteVal = null;
			remote.TryGetValue(key, out remoteVal);
			
			// get default
			object mergeVal = entry.defaultVal;
			
			// default conditions
			if(localVal == null && remoteVal == null)
			{
				// no value at all.  Happens when a save file updates for a new version before merging
				Debug.Log("Save game merge - didn't find key in local or remote: " + key + " assuming default value.");
			}
			else
			{
				// somewhere there's a value.
				// Standard conditions --> Server Wins!  Server provides defaults!
				if(localVal == null)
				{
					mergeVal = remoteVal;
				}
				else if(remoteVal == null)
				{
					mergeVal = localVal;
				}
				else
				{
					// we have a value from both sides, now deal with merge rules...
					switch(entry.updateType)
					{
					case(SaveUpdateType.Never):
						mergeVal = localVal;	// use the local value
						break;
				
					case(SaveUpdateType.Lesser):
					{
						if(entry.type == SaveKeyType.Int)
						{
							mergeVal = ((int)remoteVal) < ((int)localVal)?remoteVal:localVal;
						}
						else if(entry.type == SaveKeyType.Float)
						{
							mergeVal = ((float)remoteVal) < ((float)localVal)?remoteVal:localVal;
						}
						else if(entry.type == SaveKeyType.Long)
						{
							mergeVal = ((long)remoteVal) < ((long)localVal)?remoteVal:localVal;
						}
						else
						{
							mergeVal = ((string)remoteVal).CompareTo((string)localVal) < 0?remoteVal:localVal;
						}
						break;
					}
					case(SaveUpdateType.Greater):
					{
						if(entry.type == SaveKeyType.Int)
						{
							mergeVal = ((int)remoteVal) > ((int)localVal)?remoteVal:localVal;
						}
						else if(entry.type == SaveKeyType.Float)
						{
							mergeVal = ((float)remoteVal) > ((float)localVal)?remoteVal:localVal;
						}
						else if(entry.type == SaveKeyType.Long)
						{
							mergeVal = ((long)remoteVal) > ((long)localVal)?remoteVal:localVal;
						}
						else
						{
							mergeVal = ((string)remoteVal).CompareTo((string)localVal) > 0?remoteVal:localVal;
						}
						break;
					}
					default:
						mergeVal = localVal;
						break;
					}		
				}
			}
	
			
			// don't add null values...
			// this happens for instance when a user is conducting research and the min value is 0...
			if (mergeVal != null)
			{
				result.Add(key, mergeVal);
			}
			
		}

		
		// stats data is saved general updated - always 'newest' for anything where the merge isn't kicking in.
		
		// special stat merge for objective progress...
		// We could put this in the stat logic to keep it all together, but either way it ends up here in mergen
		// For each possible active objective progress is updated separately if any of the below updates the state

		for(int i = 0; i < 3; i++)
		{
			object tmp = null;
			remote.TryGetValue(PlayerStats.STATNAME_OBJECTIVE_SLOT + i, out tmp);
	
			string progressStat = PlayerStats.STATNAME_OBJECTIVE_PROGRESS + i;
			string slotStat = PlayerStats.STATNAME_OBJECTIVE_SLOT + i;
			
			// a slot missing on either side was merged above with its progress like any other key
			object localTmp = null;
			local.TryGetValue(slotStat, out localTmp);
			if(tmp == null || localTmp == null)
			{
				continue;
			}
			
			int currentSlot = (int)result[slotStat];	
			int localSlot = (int)local[slotStat];
			int remoteSlot = (int)remote[slotStat];
			
			if(localSlot != remoteSlot)
			{
				if(currentSlot == remoteSlot)
				{
					result[progressStat] = remote[progressStat];
					Debug.Log("merge, using remote objective progress for objective " + i);
				}
				else
				{
					// I guess keeping the local value for now...
					result[progressStat] = local[progressStat];
					Debug.Log("merge, using local objective progress for objective " + i);
				}
			}
		}
		
		// special stat merge for xp/level...  Technically, player should always start at level 1 on any device,
		// because any saved stat level is re-calculated anyways.  
		// but lets merge this on the off chance that they start with a higher level on another device for some reason...
		string lvlStat = PlayerStats.STATNAME_LEVEL;
		string xpStat = PlayerStats.STATNAME_XP_TO_NEXT_LEVEL;
		
		// a missing level or xp counts as 0
		object tmpVal = null;
		int localLvl = local.TryGetValue(lvlStat, out tmpVal) && tmpVal != null ? (int)tmpVal : 0;
		int remoteLvl = remote.TryGetValue(lvlStat, out tmpVal) && tmpVal != null ? (int)tmpVal : 0;
	
		int localXP = local.TryGetValue(xpStat, out tmpVal) && tmpVal != null ? (int)tmpVal : 0;
		int remoteXP = remote.TryGetValue(xpStat, out tmpVal) && tmpVal != null ? (int)tmpVal : 0;
		
		// use the remote xp if the remote level is higher
		if(remoteLvl > localLvl)
		{
			result[xpStat] = remoteXP;
		}
		
		return result;
	}

	public static void OnLoadFail()
	{
		Debug.LogError("Load Failed!");
	}
	
	public static void OnSaveFail()
	{
		Debug.LogError("Save Failed!");
	}
	
	public static void ResetSaveFile()
	{
		ResetKeys();
		Debug.Log("Reset Save File");
	}
	
	public static void SetInt(string key, int val)
	{
		if(!saveData.ContainsKey(key))
		{
			saveData.Add(key, val);
		}
		else
		{
			saveData[key] = val;
		}
	}
	
	public static int GetInt(string key, int defaultVal = 0)
	{
		if(saveData.ContainsKey(key) && saveData[key] != null)
		{
			if(saveData[key] == null)
			{
				Debug.LogError("Error: Data is null for key " + key);
				return defaultVal; 
			}
			else
			{
				return (int)saveData[key];
			}
		}
		else
		{
			return defaultVal;
		}
	}
	
	public static void SetString(string key, string val)
	{
		if(!saveData.ContainsKey(key))
		{
			saveData.Add(key, val);
		}
		else
		{
			saveData[key] = val;
		}
	}
	
	public static string GetString(string key, string defaultVal)
	{
		if(saveData.ContainsKey(key))
		{
			return (string)saveData[key]; 
		}
		else
		{
			return defaultVal;
		}
	}

	public static void SetLong(string key, long val)
	{
		if(!saveData.ContainsKey(key))
		{
			saveData.Add(key, val);
		}
		else
		{
			saveData[key] = val;
		}
	}
	
	public static void SetFloat(string key, float val)
	{
		if(!saveData.ContainsKey(key))
		{
			saveData.Add(key, val);
		}
		else
		{
			saveData[key] = val;
		}
	}
	
	
	public static long GetLong(string key, long defaultVal = 0)
	{
		if(saveData.ContainsKey(key))
		{
			if(saveData[key] == null)
			{
				return defaultVal;
			}
			else
			{
				if(saveData[key].GetType() != typeof(Int64))
				{
					long tmp;
					if(saveData[key].GetType() == typeof(string) && Int64.TryParse((string)saveData[key], out tmp))
					{
						return tmp;
					}
					else
					{
						Debug.LogError("Error: Wrong type in GetLong() for key " + key + " Actual Type: " + saveData[key].GetType());
						return -1;
					}
				}
				else
				{
					return (long)saveData[key];
				}
			}
		}
		else
		{
			return defaultVal;
		}
	}
	
	
	public static SaveKeyValue[] GetFreshSaveData()
	{
		SaveKeyValue[] keyValues = new SaveKeyValue[allSaveKeys.Count];
		
		for(int i = 0; i < allSaveKeys.Count; i++)
		{
			keyValues[i] = new SaveKeyValue() { Key = allSaveKeys[i].key, Value = allSaveKeys[i].GetDefault()};
		}
		
		CylelinAnalytics.LogFirstStartGame();

		return keyValues;
	}

	public static IEnumerator SaveInternal(bool force, bool saveOnline, bool forceLocalSaveFileForOnline)
	{
		if(force)
		{
			saveGameBroken = false;
		}
		
		if(saveGameBroken)
		{
			Debug.Log("skipping save because of corrupted save file...");
			yield break;
		}
		
		// hack where we check the server date ID, cannot save using the server info that we use for comparison
		if(GameState.Instance().serverInfo != null)
		{
			SetLong("DailyScoreDateCode", GameState.Instance().serverInfo.dateCode);
		}
		
		if(Platform.IsInitialized())
		{
			bool saveSucceeded = false;
			yield return GameState.Instance().StartCoroutine(Platform.DoSaveLocal(saveData, () => 
				{
					saveSucceeded = true;
				}));

			if(saveSucceeded && saveOnline && Platform.SupportsSaveToCloud())
			{
				// forceLocalSaveFileForOnline is used when we know we're about to save graphics settings, which we don't want to do to the cloud
				yield return GameState.Instance().StartCoroutine(
					Platform.DoSaveOnline(saveData, forceLocalSaveFileForOnline, () => 
				{		
					if(Debug.isDebugBuild)
					{
						Debug.Log("Online save done");
					}
				},
				(string failReason) =>
				{					
					Debug.Log("Online saved failed. Reason: " + failReason);
					// leave the global error messages to happen in the platform class
				}));
			}			
		}
		else
		{
			Debug.Log("Couldn't save because platform isn't initialized!.");
		}
		
		// okay, kind of weird placement for this, but makes sense enough to me
		if(saveGameBroken)
		{
			NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_Error", true), "We are very sorry, we had trouble saving your game to disk! Please report this bug to Cylelin with a log file to help track down the cause!", DialogType.OK, null, null, null, 0);
		}


		yield break;
	}

	// if force is true, save no matter what.
	// if force is false, only save when the internal version/hash has changed since last save
	// online save defaults to false since applications now save when they quit or lose focus
	public static void Save(bool force = false, bool saveOnline = false, bool forceLocalVersionForOnline = false)
	{	
		GameState.Instance().StartCoroutine(SaveInternal(force, saveOnline, forceLocalVersionForOnline));
	}

	public static SaveKeyValue[] ParseLoadedBytes(byte[] bytes)
	{
		SaveKeyValue[] loadedData = null;
		
		if(bytes != null)
		{
			MemoryStream memoryStream = new MemoryStream(bytes);
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(SaveKeyValue[]));
			XmlReader xmlReader = XmlReader.Create(memoryStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
			loadedData = (SaveKeyValue[])xmlSerializer.Deserialize(xmlReader);
		}
		
		return loadedData;
	}
	
	// debug window reset
	public static void DebugResetAll()
	{
		// wipe everything out
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		GameState.Instance().mStatsLogic.ResetAllStats(GameState.Instance().mStats);
	}
	
	public static void ResetKeys()
	{
		saveData.Clear();
		for(int i = 0; i < allSaveKeys.Count; i++)
		{
			saveData.Add(allSaveKeys[i].key, allSaveKeys[i].GetDefault());
		}
	}

	public static bool SerializeItem(ref int val, string key, bool save, int defaultVal = 0)
	{
		if(save)
		{
			SetInt(key, val);
		}
		else
		{
			if(forceLoadDefaults)
			{
				val = defaultVal;
			}
			else
			{
				val = GetInt(key, defaultVal);
			}
		}
		
		return true;
	}
	
	public static bool SerializeItem(ref long val, string key, bool save, long defaultVal = 0)
	{
		if(save)
		{
			SetLong(key, val);
		}
		else
		{
			if(forceLoadDefaults)
			{
				val = defaultVal;
			}
			else
			{
				val = GetLong(key, defaultVal);
			}
		}
		
		return true;
	}
	
	// Not sure why we need to do this.
	public static void BeginStreamXMLSerialize()
	{
		saveData.Clear();
	}
	
	public static byte[] ConvertKeysToBytes(Dictionary<string, object> data)
	{
		// convert Keyvalue array to xml
		MemoryStream memoryStream = new MemoryStream();
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<SaveKeyValue>));
		
		List<SaveKeyValue> valueList = new List<SaveKeyValue>();
		foreach(KeyValuePair<string, object> entry in data)
		{
			valueList.Add(new SaveKeyValue() { Key = entry.Key, Value = entry.Value});
		}
		
		xmlSerializer.Serialize(memoryStream, valueList);
	
		// buffer will be unreliable, use the memory stream.
		return memoryStream.ToArray();
	}
}
