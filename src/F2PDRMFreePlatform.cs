/*
 * Serves as the offline platform: Init fixes the save path and registers the instance with
 * Platform. Game data round-trips through one XML file under the persistent data path, written
 * whole by DoSaveLocal and read back by DoLoadLocal, which falls back to fresh data. World
 * browsing takes built-in worlds from GameState and user worlds from the user-worlds folder, and
 * the world screen's buttons are handed over as hashtables. Most online, stats, leaderboard and
 * store members return fixed values or yield once without invoking their callbacks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Offline platform: game data goes to a local XML file, user worlds and the cloud are the local
/// user-worlds folder, and the online and stats calls return fixed values or finish immediately.
/// </summary>
public class F2PDRMFreePlatform : MonoBehaviour, IPlatform {

	
	public void CancelScoreAndAvatarDownload () {
	}


	// Offline, the cloud is the local user-worlds folder: its paths are local files.
	public bool CloudFileExists(string fileName)
    {
        return File.Exists(fileName);
    }

    public bool DeleteCloudFile(string fileName)
    {
        // File.Delete does not throw for an absent file, so the result is true then too; other I/O
        // errors propagate instead of returning false.
        File.Delete(fileName);
        return true;
    }
	
	/// <summary>
	/// The result comes one of three ways: no file gives fresh data, a file that parses gives its
	/// pairs, and one that fails to parse gives fresh data with a warning. onComplete runs before
	/// the single yield, so the caller gets data on the coroutine's first step.
	/// </summary>
	public IEnumerator DoLoadLocal (System.Action<SaveGame.SaveKeyValue[]> onComplete ) 
	{
		if( Debug.isDebugBuild )
		{
			UnityEngine.Debug.Log ( "DoLoadLocal" );
		}

        // Load from XML data
        byte[] dataFromDisk = null;
        SaveGame.SaveKeyValue[] data = null;
        if (File.Exists(saveFileLocation))
        {
            Debug.Log("Save file found!");
            dataFromDisk = File.ReadAllBytes(saveFileLocation);
            
        }
        else
        {
            Debug.Log("No save file found locally, returning fresh save data");
            data = SaveGame.GetFreshSaveData();
        }

        // A zero-length file gives fresh data, as a missing one does.
        if (dataFromDisk != null && dataFromDisk.Length > 0)
        {
            MemoryStream memStream = new MemoryStream( dataFromDisk );
            memStream.SetLength(dataFromDisk.Length);
            try
            {
                // XmlSerializer gives a List and an array of the same element type the same root
                // element, so the list DoSaveLocal writes is read back here as an array.
                XmlSerializer serializer = new XmlSerializer(typeof(SaveGame.SaveKeyValue[]));
                using (StringReader reader = new StringReader(PlayerPrefs.GetString("XmlSerializedGameData")))
                {
                    // With DTDs prohibited, a file carrying one throws and lands in the catch,
                    // giving fresh data; with no resolver, no external resource is fetched.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    data = (SaveGame.SaveKeyValue[])serializer.Deserialize(XmlReader.Create(memStream, settings));
                    memStream.Close();
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("Deserialize Exception when reading " + saveFileLocation + "!! " + e.ToString());

                // A truncated or hand-edited file ends in fresh data rather than an exception, and
                // the unreadable file stays on disk until the next DoSaveLocal overwrites it.
                data = SaveGame.GetFreshSaveData();
                memStream.Close();
            }

            memStream.Close();
        }
        else if (dataFromDisk != null)
        {
            data = SaveGame.GetFreshSaveData();
        }

		onComplete( data );
		yield return null;
	}


	/// <summary>
	/// Yields once and invokes neither onComplete nor onFailed, so a caller waiting on either
	/// callback is never called back.
	/// </summary>
	public IEnumerator DoLoadOnline (System.Action<SaveGame.SaveKeyValue[]> onComplete, System.Action<string> onFailed)
	{
		yield return null;
	}



    /// <summary>
    /// Writes the whole dictionary as a list of key/value pairs, replacing the previous file.
    /// onComplete is invoked once the file is written, not when the save fails.
    /// </summary>
    public IEnumerator DoSaveLocal(Dictionary<string, System.Object> data, System.Action onComplete)
    {
        try
        {
            MemoryStream stream = new MemoryStream();

            List<SaveGame.SaveKeyValue> dict = new List<SaveGame.SaveKeyValue>();
            foreach( KeyValuePair<string, System.Object> pair in data ) 
            {
                dict.Add( new SaveGame.SaveKeyValue{ Key=pair.Key, Value=pair.Value } );
            }

            XmlSerializer ser = new XmlSerializer(typeof(List<SaveGame.SaveKeyValue>));
            // Serializing into memory first means a failure here leaves the previous save file
            // untouched, since nothing reaches disk until the whole buffer exists.
            ser.Serialize(stream, dict);
            byte[] buffer = stream.ToArray();

            if (buffer != null)
            {
                File.WriteAllBytes(saveFileLocation, buffer);
                if (onComplete != null)
                    onComplete();
                yield break;
            }
            else
            {
                UnityEngine.Debug.LogError("save buffer was empty!");
            }
            
        }
        catch (Exception e)
        {
            // Only the message is logged, without the stack trace, and the coroutine then ends as
            // a successful one would, apart from the callback.
            UnityEngine.Debug.LogError("DoSaveLocal Exception: " + e.Message);
            yield break;
        }
    }

    /// <summary>
    /// Like the other online calls, yields once and calls neither callback; forceLocalVersion has
    /// no effect.
    /// </summary>
    public IEnumerator DoSaveOnline(Dictionary<string, System.Object> data, bool forceLocalVersion, System.Action onComplete, System.Action<string> onFailed)
    {
        yield return null;
	}

	/// <summary>
	/// A user world is a local file already: it is played from its folder.
	/// </summary>
	public IEnumerator DownloadAndPlayUGCLevel( WorldInfo info, Action onSuccess, Action onFail )
	{
		// The lambdas forward to the caller's callbacks and are handed to EnterGameMode as its
		// success and failure actions; the coroutine ends after one frame without waiting for
		// either.
		GameState.Instance().EnterGameMode(info, null, () => onSuccess(), () => onFail());
		yield return null;
	}

    public bool DownloadFromCloud(string fileName, out object data)
    {
        // The out value must be assigned before returning, so callers have to check the false
        // result before using data.
        data = null;
        return false;
    }
	public IEnumerator DownloadPortalLevel()
    {
        yield return null;
    }

    public void DownloadScores(WorldInfo info, LeaderboardType type, int startIndex, int endIndex, LeaderboardFilter filter, System.Action<List<Hashtable>> OnComplete, System.Action<string> OnFail)
    {
        
    }

    /// <summary>
    /// Hands over at once the built-in worlds that the mode shows (the editor's or the main
    /// menu's), then, but for the built-in mode, the worlds saved in the user-worlds folder.
    /// </summary>
    public void DownloadUGCWorldInfos(WorldBrowseMode mode, System.Action<WorldInfo> onWorldInfoFetched)
    {
        foreach (LocalWorldData world in GameState.Instance().mAllGameTypes)
        {
            // LevelEditor filters built-in worlds by showInEditorSelection; every other mode,
            // BuiltIn included, filters by showInMainMenu.
            if (mode == WorldBrowseMode.LevelEditor ? world.showInEditorSelection : world.showInMainMenu)
                onWorldInfoFetched(world);
        }
        if (mode != WorldBrowseMode.BuiltIn)
        {
            // Only .xml files directly inside the folder are listed; a missing folder makes
            // GetFiles throw DirectoryNotFoundException.
            string[] files = Directory.GetFiles(GameState.USER_WORLD_DIR, "*.xml");
            // Ordinal sorting makes the order independent of file system and culture, so "B.xml"
            // comes before "a.xml".
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                // The file name without its .xml extension is passed twice to LocalWorldData,
                // alongside USER_WORLD_DIR; each world reaches the callback synchronously, during
                // this call.
                string name = Path.GetFileNameWithoutExtension(file);
                onWorldInfoFetched(new LocalWorldData(name, "", name, GameState.USER_WORLD_DIR, false, true, false, ItemID.Undefined, false));
            }
        }
    }

    public IEnumerator DuplicateUGCLevel(WorldInfo world, String targetFileName, Action OnComplete, Action OnFail )
	{
		yield return null;
	}

	public int GetActiveControllerIndex (  ) 
	{
		return 0;
	}

	public string GetAllTimeSuffix()
    {
        return "";
    }

    /// <summary>
    /// The editor mode offers new, edit, duplicate, delete for a user world and play; the other
    /// modes play, and rate or delete a user world.
    /// </summary>
    public List<Hashtable> GetButtonDataForWorldInfo(WorldInfo worldInfo, WorldBrowseMode screenMode)
    {
        NGUIScreen_Worlds screen = NGUIManager.Instance().screen_Worlds;
        List<Hashtable> buttons = new List<Hashtable>();
        // A world counts as a user world exactly when IsBuiltInWorld is false, and only user
        // worlds get delete, plus rate outside the editor.
        bool userWorld = !worldInfo.IsBuiltInWorld();
        if (screenMode == WorldBrowseMode.LevelEditor)
        {
            AddButtonData(buttons, "menuWorlds_new", screen.OnClick_New);
            AddButtonData(buttons, "menuWorlds_edit", screen.OnClick_Edit);
            AddButtonData(buttons, "menuWorlds_duplicate", screen.OnClick_Duplicate);
            if (userWorld)
                AddButtonData(buttons, "menuWorlds_delete", screen.OnClick_Delete);
            AddButtonData(buttons, "menuWorlds_play", screen.OnClick_Play);
        }
        else
        {
            AddButtonData(buttons, "menuWorlds_play", screen.OnClick_Play);
            if (userWorld)
            {
                AddButtonData(buttons, "menuWorlds_rate", screen.OnClick_Rate);
                AddButtonData(buttons, "menuWorlds_delete", screen.OnClick_Delete);
            }
        }
        return buttons;
    }

    /// <summary>
    /// Each entry holds two keys: "buttonName", the localized text looked up from buttonKey, and
    /// "OnClick", the screen's handler; the list keeps insertion order.
    /// </summary>
    void AddButtonData(List<Hashtable> buttons, string buttonKey, UIEventListener.VoidDelegate callback)
    {
        Hashtable entryData = new Hashtable();
        entryData["buttonName"] = StringManager.GetString(buttonKey, true);
        entryData["OnClick"] = callback;
        buttons.Add(entryData);
    }
    
    public string GetCloudDirectory()
    {
        // Ends in a slash, so a file name can be appended directly to form a path inside the
        // user-worlds folder.
        return GameState.USER_WORLD_DIR + "/";
    }
    
    public int GetDailyLeaderboardHistoryCount()
    {
        // GetServerInfo uses this count both as the modulus for leaderboardIndex and as
        // leaderboardDailyCount.
        return 7;
    }
    
    public string GetDailySuffix()
    {
        return "";
    }

    public string GetDLCHintFromFile(string fileName)
    {
        return "";
    }

    public ItemOwnershipState GetItemOwnershipStatus(string itemCommonID)
    {
        return ItemOwnershipState.NotOwned;
    }

    public int GetLocalFilesNotOnCloudCount()
    {
        return 0;
    }

    public List<WorldInfo> GetLocalUserUGCLevelInfo()
    {
        return new List<WorldInfo>();
    }

    public WorldInfo GetPortalLevelInfo()
    {
        return null;
    }
    
    public Texture2D GetPreviewImageForWorld(WorldInfo info)
    {
        return null;
    }
    
    public IEnumerator GetRank(WorldInfo info, LeaderboardType type, System.Action<int, long> OnComplete)
    {
        yield return null;
    }
    
    /// <summary>
    /// Builds the info from the local clock and hands it to infoFetched synchronously, before the
    /// single yield; failed is never invoked.
    /// </summary>
    public IEnumerator GetServerInfo(OnServerInfoFetched infoFetched, OnServerInfoFailedDelegate failed)
    {
        int dateCode;
        TimeSpan timeLeft;
        DateTime dtcurrent;
        DateTime dtreset;
        GameUtilities.CalculateGenericDateInfo(out dateCode, out timeLeft, out dtcurrent, out dtreset);
        // leaderboardIndex cycles through the 7 daily slots: dateCode 10 gives (10 - 3) % 7 = 0
        // and dateCode 12 gives 2, while a dateCode below 3 gives a negative index because C# %
        // keeps the dividend's sign. dateTimeLeft truncates to whole milliseconds, so 1.5 hours
        // becomes 5400000.
        CurrentServerInfo serverinfo = new CurrentServerInfo()
        {
            dateCode = dateCode,
            currentLeaderboardDate = dtcurrent,
            m_GlobalResetTime = dtreset,
            leaderboardIndex = (dateCode - 3) % GetDailyLeaderboardHistoryCount(),
            leaderboardDailyCount = GetDailyLeaderboardHistoryCount(),
            dateTimeLeft = (long)timeLeft.TotalMilliseconds
        };

        infoFetched(serverinfo);

        yield return null;
    }
    
    public bool GetStat(string statName, out int stat)
    {
        stat = 0;
        return false;
    }
    
    public string GetStatusMessage()
    {
        return "";
    }
    
    public string[] GetTags()
    {
        return new string[0];
    }
    
    public string GetUsername()
    {
        return "";
    }
    
    /// <summary>
    /// Played state is keyed by the world's local file name, so two worlds whose files share a name
    /// share one key.
    /// </summary>
    public string GetWorldPlayedSaveKey(WorldInfo info)
    {
        return info.localFile.name;
    }

    public bool HasFriendsList()
    {
        return true;
    }

    private const string SAVE_FILE_NAME = "save";
    /// <summary>
    /// Static, so every instance shares the path set by the most recent Init; DoLoadLocal and
    /// DoSaveLocal both read it.
    /// </summary>
    static string saveFileLocation;

    public void Init()
    {
        // Init must run before any load or save, since both use this path; the save file has no
        // extension.
        saveFileLocation = Application.persistentDataPath + "/" + SAVE_FILE_NAME;

        Platform.SetPlatform(this);
    }
    
    public bool IsInitialized()
    {
        return true;
    }
    
    public bool? IsSignedIn()
    {
        return true;
    }
    
    public bool IsSignedInAndConnected()
    {
        return true;
    }

    public void OnProfileClicked(GameObject gobj)
    {
    }

    public IEnumerator PrecacheWorldInfoDetails(WorldInfo info, System.Action<WorldInfo> onComplete = null)
    {
		yield return null;
	}
	
	public IEnumerator PublishCloudFile(string fileName, params object[] details)
    {
        yield return null;
	}
	
	public IEnumerator QueryDLCInfo()
    {
        yield return null;
	}
	
	public bool SaveBytesToCloud(string fileName, byte[] bytes)
    {
        return false;
	}



    public void SaveLocalFilesNotOnCloud()
    {
        return;
    }


    
    public bool SaveToCloud(string fileName, object data)
    {
        return false;
	}
	
	public void SetLeaderboardDailyIndex(int index)
    {

	}
	
    public IEnumerator SetPresence(string presence)
    {
        yield return null;
	}
	
	public bool SetStat(string statName, int stat, bool unlockAchievements)
    {
        return false;
	}
	
	public void Shutdown()
    {
        
	}
	
	public IEnumerator SignIn()
    {
        yield return null;
	}
	
	public void SignOut()
    {
	}
	
	public void StatsPostLoad(PlayerCurrentStats stats)
    {
	}
	
	public bool StoreStats()
    {
        return false;
    }

    public IEnumerator SubmitScore(WorldInfo forWorld, long score, Action OnCompleteSubmit, Action<int> OnCalculatedRank, Action<string> OnFail)
    {
        yield return null;
	}
	
	/// <summary>
	/// Offline, a rating stays on this machine: it is averaged into the world's info.
	/// </summary>
	public IEnumerator SubmitUserRating(WorldInfo info, float rating)
    {
        Debug.Log("Rated " + info.name + ": " + rating);
        // Running mean: a world rated 4 over 3 ratings that receives a 2 becomes (4 × 3 + 2) / 4 =
        // 3.5, and a world with no ratings takes the submitted value. The increment must follow
        // this line, since the formula needs the old count; nothing here writes the result to
        // disk.
        info.rating = (info.rating * info.numRatings + rating) / (info.numRatings + 1);
        info.numRatings++;
        yield return null;
	}
	
	public IEnumerator SubmitUserVote(bool vote)
    {
		yield return null;
	}
	
	public bool SupportsLatestNews()
    {
		return false;
	}
	
	public bool SupportsRichPresence()
    {
        return false;
	}
	
	public bool SupportsSaveToCloud()
    {
        return false;
	}
	
	public bool SupportsWorkshop()
    {
        return false;
	}
	
	public bool TestedLocalImport()
    {
		return false;
	}
	
	public void UnloadWorldInfoDetails(WorldInfo info)
    {
	}
	
	public IEnumerator UnsubscribeFromLevel(WorldInfo info, Action<WorldInfo> onComplete, Action onFail)
    {
		yield return null;
	}
	
	public bool VisitUGCItemHomepage(WorldInfo info)
    {
		return false;
	}

	void Start()
	{
	}

	void Update()
	{
	}
}
