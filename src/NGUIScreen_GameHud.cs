/*
 * In-game HUD covering the score background shift, tri combo pips, pickup counters, ability icons,
 * pause menu buttons and floating score popups. OnEnable wires the button handlers and shows the
 * multiplier only when its feature is unlocked. The combo pips form a grid of
 * Player.TRI_COMBO_COUNT_MAX children cloned from multiplierPipPrefab. AddTriComboPip lights them
 * one at a time and, on reaching the max, plays ComboFilledSequenced, whose
 * doingTriLevelupSequence flag makes later pip activations wait. ResetHud and ResetTriComboCount
 * return the pips and counters to their start state.
 */
using UnityEngine;
using System.Collections;

public class NGUIScreen_GameHud : NGUIScreen_Base
{
	[System.Serializable]
	public class PickupHudObject
	{
		public GameObject model = null;
		public UILabel counterLabel = null;
		public GameObject holder = null;
	}

	[System.Serializable]
	public class AbilityHudObject
	{
		public UISprite icon = null;
		public GameObject holder = null;
	}

	public GameObject hudMsgObj;
	public Transform hudMsgAnim ;
	public GameObject multiplierPipPrefab;
	public GameObject[] multiplierPips;
	public UIGrid multiplierPipGrid;
	public UISprite multiplierBG;
	public UILabel scoreLabel;
	public UILabel multiplierLabel;
	public UILabel messageLabel;
	public GameObject multiplierRoot;
	public GameObject pauseButton;
	public GameObject resumeButton;
	public GameObject cameraToggleButton;
	public GameObject mainMenuButton;
    public GameObject portalIndicatorObj;
    public UILabel cameraModeLabel;
	public GameObject controlsToggleButton;
	public UILabel controlsToggleLabel;
	public UILabel extraScoreTemplate;
	public Transform scoreBGParent;
	public float scoreBGShiftPerDigit;
	public int scoreBGMinDigits;
	public UIButton jumpButton;

	/// <summary>
	/// Three slots each; the update methods index them directly, and UpdateAbilities always uses
	/// indexes 0 to 2.
	/// </summary>
	public PickupHudObject[] pickupSlots = new PickupHudObject[3];
	public AbilityHudObject[] abilitySlots = new AbilityHudObject[3];
  
	/// <summary>
	/// Index of the next pip to light; it wraps to 0 when a combo fills.
	/// </summary>
	private int comboCountCurrent;
    private bool doingTriLevelupSequence;
    
    public override GameObject GetDefaultSelectedButton()
    {
        // Focus defaults to Resume only while paused; otherwise null, without the base warning.
        if(Game().Paused())
        {
            return resumeButton;
        }

        return null;
    }

    public override void OnEnable()
    {
		base.OnEnable ();
		InitMultiplierComboPrefab();

		// Without a GameState the multiplier visibility is left as it is, and the ability icons
		// and pips are refreshed instead.
		if( Game() )
		{
			PlayerStats statsLogic = Game().mStatsLogic;
            PlayerCurrentStats currentStats = Game().mStats;

			bool isUnlocked = statsLogic.IsItemUnlocked(currentStats, ItemID.Feature_Multiplier);

			multiplierRoot.SetActive(isUnlocked);
        } 
		else 
		{
			UpdateAbilities();
			ResetTriComboCount ();
        }

        bool pauseButtonActive = false;

		pauseButton.SetActive(pauseButtonActive);
		// Handlers are assigned with =, not +=, so each enable replaces them rather than stacking
		// them.
		UIEventListener.Get (pauseButton).onClick = OnClickPause;
		UIEventListener.Get (resumeButton).onClick = OnClickResume;
		UIEventListener.Get (cameraToggleButton).onClick = onClickCameraToggle;
		UIEventListener.Get (mainMenuButton).onClick = OnClickMain;
		UIEventListener.Get (jumpButton.gameObject).onPress = OnPressJump;
		UIEventListener.Get (controlsToggleButton).onClick = OnClickControlsToggle;

		if (extraScoreTemplate.gameObject.activeSelf) 
		{
			extraScoreTemplate.gameObject.SetActive (false);	
		}

		if (GameState.IsVRMode ()) 
		{
			controlsToggleButton.SetActive (true);
		}
	}

    public void ActivatePause()
    {
        NGUIManager.ActivateCodeEvent("Pause_Activate");
        NGUIManager.SetSelectedObject(resumeButton);
		UpdateCameraModeLabel();
		UpdateControlsLabel ();
    }

	public bool ShowJumpButton()
    {
		return Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;
	}

    public void OnUpdateJumpVisibility()
    {
		Player player = ThePlayer ();

		// On other platforms the jump button is left untouched; on mobile it shows only while
		// NumJumpPowerups is above 0.
		if (player && ShowJumpButton ())
		{
			int jumpPowerUps = player.NumJumpPowerups;

			jumpButton.gameObject.SetActive (jumpPowerUps > 0);
		}
	}

