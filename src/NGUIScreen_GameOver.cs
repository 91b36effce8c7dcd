/*
 * Runs the end-of-round results screen. When it is enabled in the game-over state, it starts a
 * one-time sequence that does the following in order: shows the score and rotating run stats,
 * completes objectives, counts this round's tris into the total with a breakdown of bonuses, shows
 * first-time hints, and finally wires and reveals the play-again and navigation buttons.
 * lastGameState is written in OnEnable and OnDisable so that re-enabling the screen while still in
 * game over does not restart that sequence. Tri count-ups run as coroutines hosted on the target
 * labels, and m_TriCountUpCurrentValue carries the small counter's value from one breakdown step
 * to the next. Callbacks from ads, store purchases, score submission and dialogs update lives,
 * tris and labels on the same instance.
 */
using flipObjectiveTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class NGUIScreen_GameOver : NGUIScreen_Base
{
    CurrentGameState lastGameState = CurrentGameState.GS_Unititialized; // GameState doesn't have this info by this point, track here

    /// <summary>
    /// Incremented once per end-game sequence and written to the "death_tip_index" save key.
    /// </summary>
    private int nDeathTipIndex;

	public NGUIScreen_ObjectivesPanel objectivesPanel;
    public UILabel scoreLabel;

    /// <summary>
    /// Guards the listener registration in OnEnable; those use +=, so registering on every enable
    /// would stack duplicate handlers.
    /// </summary>
    bool initialized = false;
    /// <summary>
    /// Set by NotifyRoundFinished and read later by the stats screen banner and the share text.
    /// </summary>
    bool gotNewHighScore = false;
    /// <summary>
    /// While true, ActivatePlayAgainBtn does not move the selection onto the play-again button.
    /// </summary>
    bool showingPlayerScreen = false;
    bool showedObjectivesHint = false;

    public bool submittedScore = false;
    public bool shouldCalculateRank = false;

    public GameObject configureShipBtn;
    public GameObject mStoreBtn;

    // Popups
    public GameObject playAgainBtn;
    public GameObject retryBtn;
    public GameObject leaderboardBtn;
    public GameObject shareBtn;
    public GameObject m_UpsellButtonRoot;

    /// <summary>
    /// Emoticon tags, indexed by daily collectible index, used in the breakdown messages of
    /// DoTriCountUp.
    /// </summary>
    private string[] m_DailyRewardEmoticons = new string[] { "daily_emoticon00", "daily_emoticon01", "daily_emoticon02" };

    public AudioClip m_TriCountUpSound;
    public float m_TriCountUpSoundDelay = 0.05f;
    /// <summary>
    /// Value the small round counter currently shows; each DoFloatExtraTrisMessage counts up from
    /// it and then stores its new target here.
    /// </summary>
    public int m_TriCountUpCurrentValue = 0;
    public Transform m_RoundTrisParent;
    public UILabel m_RoundTrisCounter;
    public UILabel m_ExtraTrisLabelTemplate;

    public UILabel rankLabel;
    public UILabel countdownLabel;
    public UILabel endGameRunStatsLabel;
    public UILabel endGameEpitaph;
    public UILabel totalTris;    
    public UILabel highscoreBanner;

    public GameObject controlsToggleButton;
    public UILabel controlsToggleLabel;

    public UILabel resetBtnLabel;
    public GameObject resetImage;
    public GameObject fullVersionBtn;
    public UILabel fullVersionLabel;
    public GameObject m_InfiniteLives;
    public GameObject m_StoreDiscountLabel;

    public GameObject watchAdBtn;
    public UILabel watchAdLabel;
    public Transform dailyChallengeFocus;

    /// <summary>
    /// Amount granted when the bonus-tri ad succeeds; it is truncated to int when added.
    /// </summary>
    public double bonusTris;

    private bool showPlayAgain;
    /// <summary>
    /// Lines that DoStatsLabelUpdates cycles through on endGameRunStatsLabel; rebuilt by
    /// UpdateRoundStatsScreen each round.
    /// </summary>
    private string[] endGameStats;
    private int endGameStatsIndex;
    private string[] specialOfferText;
    private int offerIndex;
    /// <summary>
    /// Objective chosen in OnClickSkipObjective, kept here because CompleteObjectivePurchase runs
    /// later as a dialog callback.
    /// </summary>
    private int m_ObjectiveIndex;

    public override void OnEnable()
    {
        base.OnEnable();
        GameState kRTS = GameState.Instance();
        // Falls back to the NGUIManager's state when no GameState instance exists, so the screen
        // can still be shown without a running game.
        CurrentGameState kCurrentGameState = kRTS ? kRTS.mCurrentState : NGUIManager.Instance().mCurrentState;
        if (kCurrentGameState != CurrentGameState.GS_GameOver)
            return;

        if (kRTS)
        {
            int triCount = kRTS.GetTriCount();
            // Shows the total as it was before this round, so the later count-up visibly adds the
            // round's tris. For example, a total of 1,200 with 80 collected displays 1,120.
            triCount -= ThePlayer().roundStats.trisCollected;
            totalTris.text = "tri-emoticon " + triCount.ToString("n0");
        }

        // The discount label is shown only when the remote percentage is positive; a missing or
        // zero setting hides it.
        if (RaceTheSunRemoteSettings.GetInt("VirtualItemDiscountPrecent") > 0)
            m_StoreDiscountLabel.SetActive(true);
        else
            m_StoreDiscountLabel.SetActive(false);

        watchAdBtn.SetActive(false);

        // Stopping by name only affects coroutines that were started with the same string.
        StopCoroutine("CalculateRankDelayed");
        shareBtn.SetActive(false);
        controlsToggleButton.SetActive(false);
        
        if (!initialized)
        {
            initialized = true;
            UIEventListener.Get(leaderboardBtn).onClick += onClickGameOver_GotoLeaderboards;
            UIEventListener.Get(shareBtn).onClick += onClickGameOver_Share;
            UIEventListener.Get(fullVersionBtn).onClick += onClickFullVersion;
        }

        // The full game shows retry and hides play-again. The limited demo does the reverse and
        // leaves the full-version button as it was.
        if (!IAPManager.IsLimitedDemo())
        {
            fullVersionBtn.SetActive(false);
            retryBtn.SetActive(true);
            playAgainBtn.SetActive(false);
        }
        else
        {
            retryBtn.SetActive(false);
            playAgainBtn.SetActive(true);
        }

        UpdateLeaderboardBTN();
        
        // Starts the end-game sequence only on a change into game over. OnDisable records the
        // state, so re-enabling during the same game over skips this block.
        if (lastGameState != kCurrentGameState && 
            kCurrentGameState == CurrentGameState.GS_GameOver)
        {
            lastGameState = kCurrentGameState;
            StartCoroutine("DoEndGameSequence");

            if (kRTS)
                kRTS.BetweenRoundRelayCheck();
        }
        NGUIManager.Instance().screen_Objectives.UpdateSelectedAbilities(ThePlayer());
    }

    public void OnBonusTriBtn()
    {
        // The reward ad is only requested when some network is reachable; otherwise an explanatory
        // dialog is shown.
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            Debug.Log("CLICKING AD BUTTON");
            
            AdManager.ShowRewaredAd(BonusTriAdFinished);
        }
        else
        {
            NGUIManager.Instance().Dialog("Ads not Available", "Please check your internet connection", DialogType.OK, null, null, null);
        }
    }
    void BonusTriAdFinished(bool success, string error)
    {
        if (success)
        {
            watchAdBtn.SetActive(false);

            // The tris are added to GameState before the count-in starts, because CountInBonusTris
            // derives its start value by subtracting the bonus from the current total.
            GameState.Instance().AddTris((int)bonusTris, "WatchAdBonus");

            StartCoroutine(CountInBonusTris((int)bonusTris));
        }
        else
        {
            NGUIManager.Instance().Dialog("Ads not Available", "Please check your internet connection", DialogType.OK, null, null, null); 
        }

    }

    /// <summary>
    /// Callback for the demo-lives ad. On success it refills the demo lives to GameState.LIVES and
    /// persists both the lives and the current time in ticks.
    /// </summary>
    void AdFinished(bool success, string error)
    {


            if (success)
            {
                GameState.Instance().mDemoLives = GameState.LIVES;

                PurchaseInventorySave.SetInt("DemoLives",  GameState.Instance().mDemoLives );
                SaveGame.SetLong("lifeSaveTime", System.DateTime.Now.Ticks);
                SaveGame.Save(false);

                resetBtnLabel.text =  GameState.Instance().mDemoLives.ToString();

                CylelinAnalytics.WatchedAd("game_over", "unskippable");
            }
            else
            {
                // On failure this reopens the fallback ad dialog with this same callback, so the
                // prompt comes back until a call reports success.
                NGUIManager.FakeAdDialog(AdFinished);
            }
    }

    /// <summary>
    /// Continuation of onClickFullVersion after the store finishes loading; the purchase only
    /// starts if loading succeeded.
    /// </summary>
    public void OnStoreLoadComplete(bool success, string error)
    {
        if (success )
        {
            CylelinAnalytics.StartAppPurchase("gameover_"+IAPManager.FULLVERSION_PRODUCTID);
            IAPManager.InitiateProductPurchase(IAPManager.FULLVERSION_PRODUCTID, PurchaseComplete);
            
        }
        else
        {
            NGUIManager.Instance().Dialog("Error", "Store could not be loaded, please check your internet connection.", DialogType.OK, null, null, null);
        }
    }

    public void onClickFullVersion(GameObject obj)
    {
        // If the store is not ready, it is loaded first and OnStoreLoadComplete starts the
        // purchase; once ready, the purchase starts directly after a reachability check.
        if (!IAPManager.IsStoreReady())
        {
            IAPManager.LoadAppStore(OnStoreLoadComplete);
        }
        else
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                CylelinAnalytics.StartAppPurchase("gameover_"+IAPManager.FULLVERSION_PRODUCTID);
                IAPManager.InitiateProductPurchase(IAPManager.FULLVERSION_PRODUCTID, PurchaseComplete);
            }
            else
            {
                NGUIManager.Instance().Dialog("Error", "Internet is not available.", DialogType.OK, null, null, null);
            }
        }
    }

    /// <summary>
    /// On success it grants 500 tris, stores the full-version reward flag, hides the full-version
    /// button and upsell screen, and resets the retry label. Failure leaves everything unchanged.
    /// </summary>
    public void PurchaseComplete(bool success, string error, string id)
    {
        if (success)
        {
            resetBtnLabel.text = "RETRY";
            fullVersionBtn.SetActive(false);
            
            GameState.Instance().AddTris(500, "purchase");

            PurchaseInventorySave.SetInt(IAPManager.FULLVERSION_REWARD, 1 );
            
            CylelinAnalytics.AppPurchase(id);

            NGUIManager.Instance().screen_Upsell.gameObject.SetActive(false);
        }
    }
    
    void UpdateLeaderboardBTN()
    {
        var disableForStaging = false;
        disableForStaging = true;
        GameState kGame = GameState.Instance();
        leaderboardBtn.SetActive(!disableForStaging && kGame.currentMasterWorldInfo != null && kGame.currentMasterWorldInfo.hasLeaderboards);
    }

    /// <summary>
    /// Refreshes the world-reset countdown every frame; the label is blanked whenever
    /// GetCountdownText reports no countdown.
    /// </summary>
    void Update()
    {
        string text = "";
        if (NGUIScreen_Leaderboards.GetCountdownText(out text))
        {
            countdownLabel.text = "World Reset: " + text;
        }
        else
        {
            countdownLabel.text = "";
        }
    }


    void OnPlayerPanelDismissed()
    {
        showingPlayerScreen = false;
    }

    /// <summary>
    /// Saving the current state here lets OnEnable tell a fresh game over from a return to this
    /// same one.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        
        GameState game_state = GameState.Instance();
        if (game_state)
        {
            lastGameState = game_state.mCurrentState;
        }

        StopCoroutine("DoStatsLabelUpdates");

        // Clearing this makes GetDefaultSelectedButton return null until ActivatePlayAgainBtn runs
        // again.
        showPlayAgain = false;
    }

    public void WatchAdEndGame()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {

            AdManager.ShowRewaredAd(AdFinished);
        }
        else
        {
            NGUIManager.FakeAdDialog(AdFinished);
        }

    }

    void onClickGameOver_PlayAgain(GameObject obj)
    {
        // A limited demo with no lives left routes to the upsell screen instead of restarting the
        // round.
        if (IAPManager.IsLimitedDemo() && GameState.Instance().mDemoLives <= 0)
        {
            NGUIManager.Instance().screen_Upsell.EnableScreen();
        }
        else
        {
            var kGame = Game();
            if (kGame)
                kGame.NotifyPlayerRestart();
        }
    }

    void onClick_Main(GameObject obj)
    {
        var kGame = Game();
        if (kGame)
            kGame.GotoLaunchScreen_Async(true);
    }

    /// <summary>
    /// Coroutines cannot be started on an inactive object, so when the screen is inactive, or
    /// instant is requested, the text is set directly.
    /// </summary>
    public void SetRankLabelText(string text, bool instant = false)
    {
        if (!instant && gameObject.activeInHierarchy)
        {
            StartCoroutine(DoSetRankLableText(text));
        }
        else
        {
            rankLabel.text = text;
        }
    }

    /// <summary>
    /// Sends OnClick to the label's object and waits a quarter second before swapping the text, so
    /// any effect on that object plays before the new text appears.
    /// </summary>
    IEnumerator DoSetRankLableText(string text)
    {
        rankLabel.gameObject.SendMessage("OnClick");
        yield return new WaitForSeconds(0.25f);
        rankLabel.text = text;
    }

    void ScoreSubmitted()
    {
        submittedScore = true;

        if (Debug.isDebugBuild)
            Debug.Log("Score submitted successfully. Calulating rank next...");
    }

    void ScoreFailed(string reason)
    {
        // Also clears shouldCalculateRank so no rank calculation follows a failed submission.
        SetRankLabelText("Score submission error!");
        shouldCalculateRank = false;
        Debug.Log("Score submission error: " + reason);
    }
	
    public void OnClickStore()
	{
		// With the in-game HUD present, any running highlight and button lock are cleared before
		// the store opens.
		if (RaceTheSunHUD.Instance())
		{
			NGUIManager.Instance().EndScreenHighlight();
			NGUIManager.Instance().UnlockButtonSelection();
		}

		NGUIManager.Instance().screen_Store.EnableScreen();
	}

    void OnScoreUpload()
    {
        string text = "Submitted Score. Calculating Rank...";

        SetRankLabelText(text);
    }

    void OnRankCalculated(int rank)
    {
        // A rank of zero or below is treated as no result.
        if (rank > 0)
        {
            string text = "Daily Rank: ";

            SetRankLabelText(text + rank.ToString("n0"));
        }
        else
        {
            SetRankLabelText("Couldn't Calculate Rank...");
        }
    }

    void OnScoreUploadFailed(string reason)
    {
        SetRankLabelText("Failed to submit score:\n" + reason);
    }

    /// <summary>
    /// Resets submission flags and stores the death message and high-score flag for the end-game
    /// sequence; the rank label is cleared instantly so an old rank does not flash.
    /// </summary>
    public void NotifyRoundFinished(string deathMessage, bool newHighScore)
    {
        submittedScore = false;
        shouldCalculateRank = false;
        gotNewHighScore = newHighScore;

        // store off message. Show when ready
        endGameEpitaph.text = deathMessage;

        GameState game = Game();
        var shouldSubmitScore = Platform.IsInitialized() && game.ShouldSubmitHighscore();

        SetRankLabelText("", true);
    }

    public void NotifySubmittedScore()
    {
        submittedScore = true;
    }

    public void CalulateRankFailed(string message)
    {
        SetRankLabelText(message);
    }

    /// <summary>
    /// Shown at most once per screen instance, and only to level 1 players with at least two rounds
    /// played. The flag is set before waiting, so the hint is not repeated.
    /// </summary>
    public IEnumerator DoObjectivesHint()
    {
        Player kPlayer = ThePlayer();
        int numRounds = (int)kPlayer.StatsLogic().GetStat(
            kPlayer.Stats(), PlayerStatType.RoundsPlayed);
        if (kPlayer.Stats().Level > 1 || showedObjectivesHint || numRounds < 2)
            yield break;

        yield return new WaitForSeconds(0.5f);

        NGUIManager.Instance().DoScreenHighlight(objectivesPanel.objectivesCenterObj, 
            StringManager.GetString("explain_tasks"), true);
        showedObjectivesHint = true;

        // Blocks the end-game sequence until the player dismisses the highlight.
        while (NGUIManager.isShowingHighlight)
            yield return null;
    }

    /// <summary>
    /// Polls each frame until no other screen is on top, for example after the player followed a
    /// highlighted button to another screen.
    /// </summary>
    IEnumerator WaitForGameOverScreenToBeTopMost()
    {
        while (NGUIManager.TopMostScreen() != this)
            yield return null;
    }

    IEnumerator DoAssignAbilitiesHint()
    {
        // Hiding the button for 0.75 seconds and then showing it again makes it reappear just as
        // the highlight points at it.
        configureShipBtn.SetActive(false);
        yield return new WaitForSeconds(0.75f);
        configureShipBtn.SetActive(true);

        NGUIManager.Instance().DoScreenHighlight(configureShipBtn, 
            "Select the \"Change Ship\" button to assign the Magnet ability.");
        // Selection stays locked to the button until the highlight ends, then it is released.
        NGUIManager.Instance().LockSelectionToButton(configureShipBtn);

        while (NGUIManager.isShowingHighlight)
            yield return null;

        NGUIManager.Instance().UnlockButtonSelection();

        yield return StartCoroutine(WaitForGameOverScreenToBeTopMost());
    }

    IEnumerator DoDailyChallengeHint()
    {
        // The save flag is set before the delay, so the hint is not shown again even if the
        // sequence is interrupted.
        if (SaveGame.GetInt("didDailyChallengeHint", 0) == 0)
        {
            SaveGame.SetInt("didDailyChallengeHint", 1);
            yield return new WaitForSeconds(0.5f);

            NGUIManager.Instance().DoScreenHighlight(dailyChallengeFocus.gameObject, "Each day, the world will contain these 3 items. Collect them daily for bonus tri-emoticon. Collect all 3 for an additional bonus.", true);            

            while (NGUIManager.isShowingHighlight)
                yield return null;

            yield return StartCoroutine(WaitForGameOverScreenToBeTopMost());
        }
    }

    IEnumerator DoStoreHint()
    {
        // As with the daily hint, the flag is written first so this hint appears at most once per
        // save.
        if (SaveGame.GetInt("didStoreHint", 0) == 0)
        {
            SaveGame.SetInt("didStoreHint", 1);

            yield return new WaitForSeconds(0.75f);

            // The store button is hidden at the start of DoEndGameSequence and is revealed here
            // early so the highlight can target it.
            mStoreBtn.SetActive(true);
            NGUIManager.Instance().DoScreenHighlight(mStoreBtn,
                "You earned some tri-emoticon!\n Visit the upgrades screen to find new trails, ships, and other items for your futile race against the sun.");
            NGUIManager.Instance().LockSelectionToButton(mStoreBtn);

            while (NGUIManager.isShowingHighlight)
                yield return null;

            yield return StartCoroutine(WaitForGameOverScreenToBeTopMost());
        }
    }

    void OnClickGameOver_PlayerScreen()
    {
        showingPlayerScreen = true;

        if (RaceTheSunHUD.Instance())
        {
            NGUIManager.Instance().EndScreenHighlight();
            NGUIManager.Instance().UnlockButtonSelection();
        }
    }

    public override void ResetDefaultSelection()
    {
        showingPlayerScreen = false;
    }

    void onClickGameOver_GotoLeaderboards(GameObject obj)
    {
        Game().ActivateLeaderboard(Game().currentMasterWorldInfo);
    }

    void onClickGameOver_Share(GameObject obj)
    {
        Player kPlayer = GameState.Instance().mPlayer;
        string shareString = String.Empty;
        // A new high score uses the high-score template with the score. Otherwise a template is
        // chosen at random, and the death-method text is only filled when the player has a death
        // method.
        if (gotNewHighScore)
        {
            shareString = String.Format(StringManager.GetString("social_HighScore"), kPlayer.Score());
        }
        else
        {
            int N = UnityEngine.Random.Range(0, 2);

            string whyImDead = string.Empty;
            string valueHolder = string.Empty;
            string deathMethodHolder = string.Empty;

            if (!String.IsNullOrEmpty(kPlayer.DeathMethod))
            {
                deathMethodHolder = String.Format(StringManager.GetString("social_MethodofDeath"), kPlayer.DeathMethod);
            }
            

            switch (N)
            {
                case 1: whyImDead = StringManager.GetString("social_RegionBased");
                        valueHolder = kPlayer.Stage().ToString();
                        break;
                        // Region Based Shares
                case 2: whyImDead = StringManager.GetString("social_ScoreBased");
                        valueHolder = kPlayer.Score().ToString();
                        break;
                        // Score Based Shares
                default: whyImDead = StringManager.GetString("social_TimeBased");
                        valueHolder = kPlayer.LatestRoundTime().ToString() + " "+ StringManager.GetString("social_Seconds");
                        break;
                        // Time Based Shares
            }
            
            shareString = String.Format(whyImDead, valueHolder,deathMethodHolder);
        }
    }


    public void onClickGameOver_ControlsToggle( GameObject source )
    {
        // Controls are only toggled in VR, but the label is refreshed in every case.
        if (GameState.IsVRMode())
        {
            VRControls.ToggleControls();
        }

        UpdateControlsToggleLabel();
    }

    void UpdateControlsToggleLabel()
    {
        NGUIScreen_GameHud.UpdateControlsToggleLabel( controlsToggleLabel );
    }

    public void UpdateRoundStatsScreen( GameState game )
    {
        // With no game or player, a fixed placeholder score and the placeholder stats below are
        // shown.
        Player kPlayer = game ? game.mPlayer : null;
        long displayScore = kPlayer ? kPlayer.Score() : 12121212;
        NGUIManager.UpdateLabel("ScoreLabel", displayScore.ToString("n0") ?? "");
        // The static label is set first, then the count-up coroutine animates scoreLabel from
        // zero.
        StartCoroutine(DoScoreCountUp(0.0f, 2.0f, displayScore));

        if (kPlayer)
        {
            // Five lines are rotated by DoStatsLabelUpdates; their order here is the order they
            // appear in after index 0.
            endGameStats = new string[5];
            endGameStats[0] = "Regions Cleared: " + GameState.Instance().spawnManager.CurrentStage().ToString("n0");
            endGameStats[1] = "Tris Collected: " + kPlayer.LastRoundCoinsCollected().ToString("n0");
            endGameStats[2] = "Tri Points:" + kPlayer.ExtraPoints().ToString("n0"); 
            endGameStats[3] = "Max Multiplier: " + kPlayer.LastRoundMaxMultiplier().ToString("n0");
            endGameStats[4] = "Distance Traveled: " + ((int)kPlayer.Distance()).ToString("n0");

            specialOfferText = new string[2];
            fullVersionLabel.text = "*Unlimited heart-emoticon\n*Bonus! tri-emoticon500\n" +  IAPManager.GetProductPriceString(IAPManager.FULLVERSION_PRODUCTID);

            string newHighscoreMessage = "";
            if (gotNewHighScore)
            {
                newHighscoreMessage = "NEW HIGHSCORE";
                NGUIManager.ActivateCodeEvent("DoHighscoreAnim");
            }

            highscoreBanner.text = newHighscoreMessage;
        }
        else // This is for Preview Screen Shots
        {
            endGameStats = new string[4];
            endGameStats[0] = "Tris Collected: 15454";
            endGameStats[1] = "Tri Points: 115,151,515";
            endGameStats[2] = "Max Multiplier: 15";
            endGameStats[3] = "Distance Traveled: 151,351,884";
        }
    }

    /// <summary>
    /// Linear interpolation clamped at both ends. For example, from 0 to 1000 with t = 0.25 gives
    /// 250, and t = 1.3 gives 1000.
    /// </summary>
    double lerpDouble(double from, double to, double t)
    {
        if (t < 0d) return from;
        if (t > 1d) return to;

        return (to - from) * t + from;
    }

    public override void NotifyBecameTopmost()
    {
        base.NotifyBecameTopmost();
    }

    IEnumerator DoScoreCountUp(float delay, float duration, long score)
    {
        // After the delay, the label is set to zero and then counted up over duration seconds
        // using the elapsed fraction of the time.
        yield return new WaitForSeconds(delay);

        UILabel label = scoreLabel.GetComponent<UILabel>();
        label.text = "0";

        float timeLeft = duration;
        while (timeLeft > 0)
        {
            timeLeft -= Time.deltaTime;
            // On the last frame timeLeft can go below zero, making the fraction exceed 1, which
            // lerpDouble clamps to the score.
            long displayScore = (long)lerpDouble(0, (float)score, (duration - timeLeft) / duration);
            label.text = displayScore.ToString("n0");
            yield return null;
        }

        // Writes the exact score once the loop ends, independent of the interpolated values shown
        // during it.
        label.text = score.ToString("n0");
    }

    bool PressedAnyKey()
    {
        return Input.anyKeyDown || Input.GetMouseButtonDown(0);
    }

    /// <summary>
    /// True while DoTriCountUp is running its breakdown; WaitForTriCountUp polls it.
    /// </summary>
    bool m_CountingTris = false;
    IEnumerator WaitForTriCountUp()
    {
        StartCoroutine(DoTriCountUp(0.0f, 2.0f));

        // Waits until the count-up finishes or the player presses any key or the left mouse
        // button.
        while (m_CountingTris == true && !PressedAnyKey())
            yield return null;

        // Kill coroutine if they push a button.
        m_CountingTris = false;

        // After either exit, the total label is set straight to the full current count.
        totalTris.text = "tri-emoticon" + GameState.Instance().GetTriCount().ToString("n0");
    }

    /// <summary>
    /// Shows the bonus from the ad as one breakdown step, then counts the total label from the
    /// pre-bonus value up to the current total with no lerp time.
    /// </summary>
    IEnumerator CountInBonusTris(int value)
    {
        m_RoundTrisParent.gameObject.SetActive(true);
        m_RoundTrisParent.gameObject.SendMessage("OnPress", true);
        m_RoundTrisCounter.text = "tri-emoticon:0";
        m_TriCountUpCurrentValue = 0;
        yield return new WaitForSeconds(0.75f);
        float triCountUpTime = 0.75f;

        yield return StartCoroutine(DoFloatExtraTrisMessage(value, "Bonus: " + value, 0.75f, triCountUpTime));
        yield return new WaitForSeconds(0.5f);
        m_RoundTrisParent.gameObject.SendMessage("OnClick");
        yield return new WaitForSeconds(0.25f);

        int startTris = GameState.Instance().GetTriCount() - value;
        int currentTris = GameState.Instance().GetTriCount();
        CountUpTrisOnLabel(totalTris, startTris, currentTris, 0.0f);
        totalTris.SendMessage("OnClick");
        yield return new WaitForSeconds(0.5f);

        m_RoundTrisParent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs the round's tri breakdown on the small counter. It starts with the found tris, adds
    /// daily collectible rewards, the all-collectibles completion bonus and level-up rewards, then
    /// applies the remote multiplier and the doubler. For example, 30 found plus a 50 collectible
    /// reward gives 80, a multiplier of 2 gives 160, and the doubler gives 320.
    /// </summary>
    IEnumerator DoTriCountUp(float delay, float duration)
    {
        m_CountingTris = true;

        yield return new WaitForSeconds(delay);

        Player p = GameState.Instance().mPlayer;

        int startTris = GameState.Instance().GetTriCount() - p.roundStats.trisCollected;
        int currentTris = GameState.Instance().GetTriCount();
        // Only runs when this round collected tris, since startTris is the total minus the round's
        // tris.
        if (currentTris > startTris)
        {
            m_RoundTrisParent.gameObject.SetActive(true);
            m_RoundTrisParent.gameObject.SendMessage("OnPress", true);
            m_RoundTrisCounter.text = "tri-emoticon:0";
            m_TriCountUpCurrentValue = 0;
            yield return new WaitForSeconds(0.75f);
            float triCountUpTime = 0.75f; // This is so we can lock the timing of the count-up lerps to this value

            int total = p.roundStats.trisCollected;
            yield return StartCoroutine(DoFloatExtraTrisMessage(total, "Found: " + total, 0.75f, triCountUpTime));

            // The completion bonus below requires that a collectible was found this round, not
            // just that all of them were collected earlier today.
            bool gotACollectible = false;
            
            for (int i = 0; i < DailyCollectibles.NUM_COLLECTIBLES; ++i)
            {
                if (p.roundStats.foundCollectibles[i])
                {
                    gotACollectible = true;

                    int amount = DailyCollectibles.GetRewardAmount(i);
                    total += amount;
                    // The panel flash runs on the objectives panel in parallel, while this
                    // coroutine waits for the floating message.
                    objectivesPanel.StartCoroutine(objectivesPanel.DoCompleteDailyRewardFlash(i, 0.1f));
                    yield return StartCoroutine(DoFloatExtraTrisMessage(total, m_DailyRewardEmoticons[i] + ": " + amount, 1.5f, triCountUpTime));
                }
            }

            if (gotACollectible && DailyCollectibles.GetCollectibleCountForToday() == DailyCollectibles.NUM_COLLECTIBLES)
            {
                int amount = DailyCollectibles.COMPLETION_REWARD_AMOUNT;
                total += amount;

                
                // The three flashes are staggered by 0.3 seconds.
                objectivesPanel.StartCoroutine(objectivesPanel.DoCompleteDailyRewardFlash(0, 0.0f));
                objectivesPanel.StartCoroutine(objectivesPanel.DoCompleteDailyRewardFlash(1, 0.3f));
                objectivesPanel.StartCoroutine(objectivesPanel.DoCompleteDailyRewardFlash(2, 0.6f));
                yield return StartCoroutine(DoFloatExtraTrisMessage(total, m_DailyRewardEmoticons[0] + "+" + m_DailyRewardEmoticons[1] + "+" + m_DailyRewardEmoticons[2] + ": " + amount, 1.5f, triCountUpTime));
            }

            if (p.roundStats.levelUpTriRewardTotal > 0)
            {
                total += p.roundStats.levelUpTriRewardTotal;
                yield return StartCoroutine(DoFloatExtraTrisMessage(total, "Leveled up: " + p.roundStats.levelUpTriRewardTotal, 1.0f, triCountUpTime));
            }

            // Multiplier
            long multiplier = RaceTheSunRemoteSettings.GetInt("TriCollectionMultiplier");
            // The multiplier is applied to the running total in every case, but its message is
            // only shown when it exceeds 1.
            total *= (int)multiplier;
            if (multiplier > 1)
            {
                yield return StartCoroutine(DoFloatExtraTrisMessage(total, "SPECIAL EVENT tri-emoticon x" + multiplier + "!", 0.75f, triCountUpTime));
            }

            // Multiply tris, if they're active
            if (IAPManager.IsTriDoublerEnabled())
            {
                total = total * 2;
                yield return StartCoroutine(DoFloatExtraTrisMessage(total, "tri-emoticon DOUBLER!", 0.75f, triCountUpTime));
            }

            yield return new WaitForSeconds(0.5f);
            m_RoundTrisParent.gameObject.SendMessage("OnClick");
            yield return new WaitForSeconds(0.25f);

            // The main total label counts from the pre-round value to GameState's current count;
            // the breakdown sum above only drives the small counter.
            CountUpTrisOnLabel(totalTris, startTris, currentTris, 0.0f);
            totalTris.SendMessage("OnClick");
            yield return new WaitForSeconds(0.5f);

            m_RoundTrisParent.gameObject.SetActive(false);
            watchAdBtn.SetActive(false);
        }

        m_CountingTris = false;
    }

    /// <summary>
    /// Spawns a copy of the template label at the counter showing the description, holds it for
    /// holdTime, then counts the small counter from its current value to newTriCount. The coroutine
    /// returns only after that count's duration.
    /// </summary>
    IEnumerator DoFloatExtraTrisMessage(int newTriCount, string description, float holdTime, float countUpTimeMax)
    {
        GameObject newObj = Instantiate(m_ExtraTrisLabelTemplate.gameObject, m_RoundTrisCounter.transform.position, m_ExtraTrisLabelTemplate.transform.rotation);
        // The copy destroys itself after two seconds, whatever the hold time.
        Destroy(newObj, 2.0f);
        newObj.transform.parent = m_ExtraTrisLabelTemplate.transform.parent;
        newObj.transform.localScale = Vector3.one;
        newObj.transform.localPosition = Vector3.zero;
        newObj.SetActive(true);

        newObj.GetComponent<UILabel>().text = description;

        yield return new WaitForSeconds(holdTime);
        newObj.SendMessage("OnPress", true);
        yield return new WaitForSeconds(0.25f);

        // lerp times are capped at countUpTimeMax, so that I can lock sounds to the duration of the lerp
        float lerpTime = System.Math.Min((newTriCount - m_TriCountUpCurrentValue)*0.1f, countUpTimeMax);
        CountUpTrisOnLabel(m_RoundTrisCounter, m_TriCountUpCurrentValue, newTriCount, lerpTime);
        m_TriCountUpCurrentValue = newTriCount;
        m_RoundTrisCounter.SendMessage("OnClick");
        yield return new WaitForSeconds(lerpTime);
    }

    /// <summary>
    /// Stopping the label's coroutines first means a new count replaces any count still running on
    /// that label. The coroutine is hosted on the label, so it is not stopped with this screen's
    /// coroutines.
    /// </summary>
    public void CountUpTrisOnLabel(UILabel label, int startCount, int targetCount, float lerpTime)
    {
        label.StopAllCoroutines();
        label.StartCoroutine(DoCountUpTrisOnLabel(label, startCount, targetCount, lerpTime));
    }

    /// <summary>
    /// Interpolates the label text from startCount to targetCount over lerpTime, playing the tick
    /// sound whenever more than m_TriCountUpSoundDelay seconds have passed since the last one.
    /// </summary>
    IEnumerator DoCountUpTrisOnLabel(UILabel label, int startCount, int targetCount, float lerpTime)
    {
        StringBuilder labelHelper = new StringBuilder();
        float timeLeft = lerpTime;
        float timeSinceSound = 0.0f;
        // With a lerpTime of 0, the loop runs once: timeLeft becomes negative, the division gives
        // negative infinity, 1 minus that is positive infinity, and the clamp makes t equal 1,
        // showing the target.
        while (timeLeft >= 0.0f)
        {
            timeSinceSound += Time.deltaTime;

            if (timeSinceSound > m_TriCountUpSoundDelay && m_TriCountUpSound)
            {
                timeSinceSound = 0.0f;
                ThePlayer().MusicGenerator().PlayOneShotFX(m_TriCountUpSound, Camera.main.GetComponent<AudioSource>());
            }

            yield return null;
            timeLeft -= Time.deltaTime;

            float t = Mathf.Clamp(1.0f - (timeLeft / lerpTime), 0.0f, 1.0f);
            int displayValue = (int)Mathf.Lerp(startCount, targetCount, t);
            labelHelper.Length = 0;
            labelHelper.Append("tri-emoticon").Append(displayValue.ToString("n0"));
            label.text = labelHelper.ToString();
        }

        // Ensures the label ends exactly on the target, whatever the last interpolated value was.
        label.text = "tri-emoticon" + targetCount.ToString("n0");

        yield return null;
    }

    IEnumerator DoStatsLabelUpdates()
    {
        // The index is advanced before each display, so with five lines they appear as 1, 2, 3, 4,
        // 0, and so on, each for about 3.25 seconds.
        endGameStatsIndex = 0;

        if (endGameRunStatsLabel == null)
        {
            Debug.Log("Couldn't find end game stats label!");
            yield break;
        }

        // Loops for as long as the stats array exists; it is stopped by OnDisable.
        while (endGameStats != null)
        {
            endGameStatsIndex = (endGameStatsIndex + 1) % endGameStats.Length;
            endGameRunStatsLabel.gameObject.SendMessage("OnClick");
            yield return new WaitForSeconds(0.25f);
            endGameRunStatsLabel.text = endGameStats[endGameStatsIndex];
            yield return new WaitForSeconds(3.0f);
        }
    }

    

    public void OnClickSkipObjective( GameObject objective )
    {
        m_ObjectiveIndex = NGUIManager.Instance().screen_Objectives.GetObjectiveIndex( objective );

        Player p = ThePlayer();
        // The skip cost grows by 200 tris per level above 1: level 1 costs 400 and level 3 costs
        // 800.
        int skipCost = 400 + ((p.Stats().Level - 1) * 200);
        if (GameState.Instance().GetTriCount() >= skipCost)
        {
            // CompleteObjectivePurchase is passed as the dialog callback and uses m_ObjectiveIndex
            // stored above.
            NGUIManager.Instance().Dialog("Skip", "Skip this objective for tri-emoticon " + skipCost + "?", DialogType.YES_NO, CompleteObjectivePurchase);
        }
        else
        {
            NGUIManager.Instance().Dialog("Skip", "You don't have " + skipCost + " tri-emoticon!", DialogType.OK);
        }
    }

    public void GoToStore()
    {
        NGUIManager.Instance().screen_IAPStore.EnableScreen();
    }

    public void CompleteObjectivePurchase()
    {
        Player p = ThePlayer();
        if (p)
        {
            // Recomputes the cost with the same formula as OnClickSkipObjective, so the two must
            // stay in step.
            int skipCost = 400 + ((p.Stats().Level - 1) * 200);
            p.StatsLogic().ForceObjectiveFinish(p.Stats(), m_ObjectiveIndex);
            GameState.Instance().SpendTris(skipCost);
            totalTris.text = "tri-emoticon" + GameState.Instance().GetTriCount().ToString("n0");
            CylelinAnalytics.ItemPurchase("skip_objective", 1000, 1);
        }
        StartCoroutine(ForceObjectiveFinish());
    }

    /// <summary>
    /// Settles end-of-round objectives, plays the panel's completion animation, swaps in new
    /// objectives, refreshes the total and saves the stats to disk.
    /// </summary>
    IEnumerator ForceObjectiveFinish()
    {
        Player player = ThePlayer();
        player.StatsLogic().EndRoundFixObjectives(player.Stats());
        yield return StartCoroutine(objectivesPanel.DoCompleteObjectives());
        objectivesPanel.DoSwapObjectives();
        totalTris.text = "tri-emoticon" + GameState.Instance().GetTriCount().ToString("n0");
        player.StatsLogic().SaveToDisk(player.Stats(), true);
    }

    /// <summary>
    /// The order matters here: objectives are finished before the tri count so rewards and levels
    /// are settled, and startLevel is read first so the abilities hint fires only when level 5 is
    /// crossed during this round.
    /// </summary>
    IEnumerator DoEndGameSequence()
    {
        m_RoundTrisParent.gameObject.SetActive(false);
        configureShipBtn.SetActive(false);
        mStoreBtn.SetActive(false);
        m_UpsellButtonRoot.SetActive(false);

        NGUIManager.ActivateCodeEvent("DeathScreen_Left_Activate");
        UpdateRoundStatsScreen(Game());        
        StartCoroutine("DoStatsLabelUpdates");
        // A one-second pause separates the left panel from the right panel.
        yield return new WaitForSeconds(1.0f);

        Player p = ThePlayer();
        NGUIManager.ActivateCodeEvent("DeathScreen_Right_Activate");

        nDeathTipIndex++;
        SaveGame.SetInt("death_tip_index", nDeathTipIndex);
        
        // The objectives hint only runs when the in-game HUD exists.
        if (RaceTheSunHUD.Instance())
        {
            yield return StartCoroutine(DoObjectivesHint());
        }

        if (p)
        {
            int startLevel = p.Stats().Level;
            yield return StartCoroutine(ForceObjectiveFinish());
            yield return StartCoroutine(WaitForTriCountUp());
            int newLevel = p.Stats().Level;

            if (newLevel > 1)
            {
                yield return StartCoroutine(DoStoreHint());
            }

            if (newLevel >= 5 && startLevel < 5)
            {
                yield return StartCoroutine(DoAssignAbilitiesHint());
            }

            if (newLevel > 2)
            {
                yield return StartCoroutine(DoDailyChallengeHint());
            }

            objectivesPanel.UpdateSelectedAbilities(p);
        }
        else
        {
            configureShipBtn.SetActive(true);
            SetRankLabelText("Current Rank: #9");
        }

        mStoreBtn.SetActive(true);

        // The play-again wiring and the upsell button only appear after all hints have finished.
        ActivatePlayAgainBtn();
        objectivesPanel.UpdateConfigureShipBtnVis();
        m_UpsellButtonRoot.SetActive(true);
        m_UpsellButtonRoot.SendMessage("OnClick");
    }

    void OnNotificationAsk()
    {
        PurchaseInventorySave.SetInt("NotificationAsk", 1);
        FirebaseMessageManager.InitializeFirebase();
    }

    /// <summary>
    /// Handlers are assigned with = rather than +=, so repeated calls replace them instead of
    /// stacking. GameObject.Find only returns active objects, so showPlayAgain stays false if
    /// "PlayAgainBtn" is inactive.
    /// </summary>
    public void ActivatePlayAgainBtn()
    {
        NGUIManager.ActivateCodeEvent("DeathScreen_RestartBtn_Activate");

        UIEventListener.Get(retryBtn).onClick = onClickGameOver_PlayAgain;

        GameObject playAgainObj = GameObject.Find("PlayAgainBtn");

        if (playAgainObj)
        {
            UIEventListener.Get(playAgainObj).onClick = onClickGameOver_PlayAgain;
            showPlayAgain = true;
            // The selection is not moved while the player screen or a highlight has the focus.
            if (!showingPlayerScreen && !NGUIManager.isShowingHighlight)
            {
                NGUIManager.SetSelectedObject(playAgainObj);
            }
        }

        if (Game())
        { 
            UpdateLeaderboardBTN();
        }
        GameObject homeObj = GameObject.Find("HomeBtn");
        UIEventListener.Get(homeObj).onClick = onClick_Main;

        UIEventListener.Get(controlsToggleButton).onClick = onClickGameOver_ControlsToggle;
        UpdateControlsToggleLabel();

        if (GameState.IsVRMode())
        {
            controlsToggleButton.SetActive( true );
        }

        // Demo builds show the remaining lives on the reset button, and show the infinite-lives
        // marker when the remote setting equals 1.
        if (IAPManager.IsLimitedDemo())
        {
            resetBtnLabel.text = GameState.Instance().mDemoLives.ToString();

            if (RaceTheSunRemoteSettings.GetInt("SpecialUnlimitedLives") == 1)
                m_InfiniteLives.SetActive(true);
            else
                m_InfiniteLives.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the play-again button only after ActivatePlayAgainBtn has found it active; otherwise
    /// it returns null.
    /// </summary>
    public override GameObject GetDefaultSelectedButton()
	{
        if (showPlayAgain)
            return playAgainBtn;
        return null;
	}
}
