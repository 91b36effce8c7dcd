/*
 * Central controller for the NGUI menus, found through Instance() on the object named
 * "NGUICamera". It tracks the game state, shows and hides panels, and moves between mouse and
 * controller navigation. NotifyStateChange reacts to game state changes by firing named "code
 * events": it finds a GameObject by name and sends it "OnClick". Screens report themselves to
 * NotifyScreenActivated, which keeps a static stack of screens whose top is the topmost screen.
 * Dialogs save and restore the controller selection on a second static stack. Init must run once,
 * before this object's UICamera and selection callbacks are relied on; Start runs it only when no
 * GameState exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// The screen stack, the selection stack and the selected object are static, so they outlive this
/// component; only m_Singleton is cleared in OnDestroy.
/// </summary>
public class NGUIManager : MonoBehaviour
{
		public NGUIScreen_ObjectivesPanel screen_Objectives;
		public NGUIScreen_GameOver screen_GameOver;
		public NGUIScreen_Worlds screen_Worlds;
		public NGUIScreen_RelayInvite screen_Invite;
		public NGUIScreen_Options screen_Options;
		public NGUIScreen_Launch screen_Launch;
		public NGUIScreen_Leaderboards screen_Leaderboards;
		public NGUIScreen_DemoSplash screen_DemoSplash;
		public NGUIScreen_Store screen_Store;
		public NGUIScreen_IAPStore screen_IAPStore;
		public NGUIScreen_BuyDialog screen_BuyDialog;
		public NGUIScreen_UpsellDialog screen_Upsell;
		public NGUIScreen_GameHud screen_HUD;
		public NGUIScreen_Credits screen_Credits;

		public NGUIScreen_Levelup screen_Levelup;

        /// <summary>
        /// Colliders that LockSelectionToButton switched off on other buttons, so that
        /// UnlockButtonSelection can switch exactly these back on.
        /// </summary>
        private List<Collider> lockedButtonTempDisabledColliders = new List<Collider>();
        /// <summary>
        /// Key navigation targets saved from the locked button, in the order left, right, up, down,
        /// and restored in that same order.
        /// </summary>
        private GameObject[] lockedButtonKeyDirections = new GameObject[4];

        /// <summary>
        /// Set by ActivateStandardUIDialog and cleared by DeactivateStandardUIDialog; while it is
        /// true, Update keeps taking the controller selection away.
        /// </summary>
        private static bool standardDialogActive = false;
        public static bool IsStandardDialogActive { get { return standardDialogActive; } }

		
		/// <summary>
		/// Not serialized, so every load starts uninitialized; it is changed only through
		/// NotifyStateChange.
		/// </summary>
		[System.NonSerialized]
		public CurrentGameState mCurrentState = CurrentGameState.GS_Unititialized;
		/// <summary>
		/// Set in the inspector. When no GameState exists, Update applies it through
		/// NotifyStateChange whenever it differs from mCurrentState.
		/// </summary>
		public CurrentGameState TestState = CurrentGameState.GS_Unititialized;

		public GameObject mShipPreviewRoot;

		public GameObject fpsCounter;

		GameObject gameOverPanelAnimRoot;

		// will need one for each screen
		public NGUIScreen_Player screen_Player;
		
		GameObject activePanelRoot;

		UICamera sceneUICamera;

		// relay related
		public GameObject relayInfoPrefab;
		/// <summary>
		/// Set once GetRunInfoPrefab has done its one-time setup of runInfoPrefab.
		/// </summary>
		bool relayInfoInitialized;

		//damn hack!
		public GameObject runInfoPrefab;
		
		/// <summary>
		/// On the first call it deactivates runInfoPrefab and detaches it to the scene root. Later
		/// calls return the same object without changing it.
		/// </summary>
		public GameObject GetRunInfoPrefab()
		{
			if (!relayInfoInitialized)
			{
				runInfoPrefab.SetActive(false);		
				// do we want to show the run info?
				runInfoPrefab.transform.parent = null;
				relayInfoInitialized = true;
			}
			return runInfoPrefab;
		}

		/// <summary>
		/// Set true by DoScreenHighlight and false by EndScreenHighlight.
		/// </summary>
		[System.NonSerialized]
		public static bool isShowingHighlight = false;
		
		
		/// <summary>
		/// Update compares the mouse position and the two axes below against these stored values to
		/// decide between mouse mode and controller mode.
		/// </summary>
		Vector3 lastRecordedMousePos;
		float lastRecordedXAxis;
		float lastRecordedYAxis;
		/// <summary>
		/// Stays non-null from LockSelectionToButton until UnlockButtonSelection.
		/// </summary>
		GameObject lockedButtonSelection;        // Allows button to lock selection so that back isn't allowed for controller based menu control.

		/// <summary>
		/// Taken from GameState.Instance() in Init. While it is null, the menus run on their own
		/// and TestState drives the state.
		/// </summary>
		GameState mGame;
		bool initialized;

		/// <summary>
		/// Copied from this object's layer in Init.
		/// </summary>
		public static int NGUILayerIndex;

		public Texture2D defaultLevelTexture;

		public GameObject LeaderboardScreen;

		public NGUIScreen_GenericDialog dialogScreen;
		public NGUIScreen_RatingDialog ratingDialogScreen;
		public NGUIScreen_ShareDialogSteam shareDialogScreen;
		public NGUIScreen_Login loginScreen;

		public NGUIScreen_GameHud gameHUD;

		public UILabel userWorldMsg_WorldName;
		public UILabel userWorldMsg_Author;

		/// <summary>
		/// Both start at 0, so the first Update normally sees a change and broadcasts
		/// NotifyResolutionChange once.
		/// </summary>
		int mLastScreenWidth;
		int mLastScreenHeight;

		public GameObject hintHighlight_Parent;
		public GameObject hintHighlight_Scale;
		public GameObject hintHighlight_CircleParent;
		public GameObject hintHighlight_Ok;
		public UILabel hintHighlight_Text;
		public UITexture circleTex;

		/// <summary>
		/// A screen to reopen the next time the state becomes GS_LaunchScreen. NotifyStateChange
		/// clears it after use, so it takes effect only once.
		/// </summary>
		public static GameObject returnToMenuActiveScreen;

		bool appLostFocus;

		/// <summary>
		/// Cached by Instance() and cleared in OnDestroy. Unity's null check also treats a
		/// destroyed component as null, which makes the next call search again.
		/// </summary>
		static NGUIManager m_Singleton;

		/// <summary>
		/// Init installs this method as UICamera.GetAxis, so NGUI's key navigation reads the same
		/// RTSInput axes that Update watches.
		/// </summary>
		public float GetAxis(string axisName)
		{
			return RTSInput.GetAxis( axisName );
		}

		/// <summary>
		/// Searches on the first call, or again after the cached component is gone. If the object
		/// has no NGUIManager, it logs an error and returns null, and the next call searches again.
		/// </summary>
		public static NGUIManager Instance()
		{
			if ( null == m_Singleton ) 
			{
                m_Singleton = GameObject.Find("NGUICamera").GetComponent<NGUIManager>();
                if (!m_Singleton)
                {
                    Debug.LogError("There needs to be one active NGUIManager script on a GameObject in your scene.");
                }
            }
			
			return m_Singleton;
		}

		void OnDestroy()
		{
			m_Singleton = null;
		}

		/// <summary>
		/// Init is called here only when no GameState exists. In that case the English strings are
		/// also loaded.
		/// </summary>
		void Start()
		{
			// handles the case where we start the game up at this screen, in which the event manager is not ready yet (program launch)
			if (GameState.Instance() == null)
			{
				Init();
                Debug.LogWarning("Couldn't find game instance, so loading strings.");
                StringManager.LoadStrings(SystemLanguage.English);
			}
			
			lastRecordedMousePos = Input.mousePosition;
		}
		
		// Update is called once per frame
		void Update()
		{
			// Lets the inspector's TestState drive state changes, but only while Init found no
			// GameState.
			if (!mGame&&TestState!=mCurrentState)
			{
				NotifyStateChange(TestState);
			}
			
			// see if width/height have changed
			if (Screen.width != mLastScreenWidth || Screen.height != mLastScreenHeight)
			{
				// broacast that to everyone
				BroadcastMessage("NotifyResolutionChange", SendMessageOptions.DontRequireReceiver);
				
				mLastScreenWidth 	= Screen.width;
				mLastScreenHeight 	= Screen.height;
			}

            // While a standard dialog is up, any selection is remembered in
            // lastKeyboardSelectedObject and then cleared. This keeps controller navigation off
            // the screen behind the dialog.
            if (IsStandardDialogActive && SelectedObject())
            {
                Debug.LogWarning("Standard dialog activated. This should be handled better.");
                lastKeyboardSelectedObject = SelectedObject();
                SetSelectedObject(null);
            }

            // In debug builds without a GameState, pressing H shows a test hint on the objectives
            // panel.
            if (Debug.isDebugBuild)
            {
                if (!GameState.Instance() && Input.GetKeyUp(KeyCode.H))
                {
                    DoScreenHighlight(screen_Objectives.objectivesCenterObj, "Test Hint!", true, 0.6f);
                }
            }

            // Remembers the latest non-null selection, so controller mode can restore it after a
            // spell in mouse mode.
            if (SelectedObject() != null)
            {
                lastKeyboardSelectedObject = SelectedObject();
            }

            // Mouse movement of more than 5 pixels leaves controller mode, but this is ignored
            // during the first 5 seconds after a level loads. The stored position is still updated
            // during those seconds.
            if ((Input.mousePosition - lastRecordedMousePos).magnitude > 5.0f)
            {
                lastRecordedMousePos = Input.mousePosition;

                if (Time.timeSinceLevelLoad > 5.0f)
                {
                    SetControllerModeEnabled(false);
                }
            }

            float horizAxis = RTSInput.GetAxis("Horiz");
            float vertAxis = RTSInput.GetAxis("Vert");
            // Any change in either axis value enters controller mode, including an axis going back
            // to 0.
            if ((horizAxis != lastRecordedXAxis || vertAxis != lastRecordedYAxis))
            {
                lastRecordedYAxis = vertAxis;
                lastRecordedXAxis = horizAxis;
                SetControllerModeEnabled(true);
            }
        }

        public void OnLeaderboards_Dismissed()
        {
            LeaderboardScreen.SetActive(false);
        }

		/// <summary>
		/// Checks only the generic dialog; the rating dialog does not count here, unlike in
		/// DialogIsActive. Returns false and logs an error when there is no manager.
		/// </summary>
		public static bool DrawingDialog()
		{
			if (!NGUIManager.Instance())
			{
				Debug.LogError("Couldn't find NGUI Instance!");
				return false;
			}
			
			if (NGUIManager.Instance().dialogScreen.gameObject.activeInHierarchy)
				return true;
			
			return false;
		}
		
		/// <summary>
		/// Runs only once, guarded by the initialized flag. It turns on the mouse, schedules the
		/// key bindings and records the layer, then deactivates every active panel under
		/// "RootAnchor". activePanelRoot is set to the game-over panel, so the first
		/// NotifyStateChange hides that panel too. Without a GameState it also applies TestState
		/// and runs the launch screen's startup.
		/// </summary>
		public void Init()
		{
			if (initialized)
				return;

			gameObject.GetComponent<UICamera>().useMouse = true;
            SetNGUIKeyInputs();

			NGUILayerIndex 		= gameObject.layer;
			
			// grab the anchor
			Transform anchorXform = GameObject.Find("RootAnchor").transform;

			if (!screen_GameOver)
				screen_GameOver = GameObject.Find("Screen_GameOver").GetComponent<NGUIScreen_GameOver>();

			activePanelRoot = screen_GameOver.gameObject;

			// disable all panels that are children of anchor
			for (int i = 0; i < anchorXform.childCount; i++)
			{
				Transform child = anchorXform.GetChild(i);
				if (child.gameObject.activeSelf)
					child.gameObject.SetActive(false);
			}

			mGame = GameState.Instance();
			
			if (!mGame)
			{
				NotifyStateChange(TestState);
                Instance().screen_Launch.DoStartupInit();
            }
			
			// find UI camera in hierarchy
			for (Transform parent = gameObject.transform; !sceneUICamera && parent; parent = parent.transform.parent)
				sceneUICamera = parent.gameObject.GetComponent<UICamera>();
				
			// disable touch on that
			sceneUICamera.useTouch = false;

			// This is an assignment, not an addition, so any earlier selection callback is
			// replaced.
			UICamera.onSelectionChanged = new UICamera.OnSelectionChanged(NotifyNGUIChangedSelection);

			initialized = true;

            UICamera.GetAxis = new UICamera.GetAxisFunc(GetAxis);
        }

        public void SetNGUIKeyInputs()
        {
            StartCoroutine(SetNGUIInputs());
        }

        /// <summary>
        /// Waits one frame and then makes the first and second "MenuAction" bindings from cInput
        /// the two NGUI submit keys.
        /// </summary>
        private IEnumerator SetNGUIInputs()
        {
            yield return null;      // Null since the cInput manager isn't initialized in the same frame.

            UICamera uiCam = gameObject.GetComponent<UICamera>();
            string menuAction1_Name = cInput.GetText("MenuAction", 1);
            uiCam.submitKey0 = cInput.String2Key(menuAction1_Name);
            uiCam.submitKey1 = cInput.String2Key(cInput.GetText("MenuAction", 2));
        }

		/// <summary>
		/// Returns null when Init found no GameState.
		/// </summary>
		public Player Player()
		{
			if (mGame)
			{
				return mGame.mPlayer;
			}
			return null;
		}

		/// <summary>
		/// Hides the previous panel root, fires the exit event for the old state and then the entry
		/// event for the new one. For example, going from GS_Playing to GS_LaunchScreen fires
		/// "GameHud_Deactivate" and then "ActivateLaunchScreen". Only GS_GameOver assigns a new
		/// panel root, so for other states nothing replaces the hidden root. The game-over and HUD
		/// entry events fire only when no GameState exists.
		/// </summary>
		public void NotifyStateChange(CurrentGameState newState)
		{
			CurrentGameState oldState = mCurrentState;
			mCurrentState = newState;

			if (activePanelRoot)
			{
				activePanelRoot.SetActive(false);
			}
			
			if (newState == CurrentGameState.GS_GameOver)
			{
				activePanelRoot = screen_GameOver.gameObject;
				
				
				if (!mGame)
				{
					ActivateCodeEvent("DeathScreen_Activate");
				}
			}

			switch (oldState)
			{
			case CurrentGameState.GS_LaunchScreen:
				ActivateCodeEvent("DeactivateLaunchScreen");
				break;

			case CurrentGameState.GS_GameOver:
				ActivateCodeEvent("DeathScreen_Deactivate");
				break;

			case CurrentGameState.GS_Playing:
				ActivateCodeEvent("GameHud_Deactivate");
				break;
			}

			switch (newState)
			{
			case CurrentGameState.GS_LaunchScreen:
				ActivateCodeEvent("ActivateLaunchScreen");

                // The worlds screen is reopened through EnableScreenWithMode with the default
                // mode; any other remembered screen is simply reactivated.
                if (returnToMenuActiveScreen)
                {
                    if (returnToMenuActiveScreen == screen_Worlds.gameObject)
                    {
                        screen_Worlds.EnableScreenWithMode(WorldBrowseMode.Default);
                    }
                    else
                    {
                        returnToMenuActiveScreen.SetActive(true);
                    }

                    returnToMenuActiveScreen = null;
                }
               
                break;
                
			case CurrentGameState.GS_Playing:
				if (!GameState.Instance())
				{
					ActivateCodeEvent("GameHud_Activate");
				}
				break;
			}
		}

		/// <summary>
		/// Pops and deactivates screens until the launch screen is on top or the stack is empty.
		/// Then it makes the launch screen topmost, hides the main sub-screens, resets their
		/// default selections and selects the launch screen's default button.
		/// </summary>
		public void ForceGotoRootLaunchScreen()
		{
			while (screenStack.Count > 0 && screenStack.Peek() != screen_Launch)
			{
				NGUIScreen_Base screen = screenStack.Peek();
				screen.gameObject.SetActive(false);

				// Deactivating a screen may already have removed it from the stack, so the top
				// entry is popped only if it is still the same screen.
				if (screenStack.Peek() == screen)
				{
					screenStack.Pop();
				}
			}
			SetTopmostScreen(screen_Launch);
            screen_Player.gameObject.SetActive(false);
            screen_Player.ResetDefaultSelection();

			screen_Options.gameObject.SetActive(false);
            screen_Options.ResetDefaultSelection();

            screen_Leaderboards.gameObject.SetActive(false);
            screen_Leaderboards.ResetDefaultSelection();

            screen_Worlds.gameObject.SetActive(false);
            screen_Worlds.ResetDefaultSelection();

            screen_GameOver.gameObject.SetActive(false);
            screen_GameOver.ResetDefaultSelection();

            GameObject defaultItem = screen_Launch.GetDefaultSelectedButton();
            SetSelectedObject(defaultItem);
            Debug.Log(defaultItem.name);
		}

		/// <summary>
		/// Cancels any pending HUD action press and saves the current selection before the dialog
		/// opens. A later DeactivateStandardUIDialog pops that saved selection.
		/// </summary>
		public static void ActivateStandardUIDialog()
		{
            if (RaceTheSunHUD.Instance())
            {
                RaceTheSunHUD.Instance().bPendingActionPress = false;
            }

            PushSelectedObject();

            ActivateCodeEvent("ActivateStandardDialog");
            standardDialogActive = true;
        }
		
		public static void DeactivateStandardUIDialog()
		{
            PopSelectedObject();
			ActivateCodeEvent("DeactivateStandardDialog");
            standardDialogActive = false;
		}

		/// <summary>
		/// Writes to the first UILabel found on the named object or its children. GameObject.Find
		/// locates only active objects.
		/// </summary>
		public static void UpdateLabel(string widgetName, string labelVal)
		{
			GameObject widgetObj = GameObject.Find(widgetName);
			
			if (widgetObj)
			{
				widgetObj.GetComponentInChildren<UILabel>().text = labelVal;
			}
			else
			{
                Debug.LogWarning("NGUIManager.UpdateLabel couldn't find: " + widgetName);
            }
		}
		
		/// <summary>
		/// Walks backwards so that each index stays valid while DestroyImmediate removes children
		/// one at a time.
		/// </summary>
		public static void DeleteAllChildren(GameObject o)
		{
			for (int i = o.transform.childCount - 1; i >= 0; i--)
			{
				DestroyImmediate(o.transform.GetChild(i).gameObject);
			}
			
			o.transform.DetachChildren();
		}

		/// <summary>
		/// Does nothing if no active object has this name. SendMessage is used with its default
		/// option, so Unity logs an error when the object has no OnClick receiver.
		/// </summary>
		public static void ActivateCodeEvent(string objName)
		{
			GameObject go = GameObject.Find(objName);
			if (go)
			{
				go.SendMessage("OnClick");
			}
		}

        /// <summary>
        /// Clears the button's four navigation links so the controller cannot move off it, and
        /// selects it. It then disables the enabled colliders of every other UIButton under this
        /// manager, so the mouse cannot pick those buttons either. Nothing happens if the button
        /// has no UIKeyNavigation.
        /// </summary>
        public void LockSelectionToButton(GameObject button)
        {
            UIKeyNavigation uiScript = button.GetComponent<UIKeyNavigation>();
            if (uiScript)
            {
                lockedButtonKeyDirections[0] = uiScript.onLeft;
                lockedButtonKeyDirections[1] = uiScript.onRight;
                lockedButtonKeyDirections[2] = uiScript.onUp;
                lockedButtonKeyDirections[3] = uiScript.onDown;

                uiScript.onLeft = null;
                uiScript.onRight = null;
                uiScript.onUp = null;
                uiScript.onDown = null;
                
                lockedButtonSelection = button;
                SetSelectedObject(button);

                UIButton[] uis = gameObject.GetComponentsInChildren<UIButton>();

                for (int i = 0; i < uis.Length; i++)
                {
                    Component comp = uis[i];
                    Collider compCol = comp.GetComponent<Collider>();
                    if (comp.gameObject != button && compCol && compCol.enabled)
                    {
                        compCol.enabled = false;
                        lockedButtonTempDisabledColliders.Add(compCol);
                    }
                }
            }
        }

        /// <summary>
        /// Puts the saved navigation links back and re-enables only the colliders it recorded, then
        /// empties that list.
        /// </summary>
        public void UnlockButtonSelection()
        {
            if (lockedButtonSelection)
            {
                UIKeyNavigation uiButKeys = lockedButtonSelection.GetComponent<UIKeyNavigation>();
                uiButKeys.onLeft = lockedButtonKeyDirections[0];
                uiButKeys.onRight = lockedButtonKeyDirections[1];
                uiButKeys.onUp = lockedButtonKeyDirections[2];
                uiButKeys.onDown = lockedButtonKeyDirections[3];

                lockedButtonSelection = null;
            
                foreach (Collider c in lockedButtonTempDisabledColliders)
                {
                    c.enabled = true;
                }
                lockedButtonTempDisabledColliders.Clear();
            }
        }

        /// <summary>
        /// While a button is locked, this puts the selection back on it every frame if anything
        /// else takes it.
        /// </summary>
        private IEnumerator MonitorSelectionLock()
        {
            while (lockedButtonSelection != null)
            {
                if (controllerSelectedObject != lockedButtonSelection)
                {
                    SetSelectedObject(lockedButtonSelection);
                }

                yield return null;
            }
        }

        /// <summary>
        /// Shows a dialog with no buttons and a 30-second countdown. After 30 seconds of scaled
        /// game time, it closes the dialog and reports success to the callback with an empty
        /// string.
        /// </summary>
        public static void FakeAdDialog(AdManager.AdCallback adFinished)
        {
            Instance().Dialog("Error", "Ads are currently not available. Please wait 30 seconds...", DialogType.NO_BUTTONS, null, null, null, 30);
            Instance().StartCoroutine(FakeAd(adFinished));
        }

        private static IEnumerator FakeAd(AdManager.AdCallback adFinished)
        {
            yield return new WaitForSeconds(30);

            Instance().DialogClose();
            adFinished(true, "");
        }

        /// <summary>
        /// True if either the generic dialog or the rating dialog is active in the hierarchy.
        /// </summary>
        public bool DialogIsActive()
        {
            return dialogScreen.gameObject.activeInHierarchy || ratingDialogScreen.gameObject.activeInHierarchy;
        }

		public void Dialog(string title, string message, DialogType type = DialogType.OK, GenericDialogMessage onOK = null, GenericDialogMessage onCancel = null, GenericDialogMessage onNo = null, int countdownSeconds = 0)
		{
            dialogScreen.DoDialog(title, message, type, onOK, onCancel, onNo, countdownSeconds);
		}


        public void DialogWithInput(string title, string message, bool showOK, bool showCancel, StringDialogMessageValidate onOK, GenericDialogMessage onCancel = null)
        {
            dialogScreen.DoDialogWithInput(title, message, showOK, showCancel, onOK, onCancel);
        }

		/// <summary>
		/// Also hides the login and options screens, not only the two dialogs.
		/// </summary>
		public void DialogClose()
		{
            dialogScreen.gameObject.SetActive(false);
			ratingDialogScreen.gameObject.SetActive(false);
			loginScreen.gameObject.SetActive(false);

			screen_Options.gameObject.SetActive(false);
		}

		// rating dialogs
        public void RatingDialog(string title, float startValue, float minValue, float maxValue, int steps = 0, GenericRatingDialogMessage onOK = null, GenericDialogMessage onCancel = null)
		{
            ratingDialogScreen.DoDialog(title, startValue, minValue, maxValue, steps, onOK, onCancel);
		}

		// share dialog
		public void ShareDialog( string title, string inputText, Texture2D texture, GenericDialogMessage onShare = null, GenericDialogMessage onCancel = null)
		{
		}
		
		/// <summary>
		/// The message reaches this object and all of its children; having no receiver is allowed.
		/// </summary>
		public void OnPlayerPanelExit()
		{
			// broadcast to everyone
			gameObject.BroadcastMessage("OnPlayerPanelDismissed", SendMessageOptions.DontRequireReceiver);
		}
		
		/// <summary>
		/// World message stuff, for unlocksk, new worlds, etc
		/// </summary>
		/// <param name="worldName"></param>
		public void UserWorldMsg_Activate(string worldName, string authorName)
		{
			if (userWorldMsg_WorldName)
			{
				userWorldMsg_WorldName.text = worldName;
			}

			if (userWorldMsg_Author && authorName != null)
			{
				userWorldMsg_Author.text = authorName;
			}
			else
			{
				userWorldMsg_Author.gameObject.SetActive(false);
			}

			ActivateCodeEvent("UserWorldMsg_Activate");
		}
		
		public void UserWorldMsg_Deactivate()
		{
			ActivateCodeEvent("UserWorldMsg_Deactivate");
		}

		/// <summary>
		/// Moves the highlight circle onto the target: the target's world position is converted
		/// into the highlight parent's local space, with z set to 0. The OK button gets its click
		/// handler and is shown only when requested, in which case it also takes the controller
		/// selection.
		/// </summary>
		public void DoScreenHighlight(GameObject targetObj, string hintText, bool showOKButton = false, float circleSize = 0.6f)
		{
			hintHighlight_Parent.SetActive(true);
            hintHighlight_Parent.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);

			UIEventListener.Get(hintHighlight_Ok).onClick = OnClickHintOK;

			// move the hint to the target position
			Vector3 targetPos = targetObj.transform.position;
			Vector3 localPos = hintHighlight_Parent.transform.InverseTransformPoint(targetPos);
			localPos.z = 0;
			hintHighlight_CircleParent.transform.localPosition = localPos;
			
			isShowingHighlight = true;

			float texScale = 4.0f;
			
			// The circle is drawn on a quad scaled by 4, so the UV rect is widened to match. With
			// the default 0.6: circleSize becomes 0.15, uvRange is 1/0.15 ≈ 6.67, and the rect
			// starts at 0.5 − 3.33 ≈ −2.83 on both axes, centred on the texture.
			circleSize/= texScale;
			
			float uvRange = 1.0f / circleSize;
			
			circleTex.uvRect = new Rect(-uvRange/2 + 0.5f, -uvRange/2 + 0.5f, uvRange, uvRange);
			
			hintHighlight_Scale.transform.localScale = new Vector3(texScale, texScale, 1.0f);

            hintHighlight_Ok.SetActive(showOKButton);

            hintHighlight_Text.text = hintText;

            if (showOKButton)
            {
                NGUIManager.SetSelectedObject(hintHighlight_Ok);
            }
		}
		
		/// <summary>
		/// Only hides the highlight and fires the "DeactivateStandardDialog" event.
		/// standardDialogActive and the selection stack are left as they are.
		/// </summary>
		public void EndScreenHighlight()
		{
			hintHighlight_Parent.SetActive(false);
			isShowingHighlight = false;
			ActivateCodeEvent("DeactivateStandardDialog");
		}
		
		public void OnClickHintOK(GameObject obj)
		{
			EndScreenHighlight();
		}
		
		/// <summary>
		/// Handles transitions
		/// </summary>
		public IEnumerator DelayedRefreshWidgets()
		{
			yield return null;

			UIPanel[] panels = gameObject.GetComponentsInChildren<UIPanel>(); 
			for (int i = 0, imax = panels.Length; i < imax; ++i)
            {
                panels[i].SetDirty();
                panels[i].SortWidgets();
            }
		}

        /// <summary>
        /// Acts only when the mode really changes, or when controller mode is requested while
        /// nothing is selected. The cursor is hidden in controller mode only in non-debug builds.
        /// Turning controller mode off enables the mouse and clears the selection.
        /// </summary>
        public void SetControllerModeEnabled(bool enabled)
        {
            bool controllerInputEnabled = (UICamera.currentScheme == UICamera.ControlScheme.Controller);
            if (enabled != controllerInputEnabled || (enabled && SelectedObject() == null))
            {
                if (!Debug.isDebugBuild)
                {
                    Cursor.visible = !enabled;
                }

                Instance().gameObject.GetComponent<UICamera>().useMouse = !enabled;

                if (enabled == false)
                {
                    SetSelectedObject(null);
                }
                else
                {

                    UICamera.currentScheme = UICamera.ControlScheme.Controller;

                    // Reselects the last selection if it is still active and lies under the
                    // topmost screen. The objectives panel's configure-ship button is an exception
                    // allowed while game over is on top, because NotifyScreenActivated never puts
                    // the objectives panel on the stack. Otherwise the topmost screen picks its
                    // own default.
                    bool bReselectLast = false;
                    if (lastKeyboardSelectedObject)
                    {
                        if (lastKeyboardSelectedObject.activeInHierarchy && lastKeyboardSelectedObject.transform.IsChildOf(TopMostScreen().transform))
                        {
                            bReselectLast = true;
                        }

                        if (lastKeyboardSelectedObject == screen_Objectives.configureShipBtn && TopMostScreen() == screen_GameOver)
                        {
                            bReselectLast = true;
                        }
                    }

                    if (bReselectLast)
                    {
                        SetSelectedObject(lastKeyboardSelectedObject);
                    }
                    else
                    {
                        DoAutoSelect();
                    }
                }
            }
        }

        public void DoAutoSelect()
        {
            if (screenStack.Count > 0)
            {
                TopMostScreen().DoAutoSelectObject();
            }
        }

        /// <summary>
        /// The latest non-null selection, written by Update. PushSelectedObject saves it when
        /// nothing is currently selected.
        /// </summary>
        static public GameObject lastKeyboardSelectedObject = null;

        /// <summary>
        /// Selections saved by PushSelectedObject. An entry can be null if both the current and the
        /// last selection were null.
        /// </summary>
        static Stack<GameObject> selectionStack = new Stack<GameObject>();
        static public void PushSelectedObject()
        {
            GameObject currentSelection = SelectedObject();
            Debug.Log("Push selected object", currentSelection);
            if (currentSelection == null)
            {
                currentSelection = lastKeyboardSelectedObject;
            }

            selectionStack.Push(currentSelection);
        }

        static private GameObject controllerSelectedObject;
        /// <summary>
        /// Returns the cached controller selection, not NGUI's own UICamera.selectedObject.
        /// </summary>
        public static GameObject SelectedObject()
        {
            return controllerSelectedObject;
        }
        /// <summary>
        /// Always switches NGUI to the controller scheme, even when clearing the selection with
        /// null.
        /// </summary>
        public static void SetSelectedObject(GameObject selected)
        {
            controllerSelectedObject = selected;
            UICamera.currentScheme = UICamera.ControlScheme.Controller;

            //These if statements synchronize the OnSelect notification with the controllerSelectedObject notification.
            //  There is an issue with internally synchronize NGUI's UICamera.selectedObject--probably a subscription issue.
            // To workaround, if the current selected object == the controller's selected object
            if (selected != null && selected == UICamera.selectedObject)
            {
                UIButtonColor colors = selected.GetComponent<UIButtonColor>();
                if (colors && colors.state != UIButtonColor.State.Hover)
                {
                    UICamera.Notify(selected, "OnSelect", true);
                }
            }
            UICamera.selectedObject = selected;
        }
        /// <summary>
        /// Installed as UICamera.onSelectionChanged in Init. A selection without a UIKeyNavigation
        /// clears the controller selection; a null selection is stored as null.
        /// </summary>
        public static void NotifyNGUIChangedSelection(GameObject selection)
        {
            // Some notifications hit this but do not actually change the NGUI selected object.
            // Therefore notification are only valid if they are selecting an object that has a key navigator.
            if (selection && selection.GetComponent<UIKeyNavigation>() == null)
            {
                controllerSelectedObject = null;
            }
            else
            {
                controllerSelectedObject = selection;
            }
        }

        /// <summary>
        /// Pops saved selections, throwing away ones that are destroyed or inactive, until it finds
        /// one it can select. If none is left, the topmost screen auto-selects. Nothing happens,
        /// and the stack is untouched, when the manager is missing or inactive.
        /// </summary>
        public static void PopSelectedObject()
        {
            if (Instance() && Instance().gameObject.activeInHierarchy)
            {
                bool bStackValidObject = false;
                while (selectionStack.Count > 0)
                {
                    GameObject selection = selectionStack.Pop();

                    if (selection && selection.activeInHierarchy)
                    {
                        SetSelectedObject(selection);
                        bStackValidObject = true;
                        break;
                    }
                }

                if (!bStackValidObject)
                {
                    Instance().DoAutoSelect();
                }
            }
        }

        /// <summary>
        /// The top of screenStack is the topmost screen. m_CurrentTopmostScreen is the last screen
        /// told it became topmost, and it can differ from the top of the stack, for example after
        /// ForceGotoRootLaunchScreen when the stack is empty.
        /// </summary>
        static Stack<NGUIScreen_Base> screenStack = new Stack<NGUIScreen_Base>();
        static NGUIScreen_Base m_CurrentTopmostScreen = null;

        /// <summary>
        /// Activation saves the old top's selection, pushes the screen unless it is already on top,
        /// and makes it topmost. Deactivation pops only from the top: entries that are this screen,
        /// null or inactive are removed, and popping stops at the first other active screen. For
        /// example, with Launch, Options, Worlds (Worlds on top), deactivating Options stops at
        /// once and leaves Options in the stack. The objectives panel is ignored. Instance() is
        /// called first, so m_Singleton is set before it is used below.
        /// </summary>
        public static void NotifyScreenActivated(NGUIScreen_Base screen, bool activated)
        {
            if (screen == Instance().screen_Objectives)
            {
                return;
            }

            if (activated)
            {
                if (screenStack.Count > 0)
                {
                    screenStack.Peek().RecordSelectedObject(SelectedObject());
                }

                if (TopMostScreen() != screen)
                {
                    screenStack.Push(screen);
                }
                SetTopmostScreen(screen);
            }
            else
            {
                while (screenStack.Count > 0)
                {
                    NGUIScreen_Base screenFromStack = screenStack.Peek();
                    if (screenFromStack != screen &&
                        screenFromStack != null &&
                        screenFromStack.gameObject.activeInHierarchy)
                    {
                        break;
                    }
                    screenStack.Pop();

                    if (screenStack.Count > 0 && screenStack.Peek().gameObject.activeInHierarchy)
                    {
                        SetTopmostScreen(screenStack.Peek());
                    }
                }
            }


            Instance().StartCoroutine(Instance().DelayedRefreshWidgets());

            NGUIScreen_Base topmost = TopMostScreen();
            // HUD, game-over and objectives screens count as in-game; any other topmost screen, or
            // none, counts as menus. An active level-up screen always means menus.
            bool inInterface = (topmost == m_Singleton.screen_HUD || topmost == m_Singleton.screen_GameOver || topmost == m_Singleton.screen_Objectives);
            if (m_Singleton.screen_Levelup.gameObject.activeInHierarchy)
            {
                inInterface = false;        // Always in menus if levelup screen.
            }

            ScreenOverlayManager.Instance().SetIsInMenus(!inInterface);
        }

        /// <summary>
        /// The previous screen is told it is no longer topmost only when it differs from the new
        /// one. The new screen is always told it became topmost, even if it was already.
        /// </summary>
        private static void SetTopmostScreen(NGUIScreen_Base screen)
        {
            if (m_CurrentTopmostScreen && m_CurrentTopmostScreen != screen)
            {
                m_CurrentTopmostScreen.NotifyNotTopmost();
            }
            m_CurrentTopmostScreen = screen;
            screen.NotifyBecameTopmost();
        }
        public static NGUIScreen_Base TopMostScreen()
        {
            if (screenStack.Count > 0)
            {
                return screenStack.Peek();
            }
            return null;
        }

        /// <summary>
        /// The coroutine is started by name, so StopCoroutine can cancel a debounce already
        /// running. A new call therefore restarts the timer rather than stacking two of them.
        /// </summary>
        public void DisableInputForTime(float forTime)
        {
            StopCoroutine("DebounceInput");
            StartCoroutine("DebounceInput", forTime);
        }
        /// <summary>
        /// Uses real time, so the delay is not affected by Time.timeScale, for example while the
        /// game is paused.
        /// </summary>
        private IEnumerator DebounceInput(float time)
        {
            UICamera.disableInput = true;
            float startTime = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - startTime < time)
            {
                yield return null;
            }
            UICamera.disableInput = false;
        }

        /// <summary>
        /// Passes the DLC update on only while the worlds screen is active itself.
        /// </summary>
        public void NotifyDLCUpdated()
        {
            if (screen_Worlds.gameObject.activeSelf)
            {
                screen_Worlds.DLCUpdated();
            }
        }

        public void DoDemoSplash()
        {
            screen_DemoSplash.gameObject.SetActive(true);
        }
}
