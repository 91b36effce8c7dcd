/*
 * Drives the objectives panel: three objective slots, an XP tally row of pips, the ability slot
 * icons and the daily reward icons, all rebuilt from the player's stats. On enable it builds the
 * objective slots once, then refreshes everything a frame later. At the end of a game,
 * DoCompleteObjectives animates each completed objective's reward pips into the XP tally, and
 * DoLevelupSequence commits one XP point per pip. When a level is reached, it runs the level-up
 * dialog, whose pages LevelUpToNextItem steps through until it clears showingLevelupDialog.
 * DoSwapObjectives slides finished slots out, and ObjectiveLerpOutComplete refills them and slides
 * them back in once no level-up dialog is showing.
 */
using UnityEngine;
using System;
using System.Collections;

public class NGUIScreen_ObjectivesPanel : NGUIScreen_Base
{	
	/// <summary>
	/// Filled in OnEnable by looking up the Objective_0..2 children of objectivesTable; slot index
	/// i maps to the current objective at position i.
	/// </summary>
	public GameObject[] objectiveRootObjects = new GameObject[3];
	public GameObject configureShipBtn = null;

	public GameObject PipPrefab = null;	// Used for objective tallies as well as level up.

	public UITable objectivesTable = null;
	public GameObject objective_0;		// Container for objectives with UITable onClick's and UILerp screen transitions
	
	public AudioClip finishedObjectiveSound = null;
	public AudioClip levelupSound = null;
	
	public GameObject maxLevelMsg = null;
	public GameObject xpTallyContainer = null;
	public GameObject[] abilityIconRoots = new GameObject[3];
	
	/// <summary>
	/// Page cursor for the level-up dialog: values below mUnlocks.Length are item pages, the value
	/// equal to it is the tri reward page, and one past that closes the dialog.
	/// </summary>
	private int LevelupItemIndex = 0;
	public int ItemDisplayIndex
	{
		get {
			return LevelupItemIndex;	
		}
	}
	
	/// <summary>
	/// Set while the level-up dialog is up; DoLevelupSequence and DoObjectiveAnimateIn poll it
	/// every frame and resume only once LevelUpToNextItem clears it.
	/// </summary>
	private bool showingLevelupDialog = false;
	
	/// <summary>
	/// Incremented per slot swapped out in DoSwapObjectives and decremented as each slide-out tween
	/// reports completion.
	/// </summary>
	private int numAnimatingObjectives = 0;

	
	/// <summary>
	/// Level definition whose mUnlocks and triReward the dialog pages show; set in
	/// DoLevelupSequence before the first LevelUpToNextItem call.
	/// </summary>
	private PlayerLevelDefinition levelupInfo = null;
	
	public override GameObject GetDefaultSelectedButton()
	{
		return null;
	}
	
	public GameObject[] m_DailyRewardIcons;
	public GameObject m_DailyChallengedLockMsg;
	public GameObject m_DailyChalengeUnlockedMsg;
	
	public override void OnDisable()
	{
		base.OnDisable();
		// The flag is static, so it is cleared here in case a DoCompleteObjectives coroutine was
		// cut off by the disable before reaching its own reset.
		doingEndGameLevelUp = false;
	}
	
	private bool initialized = false;
	public GameObject objectivesCenterObj = null;
	
	public override void OnEnable()
	{
		base.OnEnable();
	
		// One-time setup; later enables skip cloning so the table keeps exactly three objective
		// children.
		if(!initialized)
		{
			initialized = true;

			UIEventListener.Get(configureShipBtn).onClick +=onClickGameOver_PlayerScreen;


			if(objective_0) {
		
				// Create remaining two objectives for UITable:
				for(int i = 1; i < 3; ++i) {
					// objective_0 is used as a template, giving Objective_1 and Objective_2 beside
					// it under the table.
					GameObject go = NGUITools.AddChild( objectivesTable.gameObject, objective_0 );
					go.name = "Objective_" + i;
				}
		
				objectivesTable.Reposition();
		
				// populate root Objective objects:
				for(int i = 0; i < 3; ++i) {
					// The lookup expects the template itself to be named Objective_0 and to sit
					// under objectivesTable.
					objectiveRootObjects[i] = objectivesTable.transform.Find("Objective_" + i).gameObject;
				}
			}
		}
		
		// Update objectives:
		RefreshDailyRewardIcons();
		UpdateSelectedAbilities(ThePlayer());
		
		// Objective data is refreshed one frame later through the coroutine rather than inline.
		StartCoroutine(UpdateObjectives());
		
		// The configure ship button is hidden while a round is being played.
		if(Game() && Game().mCurrentState == CurrentGameState.GS_Playing) {
			configureShipBtn.SetActive(false);
		}
	}
	
