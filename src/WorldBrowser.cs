/*
 * Shows a horizontal carousel of world previews. previewObjs holds one entry per world, each with
 * a preview object under previewObjRoot spaced previewObjectSpacing apart. Selecting a world sets
 * a target offset for the root, which Update eases toward. Adding, removing and refreshing all run
 * SelectWorldAtIndex, which rebuilds every preview, requests metadata and sets the side badges for
 * unplayed worlds. Init must run first, because it captures previewObjRoot; without it
 * SelectWorldAtIndex logs an error and does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WorldBrowser : MonoBehaviour, IHorizontalDraggable
{
	public GameObject previewPrefab;
	public GameObject loadingPreviewPrefab;
	public Texture worldLockedIcon;
	/// <summary>
	/// Distance between neighbouring previews, and the step of the root's scroll offset per index.
	/// </summary>
	public float previewObjectSpacing = 830f;
	/// <summary>
	/// Both flags are cleared by the next SelectWorldAtIndex. Precache-dirty re-requests metadata
	/// for every world, and unlocks-dirty makes existing previews refill their content.
	/// </summary>
	bool bWorldListPrecacheIsDirty = false;
	bool bWorldListUnlocksDirty = false;
	public UILabel loadingLabel;
	
	public int SelectedWorldIndex
	{
		get { return selectedWorldIndex; }
	}
	
	public NGUI_ListPopulator.ListItemLookup[] itemLookup;
	public GameObject btn_Prev;
	public GameObject btn_Next;

    [SerializeField]
    private GameObject leftBadge;
    [SerializeField]
    private GameObject rightBadge;
    [NonSerialized]
    public bool showNewBadges = true;

    private int selectedWorldIndex;
	[NonSerialized]
	public WorldInfo selectedWorldInfo = null;
	
	/// <summary>
	/// Update moves the root toward targetSelectorOffset. desiredOffset is the resting offset of
	/// the current selection, which drag offsets are added to.
	/// </summary>
	private Vector3 targetSelectorOffset = Vector3.zero;
	private Vector3 desiredOffset = Vector3.zero;
	private List<WorldPreviewObject> previewObjs = new List<WorldPreviewObject>(100);
	
	WorldBrowserListener listener;
	GameObject previewObjRoot = null;
	
	WorldBrowserListener owner;
	
	public void Init(WorldBrowserListener owner)
	{
		listener = owner;
		if (previewPrefab && previewPrefab.activeSelf)
		{
			if(previewObjRoot == null) {
				// The root is the prefab's parent. It is captured once, and only while the prefab
				// is active.
				previewObjRoot = previewPrefab.transform.parent.gameObject;
			}
			NGUI_ListPopulator.SetupPrefab(previewPrefab, itemLookup);
		}
		
		if (loadingPreviewPrefab && loadingPreviewPrefab.activeSelf)
		{
			loadingPreviewPrefab.SetActive(false);
		}
		
		loadingLabel.gameObject.SetActive(false);
		// Destroys every spawned preview and empties the list; selectedWorldIndex is kept.
		for(int i=0; i<previewObjs.Count; i++)
		{
			if(previewObjs[i] != null && previewObjs[i].previewGameObject) 
			{
				UnityEngine.Object.Destroy(previewObjs[i].previewGameObject);
			}
		}
		previewObjs.Clear();
		
	}

    private void ShowBadge(GameObject badge, bool show)
    {
        if(badge != null)
        {
            badge.SetActive(show);
        }
    }
	
	/// <summary>
	/// Matches by reference and returns -1 when the world is absent.
	/// </summary>
	int FindWorldPreviewIndex(WorldInfo info)
	{
		for(int i=0; i<previewObjs.Count; i++)
		{
			if(previewObjs[i] != null && previewObjs[i].worldInfo == info) 
			{
				return i;
			}
		}
		
		return -1;
	}
	
	public void SetDirty(bool precacheStateDirty, bool unlocksDirty)
	{
		bWorldListPrecacheIsDirty = precacheStateDirty;
		bWorldListUnlocksDirty = unlocksDirty;
	}
	
	/// <summary>
	/// New worlds are appended; an already known world keeps its slot. Either way RefreshList
	/// rebuilds every preview and notifies the listener.
	/// </summary>
	public void AddOrUpdateWorldInfo(WorldInfo info, bool selectWorld = false)
	{
		int existingIndex = FindWorldPreviewIndex(info);
		if (existingIndex == -1)
		{
			previewObjs.Add(new WorldPreviewObject() { worldInfo = info, currentPrecacheState = info.precacheMetadataState });
			if (SelectedWorldIndex == -1)
			{
				selectedWorldIndex = 0;
			}
		}

        RefreshList();

        if (selectWorld)
		{
			TrySelectWorldInfo(info);
		}
	}
	
	/// <summary>
	/// Later entries shift down one slot, and the next clamp fixes the selection. For example, with
	/// five worlds and index 4 selected, one removal leaves index 4, which is clamped to 3.
	/// </summary>
	public void RemoveWorldInfo(WorldInfo info)
	{
		int existingIndex = FindWorldPreviewIndex(info);
		if (existingIndex != -1)
		{
			if(previewObjs[existingIndex].previewGameObject) 
			{
				UnityEngine.Object.Destroy(previewObjs[existingIndex].previewGameObject);
			}
			previewObjs.RemoveAt(existingIndex);
		}
        RefreshList();
    }
	
	/// <summary>
	/// Each added world triggers a full refresh, so N worlds run SelectWorldAtIndex N times.
	/// </summary>
	public void InitializeWithInfoList(NGUIScreen_Worlds eventListener, List<WorldInfo> worldInfoList, int selectIndex, bool showBadges)
	{
        showNewBadges = showBadges;
        Init(eventListener);
		loadingLabel.gameObject.SetActive(false);
		
		for (int i = 0; i<previewObjs.Count; i++) 
		{
			if(previewObjs[i].previewGameObject) 
			{
				UnityEngine.Object.Destroy(previewObjs[i].previewGameObject);
			}
		}
		previewObjs.Clear();
		
		for (int i = 0; i < worldInfoList.Count; i++)
		{
			AddOrUpdateWorldInfo(worldInfoList[i]);
		}
		
		// An index of -1 keeps the earlier selection. For example, with three worlds and
		// selectIndex 7, both this Min and the later clamp give 2. With no worlds the Min gives -1
		// and nothing is selected.
		if (selectIndex == -1)
		{
			selectIndex = this.selectedWorldIndex;
		}
		selectedWorldIndex = Mathf.Min(selectIndex, previewObjs.Count - 1);
		if (selectIndex != -1)
		{
			SelectWorldAtIndex(selectIndex);
		}
	}
	
	/// <summary>
	/// Rebuilds each matching preview, then records the world's current state.
	/// </summary>
	public void OnWorldInfoUpdated(WorldInfo info, Hashtable itemData)
	{
		for(int i=0; i<previewObjs.Count; i++)
		{
			if(previewObjs[i].worldInfo == info)
			{
				SetupPreviewObject(i);
				previewObjs[i].currentPrecacheState = info.precacheMetadataState;
			}
		}
	}
	
	public void RefreshList()
	{
		SelectWorldAtIndex(selectedWorldIndex);
	}
	
	void SelectWorldAtIndex(int worldIndex)
	{
		loadingLabel.gameObject.SetActive(false);
		
		if (!previewObjRoot)
		{
			Debug.LogError("previewObjRoot was null in WorldBrowser!");
			return;
		}

        if (previewObjs.Count == 0) {
            return;
        }
        // Keeps the index within 0 to Count-1, and the arrows hide at either end.
        worldIndex = Mathf.Clamp(worldIndex, 0, previewObjs.Count - 1);
        
        if (btn_Prev)
        {
            btn_Prev.SetActive(worldIndex > 0);
        }

        if (btn_Next)
        {
            btn_Next.SetActive(worldIndex < previewObjs.Count - 1);
        }


		
		selectedWorldInfo = previewObjs[worldIndex].worldInfo;
		selectedWorldIndex = worldIndex;
		// A negative offset brings the selected preview to the root's origin. For index 2 at
		// spacing 830, the root sits at -1660 and the preview at 1660, so the preview lands at 0.
		targetSelectorOffset = new Vector3(-(worldIndex * previewObjectSpacing), 0f, 0f);
		desiredOffset = targetSelectorOffset;

        if(listener != null)
		{
			// The listener is notified on every refresh, not only when the selection changes.
			listener.NotifyWorldSelected(selectedWorldInfo);
		}
        
        for (int i = 0; i < previewObjs.Count; i++)
		{
			WorldInfo previewInfo = previewObjs[i].worldInfo;
			if (previewInfo == null)
			{
				Debug.LogError("World info was null in previewObjs in world browser!");
				continue;
			}

			// While the precache flag is dirty, every world is requested again, not only
			// NotPrecached ones.
			if (previewInfo.precacheMetadataState == WorldInfo.PrecacheState.NotPrecached || bWorldListPrecacheIsDirty)
			{
				// The result comes back through WorldInfoPrecached.
				Platform.PrecacheWorldInfoDetails(previewInfo, this.WorldInfoPrecached);
			}
			
			SetupPreviewObject(i);
		}
		
		// The flags are cleared only after every preview was set up, so each SetupPreviewObject
		// call saw them.
		bWorldListPrecacheIsDirty = false;
		bWorldListUnlocksDirty = false;
		bool showLeftBadge = false;
		bool showRightBadge = false;
		for(int i = 0; i < previewObjs.Count; i++)
		{
			var world = previewObjs[i].worldInfo;
			

			// An unplayed world right of the selection lights the right badge, and one on the left
			// lights the left badge. The selected world counts for neither side.
			if (ShouldShowNewBadge(world)) 
			{
				if(worldIndex < i)
				{
					showRightBadge = true;
				}
				else if (worldIndex > i) 
				{
					showLeftBadge = true;
				}
			}

            
        }
        
		ShowBadge(leftBadge, showLeftBadge);
		ShowBadge(rightBadge, showRightBadge);

	}

    private bool ShouldShowNewBadge(WorldInfo world)
    {
        // The answer is true only for an unlocked world whose played key reads 0. Locked worlds
        // keep -1, and Basic and Credits are forced to 1.
        if (!showNewBadges)
        {
            return false;
        }
        string saveKeyName = GetSaveKeyForLevel(world);
        int played = -1;
        if (GameUtilities.WorldIsUnlocked(world))
        {

            played = SaveGame.GetInt(saveKeyName, 0);
        }

        if (world.localFile.name == "Basic" || world.localFile.name == "Credits")
        {
            played = 1;
        }

        return played == 0;
    }

	void WorldInfoPrecached(WorldInfo info)
	{
		// Ignored while the browser is inactive. Only the first matching entry is rebuilt, and
		// only once it is Precached.
		if (gameObject.activeInHierarchy)
		{
			if (info.precacheMetadataState == WorldInfo.PrecacheState.Precached)
			{
				for(int i=0; i<previewObjs.Count; i++)
				{
					if (previewObjs[i].worldInfo == info)
					{
						SetupPreviewObject(i);
						break;
					}
				}
			}
		}
	}
	
	void SetupPreviewObject(int worldIndex)
	{
		if(worldIndex >= previewObjs.Count) {
			Debug.LogError("SetupPreviewObject called out of bounds!");
			return;
		}
		
		WorldInfo world = previewObjs[worldIndex].worldInfo;
		if(previewObjs[worldIndex].worldInfo == null)
		{
			Debug.LogError("SetupPreviewObject called with no worldInfo");
			return;
		}
		
		WorldPreviewObject previewObjContainer = previewObjs[worldIndex];
		
		// A changed precache state discards the old object, so the loading placeholder is swapped
		// for a full preview.
		if(!(previewObjContainer.currentPrecacheState == world.precacheMetadataState) && previewObjContainer.previewGameObject != null) 
		{
			GameObject.Destroy(previewObjContainer.previewGameObject); // If the state changed, destory the old one
			previewObjContainer.previewGameObject = null;
		}
		
		bool isLoading = world.precacheMetadataState == WorldInfo.PrecacheState.Loading;
		bool isLocked =  !GameUtilities.WorldIsUnlocked(world);
		bool isNew = false;
		
		// While loading, the placeholder is shown with no item data.
		if (isLoading)
		{
			if (previewObjContainer.previewGameObject == null)
			{
				previewObjContainer.previewGameObject = GameObject.Instantiate(loadingPreviewPrefab) as GameObject;
				isNew = true;
			}
		}
		else
		{
			if (previewObjContainer.previewGameObject == null)
			{
				previewObjContainer.previewGameObject = GameObject.Instantiate(previewPrefab) as GameObject;
				isNew = true;
			}


            // Content is written only into a newly made preview or when unlocks are dirty;
            // otherwise the existing labels are kept.
            if (bWorldListUnlocksDirty || isNew)
            {


                Hashtable itemData = new Hashtable {
                    {"texture", world.previewTexture},
                    {"name", world.name},
                    {"author", "loading.."},
                    {"description", world.description},
                    {"lockicon", false}
                };

                // The rating prefix goes on user worlds outside the level editor, with two
                // decimals, so 3.5 shows as 3.50.
                if(world.rating >= 0f && !world.IsBuiltInWorld() && NGUIManager.Instance().screen_Worlds.Mode != WorldBrowseMode.LevelEditor)
                {
                    itemData["description"] = StringManager.GetString("menuPlay_rating") + ": " + string.Format("{0:0.00}", world.rating) + "\n" + world.description;
                }
                // The createdby flag is added only for user worlds. Other worlds get false in
                // place of author text.
                if (!world.IsBuiltInWorld() && NGUIManager.Instance().screen_Worlds.Mode != WorldBrowseMode.LevelEditor)
                {

                    itemData.Add("createdby", true);
                    itemData["author"] = world.author;
                }
                else
                {
                    itemData["author"] = false;
                }

                itemData.Add("showBadge", ShouldShowNewBadge(world));

				// A locked world replaces the whole table. The description names the unlocking
				// level when requiredItemID is nonzero.
				if (isLocked)
				{
					string levelref = StringManager.GetString("menuLocked_details");
					if(world.requiredItemID != 0)
					{
						levelref = string.Format(StringManager.GetString("menuLocked_level"),GameState.Instance().mStatsLogic.GetLevelToUnlockItem(world.requiredItemID));
					}

					itemData = new Hashtable {
        				{"texture", null},
        				{"name", StringManager.GetString("menuLocked")},
        				{"author", ""},
        				{"description", levelref},
        				{"lockicon", true},
                        { "showBadge", false}
    				};
				}

				
				NGUI_ListPopulator.SetupPrefabInstanceWithItemData(itemData, itemLookup, previewObjContainer.previewGameObject);
			}
		}
		
		// Recording the state lets the next call detect a change.
		previewObjContainer.currentPrecacheState = world.precacheMetadataState;
		GameObject previewObj = previewObjContainer.previewGameObject;
		
		// Only new objects are parented and given an identity rotation and unit scale.
		if (isNew)
		{
			previewObj.name = worldIndex.ToString();
			previewObj.transform.parent = previewObjRoot.transform;
			previewObj.transform.localRotation = Quaternion.identity;
			previewObj.transform.localScale = Vector3.one;
		}
		// Placed by its index each time, so the previews after a removed world move up a slot.
		previewObj.transform.localPosition = new Vector3(worldIndex * previewObjectSpacing, 0f, 0f);
		
		// Only the selection and its direct neighbours are active, so with index 3 selected, 2, 3
		// and 4 are shown.
		bool visible = Mathf.Abs(selectedWorldIndex - worldIndex) < 2;
		previewObj.SetActive(visible);
	}
	
	void Update()
	{
		if (targetSelectorOffset != previewObjRoot.transform.localPosition)
		{
			// Each frame moves a fraction of 10 times deltaTime toward the target, and the snap
			// within 1 unit lets the motion end exactly.
			Vector3 updatedSelectorPosition = Vector3.Lerp(previewObjRoot.transform.localPosition, targetSelectorOffset, Time.deltaTime * 10f);
			if ((targetSelectorOffset - updatedSelectorPosition).magnitude < 1)
			{
				updatedSelectorPosition = targetSelectorOffset;
			}

			previewObjRoot.transform.localPosition = updatedSelectorPosition;
		}
	}
	
	public void TryUpdateSelection(int indexDelta)
	{
		if(previewObjs.Count == 0) {
			return;
		}
		
		// Past either end the index clamps back, and no refresh runs when it is unchanged.
		int desiredIndex = Mathf.Clamp(selectedWorldIndex + indexDelta, 0, previewObjs.Count - 1);
		if (desiredIndex != selectedWorldIndex)
		{
			selectedWorldIndex = desiredIndex;
			SelectWorldAtIndex(selectedWorldIndex);
		}
	}
	
	public void OnWorld_Next()
	{
		TryUpdateSelection(1);
	}
	
	public void OnWorld_Prev()
	{
		TryUpdateSelection(-1);		
	}

	public void UpdateOffset(Vector3 offset)
	{
		// Drag offsets are relative to the resting offset. The next selection resets both.
		targetSelectorOffset = desiredOffset + offset;
	}

    public static string GetSaveKeyForLevelName(string name)
    {
        // The key is HasPlayed_ plus the name. ShouldShowNewBadge reads it through
        // GetSaveKeyForLevel.
        return string.Format("HasPlayed_{0}", name);
    }

    public static string GetSaveKeyForLevel(WorldInfo world)
    {
        return WorldBrowser.GetSaveKeyForLevelName(Platform.GetWorldPlayedSaveKey(world));
    }

    
	
	public void TrySelectWorldInfo(WorldInfo info)
	{
		// A world that is not in the list leaves the selection unchanged.
		int existingIndex = FindWorldPreviewIndex(info);
		if (existingIndex >= 0)
		{
			SelectWorldAtIndex(existingIndex);
		}
	}
}
