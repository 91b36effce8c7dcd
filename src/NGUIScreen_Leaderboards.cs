/*
 * Shows a paged leaderboard for one world, letting the player switch between daily and all-time
 * boards, worldwide or friends filters, and earlier days. TryInitWithWorld is the entry point: it
 * signs in if needed, fetches server info, builds the list of modes, and waits on
 * RefreshLeaderboardSequence behind a loading dialog that can be cancelled. Every later change of
 * day, page, mode or server date goes through RefreshLeaderboard, which restarts that coroutine by
 * name. The shared state is the mode index, the page's first rank (rankIndex) and the day offset,
 * and refreshingLeaderboard is true while a download is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NGUIScreen_Leaderboards : NGUIScreen_Base 
{
    /// <summary>
    /// Guards OnEnable so the day-button click handlers are added only once, because the +=
    /// subscriptions would otherwise stack on each enable.
    /// </summary>
    private bool initialized = false;

    /// <summary>
    /// Number of rows requested per page, and the page step used by the NEXT and BACK rows.
    /// </summary>
    public static int HIGHSCORE_LIMIT = 50;

    public GameObject screenRoot;
    public GameObject scoresPage;

    public UILabel timeLeftLabel;

    public GameObject nextDayButton;
    public GameObject prevDayButton;
    public UILabel dayLabel;
    public GameObject daySelectorRoot;

    public GameObject dailyTab;
    public GameObject allTimeTab;
    public GameObject friendsFilter;

    public NGUI_ListPopulator list_Board;

    public UILabel leaderboardStatusLabel;

    public UILabel modeLabel;
    public UILabel leaderboardTitleLabel;

    public GameObject nextModeBtn;
    public GameObject prevModeBtn;

    /// <summary>
    /// Looked up by GetCachedLeaderboardRank. A name with no entry reads as rank 0.
    /// </summary>
    Dictionary<string, int> leaderboardRankMap = new Dictionary<string, int>();

    /// <summary>
    /// One-based rank of the first row on the current page: 1, 51, 101 and so on with the default
    /// limit.
    /// </summary>
    private int rankIndex = 1;

    private WorldInfo currentWorld;

    /// <summary>
    /// Slot passed to Platform.SetLeaderboardDailyIndex. It is the server's current index shifted
    /// by dailyBoardDaysOffset and wrapped into the history count.
    /// </summary>
    private int dailyBoardGlobalIndex = 0;
    /// <summary>
    /// Days back from today, from 0 down to -(history count - 1). UpdateNavButtonStates hides the
    /// day buttons at those ends.
    /// </summary>
    public int dailyBoardDaysOffset = 0;

    /// <summary>
    /// One selectable mode: a filter and a board type, plus the title shown while that mode is
    /// active. BrowseLeft and BrowseRight step through a list of these.
    /// </summary>
    public class LeaderboardMasterFilter
    {
        public LeaderboardFilter filter;
        public LeaderboardType type;
        public string title = "";
    }

    List<LeaderboardMasterFilter> allMasterFilterTypes = new List<LeaderboardMasterFilter>();

    private int currentMasterFilterIndex = 0;

    /// <summary>
    /// Set at the start of RefreshLeaderboardSequence and cleared by its download callbacks.
    /// TryInitWithWorld polls it, and OnServerDateUpdated skips its refresh while it is set.
    /// </summary>
    private bool refreshingLeaderboard = false;

    /// <summary>
    /// Passed to RefreshLeaderboardSequence. Both callbacks may be null. jumpToPlayer makes the
    /// sequence look up the player's rank and open the page holding it.
    /// </summary>
    public class RefreshParms
    {
        public OnGotScores success;
        public OnScoresFailed failed;
        public bool jumpToPlayer;
    }

    public delegate void OnGotScores();
    public delegate void OnScoresFailed(string reason);

    /// <summary>
    /// Does not call base.OnEnable. EnableScreen calls it instead, so the base setup runs only once
    /// the board has loaded.
    /// </summary>
    public override void OnEnable()
    {
        if (!initialized)
        {
            initialized = true;
            
            UIEventListener.Get(nextDayButton).onClick += OnNextDay;
            UIEventListener.Get(prevDayButton).onClick += OnPrevDay;
        }
    }

    public override void EnableScreen()
    {
        base.OnEnable();

        base.EnableScreen();
    }

    int GetCachedLeaderboardRank(string leaderboardName)
    {
        int rank = 0;
        if (leaderboardRankMap.ContainsKey(leaderboardName))
            rank = leaderboardRankMap[leaderboardName];
        return rank;
    }

    /// <summary>
    /// Coroutine that loads the first board before the screen is shown. The object is made active
    /// so coroutines can run, while screenRoot stays hidden until a download succeeds. Cancel, a
    /// failed sign-in or missing server info, or a failed download each leave the object inactive.
    /// </summary>
    public IEnumerator TryInitWithWorld(WorldInfo world)
    {
        gameObject.SetActive(true);
        screenRoot.SetActive(false);

        bool cancel = false;
        NGUIManager.Instance().Dialog("LOADING", "Please Wait...", DialogType.CANCEL, null,
            () =>
            {
                // Only sets a local flag. The wait loop below checks it each frame and then stops
                // the refresh.
                cancel = true;
            }, null, 0);

        // Each open starts on the first mode, Daily (Worldwide).
        currentMasterFilterIndex = 0;

        if (Platform.IsInitialized())
        {
            if (!Platform.IsSignedInAndConnected())
            {
                Debug.Log("Leaderboard Screen: IsSignedInAndConnected() returned false, initiating sign-in sequence...");
                yield return StartCoroutine(Platform.SignIn());
            }
            else
            {
                Debug.Log("Leaderboard Screen: IsSignedInAndConnected() returned true");
            }
        }

        // Server info supplies leaderboardIndex and currentLeaderboardDate, which the daily day
        // navigation depends on.
        if (Game().serverInfo == null)
        {
            yield return StartCoroutine(Platform.GetServerInfo(Game().OnServerInfoReceived, Game().OnServerInfoFailed));
        }

        if (Game().serverInfo != null && Platform.IsSignedInAndConnected())
        {
            currentWorld = world;
            modeLabel.text = world.name;

            dailyBoardDaysOffset = 0;
            ResetLeaderboardParameters();

            bool friendsAvailable = Platform.HasFriendsList();

            // Rebuilt on each open. The list holds one entry without a friends list, and three
            // entries with one.
            allMasterFilterTypes.Clear();

            allMasterFilterTypes.Add(new LeaderboardMasterFilter() { filter = LeaderboardFilter.World, type = LeaderboardType.Daily, title = "Daily (Worldwide)" });
            if (friendsAvailable)
            {
                allMasterFilterTypes.Add(new LeaderboardMasterFilter() { filter = LeaderboardFilter.Friends, type = LeaderboardType.Daily, title = "Daily (Friends)" });
            }
            if (friendsAvailable)
            {
                allMasterFilterTypes.Add(new LeaderboardMasterFilter() { filter = LeaderboardFilter.Friends, type = LeaderboardType.AllTime, title = "All Time (Friends)" });
            }

            bool succeeded = false;
            string failReason = "";

            // The callbacks only record the outcome into locals. The loop below reads them once
            // refreshingLeaderboard goes false.
            RefreshParms refreshParms = new RefreshParms()
            {
                success = delegate()
                    {
                        succeeded = true;
                        Debug.Log("Great success!");
                    },
                failed = delegate(string reason)
                    {
                        failReason = reason;
                    },
                jumpToPlayer = true
            };

            // Started by name so StopCoroutine with the same string can stop it, both here on
            // cancel and in RefreshLeaderboard.
            StartCoroutine("RefreshLeaderboardSequence", refreshParms);

            while (refreshingLeaderboard)
            {
                if (cancel)
                {
                    StopCoroutine("RefreshLeaderboardSequence");
                    // Cleared by hand because the stopped coroutine's download callback might
                    // never run to clear it.
                    refreshingLeaderboard = false;
                    gameObject.SetActive(false);
                    yield break;
                }
                yield return null;
            }

            if (succeeded)
            {
                Debug.Log("Refresh leaderboard succeeded.");
                NGUIManager.Instance().DialogClose();

                screenRoot.SetActive(true);
                EnableScreen();

                UpdateNavButtonStates();
            }
            else
            {
                gameObject.SetActive(false);

                NGUIManager.Instance().DialogClose();
                NGUIManager.Instance().Dialog("Error",
                    "Sorry, there was an error accessing the leaderboard:\n\n" + failReason,
                    DialogType.OK,
                    null, null, null, 0);
            }
        }
        else
        {
            NGUIManager.Instance().Dialog("ERROR", "Couldn't connect to server.", DialogType.OK, null, null, null, 0);
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns to the first page, ranks 1 to HIGHSCORE_LIMIT.
    /// </summary>
    private void ResetRankIndex()
    {
        rankIndex = 1;
    }

    /// <summary>
    /// Moves one day toward today and reloads from the first page. The button is only shown while
    /// the offset is below 0.
    /// </summary>
    public void OnNextDay(GameObject obj)
    {
        ResetRankIndex();
        MoveDailyIndex(1);
        RefreshLeaderboard();

        UpdateNavButtonStates();
    }

    public void OnPrevDay(GameObject obj)
    {
        ResetRankIndex();
        MoveDailyIndex(-1);
        RefreshLeaderboard();

        UpdateNavButtonStates();
    }

    /// <summary>
    /// Shows the day selector only for daily modes when more than one day of history exists.
    /// Example with 7 days of history: NEXT shows while the offset is below 0, and PREV shows while
    /// it is above -6.
    /// </summary>
    public void UpdateNavButtonStates()
    {
        int dailyLeaderboardHistoryCount = Platform.GetDailyLeaderboardHistoryCount();

        if (CurrentLeaderboardType() == LeaderboardType.Daily && dailyLeaderboardHistoryCount > 1)
        {
            // Daily leaderboard

            daySelectorRoot.SetActive(true);

            nextDayButton.SetActive(dailyBoardDaysOffset < 0);
            prevDayButton.SetActive(dailyBoardDaysOffset > -(dailyLeaderboardHistoryCount - 1));

            if (dailyBoardDaysOffset == 0)
            {
                dayLabel.text = "TODAY";
            }
            else
            {
                DateTime realDate;

                // Fallback when no server info has arrived: the current UTC time plus the day
                // offset, shifted back five hours.
                if (Game().serverInfo == null)
                {
                    // If we don't have any server info, just make one up
                    DateTime now = DateTime.UtcNow;
                    now = now.AddDays(dailyBoardDaysOffset);
                    realDate = now.AddHours(-5);
                }
                else
                {
                    realDate = Game().serverInfo.currentLeaderboardDate.AddDays(dailyBoardDaysOffset);
                }

                // Shown as month/day, for example 3/7, with no year and no leading zeros.
                dayLabel.text = realDate.Month + "/" + realDate.Day;
            }
        }
        else
        {
            // Alltime or Friends leaderboard

            daySelectorRoot.SetActive(false);
        }
    }

    /**
         * resets the daily leaderboard index to the server's
         */
    public void ResetLeaderboardParameters()
    {
        // Without server info this only logs, so the offset and daily index keep their earlier
        // values.
        if (Game() != null && Game().serverInfo != null)
        {
            dailyBoardDaysOffset = 0;

            dailyBoardGlobalIndex = Game().serverInfo.leaderboardIndex;

            Platform.SetLeaderboardDailyIndex(dailyBoardGlobalIndex);

            ResetRankIndex();
        }
        else
        {
            Debug.LogWarning("Couldn't find server info needed for leaderboards!");
        }
    }

    private void ResetListPos(GameObject list)
    {
        // Assumes the list's parent carries a UIScrollView, and scrolls it back to the start after
        // new rows are set.
        list.transform.parent.gameObject.GetComponent<UIScrollView>().ResetPosition();
    }

    private void ClearLeaderboard()
    {
        // Empties the list while a download is pending, so rows from the previous page do not stay
        // on screen.
        List<Hashtable> hashList = new List<Hashtable>();
        list_Board.SetListData(hashList);

        // IsSignedIn returns a nullable bool. Both null (unknown) and false show "Not signed
        // in..".
        if (Platform.IsSignedIn().HasValue)
        {
            if (Platform.IsSignedIn().Value)
            {
                SetStatusMessage("Retrieving Scores...");
            }
            else
            {
                SetStatusMessage("Not signed in..");
            }
        }
        else
        {
            SetStatusMessage("Not signed in..");
        }
    }

    /// <summary>
    /// Adds navigation rows around the score rows before passing them to the list. The NEXT check
    /// counts only score rows, so a full page of 50 gets a NEXT row at the end, and a page past the
    /// first also gets a BACK row at the front (52 rows at rankIndex 51).
    /// </summary>
    private void UpdateLeaderboard(List<Hashtable> data)
    {
        if (data.Count == 0)
        {
            SetStatusMessage("No Scores Found");
        }
        else
        {
            SetStatusMessage("");
        }

        if (data.Count >= HIGHSCORE_LIMIT)
        {
            AddNextButton(data, OnNextHighscores);
        }

        if (rankIndex > 1)
        {
            AddBackButton(data, OnPrevHighscores);
        }

        list_Board.SetListData(data);

        ResetListPos(list_Board.gameObject);

        // Selects the first row, which is the BACK row when one was added, so controller
        // navigation starts inside the list.
        if (data.Count > 0)
        {
            NGUIManager.SetSelectedObject(list_Board.gameObject.transform.GetChild(0).gameObject);
        }
    }

    /// <summary>
    /// Builds a row with the same keys as a score row, blank username and rank, so the list shows
    /// it as a clickable "(BACK)" entry.
    /// </summary>
    private void AddBackButton(List<Hashtable> data, UIEventListener.VoidDelegate callback)
    {
        Hashtable table = new Hashtable();
        table.Add("username", "");
        table.Add("score", "(BACK)");
        table.Add("ranklabel", "");
        table.Add("OnClick", callback);

        data.Insert(0, table);
    }

    private void AddNextButton(List<Hashtable> data, UIEventListener.VoidDelegate callback)
    {
        Hashtable table = new Hashtable();
        table.Add("username", "");
        table.Add("score", "(NEXT)");
        table.Add("ranklabel", "");
        table.Add("OnClick", callback);

        data.Add(table);
    }

    /// <summary>
    /// No upper bound. This is only reachable through the NEXT row, which appears only after a full
    /// page.
    /// </summary>
    private void OnNextHighscores(GameObject obj)
    {
        rankIndex += HIGHSCORE_LIMIT;
        RefreshLeaderboard();
    }

    private void OnPrevHighscores(GameObject obj)
    {
        // Keeps the page start at 1 or above, for example 51 goes to 1 and 1 stays 1.
        rankIndex = Mathf.Clamp(rankIndex - HIGHSCORE_LIMIT, 1, int.MaxValue);
        RefreshLeaderboard();
    }

    /// <summary>
    /// Example with leaderboardIndex 2, 7 days of history and a new offset of -3: 2 - 3 = -1, then
    /// adding 7 gives 6, and 6 % 7 = 6 is sent to the platform. The index is always rebuilt from
    /// the server's index, not from its previous value.
    /// </summary>
    private void MoveDailyIndex(int offset)
    {
        dailyBoardDaysOffset += offset;

        int histCount = Platform.GetDailyLeaderboardHistoryCount();
        // Reads Game().serverInfo with no null check, so this relies on server info having loaded,
        // as TryInitWithWorld requires before showing the screen.
        dailyBoardGlobalIndex = Game().serverInfo.leaderboardIndex + dailyBoardDaysOffset;

        if (dailyBoardGlobalIndex < 0)
        {
            dailyBoardGlobalIndex += histCount;
        }

        dailyBoardGlobalIndex = dailyBoardGlobalIndex % histCount;

        Platform.SetLeaderboardDailyIndex(dailyBoardGlobalIndex);
    }

    /// <summary>
    /// Restarts the sequence with empty parms: no callbacks and jumpToPlayer false, so the current
    /// rankIndex is kept.
    /// </summary>
    private void RefreshLeaderboard()
    {
        StopCoroutine("RefreshLeaderboardSequence");
        RefreshParms refreshParms = new RefreshParms();
        StartCoroutine("RefreshLeaderboardSequence", refreshParms);
    }

    /// <summary>
    /// Indexes directly. The callers run CurrentLeaderboardType first, which brings the index into
    /// range.
    /// </summary>
    private LeaderboardFilter CurrentFilterType()
    {
        return allMasterFilterTypes[currentMasterFilterIndex].filter;
    }

    /// <summary>
    /// Brings an out-of-range index back to 0 and writes it back into currentMasterFilterIndex. An
    /// empty list logs an error and falls back to Daily.
    /// </summary>
    private LeaderboardType CurrentLeaderboardType()
    {
        if (currentMasterFilterIndex < 0 || currentMasterFilterIndex >= allMasterFilterTypes.Count)
        {
            Debug.LogError("Filter type index out of range: " + currentMasterFilterIndex);
            currentMasterFilterIndex = 0;
        }

        if (allMasterFilterTypes.Count == 0)
        {
            Debug.LogError("Filter types array was empty!");
            return LeaderboardType.Daily;
        }

        currentMasterFilterIndex = Mathf.Clamp(currentMasterFilterIndex, 0, allMasterFilterTypes.Count - 1);

        return allMasterFilterTypes[currentMasterFilterIndex].type;
    }

    private string LeaderboardTitle()
    {
        return allMasterFilterTypes[currentMasterFilterIndex].title;
    }

    /// <summary>
    /// Clears the list, updates navigation and the title, optionally moves to the player's page,
    /// then requests ranks rankIndex to rankIndex + HIGHSCORE_LIMIT - 1. It waits until one of the
    /// download callbacks clears refreshingLeaderboard. Callers stop any earlier run by name before
    /// starting a new one.
    /// </summary>
    private IEnumerator RefreshLeaderboardSequence(RefreshParms parms)
    {
        refreshingLeaderboard = true;
        OnGotScores success = parms.success;
        OnScoresFailed failed = parms.failed;

        if (!Platform.IsSignedInAndConnected())
        {
            yield return Platform.SignIn();
        }

        ClearLeaderboard();
        // Runs CurrentLeaderboardType, which clamps the mode index before LeaderboardTitle reads
        // it below.
        UpdateNavButtonStates();

        nextModeBtn.SetActive(currentMasterFilterIndex < allMasterFilterTypes.Count - 1);
        prevModeBtn.SetActive(currentMasterFilterIndex > 0);
        leaderboardTitleLabel.text = LeaderboardTitle();

        if (parms.jumpToPlayer)
        {
            int foundRank = 0;

            // The rank callback keeps only the rank. If it never fires, foundRank stays 0.
            yield return StartCoroutine(Platform.GetRank(currentWorld, CurrentLeaderboardType(), delegate(int rank, long score)
            {
                foundRank = rank;
            }));

            // Moves to the page that holds the player's rank. Example with 50 rows: rank 123 gives
            // 1 + 50*2 = 101, which is ranks 101-150, and rank 50 gives 1. A rank of 0 or one not
            // found stays on page 1.
            rankIndex = 1 + HIGHSCORE_LIMIT * Mathf.FloorToInt((float)Mathf.Max(foundRank - 1, 0) / (float)HIGHSCORE_LIMIT);
        }

        // For example, rankIndex 101 with a limit of 50 requests ranks 101 to 150.
        int endIndex = rankIndex + HIGHSCORE_LIMIT - 1;

        Platform.DownloadScores(currentWorld, CurrentLeaderboardType(), rankIndex, endIndex, CurrentFilterType(),
            delegate(List<Hashtable> obj)
            {
                // Re-activates the screen in case it was hidden while the download was pending.
                gameObject.SetActive(true);
                screenRoot.SetActive(true);
                UpdateLeaderboard(obj);

                if (success != null)
                    success();
                refreshingLeaderboard = false;
            },
            delegate(string failReason)
            {
                SetStatusMessage("Couldn't get scores:\n" + failReason);

                if (failed != null)
                    failed(failReason);
                refreshingLeaderboard = false;
            });

        while (refreshingLeaderboard)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Null hides the label. An empty string, as UpdateLeaderboard passes, keeps it visible but
    /// blank.
    /// </summary>
    public void SetStatusMessage(string message)
    {
        if (message == null)
        {
            leaderboardStatusLabel.gameObject.SetActive(false);
        }
        else
        {
            leaderboardStatusLabel.gameObject.SetActive(true);
            leaderboardStatusLabel.text = message;
        }
    }

    /// <summary>
    /// Stops pending score and avatar downloads, and drops avatar textures on list rows whose
    /// username label equals this object's name, before forcing a garbage collection.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();

        Platform.CancelScoreAndAvatarDownload();

        foreach (Transform t in list_Board.transform)
        {
            UILabel label = t.Find("username").GetComponent<UILabel>();
            if (label != null && label.text == name)
            {
                Transform avatar = t.Find("Avatar BG/steamavatar");
                if (avatar != null)
                {
                    avatar.GetComponent<UITexture>().mainTexture = null;
                }
            }
        }

        Debug.Log("Doing GC");
        System.GC.Collect();
    }

    /// <summary>
    /// Formats the time left in the current world as HH:MM:SS. Negative values show as 00:00:00. It
    /// returns false when there is no GameState or the time left is -1. Example: 3,723,000 ms
    /// becomes 01:02:03. Because only the time of day is read, whole days are not shown.
    /// </summary>
    public static bool GetCountdownText(out string outVal)
    {
        outVal = "";

        if (GameState.Instance())
        {
            long startTicks = GameState.Instance().GetWorldTimeLeftMS();
            if (startTicks == -1)
            {
                return false;
            }

            long ticks = startTicks * System.TimeSpan.TicksPerMillisecond;

            if (ticks < 0L)
            {
                ticks = 0L;
            }

            DateTime time = new DateTime(ticks);
            outVal = time.Hour.ToString("00") + ":" + time.Minute.ToString("00") + ":" + time.Second.ToString("00");
            return true;
        }

        return false;
    }

    /// <summary>
    /// Refreshes the countdown label every frame.
    /// </summary>
    public void Update()
    {
        string val;

        bool worldEnabled = GetCountdownText(out val);
        if (worldEnabled)
        {
            timeLeftLabel.text = val;
        }
        else
        {
            timeLeftLabel.text = "<Unknown>";
        }
    }

    public override void BrowseLeft()
    {
        TryUpdateMode(-1);
    }

    public override void BrowseRight()
    {
        TryUpdateMode(1);
    }

    /// <summary>
    /// Clamps to the mode list, so browsing past either end changes nothing. With three modes at
    /// index 2, a delta of +1 clamps back to 2 and no refresh happens. A real change goes back to
    /// page 1.
    /// </summary>
    private void TryUpdateMode(int delta)
    {
        int newMode = Mathf.Clamp(currentMasterFilterIndex + delta, 0, allMasterFilterTypes.Count - 1);

        if (newMode != currentMasterFilterIndex)
        {
            currentMasterFilterIndex = newMode;
            ResetRankIndex();
            RefreshLeaderboard();
        }
    }

    /// <summary>
    /// Returns the view to today and reloads. It is skipped while hidden or while a download is
    /// pending, so it does not restart a load in progress.
    /// </summary>
    private void OnServerDateUpdated()
    {
        if (gameObject.activeInHierarchy && !refreshingLeaderboard)
        {
            dailyBoardDaysOffset = 0;
            ResetLeaderboardParameters();
            UpdateNavButtonStates();
            RefreshLeaderboard();
        }
    }

    /// <summary>
    /// First list row if any, else null.
    /// </summary>
    public override GameObject GetDefaultSelectedButton()
    {
        if (list_Board.gameObject.transform.childCount > 0)
        {
            return list_Board.gameObject.transform.GetChild(0).gameObject;
        }

        return null;
    }

    public void OnLeaderboardScreenClosed()
    {
        this.gameObject.SetActive(false);
    }
}