	public void OnClickPause(GameObject source)
	{
		Game().SetPaused (true);
	}

	public void OnClickResume(GameObject source)
	{
		Game().SetPaused (false);
	}

	public void onClickCameraToggle(GameObject source)
	{
		if (Game ().mPlayer) 
		{
			Game ().mPlayer.ToggleCameraMode ();
			UpdateCameraModeLabel ();
		}
	}

	void UpdateCameraModeLabel()
    {
        if(cameraModeLabel)
        {
            // Camera modes other than the two listed leave the label text unchanged.
            switch (Game().currentCameraMode)
            {
                case CameraMode.Default: cameraModeLabel.text = "Default"; break;
                case CameraMode.FirstPerson: cameraModeLabel.text = "First Person"; break;
            }
        }
	}

	public void OnClickControlsToggle(GameObject source)
	{
		if (GameState.IsVRMode()) 
		{
			VRControls.ToggleControls ();
		}

		UpdateControlsLabel ();
	}

	void UpdateControlsLabel()
    {
		UpdateControlsToggleLabel(controlsToggleLabel);
	}

	static public void UpdateControlsToggleLabel(UILabel label)
    {
		if (GameState.IsVRMode ()) 
		{
			label.text = VRControls.GetControlModeDesc ();
        } 
	}

	public void OnPressJump(GameObject source, bool state)
	{
		Player player = ThePlayer ();

		if (player) 
		{
			if (state) 
			{
				player.DoJump ();
			}
		}
	}

	public void OnClickMain(GameObject source)
	{
        NGUIManager.Instance ().Dialog (StringManager.GetString ("promptHdr_QuitRound"), StringManager.GetString ("promptMsg_QuitRound"),
			DialogType.OK_CANCEL,
			delegate()
			{
				// Confirming unpauses before leaving for the launch screen; Cancel does nothing.
				Game().SetPaused(false);
				GameState.Instance ().GotoLaunchScreen_Async (true, false);
			},
			delegate()
			{
			}
		);
	}

	public void InitMultiplierComboPrefab()
	{
		// The body runs once: after the prefab is detached its parent is null, and later calls
		// return at once.
		if( multiplierPipPrefab.transform.parent )
		{
			// Assigning transform.parent keeps the world transform, which changes localScale, so
			// the authored local scale is saved and put back.
			Vector3 currentScale = multiplierPipPrefab.transform.localScale;
			multiplierPipPrefab.transform.parent = null;  // make sure multiplierPipPrefab isn't a child of the multiplierPipGrid, since we need to disable it later
			multiplierPipPrefab.transform.localScale = currentScale;
			multiplierPipPrefab.SetActive(false);
			SetupTriComboGrid();
		}
	}

	public void SetupTriComboGrid()
	{
		// Add on empty pips if there are existing pips to cover the max count
		int comboMax = Player.TRI_COMBO_COUNT_MAX;
		int currentChildCount = multiplierPipGrid.transform.childCount;

		// Only missing pips are added. With 2 children and a max of 5, three clones are added;
		// with 5 or more, none are.
		for( int i = currentChildCount; i < comboMax; i++)
		{
			NGUITools.AddChild(multiplierPipGrid.gameObject, multiplierPipPrefab).SetActive(true);
		}
           
        multiplierPipGrid.Reposition();
	}

	public void ResetTriComboCount()
	{
		InitMultiplierComboPrefab();
        // Stops a running fill sequence, which is why ResetHud also clears doingTriLevelupSequence
        // itself.
        StopCoroutine("ComboFilledSequenced");

        int comboMax = Player.TRI_COMBO_COUNT_MAX;
		Transform gridTransform = multiplierPipGrid.transform;

		// Assumes the grid holds at least comboMax children, which SetupTriComboGrid provides on
		// the first InitMultiplierComboPrefab call.
		for( int i = 0; i < comboMax; i++)
		{
			GameObject tri = gridTransform.GetChild(i).gameObject;
			tri.transform.Find("ActiveVisual").gameObject.SetActive (false);
			UISprite unactiveVis = tri.transform.Find("UnactiveVisual").gameObject.GetComponent<UISprite> ();

			if (unactiveVis) 
			{
				unactiveVis.color = Color.black;	
				unactiveVis.gameObject.SetActive (true);
			}
			tri.transform.localScale = multiplierPipPrefab.transform.localScale;
		}

		comboCountCurrent = 0;
	}

	public void AddTriComboPip()
    {
		// With a max of 5, the fifth call lights index 4 at once unless an earlier fill sequence
		// is still running, since the flag is checked before the new sequence sets it. It then
		// starts the fill sequence and wraps the count to 0.
		StartCoroutine (AddTriPipInternal (comboCountCurrent));

		comboCountCurrent++;

		int comboMax = Player.TRI_COMBO_COUNT_MAX;

		if ( comboCountCurrent == comboMax) 
		{
			StartCoroutine ("ComboFilledSequenced");
			comboCountCurrent = 0;
		}
	}

