/*
 * Tracks which daily collectibles the player has found today in a static flag array. Each flag is
 * mirrored to PurchaseInventorySave along with the date seed of the last collection. Load must run
 * first: it discards saved flags when the stored seed differs from today's and otherwise restores
 * them. SetRewardCollected updates the flag, the save, analytics and a stat. Both paths end by
 * rescheduling the reminder notification, which is only requested while the day is partly done.
 */
using UnityEngine;

/*
 * DailyCollectibles encapsulate player-runtime logic for collecting Daily Collectibles.
 * This class encapsulates 2 families of 'features'.
 * 1) Time Based Reward Reset
 *    Daily collectible reward state should be reset each day. Canonical way of testing whether day has rolled is to 
 *    call GameState.Instance().GetDateSeed();
 * 
 * 2) Collecting Rewards
 *    Encapsulates state of the three possible rewards globally.
 *    Access point for SetRewardCollected
 */
public class DailyCollectibles
{
	/// <summary>
	/// Sizes m_CollectedRewards when the class is initialised and bounds the counting loop.
	/// </summary>
	public static int NUM_COLLECTIBLES = 3;
	public static int SINGLE_REWARD_AMOUNT = 10;
	public static int COMPLETION_REWARD_AMOUNT = 20;
	
	private static string SAVEKEY_PREFIX = "dailyReward_";
	private static string SAVEKEY_DATE = "dailyRewardDateIndex";
	/// <summary>
	/// One collected flag per daily collectible, by index.
	/// </summary>
	private static bool[] m_CollectedRewards = new bool[NUM_COLLECTIBLES];

    /// <summary>
    /// Every index yields the same amount, and the index is not checked.
    /// </summary>
    public static int GetRewardAmount(int index)
    {
        return DailyCollectibles.SINGLE_REWARD_AMOUNT;
    }

    public static int GetCompletionRewardAmount()
    {
        return DailyCollectibles.COMPLETION_REWARD_AMOUNT;
    }
    
    public static void Load()
    {
		// -1 is both the default when no date was saved and the value DailyReset writes.
		int dateIndex = PurchaseInventorySave.GetInt(SAVEKEY_DATE, -1);
		// A seed saved on an earlier day differs from today's, so the flags reset. Only a matching
		// seed restores them.
		if( dateIndex != GameState.Instance().GetDateSeed() || dateIndex == -1)
		{
            DailyReset();
		}
		else
		{
	        for (int i = 0; i < m_CollectedRewards.Length; i++)
	        {
				// Flags are stored as ints with 1 meaning collected; any other stored value reads
				// as not collected.
				bool wasCollected = PurchaseInventorySave.GetInt(SAVEKEY_PREFIX + i, 0) == 1;
	            m_CollectedRewards[i] = wasCollected;
	        }
		}
		
		ScheduleNotification();
    }
    
    /// <summary>
    /// Clears every flag in memory and in the save and writes -1 as the date. A later Load
    /// therefore resets again until SetRewardCollected stamps today's seed.
    /// </summary>
    public static void DailyReset()
    {
        for (int i = 0; i < m_CollectedRewards.Length; i++)
        {
			m_CollectedRewards[i] = false;
            PurchaseInventorySave.SetInt(SAVEKEY_PREFIX + i, 0, true);
			PurchaseInventorySave.SetInt(SAVEKEY_DATE, -1, true);
        }
    }

    /// <summary>
    /// Reads the in-memory flag, so Load should have run. Out-of-range indices throw
    /// IndexOutOfRangeException.
    /// </summary>
    public static bool GetRewardCollected(int rewardIndex)
    {
        return m_CollectedRewards[rewardIndex];
    }

    public static void SetRewardCollected( int rewardIndex )
    {
        m_CollectedRewards[rewardIndex] = true;
        		
		PurchaseInventorySave.SetInt(SAVEKEY_PREFIX + rewardIndex, 1, true);
		// Stamping today's seed is what lets a Load later the same day keep these flags.
		PurchaseInventorySave.SetInt(SAVEKEY_DATE, GameState.Instance().GetDateSeed(), true);
		
		// Counted after the flag is set, so the first find reports 1. Setting an already collected
		// index counts it once but sends the event and stat again.
		int collectedCount = GetCollectibleCountForToday();
		ScheduleNotification();

        CylelinAnalytics.SendEvent("daily_collectible_found", "collected_count", collectedCount);
        Platform.SetStat(PlayerStats.DAILY_CHALLENGE, collectedCount, true);
    }

    public static int GetCollectibleCountForToday()
    {
        int numCollected = 0;
        for (int i = 0; i < NUM_COLLECTIBLES; i++)
        {
            if (GetRewardCollected(i))
            {
                numCollected++;
            }
        }

        return numCollected;
    }

    /// <summary>
    /// Cancelling first means the none-collected and all-collected cases end with no reminder
    /// requested. Example: with 2 of 3 found, a reminder is requested with [COUNT] in the remote
    /// message replaced by "2".
    /// </summary>
    public static void ScheduleNotification()
    {
		NotificationManager.CancelNotification(NotificationManager.NotificationID.DAILY_CHALLENGE);
		
		int numCollectibles = GetCollectibleCountForToday();
		if (numCollectibles == 0 || numCollectibles >= NUM_COLLECTIBLES)
		{
			return;
		}

		int fireTime = RaceTheSunRemoteSettings.GetInt("DailyChallengeReminderTime");
		string title = RaceTheSunRemoteSettings.GetString("DailyChallengeReminderTitle");
		string message = RaceTheSunRemoteSettings.GetString("DailyChallengeReminderMessage");
		
		message = message.Replace("[COUNT]", numCollectibles.ToString());
		
		NotificationManager.RequestNotification(
			NotificationManager.NotificationID.DAILY_CHALLENGE,
			fireTime,
			title,
			message);
    }
}
