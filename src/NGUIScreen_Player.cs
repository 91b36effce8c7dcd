/*
 * Drives a ship configuration screen made of horizontally paged panels (abilities, one or two
 * badge pages, stats) alongside a live preview of the chosen ship and trail. OnEnable reads the
 * saved ship and trail indices, builds the page array and spawns the preview; the change buttons
 * cycle an index and rebuild the preview through SetupShip. Update eases the page container toward
 * currentPageOffset, which SetPage sets and UpdateOffset shifts while dragging. The ability list
 * maps rows back to ability definitions through abilityListLookup, which onClickAssignAbility
 * reads to toggle slot assignments. OnScreenExit reverts unowned ship or trail choices to the
 * values read on entry and saves the result.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Cylelin;
using UnityEngine;

public class NGUIScreen_Player : NGUIScreen_Base, IHorizontalDraggable
{
	/// <summary>
	/// Slot widgets indexed 0 to 2; UpdateAbilitySlotIcon sets their icon and visibility, and
	/// PlayerAssignedAbilitySlot scans the same three slots.
	/// </summary>
	public UnityEngine.GameObject[] abilitySlots = new UnityEngine.GameObject[3];

	private GameObject abilityTemplateObj;

	public Transform shipRightAnchor;

	public Transform shipLeftAnchor;

	public Transform shipScalar;

	public float shipAnchorDistanceDefault;

	public NGUI_ListPopulator abilitiesList;

	public UnityEngine.GameObject abilitiesPage;

	/// <summary>
	/// Maps a row index in abilitiesList to the mAbilityDefs index that row shows, rebuilt by each
	/// UpdateAbilitiesList; rows and definitions can differ because replacement definitions get no
	/// row of their own, e.g. if definition 1 is skipped, row 1 maps to definition 2.
	/// </summary>
	public Dictionary<int, int> abilityListLookup = new Dictionary<int, int>();

	public NGUIScreen_Badge badgesLeftScreen;

	public NGUIScreen_Badge badgesRightScreen;

    public NGUIScreen_Stats statsScreen;

    public UILabel shipLabel;
	public UILabel mShipDescription;
    public GameObject mLockedLabel;
	public GameObject mTrailLockLabel;
	/// <summary>
	/// Trail currently previewed; mOriginalTrailIndex holds the saved value from OnEnable so an
	/// unowned choice can be undone on exit.
	/// </summary>
	private int mTrailIndex;
	private int mOriginalTrailIndex;

	public Transform shipSelectionRoot;

	/// <summary>
	/// Camera anchors per page: index 0 for the first page, 1 and 2 aimed at the preview's left and
	/// right projectors in SetupShip, and the last one used for the stats page.
	/// </summary>
	public Transform[] mPageCameraTransforms;

	public GameObject mShipCamera;

    public GameObject changeShipInstructions;

	/// <summary>
	/// Starts at -1 so the first SetPage(0) differs from it and lays out the page.
	/// </summary>
	private int currentPage = -1;

	private GameObject[] pages;

	public GameObject pageParent;

	public GameObject btn_Next;

	public GameObject btn_Prev;

	/// <summary>
	/// Target that Update eases pageParent toward; desiredOffset is the resting offset of the
	/// current page, to which UpdateOffset adds a drag delta.
	/// </summary>
	private Vector3 currentPageOffset;

	private Vector3 desiredOffset;

	private int mOriginalShipIndex;

	private int shipIndex;

	/// <summary>
	/// Spawned preview instance; it is destroyed before each respawn, before a buy dialog opens and
	/// on exit.
	/// </summary>
	private Player m_PreviewObject;

	public GameObject m_PreviewRoot;

	public PlayerDefinition playerDef;

	private void Start()
	{

    }

    public override GameObject GetDefaultSelectedButton()
	{
		return abilitiesList.gameObject;
	}

	/// <summary>
	/// Ship count is the length of the player prefab array and serves as the wrap-around modulus in
	/// OnChangeShipBtn.
	/// </summary>
	private int NumShips()
	{
		return GameState.Instance().mPlayerPrefab.Length;
	}

	private int NumTrails()
	{
		return GameState.Instance().mTrailPrefabs.Length;
	}

	/// <summary>
	/// Respawns the preview when this screen is on top again, e.g. after the buy dialog that
	/// OnClickLockedShip opened once the preview was destroyed.
	/// </summary>
	public override void NotifyBecameTopmost()
	{
		base.NotifyBecameTopmost();
		NGUIManager.Instance().mShipPreviewRoot.SetActive(true);
		SetupShip(shipIndex);
	}

	public void Update()
	{
		if (currentPageOffset != pageParent.transform.localPosition)
		{
			// Each frame moves deltaTime*10 of the remaining distance, about a sixth at 60 fps, so
			// the motion slows as it nears the target.
			Vector3 vector = Vector3.Lerp(pageParent.transform.localPosition, currentPageOffset, Time.deltaTime * 10f);
			// Within one unit the position snaps to the target, so the easing ends instead of
			// approaching forever and the outer check stops running.
			if ((currentPageOffset - vector).magnitude < 1f)
			{
				vector = currentPageOffset;
			}
			pageParent.transform.localPosition = vector;
		}
	}
	
	public override void OnEnable()
	{
		CylelinAnalytics.SendEvent("enter_ship_config");
		NGUIManager.Instance().mShipPreviewRoot.SetActive(true);
		// Resets the container and parents the camera to the first anchor before the pages are
		// rebuilt.
		pageParent.transform.localPosition = Vector3.zero;
		mShipCamera.transform.SetParent(mPageCameraTransforms[0]);
		mShipCamera.transform.SetPositionAndRotation(mPageCameraTransforms[0].position, mPageCameraTransforms[0].rotation);
		UpdateAbilitiesList();
		changeShipInstructions.SetActive(true);
		badgesLeftScreen.Init();
		badgesRightScreen.Init();
		statsScreen.Init();
		// The page count depends on whether the right badge screen is still active after its Init:
		// four pages with it, three without.
		if (badgesRightScreen.gameObject.activeSelf)
		{
			pages = new GameObject[4]
			{
				abilitiesPage,
				badgesLeftScreen.gameObject,
				badgesRightScreen.gameObject,
				statsScreen.gameObject
			};
		}
		else
		{
			pages = new GameObject[3]
			{
				abilitiesPage,
				badgesLeftScreen.gameObject,
				statsScreen.gameObject
			};
		}
		// Lays out the grid so each page's localPosition is final before SetPage reads it.
		pageParent.GetComponent<UIGrid>().Reposition();
		base.OnEnable();
		SetPage(0);
		// Ship and trail indices are read twice: once as the working value, once as the value to
		// revert to on exit.
		shipIndex = SaveGame.GetInt("ShipIndex");
		mOriginalShipIndex = SaveGame.GetInt("ShipIndex");
		mTrailIndex = SaveGame.GetInt("TrailIndex");
		mOriginalTrailIndex = SaveGame.GetInt("TrailIndex");
		SetupShip(shipIndex);
	}

	private void SetupShip(int index)
	{
		// index must fall inside mPlayerPrefab; the label and description come from that prefab.
		shipLabel.text = GameState.Instance().mPlayerPrefab[index].shipName;
		mShipDescription.text = GameState.Instance().mPlayerPrefab[index].mShipDescription;
		// A locked ship or trail is still previewed; only the lock labels show that it can't be
		// kept.
		if (PurchaseInventorySave.PlayerOwnsShip(index))
		{
			mLockedLabel.SetActive(false);
		}
		else
		{
			mLockedLabel.SetActive(true);
		}
		if (PurchaseInventorySave.PlayerOwnsTrail(mTrailIndex))
		{
			mTrailLockLabel.SetActive(false);
		}
		else
		{
			mTrailLockLabel.SetActive(true);
        }

        // The old preview is removed first so only one instance sits under m_PreviewRoot.
        if (m_PreviewObject != null)
        {
            Destroy(m_PreviewObject.gameObject);
        }

		// The preview becomes a child of m_PreviewRoot at that root's position and rotation.
		m_PreviewObject = UnityEngine.Object.Instantiate(GameState.Instance().mPlayerPrefab[index], m_PreviewRoot.transform.position, m_PreviewRoot.transform.rotation, m_PreviewRoot.transform);

        Player preview = m_PreviewObject.GetComponent<Player>();
		preview.SetupTrails(mTrailIndex);
		// The side page anchors are aimed at the new ship's projectors, so the per-ship setup must
		// precede any visit to those pages.
		mPageCameraTransforms[1].LookAt(preview.leftProjector.transform);
		mPageCameraTransforms[2].LookAt(preview.rightProjector.transform);
		// Moves the whole preview hierarchy onto the GUI ship layer.
		SetLayerRecursively(m_PreviewObject.gameObject, GameState.LAYER_GUISHIP);
	}

	public void SetLayerRecursively(GameObject go, int layerNumber)
	{
		if (go == null)
		{
			return;
		}
		// Passing true includes inactive children, and the result also holds go's own Transform,
		// so the root gets the layer too.
		Transform[] componentsInChildren = go.GetComponentsInChildren<Transform>(true);
		foreach (Transform transform in componentsInChildren)
		{
			transform.gameObject.layer = layerNumber;
		}
	}

	public void OnChangeShipBtn()
	{
		// Wraps past the end, e.g. with 4 ships index 3 becomes 0.
		shipIndex = (shipIndex + 1) % NumShips();
		shipIndex = Mathf.Clamp(shipIndex, 0, NumShips() - 1);
        CylelinAnalytics.SendEvent("change_ship");
        SetupShip(shipIndex);
	}

	public void onChangeTrailBtn()
	{
		// Cycles the trail the same way and rebuilds the preview with the current ship.
		mTrailIndex = (mTrailIndex + 1) % NumTrails();
		mTrailIndex = Mathf.Clamp(mTrailIndex, 0, NumTrails() - 1);
		SetupShip(shipIndex);
	}

	/// <summary>
	/// SetPage clamps, so browsing past either end leaves the page unchanged.
	/// </summary>
	public override void BrowseRight()
	{
		SetPage(currentPage + 1);
	}

	public override void BrowseLeft()
	{
		SetPage(currentPage - 1);
	}

	public void SetPage(int page)
	{
		// Clamps into the page array, e.g. page 5 with 3 pages becomes 2 and page -1 becomes 0.
		page = Mathf.Clamp(page, 0, pages.Length - 1);
		if (page != currentPage)
		{
			// The stats page keeps the last anchor when the right badge page is left out.
			Transform pageCamera = mPageCameraTransforms[pages[page] == statsScreen.gameObject ? mPageCameraTransforms.Length - 1 : page];
			// Parenting the camera to the anchor keeps it with that anchor, which SetupShip may
			// turn toward the ship.
			mShipCamera.transform.SetParent(pageCamera);
			mShipCamera.transform.SetPositionAndRotation(pageCamera.position, pageCamera.rotation);
			// The page is activated before its panel is looked up, so an inactive page can still
			// be found and rebuilt.
			pages[page].SetActive(true);
			UIPanel panel = pages[page].GetComponentInChildren<UIPanel>();
			if (panel)
			{
				panel.RebuildAllDrawCalls();
			}
			currentPage = page;
			// Negates the page position so that page sits at the container origin, e.g. a page at
			// (800,0,0) gives an offset of (-800,0,0).
			currentPageOffset = -pages[page].transform.localPosition;
			// Records the resting offset that UpdateOffset adds drag deltas to.
			desiredOffset = currentPageOffset;
			btn_Next.SetActive(page < pages.Length - 1);
			btn_Prev.SetActive(page > 0);
			// The first page selects the ability list directly; every other page needs a component
			// with a SelectListObject method, since SendMessage with its default options requires
			// a receiver.
			if (page == 0)
			{
				NGUIManager.SetSelectedObject(abilitiesList.gameObject);
			}
			else
			{
				pages[page].SendMessage("SelectListObject");
			}
		}
	}

	/// <summary>
	/// Rebuilds the ability list one frame later, after the yield of null.
	/// </summary>
	private IEnumerator UpdateAbilities_Deferred()
	{
		yield return null;
		UpdateAbilitiesList();
	}

	/// <summary>
	/// Adds a drag delta to the resting offset, e.g. (-800,0,0) plus (50,0,0) gives (-750,0,0),
	/// which Update then eases toward.
	/// </summary>
	public void UpdateOffset(Vector3 offset)
	{
		currentPageOffset = desiredOffset + offset;
	}

	private void UpdateAbilitiesList()
	{
		// Remembers the selected row by child index so selection can be restored once the list is
		// rebuilt.
		int selectedRow = -1;
		for (int i = 0; i < abilitiesList.transform.childCount; i++)
		{
			if (NGUIManager.SelectedObject() == abilitiesList.transform.GetChild(i).gameObject)
			{
				selectedRow = i;
				break;
			}
		}
		List<Hashtable> list = new List<Hashtable>();
		if (GameState.Instance())
		{
			PlayerStats statsLogic = GameState.Instance().mStatsLogic;
			PlayerCurrentStats mStats = GameState.Instance().mStats;
			// Slot visibility comes from unlocks (slot 0 from the magnet ability, slots 1 and 2
			// from their slot items); icons start as "none" and assigned abilities fill them in
			// below.
			UpdateAbilitySlotIcon(0, null, statsLogic.IsItemUnlocked(mStats, ItemID.Ability_Magnet));
			UpdateAbilitySlotIcon(1, null, statsLogic.IsItemUnlocked(mStats, ItemID.Item_AbilitySlot2));
			UpdateAbilitySlotIcon(2, null, statsLogic.IsItemUnlocked(mStats, ItemID.Item_AbilitySlot3));
			abilityListLookup.Clear();
			int rowIdx = 0;
			for (int j = 0; j < statsLogic.mAbilityDefs.Length; j++)
			{
				PlayerAbility playerAbility = statsLogic.mAbilityDefs[j];
				int abilityIdx = j;
				// When this definition has been replaced, the row shows the replacing definition
				// instead, and its index is used for slot lookups.
				int replacementAbilityIdx = statsLogic.GetReplacementAbilityIdx(playerAbility, mStats);
				bool isReplaced = false;
				bool isReplacement = false;
				if (replacementAbilityIdx != -1)
				{
					isReplaced = true;
					abilityIdx = replacementAbilityIdx;
					playerAbility = statsLogic.mAbilityDefs[abilityIdx];
				}
				else
				{
					// A definition that replaces another is marked here so it gets no row of its
					// own and appears only in place of the one it replaces.
					isReplacement = playerAbility.ReplaceItem != ItemID.Undefined;
				}
				bool isUnlocked = statsLogic.IsItemUnlocked(mStats, playerAbility.Item);
				string title = "LOCKED";
				string description = "";
				string icon = "locked-ability";
				// Name, text and icon show only when an unlock entry exists and is unlocked;
				// otherwise the row keeps the locked placeholder.
				if (statsLogic.GetItemUnlock(playerAbility.Item) != null && isUnlocked)
				{
					title = playerAbility.Name;
					description = playerAbility.Description;
					icon = playerAbility.SpriteName;
				}
				if (isReplaced || !isReplacement)
				{
					// An assigned ability puts its icon in that slot and sets the row's overlay
					// flag.
					int assignedSlot = PlayerAssignedAbilitySlot(statsLogic, mStats, abilityIdx);
					if (assignedSlot >= 0)
					{
						UpdateAbilitySlotIcon(assignedSlot, icon, true);
					}
					Hashtable row = new Hashtable();
					row["name"] = title;
					row["description"] = description;
					row["icon"] = icon;
					row["overlay"] = assignedSlot >= 0;
					list.Add(row);
					// rowIdx counts only added rows, so keys stay unique and match child order in
					// abilitiesList.
					abilityListLookup.Add(rowIdx, abilityIdx);
					rowIdx++;
				}
			}
		}
		else
		{
			// Without a GameState the list is filled with two fixed sample rows.
			Hashtable sampleRow1 = new Hashtable();
			sampleRow1["name"] = "Attachment 1";
			sampleRow1["description"] = "Attachment 1 description. Isn't this awesome?!";
			sampleRow1["icon"] = "battery-ability";
			sampleRow1["overlay"] = true;
			Hashtable sampleRow2 = new Hashtable();
			sampleRow2["name"] = "Attachment 2";
			sampleRow2["description"] = "Attachment 2 description. Isn't this awesome?!";
			sampleRow2["icon"] = "mag-ability";
			sampleRow2["overlay"] = false;
			list.Add(sampleRow1);
			list.Add(sampleRow2);
		}
		abilitiesList.SetListData(list);
		if (selectedRow >= 0)
		{
			// Restores selection to the same row position among the rebuilt children.
			NGUIManager.SetSelectedObject(abilitiesList.transform.GetChild(selectedRow).gameObject);
		}
	}

	private void UpdateAbilitySlotIcon(int slotIdx, string iconName, bool slotActive)
	{
		GameObject slot = abilitySlots[slotIdx];
		// Each slot needs a child named "icon" with a UISprite; a null iconName shows the "none"
		// sprite.
		GameObject icon = slot.transform.Find("icon").gameObject;
		if (iconName != null)
		{
			icon.GetComponent<UISprite>().spriteName = iconName;
		}
		else
		{
			icon.GetComponent<UISprite>().spriteName = "none";
		}
		slot.SetActive(slotActive);
	}

	private void onClickAssignAbility(GameObject obj)
	{
		// The clicked row's name is its row index as text; int.Parse throws if it is not a number.
		int key = int.Parse(obj.name);
		if (abilityListLookup == null)
		{
			return;
		}
		// Indices outside the lookup are ignored.
		if (key < 0 || key > abilityListLookup.Count - 1)
		{
			return;
		}
		int abilityIdx = abilityListLookup[key];
		PlayerStats playerStats = null;
		if (GameState.Instance())
		{
			playerStats = GameState.Instance().mStatsLogic;
			PlayerCurrentStats mStats = GameState.Instance().mStats;
			PlayerAbility playerAbility = playerStats.mAbilityDefs[abilityIdx];
			// Only unlocked abilities toggle; clicks on locked rows change nothing.
			if (playerStats.IsItemUnlocked(mStats, playerAbility.Item))
			{
				int assignedSlot = PlayerAssignedAbilitySlot(playerStats, mStats, abilityIdx);
				if (UnityEngine.Debug.isDebugBuild)
				{
					UnityEngine.Debug.Log("assigned slot: " + assignedSlot);
				}
				// Clicking an assigned ability clears it from its slot; an unassigned one is
				// handed to AutoAssignAbility. Either way the list is rebuilt to show the new
				// slots.
				if (assignedSlot != -1)
				{
					playerStats.SetAbilityActive(mStats, abilityIdx, assignedSlot, false);
				}
				else
				{
					playerStats.AutoAssignAbility(mStats, abilityIdx);
				}
				UpdateAbilitiesList();
			}
		}
	}

	/// <summary>
	/// Returns the first of slots 0 to 2 holding abilityIndex, or -1; mAssignedAbilities needs at
	/// least three entries.
	/// </summary>
	private int PlayerAssignedAbilitySlot(PlayerStats statsLogic, PlayerCurrentStats stats, int abilityIndex)
	{
		for (int i = 0; i < 3; i++)
		{
			if (stats.mAssignedAbilities[i] == abilityIndex)
			{
				return i;
			}
		}
		return -1;
	}

	public void OnClickLockedShip()
	{
		// Searches the item library for the first ship entry whose m_Index matches the previewed
		// ship; with no match nothing happens.
		PurchasableItemLibrary.ItemDefinition[] mItems = GameState.Instance().mItemLibrary.m_Items.ToArray();
		foreach (PurchasableItemLibrary.ItemDefinition itemDefinition in mItems)
		{
			if (itemDefinition.m_Type == PurchasableItemLibrary.ItemType.SHIP && itemDefinition.m_Index == shipIndex)
			{
                // The preview is removed before the buy dialog opens; NotifyBecameTopmost spawns
                // it again on return.
                if (m_PreviewObject != null)
                {
                    GameObject.Destroy(m_PreviewObject.gameObject);
                }

                CylelinAnalytics.SendEvent("click_locked_ship");
				NGUIManager.Instance().screen_BuyDialog.DoDialog(itemDefinition);
				break;
			}
		}
	}

	public void OnClickLockedTrail()
	{
		// Same search as for ships, over trail entries matching the previewed trail.
		PurchasableItemLibrary.ItemDefinition[] mItems = GameState.Instance().mItemLibrary.m_Items.ToArray();
		foreach (PurchasableItemLibrary.ItemDefinition itemDefinition in mItems)
		{
			if (itemDefinition.m_Type == PurchasableItemLibrary.ItemType.TRAILS && itemDefinition.m_Index == mTrailIndex)
			{
                if (m_PreviewObject != null)
                {
                    GameObject.Destroy(m_PreviewObject.gameObject);
                }

                CylelinAnalytics.SendEvent("click_trail_ship");
				NGUIManager.Instance().screen_BuyDialog.DoDialog(itemDefinition);
				break;
			}
		}
	}

	public override void OnScreenExit()
	{
		base.OnScreenExit();
		NGUIManager.Instance().mShipPreviewRoot.SetActive(false);

        if (m_PreviewObject != null)
        {
            Destroy(m_PreviewObject.gameObject);
        }

		// Indices and stats are saved only when Game() yields an object.
		if (Game())
		{
			// Unowned choices fall back to the values read on entry, e.g. browsing from owned ship
			// 1 to locked ship 3 saves 1.
			if (!PurchaseInventorySave.PlayerOwnsShip(shipIndex))
			{
				shipIndex = mOriginalShipIndex;
			}
			if (!PurchaseInventorySave.PlayerOwnsTrail(mTrailIndex))
			{
				mTrailIndex = mOriginalTrailIndex;
			}
			SaveGame.SetInt("TrailIndex", mTrailIndex);
			SaveGame.SetInt("ShipIndex", shipIndex);
            Game().mStatsLogic.SaveToDisk(GameState.Instance().mStats);
            
			// The spawn manager, if present, is told that abilities changed after the stats are
			// saved.
			if (Game().spawnManager)
			{
				Game().spawnManager.NotifyAbilitiesChanged();
			}
		}
		NGUIManager.Instance().OnPlayerPanelExit();
	}
}
