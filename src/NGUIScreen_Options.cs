/*
 * Runs an options menu screen. When enabled, it loads the current audio, quality, resolution,
 * vsync, cloud-save and controller settings into UI widgets and wires click handlers. While the
 * screen is open, volume, quality level, controller profile and key bindings take effect right
 * away, but resolution and fullscreen changes wait until exit. OnScreenExit applies the pending
 * video settings, stores the toggles through SaveGame, rebuilds the movement axes and has the game
 * object serialize its options. Key rebinding runs as a coroutine that waits while cInput scans,
 * with the back button disabled until Update sees the next Escape or MenuBack release.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class NGUIScreen_Options : NGUIScreen_Base
{
    /// <summary>
    /// Static, so the FPS counter state outlives any one screen instance; ToggleFPSDisplay flips it
    /// and shows or hides the counter to match.
    /// </summary>
    public static bool m_FPSDisplay = false;

    public UISlider musicVolume;
    public UISlider fxVolume;
    public UIButton LogInOutButton;
    public UILabel LogInOutLabel;
    public UILabel cameraModeLabel;
    public UIButton ResetButton;
    public UIButton DataPrivacyButton;
    public UIToggle disableCloudSaves;
    public UILabel disableCloudSavesLabel;
    public UIToggle mQualityToggle;
    public GameObject mRestorePurchase;
    public UIButton backBtn;
    public UILabel controllerNameLabel;
    public UILabel controllerProfileLabel;

    public UIGrid generalButtonGrid;

    public UIScrollView masterScrollView;
    public GameObject scrollBar;

    /// <summary>
    /// Counts presses of the hidden button; every third press toggles the FPS display and sets the
    /// count back to zero, and EnableScreen also clears it.
    /// </summary>
    int m_SecretButtonPressCount = 0;

    public GameObject page_General;
    public GameObject page_Visuals;
    public GameObject page_Controls;

    #region variables

    //VIDEO
    Resolution[] allValidResolutions;
    /// <summary>
    /// Static cache that ValidQualityLevels fills on first use from QualitySettings.names, so every
    /// instance shares the same list.
    /// </summary>
    static string[] allValidQualitySettings;
    /// <summary>
    /// Parallel to allValidProfileIDs: the same index names and identifies one controller profile.
    /// </summary>
    string[] allValidProfileNames;
    string[] allValidProfileIDs;

    /// <summary>
    /// Set only by the resolution arrows; OnScreenExit calls Screen.SetResolution only when this is
    /// true.
    /// </summary>
    bool resolutionChanged = false;
    bool qualityChanged = false;

    public UILabel resolutionLabel;
    public UILabel qualityLabel;
    public UIToggle fullscreenCheck;
    public UIToggle disableVSyncCheck;

    int currentResolution = 0;
    /// <summary>
    /// Static so the static SetMobileHighQualityMode can set it as well as the instance handlers.
    /// </summary>
    static int currentQualitySetting =0;
    /// <summary>
    /// ClickAssignButton0/1 parse each list row's object name as an integer index into this array,
    /// so changing its order changes which action a row rebinds.
    /// </summary>
    static string[] ButtonNames = new string[] { "Action", "MenuAction", "MenuBack", "Left", "Right", "Up", "Down", "Pause", "MenuPageLeft", "MenuPageRight", "Screenshot", "CameraToggle" };

    int currentControllerProfile = 0;

    //CONTROLS
    public NGUI_ListPopulator inputButtonList;
    
    
    /// <summary>
    /// Set when a privacy URL is opened in the browser and cleared when the application regains
    /// focus.
    /// </summary>
    bool urlOpened;
    #endregion

    #region methods
	// Use this for initialization
	void Start () {
	}

    string[] ValidQualityLevels()
    {
        if (allValidQualitySettings == null)
        {
            allValidQualitySettings = QualitySettings.names;
        }
        return allValidQualitySettings;
    }

    /// <summary>
    /// Searches linearly for the current Screen.width/height; for example, if 1920x1080 sits at
    /// index 5, the index becomes 5. With no match it logs a warning and falls back to 0 without
    /// changing the label. It needs allValidResolutions to be set first.
    /// </summary>
    void FindCurrentResolution()
    {
        currentResolution = -1;
        int screenWidth = Screen.width;
        int screenHeight = Screen.height;
        for(int i=0; i< allValidResolutions.Length; i++)
        {
            if (allValidResolutions[i].width == screenWidth && allValidResolutions[i].height == screenHeight)
            {
                currentResolution = i;
                break;
            }
        }
        if (currentResolution == -1)
        {
            Debug.LogWarning("Error: Couldn't determine current resolution in settings. Resolution: " + screenWidth + "x" + screenHeight);
            currentResolution = 0;
            return;
        }
        resolutionLabel.text = allValidResolutions[currentResolution].width + "x" + allValidResolutions[currentResolution].height;
        UpdateCurrentResolution(currentResolution);
    }

    /// <summary>
    /// No bounds check here; the arrow handlers keep the index in range by wrapping.
    /// </summary>
    void UpdateCurrentResolution(int index)
    {
        currentResolution = index;
        resolutionLabel.text = allValidResolutions[currentResolution].width + "x" + allValidResolutions[currentResolution].height;
    }



    public override void EnableScreen()
    {
        base.EnableScreen();
        scrollBar.SetActive(true);
        InitializeInputList();

        // Assigning with = replaces any earlier handler, so enabling the screen again does not
        // stack click handlers.
        UIEventListener.Get(ResetButton.gameObject).onClick = OnClickReset;

        UIEventListener.Get(DataPrivacyButton.gameObject).onClick = OpenDataPrivacyUrl;
        DataPrivacyButton.gameObject.SetActive(false);

        //VIDEO
        resolutionChanged = false;
        // Cleared on every entry, so only changes made during this visit get applied on exit.
        qualityChanged = false;

        GameOptions options = Game().mOptions;

        musicVolume.value = options.mMusicVolume;
        fxVolume.value = options.mSfXVolume;

        UIEventListener.Get(LogInOutButton.gameObject).onClick = onClickLogInOut;
        UpdateLogInOutBtn();

        EventDelegate.Add(musicVolume.onChange, MusicVolumeChanged);
        EventDelegate.Add(fxVolume.onChange, SFXVolumeChanged);
        disableCloudSaves.gameObject.SetActive(Platform.SupportsSaveToCloud());

        generalButtonGrid.Reposition();

        currentQualitySetting = SaveGame.GetInt("Quality", 0);
        currentQualitySetting = 0;
        // Picks the engine's active quality level when it lies within the named levels, otherwise
        // 0; for example, active level 2 of six names gives 2. UpdateCurrentQuality then applies
        // and stores it.
        for (int i = 0; i < ValidQualityLevels().Length; ++i)
        {
            if (QualitySettings.GetQualityLevel() == i)
            {
                currentQualitySetting = i;
                break;
            }
        }
        UpdateCurrentQuality(currentQualitySetting);
        mQualityToggle.gameObject.SetActive(false);

        mRestorePurchase.SetActive(false);

        // Must be assigned before FindCurrentResolution, which indexes this array.
        allValidResolutions = Screen.resolutions;
        FindCurrentResolution();

        fullscreenCheck.value = Screen.fullScreen;
        // Both toggles are stored as the ints 1 or 0 and read back the same way on exit.
        disableVSyncCheck.value = SaveGame.GetInt("disable_vsync", 0) == 1;
        disableCloudSaves.value = SaveGame.GetInt("disable_cloud_save", 0) == 1;
        //CONTROLS
        SetupControllerProfiles();
        UpdateControllerProfileAndLabel();

        m_SecretButtonPressCount = 0;
    }

    /// <summary>
    /// Maps highQuality to quality index 0 and anything else to 1. With save, it goes through the
    /// options screen instance, which clamps, applies and stores "Quality". Without save, only the
    /// static index changes, and OnScreenExit later uses it for the vsync choice. Bloom is
    /// reinitialized in both cases.
    /// </summary>
    public static void SetMobileHighQualityMode(bool highQuality, bool save)
    {
        if (highQuality)
        {
            currentQualitySetting = 0;
        }
        else
        {
            currentQualitySetting = 1;
        }
        if (save)
        {
            NGUIManager.Instance().screen_Options.UpdateCurrentQuality(currentQualitySetting);
        }
            


        GameState.Instance().InitBloom();
    }
    void OnFailure(string reason)
    {
        Debug.LogWarning(String.Format("Failed to get data privacy url: {0}", reason));
    }
    void OpenUrl(string url)
    {
        urlOpened = true;
        Application.OpenURL(url);
    }

    void OpenDataPrivacyUrl(GameObject obj)
    {
        // Fetches the URL asynchronously: OpenUrl runs on success and OnFailure receives the
        // reason otherwise.
        UnityEngine.Analytics.DataPrivacy.FetchPrivacyUrl(OpenUrl, OnFailure);
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // Data Privacy will kick us to the web browser and then back to landing
        // Check if we opened a url and regain focus
        if (hasFocus && urlOpened)
        {
            urlOpened = false;
        }
    }

    void ControlTabActivated()
    {
        InitializeInputList();
    }

    // Initialize control configuration
    void SetupControllerProfiles()
    {
        // Index 0 is taken as the default until UpdateControllerProfileAndLabel matches the active
        // profile ID.
        allValidProfileNames = ControllerProfiles.GetAllProfileHumanReadableNames();
        allValidProfileIDs = ControllerProfiles.GetAllProfileIDs();
        currentControllerProfile = 0; //the default
    }

    /// <summary>
    /// Links up/down navigation for a two-column list. The first row points up to the container's
    /// onUp, each later row points up to the row before, each earlier row's empty onDown points to
    /// the next row, and the last row points down to the container's onDown. Each row needs
    /// children named btn_0 and btn_1.
    /// </summary>
    public void SetupKeys()
    {
        //set up up/down navigation in button grid
        UIKeyNavigation container = inputButtonList.gameObject.GetComponent<UIKeyNavigation>();
        if (container != null)
        {

            Transform center = inputButtonList.transform;
            int count = center.childCount;

            GameObject lastBtn0 = container.onUp;
            GameObject lastBtn1 = container.onUp;
            
            UIKeyNavigation lastBtn0Nav = (lastBtn0 != null) ? lastBtn0.GetComponent<UIKeyNavigation>() : null;
            // Both columns start from the same navigation object, so on the first row column 0
            // sets its onDown and the column 1 check then finds it already set.
            UIKeyNavigation lastBtn1Nav = lastBtn0Nav;
            for (int i = 0; i < count; i++)
            {
                GameObject currBtn0 = center.GetChild(i).Find("btn_0").gameObject;
                GameObject currBtn1 = center.GetChild(i).Find("btn_1").gameObject;
                UIKeyNavigation currBtn0Nav = currBtn0.GetComponent<UIKeyNavigation>();
                UIKeyNavigation currBtn1Nav = currBtn1.GetComponent<UIKeyNavigation>();
                if (currBtn0Nav != null && currBtn1Nav != null)
                {
                    //up
                    currBtn0Nav.onUp = lastBtn0;
                    currBtn1Nav.onUp = lastBtn1;
                    //down
                    if (lastBtn0Nav != null && lastBtn0Nav.onDown == null) {
                        lastBtn0Nav.onDown = currBtn0;
                    }
                    if (lastBtn1Nav != null && lastBtn1Nav.onDown == null) {
                        lastBtn1Nav.onDown = currBtn1;
                    }
                    //last item
                    if (i == count - 1)
                    {
                        currBtn0Nav.onDown = container.onDown;
                        currBtn1Nav.onDown = container.onDown;
                    }
                }

                // Advances even when a row lacks navigation components; the previous-button
                // references then become null, and the next row's onUp gets null.
                lastBtn0Nav = currBtn0Nav;
                lastBtn0 = (currBtn0Nav != null) ? currBtn0Nav.gameObject : null;
                lastBtn1Nav = currBtn1Nav;
                lastBtn1 = (currBtn1Nav != null) ? currBtn1Nav.gameObject : null;
            }
        }
    }

    /// <summary>
    /// JoystickButton3 is forbidden while MenuAction or MenuBack is being rebound and allowed again
    /// for any other action; the setting stays in cInput until the next call.
    /// </summary>
    public void SetupForbiddenKeys(string action)
    {
        if (action == "MenuAction" || action == "MenuBack")
        {
            cInput.ForbidKey(KeyCode.JoystickButton3);
        }
        else
        {
            cInput.UnforbidKey(KeyCode.JoystickButton3);
        }
    }

    public void ClickAssignButton0(GameObject source)
    {
        int actionIndex = int.Parse(source.transform.parent.gameObject.name);
        SetupForbiddenKeys(ButtonNames[actionIndex]);
        // Slot 1 belongs to the btn_0 column; ChangeKey starts cInput's key scan, and
        // DoInputBinding waits for it to finish.
        cInput.ChangeKey(ButtonNames[actionIndex], 1);
        UILabel label = source.transform.Find("label").gameObject.GetComponent<UILabel>();
        StartCoroutine(DoInputBinding(source, actionIndex, 1, label));
    }

    public void ClickAssignButton1(GameObject source)
    {
        int actionIndex = int.Parse(source.transform.parent.gameObject.name);
        SetupForbiddenKeys(ButtonNames[actionIndex]);
        // Same as ClickAssignButton0 but for slot 2, the btn_1 column.
        cInput.ChangeKey(ButtonNames[actionIndex], 2);
        UILabel label = source.transform.Find("label").gameObject.GetComponent<UILabel>();
        StartCoroutine(DoInputBinding(source, actionIndex, 2, label));
    }

	public void UpdateCurrentQuality (int idx)
	{
		// Clamps to the named levels; for example, with six names, 9 becomes 5 and -1 becomes 0.
		// The level is applied immediately and stored under "Quality".
		idx = Mathf.Clamp (idx, 0, ValidQualityLevels ().Length - 1);

		currentQualitySetting = idx;
		QualitySettings.SetQualityLevel (idx);
		qualityLabel.text = ValidQualityLevels () [idx];

		SaveGame.SetInt ("Quality", idx);
	}


    public void UpdateLogInOutBtn()
    {
        // Records focus before the button is deactivated, so selection can move to ResetButton
        // rather than stay on an inactive object.
        bool btnWasSelected = (NGUIManager.SelectedObject() == LogInOutButton.gameObject);

        bool showLogInOutBtn = false;
        LogInOutButton.gameObject.SetActive(showLogInOutBtn);
        String placeholder = "Sign In";

        if (Platform.IsSignedIn() == true)
        {
            placeholder = "Sign Out";
        }

        if (!showLogInOutBtn && btnWasSelected)
        {
            NGUIManager.SetSelectedObject(ResetButton.gameObject);
        }

        LogInOutLabel.text = placeholder;
    }

    public override void OnScreenExit()
    {
        base.OnScreenExit();

        //Video resolution/quality/fullscreen
        if (resolutionChanged)
        {
            // Uses the index chosen with the arrows during this visit.
            int width = allValidResolutions[currentResolution].width;
            int height = allValidResolutions[currentResolution].height;

            Debug.Log("Attempting to set resolution to: " + width + "x" + height);
            Screen.SetResolution(allValidResolutions[currentResolution].width, allValidResolutions[currentResolution].height, fullscreenCheck.value);

            Resolution newResolution = Screen.currentResolution; 
            Debug.Log("Resolution after change: " + newResolution.width + "x" + newResolution.height);
        }
        else if (fullscreenCheck.value != Screen.fullScreen)
        {
            Screen.fullScreen = fullscreenCheck.value;
        }
        //reset res on re-entry
        FindCurrentResolution();
        if (qualityChanged)
        {
            QualitySettings.SetQualityLevel(currentQualitySetting);
        }

        // Vsync is off when quality index 0 is active or the checkbox is ticked; for example,
        // index 2 unticked gives vSyncCount 1.
        QualitySettings.vSyncCount = (currentQualitySetting == 0 || disableVSyncCheck.value) ? 0 : 1;

        SaveGame.SetInt("disable_cloud_save", disableCloudSaves.value ? 1 : 0);
        SaveGame.SetInt("disable_vsync", disableVSyncCheck.value ? 1 : 0);

        //remove custom input - no way to edit atm
        cInput.SetAxis("Horiz", "Left", "Right");
        cInput.SetAxis("Vert", "Down", "Up");

        //send stuff to controller for new button values
        RTSInput.UpdateUIControllerStrings();
        
        if (Game())
        {
            Game().SerializeOptions(save: true);

            // Single common function to apply the saved settings when this menu is dismissed
            Game().SettingsSaved();
        }

        // Refreshes NGUI's key inputs after the bindings may have changed.
        NGUIManager.Instance().SetNGUIKeyInputs();
    }

    void OnClickReset(GameObject obj)
    {
        // For a player below level 1, OK in the dialog forces level 1 and Cancel moves on to the
        // full reset prompt; otherwise the reset prompt shows directly.
        int maxLevel = 1;
        if (maxLevel > GameState.Instance().mStats.Level)
        {
            NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_Question"), string.Format(StringManager.GetString("promptMsg_ReturnToLevel"), maxLevel), DialogType.OK_CANCEL,
                                          () => { ResetToLevel(maxLevel); },
                                          () => { OnValidateReset(); });
        }
        else
        {
            OnValidateReset();
        }
    }

    void OnValidateReset()
    {
        // Only confirming runs ResetDialogYES; cancelling does nothing more.
        NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_ResetProgress"), StringManager.GetString("promptMsg_ResetWarning"), DialogType.OK_CANCEL,
                                        ResetDialogYES);
    }

    void ResetToLevel(int level)
    {
        GameState.Instance().mStatsLogic.ForceToLevelWithObjectives(GameState.Instance().mStats, level);
    }

    void ResetDialogYES()
    {
        if (Game())
        {
            Game().mStatsLogic.ResetAllStats(Game().mStats);
            // Started on the game object, so the sync keeps running independently of this screen's
            // coroutines.
            Game().StartCoroutine(Game().SyncLocalHighscoresWithLeaderboard(true));
            // In debug builds or the editor, holding LeftShift while confirming also resets the
            // purchase inventory save.
            if (Debug.isDebugBuild || Application.isEditor)  
            {
                if ( Input.GetKey( KeyCode.LeftShift ) ) 
                {
                    PurchaseInventorySave.DebugReset();                    
                }
            }
            DailyCollectibles.Load();
        }
    }
    void onClickLogInOut(GameObject obj)
    {
        if (Platform.IsSignedIn() == true)
        {
            Platform.SignOut();
            // Only signing out refreshes here; signing in runs as a coroutine from Platform.
            StartCoroutine(UpdateLogInOutBtn_Deferred());
        }
        else
        {
            StartCoroutine(Platform.SignIn());
        }
    }
    IEnumerator UpdateLogInOutBtn_Deferred()
    {
        yield return null; // Skip one frame so that Social.localUser updates to the correct value.
        yield return null;
        UpdateLogInOutBtn();
    }

    /// <summary>
    /// Notifies the login change.
    /// </summary>
    public void NotifyLoginChange()
    {
        UpdateLogInOutBtn();
    }

    void MusicVolumeChanged()
    {
        // UIProgressBar.current is the slider that raised onChange; the value is applied to the
        // audio at once and kept in the options, which OnScreenExit serializes.
        float value = UIProgressBar.current.value;
        Game().mMusicGenerator.SetMusicVolume(value);
        Game().mOptions.mMusicVolume = value;
    }
    
    void SFXVolumeChanged()
    {
        float value = UIProgressBar.current.value;
        Game().mMusicGenerator.SetSfxVolume(value);
        Game().mOptions.mSfXVolume = value;
    }

    //Video - settings
    void onClickResolution_Next()
    {
        // Wraps forward; for example, with four resolutions index 3 becomes 0.
        currentResolution = (currentResolution + 1) % allValidResolutions.Length;
        UpdateCurrentResolution(currentResolution);
        resolutionChanged = true;
    }

    void onClickResolution_Prev()
    {
        currentResolution--;
        if (currentResolution < 0)
        {
            // Wraps backward from 0 to the last resolution.
            currentResolution = allValidResolutions.Length - 1;
        }
        UpdateCurrentResolution(currentResolution);
        resolutionChanged = true;
    }

    public void OnClickToggleQuality()
    {
        SetMobileHighQualityMode(mQualityToggle.value, true);
    }

    void onClickQuality_Next()
    {
		currentQualitySetting = (currentQualitySetting + 1) % ValidQualityLevels().Length;
		UpdateCurrentQuality(currentQualitySetting);
		// Wraps like the resolution arrows and applies at once; the flag makes OnScreenExit set
		// the level again.
		qualityChanged = true;
    }

    void onClickQuality_Prev()
    {
		currentQualitySetting--;
		if(currentQualitySetting < 0)
		{
			currentQualitySetting = ValidQualityLevels().Length -1;
		}
		UpdateCurrentQuality(currentQualitySetting);
		qualityChanged = true;
    }

    //Controls - bindings
    public override GameObject GetDefaultSelectedButton()
    {
        return musicVolume.gameObject;
    }

    public void InitializeInputList()
    {
        // Builds one row per action that cInput defines, holding its localized name and the glyphs
        // for binding slots 1 and 2 in the current profile. Undefined actions are skipped, and
        // SetupKeys then relinks navigation for the new rows.
        ControllerProfile profile = RTSInput.CurrentProfile();
        //initialize data for list
        List<Hashtable> listData = new List<Hashtable>();
        for (int i = 0; i < ButtonNames.Length; ++i)
        {
            if (cInput.IsKeyDefined(ButtonNames[i]))
            {
                Hashtable data = new Hashtable();
                data["action"] = StringManager.GetString("InputName_" + ButtonNames[i]);
                string keyName1 = cInput.GetText(ButtonNames[i], 1);
                string keyName2 = cInput.GetText(ButtonNames[i], 2);
                data["button_0"] = ControllerProfiles.GetUIImageForProfile(profile, keyName1, false);
                data["button_1"] = ControllerProfiles.GetUIImageForProfile(profile, keyName2, true);
                listData.Add(data);
            }
        }
        inputButtonList.SetListData(listData);
        SetupKeys();
    }

    void SetBackBtnEnabled(bool enable)
    {
        backBtn.enabled = enable;
        // The button's special key binding component is disabled too, so its key shortcut also
        // stops working.
        backBtn.gameObject.GetComponent<NGUI_SpecialKeyBinding>().enabled = enable;
    }

    /// <summary>
    /// Disables back, shows the placeholder and disables the button's collider so it cannot be
    /// clicked again. It clears selection, then polls each frame until cInput stops scanning, shows
    /// the new key's glyph and restores the button and selection. backBtnDisabled stays true, so
    /// Update re-enables back on the next Escape or MenuBack release.
    /// </summary>
    IEnumerator DoInputBinding(GameObject sourceButton, int actionIndex, int buttonIndex, UILabel label)
    {
        SetBackBtnEnabled(false);
        backBtnDisabled = true;
        
        NGUIManager.ActivateCodeEvent("ActivateStandardDialog");
        label.text = "[Press Key...]";
        sourceButton.GetComponent<Collider>().enabled = false;

        sourceButton.SendMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
        NGUIManager.SetSelectedObject(null);
        while (cInput.scanning)
            yield return null;
        string keyName = cInput.GetText(ButtonNames[actionIndex], buttonIndex);
        label.text = ControllerProfiles.GetUIImageForProfile(RTSInput.CurrentProfile(), keyName, true);
        backBtnDisabled = true;
        sourceButton.GetComponent<Collider>().enabled = true;
        sourceButton.SendMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
        //Recover last highlighted
        NGUIManager.SetSelectedObject(sourceButton);
        NGUIManager.ActivateCodeEvent("DeactivateStandardDialog");
    }
    bool backBtnDisabled = false;

    /// <summary>
    /// Clears the flag first so Update does not start this twice, then waits two frames before
    /// re-enabling the back button.
    /// </summary>
    IEnumerator ReEnableBackButton()
    {
        Debug.Log("Re-enabling back button...");
        backBtnDisabled = false;
		yield return null;
        // Sometimes we need an extra frame ?
        yield return null;
        SetBackBtnEnabled(true);
    }

    void Update()
    {
        // Holding L and U together opens the level-up input dialog; the active-dialog check stops
        // it from reopening every frame while held.
        if (Input.GetKey(KeyCode.L) && Input.GetKey(KeyCode.U) && !NGUIManager.Instance().DialogIsActive())
        {
            OnClickLevelup(null);
        }

        if (Input.GetKeyUp(KeyCode.Escape) && backBtnDisabled)
        {
            StartCoroutine(ReEnableBackButton());
        }
        else if (cInput.GetKeyUp("MenuBack") && backBtnDisabled)
        {
            StartCoroutine(ReEnableBackButton());
        }

        //update label in case tilde key used to return controller to default/user setting
        UpdateControllerName();
    }
    void OnClickLevelup(GameObject source)
    {
        GameState game = GameState.Instance();

        NGUIManager.Instance().DialogWithInput("LEVEL UP", "Please enter your desired player level. Use responsibly :)", true, true,
        (input) =>
        {
            int newLevel = 0;
            // Input that does not parse as an integer leaves the level unchanged; a valid level is
            // forced, saved and confirmed in a dialog.
            if (Int32.TryParse(input, out newLevel))
            {
                game.mStatsLogic.ForceToLevelWithObjectives(game.mStats, newLevel);
                SaveGame.Save();
                NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_Finished"), "Level set to: " + game.mStats.Level, DialogType.OK);


            }
            return "";
        }
        );
    }

    public void UpdateControllerName()
    {
        string newName = ControllerProfiles.GetPlayerJoystickName();
        controllerNameLabel.text = "Controller Detected: " + newName;
    }

    public void UpdateControllerProfileAndLabel()
    {
        // Starts at 0 and takes the matching index of the active profile ID; without a match, the
        // first profile's name is shown.
        currentControllerProfile = 0;
        string activeProfileID = RTSInput.CurrentProfileID();
        for (int i = 0; i < allValidProfileIDs.Length; ++i)
        {
            if (activeProfileID == allValidProfileIDs[i])
            {
                currentControllerProfile = i;
            }
        }
        controllerProfileLabel.text = allValidProfileNames[currentControllerProfile];
    }

    void SetControllerProfile(int newIdx)
    {
        //update ui
        currentControllerProfile = newIdx;
        // Applies the profile by ID, then re-derives the index and label from RTSInput before
        // rebuilding the binding list.
        RTSInput.SetControllerProfile(allValidProfileIDs[currentControllerProfile]);
        UpdateControllerProfileAndLabel();

        RTSInput.UpdateUIControllerStrings();
        InitializeInputList();
    }

    public void onClickProfile_Next()
    {
        // Wraps forward through the profiles; onClickProfile_Prev wraps from 0 to the last.
        currentControllerProfile = (currentControllerProfile + 1) % allValidProfileNames.Length;
        SetControllerProfile(currentControllerProfile);
    }

    public void onClickProfile_Prev()
    {
        currentControllerProfile--;
        if (currentControllerProfile < 0)
        {
            currentControllerProfile = allValidProfileNames.Length - 1;
        }
        SetControllerProfile(currentControllerProfile);
    }

    public void OnClick_ResetController()
    {
        // After resetting every input, the profile label, controller strings and binding list are
        // refreshed from the new state.
        RTSInput.ResetAllInputs();
        UpdateControllerProfileAndLabel();
        RTSInput.UpdateUIControllerStrings();
        InitializeInputList();
    }

    public void onClick_CameraToggle()
    {
        // Switches between Default and FirstPerson; any other mode is left unchanged, though the
        // label is still refreshed.
        CameraMode currentMode = GameState.Instance().currentCameraMode;
        if (currentMode == CameraMode.Default)
        {
            Game().currentCameraMode = CameraMode.FirstPerson;
        }
        else if (currentMode == CameraMode.FirstPerson)
        {
            Game().currentCameraMode = CameraMode.Default;
        }
        UpdateCameraModeLabel();
    }

    void UpdateCameraModeLabel()
    {
        // Skips the update when no label is assigned; modes other than the two named ones leave
        // the text unchanged.
        if (cameraModeLabel)
        {
            if (Game().currentCameraMode == CameraMode.Default)
            {
                cameraModeLabel.text = "Default";
            }
            else if (Game().currentCameraMode == CameraMode.FirstPerson)
            {
                cameraModeLabel.text = "First Person";
            }
        } 
    }

    public void OnClickRestorePurchases()
    {
        IAPManager.RestorePurchases(OnRestorePurchaseComplete);
    }

    void OnRestorePurchaseComplete(bool success, string error)
    {
        if (success)
        {
            NGUIManager.Instance().Dialog("Success", "Purchases Restored", DialogType.OK);
            // The restore button is hidden only after a successful restore; on failure the error
            // text is shown in a dialog.
            mRestorePurchase.SetActive(false);
        }
        else
        {
            NGUIManager.Instance().Dialog("Error", error, DialogType.OK);
        }
    }

    public void OnClickSecretButton()
    {
        m_SecretButtonPressCount++;

        if(m_SecretButtonPressCount == 3)
        {
            m_SecretButtonPressCount = 0;
            ToggleFPSDisplay();
        }
    }

    void ToggleFPSDisplay()
    {
        m_FPSDisplay = !m_FPSDisplay;
        NGUIManager.Instance().fpsCounter.gameObject.SetActive(m_FPSDisplay);
    }
	#endregion
}
