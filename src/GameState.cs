/*
 * Acts as the scene-wide controller for the game: it runs the startup load sequence, loads worlds,
 * starts and ends rounds, and moves the player into and out of portal worlds. Start launches
 * DoLoadSequence, which sets up the UI, VR, saves, platform and world data, then shows the launch
 * screen. EnterGameMode loads a world and calls StartRound, which sets state to GS_Playing. Death,
 * restart or cleared regions route back through RoundEnd, NotifyPlayerRestart or the portal return
 * sequence. Every state change goes through SetGameState, and other code reaches this object
 * through the cached Instance() lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;
using Firebase.TestLab;

public class GameState : MonoBehaviour
{
    #region Variables
    public static bool ShouldUseOculus	= false;

    public const string		IOS_APP_STORE_LINK = "http://studio.example/racethesun/";

    public Transform mPlayerStartPoint = null;

    [NonSerialized]
    public Player mPlayer = null;

    [NonSerialized]
    public CurrentRoundStats roundStats = null;
    [NonSerialized]
    public CameraMode currentCameraMode;
    [NonSerialized]
    public IOSTouchMode currentIOSTouchMode = IOSTouchMode.TouchArea;

    public TestLabManager testLabManager;

    // Automated testing info
    public bool mAutoTest = false;
    public float mAutoTestStart = 0f;
    public string mAutoTestPath = null;


	public static int AUTOTEST_TIME = 60;
    public GameObject GoogleAnalyticsObjPrefab;
    GameObject GoogleAnalyticsObj;

    public PlayerStats mStatsLogic;
    
    public int mDefaultLives = 3;
    public int mDefaultStartLives = 3;
    /// <summary>
    /// Refill delay used by SetupDemoLives: once lives reach zero, they refill this many minutes
    /// after the stored lifeSaveTime.
    /// </summary>
    public static int LIVE_RESET_MINUTES = 30;
    /// <summary>
    /// Filled from remote settings in SetupDemoLives, not from the serialized
    /// mDefaultLives/mDefaultStartLives fields. LIVES is the refill amount and START_LIVES is the
    /// default for a save that has no DemoLives entry.
    /// </summary>
    public static int LIVES { get; private set;}
    public static int START_LIVES { get; private set;}
    public int mDemoLives;
	/// <summary>
	/// A value of zero or more replaces the date code in GetDateSeed. -1 means use the date code.
	/// StartTestGameLoop sets it to 42 so automated runs pick the same content every time.
	/// </summary>
	public int FixedSeed = -1;

    public static int LAYER_BUILDINGS = 10;
    public static int LAYER_GROUND = 12;
    public static int LAYER_CLOUDS = 14;
    public static int LAYER_GUISHIP = 17;
    public static int LAYER_NO_COLLISION = 18;
	
	
    public static string VersionString = "1.51";

    /// <summary>
    /// Set once, at the very end of DoLoadSequence, after the splash screen has faded.
    /// </summary>
    public static bool loadSequenceDone = false;

    /// <summary>
    /// Callback type for EnterGameMode's success and failure hooks. It takes no arguments, so
    /// callers capture any state they need in the closure.
    /// </summary>
    public delegate void OnFinishLoading();

    [NonSerialized]
    public PlayerCurrentStats mStats = null;
    /// <summary>
    /// GetRotationPct maps the sun pivot's Z euler angle into the range between these two angles.
    /// </summary>
    public float mMaxSunAngle = 0;
    public float mMinSunAngle;

    private SunPivot mSunPivot = null;
    public SunPivot sunPivot
    {
        get { return mSunPivot; }
        set { mSunPivot = value; }
    }

    /// <summary>
    /// Set in EnterGameModeDelayed when a built-in world's file name contains "Apocalypse". Read
    /// through IsApocalypseMode.
    /// </summary>
    private bool bPlayingApocalypseMode = false;

    public AudioClip mAudio_GameOver = null;


    private int mRoundsPlayedThisSession = 0;
    private int RoundsPlayedThisSession 
    {
        get { return mRoundsPlayedThisSession; }
        set { mRoundsPlayedThisSession = value; }
    }


    private bool disableLightFX = false;

    /// <summary>
    /// Time.time at which CheckDailyServerInfoUpdate may next test the countdown. It is pushed 30
    /// seconds ahead on each check.
    /// </summary>
    private float mNextServerTimeUpdate = 0;
    private bool waitingForServerInfo;

    public static bool ShouldInitVROnStartup = false;
    public CurrentGameState mCurrentState;

    /// <summary>
    /// Milliseconds left in the current daily period as reported by the server. -1 means no server
    /// info has arrived yet, and GetWorldTimeLeftMS passes that sentinel straight through.
    /// </summary>
    private long todaysWorldTimeLeftMS = -1;

    /// <summary>
    /// Keyed by the world's file name and filled once at startup by PreLoadWorldDefs for every
    /// optimized-load mode. EnterGameModeDelayed reads it instead of reloading the definition.
    /// </summary>
    private Dictionary<string, WorldDefinition> preloadedWorldDefs = new Dictionary<string, WorldDefinition>();

    public WorldSpawnManager mSpawnManagerPrefab;
    public GameObject groundPrefab;
    public SunPivot SunPivotPrefab;

    private WorldSpawnManager mSpawnManager;
    public WorldSpawnManager spawnManager
    {
        get { return mSpawnManager; }
        set { mSpawnManager = value; }
    }

    public MusicGenerator mMusicGeneratorPrefab;
    public MusicGenerator mMusicGenerator;

    public GameObject mHorizonRoot;
    public GameObject mHorizon;
    public GameObject mGroundObject = null;
    public GameObject spawnErrorPrefab = null;


    public Player[] mPlayerPrefab;

    public GameObject[] mTrailPrefabs = null;
    public PurchasableItemLibrary mItemLibrary = null;

    /// <summary>
    /// Time.time when todaysWorldTimeLeftMS was received. GetWorldTimeLeftMS subtracts the time
    /// elapsed since then.
    /// </summary>
    public float timeLeftFetchedTime = 0;

    public DateTime m_GlobalResetTime;

    /// <summary>
    /// Set in Start to this object's parent transform. Platform and the music generator are
    /// parented here.
    /// </summary>
    [NonSerialized]
    public Transform persistentObjectRoot;

    public Transform spawnTemplateObjRoot;

    private GameObject ParseInitializer;

    /// <summary>
    /// The world loaded by EnterGameModeDelayed. ExitWorldCleanup cleans it up and sets it to null.
    /// </summary>
    [NonSerialized]
    public WorldDefinition worldDef;
    /// <summary>
    /// Name of the additively loaded optimized scene. ExitWorldCleanup hands it to
    /// ReturedToMenuCleanup so that scene gets unloaded, then clears it.
    /// </summary>
    private string loadedWorldSceneName;

    public RaceTheSunHUD mHudTemplate;

    private GameObject NGUICam;

    private NGUIManager guiManager;

    public bool bNewVersionAvailable = false;
    public bool bFinishedVersionCheck = false;

    public GameObject objectPreviewPrefab = null;

    public GameEventAssetLibrary mAssetLibrary;

    public WorldEditor editorPrefab = null;
    public WorldEditor editor = null;
    const string emailDontAskKey = "email_dontask";


    /// <summary>
    /// Both screenshot paths are built fresh on each read from Application.persistentDataPath, so
    /// they always point into the platform's writable data folder.
    /// </summary>
    public static string ENDGAME_SCREENSHOT_PATH
    {
        get
        {
            return Application.persistentDataPath + "/endgame.png";
        }
    }

    public static string LEVELUP_SCREENSHOT_PATH
    {
        get
        {
            return Application.persistentDataPath + "/levelup.png";
        }
    }

    private Vector3 mCameraStartPos;
    private Quaternion mCameraStartRot;
    public Transform cameraStartTransform;

    /// <summary>
    /// QualitySettings.shadowDistance as captured in InitWorldObjects. StartRound restores it at
    /// every round start.
    /// </summary>
    private float shadowDistanceDefault;
    private float ShadowDistanceDefault { get { return shadowDistanceDefault; } }

    /// <summary>
    /// Set in InitDirectories during the load sequence, and null before that. USER_WORLD_DIR starts
    /// out equal to the default user folder.
    /// </summary>
    public static string CACHED_WORLD_DIR;
    public static string USER_WORLD_DIR;
	public static string BUILTIN_WORLD_DIR = "./Assets/Resources/Worlds/";

	public static string STEAM_CLOUD_DIR = "STEAMCLOUD";
	public static string USER_DEFAULT_WORLD_DIR = "";

    public GameObject primaryCamera;
    public Transform primaryCameraRoot;

    public GameObject VRUICamera;
    public GameObject vrRearViewBlock;
    #endregion

    //list of available game types
    #region Serialized Strings
    //---------------------------
    public List<LocalWorldData> mAllGameTypes;
    //---------------------------    
    #endregion

    //list of available portal worlds
    #region Serialized Strings
	public List<WorldInfo> mLocalPortalWorlds = null;
    #endregion

    /// <summary>
    /// Start-stage and editor parameters for the next world load. GotoLaunchScreen treats a
    /// non-null fileName here as a request to reopen the editor.
    /// </summary>
    private GameEnvironmentOverride gameOverrideParms;
    public GameEnvironmentOverride overrideParms
    {
        get { return gameOverrideParms; }
        set { gameOverrideParms = value; }
    }

    public GameOptions mOptions = new GameOptions();

    #region Serialized GameObjects
    //Intro
    [NonSerialized]
    public GameObject introBuilding;
    public TextMesh introTitleText;
    public GameObject OculusObjPrefab = null;

    public GameObject floatingTextPrefab;

    #endregion


    [NonSerialized]
    public GameObject OculusLeftCam;

    /// <summary>
    /// The last non-portal world entered. Portal loads leave it unchanged, so highscore and
    /// leaderboard checks and portal returns still refer to the world the round began in.
    /// </summary>
    [NonSerialized]
    public WorldInfo currentMasterWorldInfo;

    /// <summary>
    /// Portal world data copied from server info whenever the server supplies one.
    /// </summary>
    [NonSerialized]
    private ModWorldData portalWorldData = null;

    /// <summary>
    /// Non-null only while a round is inside a portal world. It holds the master world and the
    /// region to return to, and both RegionClearedShouldContinue and NotifyPlayerRestart branch on
    /// it.
    /// </summary>
    [NonSerialized]
    private SavedWorldState portalSaveWorldState = null;

    [NonSerialized]
    public AppleTVControlsToggle currentAppleTVControlsToggle = AppleTVControlsToggle.TiltToSteer;

    // Level up cheat - type L, O, V, E in quick succession
    KeyCode[] levelUpCheat = new KeyCode[4] {KeyCode.L, KeyCode.O, KeyCode.V, KeyCode.E};
    
    [NonSerialized]
    public CurrentServerInfo serverInfo = null;

    [NonSerialized]
    public bool inPortalWorld = false;
    [NonSerialized]
    public bool returningFromPortalWorld = false;
    

    /// <summary>
    /// Per-round key/value store. StartRound clears it, and GetGameVar returns null for a missing
    /// key.
    /// </summary>
    [NonSerialized]
    private Dictionary<string, object> gameVars = new Dictionary<string, object>();

    [NonSerialized]
    private VRManager vrManager;

    private bool gotLeaderboardScores;

    private static bool useTestParseApp;
    private static bool initializedParse;

    /// <summary>
    /// Unity entry point. The only work started here is the long-running DoLoadSequence coroutine.
    /// </summary>
    void Start()
    {
        Debug.Log("GameState.Start() called. Time: " + Time.realtimeSinceStartup);

        //changing resolution in Windows triggers resetting of of fullscreen mode... this is the work-around that fixes it (untested below 1366x768 res, mitigated in Launch.cs)
        if (Screen.fullScreen == false && Application.platform == RuntimePlatform.WindowsPlayer)
            Screen.SetResolution(Screen.width, Screen.height, false);



        // Must be set before DoLoadSequence runs InitPlatform and SpawnMusicGenerator, which
        // parent their objects under this transform.
        persistentObjectRoot = transform.parent;

        StartCoroutine(DoLoadSequence());
    }

    /// <summary>
    /// Restores the demo life count from the purchase save and refills it when the player is out of
    /// lives and the timer has expired. It does not write the refilled value back; StartRound and
    /// AddLives persist lives.
    /// </summary>
    public void SetupDemoLives()
    {
		LIVES = RaceTheSunRemoteSettings.GetInt("LIVES");
		START_LIVES = RaceTheSunRemoteSettings.GetInt("START_LIVES");
        mDemoLives = PurchaseInventorySave.GetInt("DemoLives", START_LIVES);

        // lifeSaveTime holds DateTime ticks written by StartRound and AddLives. A missing key
        // reads as 0, which is year 1 plus 30 minutes, so a save with no timestamp counts as
        // already expired.
        DateTime refillTime = new DateTime(SaveGame.GetLong("lifeSaveTime", 0)).AddMinutes(LIVE_RESET_MINUTES);

        // Refill only when both conditions hold. For example, 0 lives saved at 12:00 refills at
        // any load after 12:30; 1 life left is never topped up here.
        if (mDemoLives <= 0 && DateTime.Now > refillTime)
        {
            mDemoLives = LIVES;
        }
    }
    

    //-----------
    #region Native Functions
    
    //-----------

    public static string GetiPhoneDocumentsPath()
    {
        // Strip "/Data" from path
        string path = Application.dataPath.Substring(0, Application.dataPath.Length - 5);

        // Strip application name
        path = path.Substring(0, path.LastIndexOf('/'));
        // Strips five characters for "/Data", then the last path segment, then appends Documents.
        // For example, "/a/b/App.app/Data" becomes "/a/b/App.app", then "/a/b", and the method
        // returns "/a/b/Documents".
        return path + "/Documents";
    }

    #endregion //-------------Native Functions

    /// <summary>
    /// Linear search over mAllGameTypes comparing localFile.name exactly, so case matters. Returns
    /// the first match, or null if no mode has that name.
    /// </summary>
    public WorldInfo FindGameModeByFilename(string filename)
    {
        for (int i = 0;i < mAllGameTypes.Count;i++)
        {
            LocalWorldData localInfo = mAllGameTypes[i];

            if (localInfo.localFile.name == filename)
                return localInfo;
        }
        return null;
    }

    /// <summary>
    /// Rebuilds both world lists from scratch on each call. The capacities passed to the
    /// constructors are only initial sizes: the game-type list ends with eight or nine entries
    /// depending on the Zen check, and the portal list with five.
    /// </summary>
    public void InitializeGameModeList()
    {
        mAllGameTypes = new List<LocalWorldData>(7);
        mAllGameTypes.Add(new LocalWorldData("Race The Sun", "Steer your solar craft towards the sunset. Avoid shadows and darkness, and maximize points!", "Basic", BUILTIN_WORLD_DIR, true, true, true, ItemID.Undefined, true));
        bool zenModeEnabled = true;

        // The Zen mode entry is added when the platform reports it as owned; debug builds add it
        // regardless.
        ItemOwnershipState wasZenBought = Platform.GetItemOwnershipStatus("Zen");

        if (wasZenBought != ItemOwnershipState.Owned && Debug.isDebugBuild == false)
            zenModeEnabled = false;

        if (zenModeEnabled)
            mAllGameTypes.Add(new LocalWorldData("Sunrise DLC", "Zone out in this special mode. No setting sun, no leaderboard - Just endless, relaxing flight.", "Zen", BUILTIN_WORLD_DIR, true, true, false, ItemID.Undefined, true));

        bool debug = Debug.isDebugBuild;
        bool enableInternal = debug;
        mAllGameTypes.Add(new LocalWorldData(
            "Shared Events", 
            "", 
            "SharedEvents", 
            BUILTIN_WORLD_DIR, 
            false, 
            true,
            true, 
            ItemID.Undefined,
            false));

        // These portal-world entries take their extra flags from debug-build and editor checks,
        // unlike the always-on entries above and below.
        mAllGameTypes.Add(new LocalWorldData("The Void", "The default portal world.", "Void", BUILTIN_WORLD_DIR, enableInternal, Application.isEditor, false, ItemID.Undefined, true));
        
        mAllGameTypes.Add(new LocalWorldData("Sky City", "Portal world", "skycity", BUILTIN_WORLD_DIR, enableInternal, Application.isEditor, false, ItemID.Undefined, true));
        
        mAllGameTypes.Add(new LocalWorldData("Undersea", "Portal world", "fish", BUILTIN_WORLD_DIR, enableInternal, Application.isEditor, false, ItemID.Undefined, true));
        
        mAllGameTypes.Add(new LocalWorldData("Mysterious Forest", "Portal world", "trees", BUILTIN_WORLD_DIR, enableInternal, Application.isEditor, false, ItemID.Undefined, true));
        mAllGameTypes.Add(new LocalWorldData("Sunrise", "Portal world", "SunrisePortal", BUILTIN_WORLD_DIR, enableInternal, Application.isEditor, false, ItemID.Undefined, true));

        mAllGameTypes.Add(new LocalWorldData("Credits", "Playable Race The Sun credits", "Credits", BUILTIN_WORLD_DIR, true, true, false, ItemID.Undefined, true));


        //INIT PORTAL WORLDS
	    mLocalPortalWorlds = new List<WorldInfo>(6);
        // Fallback pool for PortalWorldFailed, which indexes it by date seed modulo its count.
        // Adding or reordering entries changes which world each date code picks.
        mLocalPortalWorlds.Add(new LocalWorldData("The Void", "", "Void", BUILTIN_WORLD_DIR, false, false, false, ItemID.Undefined, true));
        mLocalPortalWorlds.Add(new LocalWorldData("Sky City", "", "skycity", BUILTIN_WORLD_DIR, false, false, false, ItemID.Undefined, true));
        mLocalPortalWorlds.Add(new LocalWorldData("Undersea", "", "fish", BUILTIN_WORLD_DIR, false, false, false, ItemID.Undefined, true));
        mLocalPortalWorlds.Add(new LocalWorldData("Mysterious Forest", "", "trees", BUILTIN_WORLD_DIR, false, false, false, ItemID.Undefined, true));
        mLocalPortalWorlds.Add(new LocalWorldData("Sunrise", "", "SunrisePortal", BUILTIN_WORLD_DIR, false, false, false, ItemID.Undefined, true));
    }

    public void SetAnalyticsEnabled(bool enabled)
    {
        // Right now all platforms use the same analytics.
    }

    public void SettingsLoaded()
    {
        // Do nothing!
    }

    /// <summary>
    /// Reads send_stats from the just-saved settings and forwards it. SetAnalyticsEnabled currently
    /// does nothing with the value.
    /// </summary>
    public void SettingsSaved()
    {
        // Disable ' send stats'
        SetAnalyticsEnabled(SaveGame.GetInt("send_stats", 0) == 1);
    }

    /// <summary>
    /// Runs every frame whether or not the game is paused. It keeps the VR rear-view block on the
    /// camera, polls controllers, ticks the playtime counter, handles debug keys in debug builds,
    /// and checks cheat input.
    /// </summary>
    public void Update()
    {
	    // The block is moved to the main camera's position each frame so it stays on the viewer.
	    if (vrRearViewBlock)
		    vrRearViewBlock.transform.position = Camera.main.transform.position;
    		
        // Controller hot-plug detection runs on every 30th frame rather than every frame, about
        // twice a second at 60 fps.
        if (Time.frameCount % 30 == 0)
            RTSInput.TestHotPlug();
        
        // Update current playing stats
        CylelinAnalytics.UpdatePlaytime();


        bool enableDebugInput = false;
        // Debug shortcuts fire only in debug builds, and are skipped while a UI input field has
        // focus so typing does not trigger them.
        if ((Debug.isDebugBuild || enableDebugInput) && !UICamera.inputHasFocus)
        {
            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.M))
            {
                Instance().GotoLaunchScreen(true, true);
            }

            if (!UICamera.inputHasFocus && Input.GetKeyDown(KeyCode.R))
                SaveGame.DebugResetAll();

            if (mPlayer && mCurrentState == CurrentGameState.GS_Playing && Input.GetKeyDown(KeyCode.P))
            {
                mPlayer.NotifyEnteringPortal();
                EnterPortalWorld();
            }

            if (Input.GetKeyDown(KeyCode.H))
            {
                Debug.Log("toggling HUD");
                var uiCam = NGUIManager.Instance().gameObject.GetComponent<Camera>();
                if (uiCam)
                    uiCam.enabled = !uiCam.enabled;
            }
        }

        // Runs outside the debug-build check, so the cheat keys are read in every build.
        CheckCheatCodeInput();
    }

    public void GetCameraStartCoords(out Vector3 position, out Quaternion rotation)
    {
        position = mCameraStartPos;
        rotation = mCameraStartRot;
    }

    void InitLanguage()
    {
        StringManager.LoadStrings(SystemLanguage.English);
    }

    /// <summary>
    /// Allocates 20 × 1024 arrays of 1 KB each, about 20 MB, then drops the only reference. The
    /// managed heap grows once during loading and the memory becomes collectable.
    /// </summary>
    void InitGrowHeap()
    {
        int MB = 20; // number of MB to add to outDataSize and do acquire() with growAs=true
        int i;
        // The array size is MB × 1024 because each element is a 1 KB block.
        object[] pointers = new object[MB * 1024];

        for (i = 0; i < pointers.Length; i++)
            pointers[i] = new byte[1024]; // 1K to use 1MB of 'outDataSize'

        pointers = null;// clear 'local reference', allow 'byte' to be released

    }

    /// <summary>
    /// Sets up the user world folder and its cached-worlds subfolder under the user's documents
    /// folder, creating any that are missing, and points USER_WORLD_DIR at the user folder.
    /// </summary>
    void InitDirectories()
    {        // set up directory for user created levels
		string docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        // Falls back to Application.persistentDataPath when the documents folder does not exist on
        // this platform.
        if (!Directory.Exists(docPath))
        {
			// log, something is screwed up
			docPath = Application.persistentDataPath;

            Debug.Log("Couldn't find Documents directory for creating user levels, falling back to: " + docPath);
        }

        // Setup the base directory for user worlds, to include our game's root folder
		USER_DEFAULT_WORLD_DIR = Path.Combine(docPath, "RaceTheSunWorlds");

        // Setup the cached world directory
        CACHED_WORLD_DIR = Path.Combine(USER_DEFAULT_WORLD_DIR, "CachedCommunityWorlds");

        // Do any needed directory creation
		if (!Directory.Exists(USER_DEFAULT_WORLD_DIR))
        {
			Debug.Log("Creating user world directory: " + USER_DEFAULT_WORLD_DIR);
			Directory.CreateDirectory(USER_DEFAULT_WORLD_DIR);
            Debug.Log("..Done");
        }

        if (!Directory.Exists(CACHED_WORLD_DIR))
        {
            Debug.Log("Creating world cache directory");
            Directory.CreateDirectory(CACHED_WORLD_DIR);
            Debug.Log("..Done");
        }


		// USER_WORLD_DIR starts out equal to the default and is assigned only after both folders
		// exist.
		USER_WORLD_DIR = USER_DEFAULT_WORLD_DIR;

		Debug.Log("User World Directory: " + USER_WORLD_DIR);


    }

    /// <summary>
    /// One-time scene setup called from DoLoadSequence after saves are loaded. It must run before
    /// PreLoadWorldDefs and GotoLaunchScreen because it builds mAllGameTypes and creates the sun
    /// pivot that rounds rely on.
    /// </summary>
    private void InitWorldObjects()
    {        
        // Captured before any round changes shadow distance, so StartRound always resets to the
        // quality setting's own value.
        shadowDistanceDefault = QualitySettings.shadowDistance;
        Debug.Log("version: " + VersionString);
        
        introBuilding = GameObject.Find("introbuilding");    

        //Instantiate the HUD
        Instantiate(mHudTemplate);
        // The HUD is reached through its own Instance() right after instantiation, so Init runs on
        // the copy just created.
        RaceTheSunHUD.Instance().Init();

        // The camera's starting pose is cached here and handed out by GetCameraStartCoords.
        mCameraStartRot = cameraStartTransform.rotation;
        mCameraStartPos = cameraStartTransform.position;
    
        //Setup Bloom  
        InitBloom();

        // Instantiate SunPivot
        GameObject sunPivot = (GameObject)Instantiate(SunPivotPrefab.gameObject, Vector3.zero, SunPivotPrefab.transform.rotation);
        mSunPivot = sunPivot.GetComponent<SunPivot>();
        mSunPivot.Init();

        InitializeGameModeList();
	}

    /// <summary>
    /// Turns the primary camera's antialiasing off at quality level 0 and on at any other level. It
    /// is public so it can be re-run after the quality level changes.
    /// </summary>
    public void InitBloom()
    {
        BloomOptimized bloom = (BloomOptimized)primaryCamera.GetComponent("BloomOptimized");
        var antiAliasing = primaryCamera.GetComponent<Antialiasing>();
        // Unity quality levels are indexed from 0, so 0 is the lowest configured level.
        bool lowQualMode = QualitySettings.GetQualityLevel() == 0;

        if (antiAliasing)
        {
            antiAliasing.enabled = !lowQualMode;
        }
    }

    private void InitAudioSettings()
    {
        Debug.Log("Speaker mode: " + AudioSettings.speakerMode);

    }

 

    // MAIN LOAD SEQUENCE
	private IEnumerator DoLoadSequence()
    {
        // For checking load time
        float startTime = Time.realtimeSinceStartup;
        Debug.Log("Loading Race the Sun version: " + VersionString);
        
        // A previous run can leave timeScale at 0 if it ended while paused, so it is forced back
        // to normal speed before anything else.
        Time.timeScale = 1; //make sure this is enabled, crashing might make it leave it off
        // The main camera's field of view is recorded before any mode can change it; Player keeps
        // it as the default.
        Player.mCameraDefaultFOV = Camera.main.fieldOfView;

        RTSInput.InitializeInput();
        InitAudioSettings();

        // Initialize NGUI
        NGUICam = GameObject.Find("NGUICamera");
        if (NGUICam)
        {
            guiManager = NGUICam.GetComponent<NGUIManager>();
            // The GUI camera's AudioListener is removed so the scene is left with a single active
            // listener, as Unity expects.
            Destroy(guiManager.gameObject.GetComponent<AudioListener>());
            guiManager.Init();
        }

		// VR Stuff!
		if (UnityEngine.XR.XRSettings.enabled)
		{
			Debug.Log("Setting up VR...");
			yield return StartCoroutine(InitializeVRDevice());
            
            yield return new WaitForSeconds(0.5f);
		}
		else
			Debug.Log("VR is not enabled for this platform.");

        
		// Two empty frames let the VR or UI setup above render before the heavy save and platform
		// initialization.
		yield return null;
        yield return null;

        SetVRViewBlockEnabled(false);

        // Save systems are initialized before InitDirectories and InitPlatform, and both must be
        // ready before the platform load calls below fill them.
        SaveGame.Init();
        PurchaseInventorySave.Init();

        InitDirectories();

        InitParse();

        Debug.Log("Init Platform");

        InitPlatform();
        InitLanguage();
        InitGrowHeap(); //fake out can't find resource bug r:14104

        // IsSignedIn returns null while sign-in is still undecided, so this polls each frame until
        // the platform reports a definite result either way.
        while (Platform.IsSignedIn() == null)
        {
            yield return null;
        }

        // At this point, the user is signed in or signed out, so notify the launch screen
        NGUIManager.Instance().screen_Launch.LoginFinished();

        Dictionary<string, object> localData = null;
        // Waits for the platform's local load. The callback converts the key list into a
        // dictionary that both branches below use.
        yield return StartCoroutine(Platform.DoLoadLocal((SaveGame.SaveKeyValue[] keys) =>
            {
                localData = SaveGame.KeyListToDictionary(keys);
            }));

        
        Debug.Log("Current Resolution: " + Screen.currentResolution.width + "," + Screen.currentResolution.height + " Window size: " + Screen.width + "," + Screen.height);
        
        // Cloud saves are merged only when the platform supports them and the player has not set
        // disable_cloud_save. Otherwise, or when the online load fails, the local data alone is
        // loaded.
        if (Platform.SupportsSaveToCloud() && (SaveGame.GetInt("disable_cloud_save", 0) == 0))
        {
            Dictionary<string, object> onlineData = null;
            yield return StartCoroutine(Platform.DoLoadOnline((SaveGame.SaveKeyValue[] keys) =>
                {
                    // Save online data to onlineData our callback runs
                    onlineData = SaveGame.KeyListToDictionary(keys);
                    
                    //merge data
                    Dictionary<string, object> merged = SaveGame.MergeSaveDataDictionary(localData, onlineData);

                    // TESTING PURPOSES... DO NOT REMOVE!
                    object objr;
                    if (merged.TryGetValue(PlayerStatType.RoundsPlayed.ToString(), out objr))
                    {
                        Debug.Log(objr);
                    }

					// The merged dictionary is loaded in place of either side alone, so keys from
					// both sources end up in SaveGame.
					SaveGame.Load(merged);

                    Debug.Log("Loaded and merged online save file.");
                
                }, (string failReason) =>
				{
					Debug.Log("Didn't load cloud save. Reason: " + failReason);
                    // Couldn't load from cloud, just use the local save.
                    SaveGame.Load(localData);
                }));
        }
        else
        {
			// Reached when cloud save is unsupported or disabled, so SaveGame always gets loaded
			// from one of the three paths.
			SaveGame.Load(localData);
		}
        CylelinAnalytics.Enable();

        IAPManager.InitIAP();

        AdManager.InitAds();

        NGUIManager.Instance().screen_Launch.DoStartupInit();

        // Vsync is only ever turned off here. A saved value of 0 leaves the project's setting as
        // it is.
        if (SaveGame.GetInt("disable_vsync", 0) == 1)
        {
            QualitySettings.vSyncCount = 0;
        }


        FlippflyUser.Instance();

        InitWorldObjects();


		// Query DLC info
		yield return StartCoroutine(Platform.QueryDLCInfo());


		MovementManager.init();
		GameEventStateManager.Init();
        PreLoadWorldDefs();
        
        // Must come after InitWorldObjects and PreLoadWorldDefs, since it runs ExitWorldCleanup
        // and sets the launch state, and before the level browser is initialized.
        GotoLaunchScreen(false); //has to be initialized before init level browser
        CylelinAnalytics.StartSession(GetTriCount());

        //Clear stats, get machine info
        mStats = new PlayerCurrentStats();
        mStatsLogic.InitializeStats(mStats);

        if (mStats == null) Debug.LogError("GameState.mStats was null after initialization!");


        // Sync up high scores for all levelss up front
        Debug.Log("Syncing local highscores with leaderboard...");

        // Don't force resyncing the highscore for now
        yield return StartCoroutine(SyncLocalHighscoresWithLeaderboard(false));

        // Check for daily server info
        Debug.Log("Getting ServerInfo...");
        // Not waited on: OnServerInfoReceived or OnServerInfoFailed runs later, while the rest of
        // loading continues on local-clock data.
        StartCoroutine(Platform.GetServerInfo(OnServerInfoReceived, OnServerInfoFailed));

		// Loaded here from local data. OnServerInfoReceived loads it again once the server date is
		// known.
		DailyCollectibles.Load();

        Debug.Log("Loading options...");
        // Passing false reads the saved volumes into mOptions.
        SerializeOptions(false);
        
        SpawnMusicGenerator();
        mMusicGenerator.SetGameState(CurrentGameState.GS_LaunchScreen);

        WorldSpawnManager.StaticInit();

        RTSInput.UpdateUIControllerStrings();

        if (mStats == null) Debug.LogError("GameState.mStats was null at the end of DoLoadSequence()");

        RTSInput.TestForNewController();

        // Wait for splash screen duration...
        float timeDiff = (Time.realtimeSinceStartup - startTime);

        // Wait any additional time if we haven't shown the splash screen long enough
        float waitTime = 3 + 1 - timeDiff;
        // Keeps the splash screen up for at least four seconds in total. If loading took 2.5 s,
        // this waits 1.5 s; if it took 5 s, there is no wait.
        if (waitTime > 0)
            yield return new WaitForSeconds(waitTime);
        
        NGUIManager.Instance().screen_Launch.FadeOutSplashScreen();

        GameObject loadingBlock = GameObject.Find("LoadingCameraViewBlock");
        if (loadingBlock)
            Destroy(loadingBlock);

        System.Console.WriteLine("Load sequence done.");

        // Static, so any other script can test whether startup has fully finished.
        loadSequenceDone = true;


        // Automated test mode begins its game loop only after everything above is ready.
        if (mAutoTest)
        {
            StartTestGameLoop();
		}

        Debug.Log("Load Sequence Done. Time: " + Time.realtimeSinceStartup + "load sequence time: " + timeDiff);
    }

    public void OnAction(string id)
    {
        Debug.Log("***********************************************************************************************************************************************" + "clicked notification: " + id);
    }

    public void OnUpdateUser()
    {

    }

    /// <summary>
    /// Currently syncs only the "Basic" world. The force flag is passed through so a caller can
    /// refresh a score that is already saved.
    /// </summary>
    public IEnumerator SyncLocalHighscoresWithLeaderboard(bool force)
    {
        yield return StartCoroutine(UpdateLocalKeysAndScoresFromLeaderboard("Basic", force));
    }

    // Fetch the highscore for a level, only if there is no highscore saved locally
    // Save this highscore to the local save file after checking.
    IEnumerator UpdateLocalKeysAndScoresFromLeaderboard(string worldName, bool force)
    {
        // Both values are filled by GetLocalScoresForLevel. The leaderboard callback below may
        // raise alltimeScore before the cloud flag is checked.
        long savedRank = 0;
        long alltimeScore = 0;
        // The leaderboard is only queried when the level has a local score record, and its saved
        // all-time score is still 0 or force is set.
        if (SaveGame.GetLocalScoresForLevel(worldName, out savedRank, out alltimeScore) && (alltimeScore == 0 || force))
        {
            Predicate<LocalWorldData> callback = delegate(LocalWorldData info)
            {
                return info.localFile.name == worldName;
            };
            // Finds the mode whose file name matches. The closure captures worldName from the
            // iterator.
            WorldInfo worldInfo = mAllGameTypes.Find(callback);

            // Attempt to fetch/verify this highscore
            yield return StartCoroutine(Platform.GetRank(worldInfo, LeaderboardType.AllTime, delegate(int rank, long score)
            {
                // Check against existing scores
                if (rank > 0 && alltimeScore < score)
                {
                    // Only a positive rank with a higher score replaces the local value. For
                    // example, a local 0 and a leaderboard 12000 at rank 5 saves 12000; a
                    // leaderboard 900 below a local 1000 is ignored.
                    alltimeScore = score;
                    string allTimeKey, dailyKey;

                    // Get save key
                    if (GetSaveKeysForLevel(worldInfo, out allTimeKey, out dailyKey))
                    {
                        // Save high score to save file.
                        SaveGame.SetLong(allTimeKey, alltimeScore);
                    }
                }
            }));
        }

        // Marks the level as played in the save once any all-time score exists, including one just
        // pulled from the leaderboard.
        string cloudKey = WorldBrowser.GetSaveKeyForLevelName(worldName);
        if (alltimeScore > 0 && !String.IsNullOrEmpty(cloudKey))
            SaveGame.SetInt(cloudKey, 1);
    }

    /// <summary>
    /// Loads the world definition of every optimized-load mode once at startup from
    /// "&lt;name&gt;_optimized" in the built-in world folder. Dictionary.Add throws on a repeated
    /// key, so two modes sharing a file name would stop the loop.
    /// </summary>
    private void PreLoadWorldDefs()
    {

        for ( int i = 0; i < mAllGameTypes.Count; ++i )
        {
            WorldInfo gameMode = mAllGameTypes[i];
            if (gameMode.optimizedLoad)
            {
                // Inside this branch optimizedLoad is always true, so sceneName is always the file
                // name with "_optimized" appended.
                string sceneName = gameMode.optimizedLoad ? gameMode.localFile.name + "_optimized" : gameMode.localFile.name;

                // Don't actually need to unload these scenes - unity handles the case of loading the 
                // same asset multiple times (it just does a ref count on load, decrements to unload)
                
                // Bizarrely, re-loading the world def for each level causes the game
                // to crash on iOS devices. Just load this once on start up for now.
                
                WorldSaveData saveData = WorldSaveLoad.LoadFromFile(sceneName, false, BUILTIN_WORLD_DIR);
                
                WorldDefinition worldDef = saveData.worldDef;
                // Stored under the plain file name, which is the key EnterGameModeDelayed looks
                // up.
                preloadedWorldDefs.Add(gameMode.localFile.name, worldDef);
            }
        }
    }

    /// <summary>
    /// Scans process arguments for "reset", which wipes PlayerPrefs and flags the save for reset,
    /// and "disable_lightfx". It then runs native initialization.
    /// </summary>
    void ReadCommandlineArgs()
    {
        string[] cmdlineArgs = System.Environment.GetCommandLineArgs();

        for (int i = 0; i < cmdlineArgs.Length; i++)
        {
            // Arguments are compared exactly, so "Reset" or "reset=1" are ignored.
            if (cmdlineArgs[i] == "reset")
            {
                Debug.LogWarning("Resetting playerprefs and settings!");
                PlayerPrefs.DeleteAll();
                SaveGame.needsReset = true;

                PlayerPrefs.Save();
            }
            else if (cmdlineArgs[i] == "disable_lightfx")
            {
                disableLightFX = true;
            }
        }

        Debug.Log("Commandline: " + System.Environment.CommandLine);

        NativeInterface.DoNativeInit();
        
    }


    // "Singleton"
    private static GameState m_Singleton = null;
    /// <summary>
    /// Looks the object up with FindObjectOfType on first use and caches it. OnDestroy clears the
    /// cache, so the next call searches again.
    /// </summary>
    public static GameState Instance()
    {
        if (m_Singleton == null)
        {
            m_Singleton = (GameState)FindObjectOfType(typeof(GameState));
        }
        return m_Singleton;
    }


    /// <summary>
    /// Reads or writes the music and sound-effect volumes through SaveGame in one code path; save
    /// chooses the direction. Volumes are stored as whole percentages, with 100 as the default.
    /// </summary>
    public void SerializeOptions(bool save)
    {
        // Truncates toward zero: a volume of 0.756 becomes 75 and reads back as 0.75.
        int musicValue = (int)(mOptions.mMusicVolume * 100);
        int sfxValue = (int)(mOptions.mSfXVolume * 100);

        SaveGame.SerializeItem(ref musicValue, "opt_music_volume", save, 100);
        SaveGame.SerializeItem(ref sfxValue, "opt_sfx_volume", save, 100);

        if (save == false)
        {
            // Only on load are the possibly updated integers converted back to 0–1 floats.
            mOptions.mMusicVolume = musicValue / 100.0f;
            mOptions.mSfXVolume = sfxValue / 100.0f;
        }

        if (save == true)
        {
            SaveGame.Save(false, false, false);
        }
    }

    /// <summary>
    /// Returns how far the sun pivot's Z angle lies between the min and max angles, or 0 when there
    /// is no pivot. For example, min 10, max 50 and Z 30 gives 0.5. Unity reports euler angles in
    /// 0–360.
    /// </summary>
    public float GetRotationPct()
    {
        if (!sunPivot)
            return 0.0f;

        return (sunPivot.transform.rotation.eulerAngles.z - mMinSunAngle) / (mMaxSunAngle - mMinSunAngle);
    }


    public WorldSpawnManager SpawnManager()
    {
        return mSpawnManager;
    }


    /// <summary>
    /// Idles each frame until the sun has set, then finishes. RoundEnd and NotifyPlayerDied stop it
    /// by name, which is why StartRound starts it with a string.
    /// </summary>
    IEnumerator DoRoundProgressionSequence()
    {
        while (sunPivot && sunPivot.SunIsSet() == false)
        {
            yield return null;
        }
        yield return null;
    }


    /// <summary>
    /// The single place where mCurrentState changes. It tells the HUD, the music generator and the
    /// GUI manager in that order, skipping whichever of the last two is missing.
    /// </summary>
    private void SetGameState(CurrentGameState state)
    {
        mCurrentState = state;

        RaceTheSunHUD.Instance().SetState(state);

        if (mMusicGenerator)
            mMusicGenerator.SetGameState(state);

        if (guiManager)
            guiManager.NotifyStateChange(state);
    }

    [NonSerialized]
    private bool bPaused = false;

    /// <summary>
    /// Does nothing unless the requested state differs from the current one. It pauses or resumes
    /// the player, time, the in-game pause UI and all audio together.
    /// </summary>
    public void SetPaused(bool paused)
    {
        if (paused != bPaused)
        {
            bPaused = paused;

            if (this.mPlayer != null)
            {
                mPlayer.SetPaused(paused);
            }

            if (paused)
            {
                // timeScale 0 freezes physics and scaled time; Update still runs, and
                // WaitForSeconds waits until time resumes.
                Time.timeScale = 0;
                if (mCurrentState == CurrentGameState.GS_Playing)
                    NGUIManager.Instance().gameHUD.ActivatePause();

                if (this.mPlayer != null)
                {
                    NGUIManager.Instance().screen_Objectives.UpdateSelectedAbilities(mPlayer);
                }
            }
            else
            {
                Time.timeScale = 1;
                if (mCurrentState == CurrentGameState.GS_Playing)
                    NGUIManager.ActivateCodeEvent("Pause_Deactivate");
            }


            // Pauses every AudioSource through the global listener, matching the time freeze.
            AudioListener.pause = paused;

        }
    }

    public void TogglePause()
    {
        SetPaused(!bPaused);
    }


    /// <summary>
    /// Activating a system overlay always pauses. Deactivating unpauses only when no in-game dialog
    /// is being drawn during play, so a dialog that paused the game stays paused behind the closing
    /// overlay.
    /// </summary>
    public void SetSystemOverlayActive(bool active)
    {
        Debug.Log("SetSystemOverlayActive: " + active.ToString());
        var playingUI = (mCurrentState == CurrentGameState.GS_Playing && NGUIManager.DrawingDialog());

        // Since active || (!active && !playingUI) reduces to active || !playingUI, the only
        // skipped case is closing the overlay while playing with a dialog up.
        if (active || (!active && !playingUI))
        {
            GameState.Instance().SetPaused(active);
        }

        if (!active)
        {
            NGUIManager.DeactivateStandardUIDialog();
        }
        else
        {
            NGUIManager.ActivateStandardUIDialog();
        }
    }

    public bool Paused()
    {
        return bPaused;
    }

    /// <summary>
    /// Creates a fresh editor from its prefab and loads the file named in overrideParms, if any.
    /// GS_EditMode is entered only when that load succeeds; with no file it counts as success.
    /// </summary>
    private bool StartEditMode()
    {
        Debug.Log("starting edit mode.");

        bool success = true;

        editor = ((GameObject)Instantiate(editorPrefab.gameObject)).GetComponent<WorldEditor>();
        editor.Init();

        // A null overrideParms or file name skips loading and opens an empty editor.
        if (overrideParms != null && overrideParms.fileName != null)
            success = editor.LoadWorldDef(overrideParms.fileName, overrideParms.filePath, overrideParms);


        if (success)
            SetGameState(CurrentGameState.GS_EditMode);

        return success;
    }


    /// <summary>
    /// Destroys the editor object if one exists. By default it also returns to the launch screen
    /// with the world browser in level-editor mode.
    /// </summary>
    public void EndEditMode(bool gotoLaunchScreen = true)
    {
        if (editor != null)
            Destroy(editor.gameObject);
        if (gotoLaunchScreen)
        {
            GotoLaunchScreen(false);
            NGUIManager.Instance().screen_Worlds.EnableScreenWithMode(WorldBrowseMode.LevelEditor);
        }
    }

    /// <summary>
    /// Tears down everything belonging to the current world: the optimized scene root, the spawn
    /// manager and its world, event state and the world definition. Then it unloads any additive
    /// scene and unused assets in a coroutine. Callers run it before loading another world or
    /// returning to the menu.
    /// </summary>
    public void ExitWorldCleanup()
    {
        {
            // Any optimized-scene root is destroyed immediately so it is gone before the next
            // world is loaded in the same frame.
            OptimizedScene optimizedScene = FindObjectOfType(typeof(OptimizedScene)) as OptimizedScene;
            if (optimizedScene)
                DestroyImmediate(optimizedScene.gameObject);
        }

        if (mSpawnManager)
        {
            // The world is cleaned up before the spawn manager is destroyed. StartRound makes a
            // new manager on demand because this field is then null.
            mSpawnManager.CleanupWorld(true);
            DestroyImmediate(mSpawnManager.gameObject);
        }

        GameEventStateManager.Instance().Cleanup();

        if (worldDef != null)
        {
            worldDef.Cleanup();
            worldDef = null;
        }

        // The scene name is passed in before the field is cleared, so the coroutine still knows
        // which scene to unload.
        StartCoroutine(ReturedToMenuCleanup(loadedWorldSceneName));
        loadedWorldSceneName = null;
    }


    /// <summary>
    /// Waits for the additive world scene to unload when there is one, then frees unused assets and
    /// forces a garbage collection, in that order, so the assets of the unloaded scene can be
    /// released.
    /// </summary>
    IEnumerator ReturedToMenuCleanup(string unloadSceneName)
    {
        if (unloadSceneName != null)
        {
            yield return SceneManager.UnloadSceneAsync(unloadSceneName);
        }

        yield return Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    public void GotoLaunchScreen_Async(bool doTransitionFlash, bool forceRootScreen = false)
    {
        StartCoroutine(GotoLaunchScreen_Async_Internal(doTransitionFlash, forceRootScreen));
    }

    /// <summary>
    /// Covers the VR view before the launch-screen switch and uncovers it afterwards.
    /// </summary>
    IEnumerator GotoLaunchScreen_Async_Internal(bool doTransitionFlash, bool forceRootScreen)
    {
        SetVRViewBlockEnabled(true);
        // Two frames pass so the covered view is actually drawn before the heavy cleanup in
        // GotoLaunchScreen.
        yield return null;
        yield return null;

        GotoLaunchScreen(doTransitionFlash, forceRootScreen);
    
        SetVRViewBlockEnabled(false);
    }

    /// <summary>
    /// Returns to the menu. It clears portal state and the current world, stops music, and either
    /// reopens the editor or sets the launch-screen state, then updates rich presence.
    /// </summary>
    public void GotoLaunchScreen(bool doTransitionFlash, bool forceRootScreen = false)
    {
        // All three portal fields are reset first so a round left from inside a portal world does
        // not resume portal logic later.
        this.portalSaveWorldState = null;
        this.inPortalWorld = false;
        this.returningFromPortalWorld = false;

        ExitWorldCleanup();

        if (mMusicGenerator)
            mMusicGenerator.StopAll();

        // Go back into edit mode if we pressed "edit"
        if (overrideParms != null && overrideParms.fileName != null)
        {
            // overrideParms is cleared after StartEditMode has used its file name, so the next
            // launch-screen visit does not reopen the editor.
            StartEditMode();
            overrideParms = null;
        }
        else
        {
            // The stored return screen is cleared before the state change is broadcast.
            if (forceRootScreen)
            {
                // Clear out any stored return-to-menu screen. This gets set when starting portal worlds.
                NGUIManager.returnToMenuActiveScreen = null;
            }
            
            SetGameState(CurrentGameState.GS_LaunchScreen);

            if (forceRootScreen)
            {
                NGUIManager.Instance().ForceGotoRootLaunchScreen();
            }

            if (doTransitionFlash)
            {
                RaceTheSunHUD.Instance().DoIntroFade();
            }
        }

        // Rich presence is updated in both branches, including when the editor was reopened.
        if (Platform.SupportsRichPresence())
            StartCoroutine(Platform.SetPresence("Menu"));
    }


    public void NotifyReturnedToMainMenu()
    {
        
    }



    public void BetweenRoundRelayCheck()
    {
        
    }

    /// <summary>
    /// 60,000 ms × 60 × 24 = 86,400,000. This fits in an int and is returned as a long.
    /// </summary>
    public static long MsPerDay()
    {
        return (60000 * 60 * 24);
    }

	/// <summary>
	/// Stores the daily server info and applies it: countdown, reset time, date code, leaderboard
	/// index and collectibles. Then it notifies the UI and starts the portal download.
	/// </summary>
	public void OnServerInfoReceived(CurrentServerInfo info)
	{
		// Cleared before the null check so a null reply still allows CheckDailyServerInfoUpdate to
		// ask again.
		waitingForServerInfo = false;

		serverInfo = info;

        if (info == null)
        {
            Debug.LogError("ServerInfo was null!");
            return;
        }
        if (serverInfo.portalWorld != null)
        {
            portalWorldData = serverInfo.portalWorld;
        }
		
		// Time left and Time.time are stored as a pair; GetWorldTimeLeftMS needs both.
		this.todaysWorldTimeLeftMS = serverInfo.dateTimeLeft;
        this.m_GlobalResetTime = serverInfo.m_GlobalResetTime;
        this.timeLeftFetchedTime = Time.time;
		// Overrides the static date code so GetDateSeed returns the server's value rather than one
		// computed from the local clock.
		DateCode = serverInfo.dateCode;
        
        NGUIManager.Instance().BroadcastMessage("OnServerDateUpdated", SendMessageOptions.DontRequireReceiver);

		Platform.SetLeaderboardDailyIndex(serverInfo.leaderboardIndex);

		// Reloaded because the collectibles loaded during startup used the date code known at that
		// point.
		DailyCollectibles.Load();

        StartCoroutine(Platform.DownloadPortalLevel());
	}

    /// <summary>
    /// Extrapolates the server countdown from the local clock. It returns -1 until server info
    /// arrives, and goes negative once the period has passed.
    /// </summary>
    public long GetWorldTimeLeftMS ()
    {
        // The elapsed time is truncated to whole seconds before being scaled. For example, with
        // 10,000 ms fetched at Time.time 100, a call at 104.8 computes elapsed 4000 and returns
        // 6000.
        long elapsed = (long)(Time.time - timeLeftFetchedTime) * 1000;
        if (todaysWorldTimeLeftMS == -1)
            return -1;
        return (todaysWorldTimeLeftMS - elapsed);
    }

    /// <summary>
    /// Re-requests server info when the daily countdown has run out. The check runs at most once
    /// per 30 seconds, and never while a request is already pending.
    /// </summary>
    private void CheckDailyServerInfoUpdate()
    {
		if (Time.time > mNextServerTimeUpdate && ! waitingForServerInfo)
        {
            // The next check time moves forward even when no request is sent.
            mNextServerTimeUpdate = Time.time + 30;
            long msLeft = GetWorldTimeLeftMS();
            if (msLeft != -1 && msLeft < 0)
            {
                waitingForServerInfo = true;
                StartCoroutine(Platform.GetServerInfo(OnServerInfoReceived, OnServerInfoFailed));
            }
        }
    }

    public void OnServerInfoFailed(string message)
    {
        this.waitingForServerInfo = false;
        Debug.LogWarning("Couldnt' get server Info! Error: " + message);
    }

    /// <summary>
    /// Ends the round once: the game-over state guard makes repeated calls no-ops. Both the player
    /// and the sun are notified.
    /// </summary>
    private void RoundEnd()
    {
        // Repeated calls, such as a death arriving after game over, return without ending the
        // round twice.
        if (mCurrentState != CurrentGameState.GS_GameOver)
        {
            SetGameState(CurrentGameState.GS_GameOver);

            mPlayer.EndRound();
            sunPivot.EndRound();

            StopCoroutine("DoRoundProgressionSequence");
        }
    }

    public void OnClickOKLowQuality()
    {
        CylelinAnalytics.SendEvent("enabled_low_quality_dialog");
        NGUIScreen_Options.SetMobileHighQualityMode(false, true);
    }

    public void OnDeclineLowQuality()
    {
        CylelinAnalytics.SendEvent("refused_low_quality");
    }

    /// <summary>
    /// Stops the sun-progress coroutine and ends the round. It is stopped by name because it was
    /// started by name.
    /// </summary>
    public void NotifyPlayerDied()
    {
        this.StopCoroutine("DoRoundProgressionSequence");
        RoundEnd();
    }

	/// <summary>
	/// Starts play in the loaded worldDef. A fresh round resets stats, spends a life and saves.
	/// Portal entries and returns keep the round's stats and lives. Each call resets the world,
	/// spawns the player, fires the GameStart event and starts the per-round coroutines.
	/// </summary>
	public void StartRound(bool isRoundRestart = false)
	{
		introTitleText.text = worldDef.worldName;

		// Game variables are per round, so anything set during the previous round is dropped here.
		gameVars.Clear();
        // Restores the shadow distance captured in InitWorldObjects in case the previous world
        // changed it.
        QualitySettings.shadowDistance = this.shadowDistanceDefault;

        // Entering or leaving a portal world continues the same round, so stats, multiplier and
        // lives are not reset.
        bool isFreshRound = (!inPortalWorld && !returningFromPortalWorld);
        
        if (isFreshRound)
        {      
            roundStats = new CurrentRoundStats();

			if (Debug.isDebugBuild)
				Debug.Log("GameState.StartRound - Reset Round Stats!");


			roundStats.roundStartTime = Time.time;
            roundStats.foundCollectibles = new bool[DailyCollectibles.NUM_COLLECTIBLES];
            roundStats.spawnedCollectibles = new bool[DailyCollectibles.NUM_COLLECTIBLES];
            
			// A life is spent unless the remote SpecialUnlimitedLives setting is exactly 1.
			if (RaceTheSunRemoteSettings.GetInt("SpecialUnlimitedLives") != 1)
            {           
				mDemoLives--;
			}

			CylelinAnalytics.StartRound();

			// Save values for lifetime checkpoint
			PurchaseInventorySave.SetInt("DemoLives", GameState.Instance().mDemoLives, doSave: true);
			// The life count and the time are saved together; SetupDemoLives starts its refill
			// timer from this time.
			SaveGame.SetLong("lifeSaveTime", System.DateTime.Now.Ticks);
			SaveGame.Save();

        }

        // ExitWorldCleanup destroys the spawn manager, so each newly loaded world gets a new one.
        // A restart in the same world reuses the existing one.
        if (!mSpawnManager)
        {
            mSpawnManager = ((GameObject)Instantiate(mSpawnManagerPrefab.gameObject, Vector3.zero, Quaternion.identity)).GetComponent<WorldSpawnManager>();
        }

		// Event state is reset for this world before the spawn manager starts the round and
		// creates the player.
		GameEventStateManager.Instance().Reset(worldDef);        
		mSpawnManager.StartRound(worldDef);

        mPlayer = mSpawnManager.player;
        mSunPivot.SetPlayer(mPlayer);

        // The starting multiplier comes from the just-spawned player, so this block has to follow
        // mSpawnManager.StartRound.
        if (isFreshRound)
        {
            mStatsLogic.ResetRound(mStats);
            int startMultiplier = mPlayer.GetStartMultiplier();
            this.roundStats.multiplier = startMultiplier;
            mStatsLogic.UpdateStat(this.mStats, PlayerStatType.MultiplierReached, startMultiplier);
            this.roundStats.currentRoundMaxMultiplier = startMultiplier; 
        }

		sunPivot.ResetRound(worldDef);

        mPlayer.ResetHud();

        mStatsLogic.UpdateStat(mStats, PlayerStatType.RoundsPlayed, 1);
        RaceTheSunHUD.Instance().DoIntroFade();
        
        // A full GC runs only on a first start, not on a restart.
        if (!isRoundRestart)
        {
            GC.Collect();
        }

	    primaryCamera.GetComponent<AudioSource>().Stop();
	    mPlayer.MusicGenerator().StartRound();

		// Play the GameStart event, which creates some transient objects.
        // This has to be executed after players are spawned in
		SpawnObjectScriptBase seObj = new GameObject("GameStartEvent").AddComponent<SpawnObjectScriptBase>();
		// Registered for round cleanup before the event runs, so objects the GameStart event
		// creates under it are removed with the round.
		mSpawnManager.AddRoundCleanupObj(seObj.gameObject);
		GameEventStateManager.Instance().ExecuteEvent("GameStart", seObj);

	    SetGameState(CurrentGameState.GS_Playing);

        if (isFreshRound)
        {
            mRoundsPlayedThisSession++;
        }

	    sunPivot.BeginRound();
	    // The intro title is shown only when the round begins at stage 0, not when it resumes at a
	    // later stage.
	    this.introTitleText.gameObject.SetActive( mSpawnManager.CurrentStage() == 0 );

        // Both coroutines are started by name so StopCoroutine(string) can stop them.
        StartCoroutine("CountRoundTimePlayed");

        StartCoroutine("DoRoundProgressionSequence");
    }

    /// <summary>
    /// Adds one SecondsPlayed stat per second of scaled time while the state stays GS_Playing. The
    /// state is checked before each wait, so the second in which the state changes is still
    /// counted.
    /// </summary>
    IEnumerator CountRoundTimePlayed()
    {
        while (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
        {
            yield return new WaitForSeconds(1f);
            mStatsLogic.UpdateStat(mStats, PlayerStatType.SecondsPlayed, 1);
        }
    }

	/// <summary>
	/// Restarts only from the game-over state. A round that died inside a portal world reloads its
	/// master world from the start; otherwise the same world restarts.
	/// </summary>
	public void NotifyPlayerRestart()
    {
        if (mCurrentState == CurrentGameState.GS_GameOver)
        {
            if (overrideParms != null && Debug.isDebugBuild)
                Debug.Log("Restarting with override parms: " + overrideParms.startStageIndex);

            // Portal worlds don't play nicely right now with restart. 
            if (portalSaveWorldState != null)
            {
                if (Debug.isDebugBuild)
                    Debug.Log("Returning to world from portal: " + portalSaveWorldState.worldInfo.name);

                // Portal flags are cleared before the reload, so StartRound treats the reloaded
                // master world as a fresh round.
                inPortalWorld = false;
                ExitWorldCleanup();



                overrideParms = null;
                WorldInfo portalInfo = portalSaveWorldState.worldInfo;
                portalSaveWorldState = null;

                // A null override means the reload starts at the default stage.
                EnterGameMode(portalInfo, null, null);
            }
            else
                StartRound(true);
        }

    }
    /// <summary>
    /// Starts the world load as a coroutine and returns at once. The callbacks report the result
    /// later.
    /// </summary>
    public void EnterGameMode(WorldInfo worldInfo, GameEnvironmentOverride OverrideParms, OnFinishLoading onSuccesss, OnFinishLoading onFailed = null)
    {
        StartCoroutine(EnterGameModeDelayed(worldInfo, OverrideParms, onSuccesss, onFailed));
    }



    /// <summary>
    /// Turns the color overlay on the VR UI camera on or off. It is used to blank the view during
    /// loads and transitions.
    /// </summary>
    public void SetVRViewBlockEnabled(bool enabled)
    {
        VRUICamera.GetComponent<ColorOverlay>().enabled = enabled;
    }

    /// <summary>
    /// Loads a world and starts its first round. It shows loading dialogs in non-VR mode, marks the
    /// world as played, loads or reuses the world definition, and calls GotoModeStart. onSuccess
    /// runs after the round starts; onFailed runs if no definition is available.
    /// </summary>
    IEnumerator EnterGameModeDelayed(WorldInfo worldInfo, GameEnvironmentOverride OverrideParms, OnFinishLoading onSuccess, OnFinishLoading onFailed = null)
    {
        float startTime = Time.realtimeSinceStartup;

        // Loading dialogs appear only outside VR and only for loads starting at stage 0, so portal
        // transitions, which carry a stage override, load without them.
        bool showDialogs = IsVRMode() == false && (OverrideParms == null || OverrideParms.startStageIndex == 0);

		if (showDialogs)
		{
			NGUIManager.Instance().Dialog("LOADING", "Please wait...\n\nLoading world file...",
				DialogType.NO_BUTTONS,
				null, null, null);
		}

        loadedWorldSceneName = null;

        if (IsVRMode())
        {
            SetVRViewBlockEnabled(true);
        }

        // Two frames let the dialog or VR block render before the blocking file load.
        yield return null;
        yield return null;

		if (mStats == null) Debug.LogWarning("GameState.mStats was null in EnterGameModeDelayed!");

        // Overrides are stored before the round starts, since StartRound and other code read
        // overrideParms.
        overrideParms = OverrideParms;

        Powerup.ResetAllPowerupsList();
        if (OverrideParms != null && Debug.isDebugBuild)
        {
            Debug.Log("Entering game mode with overrideParms. Region: " + OverrideParms.startStageIndex);
        }

        // Mark game mode as having been played
        {
            string saveKey = string.Empty;
            // The first visit to a world sets its played flag and marks the world browser dirty so
            // it refreshes.
            saveKey = WorldBrowser.GetSaveKeyForLevel(worldInfo);

            if (SaveGame.GetInt(saveKey) == 0)
            {
                NGUIManager.Instance().screen_Worlds.SetDirty(false, true);
                SaveGame.SetInt(saveKey, 1);
            }
        }


        // Only built-in worlds can turn on Apocalypse mode; user worlds with the same word in
        // their name do not.
        bPlayingApocalypseMode = worldInfo.IsBuiltInWorld() && worldInfo.localFile.name.Contains("Apocalypse");

    	// Non-optimized worlds are read from a file or taken from cached data. Optimized worlds
    	// reuse the preloaded definition and load their prebuilt scene additively.
    	if (!worldInfo.optimizedLoad)
	    {
	        // Load up the world from a file the old way
	        WorldSaveData save; 
		    if (worldInfo.cachedWorldData != null)
            { 
			    save = worldInfo.cachedWorldData as WorldSaveData;
		    }
		    else
		    {
		        // saving time: load directly from file... to much overhead keeping all file buffers around 
		        save = WorldSaveLoad.LoadFromFile(worldInfo.localFile.name, false, worldInfo.localFile.folder);
		    }

            if (showDialogs)
            {
                NGUIManager.Instance().Dialog("LOADING", "Please wait...\n\nInitializing world...",
                    DialogType.NO_BUTTONS,
                    null, null, null);
            }

            yield return null;
            yield return null;

            // Load up and set the world definition
            WorldSaveLoad.PostLoadWorldDef(save.worldDef, false);
	        worldDef = save.worldDef;
	    }
	    else
	    {
            // Uses the definition stored by PreLoadWorldDefs under the same file name.
            worldDef = this.preloadedWorldDefs[worldInfo.localFile.name];
            if (worldDef == null)
            {
                Debug.LogError("Couldn't find precached worldDef for :" + worldInfo.localFile.name);

                SetVRViewBlockEnabled(false);
                NGUIManager.Instance().DialogClose();
                if (onFailed != null)
                    onFailed();
                yield break;
            }

			Debug.Log("Load optimized level");


            // Load the optimized scene. We don't have to do anything else no level loading stuff -_-
            AsyncOperation loader = SceneManager.LoadSceneAsync(worldInfo.localFile.name, LoadSceneMode.Additive);
            // Polls once per frame until Unity finishes the additive load.
            while (!loader.isDone)
            {
                yield return null;
            }

            // Give a cycle for the first level of optimized level init to happen. DO NOT REMOVE THIS!!!!!!!!!!!
            yield return null;

            // OK, now the scene is loaded. We need to link the asset bundle and the unity shaders.
            worldDef = WorldSaveLoad.PostLoadWorldScene(worldDef);
            // Recorded so ExitWorldCleanup can unload this scene later.
            loadedWorldSceneName = worldInfo.localFile.name;
        }

        SetVRViewBlockEnabled(false);


        NGUIManager.Instance().DialogClose();
        if (worldDef != null)
        {
            // A portal load keeps the current master world, so leaderboards and the portal return
            // still point at the world the round began in.
            if (!inPortalWorld)
                currentMasterWorldInfo = worldInfo;
            
            GotoModeStart();

            if (onSuccess != null)
                onSuccess();


			if (!inPortalWorld && Platform.SupportsRichPresence())
                yield return StartCoroutine(Platform.SetPresence(worldInfo.localFile.name));
            
            yield break;
        }

        // Reached only when worldDef ended up null after a non-optimized load.
        if (onFailed != null)
        {
            onFailed();
        }
    }

    /// <summary>
    /// Maps the three built-in worlds with score keys to their all-time and daily highscore save
    /// keys. It returns false with empty strings for any other world, a non-built-in world or null.
    /// </summary>
    public bool GetSaveKeysForLevel(WorldInfo worldInfo, out string alltime, out string daily)
    {
        bool success = true;
        alltime = String.Empty;
        daily = String.Empty;

        if (worldInfo != null && worldInfo.IsBuiltInWorld())
        {
            switch (worldInfo.localFile.name)
            {
                case "Basic":
                    alltime = "BasicHighscore";
                    daily = "BasicDailyHighscore";
                    break;
                case "Apocalypse":
                    alltime = "ApocalypseHighscore";
                    daily = "ApocalypseDailyHighscore";
                    break;
                case "Labyrinth":
                    alltime = "LabyrinthHighscore";
                    daily = "LabyrinthDailyHighscore";
                    break;
                // Built-in worlds other than these three have no highscore keys.
                default:
                    success = false;
                    break;
            }
        }
        else
            success = false;

        return success;
    }

    /// <summary>
    /// Called when a region is cleared. Inside a portal world it starts the return trip and returns
    /// false so the caller does not move on to the next region. Otherwise it returns true.
    /// </summary>
    public bool RegionClearedShouldContinue()
    {
        if (this.portalSaveWorldState != null)
        {
            StartCoroutine(ReturnFromPortalSequence());
            return false;
        }
        else
            return true;
    }

    /// <summary>
    /// Fades to white, tears down the portal world and reloads the master world one region past
    /// where the portal was entered. Portal state is cleared only after that load succeeds.
    /// </summary>
    IEnumerator ReturnFromPortalSequence()
    {
        // Set first so the StartRound inside the reload continues the round instead of starting a
        // fresh one.
        returningFromPortalWorld = true;

        RaceTheSunHUD.Instance().DoScreenFade(Color.white, 1, 2, 1);
        yield return new WaitForSeconds(1);

        ExitWorldCleanup();

        GameEnvironmentOverride returnOverrideParms = new GameEnvironmentOverride();
        // Resumes after the region that held the portal: a portal entered in region 2 returns the
        // player at stage index 3.
        returnOverrideParms.startStageIndex = portalSaveWorldState.region + 1;

        inPortalWorld = false;

        mPlayer.hudObj.portalIndicatorObj.SetActive(false);

        // On success every portal flag and override is cleared. On failure they are left set and
        // only an error is logged.
        GameState.Instance().EnterGameMode(portalSaveWorldState.worldInfo, returnOverrideParms, () =>
        {
            // OK. We don't need this state any more...
            portalSaveWorldState = null;
            overrideParms = null;
            returningFromPortalWorld = false;

            if (Debug.isDebugBuild)
                Debug.Log("Returned from portal complete");
        }, () =>
        {
            Debug.LogError("Couldn't return from portal world!!");
        });
    }
    
    public void GotoModeStart()
    {
        StartRound();
    }

    public void NotifyPlayerEditMode()
    {
        if (this.mCurrentState != CurrentGameState.GS_EditMode)
        {
            StartEditMode();
        }
    }

    /// <summary>
    /// Starts the portal transition coroutine; in debug builds the P key also calls it.
    /// </summary>
    public void EnterPortalWorld()
    {
        StartCoroutine(DoPortalWorldSequence());
    }

    /// <summary>
    /// Saves where the round is, fades out, tears down the current world and loads the server's
    /// portal world at the same stage index. If no portal info is available or the load fails,
    /// PortalWorldFailed picks a local portal world instead.
    /// </summary>
    IEnumerator DoPortalWorldSequence()
    {
        // The saved region and master world are what ReturnFromPortalSequence and
        // NotifyPlayerRestart use to get back.
        this.portalSaveWorldState = new SavedWorldState()
        {
            region = mPlayer.Stage(),
            worldInfo = currentMasterWorldInfo,
        };

        RaceTheSunHUD.Instance().DoScreenFade(Color.white, 1, 20, 0, "worldtransition");

        // The camera root is detached from its parent before ExitWorldCleanup destroys the world.
        primaryCameraRoot.parent = null;

        yield return new WaitForSeconds(1);

        overrideParms = new GameEnvironmentOverride();
        // The portal world starts at the same stage index the player was on.
        overrideParms.startStageIndex = portalSaveWorldState.region;

        ExitWorldCleanup();

        // Set after cleanup and before loading, so EnterGameModeDelayed keeps
        // currentMasterWorldInfo and StartRound keeps the round's stats.
        inPortalWorld = true;
        
        if (Debug.isDebugBuild)
        {
            Debug.Log("Entering portal world");
        }

        // The portal world comes from the platform, which fills it from the downloaded portal
        // level.
        WorldInfo portalInfo = Platform.GetPortalLevelInfo();
        if (portalInfo != null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Entering portal world: " + portalInfo.name);
            }

            GameState.Instance().EnterGameMode(portalInfo, overrideParms,
                 () =>
                {
                    PortalWorldSucceeded();
                },
                () =>
                {
                    PortalWorldFailed("Portal world launch failed.");
                });
        }
        else
            PortalWorldFailed("No workshop portal world info available");
        
    }

    public void PortalWorldSucceeded()
    {
        StartCoroutine(EnteredPortalWorld());
    }

    /// <summary>
    /// Falls back to one of the local portal worlds, picked by date seed, keeping the saved start
    /// stage.
    /// </summary>
    public void PortalWorldFailed(string failMessage)
    {
        Debug.Log("Couldn't load mod world: " + failMessage);
        
        overrideParms = new GameEnvironmentOverride();
        overrideParms.startStageIndex = portalSaveWorldState.region;

		// With the five local portal worlds and the autotest seed 42, 42 % 5 = 2 picks the third
		// entry. Players on the same date code get the same fallback world.
		int randomIndex = GetDateSeed() % mLocalPortalWorlds.Count;
		WorldInfo portalInfo = mLocalPortalWorlds[randomIndex];

		GameState.Instance().EnterGameMode(portalInfo, overrideParms,
								 () => { StartCoroutine(EnteredPortalWorld()); },
								 () => { Debug.LogWarning("Couldn't load local portal world!"); });
	}
	
	

    /// <summary>
    /// Flags the round as having used a portal and clears the transition fade outside VR. It shows
    /// the world's name and author for three seconds, then flashes white, hides the banner and
    /// shows the portal indicator.
    /// </summary>
    IEnumerator EnteredPortalWorld()
    {
        Debug.Log("Entered portal world.");

        // Mark round as having entered a portal
        roundStats.enteredPortal = true;

        // Make sure black screen is clear
        if (IsVRMode() == false)
        {
            RaceTheSunHUD.Instance().CancelScreenFade("worldtransition");
        }

        // Missing name or author fields fall back to placeholder text so the banner always has
        // something to show.
        string worldNameStr = (worldDef.worldName != null ? worldDef.worldName : "Unnamed World");
        string worldAuthorStr = (worldDef.worldAuthor != null ? worldDef.worldAuthor : "Unknown Author");

        NGUIManager.Instance().UserWorldMsg_Activate(worldNameStr, worldAuthorStr);

        yield return new WaitForSeconds(3);

        RaceTheSunHUD.Instance().DoScreenFade(Color.white, 0.25f, 0.25f, 0.5f);
        yield return new WaitForSeconds(0.25f);

        NGUIManager.Instance().UserWorldMsg_Deactivate();
        mPlayer.hudObj.portalIndicatorObj.SetActive(true);

        // In VR the transition fade is cleared only at the end, after the banner.
        if (IsVRMode())
        {
            // Fade 2D effect (quick hack, but works)
            RaceTheSunHUD.Instance().CancelScreenFade("worldtransition");
        }
    }

    /// <summary>
    /// Shared static date code: -1 until either GetDateSeed computes it from the local clock or
    /// server info sets it.
    /// </summary>
    private static int DateCode = -1;

    /// <summary>
    /// Returns FixedSeed when it is set (zero or more). Otherwise it returns the date code,
    /// computing it once from the local clock if the server has not supplied one.
    /// </summary>
    public int GetDateSeed()
    {
		if (this.FixedSeed >= 0)
			return this.FixedSeed;
        // The local computation also fills m_GlobalResetTime through its out parameter; the other
        // outputs are discarded.
        if (DateCode == -1)
        {
            TimeSpan deltaForReset;
            DateTime resetTime;

            GameUtilities.CalculateGenericDateInfo(out DateCode, out deltaForReset, out resetTime, out m_GlobalResetTime);

            Debug.Log("Initialized DateCode from local clock:" + DateCode);
        }



        return DateCode;

    }



    public static string GetSkuCode()
    {
        return "drmfree";
    }
	
	/// <summary>
	/// Posts the game and platform names to the version endpoint and compares the number it returns
	/// with VersionString. It sets bNewVersionAvailable when the server's number is higher, and
	/// sets bFinishedVersionCheck even if the request fails.
	/// </summary>
	public IEnumerator CheckForGameUpdate()
	{
	    const string URL = "http://studio.example/Backend/GetGameVersion.php";
	    var www = new WWWForm();
	    www.AddField("game", "rts");
	    string platformString = "unknown";
	    if (Application.platform == RuntimePlatform.OSXPlayer)
	        platformString = "mac";
        else if (Application.platform == RuntimePlatform.WindowsPlayer)
            platformString = "pc";
	    
	    www.AddField("platform", platformString);

	    var downloader = new WWW(URL, www);
	    yield return downloader;
	    
		if (downloader.error == null)
		{
		    float version;
		    // Parsed with the invariant culture so a decimal point reads the same in every locale.
		    if(float.TryParse(downloader.text, NumberStyles.Float, CultureInfo.InvariantCulture, out version))
		    {
                // Versions are compared as floats: "1.51" against a reply of "1.6" counts as a
                // newer version.
                if (float.Parse(VersionString, NumberFormatInfo.InvariantInfo) < version)
                {
                    Debug.Log("New version available ...");
                    bNewVersionAvailable = true;
                    
                }
                else
                    Debug.Log("Playing latest version.");
			}
			else
            {
			    Debug.Log("Error parsing version string: " + VersionString);
			}
		}
		// Callers can wait on this flag regardless of whether the request or the parse succeeded.
		bFinishedVersionCheck = true;
	}

    /// <summary>
    /// Creates the music generator from its prefab once. It does nothing if no prefab is set or a
    /// generator already exists, and parents the new object under persistentObjectRoot.
    /// </summary>
    void SpawnMusicGenerator()
    {
        if (mMusicGeneratorPrefab && !mMusicGenerator)
        {
            GameObject newMusicGenObj = (GameObject)Instantiate(mMusicGeneratorPrefab.gameObject, Vector3.zero, Quaternion.identity);
            mMusicGenerator = newMusicGenObj.GetComponent<MusicGenerator>();
            mMusicGenerator.Init();
            newMusicGenObj.transform.parent = this.persistentObjectRoot;
        }
    }

    public void ActivateLeaderboard(WorldInfo worldInfo)
    {
        StartCoroutine(NGUIManager.Instance().screen_Leaderboards.TryInitWithWorld(worldInfo));
    }

    /// <summary>
    /// Returns the value set this round, or null if the name has no entry.
    /// </summary>
    public object GetGameVar( string varName )
    {
        object var = null;
        gameVars.TryGetValue(varName, out var);
        return var;
    }

    public void SetGameVar( string varName, object value )
    {
        gameVars[varName] = value;
    }

    /// <summary>
    /// Depends on the master world, so a round that has passed through a portal still submits to
    /// the world it began in.
    /// </summary>
    public bool ShouldSubmitHighscore()
    {
        return (currentMasterWorldInfo != null && currentMasterWorldInfo.hasLeaderboards);
    }

    public bool IsBuiltInMode()
    {
        return (currentMasterWorldInfo != null && currentMasterWorldInfo.IsBuiltInWorld());
    }

    public bool IsApocalypseMode()
    {
        return bPlayingApocalypseMode;
    }

    /// <summary>
    /// Static VR flags. The warning flag makes the comfort dialog appear at most once per process,
    /// and isVRModeOn is changed only by SetVREnabled.
    /// </summary>
    static bool isVRModeOn = false;
    static bool showedVRWarning = false;
    public static bool IsVRMode()
    {
        return isVRModeOn;
    }

    public void TryStartVR()
    {
        StartCoroutine(InitializeVRDevice());
    }

    /// <summary>
    /// Shows a one-time comfort warning and waits for the dialog to close. It blanks the view for
    /// two seconds, then turns on XR and VR mode if a device is loaded, or turns XR off if none is.
    /// </summary>
    IEnumerator InitializeVRDevice()
    {
        Debug.Log("GameState.InitializeVRDevice()");
        
        // Any existing VR manager component is destroyed first so repeat calls do not stack
        // managers.
        if (this.vrManager)
        {
            Destroy(this.vrManager);
        }
        // Only the first call in a session shows the warning; later calls go straight to
        // detection.
        if (!showedVRWarning)
        {
            showedVRWarning = true;
            
            NGUIManager.Instance().Dialog("Note", "Note: Some players may find Race The Sun VR to be intense. If you feel dizzy or disoriented, please take a break!", DialogType.OK, null, null, null);
        }

        // Waits until the player dismisses any active dialog, including this warning.
        while (NGUIManager.Instance().DialogIsActive())
            yield return null;

        bool finishedSetup = false;
        Action OnFinishedSetup = () =>
        {
            finishedSetup = true;
        };

        SetVRViewBlockEnabled(true);

        // No device setup step is here: the device that XR loaded is read below.
        OnFinishedSetup();
        while (!finishedSetup)
            yield return null;

        // The view stays blanked for two seconds while the device comes up.
        yield return new WaitForSeconds(2);

        SetVRViewBlockEnabled(false);

        string vrDeviceName = UnityEngine.XR.XRSettings.loadedDeviceName;
        // A missing device shows up as an empty name or the literal "None"; either one counts as
        // no headset.
        bool hasVRDevice = (vrDeviceName != "None") && !string.IsNullOrEmpty(vrDeviceName);


        Debug.Log("Has VR Device: " + hasVRDevice + " Loaded device name: " + UnityEngine.XR.XRSettings.loadedDeviceName);

        if (hasVRDevice)
        {
            Debug.Log("VR Device detected. Enabling VR.");
            
            UnityEngine.XR.XRSettings.enabled = true;

            SetVREnabled(true);
        }
        else
        {
            Debug.Log("No VR Device present.");
            UnityEngine.XR.XRSettings.enabled = false;
        }
    }

    /// <summary>
    /// Switches the UI between the flat GUI camera and the VR UI camera and sets the static VR
    /// flag. Turning VR on also loads VR controls and forces first-person view; turning it off
    /// resets the player's FOV if a player exists.
    /// </summary>
    public void SetVREnabled(bool enabled)
    {
		if (enabled)
		{
			VRControls.LoadControlMode();

			isVRModeOn = true;

			NGUICam.GetComponent<Camera>().enabled = false;
			VRUICamera.SetActive(true);
			vrRearViewBlock.SetActive(true);

			currentCameraMode = CameraMode.FirstPerson;
		}
		else
		{
			isVRModeOn = false;

			NGUICam.GetComponent<Camera>().enabled = true;
			VRUICamera.SetActive(false);
			vrRearViewBlock.SetActive(false);

			if (mPlayer)
				mPlayer.ResetFOV();
		}
    }

    public void OnApplicationQuit()
    {
        Debug.Log("Quitting Race The Sun...");
        AlienFXInterface.Shutdown();
        Platform.Shutdown();
    }

    /// <summary>
    /// Builds the floating score markers for the current master world: the personal all-time best,
    /// friends' daily scores and the personal daily best. It passes them to OnComplete. A world
    /// without leaderboards gets an empty list.
    /// </summary>
    public IEnumerator GetInWorldPlayerHighscores(Action<List<FloatingScoreData>> OnComplete)
    {

        WorldInfo worldInfo = this.currentMasterWorldInfo;
    
        List<FloatingScoreData> scoreData = new List<FloatingScoreData>();

        // OnComplete is called before the coroutine exits here, so callers get a callback in every
        // path.
        if (!worldInfo.hasLeaderboards)
        {
            OnComplete(scoreData);
            yield break;
        }

		string allTimeStr = StringManager.GetString("menuLeaderboard_AllTime", true);
		string todayStr = StringManager.GetString("menuLeaderboard_Today", true);
		string personalBestStr = StringManager.GetString("score_PersonalBest", true);

		// Get all time highscore
		string worldName = worldInfo.localFile.name;
        long rank = 0;
        long allTimeScoreFromSaveFile = 0;
        long dailyScore = 0;
        SaveGame.GetLocalScoresForLevel(worldName, out rank, out allTimeScoreFromSaveFile);
        

        
		// A personal-best marker is added only when a saved score exists. Its onPass shows a
		// player message when the player beats it in play.
		if (allTimeScoreFromSaveFile > 0)
		{
            // Get this local user's highscore
            FloatingScoreData localAllTimeScoreData = new FloatingScoreData()
            {
                displayText = personalBestStr + "("+allTimeStr+"): ",    
                score = allTimeScoreFromSaveFile,   
                isLocalUser = true, 
                daily = false
            };
            
			localAllTimeScoreData.onPass = () =>
				{
					GameState.Instance().mPlayer.SetPlayerMessage(
						"New all-time highscore!", 3, 10, true);
				};
            scoreData.Add(localAllTimeScoreData);
		}

        bool hasFriendsList = Platform.HasFriendsList();

        // This local flag, not the field with the same name, is what the wait loop below watches;
        // both download callbacks set it.
        bool gotLeaderboardScores = false;

        if (hasFriendsList)
        {
            // Get top friend score
            Platform.DownloadScores(worldInfo, LeaderboardType.Daily, 0, 25, LeaderboardFilter.Friends,
                                                    delegate(List<Hashtable> scores)
                                                    {                                                        
                                                        // Asks for up to 25 daily friend scores and walks
                                                        // each returned hashtable.
                                                        for (int i = 0;i < scores.Count;i++)
                                                        {
                                                            Hashtable hash = scores[i];
                                                            long score;
                                                            string friendUsername = (string)hash["username"];
                                                            // A score that fails to parse is left as 0 by
                                                            // TryParse.
                                                            long.TryParse((string)hash["score"], NumberStyles.Number, CultureInfo.InvariantCulture, out score);
                                                            
                                                            
                                                            // The local user's own daily entry is not drawn as a
                                                            // friend marker; it is kept as dailyScore for the
                                                            // personal daily marker.
                                                            if (friendUsername == Platform.GetUsername())
                                                            {
                                                                dailyScore = score;
                                                            }
                                                            else
                                                            {
                                                                // Got score. Lookup friend's name
                                                                FloatingScoreData friendScoreData = new FloatingScoreData()
                                                                {
                                                                    displayText = friendUsername + ": ",
                                                                    score = score,
                                                                    isLocalUser = false, 
                                                                    daily = true
                                                                };
                                                                
                                                                scoreData.Add(friendScoreData);
                                                            }
                                                        }

                                                        gotLeaderboardScores = true;
                                                    },
                                                    delegate(string failString)
                                                    {
                                                        Debug.LogWarning("Failed to download scores for in world display: " + failString);

                                                        gotLeaderboardScores = true;
                                                    });

            // Polls each frame until the success or failure callback has run.
            while (!gotLeaderboardScores)
                yield return null;
        }

        // The daily marker is skipped when there is no daily score or when it equals the all-time
        // score, so two markers are never drawn at the same score.
        if (allTimeScoreFromSaveFile != dailyScore && dailyScore > 0)
        {
            // Get this local user's highscore
            FloatingScoreData localDailyScoreData = new FloatingScoreData()
            {
                displayText = personalBestStr + "(" + todayStr + "): ",
                score = dailyScore,   
                isLocalUser = true, 
                daily = true
            };

            localDailyScoreData.onPass = () =>
				{
                    GameState.Instance().mPlayer.SetPlayerMessage(
                        "New Daily highscore!", 3, 10, true);
				};

            scoreData.Add(localDailyScoreData);
        }
        
        OnComplete(scoreData);
    }

    /// <summary>
    /// Creates the Platform object under persistentObjectRoot, adds the platform component and runs
    /// its Init through SendMessage. The static Platform calls made later in loading rely on this
    /// having run.
    /// </summary>
    private void InitPlatform()
    {
        GameObject platformObj = new GameObject("Platform"){transform = {parent = persistentObjectRoot}};


		Debug.Log("Creating F2PDRMFree platform.");
		platformObj.AddComponent<F2PDRMFreePlatform>();
        
        // SendMessage calls Init on every component of the object that defines it.
        platformObj.SendMessage("Init");

    }


	/// <summary>
	/// Reads cheat keys on frames with a key press. T adds 1000 tris, and typing L, O, V, E in
	/// order fires LevelUpCheat.
	/// </summary>
	void CheckCheatCodeInput ()
	{
        if (Input.anyKeyDown)
        {
            // Pressing T also counts as a wrong key in the sequence below and resets its progress.
            if (Input.GetKeyDown(KeyCode.T))
            {
                Instance().AddTris(1000, "cheat", true);
            }

            // Any key other than the next expected one resets progress to 0, and that key is not
            // reused as a new start. For example, "LLOVE" leaves progress at 0 on the second L, so
            // the sequence does not complete.
            if (Input.GetKeyDown(levelUpCheat[levelupCheatProgress]))
            {
                // advance key cheat progress
                ++levelupCheatProgress;
            }
            else
            {
                // reset cheat progress
                levelupCheatProgress = 0;
            }

            // Progress reaches the array length (4) on the final E. The cheat fires and progress
            // is reset.
            if (levelupCheatProgress == levelUpCheat.Length)
            {
                LevelUpCheat();
                levelupCheatProgress = 0;
            }
        }
	}

    int levelupCheatProgress = 0;

    /// <summary>
    /// In play, it finishes an objective; with the options screen open, it forces a level-up.
    /// Either one plays the level-up sound of the selected ship.
    /// </summary>
    void LevelUpCheat()
    {
        Debug.Log("Level up cheat!");

        bool doEffect = false;

        if (mCurrentState == CurrentGameState.GS_Playing)
        {
            // Ingame, so just complete an objective
            Debug.Log("finishing an objective!");
            mStatsLogic.ForceObjectiveFinish(mStats, -1);
            doEffect = true;
        }
        else if (NGUIManager.Instance().screen_Options.gameObject.activeInHierarchy)
        {
            // In the options menu. So do a cheap tri levelup so the player can see the levelup screen

            Debug.Log("Force levelup!");
            mStatsLogic.ForceLevelUp(mStats);

            doEffect = true;
        }

        // Play the levelup effect
        if (doEffect)
        {
            // The sound comes from the ship prefab at the saved ShipIndex, with 0 when the key is
            // missing.
            int shipIndex = SaveGame.GetInt("ShipIndex", 0);
            mMusicGenerator.PlayOneShotFX(mPlayerPrefab[shipIndex].mTriLevelupSound, Camera.main.GetComponent<AudioSource>(), 1);
        }
    }

    public void InitParse()
    {

    }

    public void NotifyDLCUpdated()
    {
        NGUIManager.Instance().NotifyDLCUpdated();
    }

    /// <summary>
    /// Flips between the two touch modes, then persists the choice as an int and saves immediately.
    /// </summary>
    public void ToggleIOSTouchControls()
    {
        switch (currentIOSTouchMode)
        {
            case IOSTouchMode.ForceTouch:
                currentIOSTouchMode = IOSTouchMode.TouchArea; break;
            case IOSTouchMode.TouchArea:
                currentIOSTouchMode = IOSTouchMode.ForceTouch; break;
        }
        
        SaveGame.SetInt("IOSTouchMode", (int)currentIOSTouchMode);
		SaveGame.Save();
    }

    public int GetTriCount()
    {
        return PurchaseInventorySave.GetInt("TriCount", 0);
    }

    /// <summary>
    /// Adds tris only for positive values. When doubling is allowed, it applies the remote
    /// multiplier and then ×2 if the purchased doubler is on. For example, 10 tris with a remote
    /// multiplier of 3 and the doubler on adds 60, reported with multiplier 6.
    /// </summary>
    public void AddTris( int value, string source, bool doubleAllowed = true )
    {
        int multiplier = 1;
        // Zero or negative values change nothing and send no analytics event.
        if (value > 0)
        {
			int remoteMultiplier = RaceTheSunRemoteSettings.GetInt("TriCollectionMultiplier");

            if (doubleAllowed)
            {
                value *= remoteMultiplier;
                multiplier = remoteMultiplier;
            }

            if (IAPManager.IsTriDoublerEnabled() && doubleAllowed)
            {
                value *= 2;
                multiplier *= 2;
            }

            int newTriCount = GetTriCount() + value;
            // The lifetime total grows by the multiplied value, the same amount added to the
            // current count.
            int newLifetimeCount = value + PurchaseInventorySave.GetInt("LifetimeTriCount", 0);

            PurchaseInventorySave.SetInt("TriCount", newTriCount, doSave: true);
            PurchaseInventorySave.SetInt("LifetimeTriCount", newLifetimeCount, doSave: true);

            CylelinAnalytics.AddedTris(value, newTriCount, source, multiplier, newLifetimeCount);
        }
    }

    /// <summary>
    /// Subtracts the given amount from the stored tri count and saves at once.
    /// </summary>
    public void SpendTris(int value)
    {
        PurchaseInventorySave.SetInt("TriCount", GetTriCount() - value, doSave: true);
    }

    /// <summary>
    /// Adds lives, saves the new count and resets lifeSaveTime to now. This restarts the refill
    /// timer SetupDemoLives checks.
    /// </summary>
    public void AddLives(int value)
    {
        mDemoLives += value;

        PurchaseInventorySave.SetInt("DemoLives", mDemoLives, doSave: true);

        // This will extend the "Game is over, no lives left" penalty.
        SaveGame.SetLong("lifeSaveTime", DateTime.Now.Ticks);
        SaveGame.Save();
    }

	/// <summary>
	/// Starts an automated test: it creates the tester object, fixes the seed and enters the
	/// "Basic" mode with an empty success callback.
	/// </summary>
	public void StartTestGameLoop ()
	{
		new GameObject("AutoTester").AddComponent<AutomatedTester>();

		Debug.Log("Starting game......for autotest");

		mAutoTestStart = Time.time;

		// 42 is zero or more, so GetDateSeed returns it instead of the date code for the rest of
		// the run.
		FixedSeed = 42;

		// Start the first round
		GameState.Instance().EnterGameMode(GameState.Instance().FindGameModeByFilename("Basic"), null,
			() =>
			{
			});
		

	}

	/// <summary>
	/// Clears the cached singleton so Instance() searches again rather than returning a destroyed
	/// object.
	/// </summary>
	void OnDestroy()
	{
		Debug.Log("nulling GameState");

		m_Singleton = null;
	}
}