	/// <summary>
	/// Immediate version of UpdateObjectives, without the one-frame wait.
	/// </summary>
	public void ForceUpdatePanel()
	{
		UpdateObjectivesPanel(Game());
		UpdateObjectiveVisuals();
	}
	
	IEnumerator UpdateObjectives()
	{
		yield return null;
		
		UpdateObjectivesPanel(Game());
		UpdateObjectiveVisuals();
	}
	
	void OnPlayerPanelDismissed()
	{
		if(gameObject.activeInHierarchy && ThePlayer()) {
			UpdateSelectedAbilities(ThePlayer());	
		}
	}
	
	/// <summary>
	/// Filters level-up unlock pages; Hint_IOSControls is the only item reported as unsupported.
	/// </summary>
	private bool PlatformSupportsItem(ItemID itemId)
	{
		if(itemId == ItemID.Hint_IOSControls) {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Shows the next level-up page and advances the cursor. With two unlocks the calls go: index 0
	/// shows item 0, index 1 shows item 1, index 2 shows the tri reward, and index 3 (2 + 1) fades
	/// the screen out and clears showingLevelupDialog.
	/// </summary>
	public void LevelUpToNextItem()
	{
		// An unsupported item at the current index is skipped by one step before the page is
		// chosen; if it was the last item, this call lands on the tri reward page.
		if(LevelupItemIndex < levelupInfo.mUnlocks.Length)
		{
			if(!PlatformSupportsItem(levelupInfo.mUnlocks[LevelupItemIndex])) {
				Debug.Log("Skipping item unlock: " + levelupInfo.mUnlocks[LevelupItemIndex]);
				LevelupItemIndex++;
			}
		}
		
		// Disable showingLevelupDialog after showing all items:
		if(LevelupItemIndex >= levelupInfo.mUnlocks.Length + 1)
		{
			// Closing branch: hides the level-up screen and rebuilds the XP tally for the new
			// level.
			Debug.Log("deactivate levelup screen.");
			NGUIManager.Instance().screen_Levelup.FadeOutPanels();
			showingLevelupDialog = false;
			UpdateObjectivesPanel(Game());
		}
		// Display Unlocked tri reward:
		else if(LevelupItemIndex >= levelupInfo.mUnlocks.Length)
		{
			// The tri reward is granted to GameState and added to the round total when this page
			// is shown, so it is paid once per dialog.
			Player p = ThePlayer();
			ItemUnlock unlock = p.StatsLogic().GetItemUnlock(ItemID.Level_tri_reward);
			GameState.Instance().AddTris(levelupInfo.triReward, "levelup", true);
			p.roundStats.levelUpTriRewardTotal += levelupInfo.triReward;
			
			GameObject itemInfoParent = GameObject.Find("LevelupItemInfoParent");
			GameObject iconTexture = itemInfoParent.transform.Find("texture").gameObject;
			GameObject iconHeader = itemInfoParent.transform.Find("ItemInfoHeader").gameObject;
			GameObject iconDesc = itemInfoParent.transform.Find("ItemInfoDesc").gameObject;	
			iconTexture.GetComponent<UITexture>().mainTexture = unlock.mItemTexture;
			// The header joins the unlock name, the reward amount and a trailing text tag, e.g. a
			// reward of 50 gives the name, a space, then "50tri-emoticon".
			iconHeader.GetComponent<UILabel>().text = unlock.mItemName + " " + levelupInfo.triReward.ToString() + "tri-emoticon";
			iconDesc.GetComponent<UILabel>().text = unlock.mItemDesc;	
			
			NGUIManager.ActivateCodeEvent("Levelup_ItemSlideIn");
		}
		else
		{
			// Regular item page; a missing info parent or unlock is logged, and the slide-in event
			// still fires.
			Player p = ThePlayer();
			if(p) {		
				ItemUnlock unlock = p.StatsLogic().GetItemUnlock(levelupInfo.mUnlocks[LevelupItemIndex]);
				
				GameObject itemInfoParent = GameObject.Find("LevelupItemInfoParent");
				if(itemInfoParent == null) {
					Debug.LogWarning("Couldn't find LevelupItemInfoParent");
				}
				else {
					GameObject iconTexture = itemInfoParent.transform.Find("texture").gameObject;
					GameObject iconHeader = itemInfoParent.transform.Find("ItemInfoHeader").gameObject;
					GameObject iconDesc = itemInfoParent.transform.Find("ItemInfoDesc").gameObject;	
					if(unlock != null) {
						iconTexture.GetComponent<UITexture>().mainTexture = unlock.mItemTexture;
						iconHeader.GetComponent<UILabel>().text = unlock.mItemName;
						iconDesc.GetComponent<UILabel>().text = unlock.mItemDesc;	
					}
					else {
						Debug.LogError("Couldn't find unlock for levelup info!");
					}
				}
				
				NGUIManager.ActivateCodeEvent("Levelup_ItemSlideIn");
	
			}
		}
		
		// Advanced on every path, including after a skip above, so each call moves at least one
		// step.
		LevelupItemIndex++;
	}
	
	void LevelUpNextButton(UnityEngine.Object o)
	{
		LevelUpToNextItem();
	}
	
	/// <summary>
	/// Creates one pip under parent, or returns null when no PipPrefab is set; callers set .name on
	/// the result directly.
	/// </summary>
	GameObject GetXPRewardPipInstance(Transform parent, bool pipOn)
	{
		if(PipPrefab) {
			GameObject go = GameObject.Instantiate(PipPrefab) as GameObject;
			
			go.transform.parent = parent;
			// Setting transform.parent keeps world scale, so the prefab's local scale is restored
			// to size the pip for its new parent.
			go.transform.localScale = PipPrefab.transform.localScale;
			
			SetPipState(go, pipOn);
			
			Vector3 localPos = go.transform.localPosition;
			
			// z is zeroed so the pip lies in the parent's UI plane.
			localPos.z = 0;
			go.transform.localPosition = localPos;
			
			return go;			
		}	
		return null;
	}
	
	/// <summary>
	/// Turning a pip on sends OnClick to its Activate child; off pips only get their sprite
	/// enabled.
	/// </summary>
	void SetPipState(GameObject pip, bool on)
	{
		pip.GetComponentInChildren<UISprite>().enabled = true;
		
		if(on) { // OnClick event has them lerp towards 
			pip.transform.Find("Activate").gameObject.SendMessage("OnClick");
		}
	}
	
	/// <summary>
	/// Runs once per reward pip from DoObjectiveCompleteAnim and commits a single pending XP point;
	/// nothing happens when no XP is pending.
	/// </summary>
	IEnumerator DoLevelupSequence()
	{
		if(Debug.isDebugBuild) {
			Debug.Log ("NGUIScreen_ObjectivesPanel.DoLevelUpSequence");
		}
	
		Player p = ThePlayer();
		if(!p) {
			yield break;
		}
		
		if(p.Stats().mCurrentRoundPendingXP > 0) { // We have a pending point we're waiting to commit:
			if(Debug.isDebugBuild) {
				Debug.Log("Committing 1 XP point.");
			}
			
			// Returns true when this point completes the current level's requirement.
			bool checkResult = p.StatsLogic().CommitXPAndCheckLevelUp(p.Stats(), 1);
			
			if(Debug.isDebugBuild) {
				Debug.Log("DoLevelupSequence - level up: " + checkResult.ToString() + " new XP amount" + p.Stats().mXpTowardsNextLevel);
			}
			
			// Check for Level up -- show level up sequence if enough XP for next level:
			if(checkResult)
			{
				// Raised before the half-second wait so objectives refilled meanwhile hold off
				// their slide-in.
				showingLevelupDialog = true;
				
				yield return new WaitForSeconds(0.5f);
				
				// Do levelup:
				p.StatsLogic().DoLevelup(p.Stats());
	
				if(Debug.isDebugBuild) {
					Debug.Log("LevelUp Reset!");
				}
				
				// The cursor is reset for this dialog before the first page is drawn.
				LevelupItemIndex = 0;
				
				if(levelupSound) {
					ThePlayer().MusicGenerator().PlayOneShotFX( levelupSound, Camera.main.GetComponent<AudioSource>(), 1.0f);
				}
	
				// Transition screen over to Levelup content:
				NGUIManager.Instance().screen_Levelup.FadeInPanels();
				
				// Set level up label:
				NGUIManager.UpdateLabel("LevelUpHeader", "UNLOCKED LEVEL " + p.Stats().Level);
				
				// Register initial item
				levelupInfo = p.StatsLogic().GetLevelDef(p.Stats(), p.Stats().Level - 2);
				
				// The info parent is moved far off to the side so the first item's slide-in starts
				// outside the view.
				GameObject.Find("LevelupItemInfoParent").transform.position = new Vector3(1000, 0, 0);
				LevelUpToNextItem();
				
				// Wait while on level up sequence:
				while(showingLevelupDialog)
				{
					yield return null;
				}
				
				// Done showing level up items:
				UpdateObjectivesPanel(Game());
				RefreshDailyRewardIcons();
				// Pause after the dialog before the next pip is animated.
				yield return new WaitForSeconds(1.0f);
			}
		}
	}
	
	/// <summary>
	/// The visibility computed from game state and the magnet unlock is overridden to true before
	/// it is applied.
	/// </summary>
	public void UpdateConfigureShipBtnVis()
	{
		if(Game()) {
			bool visible = Game().mCurrentState != CurrentGameState.GS_Playing 
								&& Game().mStatsLogic.IsItemUnlocked(Game().mStats, ItemID.Ability_Magnet);
			
			visible = true;
			configureShipBtn.SetActive(visible);
		}
	}
	
	void onClickGameOver_PlayerScreen(GameObject obj)
	{
		NGUIManager.Instance().BroadcastMessage("OnClickGameOver_PlayerScreen");
	}
	
	void onClickGameOver_GotoLeaderboards(GameObject obj)
	{
	}
	
	void onClickGameOver_Share(GameObject obj)
	{
		NGUIManager.ActivateCodeEvent("ActivateShareScreen");
	}

	/// <summary>
	/// Hides all three slots unless in a built-in mode whose world has leaderboards; at max level
	/// the slots are updated but set hidden.
	/// </summary>
	void UpdateObjectiveVisuals()
	{
		GameState game = GameState.Instance();
		if(game) {
			PlayerStats stats = game.mStatsLogic;
			
			PlayerCurrentStats statsCur = game.mStats;
			
			// Only show objectives if we're in story/classic mode w/ leaderboards.
			if(!game.IsBuiltInMode() || !game.currentMasterWorldInfo.hasLeaderboards ) {
				
				// A hard-coded three matches the number of slots built in OnEnable.
				for(int i = 0; i < 3; ++i) {
					objectiveRootObjects[i].SetActive(false);
				}
				
				return;
			}

			bool isMaxLevel = stats.IsMaxLevel(statsCur);
			int[] indices = stats.GetCurrentObjectives(statsCur);
			for(int i = 0; i < indices.Length; ++i) {
				UpdateObjectiveVisual(i, "", !isMaxLevel);
			}
		}
		else {
			// Test case to see objectives populated:
			for(int i = 0; i < 3; ++i) {
				UpdateObjectiveVisual(i, "This is an objective. Do something cool!", true);
			}
		}
	}
	
	/// <summary>
	/// Sets the level label and rebuilds the XP tally pips. Placeholder values (level 2, 5 pips, 2
	/// filled) stand when there is no game or player.
	/// </summary>
	public void UpdateObjectivesPanel(GameState game)
	{
		string nextStatus = "Level: 2";
		if(game) {
			PlayerCurrentStats currentPlayer = game.mStats;
	
			// At max level the tally container is hidden, so the rebuild below is skipped and the
			// message shows instead.
			if(game.mStatsLogic.IsMaxLevel(currentPlayer)) {
				nextStatus = "Level: " + currentPlayer.Level;
				maxLevelMsg.SetActive(true);
				xpTallyContainer.SetActive(false);
			}
			else {
				nextStatus = "Level: " + currentPlayer.Level + "/" + PlayerStats.GetMaxLevel();
				maxLevelMsg.SetActive(false);
				xpTallyContainer.SetActive(true);
			}
		}
		NGUIManager.UpdateLabel("NextLevelLabel", nextStatus);

		int nextLevel = 3;
		int xpRequiredForNextLevel = 5;
		int curXp = 2;
		Player p = ThePlayer();
		if(p) {
			nextLevel = p.Stats().Level + 1;
			if(!p.StatsLogic().IsMaxLevel(p.Stats())) {
				xpRequiredForNextLevel = p.StatsLogic().XPRequiredForLevel(nextLevel);
				
				curXp = p.Stats().mXpTowardsNextLevel;
			}
		}
			
		// The tally is rebuilt from scratch each call; with 5 required and 2 earned, pips
		// LevelXPTally0..4 are made with 0 and 1 on. DoObjectiveCompleteAnim finds pips by these
		// names.
		if(PipPrefab && xpTallyContainer.activeInHierarchy) {
			NGUIManager.DeleteAllChildren(xpTallyContainer);
			for(int i = 0; i < xpRequiredForNextLevel; ++i) {
				bool isOn = i < curXp;
				GetXPRewardPipInstance(xpTallyContainer.transform, isOn).name = "LevelXPTally" + i;
			}
			
			xpTallyContainer.GetComponent<UIGrid>().Reposition();
		}
		else {
			Debug.LogWarning("Couldn't update XP Tally container! PipPrefab: " + PipPrefab + " active in hierarchy: " + xpTallyContainer.activeInHierarchy.ToString());
		}
	}
	
	/// <summary>
	/// Slot i shows only when the item in itemIDForSlot[i] is unlocked; its icon comes from the
	/// ability definition assigned to that slot.
	/// </summary>
	public void UpdateSelectedAbilities(Player p)
	{
		// Ability Magnet:
		ItemID[] itemIDForSlot = new ItemID[] {
			ItemID.Ability_Magnet,
			ItemID.Item_AbilitySlot2,
			ItemID.Item_AbilitySlot3
		};
		
		for(int i = 0; i < 3; ++i) {
			GameObject slotParent = abilityIconRoots[i];
			if(slotParent && p && p.StatsLogic().IsItemUnlocked(p.Stats(), itemIDForSlot[i])) {
				slotParent.SetActive(true);
				
				GameObject iconGameObj = slotParent.transform.Find("icon").gameObject;
				
				// A negative index means no ability is assigned, so the slot shows with its icon
				// hidden.
				int assignedAbilityIndex = p.Stats().mAssignedAbilities[i];
				if(assignedAbilityIndex >= 0)
				{
					string spriteName = p.StatsLogic().mAbilityDefs[assignedAbilityIndex].SpriteName;
					iconGameObj.GetComponent<UISprite>().spriteName = spriteName;
					iconGameObj.SetActive(true);
				}
				else {
					iconGameObj.SetActive(false);
				}
				
			} // End if unlocked:
			else if(slotParent) {
				slotParent.SetActive(false);
			}
			else {
				Debug.LogWarning("slotParent is NULL, not sure if this is an issue?");	
			}
		}
	}
	
	/// <summary>
	/// Static flag that stays true for the whole of DoCompleteObjectives.
	/// </summary>
	public static bool doingEndGameLevelUp = false;
	
	public IEnumerator DoCompleteObjectives()
	{
		doingEndGameLevelUp = true;
		
		Player p = ThePlayer();
		if(p)
		{
			// The one-second pause is taken only before the first completed objective, not before
			// each one.
			bool didDelay = false;
			int[] objIndices = p.StatsLogic().GetCurrentObjectives(p.Stats());
			for(int i = 0; i < objIndices.Length; ++i) {
				if(p.StatsLogic().ObjectiveIsComplete(p.Stats(), objIndices[i])) {

					if(!didDelay) {
						yield return new WaitForSeconds(1.0f);
						didDelay = true;	
					}


					// Do lerp and level up:
					int xpReward = p.StatsLogic().GetObjective(objIndices[i]).mXPReward;
					// Each completed slot's animation, level-ups included, finishes before the
					// next slot starts.
					yield return StartCoroutine(DoObjectiveCompleteAnim(i, xpReward));
				}
			}
		}
		
		doingEndGameLevelUp = false;
	}
	
	/// <summary>
	/// Reassigns every completed slot, or every slot at max level, then starts its slide-out; the
	/// refill happens in ObjectiveLerpOutComplete.
	/// </summary>
	public void DoSwapObjectives()
	{
		Player p = ThePlayer();
		if(p) {
			int[] objIndices = p.StatsLogic().GetCurrentObjectives(p.Stats());
			bool isMaxLevel = p.StatsLogic().IsMaxLevel(p.Stats());
			
			for(int i = 0; i < objIndices.Length; ++i) {
				if(isMaxLevel || p.StatsLogic().ObjectiveIsComplete(p.Stats(), objIndices[i])) {
					p.StatsLogic().AssignObjectiveForSlot(i, p.Stats());
					DoObjectiveSwapAnim(i);
					numAnimatingObjectives++;
				}
			}
		}
	}
	
	/// <summary>
	/// For each reward pip: lights the next XP tally pip, fires the objective pip's transition,
	/// then commits that point through DoLevelupSequence.
	/// </summary>
	IEnumerator DoObjectiveCompleteAnim(int objSlotIndex, int XPReward)
	{
		Player p = ThePlayer();
		if(p) {
			GameObject rewardGridObj = GameObject.Find("Objective_" + objSlotIndex + "/Animroot/Button/rewardgrid");
			if(!rewardGridObj) {
				Debug.LogError("Couldn't find objective pips during level up!");
				yield break;
			}
			// The reward grid must have exactly one child per XP point, as built by
			// UpdateObjectiveVisual; otherwise nothing animates.
			if(rewardGridObj.transform.childCount != XPReward) {
				Debug.LogError("Mismatched number of pips for objective!");
				yield break;
			}
	
			for(int i = 0; i < XPReward; ++i) {
				// Get the proper pip
				int xpTallyPipIdx = p.Stats().mXpTowardsNextLevel;
				GameObject pip = GameObject.Find("LevelXPTally" + xpTallyPipIdx + "/Activate");
				if(pip) {
					pip.SendMessage("OnClick");	
				}
				
				// Do the transition:
				rewardGridObj.transform.GetChild(i).Find("Activate").gameObject.SendMessage("OnClick");
				
				if(finishedObjectiveSound) {
					p.MusicGenerator().PlayOneShotFX( finishedObjectiveSound, Camera.main.GetComponent<AudioSource>(), 1.0f);
				}
				yield return new WaitForSeconds(0.5f);
				
				// Do levelup sequence if necessary:
				yield return StartCoroutine(DoLevelupSequence());
			}
		}
	}
	
	void DoObjectiveSwapAnim(int objSlotIndex)
	{
		GameObject obj = GameObject.Find("Objective_" + objSlotIndex + "/event_slideOut");
		if(obj) {
			obj.SendMessage("OnClick");
		}
	}
	
	/// <summary>
	/// Returns the slot index of a root object, or -1 when it is not one of the slots.
	/// </summary>
	public int GetObjectiveIndex(GameObject obj)
	{
		for(int i = 0; i < objectiveRootObjects.Length; ++i) {
			if(obj == objectiveRootObjects[i]) {
				return i;
			}
		}
		return -1;
	}
	
	void ObjectiveLerpOutComplete()
	{
		// The tween that just finished; its transform identifies which slot slid out.
		UITweener uit = UITweener.current;
		
		numAnimatingObjectives--;
		
		bool isMaxLevel = false;
		Player p = ThePlayer();
		if(p) {
			isMaxLevel = p.StatsLogic().IsMaxLevel(p.Stats());
		}
		
		// At max level the slot is not refilled or slid back in.
		if(!isMaxLevel) {
			for(int i = 0; i < objectiveRootObjects.Length; ++i) {
				if(objectiveRootObjects[i] && uit.transform.IsChildOf(objectiveRootObjects[i].transform)) {
					UpdateObjectiveVisual(i, "New Objective!", true);
					
					// Now do lerp in on object:
					StartCoroutine(DoObjectiveAnimateIn(i));
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// Waits out any level-up dialog before sliding the slot back in.
	/// </summary>
	IEnumerator DoObjectiveAnimateIn(int index)
	{
		while(showingLevelupDialog) {
			yield return null;
		}
		
		GameObject obj = GameObject.Find("Objective_" + index + "/event_slideIn");
		if(obj) {
			obj.SendMessage("OnClick");
		}
	}
	
	/// <summary>
	/// Fills one slot's label and reward pips. Without a player it uses defaultString and two pips;
	/// a slot with no objective is hidden.
	/// </summary>
	void UpdateObjectiveVisual(int slot, string defaultString = "", bool visible = true)
	{
		Player p = ThePlayer();
		
		string strOut = defaultString;
		int xpRewardValue = 2;

		if(p)
		{	
			int[] objIndices = p.StatsLogic().GetCurrentObjectives(p.Stats());
			
			PlayerObjective objE = p.StatsLogic().GetObjective(objIndices[slot]);
			if(objE != null)
			{
				xpRewardValue = objE.mXPReward;
				
				int progress = 0;
				bool isComplete = false;
				p.StatsLogic().GetObjectiveProgress(p.Stats(), objE, objIndices[slot], slot, out progress, out isComplete);
				
				string completeState = "";
				if(isComplete) {
					completeState = " (COMPLETE)";
				}
				else if(objE.mIsCounterValue || GameState.Instance().mCurrentState == CurrentGameState.GS_Playing) {
					// Counter objectives, or any objective during play, show progress formatted
					// with thousands separators, e.g. 1500 of 2000 reads " (1,500/2,000)".
					completeState = " (" + progress.ToString("n0") + "/" + objE.mValue.ToString("n0") + ")";
				}
				
				strOut = PlayerStats.GetObjectiveTypeDescr(objE) + completeState;
			}
			else {
				visible = false;
			}
		}

		GameObject inst = objectiveRootObjects[slot];
	
		// Show/hide instances if necessary:
		inst.SetActive(visible);
			
		if(visible) {
			Transform labelParent = inst.transform.Find("Animroot/Button/Label");
			if(labelParent) {
				GameObject labelInst = labelParent.gameObject;
				GameObject rewardParent = inst.transform.Find("Animroot/Button/rewardgrid").gameObject;
				
				labelInst.GetComponent<UILabel>().text = strOut;
	
				// Reward pips are rebuilt unlit and named "0", "1", and so on in grid order.
				NGUIManager.DeleteAllChildren(rewardParent);
				for(int i = 0; i < xpRewardValue; ++i)
					GetXPRewardPipInstance(rewardParent.transform, false).name = i + "";
				
				rewardParent.GetComponent<UIGrid>().Reposition();
			}
			else {
				Debug.LogError("Couldn't find Objectives/Animroot/Button/Label...");	
			}
		}
	}
	
	
	/// <summary>
	/// Shows one active icon per collectible found today: a count of 2 turns on icons 0 and 1 and
	/// hides the rest.
	/// </summary>
	public void RefreshDailyRewardIcons()
	{
		// Daily challenges unlock at level 3; with no player they show as locked with none found.
		Player p = ThePlayer();
		bool isUnlocked = p && p.Stats().Level >= 3; // unlock at level 3
		
		m_DailyChallengedLockMsg.SetActive(!isUnlocked);
		m_DailyChalengeUnlockedMsg.SetActive(isUnlocked);
		
		int todaysRoll = p ? p.GetCollectibleCountForToday() : 0;
		
		for(int i = 0; i < m_DailyRewardIcons.Length; ++i) {
			m_DailyRewardIcons[i].SetActive(todaysRoll > i);
		}
	}
	
	/// <summary>
	/// Flashes, in order, each icon whose collectible was found this round, waiting for each flash
	/// to finish.
	/// </summary>
	public IEnumerator DoCompleteDailyRewards()
	{
		DailyCollectibles.GetCollectibleCountForToday();
		for(int i = 0; i < m_DailyRewardIcons.Length; ++i) {
			if(ThePlayer().roundStats.foundCollectibles[i]) {
				yield return StartCoroutine(DoCompleteDailyRewardFlash(i, 0.25f));
			}
		}
	}
	
	/// <summary>
	/// Waits delay seconds, plays the objective sound if set, triggers the icon's OnClick, then
	/// holds one second.
	/// </summary>
	public IEnumerator DoCompleteDailyRewardFlash(int rewardIndex, float delay)
	{
		yield return new WaitForSeconds(delay);
		if(finishedObjectiveSound) {
			ThePlayer().MusicGenerator().PlayOneShotFX( finishedObjectiveSound, Camera.main.GetComponent<AudioSource>(), 1.0f);
		}
		m_DailyRewardIcons[rewardIndex].SendMessage("OnClick");
		yield return new WaitForSeconds(1.0f);	
	}
	
	private int mLastCompletedCollectiblesCount = 0;
}
