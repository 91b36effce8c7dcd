/*
 * Declares records for online highscores and server state, plus a singleton component holding
 * login state and per-mode session score and rank caches. Instance creates the component lazily
 * and parents it under GameState's persistent root when GameState exists; OnDestroy clears the
 * reference so the next call builds a new one. Login changes go through SetLoginState, which
 * updates the field, raises LoginStateChanged and broadcasts NotifyLoginChange via NGUIManager.
 * The submission, ranking, download and community-world methods return straight away, with
 * SubmitHighscore reporting false and PopulateHighscoreData null.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ParseClass
{
    /// <summary>
    /// Server object identifier shared by every record type below.
    /// </summary>
    public string objectId;
}

public class Highscore_Single : ParseClass
{
    public long score;
    public string username;
    public int dateCode;
    public string worldId;

    /// <summary>
    /// Sets only score and username; objectId, dateCode and worldId keep their defaults.
    /// </summary>
    public Highscore_Single(long Score, string Username)
    {
        score = Score;
        username = Username;
    }

    public Highscore_Single() { }
}

public class CurrentServerInfo : ParseClass
{
    public long dateTimeLeft;
    public int dateCode;
    public int leaderboardIndex;
    public int leaderboardDailyCount;

    public DateTime currentLeaderboardDate;
    public DateTime m_GlobalResetTime;

	public ModWorldData portalWorld;
	public ModWorldData feature_world_1;
	public ModWorldData feature_world_2;
}

public class FlippflyUser : MonoBehaviour
{
    public class CustomParseUser : ParseClass
    {
        //NOTE: This class is only to check that the password value is correct.
        //This is only for submitting highscores and you can't login with password being null in the parse db.
        public int flippfly_votes;
        public string username;
        public string password;
    }

    public delegate void HighscoreSubmitted();
    public delegate void HighscoreFailed( string reason );
    public delegate void RankCalculated( int rank );
    public delegate void RankFailed( string msg );
    public delegate void OnCommunityWorldsFetched( List<ModWorldData> worldData);
    public delegate void OnCommunityWorldsError();
    public delegate void ModWorldRatingAccepted( string message );
    public delegate void ModWorldRatingFailed( string message );
    public delegate void OnHighscoresFetched();
    public delegate void UserWorldDownloaded();
    public delegate void UserWorldDownloadFailed(string error);

    /// <summary>
    /// Raised by SetLoginState with this component as argument, before the broadcast.
    /// </summary>
    public event UserLoginStateChangedHandler LoginStateChanged;

	/// <summary>
	/// Per-mode session caches that ResetDailyHighscoreRecords clears together. Lookups return -1
	/// for modes not yet stored.
	/// </summary>
	public Dictionary<string, long> thisSessionBestScoresPerMode = new Dictionary<string, long>();
	public Dictionary<string, int> thisSessionRankPerMode = new Dictionary<string, int>();

    // Singleton
    //========================================
    static FlippflyUser m_Singleton;
    static public FlippflyUser Instance()
    {
        if (m_Singleton == null)
        {
            GameObject goUser = new GameObject("FlippflyUser");
            m_Singleton = goUser.AddComponent<FlippflyUser>();
            // Uses Unity's object-to-bool conversion, so a missing or destroyed GameState leaves
            // the user object at the scene root.
            if (GameState.Instance())
                m_Singleton.gameObject.transform.parent = GameState.Instance().persistentObjectRoot;
        }
        return m_Singleton;
    }
    void OnDestroy()
    {
        m_Singleton = null;
    }
    //========================================
    static bool useTestApp = false;
    public static CustomParseUser parseUser = null;

    //Local highscore cache
    public List<Highscore_Single> highscores_single = new List<Highscore_Single>();

    public LoginState loginState = LoginState.LoggedOut;

    long GetBestKnownScoreForMode( string mode )
    {
        if( thisSessionBestScoresPerMode.ContainsKey( mode ) )
        {
            return thisSessionBestScoresPerMode[mode];
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Calling Instance() creates the component if needed, so the result depends only on
    /// loginState.
    /// </summary>
    public static bool LoggedIn()
    {
        return Instance() && Instance().loginState == LoginState.LoggedIn;
    }

    public List<System.Collections.Hashtable> PopulateHighscoreData(int list_skip_current)
    {
        return null;
    }

    public int GetKnownRank( string mode )
    {
        if( thisSessionRankPerMode.ContainsKey( mode ))
        {
            return thisSessionRankPerMode[mode];
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Hashes the UTF-8 bytes with MD5 and writes each byte as two lowercase hex digits. For
    /// example, byte 10 becomes "a" from Convert.ToString and "0a" after padding. Sixteen bytes
    /// give 32 characters, so the final pad leaves the string as it is.
    /// </summary>
    public static string Md5Sum(string strToEncrypt)
    {
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // encrypt bytes
        System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        string hashString = "";
        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }

    /// <summary>
    /// State is stored before notifying, so handlers that read loginState see the new value.
    /// </summary>
    void SetLoginState( LoginState state)
    {
        loginState = state;
        if ( LoginStateChanged != null )
        {
            LoginStateChanged( this );
        }

        // DontRequireReceiver keeps objects without a NotifyLoginChange method from raising an
        // error.
        NGUIManager.Instance().BroadcastMessage("NotifyLoginChange", SendMessageOptions.DontRequireReceiver);
    }

    public void ResetDailyHighscoreRecords()
    {
        thisSessionBestScoresPerMode.Clear();
        thisSessionRankPerMode.Clear();
    }

    public bool SubmitHighscore( long score, string worldId, HighscoreSubmitted successFunc, HighscoreFailed failedFunc)
    {
        return false;
    }

    public void Calculate_Rank_Single( RankCalculated successFunc, RankFailed failedFunc)
    {
    }

    /// <summary>
    /// Builds an anonymous filter holding worldId and dateCode, plus a query suffix. For example,
    /// orderBy "score", limit 10 and skip 20 give "order=-score&amp;limit=10&amp;skip=20".
    /// </summary>
    private void GetScoresQueryParms( int dateCode, int skip_num, int limit, string worldId, string orderBy, out object filter, out string extraParms)
    {
        filter = new { worldId, dateCode };
        extraParms = "order=-" + orderBy + "&limit=" + limit + "&skip=" + skip_num;
    }

    public void GetHighScores(int dayOffset, int listSkip, int limit, OnHighscoresFetched fetchedDelegate)
    {
    }

    /// <summary>
    /// When credentials are not to be remembered, the stored username and password PlayerPrefs keys
    /// are removed before the state becomes WaitingResponse. failedMessage is not read.
    /// </summary>
    public void AttemptLogin(bool rememberLoginInfo, string failedMessage = null)
    {
        if (!rememberLoginInfo)
        {
            PlayerPrefs.DeleteKey("username");
            PlayerPrefs.DeleteKey("password");
        }

        SetLoginState(LoginState.WaitingResponse);
    }

    /////////////////////Community Worlds//////////////////////
    public static IEnumerator GetCommunityWorlds(string extraParms, OnCommunityWorldsFetched fetchedDelegate, OnCommunityWorldsError errorDelegate = null)
    {
        // Yields a single null, so a coroutine running this ends after one frame without calling
        // either delegate.
        yield return null;
    }

    public static void SubmitModWorldRating(string worldID, float rating, ModWorldRatingAccepted successCallback, ModWorldRatingFailed failedCallback)
    {
		return;
    }

    IEnumerator DownloadWorld( string url, string localFileNameNoExt, int serverFileVersion, bool playWhenFinished, UserWorldDownloaded successFunc, UserWorldDownloadFailed failedFunc, GameEnvironmentOverride overrideParms, bool forceLeaderboards )
    {
        // yield break ends the coroutine immediately.
        yield break;
    }
}
