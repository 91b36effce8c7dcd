/*
 * Declares what a platform back end supplies: sign-in, leaderboards, stats, cloud files, user-made
 * worlds, item ownership, news and presence support, and local and online saves. Members that
 * return IEnumerator are coroutines, and most of them deliver their results through Action or
 * delegate callbacks rather than a return value. Callers must wait for the coroutine before
 * relying on those results.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The back end behind the static Platform class. An implementation must also be a MonoBehaviour:
/// Platform runs its coroutines on it.
/// </summary>
public interface IPlatform
{
	void Init();
	bool IsInitialized();
	/// <summary>
	/// Nullable, so callers have to handle a null result as well as true and false.
	/// </summary>
	bool? IsSignedIn();
	bool IsSignedInAndConnected();
	IEnumerator SignIn();
	void SignOut();
	void Shutdown();

	bool SupportsWorkshop();
	bool TestedLocalImport();
	bool SupportsLatestNews();
	bool SupportsRichPresence();
	IEnumerator SetPresence(string presence);

	int GetDailyLeaderboardHistoryCount();
	void SetLeaderboardDailyIndex(int index);
	/// <summary>
	/// The rank arrives only through OnComplete, as an int and a long, once the coroutine has run.
	/// </summary>
	IEnumerator GetRank(WorldInfo info, LeaderboardType type, Action<int, long> OnComplete);
	/// <summary>
	/// Not a coroutine: the scores in the startIndex to endIndex range come back later through
	/// OnComplete as a list of hashtables, or an error string through OnFail.
	/// </summary>
	void DownloadScores(WorldInfo info, LeaderboardType type, int startIndex, int endIndex, LeaderboardFilter filter, Action<List<Hashtable>> OnComplete, Action<string> OnFail);
	void CancelScoreAndAvatarDownload();
	/// <summary>
	/// Up to three outcomes are reported separately: completion, the calculated rank, or a failure
	/// message.
	/// </summary>
	IEnumerator SubmitScore(WorldInfo forWorld, long score, Action OnCompleteSubmit, Action<int> OnCalculatedRank, Action<string> OnFail);
	bool HasFriendsList();

	IEnumerator GetServerInfo(OnServerInfoFetched infoFetched, OnServerInfoFailedDelegate failed);
	/// <summary>
	/// The result comes back through the out parameter, beside a bool.
	/// </summary>
	bool GetStat(string statName, out int stat);
	bool SetStat(string statName, int stat, bool unlockAchievements);
	void StatsPostLoad(PlayerCurrentStats stats);
	bool StoreStats();
	void OnProfileClicked(GameObject gobj);

	bool CloudFileExists(string fileName);
	bool DownloadFromCloud(string fileName, out object data);
	bool SupportsSaveToCloud();
	bool SaveToCloud(string fileName, object data);
	bool SaveBytesToCloud(string fileName, byte[] bytes);
	int GetLocalFilesNotOnCloudCount();
	void SaveLocalFilesNotOnCloud();
	/// <summary>
	/// The details are passed as untyped params, so each implementation decides which values it
	/// reads.
	/// </summary>
	IEnumerator PublishCloudFile(string fileName, params object[] details);
	bool DeleteCloudFile(string fileName);
	string GetCloudDirectory();

	IEnumerator SubmitUserVote(bool vote);
	IEnumerator SubmitUserRating(WorldInfo info, float rating);
	string[] GetTags();
	List<WorldInfo> GetLocalUserUGCLevelInfo();
	IEnumerator UnsubscribeFromLevel(WorldInfo info, Action<WorldInfo> onComplete, Action onFail);
	IEnumerator DownloadAndPlayUGCLevel(WorldInfo info, Action onSuccess, Action onFail);
	bool VisitUGCItemHomepage(WorldInfo info);
	void DownloadUGCWorldInfos(WorldBrowseMode mode, Action<WorldInfo> onWorldInfoFetched);
	IEnumerator DuplicateUGCLevel(WorldInfo world, string targetFileName, Action OnComplete, Action OnFail);
	IEnumerator PrecacheWorldInfoDetails(WorldInfo info, Action<WorldInfo> onComplete);
	void UnloadWorldInfoDetails(WorldInfo info);
	Texture2D GetPreviewImageForWorld(WorldInfo info);

	ItemOwnershipState GetItemOwnershipStatus(string itemCommonID);
	IEnumerator DownloadPortalLevel();
	WorldInfo GetPortalLevelInfo();

	/// <summary>
	/// Local and online loads both hand an array of SaveGame.SaveKeyValue to onComplete; only the
	/// online load also has a failure callback.
	/// </summary>
	IEnumerator DoLoadLocal(Action<SaveGame.SaveKeyValue[]> onComplete);
	IEnumerator DoLoadOnline(Action<SaveGame.SaveKeyValue[]> onComplete, Action<string> onFailed);
	IEnumerator DoSaveLocal(Dictionary<string, object> data, Action onComplete);
	/// <summary>
	/// Saves take the keyed values as a dictionary; only the online save has forceLocalVersion and
	/// a failure callback.
	/// </summary>
	IEnumerator DoSaveOnline(Dictionary<string, object> data, bool forceLocalVersion, Action onComplete, Action<string> onFailed);

	string GetStatusMessage();
	List<Hashtable> GetButtonDataForWorldInfo(WorldInfo worldInfo, WorldBrowseMode screenMode);
	int GetActiveControllerIndex();
	string GetUsername();
	string GetWorldPlayedSaveKey(WorldInfo info);
	string GetDLCHintFromFile(string fileName);
	IEnumerator QueryDLCInfo();
}
