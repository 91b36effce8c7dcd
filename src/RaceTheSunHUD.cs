/*
 * Holds the HUD's per-frame input handling and layout state as a scene singleton, found by the
 * "TheHUD" tag. Init caches GameState, creates an inactive fade manager and lays out a GUI space
 * 800 units tall. Update re-lays that space out whenever the screen size changes, maps the mouse
 * into it, polls input for pausing, screenshots and a debug camera, and ages the floating text
 * list. Screen fades are not drawn here; they are pushed as tagged color overrides onto
 * GameState's sun pivot. Init must run before focus selection or the fullscreen-exit pause check,
 * since both read mGameState. stateDebounce, written by SetState and the fullscreen-exit path,
 * gates the pause toggle in Update.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[ExecuteInEditMode]
[System.Serializable]
public class RaceTheSunHUD : MonoBehaviour
{
    public GUISkin mWorldEditorGuiSkin;

    /// <summary>
    /// Mouse position in scaled GUI units, relative to the safe region's corner, with y counted
    /// downward from the top; Update recomputes it every frame.
    /// </summary>
    [NonSerialized]
    public Vector3 mousePosGUI = Vector3.zero;
    /// <summary>
    /// Change in mousePosGUI since the previous Update.
    /// </summary>
    private Vector3 mousePosGUIDelta = Vector3.zero;
    /// <summary>
    /// Exponentially smoothed mousePosGUIDelta; it drives the debug camera rotation.
    /// </summary>
    private Vector3 mousePosGUIDeltaSmoothed = Vector3.zero;
    /// <summary>
    /// Toggled by the Period key in debug builds; while true, Update rotates and zooms the player
    /// camera from mouse input.
    /// </summary>
    private bool modifyingCameraAngle = false;

    /// <summary>
    /// Source of the button lookups that SetFocusedButton makes by ID.
    /// </summary>
    public ButtonCollection mButtonDefs;
    private ButtonInfo mCurrentFocusedButton;
    public Texture2D mFadeWhite;
    public Color mFadeColor;
    private bool mFadeTexturesSetup = false;
    public ScreenFadeManager fadeManager;

    private Player mPlayer;
    private GameState mGameState;
    private Rect mSafeRegion = new Rect();

    /// <summary>
    /// Cleared and then set again in each Update while "MenuAction" is held, so it reflects the
    /// held state rather than a single press; KeyboardSelected reads it.
    /// </summary>
    public bool bPendingActionPress;

    private PlayerLevelDefinition postGameLevelupInfo;

    /// <summary>
    /// A text label whose position is a fraction of the drawing area, since DrawFloatingText
    /// multiplies it by width and height, and which counts down a remaining lifetime.
    /// </summary>
    public class FloatingHudText
    {
        public Vector2 mPos;
        public string mText;
        public float mLifeLeft;
        public float mScale;
        /// <summary>
        /// Shared starting lifetime for every instance; UpdateFloatingText removes an entry once
        /// this much scaled time has passed.
        /// </summary>
        static float lifeTimeTotal = 0.75f;

        public FloatingHudText(Vector2 pos, string text, float scale)
        {
            mPos = pos;
            mText = text;
            mLifeLeft = lifeTimeTotal;
            mScale = scale;
        }
    }

    /// <summary>
    /// Starts with room for 10 entries and grows as needed.
    /// </summary>
    private List<FloatingHudText> mFloatingText = new List<FloatingHudText>(10);

    enum EmailSignupState
    {
        WaitingForUserAction = 0,
        WaitingForServer,
        Success,
        Fail
    }

    /// <summary>
    /// These offsets are animated by the LerpObjectiveOffset and LerpAbilitiesOffset coroutines.
    /// </summary>
    private Vector2 MainMenuOffset = Vector2.zero;
    private float ObjectiveXOffset = 0f;
    private float AbilitiesXOffset = 0f;

    public Rect pauseButtonRect = new Rect(1135, 10, 100, 70);

    private bool bPaused = false;
    private bool guiEnabled = true;

    bool showingShareDialog = false;
    bool dialogResponse = false;
    string dialogMessage;
    string dialogTitle;
    private bool showingModalDialog = false;
    private bool dialogIsSingleButton = false;
    private bool dialogRequiresMouseConfirm = false;

    private int mLastScreenWidth = 0;
    private int mLastScreenHeight = 0;
    private bool mLastFullscreenSetting;

    private bool showedVersionInfo = false;
    private bool showedIntroDialogs = false;

    private ColorOverlay colorOverlayImageEffect;

    private Vector2 highlightPos;
    private float highlightSizePct = 0f;
    private string highlightTitle;
    private bool showHighlightButton = false;

    /// <summary>
    /// A realtime timestamp; Update accepts the pause input only once Time.realtimeSinceStartup is
    /// past it.
    /// </summary>
    private float stateDebounce;
    private float menuDirDebounce;
    public const float menuInputDebounceTime = 0.3f;

    /// <summary>
    /// GUI units per screen pixel divisor: a 1200-pixel-tall screen with a full-height camera gives
    /// 1200 / 800 = 1.5.
    /// </summary>
    [NonSerialized]
    public float guiScaleFactor;

    /// <summary>
    /// Screen size expressed in GUI units, after dividing by guiScaleFactor.
    /// </summary>
    private float guiW, guiH;

    /// <summary>
    /// The camera viewport in GUI units; Update subtracts its origin from the mouse position and
    /// flips y against its height.
    /// </summary>
    public Rect safeRegionRect;
    private string mGuiTooltip = null;



    private static RaceTheSunHUD m_Singleton = null;

    /// <summary>
    /// Lazily finds the object tagged "TheHUD" and caches its component. It returns null while no
    /// such object exists, and it searches again on each call until one is found.
    /// </summary>
    public static RaceTheSunHUD Instance()
    {
        if (m_Singleton == null)
        {
            GameObject HUDInstance = GameObject.FindGameObjectWithTag("TheHUD");
            if (HUDInstance)
            {
                m_Singleton = HUDInstance.GetComponent<RaceTheSunHUD>();
            }
        }
        return m_Singleton;
    }

    /// <summary>
    /// Clearing the cache makes the next Instance call search the scene again instead of returning
    /// a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        m_Singleton = null;
    }

    /// <summary>
    /// Null clears the focus; any other ID is looked up in mButtonDefs.
    /// </summary>
    void SetFocusedButton(string buttonID)
    {
        if (buttonID == null)
        {
            mCurrentFocusedButton = null;
        }
        else
        {
            mCurrentFocusedButton = mButtonDefs.FindButton(buttonID);
        }
    }

    /// <summary>
    /// Picks the default focus by priority: an open modal dialog, then game over, then the main
    /// menu, then pause. When none applies, null is passed and the focus is cleared.
    /// </summary>
    void AutoSetFocusedButton()
    {
        string name = null;

        if (showingModalDialog)
        {
            name = ID_DialogYes;
        }
        else if (mGameState.mCurrentState == CurrentGameState.GS_GameOver)
        {
            name = ID_DeathMenu_Play;
        }
        else if (mGameState.mCurrentState == CurrentGameState.GS_MainMenu)
        {
            // Appending 0 yields "Launch_ModeIndex_0", the first play-mode button.
            name = ID_LaunchScreenPlayModePrefix + 0;
        }
        else if (bPaused)
        {
            name = ID_Pause_Resume;
        }
        SetFocusedButton(name);
    }

    public void SetPlayer(Player p)
    {
        mPlayer = p;
    }

    /// <summary>
    /// Returns at once outside Play mode, because the component also executes in the editor.
    /// </summary>
    public void Init()
    {
        if (!Application.isPlaying) return;
        mGameState = GameState.Instance();
        NotifyResolutionChange();
        SetFocusedButton(null);

        // The fade manager is parented under GameState's persistent object root and starts
        // inactive.
        GameObject fadeManagerObject = new GameObject("FadeManager");
        fadeManagerObject.transform.parent = GameState.Instance().persistentObjectRoot;
        fadeManager = fadeManagerObject.AddComponent<ScreenFadeManager>();
        fadeManagerObject.SetActive(false);
    }
    /// <summary>
    /// Name of the last control passed to FocusControl. GetNameOfFocusedControl returns this cached
    /// name instead of asking the GUI system, so focus changes made by other means are not
    /// reflected here.
    /// </summary>
    string sFocusedControlName;
    public void FocusControl(string sControlname)
    {
        GUI.FocusControl(sControlname);
        sFocusedControlName = sControlname;
    }
    public string GetNameOfFocusedControl()
    {
        return sFocusedControlName;
    }

    /// <summary>
    /// The recorded setting lets Update notice when the game drops out of fullscreen. The layout is
    /// recomputed afterward because the resolution may have changed.
    /// </summary>
    public void SetFullscreen(bool fullscreen)
    {
        mLastFullscreenSetting = fullscreen;

        Screen.fullScreen = fullscreen;

        if (fullscreen)
        {
            //make sure it's full resolution because on Windows I don't believe Unity does this 
            //and the VSync setting doesn't work at a resiution lower than monitor refresh rate
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
        }

        Application.runInBackground = false;

        NotifyResolutionChange();
    }

    /// <summary>
    /// Does nothing unless the primary camera object has a Camera. Example: a 1920×1200 screen with
    /// viewport height 0.9 gives a scale of 1200 × 0.9 / 800 = 1.35, so guiW ≈ 1422 and guiH ≈ 889.
    /// </summary>
    public void NotifyResolutionChange()
    {
        Camera guiCamera = GameState.Instance().primaryCamera ? GameState.Instance().primaryCamera.GetComponent<Camera>() : null;
        if (guiCamera)
        {
            guiW = Screen.width;
            guiH = Screen.height;

            // Cached so that Update can detect the next size change.
            mLastScreenWidth = (int)guiW;
            mLastScreenHeight = (int)guiH;

            guiScaleFactor = guiH * guiCamera.rect.height / 800;    // this works portrait and landscape and can ignore the height/width of the device

            guiW = guiW / guiScaleFactor;
            guiH = guiH / guiScaleFactor;

            // The +1 pads the width and height by one GUI unit.
            safeRegionRect = new Rect(guiCamera.rect.x * guiW, guiCamera.rect.y * guiH, guiCamera.rect.width * guiW + 1, (guiCamera.rect.height * guiH) + 1);

            //resize the window being use when letterboxed
            float aspect = guiCamera.rect.height;
            float newWidth = Screen.width;
            float newHeight = Screen.height * aspect;

            float minX = (Screen.width - newWidth) / 2;
            float minY = (Screen.height - newHeight) / 2;

            mSafeRegion.x = minX;
            mSafeRegion.width = newWidth;
            mSafeRegion.y = minY;
            mSafeRegion.height = newHeight;
        }
    }

    private void SetupFadeTextures()
    {
    }

    /// <summary>
    /// Converts the color to 0–255 integers, truncating each channel (0.5 × 255 = 127.5 becomes
    /// 127), and applies it at full blend weight. A non-null tag lets CancelScreenFade remove the
    /// override later.
    /// </summary>
    public void DoScreenFade(Color targetColor, float blendInTime, float duration, float blendOutTime, string tag = null)
    {
        LightOverride sunOverride = new LightOverride();
        sunOverride.mScreenColor = new ColorSerialized((int)(targetColor.r * 255), (int)(targetColor.g * 255), (int)(targetColor.b * 255), (int)(targetColor.a * 255));
        sunOverride.mOverrideScreenColor = true;
        sunOverride.mDuration = duration;
        sunOverride.mBlendInTime = blendInTime;
        sunOverride.mBlendOutTime = blendOutTime;
        sunOverride.mBlendWeight = 1;
        sunOverride.mTag = tag;

        SunPivot sun = GameState.Instance().sunPivot;
        sun.AddColorOverride(sunOverride);
        //Make sure the color override gets updated, in case this is called before the final update loop in the game (since we are in an update method right now)
        sun.UpdateColorOverrides(0.01f);
    }

    /// <summary>
    /// Removes the sun pivot's color override that carries this tag, as set by DoScreenFade.
    /// </summary>
    public void CancelScreenFade(string tag)
    {
        SunPivot sun = GameState.Instance().sunPivot;
        sun.RemoveColorOverride(tag);
    }

    /// <summary>
    /// Caps the visible area at 16:10 by shrinking the viewport height on narrower screens and
    /// centering it vertically. For 1024×768, (1.333 / 1.6) ≈ 0.833, so the height becomes 0.833
    /// and y becomes about 0.083, giving a 1024×640 area. Screens of 16:10 or wider are left
    /// unchanged.
    /// </summary>
    void SetupLetterbox(Camera camera)
    {
        float maxAspect = 16f / 10f;
        float myAspect = ((float)Screen.width / (float)Screen.height) / maxAspect;

        if (myAspect < 1)
        {
            Rect r = camera.rect;
            r.width = 1f;
            r.height = myAspect;
            r.x = 0;
            r.y = (1f - myAspect) / 2;

            camera.rect = r;
        }
    }

    /// <summary>
    /// Polls at each frame end until showingModalDialog is cleared elsewhere.
    /// </summary>
    IEnumerator WaitForDialogClose()
    {
        while (showingModalDialog)
            yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Stamping the current realtime blocks the pause toggle in Update only until the clock moves
    /// past this moment.
    /// </summary>
    public void SetState(CurrentGameState state)
    {
        stateDebounce = Time.realtimeSinceStartup;

        // Entering the main menu or edit mode recomputes the layout; entering play or edit mode
        // clears the button focus.
        if (state == CurrentGameState.GS_MainMenu)
            NotifyResolutionChange();

        if (state == CurrentGameState.GS_Playing)
        {
            SetFocusedButton(null);
        }

        if (state == CurrentGameState.GS_EditMode)
        {
            NotifyResolutionChange();
            SetFocusedButton(null);
        }
    }

    /// <summary>
    /// White fade with no blend-in, held for 0.5 and blended out over 1.
    /// </summary>
    public void DoIntroFade()
    {
        DoScreenFade(Color.white, 0f, 0.5f, 1f);
    }

    /// <summary>
    /// Raises the share-dialog flag and yields each frame until something else clears it.
    /// </summary>
    IEnumerator DoRelaySequence()
    {
        showingShareDialog = true;

        while (showingShareDialog)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Eases ObjectiveXOffset from its current value to endVal over "time" of scaled time. With
    /// time 0.5, after 0.25 the value of t is 0.5, which is the midpoint. If time is 0 or less the
    /// loop never runs and the offset stays as it is. While timeScale is 0 there is no progress.
    /// </summary>
    IEnumerator LerpObjectiveOffset(float endVal, float time)
    {
        float startX = ObjectiveXOffset;
        float timeLeft = time;
        while (timeLeft > 0)
        {
            // Clamping at 0 makes the last step reach t = 1 exactly, so the offset lands on
            // endVal.
            timeLeft = Mathf.Max(0, timeLeft - Time.deltaTime);
            float t = (time - timeLeft) / time;
            ObjectiveXOffset = Mathf.SmoothStep(startX, endVal, t);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Same easing as LerpObjectiveOffset, applied to AbilitiesXOffset.
    /// </summary>
    IEnumerator LerpAbilitiesOffset(float endVal, float time)
    {
        float startX = AbilitiesXOffset;
        float timeLeft = time;
        while (timeLeft > 0)
        {
            timeLeft = Mathf.Max(0, timeLeft - Time.deltaTime);
            float t = (time - timeLeft) / time;
            AbilitiesXOffset = Mathf.SmoothStep(startX, endVal, t);
            yield return new WaitForEndOfFrame();
        }
    }

    public void NotifyPlayerWantsRestart()
    {
        GameState.Instance().NotifyPlayerRestart();
    }

    /// <summary>
    /// True only when the named control is the one last set through FocusControl and "MenuAction"
    /// is held this frame.
    /// </summary>
    bool KeyboardSelected(string controlName)
    {
        bool consumedInput = bPendingActionPress;
        return (GetNameOfFocusedControl() == controlName) && consumedInput;
    }

    public static string ExtractDomainNameFromURL(string Url)
    {
        //REMOVE PREFIX IF PRESENT
        if (Url.Contains("://"))
        {
            // The limit of 2 keeps any later "://" inside the remainder.
            string[] URLarray = Url.Split(new string[] { "://" }, 2, StringSplitOptions.None);
            Url = URLarray[1];
        }
        //REMOVE SUFFIX IF PRESENT
        string[] URLarray2 = Url.Split('/');
        Url = URLarray2[0];
        //FIND LAST DOT AND REMOVE CONTENT AFTER
        int LastDotIndex = Url.LastIndexOf('.');
        if (LastDotIndex != -1)
        {
            Url = Url.Substring(0, LastDotIndex);
        }

        return Url;
    }

    public static void DoOpenURL(string URL)
    {
        Debug.Log("initial URL: " + URL);

        Application.OpenURL(URL);
    }

    /// <summary>
    /// Skipped in the editor. On focus loss it records whether the standard dialog was already open
    /// and opens it if not; on regaining focus it closes the dialog only if this handler opened it.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (Application.isEditor)
            return;
        if (focus)
        {
            // app restored to focus
            if (!dialogAlreadyActive)
                NGUIManager.DeactivateStandardUIDialog();
        }
        else
        {
            // app lost focus
            if (NGUIManager.IsStandardDialogActive)
            {
                // Remembered so that the dialog is not closed on restore when it predates the
                // focus loss.
                dialogAlreadyActive = true;
            }
            else
            {
                dialogAlreadyActive = false;
                if (!Application.isEditor)
                    NGUIManager.ActivateStandardUIDialog();
            }
        }

        // During play, losing focus pauses but regaining it does not resume; in every other state
        // the pause simply follows focus.
        if (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
        {
            if (focus == false)
            {
                GameState.Instance().SetPaused(true);
            }
        }
        else
        {
            GameState.Instance().SetPaused(!focus);
        }

    }

    /// <summary>
    /// The size check runs first so that the mouse mapping below uses the current scale factor.
    /// </summary>
    void Update()
    {
        if (Screen.width != mLastScreenWidth || Screen.height != mLastScreenHeight)
        {
            NotifyResolutionChange();
        }

        Vector3 prevPos = mousePosGUI;
        // Example: scale 1.5, safe region at y 0 with height 801. Pixel (300, 600) becomes (200,
        // 400), then y = 801 − 400 = 401, because Input.mousePosition counts y upward while GUI y
        // counts downward.
        mousePosGUI = Input.mousePosition;
        mousePosGUI.x /= guiScaleFactor;
        mousePosGUI.y /= guiScaleFactor;
        mousePosGUI.x -= safeRegionRect.x;
        mousePosGUI.y -= safeRegionRect.y;
        mousePosGUI.y = safeRegionRect.height - mousePosGUI.y;
        mousePosGUIDelta = mousePosGUI - prevPos;
        // At 60 fps alpha ≈ 0.05. When deltaTime is 0 (timeScale 0), alpha falls back to 0.01 so
        // the smoothing still decays while paused.
        float alpha = Time.deltaTime * 3.0f;
        if (alpha == 0)
            alpha = 0.01f;
        mousePosGUIDeltaSmoothed = mousePosGUIDelta * alpha + mousePosGUIDeltaSmoothed * (1.0f - alpha);


        //We can detect that the player was in fullscreen but no longer is, but we cannot detect that the software fullscreen button or the ESC key was pressed
        //The only thing that happens when the ESC key is pressed is that the user will be warned that leavine fullscreen mode is about to happen, and it's impossible
        //for us to interrupt
        bool currentFullScreenSetting = Screen.fullScreen;
        //try to detect if the user pressed ESC to leave fullscreen, and pause in response
        if (!bPaused && !currentFullScreenSetting && mLastFullscreenSetting && mGameState.mCurrentState == CurrentGameState.GS_Playing)
        {
            mLastFullscreenSetting = false;
            Debug.Log("Pausing due to fullscreen exit");   
            NGUIManager.Instance().gameHUD.OnClickPause(null);
            stateDebounce = Time.realtimeSinceStartup + 0.1f;
        }
        mLastFullscreenSetting = currentFullScreenSetting;

        // Reset first so the flag never carries over from an earlier frame.
        bPendingActionPress = false;
        if (cInput.GetButton("MenuAction"))
            bPendingActionPress = true;

        UpdateFloatingText();

        // Escape counts as both a press and a release, while a "MenuBack" release counts only when
        // already paused, so it can resume but never pause.
        bool pressedThisFrame = cInput.GetButtonDown("Pause") || Input.GetKeyDown(KeyCode.Escape);
        bool releasedThisFrame = cInput.GetButtonUp("MenuBack") || Input.GetKeyDown(KeyCode.Escape);
        bool actionButtonPressed = pressedThisFrame || (bPaused && releasedThisFrame);
        bool stateCooldown = Time.realtimeSinceStartup > stateDebounce;
        // An open NGUI dialog takes priority: the key closes it instead of toggling the pause.
        if (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing && !GameState.Instance().returningFromPortalWorld && stateCooldown && actionButtonPressed)
        {
            if (NGUIManager.Instance().DialogIsActive())
            {
                NGUIManager.Instance().DialogClose();
            }
            else
            {
                GameState.Instance().TogglePause();
            }
        }

        if (cInput.GetButtonDown("Screenshot"))
        {
            TakeScreenshot();
        }


        // Because this local is false, the Period toggle works only in debug builds.
        bool allowEditCameraMovement = false;
        if (Debug.isDebugBuild || allowEditCameraMovement)
        {
            if (Input.GetKeyDown(KeyCode.Period))
            {
                modifyingCameraAngle = !modifyingCameraAngle;
                // Resetting the smoothed delta keeps leftover mouse motion from jerking the
                // camera.
                mousePosGUIDeltaSmoothed = Vector3.zero;
            }
        }
        if (modifyingCameraAngle)
        {
            // The pivot turns 0.5 degrees per smoothed GUI unit, around the world X axis for
            // vertical motion and the world Y axis for horizontal motion.
            Vector2 mouseDelta = mousePosGUIDeltaSmoothed;
            GameObject cameraRoot = GameObject.Find("PlayerCameraPivot");
            if (cameraRoot)
            {
                cameraRoot.transform.Rotate(Vector3.right, mouseDelta.y * 0.5f, Space.World);
                cameraRoot.transform.Rotate(Vector3.up, mouseDelta.x * 0.5f, Space.World);
            }

            // A positive zoom moves the camera root toward the pivot along the line between them;
            // if the two coincide, the direction is zero and nothing moves.
            float zoomAmount = cInput.GetAxis("MouseZoom");
            GameObject camera2 = GameObject.Find("PlayerCameraRoot");
            if (camera2 && cameraRoot)
            {
                Vector3 dirToCamera = (camera2.transform.position - cameraRoot.transform.position);
                Vector3 newPos = camera2.transform.position + dirToCamera.normalized * -1f * zoomAmount;
                camera2.transform.position = newPos;
            }

        }
    }

    /// <summary>
    /// Holding either Shift key passes a supersize factor of 2 to CaptureScreenshot. Files go to a
    /// subfolder of the user's Documents folder, created when missing, and are named by the local
    /// time to the second.
    /// </summary>
    private void TakeScreenshot()
    {
        int size = 1;
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            size = 2;
            UnityEngine.Debug.Log("Doubling screenshot resolution...");
        }


        string path = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RaceTheSun_Screenshots");
        if (!System.IO.Directory.Exists(path))
        {
            UnityEngine.Debug.Log("Creating screenshots directory: " + path);
            System.IO.Directory.CreateDirectory(path);
        }
        string rawName = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".png";
        ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(path, rawName), size);
    }

    /// <summary>
    /// Iterates backward so that RemoveAt does not skip the next entry. Each label rises 0.1 of the
    /// drawing height per second, about 0.075 over its 0.75-second life, and uses scaled time, so
    /// it freezes while timeScale is 0.
    /// </summary>
    private void UpdateFloatingText()
    {
        float dt = Time.deltaTime;
        for (int i = mFloatingText.Count - 1; i >= 0; i--)
        {
            //update life left
            mFloatingText[i].mLifeLeft -= dt;

            if (mFloatingText[i].mLifeLeft <= 0f)
            {
                mFloatingText.RemoveAt(i);
            }
            else
            {
                float textMoveSpeed = 0.1f;

                //animate the position
                mFloatingText[i].mPos -= (Vector2.up * dt * textMoveSpeed);
            }
        }
    }

    /// <summary>
    /// Must be called during OnGUI. Each label gets a fixed 100×50 box at its fractional position,
    /// styled "playermessage" from the active skin.
    /// </summary>
    private void DrawFloatingText(float w, float h)
    {
        foreach (FloatingHudText textObj in mFloatingText)
        {
            float screenX = w * textObj.mPos.x;
            float screenY = h * textObj.mPos.y;
            GUI.Label(new Rect(screenX, screenY, 100, 50), textObj.mText, "playermessage");
        }
    }

    /// <summary>
    /// screenPos is a fraction of the drawing area: (0.5, 0.5) puts the label's top-left corner at
    /// the center.
    /// </summary>
    public void AddFloatingText(Vector2 screenPos, string text)
    {
        FloatingHudText textObj = new FloatingHudText(screenPos, text, 1f);
        mFloatingText.Add(textObj);
    }

    bool dialogAlreadyActive = false;


    public static bool IsDemo()
    {
        return false;
    }

    public Texture2D cursor;
    #region GUI Window layers/drawing IDs
    int masterWindowLayer = 0;
    int drawingWindowLayer = 0;
    /// <summary>
    /// Window IDs that separate the GUI windows drawn by this HUD.
    /// </summary>
    private const int WINDOW_ID_DEFAULT = 0; //this is the same whether this is Primary or HTML
    private const int WINDOW_ID_EMAILPOPUP = 1;
    private const int WINDOW_ID_FULLVERSION_POPUP = 2;
    private const int WINDOW_ID_HELP = 3;
    private const int WINDOW_ID_MODALDIALOG = 4;
    private const int WINDOW_ID_OPTIONSPANEL = 5;
    private const int WINDOW_ID_HIGHTLIGHTOVERLAY = 6;
    private const int WINDOW_ID_LAUNCHSCREEN = 7;
    #endregion

    /// <summary>
    /// Button IDs for SetFocusedButton; the Prefix constants are combined with an index.
    /// </summary>
    const string ID_LaunchScreenPlayModePrefix = "Launch_ModeIndex_";
    const string ID_LaunchScreenExitGame = "Launch_Exit";
    const string ID_LaunchScreenFullScreen = "Launch_FullScreen";
    const string ID_LaunchScreenOptions = "Launch_Options";
    const string ID_LaunchScreenNewsItemPrefix = "Launch_LatestNews_";
    const string ID_LaunchScreenFullVersion = "ID_LaunchScreenFullVersion";
    const string ID_LaunchScreenEditor = "ID_LaunchScreenFullVersion";

    const string ID_MainMenu_Play = "Play";
    const string ID_MainMenu_Help = "MainMenu_Help";
    const string ID_MainMenu_Options = "MainMenu_Options";
    const string ID_MainMenu_FullScreen = "MainMenu_Options";
    const string ID_MainMenu_News = "MainMenu_News";
    const string ID_MainMenu_Exit = "MainMenu_Exit";
    const string ID_StatsToggle = "Menu_MoreStats";

    const string ID_DeathMenu_Play = "DeathMenu_PlayAgain";
    const string ID_DeathMenuMoreStats = "DeathMenu_MoreStats";
    const string ID_DeathMenu_BackToMain = "DeathMenu_BackToMain";

    const string ID_EmailYes = "Dialog_EmailYes";
    const string ID_EmailLater = "Dialog_EmailLater";
    const string ID_EmailNever = "Dialog_EmailNever";

    const string ID_DialogYes = "Dialog_Yes";
    const string ID_DialogNo = "Dialog_No";
    const string ID_DialogSpecialYes = "Dialog_Special_Yes";
    const string ID_DialogSpecialNo = "Dialog_Special_No";

    const string ID_Options_Done = "Options_Done";
    const string ID_Options_Logout = "Options_Logout";
    const string ID_Options_FXVol = "Options_FXVolume";
    const string ID_Options_MusicVol = "Options_MusicVol";
    const string ID_Help_Done = "Help";

    const string ID_Pause_Resume = "Pause_Resume";
    const string ID_Pause_Options = "Pause_Options";
    const string ID_Pause_Main = "Pause_Main";
    const string ID_Pause_FullScreen = "Pause_FullScreen";

    const string ID_AbilitySlotPrefix = "Ability_Slot_";
    const string ID_ActiveAbility = "ActiveAbility";

    const string ID_LevelupOK = "LevelUp_Next";

    const string ID_HighlightOK = "Highlight_OK";

    const string ID_AutoPlay = "AutoToPlay";

    uint MainMenuFocusIndex = 0;

}
