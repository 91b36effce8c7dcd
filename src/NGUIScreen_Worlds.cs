/*
 * Runs the world-selection menu screen: it fills a WorldBrowser with worlds, rebuilds the action
 * button grid for the selected world, and launches, edits, creates, duplicates, deletes, rates or
 * unsubscribes worlds. On the first enable for a mode it seeds the browser with an empty list and
 * starts a download whose results arrive through OnWorldInfoFetched. Later enables only refresh
 * the list. NotifyWorldSelected, from WorldBrowserListener, rebuilds the grid only when needed. A
 * rewarded ad, or the 30-second wait that stands in for one, restores demo lives, saves them and
 * rebuilds the grid.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;


public class NGUIScreen_Worlds : NGUIScreen_Base, WorldBrowserListener
{
  public UIGrid				        buttonGrid;
  public GameObject             backBtn;
  public WorldBrowser           worldBrowser;
  
  bool                          worldListDirty = false;
  /// <summary>
  /// True only while DLCUpdated runs RefreshAll, so selection notifications raised during that
  /// refresh rebuild the grid even for the same world.
  /// </summary>
  bool                          dlcIsDirty = false;

  public WorldBrowseMode Mode { get; set; }

  /// <summary>
  /// EnableScreenWithMode clears this when the mode changes, so the next OnEnable seeds and
  /// downloads again for the new mode.
  /// </summary>
  bool initialized;

  public override void OnEnable()
  {
    if (!initialized)
    {
      initialized = true;

      List<WorldInfo> emptyInfo = new List<WorldInfo>();

      // The browser starts empty, and worlds are added as OnWorldInfoFetched receives them.
      worldBrowser.InitializeWithInfoList(this, emptyInfo, 0, Mode == WorldBrowseMode.BuiltIn);

      Platform.DownloadUGCWorldInfos(Mode, OnWorldInfoFetched);
    }
    else
    {
      worldBrowser.RefreshList();
    }

    // The selected world info better not be NULL, if it is it's a bug.
    if (worldBrowser.selectedWorldInfo == null)
      Debug.LogError("DownloadUGCWorldInfos should have populated built-in world list immediately, but didnt.");

		CylelinAnalytics.StopPlaying();

    base.OnEnable();
  }

  void OnWorldInfoFetched(WorldInfo newInfo)
  {
    worldBrowser.AddOrUpdateWorldInfo(newInfo);
  }

  public void SetDirty(bool precacheDirty, bool unlocksDirty)
  {
    worldBrowser.SetDirty(precacheDirty, unlocksDirty);
  }

  public void RefreshAll()
  {
    worldBrowser.RefreshList();
  }

  public override GameObject GetDefaultSelectedButton()
  {
    // The grid's first child is the default selection. The method returns null when the grid is
    // missing or has no children.
    if (buttonGrid && buttonGrid.transform.childCount > 0)
    {
      return buttonGrid.transform.GetChild(0).gameObject;
    }
    else
    {
      Debug.Log("WorldBrowserBase didn't have any buttons in the grid for GetDefaultSelectedButton");
    }

    return null;
  }

  public override void BrowseLeft()
  {
    worldBrowser.OnWorld_Prev();
  }

  public override void BrowseRight()
  {
    worldBrowser.OnWorld_Next();
  }

  public void DLCUpdated()
  {
    dlcIsDirty = true;
    RefreshAll();
    dlcIsDirty = false;
  }

  WorldInfo lastSelectedWorld;
  public void NotifyWorldSelected(WorldInfo selectedWorld)
  {
    // With zero demo lives the grid is rebuilt on every notification, even when the same world is
    // selected again.
    if (selectedWorld != lastSelectedWorld || dlcIsDirty || GameState.Instance().mDemoLives <= 0)
    {
      SetupButtonGrid(selectedWorld);
    }

    // AdFinished uses this to rebuild the grid after lives are restored.
    lastSelectedWorld = selectedWorld;
  }

  protected void SetupButtonGrid(WorldInfo selectedWorld)
  {
    // The method only logs here and still populates the grid.
    if (!gameObject.activeInHierarchy)
	  {
      Debug.LogWarning("SetupButtonGrid Called when not active in hierarchy!");
	  }

    NGUI_ListPopulator buttons = buttonGrid.GetComponent<NGUI_ListPopulator>();
  
    if (buttons)
    {
      // Platform builds one Hashtable per button from the world and the current Mode, and the list
      // populator turns them into grid entries.
      List<Hashtable> buttonData = Platform.GetButtonDataForWorldInfo(selectedWorld, Mode);

	    buttons.SetListData(buttonData);
    }
    else
    {
      Debug.LogWarning("NGUIScreen_Worlds.SetButtonGrid couldn't find list populator!");
    }
  }

  public void OnClick_WatchAd(GameObject src)
  {
    // When offline, a buttonless dialog is shown and WaitForFakeAd reports success after 30
    // seconds.
    if (Application.internetReachability != NetworkReachability.NotReachable)
      AdManager.ShowRewaredAd(AdFinished);
    else
    {
      NGUIManager.Instance().Dialog("Error", "Internet is not available. Please wait 30 seconds...", DialogType.NO_BUTTONS);
      StartCoroutine(WaitForFakeAd());
    }        
  }

  /// <summary>
  /// Waits 30 seconds, closes the dialog, then calls AdFinished with success true.
  /// </summary>
  IEnumerator WaitForFakeAd()
  {
    yield return new WaitForSeconds(30);
    NGUIManager.Instance().DialogClose();
    AdFinished(true, "");
  }

  void AdFinished(bool success, string error)
  {
    if (success)
    {
      // Lives are reset to GameState.LIVES and written along with the current time in ticks. The
      // save happens before the grid is rebuilt for lastSelectedWorld.
      GameState.Instance().mDemoLives = GameState.LIVES;

      PurchaseInventorySave.SetInt("DemoLives", GameState.Instance().mDemoLives);
      SaveGame.SetLong("lifeSaveTime", DateTime.Now.Ticks);
      SaveGame.Save(false);

      SetupButtonGrid(lastSelectedWorld);
    }
    else
    {
      // On failure the same 30-second wait runs, and it then calls AdFinished with success true.
      NGUIManager.Instance().Dialog("Error", "Ads not available. Please wait 30 seconds...", DialogType.NO_BUTTONS, null, null, null, 30);
      StartCoroutine(WaitForFakeAd());
    }
  }

  public void OnClick_Play(GameObject src)
  {

    // The play start is recorded before the checks below, so it is recorded even when the method
    // returns early.
    CylelinAnalytics.StartPlaying();

    WorldInfo selectedWorld = worldBrowser.selectedWorldInfo;

    if (!GameUtilities.WorldIsUnlocked(selectedWorld))
    {
      return;
    }

    // This skips the "Loading..." placeholder world, which has no playable file.
    if (selectedWorld.localFile.folder == LOADING_SPECIAL_FOLDER)
    {
      return;
    }

    // Built-in worlds load through PlayBuiltInMode. Other worlds are downloaded by a Platform
    // coroutine that calls WorldLaunched on success and does nothing on failure.
    if (selectedWorld.IsBuiltInWorld())
    {
      PlayBuiltInMode(selectedWorld);
    }
    else
    {
      StartCoroutine(Platform.DownloadAndPlayUGCLevel(selectedWorld,
      () =>
      {
        // Download succeeded.
        WorldLaunched();
      },
      () =>
      {
        // Download Failed.

      }));
    }
  }

  public void OnClick_Remove(GameObject source)
  {
    NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_Unsubscribe"), StringManager.GetString("promptMsg_Unsubscribe"),
      DialogType.OK_CANCEL, new GenericDialogMessage(() =>
      {
        // This runs only after OK. It acts on the selection at confirmation time, and on success
        // UnsubscribeComplete removes that world from the browser.
        Platform.UnsubscribeFromLevel(worldBrowser.selectedWorldInfo, UnsubscribeComplete, UnsubscribeFailed);
      }));
  }

  public void OnClick_Delete(GameObject obj)
  {
    // The selection is captured when the dialog opens and supplies the file names. The removal
    // after OK instead passes the browser's selection at that moment.
    WorldInfo selected = worldBrowser.selectedWorldInfo;

	  NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_DeleteWorld"), string.Format(StringManager.GetString("promptMsg_DeleteWorld"), selected.localFile.name),
	    DialogType.OK_CANCEL, new GenericDialogMessage(() =>
	    {
	      // This deletes "<name>.xml" from the cloud directory. The matching ".png" is deleted
	      // only if it exists.
	      Platform.DeleteCloudFile(Platform.GetCloudDirectory() + selected.localFile.name + ".xml");

	    // Also delete image if it has one.
      if (Platform.CloudFileExists(Platform.GetCloudDirectory() + selected.localFile.name + ".png"))
	        Platform.DeleteCloudFile(Platform.GetCloudDirectory() + selected.localFile.name + ".png");

        UnsubscribeComplete(worldBrowser.selectedWorldInfo);
	    }),
      new GenericDialogMessage(() =>
      {
        // Handle cancel.
      }), null, 0);
  }

  /// <summary>
  /// The delete path also uses this to drop the world from the browser.
  /// </summary>
  void UnsubscribeComplete(WorldInfo toRemove)
  {
    Debug.Log("Unsubscribe succeeded.");
    worldBrowser.RemoveWorldInfo(toRemove);
  }

  public override void OnScreenExit()
  {
    base.OnScreenExit();
  }

  void UnsubscribeFailed()
  {
    Debug.LogWarning("Unsubscribe from level failed.");
  }

  public void OnClick_Leaderboard(GameObject obj)
  {
    // Nothing happens when Game() returns nothing or the selected world is locked.
    if (Game())
    {
      if (!GameUtilities.WorldIsUnlocked(worldBrowser.selectedWorldInfo)) return;

      Game().ActivateLeaderboard(worldBrowser.selectedWorldInfo);
    }
  }

  public void OnClick_Rate(GameObject obj)
  {
    NGUIManager.Instance().RatingDialog(StringManager.GetString("promptHdr_RateLevel"), 3.0f, 1.0f, 5.0f, 5,
                                        new GenericRatingDialogMessage((float value) =>
                                        {
                                          // The chosen value is submitted for the world selected
                                          // when the dialog closes.
                                          StartCoroutine(Platform.SubmitUserRating(worldBrowser.selectedWorldInfo, value));
                                        }), null);
  }

  public void OnClick_New(GameObject obj)
  {
    NGUIManager.Instance().DialogWithInput(StringManager.GetString("promptHdr_EditorCreate"), StringManager.GetString("promptMsg_EditorCreate"),
                                           true, true, new StringDialogMessageValidate(
    (string targetFileName) =>
    {
      // Returning an empty string accepts the input, so a missing GameState closes the dialog
      // without creating anything.
      if (!GameState.Instance())
        return "";

      string errorResult;
      if (!GameUtilities.ValidateFileName(targetFileName, out errorResult))
      {
        return errorResult;
      }

      // Creates an empty world definition wrapped in save data and writes it to USER_WORLD_DIR.
      WorldDefinition info = new WorldDefinition();
      WorldSaveData startingWorld = new WorldSaveData();
      startingWorld.worldDef = info;

      if (WorldSaveLoad.SaveToFile(targetFileName, GameState.USER_WORLD_DIR, startingWorld))
      {
        GameUtilities.SaveDefaultTexture(targetFileName);

        LocalWorldData newWorld = new LocalWorldData(targetFileName, "", targetFileName, GameState.USER_WORLD_DIR, false, true, false, ItemID.Undefined, false);
        // OnClick_Edit then works on worldBrowser.selectedWorldInfo, not on newWorld directly.
        worldBrowser.AddOrUpdateWorldInfo(newWorld, true);

        // EXECUTE EDITOR MODE ON THIS NEW FILE!
        OnClick_Edit(null);
      }
      else
      {
        NGUIManager.Instance().Dialog("ERROR",
                                      "Sorry, there was an error saving that file! Please contact support if the problem persists.",
                                      DialogType.OK, null, null, null, 0);
      }

      // A save error is reported by its own dialog, so the input is still accepted here.
      return "";
    }),
    new GenericDialogMessage(() =>
    {
      // Handle cancel.
    }));
  }

  public void OnClick_Edit(GameObject obj)
  {
    GameState gameState = GameState.Instance();

    Debug.Log("Entering editor mode...");

    if (gameState)
    {
      WorldInfo info = worldBrowser.selectedWorldInfo;

      if (info == null)
      {
        Debug.LogError("No selected worldInfo?!");
        return;
      }

      if (info.localFile == null)
      {
        Debug.LogError("No localFile for worldInfo?!");
        return;
      }

      // If the load fails, the editor is exited and edit mode is ended to undo entering it.
      Game().NotifyPlayerEditMode();

      if (gameState.editor.LoadWorld(info.localFile.name, info.localFile.folder))
      {
        // On success the screen hides itself and records itself as the screen to return to from
        // the game.
        gameObject.SetActive(false);

        NGUIManager.returnToMenuActiveScreen = gameObject;
      }
      else
      {
        NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_LoadingError"), StringManager.GetString("promptMsg_LoadLevelApology"));

        gameState.editor.ExitEditor(false);
        gameState.EndEditMode(false);
      }
    }
  }

  public void OnClick_Duplicate(GameObject obj)
  {
    NGUIManager.Instance().DialogWithInput("DUPLICATE WORLD", "Please choose a filename",
      true, true, new StringDialogMessageValidate(
      (string targetFileName) =>
      {
        WorldInfo info = worldBrowser.selectedWorldInfo;
        string errorResult;
        if (!GameUtilities.ValidateFileName(targetFileName, out errorResult))
        {
          return errorResult;
        }

        // The source world is read from its own folder as written, without a full load's
        // optimizing pass. The copy is always written to USER_WORLD_DIR.
        WorldSaveData worldSaveData = WorldSaveLoad.LoadFromFile(info.localFile.name, true, info.localFile.folder, false);
        if (worldSaveData != null)
        {
          // We just copied this world's data, it can't possibly be the same world now!
          worldSaveData.worldDef.communitySharedID = "";

          // The copy is added to the browser only if the save worked. Otherwise the returned
          // message appears as the dialog's validation error.
          bool saveResult = WorldSaveLoad.SaveToFile(targetFileName, GameState.USER_WORLD_DIR, worldSaveData);
          GameUtilities.SaveDefaultTexture(targetFileName);
          LocalWorldData newWorld = new LocalWorldData(targetFileName, "", targetFileName, GameState.USER_WORLD_DIR, false, true, false, ItemID.Undefined, false);
          if (saveResult)
            worldBrowser.AddOrUpdateWorldInfo(newWorld, true);

          if (!saveResult)
          {
            return "Unknown Error. Please check your log file for details. ";
          }

          return "";
        }
        else
        {
          return "Unknown error while loading that file!";
        }
      }),
      new GenericDialogMessage(() =>
      {
        // Handle cancel.
      }));
  }

  /// <summary>
  /// Blocks repeated EnterGameMode calls while a load is running. It is cleared only in the
  /// finish-loading callback.
  /// </summary>
  bool loadingWorld = false;

  // Launch contained function for either case.
  // This exists so we can manage the on-screen loading transition.
  public void PlayBuiltInMode(WorldInfo info)
  {
    if (!loadingWorld)
    {
      loadingWorld = true;
      GameState.Instance().EnterGameMode(info, null, new GameState.OnFinishLoading(() =>
      {
        loadingWorld = false;
        WorldLaunched();
      }));
    }
  }

  /// <summary>
  /// Built-in and downloaded launches both end here.
  /// </summary>
  public void WorldLaunched()
  {
    // Mimics 'OnSelectedButton_Play'.
    gameObject.SetActive(false);

    NGUIManager.returnToMenuActiveScreen = gameObject;
  }

  /// <summary>
  /// Placeholder entry with rating -1. Its LOADING_SPECIAL_FOLDER folder makes OnClick_Play ignore
  /// it.
  /// </summary>
  WorldInfo LoadingWorld = new WorldInfo()
  {
    name = "Loading...",
    description = "",
    previewImgFile = "",
    previewTexture = null,
    author = "",
    hasLeaderboards = false,
    showInMainMenu = true,
    rating = -1.0f,
    localFile = new LocalFile()
    {
      folder = LOADING_SPECIAL_FOLDER,
      name = ""
    }
  };

  public const string LOADING_SPECIAL_FOLDER = "loading";

  public void EnableScreenWithMode(WorldBrowseMode mode)
  {
    // Default keeps the current Mode. For example, switching from BuiltIn to another mode clears
    // initialized, so OnEnable seeds and downloads again.
    if (mode != WorldBrowseMode.Default)
    {
      if (Mode != mode)
      {
        initialized = false;
      }

      Mode = mode;
    }

    EnableScreen();
  }
}
