/*
 * Sends Unity Analytics custom events for game milestones, tracks cumulative play time, and
 * gathers per-round totals into one end-of-round event. Play time lives in a static float that
 * UpdatePlaytime grows while playing is set. It is mirrored to SaveGame as whole seconds so
 * StartSession and StartPlaying can reload it, and most payloads report it as playtime_minutes.
 * Round stats follow a fixed order: StartRound seeds the totals, AddToCumulativeStat and
 * SetRoundTotal change them during play, EndRound records the duration, and SendAndClearRoundTotal
 * posts and flushes them. All state is static, so every caller shares one set of totals and one
 * clock.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class CylelinAnalytics : MonoBehaviour 
{

    public enum UnlockType
    {
        LEVEL,
    };

    /// <summary>
    /// ROUND_END names the event posted by SendAndClearRoundTotal; the rest serve as stat keys,
    /// though only the five seeded by InitCumulativeStats can ever hold values.
    /// </summary>
    public const string ROUND_END = "RoundEnd";
    public const string ROUND_TIME = "RoundTIME";
    public const string TRI_COUNT = "RoundTriCount";
    public const string LIFETIME_TRIS = "LifetimeTriCount";
    public const string LIFE_TIME_ROUND_EARNED_TRIS = "LifetimeTriCount_Collected";
    public const string REGIONS = "RegionsCleared";
    public const string SCORE = "Score";

 
    /// <summary>
    /// Current round's stats. Until StartRound or InitCumulativeStats runs it is empty, so every
    /// update before then is logged and dropped.
    /// </summary>
    private static Dictionary<string, double> roundTotals = new Dictionary<string, double>();

    public static bool mFirebaseInitalized = false;
    /// <summary>
    /// Set from Time.realtimeSinceStartup by StartRound and 0 until then, so an EndRound with no
    /// StartRound measures from application start.
    /// </summary>
    static float roundStartTime = 0.0f;

    public const float SAVE_RATE = 5.0f;

    static GameSpecificStats gameStats = null;

    /// <summary>
    /// Running total of seconds played, carried across launches through the SaveGame key
    /// playtimeSeconds.
    /// </summary>
    static float playtimeSeconds = 0;
    static float startPlayTime = 0;
    /// <summary>
    /// UpdatePlaytime adds frame time only while this is true; StartPlaying sets it and StopPlaying
    /// clears it.
    /// </summary>
    static bool playing = false;

    public static void SetScreen(string screenName, string className)
    {
    }


    /// <summary>
    /// Has to be called every frame for the count to advance. It adds the scaled Time.deltaTime, so
    /// frames with timeScale at 0 add nothing.
    /// </summary>
    public static void UpdatePlaytime()
    {
        if (playing)
        {
            playtimeSeconds += Time.deltaTime;

            // Saves every 60th frame rather than every frame. At 60 fps that is about once a
            // second, so an abrupt exit loses at most about that much.
            if (Time.frameCount % 60 == 0)
            {
                SavePlaytime();
            }
        }
    }

    static string m_QueuedScreenName;
    static string m_QueuedScreenClass;

    public static void LogFirstStartGame()
    {
        //Random Bucket A or B
        float t = Random.Range(0f, 1f);
        // Random.Range with floats includes both ends. Any t above 0.5 gives B2, and t up to and
        // including 0.5 keeps A2, so the split is close to even.
        string segment = "A2";

        if (t > 0.5f)
        {
            segment = "B2";
        }

        // Records the app version the player first started on, under the SaveGame key
        // StartVersion.
        SaveGame.SetString("StartVersion", Application.version);

        // Track game start game count.
        {
            Dictionary<string, object> finishMessage = new Dictionary<string, object>();
            finishMessage.Add("Version", Application.version);
            finishMessage.Add("Segment", segment);
            Analytics.CustomEvent("Start_Game", finishMessage);
        }
    }

    /// <summary>
    /// Start a new play session
    /// </summary>
    public static void StartSession(int currentTris)
    {
        Dictionary<string, object> finishMessage = new Dictionary<string, object>();
        finishMessage.Add("current_tris", currentTris);
        finishMessage.Add("Version", Application.version);
        Analytics.CustomEvent("Start_Session", finishMessage);

        // Replaces the in-memory total with the saved whole seconds, dropping unsaved time. With
        // 125.8 s counted and 120 saved, playtime resumes at 120.
        playtimeSeconds = SaveGame.GetInt("playtimeSeconds", 0);
    }


    /// <summary>
    /// Saves the running total before reloading it, so only its fraction of a second is lost.
    /// </summary>
    public static void StartPlaying() { SavePlaytime(); playtimeSeconds = SaveGame.GetInt("playtimeSeconds", 0); playing = true; }
    public static void StopPlaying() { playing = false; }

    /// <summary>
    /// Clears the saved total as well, so StartSession and StartPlaying reload zero.
    /// </summary>
    public static void ResetPlaytime()
    {
        SaveGame.SetInt("playtimeSeconds", 0);
        playtimeSeconds = 0;
        startPlayTime = Time.time;
    }

    public static void SavePlaytime()
    {
        // The cast truncates toward zero: 90.9 seconds is stored as 90, and the fraction is gone
        // on the next reload.
        SaveGame.SetInt("playtimeSeconds", (int)playtimeSeconds);
    }
   
    public static void Disable()
    {
        // Turns off both event sending and device stats collection; Enable turns both back on.
        Analytics.enabled = false;
        Analytics.deviceStatsEnabled = false;
    }

    public static void Enable()
    {
        Analytics.enabled = true;
        Analytics.deviceStatsEnabled = true;
        // In the Editor, events are tagged with the fixed user id Editor.
        if (Application.isEditor)
        {
            Analytics.SetUserId("Editor");
        }
    }

    //
    // Free Play Game custom stats go here...
    //

    public static void SetGameSpecificStats(GameSpecificStats statInstance)
    {
        // Only stored here; the reference replaces any earlier one and may be null.
        gameStats = statInstance;
    }

    /// <summary>
    /// Called when the player clears a region.
    /// </summary>
    public static void ClearedRegion(int region)
    {
        Dictionary<string, object> finishMessage = new Dictionary<string, object>();
        finishMessage.Add("region", region);
        // Every playtime_minutes field divides seconds by 60 as a float, so 150 seconds reports
        // 2.5.
        finishMessage.Add("playtime_minutes", playtimeSeconds / 60f);

        Analytics.CustomEvent("cleard_region", finishMessage);
    }


    /// <summary>
    /// Called when the player enters the item store.
    /// </summary>
    public static void EnterItemStore(int itemCount, int triCount)
    {

        Dictionary<string, object> finishMessage = new Dictionary<string, object>();
        finishMessage.Add("items_owned", itemCount);
        finishMessage.Add("current_tris", triCount);
        finishMessage.Add("playtime_minutes", playtimeSeconds / 60f);

        Analytics.CustomEvent("enter_item_store", finishMessage);
    }


    /// <summary>
    /// Called when the player start an app purchase.
    /// </summary>
    public static void StartAppPurchase(string id)
    {
        Dictionary<string, object> finishMessage = new Dictionary<string, object>();
        finishMessage.Add("playtime_minutes", playtimeSeconds / 60f);
        finishMessage.Add("purchase_id", id);
        Analytics.CustomEvent("start_app_purchase", finishMessage);
    }

    /// <summary>
    /// Called when tris are added to the player.
    /// </summary>
    public static void AddedTris(int amount, int total, string source, int multiplier, int lifetimeTotal)
    {

        Dictionary<string, object> finishMessage = new Dictionary<string, object>();
        finishMessage.Add("playtime_minutes", playtimeSeconds / 60f);
        finishMessage.Add("amount", amount);
        finishMessage.Add("totalOwned", total);
        finishMessage.Add("triMultiplier", multiplier);
        finishMessage.Add("source", source);
        finishMessage.Add("lifeTimeTotal", lifetimeTotal);

        Analytics.CustomEvent("Tris_gained", finishMessage);
    }



    /// <summary>
    /// Called when the player purchases Tris using real money.
    /// </summary>
    public static void AppPurchase(string id)
    {

        Dictionary<string, object> finishMessage = new Dictionary<string, object>();
        
        finishMessage.Add("playtime_minutes", playtimeSeconds / 60f);
        finishMessage.Add("purchase_id", id);

        Analytics.CustomEvent("IAP_purchase", finishMessage);
    }


    /// <summary>
    /// Called when the player purchases an item in the item store.
    /// </summary>
    public static void ItemPurchase(string name, int cost, int itemCount)
    {

        Dictionary<string, object> finishMessage = new Dictionary<string, object>();

        finishMessage.Add("playtime_minutes", playtimeSeconds / 60f);
        finishMessage.Add("item_name", name);
        finishMessage.Add("cost", cost);
        finishMessage.Add("items_owned", itemCount);

        Analytics.CustomEvent("app_purchase", finishMessage);
    }

    /// <summary>
    /// Called when the player watches an ad
    /// </summary>
    public static void WatchedAd(string location, string type)
    {
        Dictionary<string, object> finishMessage = new Dictionary<string, object>();

        finishMessage.Add("playtime_minutes", playtimeSeconds / 60f);
        finishMessage.Add("location", location);
        finishMessage.Add("type", type);
        Analytics.CustomEvent("Watch_Ad", finishMessage);
    }


    /// <summary>
    /// Called when the player levels up
    /// </summary>
    public static void SendLevelUp(int level)
    {
        Dictionary<string, object> finishMessage = new Dictionary<string, object>();

        finishMessage.Add("level", level);
        finishMessage.Add("playtime_minutes", playtimeSeconds / 60f);

        Analytics.CustomEvent("Level_Up", finishMessage);
    }

    /// <summary>
    /// Called when the player makes a purchase
    /// </summary>
    public static void SendLifetimeSpend(int amount)
    {
        Dictionary<string, object> finishMessage = new Dictionary<string, object>();

        finishMessage.Add("total", amount);
        finishMessage.Add("playtime_minutes", playtimeSeconds / 60f);

        Analytics.CustomEvent("lifetime_tris_spent", finishMessage);
    }


    /// <summary>
    /// When user clicks on notification
    /// </summary>
    public static void SendNotificationClick(string id)
    {
        Dictionary<string, object> finishMessage = new Dictionary<string, object>();

        finishMessage.Add("id", id);
        Analytics.CustomEvent("notification_clickedV2", finishMessage);
    }

    /// <summary>
    /// Sends a named event whose only field is playtime_minutes.
    /// </summary>
    public static void SendEvent(string eventName)
    {
        Dictionary<string, object> finishMessage = new Dictionary<string, object>();
        finishMessage.Add("playtime_minutes", playtimeSeconds / 60f);
        Analytics.CustomEvent(eventName, finishMessage);
    }

    public static void SendEvent(string eventName, string valueName, int value)
    {
        Dictionary<string, object> finishMessage = new Dictionary<string, object>();
        // This key is added before playtime_minutes. A valueName of playtime_minutes makes the
        // second Add throw ArgumentException, and no event is sent.
        finishMessage.Add(valueName, value);
        finishMessage.Add("playtime_minutes", playtimeSeconds / 60f);
        Analytics.CustomEvent(eventName, finishMessage);
    }


    //
    // Cummulative Round Tracking system
    //

    public static void SetRoundTotal(string key, double value)
    {
        Debug.Log("Set Round Total " + key + "_total");
        // Only overwrites keys seeded by InitCumulativeStats. Any other key, or any key before the
        // first StartRound, is logged and ignored.
        if (!roundTotals.ContainsKey(key))
        {
            Debug.Log("Stat " + key + " Not found! Not logged!");
            return;
        }

        roundTotals[key] = value;
    }


    public static void InitCumulativeStats()
    {
        // Clear then Add, so calling it again resets all five stats to 0 instead of throwing on
        // duplicate keys.
        roundTotals.Clear();
        roundTotals.Add(TRI_COUNT, 0.0);
        roundTotals.Add(LIFE_TIME_ROUND_EARNED_TRIS, 0.0);
        roundTotals.Add(SCORE, 0.0);
        roundTotals.Add(REGIONS, 0.0);
        roundTotals.Add(ROUND_TIME, 0.0);
    }


    /// <summary>
    /// Adds a value to one of the current round's stats.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public static void AddToCumulativeStat(string key, float value)
    {
        double amt = 0;
        // TryGetValue both checks the key and reads the old value, so unknown keys are never
        // inserted.
        if (roundTotals.TryGetValue(key, out amt))
        {
            // Sums as float and stores the result back as double: a TRI_COUNT of 10 plus 5 becomes
            // 15.
            roundTotals[key] = ((float)amt + value);
        }
        else
        {
            Debug.Log("Stat " + key + " Not found! Not logged!");
        }
    }


    /// <summary>
    /// The totals remain in roundTotals after sending; the next StartRound resets them through
    /// InitCumulativeStats.
    /// </summary>
    public static void SendAndClearRoundTotal()
    {
        Debug.Log("Sending end of round stats");
        Dictionary<string, object> finishMessage = new Dictionary<string, object>();
        int count = 0;
        // Copies every round stat into the payload under its own key, so the event carries exactly
        // the keys InitCumulativeStats seeded.
        foreach (string key in roundTotals.Keys)
        {
            finishMessage.Add(key, roundTotals[key]);
            count++;
        }

        // The result is only logged, and the send is not repeated here.
        AnalyticsResult res =Analytics.CustomEvent(ROUND_END, finishMessage);
        Debug.Log("Custom Event: " + res.ToString());

        // Asks Unity Analytics to send queued events now instead of waiting for its own interval.
        Analytics.FlushEvents();
    }

    public static void StartRound()
    {
        // realtimeSinceStartup ignores timeScale, so pauses that set timeScale to 0 still count
        // toward round time.
        roundStartTime = Time.realtimeSinceStartup;
        InitCumulativeStats();
    }

    public static void EndRound()
    {
        float endTime = Time.realtimeSinceStartup;
        // A round started at 100.0 and ended at 162.5 gives 62.5 seconds, stored as ROUND_TIME.
        // EndRound must run before SendAndClearRoundTotal, or the event carries a ROUND_TIME of 0.
        float duration = endTime - roundStartTime;
        SetRoundTotal(ROUND_TIME, duration);
    }

}