	IEnumerator AddTriPipInternal(int index)
    {
        // wait until any level up sequence has played before doing this onClick event, which activates the sounds for this event
        while (doingTriLevelupSequence)
        {
            yield return null;
        }

        multiplierPipGrid.transform.GetChild(index).Find("Activate").gameObject.SendMessage("OnClick");
	}

	public void AddPoints(int points)
	{
		// Clones the hidden template under the same parent, triggers the clone's OnClick receivers
		// and destroys the clone after one second; 1500 shows as "1,500" where commas separate
		// thousands.
		GameObject extraScore = GameObject.Instantiate (extraScoreTemplate.gameObject, extraScoreTemplate.transform.position, extraScoreTemplate.transform.rotation);
		extraScore.transform.parent = extraScoreTemplate.transform.parent;
		extraScore.SetActive (true);
		extraScore.GetComponent<UILabel> ().text = points.ToString ("n0");
		extraScore.SendMessage ("OnClick");
		Destroy (extraScore, 1.0f);
	}

	IEnumerator ComboFilledSequenced()
    {
        doingTriLevelupSequence = true;
        float delay = 0.15f;

        // Fires each pip's "Filled" OnClick 0.15 s apart, so with 5 pips the flag stays set for
        // about 0.75 s.
        for ( int i=0; i<multiplierPipGrid.transform.childCount; i++)
        {
            GameObject tri = multiplierPipGrid.transform.GetChild(i).Find("Filled").gameObject; 
            tri.SendMessage("OnClick");
            yield return new WaitForSeconds(delay);
        }

        doingTriLevelupSequence = false;
    }

	public void UpdatePickupCount(int index, int amount, int max)
	{
		if( !pickupSlots[index].counterLabel || !pickupSlots[index].model)
		{
			Debug.LogError("tried to update hud counter for slot " + index + " but that slot wasn't setup!");
			return;
		}

		// Model and counter hide at 0; for example, amount 2 and max 3 shows "2/3".
		pickupSlots[index].model.SetActive(amount > 0);
		pickupSlots[index].counterLabel.gameObject.SetActive(amount > 0);
		pickupSlots[index].counterLabel.text = amount.ToString() + "/" + max;
		pickupSlots[index].holder.SetActive (max > 0); // disable grid holder if the max powerups are 0 
    
    }

	public void UpdateAbilities()
	{
		Player player = ThePlayer();
		// Starts at 3, so without a player all three holders are shown with the magnet sprite.
		int abilityCount = 3;

		for (int i = 0; i < 3; i++)
		{
			string spriteName = null;

			if (player)
			{
				// With a player, holder i shows only when more than i abilities are unlocked, so 2
				// unlocked shows slots 0 and 1. A negative assigned index leaves that slot's icon
				// hidden.
				abilityCount = player.StatsLogic().UnlockedAbilities(player.Stats());

				int abilityIndex = player.Stats().mAssignedAbilities[i];

				if (abilityIndex >= 0)
				{
					spriteName = player.StatsLogic().mAbilityDefs[abilityIndex].SpriteName;
				}
			}
			else
			{
				// for our profile screen in launch, just show the magnet as assigned
				spriteName = "mag-ability";
			}

			if (spriteName != null)
			{
				abilitySlots[i].icon.spriteName = spriteName;
				abilitySlots[i].icon.gameObject.SetActive(true);
			}
			else
			{
				abilitySlots[i].icon.gameObject.SetActive(false);
			}

			abilitySlots[i].holder.SetActive(abilityCount > i);

		}

	}

	public void ResetHud()
	{
        // disable any 'bounce' tweens that may be playing
        UITweener[] tweens = multiplierBG.GetComponents<UITweener>();

        foreach(UITweener tween in tweens)
        {
            tween.StopAllCoroutines(); // in case color is trying to reset itself
            tween.enabled = false;
        }

        multiplierBG.color = Color.white;

        NGUIManager.ActivateCodeEvent("GameHud_Reset");

        hudMsgAnim.localPosition = new Vector3(0, -300, hudMsgAnim.localPosition.z);
		ResetTriComboCount ();
		// Cleared here because stopping ComboFilledSequenced skips its own reset of the flag.
		doingTriLevelupSequence = false;
    }

	public void Update()
	{
        int scoreLen = scoreLabel.text.ToString().Length;

		if( scoreLen > scoreBGMinDigits) 
		{
			// Shifts the background along x for each digit beyond the minimum: 7 digits, a minimum
			// of 5 and 10 per digit give x = 20. The two-argument Vector3 sets z to 0.
			float DigitDiff = scoreLen - scoreBGMinDigits;
			float shift = DigitDiff * scoreBGShiftPerDigit;
			scoreBGParent.localPosition = new Vector3(shift, scoreBGParent.localPosition.y);
		}
	}
  
	public void HudMessageDeactivated()
    {
        hudMsgObj.SetActive(false);
	}

}
