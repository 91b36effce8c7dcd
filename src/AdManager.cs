using System;
using UnityEngine;
using System.Collections;

/// <summary>
/// Static ad state; _instance is the first AdManager to run Start.
/// </summary>
public class AdManager : MonoBehaviour
{
	public delegate void AdCallback( bool success, string error );
	public static AdManager.AdCallback finishedCallback;

	public static string INTERSTIAL = "video";
	public static string REWARDED = "rewardedVideo";

	public static float AD_RESET_TIME = 2;

	public string mAndroidAdMobAppId;
	public string mIOSAdMobAppId;

	public string mAdMobAndroidRewaredAdId;
	public string mAdMobIOSRewardedAdId;


	private static AdManager _instance;
	private static bool mInitalized = false;
	private static string mCurrentAdId;

	private void Start()
	{
		if ( _instance == null )
		{
			_instance = this;
		}
	}

	public static void InitAds()
	{
		// With no network the flag stays false, so InitalizeThenPlayAd tries again each frame.
		if ( Application.internetReachability == NetworkReachability.NotReachable ) // no internet. bail silently.
		{
			return;
		}

		mInitalized = true;
	}

	public static void ToggleTestAds( bool testAds )
	{
	}

	/// <summary>
	/// Waits until ads are initialized, then closes the open dialog and shows the rewarded ad with
	/// the stored callback.
	/// </summary>
	IEnumerator InitalizeThenPlayAd()
	{
		InitAds();
		while ( !mInitalized )
		{
			yield return null;
			InitAds();
		}
		// clean out ngui retardedness
		NGUIManager.Instance().DialogClose();
		ShowRewaredAd( finishedCallback );
	}

	/// <summary>
	/// Stores the callback in the static field, replacing any earlier one.
	/// </summary>
	public static void ShowRewaredAd( AdCallback callback )
	{
		finishedCallback = callback;
		Debug.Log("SHOWING AD....." + ( finishedCallback != null ) );
	}

	//Player prefs helper
	public static int CanWatchAdForTris()
	{
		// The saved value is DateTime.Now ticks from WatchedAdForTris; 0 means it was never set.
		long lastTime = SaveGame.GetLong( "lastAdForTri", 0 );

		//user has never watched an ad
		if ( lastTime == 0 )
		{
			return -1;
		}

		// Whole hours, rounded up, until AD_RESET_TIME hours after the last watch; 0 or less once passed.
		DateTime lastAdTime = new DateTime( lastTime ).AddHours( AD_RESET_TIME );

		return (int)Math.Ceiling( ( lastAdTime - DateTime.Now ).TotalHours );
	}
	public static void WatchedAdForTris()
	{
		SaveGame.SetLong( "lastAdForTri", DateTime.Now.Ticks );
		// Persists the timestamp immediately so the cooldown survives a restart.
		SaveGame.Save( false, false, false );
	}



}
