/*
 * Runs the game's main launch menu. DoStartupInit shows a splash screen with UI input disabled,
 * and FadeOutSplashScreen later turns input back on and starts the news feed. OnSplashScreenDone
 * then destroys the splash and clears showingLaunchScreen. UpdateMenuButtons rebuilds the main
 * button list from the demo-lives state. It runs on enable, after login and after every ad result,
 * and its clicks open other screens through NGUIManager. The status label is refreshed through the
 * static UpdateStatusMessage, and the news, version-check and newsletter paths report back through
 * NGUIManager dialogs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CylelinCore.Newsfeed;
using System;
using System.Text;
using UnityEngine.Networking;

/// <summary>
/// Acts as the LatestNewsListener passed to NewsFetcher.Get, so NewsFetcher calls OnNewsRetrieved
/// and OnNewsFailed on this screen.
/// </summary>
public class NGUIScreen_Launch : NGUIScreen_Base, LatestNewsListener
{
	/// <summary>
	/// Stays true from startup until OnSplashScreenDone destroys the splash object.
	/// </summary>
	public static bool		  showingLaunchScreen = true;
	/// <summary>
	/// Saved under "acceptedTerms" when the player accepts the terms.
	/// </summary>
	public static int		  PRIVACY_VERSION	  = 2;

	public GameObject 		modeButtonPrefabObject;
	public GameObject		editorModeButton;
	public GameObject		unityLogo;
	public NGUI_ListPopulator	latestNewsList;
	public NGUI_ListPopulator	modeList;
	public GameObject		modeListContainerGrid;
	public GameObject 		splashScreen;
	public UILabel			splashScreenLabel;
	public UILabel			mPlayLabel;
	public GameObject 		privacyScreen;
	public UIButton 		privacy;
	public UIButton 		datasettings;
	public UIButton 		terms;
	public UIButton 		acceptTerms;
	private bool			urlOpened;
	public UILabel			statusLabel;
	private bool			initialized;
	private bool 			newsFetched;
    private bool			checkedVersion;
	public UILabel 			fetchingNewsLabel;
	/// <summary>
	/// Runs parallel to the rows of latestNewsList: entry i holds the click URL of news item i and
	/// is looked up by row name in OnNewsItemClicked.
	/// </summary>
	public string []		newsClickURLs;
	public GameObject		rightPanelMarker;
	public GameObject		leftAnchor;
	public GameObject		newsRootObj;
	public UITexture 		introtextureGUI;
	/// <summary>
	/// Seconds the C key has been held without a dialog open.
	/// </summary>
	private float			holdInputResetTime;
	public UIButtonKeys 	gamerTextBtnKeys;
	public UILabel			gamerText;
	public UIGrid			panelCenteringGrid;
    public UI_Newsfeed mNewNewsFeed;
    /// <summary>
    /// Adds each frame's time while C is held with no dialog active. Releasing C, or a dialog
    /// opening, sets it back to zero. At 60 fps the reset fires on the frame the total first passes
    /// 3 seconds, about 181 frames in.
    /// </summary>
    void Update()
	{
		if (Input.GetKey (KeyCode.C) && !NGUIManager.Instance().DialogIsActive())
		{
			holdInputResetTime += Time.deltaTime;
			if (holdInputResetTime > 3f)
			{
				RTSInput.ResetAllInputs ();
				NGUIManager.Instance().Dialog("Notice.", "Input bindings have been reset. Bindings can be configured in Options screen.", DialogType.OK);
				return;
			}
		}
		else
		{
			holdInputResetTime = 0;
		}
	}

	void NotifyResolutionChange()
	{
	}

	/// <summary>
	/// Activates the object first because Unity cannot start a coroutine on an inactive GameObject.
	/// </summary>
	public void DoStartupInit()
	{
		
		gameObject.SetActive(true);
		StartCoroutine(DoSplashScreenSequence());
		UpdateMenuButtons();		
	}

	public override void OnEnable()
	{
		// Puts NGUI in controller-style navigation so menu items are picked by selection rather
		// than by pointer.
		UICamera.currentScheme = UICamera.ControlScheme.Controller;
		NotifyResolutionChange();
		UpdateStatusMessage();
		UpdateMenuButtons();
		initialized = true;
		base.OnEnable();
	}

	void OnClickAcceptTerms(GameObject go)
	{
		// Saves the terms version the player agreed to. News fetching waits until acceptance, so
		// the feed is started here.
		SaveGame.SetInt ("acceptedTerms", PRIVACY_VERSION);
		SaveGame.Save (false, false, false);
		privacyScreen.SetActive (false);
        mNewNewsFeed.FetchNews();
        mNewNewsFeed.gameObject.SetActive(true);
	}

	void OpenUrl(string url)
	{
		urlOpened = true;
		Application.OpenURL(url);
	}

	void OpenDataPrivacyUrl(GameObject go)
	{
        // Resolves the data privacy URL asynchronously, then calls OpenUrl with it or OnFailure
        // with a reason.
        UnityEngine.Analytics.DataPrivacy.FetchPrivacyUrl(OpenUrl, OnFailure);
	}

	void OnFailure(string reason)
	{
		Debug.LogWarning(string.Format("Failed to get data privacy url: {0}", reason));
	}

	void onClickTerms(GameObject go)
	{
		Application.OpenURL ("http://studio.example/terms-of-use/");
	}

	void OnClickPrivacy(GameObject go)
	{
		Application.OpenURL ("http://studio.example/privacy/");
	}

	/// <summary>
	/// Loops forever, stepping the splash label from "Loading." to "Loading....." with one dot per
	/// second and then starting again. It ends only when the coroutine is stopped or the object is
	/// disabled.
	/// </summary>
	IEnumerator AnimateLoadingLabel()
	{

		var sb = new StringBuilder (10);

		for (;;)
		{
			// Clears the builder so the same buffer is reused on each pass.
			sb.Length = 0;
			sb.Append ("Loading");

			for (int i = 0; i < 5; i++)
			{
				
				sb.Append (".");
				splashScreenLabel.text = sb.ToString ();
				yield return new WaitForSeconds(1.0f);
			}
		}
	}

	IEnumerator DoSplashScreenSequence()
	{
        mNewNewsFeed.gameObject.SetActive(false);
        if (unityLogo != null)
			unityLogo.SetActive (false);
		UICamera.disableInput = true;	// input is enabled when we fade out slash screen
		// Waits one frame before the splash object is activated.
		yield return null;
		if (splashScreen != null)
			splashScreen.SetActive(true);
		splashScreenLabel.text = "Tip: Game controllers are supported.\n Hold 'C' on main menu to reset all inputs.";
	}

	/// <summary>
	/// Undoes the input lock set in DoSplashScreenSequence and starts the news feed that was hidden
	/// during the splash. It then fires the "SplashScreen_Fade" code event and lets NGUIManager
	/// auto-select a button.
	/// </summary>
	public void FadeOutSplashScreen()
	{
        mNewNewsFeed.FetchNews();
        mNewNewsFeed.gameObject.SetActive(true);
        UpdateStatusMessage ();
		StopCoroutine ("AnimateLoadingLabel");
		if (Debug.isDebugBuild)
			Debug.Log ("Fading out splash screen..");
		UICamera.disableInput = false;
        NGUIManager.ActivateCodeEvent ("SplashScreen_Fade");
		NGUIManager.Instance ().DoAutoSelect ();
	}
		
	public void OnSplashScreenDone()
	{
		Destroy (splashScreen);
		showingLaunchScreen = false;
	}

	/// <summary>
	/// Turns each NewsItem into the Hashtable form the list populator reads, with headline, text
	/// and image keys, and stores its click URL at the same index.
	/// </summary>
	public void OnNewsRetrieved(List<NewsItem> newsItems)
	{
        fetchingNewsLabel.gameObject.SetActive(false);
        newsFetched = true;
        
		newsClickURLs = new string[newsItems.Count];
		// gotta convert to Hashtable since that's what NGUI_ListPopulator expects. Ugly but only done once.
		List<Hashtable> allData = new List<Hashtable>();
		for (int i = 0; i < newsItems.Count; i++)
		{
			Hashtable entry = new Hashtable();
			
			entry["headline"] = newsItems[i].title;
			entry["text"] = newsItems[i].description;
			entry["image"] = newsItems[i].imageURL;
			newsClickURLs[i] = newsItems[i].clickURL;
			allData.Add(entry);
		}
        latestNewsList.SetListData(allData);
        
        // With no items the news panel is hidden and the centering grid is repositioned so the
        // remaining panels center again.
        if (newsItems.Count == 0)	 {
			newsRootObj.SetActive(false);
			panelCenteringGrid.Reposition();
		}
    }

	public void OnNewsLoadedImage(int newsItemIndex, Texture2D image)
	{
	}

	public void OnNewsFailed(string errorCode)
	{
        fetchingNewsLabel.gameObject.SetActive(true);
        fetchingNewsLabel.text = "Couldn't Load News.";
	}

	public void OnNewsItemClicked(GameObject obj)
	{
		// Each news row's GameObject name is its index, so a name that is not an integer makes
		// int.Parse throw.
		int index = int.Parse (obj.name);
		if (newsClickURLs != null)
		{
			if (newsClickURLs.Length > index && newsClickURLs[index] != null)
			{
				RaceTheSunHUD.DoOpenURL(newsClickURLs[index]);
			}
		}
	}

	
	/// <summary>
	/// With a GameState, starts an asynchronous fetch whose results come back through
	/// OnNewsRetrieved or OnNewsFailed. The fetcher is then parented under the persistent object
	/// root. Without a GameState, it fills the list with one hard-coded sample entry.
	/// </summary>
	void PopulateNewsList()
	{
		GameState game = Game();
		List<Hashtable> allData = new List<Hashtable>();
		string sku = "rts";	// ugh, short sku name is our public-facing ID
		string mobileOsCode = GameState.GetSkuCode();
		if (game != null)
		{
			fetchingNewsLabel.gameObject.SetActive(true);
			fetchingNewsLabel.text = "Loading News...";
			NewsFetcher.Get("http://news.studio.example/LatestNews/News.php", sku, mobileOsCode, 10.0f, this);
			NewsFetcher.Instance().gameObject.transform.parent = GameState.Instance().persistentObjectRoot;
		}
		else
		{
			Hashtable entry = new Hashtable();
			
			entry["headline"] = "BIG NEWS ITEM!";
			entry["text"] = "Hey, here's some really big news! Did you guys know Race The Sun is coming in August?!";
			entry["image"] = "http://images.example/racethesunscreenshot.png";
			allData.Add(entry);
			latestNewsList.SetListData(allData);
		}
	}

	public void OnServerDateUpdated()
	{
		UpdateStatusMessage();
	}

	/// <summary>
	/// Each entry carries a localized button label and the click delegate that the list populator
	/// assigns to its row.
	/// </summary>
	void AddButtonData(List<Hashtable> allData, string buttonKey, UIEventListener.VoidDelegate callback)
	{
		Hashtable entryData;
		entryData = new Hashtable();	// don't create a new gameobject.. for now. We already create them at design time.
		entryData["buttonName"] = StringManager.GetString (buttonKey, true);
		entryData["OnClick"] = callback;
		allData.Add(entryData);

	}

	/// <summary>
	/// Builds five entries in this order: play, ship, store, options and exit. In a limited demo
	/// with no lives left, the play slot uses the "menu_ad" label but still calls
	/// OnClickedPlayButton, which then opens the upsell screen.
	/// </summary>
	public void UpdateMenuButtons()
	{

		int showQuit = 1; // always has quit option
		RaceTheSunHUD.IsDemo ();

		// main items:
		List<Hashtable> allData = new List<Hashtable>(8);

        if (GameState.Instance().mDemoLives <= 0 && IAPManager.IsLimitedDemo())
        {
            AddButtonData(allData, "menu_ad", OnClickedPlayButton);
        }
        else
        {
            AddButtonData(allData, "menu_play", OnClickedPlayButton);
        }       

		AddButtonData(allData, "menu_ship", OnClickedPlayerShipButton);
		AddButtonData(allData, "menu_store", OnClickedStoreButton);

		AddButtonData (allData, "menu_options", OnClickedOptionsButton);

		if (showQuit != 0)
			AddButtonData(allData, "menu_exit", OnClickedQuitButton);

		modeList.SetListData(allData);

		if (gamerTextBtnKeys.gameObject.activeSelf) // platform supports user profile or gamer tags:
		{
			// Append a keyselect on bottom button item -> profile
			UIButtonKeys profileButton = modeList.transform.GetChild(modeList.transform.childCount - 1).GetComponent<UIButtonKeys>();
			// Links the last list button and the gamer-tag button to each other so up and down
			// navigation moves between them.
			profileButton.onDown = gamerTextBtnKeys.gameObject;
			gamerTextBtnKeys.onUp = profileButton.gameObject;

			// Removed before it is added, so repeated refreshes attach OnProfileClicked only once.
			UIEventListener.Get (gamerTextBtnKeys.gameObject).onClick -= Platform.OnProfileClicked;
			UIEventListener.Get (gamerTextBtnKeys.gameObject).onClick += Platform.OnProfileClicked;
			
		}
	}

	void OnClickedStoreButton(GameObject obj)
	{
		NGUIManager.Instance ().screen_Store.EnableScreen ();
	}

	void OnClickGameCenterButton(GameObject obj)
	{		
	}

	/// <summary>
	/// Returns the first child of the container grid, or null when the grid has no children.
	/// </summary>
	public override GameObject GetDefaultSelectedButton()
	{
		if (modeListContainerGrid.transform.childCount > 0)
			return modeListContainerGrid.transform.GetChild (0).gameObject;
		
		Debug.Log ("NGUIScreen_Launch.GetDefaultSelectedButtion returning null!");
		return null;
	}

	void OnClickedPlayerShipButton(GameObject sourceObj)
	{
		NGUIManager.Instance().screen_Player.EnableScreen();
	}

	void ModWorldLaunched()
	{
		NGUIManager.Instance().DialogClose ();
	}

	void ModWorldDownloadFailed(string failReason)
	{
		NGUIManager.Instance().Dialog(StringManager.GetString ("promptHdr_Failed", true), failReason, DialogType.OK);
	}

	/// <summary>
	/// When the device has no network connection, the fake ad dialog is shown instead, with the
	/// same completion callback.
	/// </summary>
	public void OnClick_WatchAd(GameObject src)
	{
		
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			AdManager.ShowRewaredAd (new AdManager.AdCallback (AdFinished));
		} else {
            NGUIManager.FakeAdDialog(new AdManager.AdCallback(AdFinished));
        } 	
	}

	/// <summary>
	/// On success, demo lives are refilled to GameState.LIVES and saved along with the current time
	/// in ticks. On failure the fake ad dialog opens again with this same callback. In both cases
	/// the menu is rebuilt so the play label matches the new lives count.
	/// </summary>
	void AdFinished(bool success, string error)
	{
		if (success)
		{
			GameState.Instance().mDemoLives = GameState.LIVES;
			PurchaseInventorySave.SetInt ("DemoLives", GameState.Instance ().mDemoLives);
			SaveGame.SetLong ("lifeSaveTime", System.DateTime.Now.Ticks);
			SaveGame.Save (false, false);
		}
        else
        {
            NGUIManager.FakeAdDialog(new AdManager.AdCallback(AdFinished));
        }
		UpdateMenuButtons ();
	}

    void OnClickedPlayButton(GameObject sourceObj)
	{
        // Refreshes the demo lives count before the check below reads it.
        GameState.Instance().SetupDemoLives();
        if (GameState.Instance().mDemoLives <= 0 && IAPManager.IsLimitedDemo())
        {
            NGUIManager.Instance().screen_Upsell.EnableScreen();
            return;
        }

        mNewNewsFeed.gameObject.SetActive(false);
        CylelinAnalytics.StartPlaying();
		WorldInfo mode = GameState.Instance().FindGameModeByFilename("Basic");
		// The callback hides this screen once the game mode has been entered.
		GameState.Instance().EnterGameMode(mode, null, () => { gameObject.SetActive(false); } );
	}

	void OnClickedEditorButton(GameObject sourceObj)
	{
		NGUIManager.Instance().screen_Worlds.EnableScreenWithMode(WorldBrowseMode.LevelEditor);
	}

	void OnClickedUserWorldsButton(GameObject sourceObj)
	{
		NGUIManager.Instance().screen_Worlds.EnableScreenWithMode(WorldBrowseMode.UserWorlds);
	}

	void OnClick_VisitWorkshop(GameObject obj)
	{
	}

	void OnClickedOptionsButton(GameObject sourceObj)
	{
		NGUIManager.Instance().screen_Options.EnableScreen();
	}

	void OnClickedQuitButton(GameObject sourceObj)
	{
		StartCoroutine(DoQuitSequence());
	}

	IEnumerator DoQuitSequence()
	{
		// Waits half a second before quitting.
		yield return new WaitForSeconds(0.5f);
		Application.Quit();
	}		

	public void NotifyLoginChange()
	{
		UpdateStatusMessage();
	}

	/// <summary>
	/// Static so other code can call it without a reference to the screen. The coroutine is hosted
	/// on GameState, so this screen does not have to be active for it to run.
	/// </summary>
	public static void UpdateStatusMessage(float delay = 0f)
	{
		NGUIScreen_Launch launchScreen = NGUIManager.Instance().screen_Launch;
		GameState.Instance().StartCoroutine(launchScreen.UpdateStatusMsgDelayed(delay));

	}

	/// <summary>
	/// Builds the label as the platform message, ". " if that message is non-empty, then "
	/// Version:" and Application.version. If the platform is not initialized, only the version part
	/// is shown.
	/// </summary>
	IEnumerator UpdateStatusMsgDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		string platformMsg = "";

		if (GameState.Instance() != null && Platform.IsInitialized())
		{
			platformMsg = Platform.GetStatusMessage();

			if (platformMsg.Length > 0)
				platformMsg += ". ";
		} else
			Debug.LogWarning("UpdateStatusMsgDelayed called while platform not initialized.");

		string build = Application.version;	
		string savingTxt = "";
		statusLabel.text = platformMsg + " Version:" + build + savingTxt;
	}

	public void LoginFinished()
	{
		UpdateMenuButtons();
	}

	/// <summary>
	/// Runs three steps in order: it loads news or hides the news panel, then waits for the version
	/// check, then waits for the save-reset notice.
	/// </summary>
	IEnumerator PostLoginDialogs()
	{
		bool fetchingErr = false;

		if (!newsFetched && Platform.SupportsLatestNews() && Platform.IsSignedIn() == true && !fetchingErr)
		{
			PopulateNewsList();
		}
		else
		{
			Debug.Log("No latest news");
			newsRootObj.SetActive(false);
		}

        Debug.Log("Checking for new version...");
        yield return StartCoroutine(CheckForNewVersion());

        Debug.Log("Finished version check. Checking save file version...");
        yield return StartCoroutine(CheckFileSaveReset());
	}

	IEnumerator CheckFileSaveReset()
	{
		if (SaveGame.saveVersionWasReset)
		{
			NGUIManager.Instance().Dialog(StringManager.GetString ("promptHdr_SaveFileReset", true), StringManager.GetString("promptMsg_SaveFileReset", true), DialogType.OK);
			// Blocks the sequence until the player dismisses the dialog.
			while (NGUIManager.Instance().DialogIsActive())
				yield return null;
		}
	}

	IEnumerator CheckForNewVersion()
	{
		GameState game = Game();
		// Stops at once when there is no GameState or checkedVersion is already set.
		if (!game || checkedVersion)
			yield break;

		// Shows a wait dialog with no buttons and polls the GameState flag each frame until the
		// update check finishes, then closes the dialog.
		NGUIManager.Instance().Dialog(StringManager.GetString ("promptHdr_CheckUpdate", true), StringManager.GetString("promptMsg_Wait", true), DialogType.NO_BUTTONS);
		game.StartCoroutine(game.CheckForGameUpdate());
		while (!game.bFinishedVersionCheck)
		{
			yield return null;
		}
		NGUIManager.Instance().DialogClose();

		if (game.bNewVersionAvailable)
		{
			// If a newer version exists, choosing OK opens the account page. The coroutine then
			// waits until the dialog is no longer drawn.
			NGUIManager.Instance().Dialog(StringManager.GetString ("promptHdr_Update", true), StringManager.GetString("promptMsg_Update", true), DialogType.OK_CANCEL, 
				new GenericDialogMessage(delegate { RaceTheSunHUD.DoOpenURL("http://www.studio.example/my-account"); }), null);
			while (NGUIManager.DrawingDialog())
			{
				yield return null;
			}
		}
				
		
	}

	public void OnNewsLetterBtn()
	{
		NGUIManager.Instance().DialogWithInput ("Newsletter", "Enter your email to sign up for our newsletter", true, true, OnNewsletterOK);
	}

	/// <summary>
	/// Shows a wait dialog and posts the address in the background.
	/// </summary>
	string OnNewsletterOK(string email)
	{
		NGUIManager.Instance().Dialog("Newsletter", "Please wait...", DialogType.NO_BUTTONS);
		StartCoroutine(SendNewsLetterSignup(email));

		return "";  // close dialog
	}

	IEnumerator SendNewsLetterSignup(string email)
	{

		WWWForm form = new WWWForm();
		form.AddField("email", email);
		form.AddField("list", "NEWSLETTER_LIST_ID");
		form.AddField("boolean", "true");
		form.AddField("referrer", "gamelink://racethesunmobile");

		var www = UnityWebRequest.Post (" https://studio.example/sendy/subscribe", form);
		www.downloadHandler = new DownloadHandlerBuffer ();

		yield return www.Send();

		NGUIManager.Instance().DialogClose();

		if (www.isNetworkError)
		{
			Debug.Log(www.error);
			NGUIManager.Instance().Dialog("Newsletter", "Error: " + www.error, DialogType.OK);
		}
		else
		{	
			if (www.downloadHandler.text != "1")
			{
				Debug.Log(www.downloadHandler.text);
				NGUIManager.Instance().Dialog("Newsletter", "Error: " + www.downloadHandler.text, DialogType.OK);
			}
			else
			{
				Debug.Log("Form upload complete! " + www.error);
				NGUIManager.Instance().Dialog("Newsletter", "Thanks for subscribing, check your email to confirm your subscription.", DialogType.OK);
			}
		}
		// Releases the request's native resources once the result has been handled.
		www.Dispose();
		yield return null;
	}

	public void OnDiscordBtn()
	{
		Application.OpenURL ("https://chat.example/invite");
	}

	public void OnTwitterBtn()
	{
		Application.OpenURL ("https://social.example/studio");
	}

	public void OnFacebookBtn()
	{
		Application.OpenURL ("https://friends.example/studio/");
	}

	public void OnCreditsBtn()
	{
		NGUIManager.Instance().screen_Credits.EnableScreen();
	}

	public void OnMoreGameBtn()
	{
		Application.OpenURL ("https://www.studio.example");
	}

    /// <summary>
    /// The news feed is shown only while this screen is the topmost one, and NotifyNotTopmost hides
    /// it again.
    /// </summary>
    public override void NotifyBecameTopmost()
    {
        base.NotifyBecameTopmost();
        mNewNewsFeed.gameObject.SetActive(true);
    }

    public override void NotifyNotTopmost()
    {
        base.NotifyNotTopmost();
        mNewNewsFeed.gameObject.SetActive(false);
    }
}
