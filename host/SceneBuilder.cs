using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Builds the scenes that the editor would have saved: the root objects that the code finds by name
/// or type, with each serialized reference filled by Fill with a blank placeholder of its type.
/// A component's inspector values, where the game needs them, come from
/// Assets/Resources/Settings/&lt;Type&gt;.json.
/// </summary>
public static class SceneBuilder
{
	public const string MAIN_SCENE = "Main";
	const int MAX_DEPTH = 4;
	// How far out along the sun pivot's up the sun sits, and the size of the blank cloud mesh.
	const float SUN_DISTANCE = 10000f;
	const float CLOUD_SIZE = 100f;

	// Fields that the scene leaves empty: the code sets them at run time or does without.
	static readonly HashSet<string> leftEmpty = new HashSet<string> { "GameState.editor", "GameState.mMusicGenerator", "Player.StoryMsgs",
		"SpawnObjectScriptBase.myTransform", "SpawnObjectScriptBase.childRenderers", "SpawnObjectScriptBase.childColliders", "SpawnObjectScriptBase.childSpawnables",
		"NGUIScreen_ObjectivesPanel.objectiveRootObjects" };

	// Components that the code fetches from a placeholder, by the field's name or the entry's id.
	static readonly Dictionary<string, Type[]> carries = new Dictionary<string, Type[]>
	{
		{ "VRUICamera", new[] { typeof(ColorOverlay) } },
		{ "PowerupSpawner", new[] { typeof(Powerup_RandomSpawner) } },
		{ "mCloudPrefabs", new[] { typeof(Cloud), typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider) } },
		{ "UnitSphere", new[] { typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider) } },
		{ "mTrailPrefabs", new[] { typeof(TrailData) } },
		{ "mPlayerPrefab", new[] { typeof(CharacterController), typeof(PlaneShadow), typeof(TrailTwist) } },
		{ "mGroundBlurPrefab", new[] { typeof(MeshRenderer) } },
		{ "extraScoreTemplate", new[] { typeof(UIEventListener) } },
		{ "endGameRunStatsLabel", new[] { typeof(UIEventListener) } },
		{ "m_UpsellButtonRoot", new[] { typeof(UIEventListener) } },
		{ "rankLabel", new[] { typeof(UIEventListener) } },
		{ "hintHighlight_Ok", new[] { typeof(UIKeyNavigation) } },
		{ "playAgainBtn", new[] { typeof(UIKeyNavigation) } },
		{ "SkyMessageTemplate", new[] { typeof(TextMesh), typeof(MeshRenderer) } },
		{ "SkyMessageTemplate_Intro", new[] { typeof(TextMesh), typeof(MeshRenderer) } },
		{ "m_RoundTrisParent", new[] { typeof(UIEventListener) } },
		{ "m_RoundTrisCounter", new[] { typeof(UIEventListener) } },
		{ "m_ExtraTrisLabelTemplate", new[] { typeof(UIEventListener) } },
		{ "totalTris", new[] { typeof(UIEventListener) } },
		{ "PipPrefab", new[] { typeof(UISprite) } },
		{ "xpTallyContainer", new[] { typeof(UIGrid) } },
		{ "m_DailyRewardIcons", new[] { typeof(UIEventListener) } },
		{ "panels", new[] { typeof(UIPanel) } },
		{ "pageParent", new[] { typeof(UIGrid) } },
		{ "availableBadgeList", new[] { typeof(UIGrid) } },
		{ "statsList", new[] { typeof(UIGrid) } },
	};

	// The type of each of the spawn manager's powerup prefabs, in the order of its settings; the AI ship drops entry 0.
	static readonly Powerup.PowerupType[] powerupTypes = { Powerup.PowerupType.PT_Boost, Powerup.PowerupType.PT_Coin, Powerup.PowerupType.PT_Jump, Powerup.PowerupType.PT_Shield };

	// Tags that the code finds a placeholder by, by the field's name.
	static readonly Dictionary<string, string> tags = new Dictionary<string, string>
	{
		{ "mHudTemplate", "TheHUD" },
	};

	// The data keys that each list's items show, by the list's field name: in a label, or in the part that listParts gives.
	static readonly Dictionary<string, string[]> listLabels = new Dictionary<string, string[]>
	{
		{ "modeList", new[] { "buttonName" } },
		{ "buttonGrid", new[] { "buttonName" } },
		{ "inputButtonList", new[] { "action", "button_0", "button_1" } },
		{ "newsList", new[] { "headline", "text", "image" } },
		{ "abilitiesList", new[] { "name", "description", "icon", "overlay" } },
		{ "availableBadgeList", new[] { "name", "icon", "overlay" } },
		{ "m_StoreItems", new[] { "item_name", "item_cost" } },
	};

	// The buttons in a list's items, by the id of the label each shows: the button's object name and the handler of
	// the list's screen that its click is wired to; the label is the button's child "label".
	static readonly Dictionary<string, string[]> itemButtons = new Dictionary<string, string[]>
	{
		{ "button_0", new[] { "btn_0", "ClickAssignButton0" } },
		{ "button_1", new[] { "btn_1", "ClickAssignButton1" } },
	};

	// A list item's parts that are not labels, by the list's field name and data key: an icon, or an overlay shown while the item is assigned.
	static readonly Dictionary<string, Type[]> listParts = new Dictionary<string, Type[]>
	{
		{ "abilitiesList.icon", new[] { typeof(UISprite) } },
		{ "availableBadgeList.icon", new[] { typeof(UITexture) } },
		{ "abilitiesList.overlay", Type.EmptyTypes },
		{ "availableBadgeList.overlay", Type.EmptyTypes },
	};

	// The handler of its screen that a click on a list's item reaches with the item, by the list's field name.
	static readonly Dictionary<string, string> itemHandlers = new Dictionary<string, string>
	{
		{ "abilitiesList", "onClickAssignAbility" },
		{ "m_StoreItems", "OnSelectItem" },
	};

	// Buttons that the scene wires to a handler of their screen (or of the screen before the handler's dot), by the
	// manager's path of fields: the handler and the button's label ("" for none).
	static readonly Dictionary<string, string[]> screenButtons = new Dictionary<string, string[]>
	{
		{ "screen_Player.btn_Next", new[] { "BrowseRight", "Next page" } },
		{ "screen_Player.btn_Prev", new[] { "BrowseLeft", "Previous page" } },
		{ "screen_Player.mLockedLabel", new[] { "OnClickLockedShip", "Ship locked" } },
		{ "screen_Player.mTrailLockLabel", new[] { "OnClickLockedTrail", "Trail locked" } },
		{ "screen_BuyDialog.buyButton", new[] { "onClickOK", "" } },
		{ "screen_BuyDialog.cancelButton", new[] { "onClickCancel", "" } },
		{ "screen_GameOver.mStoreBtn", new[] { "OnClickStore", "Store" } },
		{ "screen_GameOver.configureShipBtn", new[] { "screen_Player.EnableScreen", "Change Ship" } },
	};

	// The parts of a world's preview that the browser's item data fills, by their data key.
	static readonly Dictionary<string, Type> previewParts = new Dictionary<string, Type>
	{
		{ "name", typeof(UILabel) },
		{ "author", typeof(UILabel) },
		{ "description", typeof(UILabel) },
		{ "createdby", typeof(UISprite) },
		{ "lockicon", typeof(UISprite) },
		{ "showBadge", typeof(UISprite) },
		{ "texture", typeof(UITexture) },
	};

	// Objects that the code clicks by name (NGUIManager.ActivateCodeEvent) to show or hide a screen or a part of it, by the manager's fields.
	static readonly Dictionary<string, KeyValuePair<string, bool>> codeEvents = new Dictionary<string, KeyValuePair<string, bool>>
	{
		{ "ActivateLaunchScreen", new KeyValuePair<string, bool>("screen_Launch", true) },
		{ "DeactivateLaunchScreen", new KeyValuePair<string, bool>("screen_Launch", false) },
		{ "GameHud_Activate", new KeyValuePair<string, bool>("gameHUD", true) },
		{ "GameHud_Deactivate", new KeyValuePair<string, bool>("gameHUD", false) },
		{ "DeathScreen_Activate", new KeyValuePair<string, bool>("screen_GameOver", true) },
		{ "DeathScreen_Deactivate", new KeyValuePair<string, bool>("screen_GameOver", false) },
		{ "Pause_Activate", new KeyValuePair<string, bool>("gameHUD.cameraModeLabel", true) },
		{ "Pause_Deactivate", new KeyValuePair<string, bool>("gameHUD.cameraModeLabel", false) },
		{ "DeathScreen_RestartBtn_Activate", new KeyValuePair<string, bool>("screen_GameOver.playAgainBtn", true) },
		{ "DeathScreen_Left_Activate", new KeyValuePair<string, bool>("screen_GameOver", true) },
		{ "DeathScreen_Right_Activate", new KeyValuePair<string, bool>("screen_Objectives", true) },
		{ "DoHighscoreAnim", new KeyValuePair<string, bool>("screen_GameOver.highscoreBanner", true) },
		{ "Levelup_ItemSlideIn", new KeyValuePair<string, bool>("screen_Levelup", true) },
		{ "UserWorldMsg_Activate", new KeyValuePair<string, bool>("userWorldMsg_WorldName", true) },
		{ "UserWorldMsg_Deactivate", new KeyValuePair<string, bool>("userWorldMsg_WorldName", false) },
	};

	// The names that the code finds a placeholder by, by the field's name.
	static readonly Dictionary<string, string> objectNames = new Dictionary<string, string>
	{
		{ "playAgainBtn", "PlayAgainBtn" },
		{ "scoreLabel", "ScoreLabel" },
	};

	// Objects that the code finds by name, each with a label, by the manager's field of the screen they lie in.
	static readonly Dictionary<string, string> named = new Dictionary<string, string>
	{
		{ "HomeBtn", "screen_GameOver" },
		{ "NextLevelLabel", "screen_Objectives" },
		{ "LevelUpHeader", "screen_Levelup" },
	};

	// Each screen's back button, by the manager's field of the screen: the field that holds the button ("" for a button of
	// the scene's own) and the screen's handler that its click and Escape call.
	static readonly Dictionary<string, string[]> backButtons = new Dictionary<string, string[]>
	{
		{ "screen_Player", new[] { "", "OnScreenExit" } },
		{ "screen_Store", new[] { "", "OnScreenExit" } },
		{ "screen_IAPStore", new[] { "", "OnScreenExit" } },
		{ "screen_Options", new[] { "backBtn", "OnScreenExit" } },
		{ "screen_Worlds", new[] { "backBtn", "OnScreenExit" } },
		{ "screen_Credits", new[] { "mBackButton", "OnBack" } },
	};

	// The launch screen's buttons that the scene wires to its handlers, by the button's name.
	static readonly Dictionary<string, string> launchButtons = new Dictionary<string, string>
	{
		{ "editorModeButton", "OnClickedEditorButton" },
		{ "CreditsBtn", "OnCreditsBtn" },
		{ "NewsletterBtn", "OnNewsLetterBtn" },
		{ "DiscordBtn", "OnDiscordBtn" },
		{ "TwitterBtn", "OnTwitterBtn" },
		{ "FacebookBtn", "OnFacebookBtn" },
		{ "MoreGamesBtn", "OnMoreGameBtn" },
	};

	// Scene objects that other objects' fields link to, by type.
	static readonly Dictionary<Type, Component> linked = new Dictionary<Type, Component>();

	// The templates that each world's definition built when it was loaded.
	static readonly Dictionary<WorldDefinition, GameObject[]> templates = new Dictionary<WorldDefinition, GameObject[]>();

	public static void Build(string sceneName)
	{
		if (sceneName == MAIN_SCENE)
			BuildMain();
		else if (GameState.Instance() && GameState.Instance().worldDef != null)
			BuildWorld(sceneName, GameState.Instance().worldDef);
	}

	/// <summary>
	/// A world's optimized scene: an OptimizedScene holding one template per object definition,
	/// copied from the templates that the world's definition built when it was loaded.
	/// </summary>
	static void BuildWorld(string sceneName, WorldDefinition world)
	{
		// Loading the scene links the definition to its copies, so each later load copies the first templates.
		GameObject[] sources;
		if (!templates.TryGetValue(world, out sources))
		{
			sources = new GameObject[world.ObjectDefinitions.Count];
			for (int i = 0; i < sources.Length; i++)
				sources[i] = world.ObjectDefinitions[i].prefab;
			templates[world] = sources;
		}
		GameObject root = new GameObject(sceneName);
		OptimizedScene scene = root.AddComponent<OptimizedScene>();
		scene.spawnablePrefabs = new GameObject[world.ObjectDefinitions.Count];
		for (int i = 0; i < scene.spawnablePrefabs.Length; i++)
		{
			GameObject template = sources[i];
			scene.spawnablePrefabs[i] = template ? Object.Instantiate(template, root.transform) : new GameObject(world.ObjectDefinitions[i].id, typeof(SpawnObjectScriptBase));
			scene.spawnablePrefabs[i].transform.SetParent(root.transform, false);
		}
	}

	static void BuildMain()
	{
		linked.Clear();
		templates.Clear();
		RenderSettings.skybox = new Material(Shader.Find("Skybox"));
		GameObject sunlight = new GameObject("Directional Light", typeof(Light));
		sunlight.tag = "sunlight";

		GameObject cameraRoot = new GameObject("PlayerCameraRoot");
		GameObject mainCamera = new GameObject("Main Camera", typeof(Camera), typeof(AudioSource));
		mainCamera.tag = "MainCamera";
		mainCamera.transform.SetParent(cameraRoot.transform, false);
		Add(mainCamera, typeof(ScreenOverlayManager), 0);
		cameraRoot.AddComponent<_CameraShake>().cameras.Add(mainCamera.GetComponent<Camera>());

		GameObject horizonRoot = new GameObject("HorizonObjRoot");
		GameObject horizon = new GameObject("Horizon", typeof(MeshRenderer));
		horizon.transform.SetParent(horizonRoot.transform, false);
		new GameObject("SunsetGlow", typeof(MeshRenderer)).transform.SetParent(horizonRoot.transform, false);

		GameObject gameStateObj = new GameObject("GameState");
		gameStateObj.SetActive(false);
		GameState game = Link(gameStateObj.AddComponent<GameState>());
		Link((RaceTheSunRemoteSettings)Add(gameStateObj, typeof(RaceTheSunRemoteSettings), 0));
		gameStateObj.AddComponent<IAPManager>();

		GameObject guiObj = new GameObject("NGUICamera", typeof(Camera), typeof(UICamera), typeof(AudioListener));
		guiObj.SetActive(false);
		NGUIManager gui = Link(guiObj.AddComponent<NGUIManager>());
		GameObject anchor = new GameObject("RootAnchor");
		anchor.transform.parent = guiObj.transform;

		game.primaryCamera = mainCamera;
		game.primaryCameraRoot = cameraRoot.transform;
		game.mHorizonRoot = horizonRoot;
		game.mHorizon = horizon;
		Setup(game, 0);
		// The world runs along +x: the ship starts facing it.
		game.mPlayerStartPoint.rotation = Quaternion.Euler(0f, 90f, 0f);
		foreach (Player ship in game.mPlayerPrefab)
			SetupShip(ship);
		// The day's three collectibles, which the AI ship tows; the spawn manager pools hit effects for the pickups only.
		GameObject[] collectibles = game.mSpawnManagerPrefab.m_DailyCollectiblePrefabs;
		for (int i = 0; i < collectibles.Length; i++)
		{
			Powerup collectible = (Powerup)Add(collectibles[i], typeof(Powerup), 2);
			collectible.mType = Powerup.PowerupType.PT_DailyCollectible1 + i;
			collectible.mHitEffect = null;
			collectibles[i].name = collectible.mType.ToString();
			SphereCollider trigger = collectibles[i].AddComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.radius = collectible.defaultCollisionRadius;
		}
		// The stage melodies' blank clips are told apart by their stage.
		StageMelodyInfo[] melodies = game.mMusicGeneratorPrefab.allStageMelodyInfo;
		for (int i = 0; i < melodies.Length; i++)
			melodies[i].mMusicTrack.name = "StageMelody" + i;
		SetupEditor(game);
		LinkShipItems(game);
		PowerupPrefabInfo[] powerups = game.mSpawnManagerPrefab.mPowerupPrefabs;
		for (int i = 0; i < powerups.Length; i++)
		{
			powerups[i].Prefab.name = powerupTypes[i].ToString();
			Powerup powerup = (Powerup)Add(powerups[i].Prefab, typeof(Powerup), 2);
			powerup.mType = powerupTypes[i];
			SphereCollider trigger = powerups[i].Prefab.AddComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.radius = powerup.defaultCollisionRadius;
		}
		// The primitive that the world files build their objects from, and the clouds that cast shadows.
		GameObject sphere = game.mAssetLibrary.FindGameObject("UnitSphere");
		sphere.layer = GameState.LAYER_BUILDINGS;
		sphere.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		SetupMesh(sphere, 1f);
		foreach (GameObject cloud in game.mSpawnManagerPrefab.mCloudPrefabs)
		{
			cloud.layer = GameState.LAYER_CLOUDS;
			SetupMesh(cloud, CLOUD_SIZE);
			cloud.GetComponent<MeshCollider>().convex = true;
			cloud.GetComponent<MeshCollider>().isTrigger = true;
		}
		// The sun lies far out along the pivot's up; the light under the pivot shines from it at the ship.
		game.SunPivotPrefab.mSun.transform.localPosition = new Vector3(0f, SUN_DISTANCE, 0f);
		sunlight.transform.SetParent(game.SunPivotPrefab.transform, false);
		sunlight.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
		// The GUI's panels lie under the anchor, saved inactive until the code shows them.
		Setup(gui, 0, anchor.transform, false);
		SetupHud(gui.gameHUD);
		SetupWorlds(gui.screen_Worlds);
		SetupShipScreen(gui.screen_Player);
		// The game-over screen's button to the Ship screen is its objectives panel's.
		gui.screen_GameOver.configureShipBtn = gui.screen_Objectives.configureShipBtn;
		// The launch menu's items lie in the grid of its list.
		gui.screen_Launch.modeListContainerGrid = gui.screen_Launch.modeList.gameObject;
		foreach (KeyValuePair<string, string[]> e in screenButtons)
		{
			GameObject button = Find(gui, e.Key);
			string[] handler = e.Value[0].Contains(".") ? e.Value[0].Split('.') : new[] { e.Key.Split('.')[0], e.Value[0] };
			Wire(button, (Component)gui.GetType().GetField(handler[0]).GetValue(gui), handler[1]);
			if (e.Value[1] != "")
				AddLabel(button, e.Value[1]);
		}
		// The game-over buttons that a hint locks the selection to are key-navigable.
		gui.screen_GameOver.mStoreBtn.AddComponent<UIButtonKeys>();
		gui.screen_GameOver.configureShipBtn.AddComponent<UIButtonKeys>();
		// A hint's parts lie in its parent, which the code shows and hides.
		foreach (GameObject part in new[] { gui.hintHighlight_Scale, gui.hintHighlight_CircleParent, gui.hintHighlight_Ok, gui.hintHighlight_Text.gameObject })
		{
			part.transform.SetParent(gui.hintHighlight_Parent.transform, false);
			part.SetActive(true);
		}
		gui.userWorldMsg_Author.transform.SetParent(gui.userWorldMsg_WorldName.transform, false);
		gui.screen_Options.LogInOutLabel.transform.SetParent(gui.screen_Options.LogInOutButton.transform, false);
		SetupObjectives(gui);
		foreach (KeyValuePair<string, string> e in named)
			Part(Find(gui, e.Value).transform, e.Key, typeof(UILabel));
		SetupDialogs(gui);
		foreach (KeyValuePair<string, string[]> e in backButtons)
			SetupBackButton((NGUIScreen_Base)gui.GetType().GetField(e.Key).GetValue(gui), e.Value[0], e.Value[1]);
		foreach (KeyValuePair<string, string> e in launchButtons)
		{
			Transform button = gui.screen_Launch.transform.Find(e.Key) ?? new GameObject(e.Key).transform;
			button.SetParent(gui.screen_Launch.transform, false);
			Wire(button.gameObject, gui.screen_Launch, e.Value);
		}
		foreach (KeyValuePair<string, KeyValuePair<string, bool>> e in codeEvents)
		{
			GameObject screen = Find(gui, e.Value.Key);
			bool show = e.Value.Value;
			GameObject codeEvent = new GameObject(e.Key);
			codeEvent.transform.SetParent(guiObj.transform, false);
			UIEventListener.Get(codeEvent).onClick = source => screen.SetActive(show);
		}

		gameStateObj.SetActive(true);
		guiObj.SetActive(true);
	}

	/// <summary>The object that a path of fields leads to, e.g. "screen_GameOver.playAgainBtn".</summary>
	static GameObject Find(object owner, string path)
	{
		foreach (string field in path.Split('.'))
			owner = owner.GetType().GetField(field).GetValue(owner);
		return owner is Component ? ((Component)owner).gameObject : (GameObject)owner;
	}

	/// <summary>A blank sphere mesh of that size (its six poles) for the object's filter and collider.</summary>
	static void SetupMesh(GameObject obj, float size)
	{
		Mesh mesh = new Mesh();
		float r = size / 2f;
		mesh.vertices = new[] { new Vector3(-r, 0f, 0f), new Vector3(r, 0f, 0f), new Vector3(0f, -r, 0f), new Vector3(0f, r, 0f), new Vector3(0f, 0f, -r), new Vector3(0f, 0f, r) };
		mesh.RecalculateBounds();
		obj.GetComponent<MeshFilter>().sharedMesh = mesh;
		obj.GetComponent<MeshCollider>().sharedMesh = mesh;
	}

	/// <summary>
	/// The dialogs' buttons lie in their grid, each with its label and key navigation; the labels that
	/// the code leaves alone read as the scene has them. The rating dialog's slider reports its changes and takes keys.
	/// </summary>
	static void SetupDialogs(NGUIManager gui)
	{
		NGUIScreen_GenericDialog dialog = gui.dialogScreen;
		string[] texts = { "OK", "CANCEL", "NO" };
		GameObject[] buttons = { dialog.okButton, dialog.cancelButton, dialog.noButton };
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].transform.SetParent(dialog.buttonGrid.transform, false);
			buttons[i].AddComponent<UIKeyNavigation>();
			AddLabel(buttons[i], texts[i]);
		}
		NGUIScreen_RatingDialog rating = gui.ratingDialogScreen;
		AddLabel(rating.okButton, "OK");
		AddLabel(rating.cancelButton, "CANCEL");
		rating.slider.onChange.Add(new EventDelegate(rating, "OnSliderChange"));
		rating.slider.gameObject.AddComponent<UIKeyNavigation>();
	}

	/// <summary>
	/// A back button runs the screen's handler on a click and on Escape. A screen that exits plays its
	/// tween out, and hides once it has finished.
	/// </summary>
	static void SetupBackButton(NGUIScreen_Base screen, string field, string handler)
	{
		GameObject button = field == "" ? null : Find(screen, field);
		if (!button)
		{
			button = new GameObject("BackBtn");
			button.transform.SetParent(screen.transform, false);
		}
		AddLabel(button, "BACK");
		button.AddComponent<NGUI_SpecialKeyBinding>();
		Wire(button, screen, handler);
		if (handler == "OnScreenExit")
		{
			TweenAlpha tween = screen.gameObject.AddComponent<TweenAlpha>();
			tween.enabled = false;
			tween.onFinished.Add(new EventDelegate(screen, "OnTweenOutFinished"));
			button.GetComponent<UIButton>().onClick.Add(new EventDelegate(tween, "PlayReverse"));
		}
	}

	/// <summary>A button's click calls the receiver's handler, as the scene's event delegate names it.</summary>
	static void Wire(GameObject button, Component receiver, string handler)
	{
		UIButton ui = button.GetComponent<UIButton>() ?? button.AddComponent<UIButton>();
		ui.onClick.Add(new EventDelegate((MonoBehaviour)receiver, handler));
	}

	static void AddLabel(GameObject button, string text)
	{
		GameObject label = new GameObject("Label", typeof(UILabel));
		label.transform.SetParent(button.transform, false);
		label.GetComponent<UILabel>().text = text;
	}

	/// <summary>The parts of a ship that the code finds by path, one booster for its trail, and blank trail meshes to twist.</summary>
	static void SetupShip(Player ship)
	{
		ship.mShipPivot.name = "ShipPivot";
		new GameObject("playership").transform.SetParent(ship.mShipPivot, false);
		ship.mCameraPivot.name = "PlayerCameraPivot";
		ship.mCameraRoot.name = "PlayerCameraRoot";
		ship.mCameraRoot.SetParent(ship.mCameraPivot, false);
		new GameObject("Booster").transform.SetParent(ship.mBoosterRoot.transform, false);
		foreach (GameObject trail in ship.GetComponent<TrailTwist>().twistObjects)
			trail.AddComponent<MeshFilter>().sharedMesh = new Mesh();
	}

	/// <summary>
	/// Each ship template carries the name and description of its entry in the item library, which shows it in
	/// the buy dialog; a trail template is named after its entry.
	/// </summary>
	static void LinkShipItems(GameState game)
	{
		List<PurchasableItemLibrary.ItemDefinition> items = game.mItemLibrary.m_Items;
		for (int i = 0; i < items.Count; i++)
		{
			PurchasableItemLibrary.ItemDefinition item = items[i];
			if (item.m_Type == PurchasableItemLibrary.ItemType.TRAILS)
				game.mTrailPrefabs[item.m_Index].name = item.m_Name;
			if (item.m_Type != PurchasableItemLibrary.ItemType.SHIP)
				continue;
			Player ship = game.mPlayerPrefab[item.m_Index];
			ship.shipName = item.m_Name;
			ship.mShipDescription = item.m_Description;
			item.m_DisplayPrefab = ship.gameObject;
			items[i] = item;
		}
	}

	/// <summary>
	/// The Ship screen's parts: an icon in each ability slot, a camera anchor for each page, the pages
	/// in the grid that slides them, the stats row template, the right wing's badge page, and the
	/// arrow keys browsing the pages.
	/// </summary>
	static void SetupShipScreen(NGUIScreen_Player screen)
	{
		foreach (GameObject slot in screen.abilitySlots)
			new GameObject("icon", typeof(UISprite)).transform.SetParent(slot.transform, false);
		screen.mPageCameraTransforms = new Transform[4];
		for (int i = 0; i < screen.mPageCameraTransforms.Length; i++)
		{
			screen.mPageCameraTransforms[i] = new GameObject("PageCamera" + i).transform;
			screen.mPageCameraTransforms[i].SetParent(screen.shipSelectionRoot, false);
		}
		foreach (Component page in new Component[] { screen.abilitiesPage.transform, screen.badgesLeftScreen, screen.badgesRightScreen, screen.statsScreen })
			page.transform.SetParent(screen.pageParent.transform, false);
		screen.badgesRightScreen.isRightWing = true;
		NGUI_ListPopulator stats = screen.statsScreen.statsList;
		new GameObject("StatsTemplate").transform.SetParent(stats.transform, false);
		foreach (string part in new[] { "stats_name", "stats_description" })
			new GameObject(part, typeof(UILabel)).transform.SetParent(stats.prefabItem.transform, false);
		screen.gameObject.AddComponent<HorizontalBrowserInput>().listener = screen;
	}

	/// <summary>The HUD's multiplier pip template lies in its grid, with the parts the code finds by name.</summary>
	static void SetupHud(NGUIScreen_GameHud hud)
	{
		GameObject pip = new GameObject("Pip");
		pip.transform.SetParent(hud.multiplierPipGrid.transform, false);
		foreach (string part in new[] { "ActiveVisual", "UnactiveVisual", "Activate", "Filled" })
			new GameObject(part, typeof(UISprite), typeof(UIEventListener)).transform.SetParent(pip.transform, false);
		hud.multiplierPipPrefab = pip;
	}

	/// <summary>
	/// The worlds screen: the browser's preview lies in the root that slides the previews, with the parts its item
	/// data fills; the button grid lists its buttons; the arrow keys and the prev/next buttons browse.
	/// </summary>
	static void SetupWorlds(NGUIScreen_Worlds screen)
	{
		WorldBrowser browser = screen.worldBrowser;
		GameObject root = new GameObject("PreviewRoot");
		root.transform.SetParent(browser.transform, false);
		browser.previewPrefab = new GameObject("WorldPreview");
		browser.previewPrefab.transform.SetParent(root.transform, false);
		List<NGUI_ListPopulator.ListItemLookup> lookup = new List<NGUI_ListPopulator.ListItemLookup>();
		foreach (KeyValuePair<string, Type> part in previewParts)
		{
			GameObject obj = new GameObject(part.Key, part.Value);
			obj.transform.SetParent(browser.previewPrefab.transform, false);
			lookup.Add(new NGUI_ListPopulator.ListItemLookup { id = part.Key, objectLink = obj });
		}
		browser.itemLookup = lookup.ToArray();
		Add(screen.buttonGrid.gameObject, typeof(NGUI_ListPopulator), 1);
		screen.gameObject.AddComponent<HorizontalBrowserInput>().listener = screen;
		Wire(browser.btn_Prev, browser, "OnWorld_Prev");
		Wire(browser.btn_Next, browser, "OnWorld_Next");
	}

	/// <summary>
	/// The editor's ground covers the pattern grid on the ground layer, for the placing ray; its preview rig holds
	/// the camera that the editor renders previews with.
	/// </summary>
	static void SetupEditor(GameState game)
	{
		float size = SpawnPatternUtils.mGridSize;
		Mesh ground = new Mesh();
		ground.vertices = new[] { Vector3.zero, new Vector3(size, 0f, 0f), new Vector3(0f, 0f, size), new Vector3(size, 0f, size) };
		ground.RecalculateBounds();
		game.groundPrefab.AddComponent<MeshFilter>().sharedMesh = ground;
		game.groundPrefab.AddComponent<MeshRenderer>();
		game.groundPrefab.AddComponent<MeshCollider>().sharedMesh = ground;
		game.groundPrefab.layer = GameState.LAYER_GROUND;
		GameObject cameraRoot = new GameObject("CameraRoot");
		cameraRoot.transform.SetParent(game.objectPreviewPrefab.transform, false);
		new GameObject("EditorPreviewCamera", typeof(Camera)).transform.SetParent(cameraRoot.transform, false);
	}

	/// <summary>
	/// The objectives panel lies in the game-over screen. Its Objective_0 lies in its table, with the parts that the code finds
	/// by path and the slide-out that reports its end to the panel; its pip template has a sprite and an "Activate" part; each
	/// ability root has an icon. The level-up screen shows the item card, and its NEXT button goes to the panel.
	/// </summary>
	static void SetupObjectives(NGUIManager gui)
	{
		NGUIScreen_ObjectivesPanel panel = gui.screen_Objectives;
		panel.transform.SetParent(gui.screen_GameOver.transform, false);
		GameObject objective = panel.objective_0;
		objective.name = "Objective_0";
		objective.transform.SetParent(panel.objectivesTable.transform, false);
		Transform button = Part(Part(objective.transform, "Animroot"), "Button");
		Part(button, "Label", typeof(UILabel));
		Part(button, "rewardgrid", typeof(UIGrid));
		Part(objective.transform, "event_slideIn", typeof(UIEventListener));
		Transform slideOut = Part(objective.transform, "event_slideOut", typeof(TweenAlpha), typeof(UIButton));
		TweenAlpha tween = slideOut.GetComponent<TweenAlpha>();
		tween.enabled = false;
		tween.onFinished.Add(new EventDelegate(panel, "ObjectiveLerpOutComplete"));
		slideOut.GetComponent<UIButton>().onClick.Add(new EventDelegate(tween, "PlayForward"));
		Part(panel.PipPrefab.transform, "Activate", typeof(UIEventListener));
		foreach (GameObject root in panel.abilityIconRoots)
			Part(root.transform, "icon", typeof(UISprite));

		NGUIScreen_Levelup levelup = gui.screen_Levelup;
		Transform card = Part(levelup.transform, "LevelupItemInfoParent");
		Part(card, "texture", typeof(UITexture));
		Part(card, "ItemInfoHeader", typeof(UILabel));
		Part(card, "ItemInfoDesc", typeof(UILabel));
		AddLabel(levelup.nextBtn, "NEXT");
		Wire(levelup.nextBtn, panel, "LevelUpNextButton");
	}

	static Transform Part(Transform parent, string name, params Type[] components)
	{
		GameObject part = new GameObject(name, components);
		part.transform.SetParent(parent, false);
		return part.transform;
	}

	static T Link<T>(T component) where T : Component
	{
		linked[typeof(T)] = component;
		return component;
	}

	static Component Add(GameObject obj, Type type, int depth)
	{
		Component component = type == typeof(Transform) ? obj.transform : obj.AddComponent(type);
		Setup(component, depth);
		return component;
	}

	/// <summary>Gives a component its inspector values and fills its empty references.</summary>
	static void Setup(Component component, int depth, Transform parent = null, bool active = true)
	{
		TextAsset settings = Resources.Load<TextAsset>("Settings/" + component.GetType().Name);
		if (settings)
			JsonUtility.FromJsonOverwrite(settings.text, component);
		Fill(component, depth, parent ?? component.transform, active);
		if (component is NGUI_ListPopulator)
			SetupListItem((NGUI_ListPopulator)component);
	}

	/// <summary>Fills each serialized reference that is still empty, and those inside the data it holds.</summary>
	static void Fill(object owner, int depth, Transform parent, bool active, string label = null)
	{
		for (Type type = owner.GetType(); type != null && type.Assembly != typeof(Object).Assembly && type != typeof(object); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!IsSerialized(field) || leftEmpty.Contains(type.Name + "." + field.Name))
					continue;
				object value = field.GetValue(owner);
				if (value == null || (value is Object && !(Object)value) || (value is IList && ((IList)value).Count == 0))
				{
					object blank = Placeholder(field.FieldType, label ?? field.Name, IsPrefab(field.Name), parent, active, depth);
					if (blank != null)
						field.SetValue(owner, blank);
				}
				else if (value is IList)
				{
					// A list that the scene saved holds no null entry: each is a blank one.
					IList list = (IList)value;
					for (int i = 0; i < list.Count; i++)
					{
						if (list[i] == null && field.FieldType.IsArray)
							list[i] = Placeholder(field.FieldType.GetElementType(), field.Name, IsPrefab(field.Name), parent, active, depth + 1);
						else if (IsData(list[i]))
							Fill(list[i], depth + 1, parent, active, Label(list[i]));
					}
				}
				else if (IsData(value))
					Fill(value, depth + 1, parent, active);
			}
		}
	}

	static bool IsSerialized(FieldInfo field)
	{
		if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
			return false;
		return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
	}

	/// <summary>An entry of a list is known by its first text field, as the inspector shows it.</summary>
	static string Label(object item)
	{
		foreach (FieldInfo field in item.GetType().GetFields())
		{
			if (field.FieldType == typeof(string))
				return string.IsNullOrEmpty((string)field.GetValue(item)) ? null : (string)field.GetValue(item);
		}
		return null;
	}

	static bool IsData(object value)
	{
		return value != null && !(value is Object) && value.GetType().IsClass && value.GetType().IsDefined(typeof(SerializableAttribute), false) && !(value is string);
	}

	/// <summary>A blank value of the type: an object, a new object carrying the component, one element for a list of references.</summary>
	static object Placeholder(Type type, string name, bool prefab, Transform parent, bool active, int depth)
	{
		if (depth > MAX_DEPTH)
			return null;
		if (type == typeof(string))
			return "";
		// A list of references gets one placeholder; a list of data starts empty.
		if (type.IsArray)
		{
			bool references = typeof(Object).IsAssignableFrom(type.GetElementType());
			Array array = Array.CreateInstance(type.GetElementType(), references ? 1 : 0);
			if (references)
				array.SetValue(Placeholder(type.GetElementType(), name, prefab, parent, active, depth + 1), 0);
			return array;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			IList list = (IList)Activator.CreateInstance(type);
			Type element = type.GetGenericArguments()[0];
			if (typeof(Object).IsAssignableFrom(element))
				list.Add(Placeholder(element, name, prefab, parent, active, depth + 1));
			return list;
		}
		if (type.IsValueType)
			return null;
		if (type == typeof(GameObject))
			return Child(name, prefab, parent, active, depth);
		if (typeof(Component).IsAssignableFrom(type))
		{
			Component existing;
			if (linked.TryGetValue(type, out existing))
				return existing;
			if (type.IsAbstract)
				return null;
			Component made = Add(Child(name, prefab, parent, active, depth), type, depth + 1);
			// A screen is one object in the scene, whichever fields link to it.
			if (made is NGUIScreen_Base)
				linked[type] = made;
			return made;
		}
		if (typeof(ScriptableObject).IsAssignableFrom(type))
			return Resources.Load(type.Name, type) ?? ScriptableObject.CreateInstance(type);
		if (typeof(Object).IsAssignableFrom(type))
		{
			if (type == typeof(Material))
				return new Material(Shader.Find(""));
			ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
			if (ctor == null || type.IsAbstract)
				return null;
			Object asset = (Object)ctor.Invoke(null);
			asset.name = name;
			return asset;
		}
		if (type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
		{
			object plain = Activator.CreateInstance(type);
			Fill(plain, depth + 1, parent, active);
			return plain;
		}
		return null;
	}

	/// <summary>
	/// A list's item is a key-navigable button with a label for each key it shows (a texture for an image, or the
	/// part that listParts gives), or with buttons that show them; its click may reach a handler of its screen.
	/// </summary>
	static void SetupListItem(NGUI_ListPopulator list)
	{
		list.prefabItem.AddComponent<UIButtonKeys>();
		string handler;
		if (itemHandlers.TryGetValue(list.name, out handler))
		{
			list.prefabItem.AddComponent<Collider>();
			Message(list.prefabItem, list, handler);
		}
		string[] ids;
		if (!listLabels.TryGetValue(list.name, out ids))
			return;
		list.itemLookup = new NGUI_ListPopulator.ListItemLookup[ids.Length];
		for (int i = 0; i < ids.Length; i++)
		{
			string[] button;
			Type[] part;
			GameObject label = new GameObject(ids[i], listParts.TryGetValue(list.name + "." + ids[i], out part) ? part : new[] { ids[i] == "image" ? typeof(UITexture) : typeof(UILabel) });
			label.transform.SetParent(list.prefabItem.transform, false);
			if (itemButtons.TryGetValue(ids[i], out button))
			{
				GameObject buttonObj = Part(list.prefabItem.transform, button[0], typeof(Collider)).gameObject;
				Message(buttonObj, list, button[1]);
				label.name = "label";
				label.transform.SetParent(buttonObj.transform, false);
			}
			list.itemLookup[i] = new NGUI_ListPopulator.ListItemLookup { id = ids[i], objectLink = label };
		}
	}

	/// <summary>A click on a list's item, or on a button in it, reaches the handler of the list's screen with it.</summary>
	static void Message(GameObject obj, NGUI_ListPopulator list, string handler)
	{
		ButtonMessage click = obj.AddComponent<ButtonMessage>();
		click.target = list.gameObject.GetComponentsInParent<NGUIScreen_Base>(true)[0];
		click.functionName = handler;
	}

	static bool IsPrefab(string fieldName)
	{
		string name = fieldName.ToLowerInvariant();
		return name.Contains("prefab") || name.Contains("template");
	}

	static GameObject Child(string name, bool prefab, Transform parent, bool active, int depth)
	{
		GameObject obj = new GameObject(name);
		string tag;
		if (tags.TryGetValue(name, out tag))
			obj.tag = tag;
		string objectName;
		if (objectNames.TryGetValue(name, out objectName))
			obj.name = objectName;
		if (prefab)
			Engine.Prefab(obj);
		else
		{
			obj.SetActive(active);
			if (parent)
				obj.transform.SetParent(parent, false);
		}
		Type[] components;
		if (carries.TryGetValue(name, out components))
		{
			foreach (Type component in components)
				Add(obj, component, depth + 1);
		}
		return obj;
	}
}
