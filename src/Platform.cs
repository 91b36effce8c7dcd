/*
 * Exposes one static entry point for platform services such as sign-in, leaderboards, stats, cloud
 * saves, user-made levels and DLC by forwarding each call to a single IPlatform set through
 * SetPlatform. SetPlatform must run before any member except IsInitialized and Shutdown, which
 * tolerate a missing implementation; the others dereference it directly. Members returning
 * IEnumerator start the implementation's coroutine on it cast to MonoBehaviour and yield until it
 * finishes, so the implementation must be a MonoBehaviour. UnsubscribeFromLevel and
 * PrecacheWorldInfoDetails instead start their coroutine and return immediately.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public static class Platform
{

    /// <summary>
    /// The only state; being static, one implementation serves the whole app until replaced.
    /// </summary>
    private static IPlatform _platform = null;

    /// <summary>
    /// Replaces any earlier implementation without shutting it down; passing null makes
    /// IsInitialized return false again.
    /// </summary>
    public static void SetPlatform( IPlatform instance )
    {
        _platform = instance;
    }

    /// <summary>
    /// Returns the runtime type of the implementation, not IPlatform, and throws
    /// NullReferenceException before SetPlatform.
    /// </summary>
    public static System.Type GetPlatformType()
    {
        return _platform.GetType();
    }


    public static void Init()
    {
        _platform.Init();
    }



    public static bool IsInitialized()
    {
        // Null check so this can be polled before SetPlatform has run.
        if ( _platform == null )
        {
            return false;
        }

        return _platform.IsInitialized();
    }

    /// <summary>
    /// Passes the implementation's nullable answer through unchanged, so callers must handle null
    /// as well as true and false.
    /// </summary>
    public static bool? IsSignedIn()
    {
        return _platform.IsSignedIn();
    }

    public static bool IsSignedInAndConnected()
    {
        return _platform.IsSignedInAndConnected();
    }

    /// <summary>
    /// As an iterator, nothing here runs until the caller starts or yields it. The inner coroutine
    /// then runs on the platform object, so deactivating or destroying that object stops it.
    /// </summary>
    public static IEnumerator SignIn()
    {
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.SignIn() );
    }

    public static void SignOut( )
    {
        _platform.SignOut();
    }

    public static void Shutdown()
    {
        // Guarded against null, so shutting down is harmless when no platform was set.
        if ( _platform != null )
        {
            _platform.Shutdown();
        }
    }

    public static bool SupportsWorkshop()
    {
        return _platform.SupportsWorkshop();
    }

    public static bool TestedLocalImport()
    {
        return _platform.TestedLocalImport();
    }

    public static bool SupportsLatestNews()
    {
        return _platform.SupportsLatestNews();
    }

    public static bool SupportsRichPresence()
    {
        return _platform.SupportsRichPresence();
    }


    public static IEnumerator SetPresence( string presence )
    {
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.SetPresence( presence ) );
    }


    public static int GetDailyLeaderboardHistoryCount()
    {
        return _platform.GetDailyLeaderboardHistoryCount();
    }

    public static void SetLeaderboardDailyIndex( int index )
    {
        _platform.SetLeaderboardDailyIndex( index );
    }


    /// <summary>
    /// The rank reaches the caller only through OnComplete; the coroutine itself just signals
    /// completion.
    /// </summary>
    public static IEnumerator GetRank( WorldInfo info, LeaderboardType type, Action<int , long> OnComplete)
    {
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.GetRank( info, type, OnComplete ) );
    }

    /// <summary>
    /// Not a coroutine: returns when the implementation's call returns, with results or errors
    /// delivered through OnComplete or OnFail.
    /// </summary>
    public static void DownloadScores( WorldInfo forWorld, LeaderboardType type, int startIndex, int endIndex, LeaderboardFilter filter, Action<List<Hashtable>> OnComplete, Action<string> OnFail )
    {
        _platform.DownloadScores( forWorld, type, startIndex, endIndex,filter, OnComplete, OnFail );
    }

    public static void CancelScoreAndAvatarDownload()
    {
        _platform.CancelScoreAndAvatarDownload();
    }

    /// <summary>
    /// Waits for the implementation's submit coroutine; the outcome reaches the caller only through
    /// the three callbacks.
    /// </summary>
    public static IEnumerator SubmitScore( WorldInfo forWorld, long score, Action OnCompleteSubmit, Action<int> onCalculatedRank, Action<string> OnFail )
    {
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.SubmitScore( forWorld, score, OnCompleteSubmit, onCalculatedRank, OnFail ) );
    }

    public static bool HasFriendsList()
    {
        return _platform.HasFriendsList();
    }



    public static IEnumerator GetServerInfo( OnServerInfoFetched infoFetched, OnServerInfoFailedDelegate failed )
    {
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.GetServerInfo( infoFetched, failed ) );
    }

    /// <summary>
    /// The bool is the lookup's result; stat holds whatever the implementation writes to the out
    /// value.
    /// </summary>
    public static bool GetStat( string statName, out int stat )
    {
        return _platform.GetStat( statName, out stat );
    }

    /// <summary>
    /// unlockAchievements is true when the caller omits it.
    /// </summary>
    public static bool SetStat( string statName, int stat, bool unlockAchievements = true )
    {
        return _platform.SetStat( statName, stat, unlockAchievements);
    }

    public static void StatsPostLoad( PlayerCurrentStats stats )
    {
        _platform.StatsPostLoad( stats );
    }
    
    public static bool StoreStats()
    {
        return _platform.StoreStats();
    }

    public static void OnProfileClicked( GameObject gobj )
    {
        _platform.OnProfileClicked( gobj );
    }



    public static bool CloudFileExists( string fileName )
    {
        return _platform.CloudFileExists( fileName );
    }
    
    public static bool DownloadFromCloud( string fileName, out object data )
    {
        return _platform.DownloadFromCloud( fileName, out data );
    }

    /// <summary>
    /// Does this platform support saving to the cloud?
    /// if not we stop using the cloud system. we could use it for ugc though :/
    /// </summary>
    /// <returns></returns>
    public static bool SupportsSaveToCloud()
    {
        return _platform.SupportsSaveToCloud();
    }

    public static bool SaveToCloud( string fileName, object data )
    {
        return _platform.SaveToCloud( fileName, data );
    }

    public static bool SaveBytesToCloud( string fileName, byte[]bytes )
    {
        return _platform.SaveBytesToCloud( fileName, bytes);
    }

    public static int GetLocalFilesNotOnCloudCount()
    {
        return _platform.GetLocalFilesNotOnCloudCount();
    }

    public static void SaveLocalFilesNotOnCloud()
    {
        _platform.SaveLocalFilesNotOnCloud();
    }

    /// <summary>
    /// params gathers any extra details into one array, passed on as a single argument.
    /// </summary>
    public static IEnumerator PublishCloudFile( string fileName, params object[] details )
    {
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.PublishCloudFile( fileName, details ) );
    }

    public static bool DeleteCloudFile( string fileName)
    {
        return _platform.DeleteCloudFile( fileName);
    }

    public static string GetCloudDirectory()
    {
        return _platform.GetCloudDirectory();
    }

    public static IEnumerator SubmitUserVote( bool vote )
    {
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.SubmitUserVote( vote ) );
    }

    public static IEnumerator SubmitUserRating( WorldInfo info, float rating )
    {
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.SubmitUserRating( info, rating  ) );
    }

    public static string[] GetTags()
    {
        return _platform.GetTags();
    }

    public static List<WorldInfo> GetLocalUserUGCLevelInfo()
    {
        return _platform.GetLocalUserUGCLevelInfo();
    }
    /// <summary>
    /// Starts the coroutine and returns at once. Completion is known only through onComplete or
    /// onFail.
    /// </summary>
    public static void UnsubscribeFromLevel(WorldInfo worldInfo, Action<WorldInfo> onComplete, Action onFail)
    {
        ( _platform as MonoBehaviour ).StartCoroutine( _platform.UnsubscribeFromLevel( worldInfo, onComplete, onFail ) );
    }

    public static IEnumerator DownloadAndPlayUGCLevel(WorldInfo worldInfo, Action onSuccess, Action onFail)
    {
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.DownloadAndPlayUGCLevel( worldInfo, onSuccess, onFail));
    }



    public static bool VisitUGCItemHomepage( WorldInfo info )
    {
        return _platform.VisitUGCItemHomepage( info );
    }

    /// <summary>
    /// Call the OnWorldFetched Delegate for each new world info decription.  Return an empty World info for no more.
    /// </summary>
    /// <param name="OnWorldFetched"></param>
    public static void DownloadUGCWorldInfos( WorldBrowseMode mode, Action<WorldInfo> onWorldInfoFetched )
    {
        _platform.DownloadUGCWorldInfos( mode, onWorldInfoFetched );
    }

    public static IEnumerator DuplicateUGCLevel( WorldInfo world, Action onComplete, Action onFail, string targetFileName )
    {
        // The implementation takes targetFileName before the callbacks, unlike this method's own
        // parameter order.
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.DuplicateUGCLevel( world, targetFileName, onComplete, onFail) );
    }

    /// <summary>
    /// Call these modify the world info, the texture is used not managed.
    /// </summary>
    /// <param name="info"></param>

    public static void PrecacheWorldInfoDetails( WorldInfo info, Action<WorldInfo> onComplete = null )
    {
        ( _platform as MonoBehaviour ).StartCoroutine( _platform.PrecacheWorldInfoDetails( info, onComplete ) );
    }

    /// <summary>
    /// Counterpart of PrecacheWorldInfoDetails, but forwarded synchronously rather than as a
    /// coroutine.
    /// </summary>
    public static void UnloadWorldInfoDetails( WorldInfo info )
    {
        _platform.UnloadWorldInfoDetails( info );
    }

    public static Texture2D GetPreviewImageForWorld( WorldInfo info )
    {
        return _platform.GetPreviewImageForWorld( info );
    }


    public static ItemOwnershipState GetItemOwnershipStatus( string itemCommonID )
    {
        return _platform.GetItemOwnershipStatus( itemCommonID );
    }




    public static IEnumerator DownloadPortalLevel()
    {
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.DownloadPortalLevel() );
    }

    public static WorldInfo GetPortalLevelInfo()
    {
        return _platform.GetPortalLevelInfo();
    }




    /// <summary>
    /// Here we load the save data on integrated platforms.  Typically the onComplete is called syncronously.  For non-integrated , it's called next frame.
    /// </summary>
    /// <param name="onComplete"></param>
    /// <returns></returns>
    public static IEnumerator DoLoadLocal( Action<SaveGame.SaveKeyValue[]> onComplete )
    {
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.DoLoadLocal( onComplete ) );
    }



    /// <summary>
    /// Attempt to load local save data from the integrated pltform server. No error is returned if:
    /// not signed in, or no save data exists, because it's entirly normal for those scenario's
    /// </summary>
    
    public static IEnumerator DoLoadOnline( Action<SaveGame.SaveKeyValue[]> onComplete, Action<string> onFail )
    {
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.DoLoadOnline( onComplete, onFail ) );
    }

    public static IEnumerator DoSaveLocal( Dictionary<string, object> data, Action onComplete )
    {
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.DoSaveLocal( data, onComplete ) );
    }

    /// <summary>
    /// Attempt to save playerpref data to the platform server. Nothing occurs if the platform is not signed in.
    /// </summary>
    public static IEnumerator DoSaveOnline( Dictionary<string, object> data, bool forceLocalVersion, Action onComplete, Action<string> onFailed )
    {
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.DoSaveOnline( data, forceLocalVersion, onComplete, onFailed ) );
    }


    public static string GetStatusMessage()
    {
        return _platform.GetStatusMessage();
    }

    public static List<Hashtable> GetButtonDataForWorldInfo( WorldInfo worldInfo, WorldBrowseMode screenMode )
    {
        return _platform.GetButtonDataForWorldInfo( worldInfo, screenMode );
    }


    public static int GetActiveControllerIndex()
    {
        return _platform.GetActiveControllerIndex();
    }

    // Sometimes the platform will cache the username, but otherwise defer
    // to the individual platform API to return the current username.
    public static string GetUsername()
    {
        return _platform.GetUsername();
    }

    // Returns the Save data key used by the platform interface to store the
    // completed state of a level for the current user.
    public static string GetWorldPlayedSaveKey( WorldInfo info )
    {
        return _platform.GetWorldPlayedSaveKey( info );
    }

    public static string GetDLCHintFromFile( string fileName )
    {
        return _platform.GetDLCHintFromFile( fileName );
    }

    // DLC API -----------------------------------------



    public static IEnumerator QueryDLCInfo()
    {
        // Passes no data back; it only waits for the query coroutine to finish.
        yield return ( _platform as MonoBehaviour ).StartCoroutine( _platform.QueryDLCInfo() );
    }


}
