/*
 * Runs an in-game level editor with four modes: world settings, object definitions, spawn patterns
 * and events. Init creates an editor-only ground clone far from the origin and aims the main
 * camera at it. LoadWorld or LoadWorldDef must then succeed, because most drawing and input code
 * reads worldDef and the mode buttons stay disabled without it. SetState tears down the outgoing
 * mode and sets up the incoming one. Each frame, Update turns mouse and key input into edits of
 * the current ChunkSpawnPattern and mirrors them as instantiated buildings in
 * mSpawnedBuildingsByGridIdx. OnGUI scales the immediate-mode GUI, which runs a shared icon picker
 * while iconList_Current is non-null and routes each pick through IconPickerPicked.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Called by IconPickerPicked with the index of the chosen entry in whichever icon list was showing
/// when the pick happened.
/// </summary>
public delegate void IconPickedDelegate(int index);

/// <summary>
/// The editor's state lives in instance fields shared by the GUI pass and the per-frame Update. The
/// GUI pass records overlay windows and whether the mouse is over the content area, and the next
/// Update reads them before acting on input.
/// </summary>
public class WorldEditor : MonoBehaviour
{
	// main
	public enum WorldEditorState
	{
		/// <summary>
		/// ExitEditor switches to this state so that SetState runs the cleanup of whichever mode
		/// was active. No setup runs on entry.
		/// </summary>
		Uninitialized = 0,
		WorldEdit,			// editing world params. eg sky color, players move speed
		SpawnObjectEdit,	// editing a single object definition object
		PatternEditor,		// editing the patterns that form world's structure
		EventEditor,		// editing events that occur in the level that can modify it
	};

	/// <summary>
	/// Selects what a left click does in the pattern editor. AddBuilding places the selected class
	/// in the hovered cell. RemoveBuilding deletes the building under the cursor. PickBuildingType
	/// takes the clicked building's class and switches back to adding.
	/// </summary>
	public enum PatternEditMode
	{
		AddBuilding,
		RemoveBuilding,
		PickBuildingType,
	};

	// for keeping track of window draw order
	public int drawingOverlayWindowID = -1;
	
	/// <summary>
	/// Width of one icon column. DrawIconPickerWindow divides the usable width by it to get the
	/// number of icons per row.
	/// </summary>
	const int ICON_WIDTH_WITH_BORDER = 128;
	/// <summary>
	/// Index into currentPattern.spawnObjects of the building under the cursor, or -1 when there is
	/// none. Update resets it every pattern-editor frame before raycasting, and it is set again
	/// only if a buildings-layer object is hit.
	/// </summary>
	int objectUnderMouseSpawnInfoIdx = -1;
	
	/// <summary>
	/// Top-left strip for the global buttons. The mode controls begin below its 320 height. It
	/// reads the static controlsWidth, which is initialized before any instance field.
	/// </summary>
	Rect buttonAreaRect = new Rect(0, 0, controlsWidth, 320);
	/// <summary>
	/// Panel below the global buttons where the active mode draws its own controls. DrawEditorGui
	/// recomputes it every GUI pass.
	/// </summary>
	Rect modeControlsRect;
	/// <summary>
	/// Content area to the right of the controls column, relative to the safe-region group.
	/// DrawEditorGui rebuilds it every pass from the width and height it is given.
	/// </summary>
	public Rect modeContentRect;
	/// <summary>
	/// Copy of modeContentRect shifted by the safe region's origin. It is compared against
	/// mousePosGUI and used as the rect for the overlay windows.
	/// </summary>
	public Rect modeContentRectWithBorders;
	
	/// <summary>
	/// The editor starts uninitialized. SetState compares against this value to decide whether
	/// teardown and setup are needed.
	/// </summary>
	WorldEditorState editorState = WorldEditorState.Uninitialized;
	
	PatternEditMode		patternEditMode;
	GameObject			objectUnderMouse;
	public Light			editorLightPrefab;
	Light				editorLight;
	
	/// <summary>
	/// GUI.Window, BringWindowToFront and FocusWindow identify windows by these IDs, so every ID
	/// must be distinct.
	/// </summary>
	public static int WINDOW_ID_ICONPICKER	= 1;
	public static int WINDOW_ID_OBJECTEDITOR = 2;
	public static int WINDOW_ID_TESTDIALOG	= 3;
	public static int WINDOW_ID_NAMEINPUT	= 4;
	
	// display
	static float controlsWidth = 250f;
	
	// subdivision clicking
	string		currentEventID = "";
	/// <summary>
	/// Screen-space mouse position from the previous pattern-editor frame. Its difference from the
	/// current position drives middle-button camera panning.
	/// </summary>
	Vector3		lastMousePos = Vector3.zero;
	/// <summary>
	/// Grid cell hovered in the previous frame, with (-1,-1) meaning none. Update compares it with
	/// currentPoint so that dragging with the left button adds at most once per newly entered cell.
	/// </summary>
	GridPoint	lastGridPoint = new GridPoint(-1, -1);
	GridPoint	currentPoint = new GridPoint(-1, -1);
	/// <summary>
	/// Stays -1 until the pattern editor is first entered. SetState then moves it to 0, and
	/// SelectSpawnPattern keeps it inside the collection's range afterwards.
	/// </summary>
	int			currentPatternIndex = -1;
	
	/// <summary>
	/// Replaced wholesale by LoadWorldDef. Nearly every drawing and editing path reads it, so it
	/// must be loaded before any mode is entered.
	/// </summary>
	[NonSerialized]
	public WorldDefinition worldDef = null;
	/// <summary>
	/// Name without extension and folder of the loaded world. DoSave, DoTestPattern and the
	/// preview-image writer all reuse them.
	/// </summary>
	string currentWorldFilename;
	string currentWorldFilepath;
	public static string builtInWorldDir   = "./Assets/Resources/Worlds/";
	
	GameEventEditor		eventEditor = null;
	SpawnableEditor		spawnableEditor = null;
	
	/// <summary>
	/// Pattern being edited. Its spawnObjects list and mSpawnedBuildingsByGridIdx must describe the
	/// same grid cells, because lookups go from a scene object to a grid slot and then to a spawn
	/// entry.
	/// </summary>
	ChunkSpawnPattern	currentPattern =  null;
	SpawnPatternCollection patternCollection = null;
	/// <summary>
	/// Sum of object-definition complexities in the current pattern. AddBuildingAtSpace refuses new
	/// placements once this reaches SpawnPatternUtils.maxComplexity.
	/// </summary>
	float				currentPatternComplexity = 0f;
	
	/// <summary>
	/// Editor-only clone of the ground, placed at x = -10000. Ground raycasts, cell rows and
	/// columns, and building positions are all measured from its position.
	/// </summary>
	GameObject			groundReference;
	/// <summary>
	/// Object that follows the cursor in add mode. It is either a clone of the current class prefab
	/// or a plain footprint box tinted white, or red while an event is selected.
	/// </summary>
	GameObject			selectionBox;
	GameObject			eventBoxPrefab = null;
	GameObject			spawnErrorPrefab = null;
	GameObject			objPreviewRoot = null;
	GameObject			objPreviewObject = null;
	int					objPreviewIndex = -1;
	RenderTexture		objPreviewTexture = null;
	/// <summary>
	/// Temporary target for icon rendering. It exists only during a RenderPrefabIcon call.
	/// </summary>
	RenderTexture		iconRenderTexture = null;
	static int 			ICON_TEXTURE_SIZE = 128;
	
	public Vector3 mousePosGUI = Vector3.zero;
	Vector2 worldParmsSliderPos = Vector2.zero;
	Vector2 iconPickerScrollPos = Vector3.zero;
	
	/// <summary>
	/// The icon picker is open exactly while this is non-null. It is set to the list being shown
	/// and cleared on a pick or a cancel. DoMaterialPick_Coroutine polls it to learn when picking
	/// has ended.
	/// </summary>
	List<PickableObject> iconList_Current = null;
	int lastPickedItemIndex = -1;
	bool iconList_ShowCancel = false;
	bool iconList_showSelection = true;
	string selectedIconID = "";
	
	/// <summary>
	/// Index-aligned with worldDef.ObjectDefinitions. SetupSpawnableIcons appends a trailing ADD
	/// entry, which IconPickerPicked treats as a request to create a new definition.
	/// </summary>
	public List<PickableObject> iconList_Spawnables = new List<PickableObject>();
	public List<PickableObject> iconList_Primitives = new List<PickableObject>();
	public List<PickableObject> iconList_Materials = new List<PickableObject>();
	
	/// <summary>
	/// String sent to the finished-message receiver once a material pick ends.
	/// </summary>
	public string materiarPicker_resultID = "";
	/// <summary>
	/// MaterialRef filled in by IconPickerPicked when a material icon is chosen. The material-pick
	/// coroutine clears it when it finishes.
	/// </summary>
	MaterialRef mSelectingMaterial = null;
	
	/// <summary>
	/// Value saved by PushGUIEnabledState. Only one level is kept, so the flag below is there to
	/// detect a push made without a matching pop.
	/// </summary>
	bool bGUIWasEnabled = false;
	bool pushedGUIEnabledState = false;	// so that we can catch errors if we aren't strictly pushing/popping
	
	/// <summary>
	/// Non-null while the test-parameters dialog is open. While it is set, DrawEditorGui disables
	/// the mode content.
	/// </summary>
	GameEnvironmentOverride testOverrideParms = null;

	/// <summary>
	/// One slot per grid cell, holding the spawned building for that cell or null. SetState
	/// allocates it anew each time the pattern editor is entered.
	/// </summary>
	GameObject[] mSpawnedBuildingsByGridIdx;
	/// <summary>
	/// Index of the object definition placed by add mode, or -1 when none is selected.
	/// </summary>
	int currentClassIdx = -1;
	string currentPlacementObjectName = "";
	/// <summary>
	/// Count of buildings created through GetNewBuilding. It rises on every call, including calls
	/// that create nothing, and is reset by DeleteBuildings.
	/// </summary>
	int currentPatternBuildingCount = 0;
	
	bool drawFileNameInput = false;
	bool drawingObjectNameInput = false;
	
	/// <summary>
	/// Written at the end of each GUI pass. Update reads it to allow zoom and placement only while
	/// the cursor is over the content area.
	/// </summary>
	bool mouseInContentArea = false;
	
	/// <summary>
	/// Index-to-id table for object definitions, rebuilt after loads and removals.
	/// RemoveObjectClass reads the table built before the removal to remap pattern references by id
	/// once indices have shifted.
	/// </summary>
	Dictionary<int, string> mSpawnObjectIdReference = new Dictionary<int, string>();
	
	[NonSerialized]
	public float sunSliderPct = 0.5f;
	
	public event IconPickedDelegate iconPickedDelegate;
	
	RaceTheSunHUD theHud;
	
	FileInfo[] userWorldFiles;
	
	/// <summary>
	/// Returns null while an event is selected or when the class index is not valid.
	/// UpdateSelectionObject then falls back to a plain box.
	/// </summary>
	GameObject GetCurrentBuildingPrefab()
	{
		// if we've selected an event, we place a selection cube instead of a real building
		if (currentEventID != "")
		{
			return null;
		}

		if (worldDef != null && IsValidObjectDefIndex(currentClassIdx) && worldDef.ObjectDefinitions[currentClassIdx] != null)
		{
			return worldDef.ObjectDefinitions[currentClassIdx].prefab;
		}
		return null;
	}
	
	/// <summary>
	/// Editor windows share the HUD's safe region, and its origin offsets
	/// modeContentRectWithBorders.
	/// </summary>
	public static Rect GetEditorWindowRect()
	{
		return RaceTheSunHUD.Instance().safeRegionRect;
	}

	/// <summary>
	/// Must run before the GUI or Update do any work. It caches the HUD that supplies the GUI
	/// scale, and it creates the ground clone that all pattern raycasts and positions depend on.
	/// </summary>
	public void Init()
	{
		if (editorLightPrefab)
		{
			editorLight = GameObject.Instantiate(editorLightPrefab.gameObject).GetComponent<Light>();
		}

		// Side length of the whole pattern grid. It sets both the camera's z centre and its
		// look-at point.
		float groundDim = SpawnPatternUtils.mGridSize;
		
		theHud = RaceTheSunHUD.Instance();
		
		// The clone gets its renderer enabled and needs a collider so the ground-layer raycast in
		// Update can hit it. A MeshCollider built from the ground mesh is added when the prefab
		// has none.
		groundReference = (GameObject)GameObject.Instantiate(GameState.Instance().groundPrefab);
		groundReference.GetComponent<MeshRenderer>().enabled = true;
		if (groundReference.GetComponent<Collider>() == null)
		{
			MeshCollider collider = groundReference.AddComponent<MeshCollider>();
			collider.sharedMesh = groundReference.GetComponent<MeshFilter>().sharedMesh;
		}
		
		// disable the real ground object (we'll use the cloned one instead!)
		GameState.Instance().mGroundObject.SetActive(false);
		
		// Every editor object is positioned relative to this base, far from the origin.
		Vector3 worldCoordinateBase = new Vector3(-10000, 0, 0);
		groundReference.transform.position = Vector3.zero + worldCoordinateBase;
		
		// The camera sits above and behind the grid and looks at a point 35% along its x extent,
		// centred in z. With a grid size of 1000 it sits at (-10100, 900, 500) and looks at
		// (-9650, 0, 500).
		float zPos = groundDim/2.0f;

		Transform primaryCameraRoot = GameState.Instance().primaryCameraRoot;
		primaryCameraRoot.position = new Vector3(-100.0f, 900.0f, zPos) + worldCoordinateBase;
		primaryCameraRoot.LookAt(worldCoordinateBase + new Vector3(groundDim * 0.35f, 0, zPos));

		// Fog stays off for the whole session. ExitEditor turns it back on.
		RenderSettings.fog = false;
		
		eventBoxPrefab = GameState.Instance().mSpawnManagerPrefab.mFootprintDebugPrefab;
		spawnErrorPrefab = GameState.Instance().spawnErrorPrefab;
		
		QualitySettings.shadowDistance = 4000f;

		// The help prompt appears only the first time. The flag is written and the save game is
		// flushed right after showing it.
		if(SaveGame.GetInt("showed_editor_help", 0) == 0)
		{
			ShowHelpScreen();
			SaveGame.SetInt("showed_editor_help", 1);
			SaveGame.Save();
		}
	}
	
	void ShowHelpScreen()
	{
		NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_EditorHelp", true),
								StringManager.GetString("promptMsg_EditorHelp", true),
								DialogType.OK_CANCEL,
								OnShowHelpPage,
								OnCancelHelp);			
	}
	
	void OnShowHelpPage()
	{
		Application.OpenURL("http://help.example/racethesun/editor");
	}
	
	void OnCancelHelp()
	{
		NGUIManager.Instance().DialogClose();
	}
	
	/// <summary>
	/// Pairs with PopGUIEnabledState around the pattern mode buttons. A second push before a pop
	/// logs an error and overwrites the saved value.
	/// </summary>
	void PushGUIEnabledState()
	{
		if (pushedGUIEnabledState == true)
		{
			Debug.LogError("Oops, called PushGUIEnabledState twice!");
		}
		pushedGUIEnabledState = true;
		bGUIWasEnabled = GUI.enabled;
	}
	
	/// <summary>
	/// Restores the GUI.enabled value captured by the last push and clears the pending-push flag.
	/// </summary>
	void PopGUIEnabledState()
	{
		pushedGUIEnabledState = false;
		GUI.enabled = bGUIWasEnabled;
	}
	
	/// <summary>
	/// Closes the picker if one is open and tells an active spawnable editor that the pick was
	/// abandoned. Does nothing when no picker is open.
	/// </summary>
	void CancelIconPick()
	{
		if (iconList_Current != null)
		{
			iconList_Current = null;
			if (spawnableEditor)
				spawnableEditor.NotifyCancelPick();
		}
	}

	/// <summary>
	/// Always closes the icon picker first. Teardown of the outgoing state and setup of the
	/// incoming one run only when the state actually changes. Setting the current state again just
	/// records it and skips both.
	/// </summary>
	public void SetState(WorldEditorState state)
	{
		CancelIconPick();
		
		if (state != editorState)
		{
			// don't clean up just entering a state; some states are PART of a bigger state!
			// eg, select material does part of SpawnObjectEdit steps, but cleanup should only
			// occur once we leave SpawnObjectEdit state (eg, removing the preview objects)
			switch (editorState)
			{
			// Leaving world settings destroys the player preview rig and releases its render
			// texture.
			case (WorldEditorState.WorldEdit):
				CleanupSpawnObjectPreview();
				break;
			
			case (WorldEditorState.EventEditor):
				// The event editor is a ScriptableObject made on entry, so it is destroyed here
				// and the reference is cleared for the null checks in drawing.
				UnityEngine.Object.Destroy(eventEditor);
				eventEditor = null;
				break;

			case (WorldEditorState.PatternEditor):
				// Removes the spawned buildings and zeroes the pattern's footprint array.
				ClearPattern();
				break;
			
			case (WorldEditorState.SpawnObjectEdit):
				// Icons are rebuilt on leaving because the object editor may have changed prefabs
				// or added definitions. The component is removed after its own cleanup.
				SetupSpawnableIcons();
				if (spawnableEditor)
				{
					spawnableEditor.Cleanup(false);
					UnityEngine.Object.Destroy(spawnableEditor);
				}
				break;
			}
			
			switch (state)
			{
			case (WorldEditorState.WorldEdit):
				// Needs worldDef loaded. The preview ship is scaled from the stored player scale
				// right after it is created.
				SetupPlayerPreview();
				SetPlayerScale(worldDef.playerDef.playerScale);
				break;
				
			case (WorldEditorState.SpawnObjectEdit):
				// Opens the spawnables picker on entry. IconPickerPicked then either opens an
				// existing definition or, for the last (ADD) entry, starts the naming dialog.
				DoIconPick(iconList_Spawnables, false, true, false, -1, null);
				break;
			
			case (WorldEditorState.EventEditor):
				// setting up the ground so that we can see the effect of our event modifications and environment
				// settings
				eventEditor = ScriptableObject.CreateInstance<GameEventEditor>();
				// The event editor works directly on the world's event container, not on a copy.
				eventEditor.eventContainer = worldDef.gameEvents;
				break;
			
			case (WorldEditorState.PatternEditor):
				if (worldDef != null)
				{
					// Size is subdivisions squared, so 8 subdivisions give 64 slots. Pattern
					// selection is skipped if no world is loaded.
					mSpawnedBuildingsByGridIdx = new GameObject[WorldSpawnManager.mChunkSubgridSubdivisions * WorldSpawnManager.mChunkSubgridSubdivisions];
					if (currentPatternIndex == -1)
					{
						currentPatternIndex = 0;
					}
					SelectSpawnPattern(currentPatternIndex);
				}
				break;
			}
		}
		editorState = state;
	}
	
	/// <summary>
	/// Returns the centre of grid cell gridIdx relative to basePosition, with row mapped to x and
	/// col to z. With a cell size of 10, row 2 and col 3 give basePosition + (25, 0, 35).
	/// </summary>
	public static Vector3 GetWorldPosition(int gridIdx, Vector3 basePosition)
	{
		float subdivSize = SpawnPatternUtils.GetSubdivSize();
		int row, col;

		SpawnPatternUtils.GetSpaceRowCol(gridIdx, out row, out col);

		float subDivHalfSize = subdivSize/2f;
		float x = row * subdivSize;
		float z = col * subdivSize;

		return basePosition + new Vector3(x + subDivHalfSize, 0, z + subDivHalfSize);
	}

	/// <summary>
	/// Places currentClassIdx only when no object already sits at that grid index, a class is
	/// selected, the complexity budget is not used up, and the footprint is free. The pattern data
	/// is updated before the scene object is spawned.
	/// </summary>
	void AddBuildingAtSpace(GridPoint point, Vector3 subDivOrigin, WorldDefinition world)
	{
		ushort gridIndex = (ushort)WorldSpawnManager.GetSpaceIndex(point.row, point.col);
			
		// don't allow placement of identical items in the same place
		if(SpawnPatternUtils.GetObjectIndexAtGridIndex(currentPattern, gridIndex) != -1)
		{
			return;
		}
		
		if(currentClassIdx < 0)
		{
			return;
		}

		if(currentPatternComplexity < SpawnPatternUtils.maxComplexity && !SpawnPatternUtils.IsSpaceTaken(point.row, point.col, currentPattern))
		{
			SpawnPatternUtils.UpdateBuildingState(currentClassIdx, gridIndex, currentPattern, false, world);
			
			var building = GetNewBuilding(currentClassIdx);
			
			if(!building)
			{
				Debug.LogError("Error, GetNewBuilding returned null");
				return;
			}
			
			// Stored by grid index so that hover lookups and removal can find the scene object
			// again.
			mSpawnedBuildingsByGridIdx[gridIndex] = building;
			building.transform.position = subDivOrigin;
		}
	}
	
	/// <summary>
	/// An out-of-range class index spawns the error prefab instead, so broken references stay
	/// visible in the pattern. Returns null only when no prefab is available.
	/// </summary>
	GameObject GetNewBuilding(int classIdx)
	{
		GameObject prefab = null;
		
		if (!IsValidObjectDefIndex(classIdx))
		{
			Debug.LogWarning("Pattern has building that references object index " + classIdx + " but there aren't that many object definitions for this world.");
			prefab = spawnErrorPrefab;
		}
		else
		{
			prefab = worldDef.ObjectDefinitions[classIdx].prefab;
		}
		
		currentPatternBuildingCount++;
		if (prefab)
		{
			var building = GameObject.Instantiate(prefab) as GameObject;
			
			// Placing it on the buildings layer is what lets Update's raycast treat it as a
			// pattern building for hover, remove and pick.
			building.layer = GameState.LAYER_BUILDINGS;
			MakeVisible(building);
			return building;
		}
		
		return null;
	}
		
	/// <summary>
	/// Handles pattern-editor input once per frame. It resolves the hovered building, the hovered
	/// ground cell, and what the current edit mode does with a click.
	/// </summary>
	void Update()
	{
		// don't do anything if the editor object has been destroyed
		if (this.gameObject == null)
		{
			return;
		}
		
		// All input is ignored while a modal dialog is up, including the movement update at the
		// end.
		if (NGUIManager.Instance().DialogIsActive())
		{
			return;
		}
		
		// Converts the mouse to scaled GUI space by flipping y and then dividing by the HUD scale.
		// With a screen height of 1080, mouse y of 100 and scale 2, y becomes (1080 - 100) / 2 =
		// 490.
		mousePosGUI = Input.mousePosition;
		mousePosGUI.y = Screen.height - mousePosGUI.y; // flip mouse y
		mousePosGUI.x /= theHud.guiScaleFactor; // get mouse pos in scaled GUI space
		mousePosGUI.y /= theHud.guiScaleFactor; // get mouse pos in scaled GUI space
		
		if (editorState == WorldEditorState.WorldEdit &&
			objPreviewObject)
		{
			// Reapplied every frame so edits to the camera offset fields show immediately in the
			// preview image.
			objPreviewObject.GetComponent<Player>().InitializeCameraRoot(
				worldDef.playerDef.cameraOffset.ToVector(), 
				Quaternion.Euler(worldDef.playerDef.cameraRotation.ToVector()));
		}
		
		// drawingOverlayWindowID comes from the last GUI pass. Pattern input is blocked while the
		// picker or test dialog was drawn.
		if (editorState == WorldEditorState.PatternEditor &&
			drawingOverlayWindowID == -1)
		{
			float subdivSize = SpawnPatternUtils.GetSubdivSize();
			int classCount = worldDef.ObjectDefinitions.Count;
			
			int newClassIdx = currentClassIdx;
			
			// Arrow keys cycle the placement class with wrap-around. With 3 classes, right from 2
			// goes to 0 and left from 0 goes to 2. The cursor object is rebuilt only on an actual
			// change.
			if (classCount > 0 && Input.GetKeyDown(KeyCode.RightArrow))
			{
				newClassIdx = (newClassIdx + 1) % classCount;
			}

			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				newClassIdx--;
				if (newClassIdx < 0)
				{
					newClassIdx = classCount - 1;
				}
			}
			
			if(newClassIdx != currentClassIdx)
			{
				SetPlacementObject(newClassIdx);
			}
			
			// Dragging with the middle button pans the main camera in the ground plane, moving it
			// by screen y along -x and by screen x along z.
			if (Input.GetMouseButton(2))
			{
				Vector2 cursorDelta = Input.mousePosition - lastMousePos;
				Vector3 camTranslation = new Vector3(-cursorDelta.y, 0, cursorDelta.x);
				Camera.main.transform.position = Camera.main.transform.position + camTranslation;
			}
			
			// A zoom step sets the camera to the root's position plus the step along the root's
			// forward axis, so it is an absolute offset from the root rather than a running sum.
			float zoomAmount = cInput.GetAxis("MouseZoom") * 10.0f;
			Transform primaryCameraRoot = GameState.Instance().primaryCameraRoot;

			if (zoomAmount != 0 && mouseInContentArea)
			{
				Vector3 zoomTranslation = primaryCameraRoot.transform.forward * zoomAmount;
				Camera.main.transform.position = primaryCameraRoot.transform.position + zoomTranslation;
			}
			
			lastMousePos = Input.mousePosition;
			
			bool mouseDown = Input.GetMouseButtonDown(0);
			
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit rayHit;

			// Cleared before the raycast, so a miss or a non-building hit leaves nothing hovered.
			objectUnderMouseSpawnInfoIdx = -1;
			objectUnderMouse = null;
			if(Physics.Raycast(ray, out rayHit, 10000.0f))
			{
				objectUnderMouse = rayHit.collider.gameObject;
				
				// Climbs to the topmost parent because the grid array stores instantiated roots,
				// not the child objects that own the colliders.
				while(objectUnderMouse.transform.parent)
				{
					objectUnderMouse = objectUnderMouse.transform.parent.gameObject;
				}
				
				// if we hit a building, check which spawn info we hit..
				if(objectUnderMouse.layer == GameState.LAYER_BUILDINGS)
				{
					objectUnderMouseSpawnInfoIdx = FindObjectPatternIndex(objectUnderMouse);
				}
				else
				{
					objectUnderMouse = null;
				}
			}
			
			switch (patternEditMode)
			{
				case (PatternEditMode.AddBuilding):
					Vector3 groundReferencePos = groundReference.transform.position;
					
					// This second ray tests only the ground layer, so buildings in the way do not
					// hide the cell beneath them.
					int raycastMask = 1 << GameState.LAYER_GROUND;
					if (mouseInContentArea && Physics.Raycast(ray, out rayHit, 10000, raycastMask))
					{
						// The cell comes from truncating the hit offset from the ground origin.
						// With a cell size of 10, an x offset of 37 gives row 3, and the box is
						// centred at 3 * 10 + 5 = 35.
						Vector3 point = rayHit.point - groundReferencePos;
						
						int row = (int)(point.x / subdivSize);
						int col = (int)(point.z / subdivSize);

						float x = row * subdivSize + subdivSize / 2f;
						float z = col * subdivSize + subdivSize / 2f;
						
						if ((currentClassIdx < worldDef.ObjectDefinitions.Count) && (currentClassIdx >= 0))
						{
							// The cursor includes the class's own offset, and AddBuildingAtSpace
							// places the building at the cursor position.
							selectionBox.transform.position = groundReferencePos + new Vector3(x, 0, z) + worldDef.ObjectDefinitions[currentClassIdx].offset.ToVector();
						}
						
						currentPoint.row = row;
						currentPoint.col = col;
						// avoid multiple clicks on the same space
						bool mouseHeldAndMoved = Input.GetMouseButton(0) && (GridPointsAreEqual(lastGridPoint, currentPoint) == false);
						
						// A fresh click or a drag into a different cell both place. Holding the
						// button in the same cell adds nothing further.
						if (mouseDown || mouseHeldAndMoved)
						{
							AddBuildingAtSpace(currentPoint, selectionBox.transform.position, worldDef);
							CalculatePatternComplexity(currentPattern);
						}
					}
					else
					{
						// Off the ground or outside the content area, the hover cell resets to
						// (-1,-1) and the cursor is parked at the world origin.
						currentPoint = new GridPoint(-1, -1);
						selectionBox.transform.position = Vector3.zero;
					}
					break;
				
				case (PatternEditMode.RemoveBuilding):
					if (mouseDown)
					{
						if(objectUnderMouseSpawnInfoIdx != -1)
						{
							// The spawn entry's grid index is also the slot in
							// mSpawnedBuildingsByGridIdx.
							int spaceIdx = currentPattern.spawnObjects[objectUnderMouseSpawnInfoIdx].gridIdx;

							// The pattern data is cleared first. Destroying the scene object,
							// lowering the count and recomputing complexity happen only if a scene
							// object exists in that slot.
							SpawnPatternUtils.UpdateBuildingState(-1, spaceIdx, currentPattern, true, worldDef);
							if (mSpawnedBuildingsByGridIdx[spaceIdx])
							{
								UnityEngine.Object.Destroy(mSpawnedBuildingsByGridIdx[spaceIdx]);
								objectUnderMouseSpawnInfoIdx = -1;
								currentPatternBuildingCount--;
							
								CalculatePatternComplexity(currentPattern);
							}
						}
					}
					break;
	
				case (PatternEditMode.PickBuildingType):
					if (mouseDown)
					{
						if(objectUnderMouseSpawnInfoIdx != -1)
						{
							// Adopts the clicked building's class, rebuilding the cursor, and
							// returns to add mode.
							int spawnObjectIdx = currentPattern.spawnObjects[objectUnderMouseSpawnInfoIdx].classIdx;
							SetPlacementObject(spawnObjectIdx);
							
							patternEditMode = PatternEditMode.AddBuilding;
						}
					}
					break;
			}
			
			// Remembers this frame's cell for the next frame's drag test.
			CopyGridPoint(currentPoint, lastGridPoint);
		}
		MovementManager.UpdateAll();
	} // end update
	
	/// <summary>
	/// The display name comes from the spawnables icon list, which shares indices with the
	/// definitions. An out-of-range index clears the name. The cursor object is rebuilt in every
	/// case.
	/// </summary>
	void SetPlacementObject(int classIdx)
	{
		int classCount = worldDef.ObjectDefinitions.Count;
		
		currentClassIdx = classIdx;

		if (currentClassIdx >= 0 && currentClassIdx < classCount)
		{
			currentPlacementObjectName = iconList_Spawnables[currentClassIdx].id;
		}
		else
		{
			currentPlacementObjectName = "";
		}

		UpdateSelectionObject();
	}
			
	/// <summary>
	/// Wraps a footprint box in an empty parent and shifts it by half a cell, so the parent's
	/// position is the cell centre, as for prefab cursors.
	/// </summary>
	GameObject SpawnSelectionBox(Color color)
	{
		float subdivSize = SpawnPatternUtils.GetSubdivSize();
		float halfSize = subdivSize/2.0f;
		
		GameObject mainGameObject = new GameObject("SelectionBox");
		
		GameObject selectionBoundsBox = (GameObject)GameObject.Instantiate(eventBoxPrefab);
		selectionBoundsBox.transform.parent = mainGameObject.transform;
		selectionBoundsBox.transform.localPosition = new Vector3(-halfSize, 0, -halfSize);
		MeshRenderer renderer = selectionBoundsBox.GetComponentInChildren<MeshRenderer>();
		if (renderer)
		{
			renderer.material.color = color;
		}
		
		if (mainGameObject == null)
		{
			Debug.LogError("Error spawning Selection Box");
		}
	
		return mainGameObject;
	}
	
	/// <summary>
	/// Destroys the previous cursor before making a new one, so at most one cursor exists. Prefab
	/// clones are forced visible and renamed to tell them apart.
	/// </summary>
	void UpdateSelectionObject()
	{
		if (selectionBox != null)
		{
			GameObject.Destroy(selectionBox);
		}
		GameObject buildingPrefab = GetCurrentBuildingPrefab();
		if (buildingPrefab)
		{
			selectionBox = (GameObject)GameObject.Instantiate(buildingPrefab);
			MakeVisible(selectionBox);
					

			selectionBox.name += "_selection_object";
			selectionBox.SetActive(true);
		}
		else
		{
			Color c = (currentEventID != "") ? Color.red : Color.white;
			selectionBox = SpawnSelectionBox(c);
		}
	}
	
	/// <summary>
	/// Destroys the scene buildings but leaves the array slots in place. Destroyed Unity objects
	/// test false, so later checks treat those slots as empty.
	/// </summary>
	void DeleteBuildings()
	{
		if (mSpawnedBuildingsByGridIdx != null)
		{
			foreach(GameObject buildingObject in mSpawnedBuildingsByGridIdx)
			{
				if(buildingObject)
				{
					UnityEngine.Object.Destroy(buildingObject);
				}
			}
		}
		currentPatternBuildingCount = 0;
	}
	
	/// <summary>
	/// Unlike DeleteBuildings, this also zeroes the pattern's footprint array, which is pattern
	/// data and not only scene objects.
	/// </summary>
	void ClearPattern()
	{
		DeleteBuildings();
		if (currentPattern != null)
		{
			for (int i=0; i<currentPattern.mSpawnFootprint.Length; ++i)
			{
				currentPattern.mSpawnFootprint[i] = 0;
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the scene from a pattern. Null entries are logged and skipped. Each building is
	/// placed at its cell centre plus its class offset when the class is valid. Complexity is
	/// recomputed at the end.
	/// </summary>
	void UpdatePatternSpawn(ChunkSpawnPattern p)
	{
		DeleteBuildings();
		
		for(int i=0; i<p.spawnObjects.Count; i++)
		{
			if (p.spawnObjects[i] == null)
			{
				Debug.LogError("Patterns's spawnObjects list at index " + i + " was null!");
				continue;
			}
			
			int objectClassIdx = p.spawnObjects[i].classIdx;
			GameObject building = this.GetNewBuilding(objectClassIdx);
			
			if(building)
			{
				Vector3 offset = Vector3.zero;
				if (IsValidObjectDefIndex(objectClassIdx))
				{
					offset = worldDef.ObjectDefinitions[objectClassIdx].offset.ToVector();
				}
	
				building.transform.position = GetWorldPosition(p.spawnObjects[i].gridIdx, groundReference.transform.position) + offset;
				mSpawnedBuildingsByGridIdx[ p.spawnObjects[i].gridIdx ] = building;
			}
			else
			{
				Debug.Log("Couldn't spawn object for pattern, at object definition index " + objectClassIdx);
			}
		}
		
		CalculatePatternComplexity(p);
	}
	
	/// <summary>
	/// Adds up the complexity of every spawn entry whose class index is valid. Entries with invalid
	/// indices count as zero.
	/// </summary>
	void CalculatePatternComplexity(ChunkSpawnPattern p)
	{
		float complexity = 0f;
		
		for (int i=0; i<p.spawnObjects.Count; ++i)
		{
			if (IsValidObjectDefIndex(p.spawnObjects[i].classIdx))
			{
				complexity += worldDef.ObjectDefinitions[p.spawnObjects[i].classIdx].complexity;
			}
		}
		
		currentPatternComplexity = complexity;
	}
			
	/// <summary>
	/// Works in two steps: it finds the grid slot holding obj, then the spawnObjects entry with
	/// that grid index. Returns -1 if either step fails.
	/// </summary>
	int FindObjectPatternIndex(GameObject obj)
	{
		for (int i=0; i<mSpawnedBuildingsByGridIdx.Length; ++i)
		{
			if (mSpawnedBuildingsByGridIdx[i] && mSpawnedBuildingsByGridIdx[i] == obj)
			{
				for (int j=0; j<currentPattern.spawnObjects.Count; ++j)
				{
					if (currentPattern.spawnObjects[j].gridIdx == i)
					{
						return j;
					}
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// On success, replaces the world and its pattern collection, resets the sun and the events,
	/// rebuilds every icon list, selects class 0, and rebuilds the index-to-id table. On failure it
	/// logs and leaves the current world in place.
	/// </summary>
	public bool LoadWorldDef(string fileName, string folder, GameEnvironmentOverride returningOverrideParms=null)
	{
		WorldSaveData loadData = WorldSaveLoad.LoadFromFile(fileName, true, folder);
		if (loadData != null && loadData.worldDef != null)
		{
			worldDef = loadData.worldDef;
			patternCollection = worldDef.patterns;
			currentWorldFilename = fileName;
			currentWorldFilepath = folder;
			
			GameState.Instance().sunPivot.ResetRound(worldDef);
			// Sends Update directly so the sun reflects the new world before the next frame.
			GameState.Instance().sunPivot.SendMessage("Update");
			
			SetupPickableLists();
			SetPlacementObject(0);
			UpdateSelectionObject();
			
			GameEventStateManager.Instance().Reset(worldDef, true);
			
			// enter whatever editor state we were in when we triggered the test...
			if (returningOverrideParms != null)
			{
				this.SetState(returningOverrideParms.returnToEditModeEditorState);
				// The state entered above already selects a pattern. The override is applied only
				// when it is 0 or more.
				if (returningOverrideParms.patternIndex >= 0)
				{
					SelectSpawnPattern(returningOverrideParms.patternIndex);
				}
			}

			mSpawnObjectIdReference.Clear();
			for (int i=0; i<worldDef.ObjectDefinitions.Count; ++i)
			{
				mSpawnObjectIdReference.Add(i, worldDef.ObjectDefinitions[i].id);
			}
			
			return true;
		}
		else
		{
			Debug.Log("Sorry, couldn't load that world file! Do you have the latest version of the game installed?");
			return false;
		}
	}

	/// <summary>
	/// Opens the picker by setting iconList_Current. The stored delegate replaces any earlier one,
	/// even with null.
	/// </summary>
	public void DoIconPick(List<PickableObject> list, bool showCancelButton, bool showAddButton, bool showCurrentSelection, int currentSelection = -1, IconPickedDelegate pickedDelegate = null)
	{
		iconList_Current = list;
		iconList_ShowCancel = showCancelButton;
		this.iconPickedDelegate = pickedDelegate;
	}
	
	/// <summary>
	/// Switching to Uninitialized first runs the active mode's cleanup. When saving on the way to
	/// the launch screen, pattern 0 is rebuilt and captured as a preview image, unless the world
	/// lives in the built-in directory.
	/// </summary>
	public void ExitEditor(bool save, bool gotoLaunchScreen = false)
	{
		SetState(WorldEditorState.Uninitialized);
		
		UnityEngine.Object.Destroy(selectionBox);
		
		RenderSettings.fog = true;
		
		if (save)
		{
			DoSave(currentWorldFilename, currentWorldFilepath);
			
			if (gotoLaunchScreen)
			{
				Debug.Log("Saving preview image: " + currentWorldFilename + ", " + currentWorldFilepath);
				// Needs the ground clone and buildings, so it runs before everything below
				// destroys them.
				this.GenerateFreshWorldDef();
				
				// don't save the preview images to the built in world directory
				if (currentWorldFilepath.Contains(GameState.BUILTIN_WORLD_DIR) == false)
				{
					SavePreviewImage(currentWorldFilename, currentWorldFilepath);
				}
			}
		}

		if (spawnableEditor)
		{
			spawnableEditor.Cleanup(false);
		}

		if (editorLight)
		{
			UnityEngine.Object.Destroy(editorLight.gameObject);
		}
		if (groundReference)
		{
			UnityEngine.Object.Destroy(groundReference);
		}
		// Destroys any buildings still in the grid array.
		if (mSpawnedBuildingsByGridIdx != null)
		{
			foreach (GameObject building in mSpawnedBuildingsByGridIdx)
			{
				UnityEngine.Object.Destroy(building);
			}
		}
		// worldDef.Cleanup runs before ClearPattern, which still zeroes the current pattern's
		// footprint.
		if (worldDef != null)
		{
			worldDef.Cleanup();
		}
		ClearPattern();

		CleanupPlayerPreview();
		// Handing control back to the game happens last, after every editor-owned object is gone.
		GameState.Instance().EndEditMode(gotoLaunchScreen);
	}
	
	public bool DrawingPicker()
	{
		return (iconList_Current != null);
	}
	
	/// <summary>
	/// Sets the author from the logged-in user when there is one. Saving into builtInWorldDir
	/// replaces the author with a fixed name. The whole world definition is then written.
	/// </summary>
	void DoSave(string fileName, string folder)
	{
		WorldSaveData saveData = new WorldSaveData();
		saveData.worldDef = worldDef;

		Debug.Log("Saving World:" + fileName + " (folder: " + folder + ")");

		if (FlippflyUser.parseUser != null)
		{
			worldDef.worldAuthor = FlippflyUser.parseUser.username;
		}
		
		if (folder == WorldEditor.builtInWorldDir)
		{
			worldDef.worldAuthor = "Example Studio";
		}

		WorldSaveLoad.SaveToFile(fileName, folder, saveData);
	}
		
	/// <summary>
	/// Runs inside OnGUI's scaled group. drawingOverlayWindowID is reset each pass and set again
	/// only when the picker or test dialog is drawn, and Update reads it the next frame.
	/// </summary>
	public void DrawEditorGui(float w, float h)
	{
		if (!theHud)
		{
			return;
		}
		if (NGUIManager.DrawingDialog())
		{
			return;
		}
		Rect safeRect = GetEditorWindowRect();
		float safeX = safeRect.x; 
		float safeY = safeRect.y; 
		
		// With w = 1280 and h = 720, the mode controls take (0, 320, 250, 400) and the content
		// takes (250, 0, 1030, 720).
		modeControlsRect = new Rect(0, buttonAreaRect.height, controlsWidth, h - buttonAreaRect.height);
		modeContentRect = new Rect(controlsWidth, 0, w-controlsWidth, h);
		modeContentRectWithBorders = new Rect(modeContentRect);
		modeContentRectWithBorders.x += safeX;
		modeContentRectWithBorders.y += safeY;
		
		drawingOverlayWindowID = -1;
		GUI.skin = theHud.mWorldEditorGuiSkin;

		DrawEditorGlobalControls(buttonAreaRect);

		DrawModeControlsRect(modeControlsRect);

		// disable the editor area content 
		GUI.enabled = !drawFileNameInput;
		GUI.enabled = true;
		
		GUILayout.BeginArea(modeContentRect);
		
		float pw = modeContentRect.width;
		float ph = modeContentRect.height;

		// Mode content is disabled while a colour overlay, the picker or the test dialog is up, so
		// clicks go to the overlay only.
		GUI.enabled = (!GameEventEditor.DrawingOverlay() && !DrawingPicker() && testOverrideParms == null);

		switch(editorState)
		{
			case WorldEditorState.WorldEdit:
				if (worldDef != null)
					DrawWorldParmsEditor(pw, ph);
				break;
			
			case WorldEditorState.SpawnObjectEdit:
				if (spawnableEditor)
				{
					// Drawing depth is raised only around the object editor's GUI and then
					// restored.
					GUI.depth += 1;
					spawnableEditor.DrawGUI(modeContentRectWithBorders);
					GUI.depth -= 1;
				}
				break;
			
			case WorldEditorState.PatternEditor:
				DrawPatternEditorContentStuff(modeContentRectWithBorders);
				break;
				
			case WorldEditorState.EventEditor:
				DrawEventEditor(pw, ph);
				break;
		}
		
		GUI.enabled = true;
		
		// if we're drawing the icon picker, draw it
		if (iconList_Current != null)
		{
			DrawIconPicker(modeContentRectWithBorders);
		}
		
		GameEventEditor.DoColorPicker(w, h);
		
		if (testOverrideParms != null)
		{
			GUI.BringWindowToFront( WINDOW_ID_TESTDIALOG );

			drawingOverlayWindowID = WINDOW_ID_TESTDIALOG;
			// Both dialogs are drawn as windows over the content area. The test dialog is brought
			// to front and recorded as the overlay.
			GUI.Window(WINDOW_ID_TESTDIALOG, modeContentRectWithBorders, DrawTestModeDialog, "");
		}
		
		if (drawingObjectNameInput)
		{
			GUI.Window(WINDOW_ID_NAMEINPUT, modeContentRectWithBorders, DrawNameInput, "");
		}
		
		GUILayout.EndArea();
		
		// Computed after drawing. It gates zoom and placement in the next Update.
		mouseInContentArea = modeContentRectWithBorders.Contains(mousePosGUI);
	}
	
	/// <summary>
	/// Disabled until a world is loaded, and for the mode already active. The caller's GUI.enabled
	/// is restored afterwards.
	/// </summary>
	void DrawModeButton(string desc, WorldEditorState state)
	{
		bool orgGUIState = GUI.enabled;
		GUI.enabled = (worldDef != null) && (editorState != state);
		if (GUILayout.Button(desc))
		{
			SetState(state);
		}
		GUI.enabled = orgGUIState;
	}
	
	string objectNameInput = "";
	
	/// <summary>
	/// Create closes the window and adds a definition with the typed name. Cancel closes it and
	/// reopens the spawnables picker.
	/// </summary>
	void DrawNameInput(int windowID)
	{
		GUI.Box(new Rect(0,0,modeContentRect.width, modeContentRect.height), "box");
		float faceWidth = 400f;
		float faceHeight = 200f;
		// Centres a 400x200 panel in the content area. With content 1030x720, it sits at (315,
		// 260).
		Rect faceRect = new Rect(modeContentRect.width/2f - faceWidth/2f, modeContentRect.height/2f - faceHeight/2f, faceWidth, faceHeight);
		GUI.Box(faceRect, "", "boxBG");
		
		GUILayout.BeginArea(faceRect);
		GameEventEditor.DrawHeaderTitle("Create Object:");

		GameEventEditor.DoGUIString("Name: ", ref objectNameInput, 150f);
		
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Create"))
		{
			drawingObjectNameInput = false;
			ObjectNameChosen(objectNameInput);
		}
		
		if (GUILayout.Button("Cancel"))
		{
			testOverrideParms = null;
			drawingObjectNameInput = false;
			DoIconPick(iconList_Spawnables, false, true, false, -1, null);
		}
		
		GUILayout.EndArea();
	}
	
	void DrawTestModeDialog(int windowID)
	{
		GUI.Box(new Rect(0, 0, modeContentRect.width, modeContentRect.height), "boxBG");
		float faceWidth = 400f;
		float faceHeight = 200f;
		Rect faceRect = new Rect(modeContentRect.width/2f - faceWidth/2f, modeContentRect.height/2f - faceHeight/2f, faceWidth, faceHeight);
		GUI.Box(faceRect, "");
		
		GUILayout.BeginArea(faceRect);
		GameEventEditor.DrawHeaderTitle("Test Parameters:");
		
		// These fields edit testOverrideParms in place until Go or Cancel.
		GameEventEditor.DoGUIInt("Begin Region: ", ref testOverrideParms.startStageIndex, testOverrideParms);
		GameEventEditor.DoGUIInt("Force Pattern Index (-1 for no override):", ref testOverrideParms.patternIndex, 
		                           testOverrideParms);
		
		GUILayout.FlexibleSpace();
		
		if (GUILayout.Button("Go!"))
		{
			// The entered pattern index is reduced by one before use, and the start region is kept
			// at 0 or more.
			DoTestPattern(testOverrideParms.patternIndex - 1, Mathf.Max(0, testOverrideParms.startStageIndex));
		}
		
		
		if (GUILayout.Button("Cancel"))
		{
			testOverrideParms = null;
		}
		
		
		GUILayout.EndArea();
	}

	/// <summary>
	/// Reads worldDef, so a world must be loaded. Valid indices run from 0 to Count - 1.
	/// </summary>
	bool IsValidObjectDefIndex(int idx)
	{
		return idx >= 0 && idx < worldDef.ObjectDefinitions.Count;
	}
	
	/// <summary>
	/// Shows a hover label next to the pointer in content-local coordinates, the hovered cell as
	/// (col,row) at the lower left, and a button that test-runs the current pattern.
	/// </summary>
	void DrawPatternEditorContentStuff(Rect contentAreaRect)
	{
		// draw info area about object under cursor and new location...
		if ((lastGridPoint.row != -1) || (objectUnderMouseSpawnInfoIdx != -1))
		{
			GUI.color = Color.black;
			float xPos = mousePosGUI.x - contentAreaRect.x;
			float yPos = mousePosGUI.y - contentAreaRect.y;
			
			SpawnObjectInfo obj = null; 
			// obj stays null when nothing is hovered or the hovered building's class index is
			// invalid. Remove mode then reports a broken object.
			if ((objectUnderMouseSpawnInfoIdx >= 0) && IsValidObjectDefIndex(currentPattern.spawnObjects[objectUnderMouseSpawnInfoIdx].classIdx))
			{
				obj = worldDef.ObjectDefinitions[currentPattern.spawnObjects[objectUnderMouseSpawnInfoIdx].classIdx];

			}
			
			switch(patternEditMode)
			{
				case PatternEditMode.AddBuilding:
					if (currentClassIdx == -1)
					{
						GUI.Label(new Rect(xPos, yPos + 20, 200, 50 ), "No Object Type Selected");
					}
					else
					{
						GUI.Label(new Rect(xPos, yPos + 20, 200, 50 ), "Add " + currentPlacementObjectName);
					}
					break;
				case PatternEditMode.RemoveBuilding:
					if (obj != null)
					{
						GUI.Label(new Rect(xPos, yPos + 20, 200, 50 ), "Remove " + obj.id);
					}
					else
					{
						GUI.Label(new Rect(xPos, yPos + 20, 200, 50 ), "Remove Broken Object");
					}
					break;
				case PatternEditMode.PickBuildingType:
					if (obj != null)
					{
						GUI.Label(new Rect(xPos, yPos + 20, 200, 50 ), "Select " + obj.id);
					}
					break;
			}
			
			GUI.Box(new Rect(xPos, yPos, 10, 10), ""); // pointer
			
			string posString = "(" + currentPoint.col + "," + currentPoint.row + ")";
			GUI.Label(new Rect(0, contentAreaRect.y + contentAreaRect.height - 50, 100, 50), posString);
			GUI.color = Color.white;
		}
		
		
		if (GUI.Button(new Rect(contentAreaRect.width - 150, 10, 120, 50), "Test Pattern"))
		{
			// The test run starts at the pattern's minimum region, raised to at least 0.
			int startingRegion = worldDef.patterns.mPatterns[currentPatternIndex].mMinStage;
			DoTestPattern(currentPatternIndex, Mathf.Max(0, startingRegion));
	
		}
	}
	
	/// <summary>
	/// Saves and exits the editor before entering game mode. PatternEditor is recorded as the state
	/// to return to, and LoadWorldDef uses that record on the way back.
	/// </summary>
	void DoTestPattern(int patternIndex, int startStageIndex)
	{
		GameEnvironmentOverride testModeParms = new GameEnvironmentOverride();
		testModeParms.patternIndex = patternIndex;
		testModeParms.startStageIndex = startStageIndex;
		testModeParms.fileName = currentWorldFilename;
		testModeParms.filePath = currentWorldFilepath;
		testModeParms.returnToEditModeEditorState = WorldEditor.WorldEditorState.PatternEditor;

		WorldInfo worldInfo = new WorldInfo();
		worldInfo.localFile = new LocalFile();
		worldInfo.localFile.folder = currentWorldFilepath;
		worldInfo.localFile.name = currentWorldFilename;
		
		ExitEditor(true, false);
		
		GameState.Instance().EnterGameMode(
								worldInfo, 
								testModeParms,
								() => {Debug.Log("Successfully loaded level in test mode. Exiting editor...");}, 
								() => {});
	}
	
	void DeactivatePattern()
	{
	}

	/// <summary>
	/// TEST only creates testOverrideParms. The dialog drawn from it is what starts the run. SAVE
	/// is enabled only when a world is loaded.
	/// </summary>
	public void DrawEditorGlobalControls(Rect buttonAreaRect)
	{
		GUI.Box(buttonAreaRect, "", "boxBG");
		GUILayout.BeginArea(buttonAreaRect);
		
		GUILayout.BeginVertical();
		GameEventEditor.DrawHeaderTitle("SIMPLEX EDITOR");
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("BACK"))
		{
			DoQuitSequence();
		}		
		bool orgState = GUI.enabled;
		GUI.enabled = (worldDef != null);
		if (GUILayout.Button("SAVE"))
		{
			DoSave(currentWorldFilename, currentWorldFilepath);
		}
		GUI.enabled = orgState;
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
	
		if (GUILayout.Button("TEST"))
		{
			testOverrideParms = new GameEnvironmentOverride();
			testOverrideParms.startStageIndex = 0;
			testOverrideParms.patternIndex = -1;
		}	
	
		GUILayout.Box("", "dividerwhite", GUILayout.Height(1), GUILayout.ExpandWidth(true));
		GameEventEditor.DrawHeaderTitle("EDITOR MODE");
		DrawModeButton("World Settings", WorldEditorState.WorldEdit);
		DrawModeButton("Objects", WorldEditorState.SpawnObjectEdit);
		DrawModeButton("Patterns", WorldEditorState.PatternEditor);
		DrawModeButton("Events", WorldEditorState.EventEditor);
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Of the three callbacks, one saves and exits, one does nothing and one exits without saving.
	/// Both exits go to the launch screen.
	/// </summary>
	void DoQuitSequence()
	{
		NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_SavePrompt", true),
								StringManager.GetString("promptMsg_SavePrompt", true),
								DialogType.YES_NO_CANCEL,
								() => {ExitEditor(true, true);},
								() => {},
								() => {ExitEditor(false, true);});
	}

	/// <summary>
	/// Only the pattern and event modes draw controls in this panel. Other modes leave it as an
	/// empty box.
	/// </summary>
	public void DrawModeControlsRect(Rect areaRect)
	{
		GUI.Box(areaRect, "", "boxBG");
		GUILayout.BeginArea(areaRect);
		switch(editorState)
		{
			case WorldEditorState.PatternEditor:
				DrawControls_PatternEditor();
				break;
			
			case WorldEditorState.EventEditor:
				if (eventEditor)
				{
					eventEditor.DrawControls();
				}
				break;
			
			default:
				break;
		}
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Returns false when the source cannot be loaded, and otherwise the result of the save.
	/// </summary>
	bool CopyWorldFile(string sourceFilename, string sourceDirectory, string targetFileName, string targetFileDirectory)
	{
		WorldSaveData loadData = WorldSaveLoad.LoadFromFile(sourceFilename, true, sourceDirectory);
		if (loadData != null)
		{
			return WorldSaveLoad.SaveToFile(targetFileName, targetFileDirectory, loadData);
		}
		return false;
	}
	
	/// <summary>
	/// Keeps only the text before the first dot, so "city.world" loads "city" and "my.city.world"
	/// loads "my". Success enters world settings.
	/// </summary>
	public bool LoadWorld(string fileName, string filePath)
	{
		// we are passed a full file name (with extension) so we need to strip it down..
		string[] splitString = fileName.Split(new char[]{'.'});
		string trimmedFilename = splitString[0];
		
		if (LoadWorldDef(trimmedFilename, filePath))
		{
			SetState(WorldEditorState.WorldEdit);
			return true;
		}
		else
		{
			Debug.LogError("Couldn't load world def: " + filePath + fileName);
			return false;
		}
	}
	
	void DrawEventEditor(float w, float h)
	{
		if (eventEditor)
		{
			eventEditor.DrawContent(w, h);
		}
	}
	
	/// <summary>
	/// Each field edits worldDef in place by ref, so changes take effect at once and are written on
	/// the next save.
	/// </summary>
	void DrawWorldParmsEditor(float w, float h)
	{
		GUI.Box(new Rect(0,0,w,h), "");
		worldParmsSliderPos = GUILayout.BeginScrollView(worldParmsSliderPos);
		
		GameEventEditor.DrawHeaderTitle("BASIC WORLD PARAMETERS");
		
		GameEventEditor.DoGUIString("World Name", ref worldDef.worldName, 150f);
		GameEventEditor.DoGUIString("World Description", ref worldDef.worldDescription, 150f);
		
		GameEventEditor.DoGUIColor("Ambient Light", ref worldDef.ambientLightColorDefault);
		GameEventEditor.DoGUIFloat("Fog Density (0-1)", ref worldDef.fogDensityPct, worldDef);
		GameEventEditor.DoGUIFloat("Default Sunlight Intensity:", ref worldDef.sunLightDefaultIntensity, worldDef);
		GameEventEditor.DoGUIFloat("Sun Begin Rotation:", ref worldDef.sunBeginRotation, worldDef);
		GameEventEditor.DoGUIFloat("Sun Rotation (around UP axis):", ref worldDef.sunRotationAroundUp, worldDef);
		GameEventEditor.DoGUIFloat("Sun Rotation Rate/Second (Degrees):", ref worldDef.sunRotationRate, worldDef);
		GameEventEditor.DoGUIInt("Region pattern length override (-1=infinite):", ref worldDef.stageLengthOverride, worldDef);
		GameEventEditor.DoGUIBool("Skip Intro Sequence:", ref worldDef.skipIntro);
		
		GameEventEditor.DrawHeaderTitle("SKY COLORS");
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();
		
		
		// Counts sky rows, and each row's colour fields are given this count.
		int moment = 0;
		foreach(SkyColorMoment sky in worldDef.skyColors)
		{
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Remove"))
			{
				worldDef.skyColors.Remove(sky);
				return; // we're messing with the collection, so bail out!
			}
			GameEventEditor.DoGUIFloat("Sun Angle:", ref sky.mTime, sky);
			GameEventEditor.DoGUIColor("Sky Color:", ref sky.mSkyColor, moment);
			GameEventEditor.DoGUIColor("Sunset Color:", ref sky.mSunsetColor, moment);
			GUILayout.EndHorizontal();
			moment++;
		}
		GUILayout.EndVertical();
		
		GUILayout.BeginVertical();
		GUILayout.Label("Test Sun Position:");
		// Vertical slider from 0 to 1, kept in the public sunSliderPct field.
		sunSliderPct = GUILayout.VerticalSlider(sunSliderPct, 0, 1.0f);
		GUILayout.EndVertical();
		
		GUILayout.EndHorizontal();
		if (GUILayout.Button("Add Sky Color", GUILayout.ExpandWidth(false)))
		{
			// Appends a default sky colour entry at the end of the list.
			worldDef.skyColors.Add(new SkyColorMoment());
		}
		
		GameEventEditor.DrawHeaderTitle("MATERIALS");
		GUILayout.BeginHorizontal();
		GameEventEditor.DoGUIMaterial("Sky Material: ", ref worldDef.skyMaterial);
		GameEventEditor.DoGUIMaterial("Ground Material: ", ref worldDef.groundMaterial);
		GUILayout.EndHorizontal();
		
		GameEventEditor.DrawHeaderTitle("PLAYER");
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();		
		
		GameEventEditor.DoGUIFloat("Max Speed", ref worldDef.playerDef.maxSpeed, worldDef.playerDef);
		GameEventEditor.DoGUIFloat("Forward Acceleration", ref worldDef.playerDef.acceleration, worldDef.playerDef);
		GameEventEditor.DoGUIFloat("Strafe Acceleration", ref worldDef.playerDef.strafeAccel, worldDef.playerDef);
		GameEventEditor.DoGUIFloat("Strafe Max Speed", ref worldDef.playerDef.maxStrafeSpeed, worldDef.playerDef);
		GameEventEditor.DoGUIFloat("Strafe Friction", ref worldDef.playerDef.strafeBrakeFriction, worldDef.playerDef);
		GameEventEditor.DoGUIFloat("Speed Increase Per Region", ref worldDef.playerDef.speedIncreasePerRegion, worldDef.playerDef);

		// Edited through a temporary copy so that a change also rescales the preview ship through
		// SetPlayerScale.
		float newScale = worldDef.playerDef.playerScale;
		GameEventEditor.DoGUIFloat("Player Scale", ref newScale, worldDef);
		if (newScale != worldDef.playerDef.playerScale)
		{
			SetPlayerScale(newScale);
		}
		
		GameEventEditor.DoGUIFloat("Hover Height:", ref worldDef.playerDef.floatHeight, worldDef);
		GameEventEditor.DoGUIVector("Camera Offset Position:", ref worldDef.playerDef.cameraOffset);
		GameEventEditor.DoGUIVector("Camera Offset Rotation:", ref worldDef.playerDef.cameraRotation);
		GUILayout.EndVertical();
		
		GUILayout.BeginVertical();
		// Reserves 512x320, the size of the preview render texture, so it is drawn unscaled.
		Rect playerRect = GUILayoutUtility.GetRect(512, 320);
		
		if (objPreviewTexture)
		{
			GUI.DrawTexture(playerRect, objPreviewTexture);
		}
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();

		GameEventEditor.DrawHeaderTitle("Misc. Parameters");
		
		GameEventEditor.DoGUIBool("Spawn Clouds (occasionally)", ref worldDef.spawnClouds);
		GameEventEditor.DoGUIBool("Always Spawn Clouds", ref worldDef.alwaysSpawnClouds);
		
		GameEventEditor.DoGUIFloat("Cloud Density (0-1)", ref worldDef.cloudDensity, worldDef);
		
		GameEventEditor.DoGUIBool("Show Horizon", ref worldDef.showHorizon);
		GameEventEditor.DoGUIBool("Show Ground", ref worldDef.showGround);
		GameEventEditor.DoGUIBool("Use Water as Ground", ref worldDef.groundIsWater);
		GameEventEditor.DoGUIBool("Sun Never Moves", ref worldDef.ignoreShadows);
		
		GameEventEditor.DoGUIBool("Override Music,", ref worldDef.overrideMusic);
		if (worldDef.overrideMusic)
		{
			GameEventEditor.DoGUIMusicReference("Music", ref worldDef.overrideMusicId);
		}
		
		GUILayout.EndScrollView();
	}
	
	/// <summary>
	/// Builds the world-settings preview. The rig's camera renders into a 512x320 texture, the ship
	/// chosen in the save game is cloned under the rig, and the camera is moved under the ship's
	/// camera root so the configured offset frames it.
	/// </summary>
	void SetupPlayerPreview()
	{
		objPreviewTexture = new RenderTexture(512, 320, 16, RenderTextureFormat.ARGB32);
		objPreviewTexture.Create();
		
		objPreviewRoot = (GameObject)GameObject.Instantiate(GameState.Instance().objectPreviewPrefab);
		
		GameObject camera = objPreviewRoot.transform.Find("CameraRoot/EditorPreviewCamera").gameObject;
		
		if (camera)
		{
			camera.GetComponent<Camera>().targetTexture = objPreviewTexture;
			
			// set input camera so that screenshots come out decently
			Camera inputCam = camera.GetComponentInChildren<Camera>();
			inputCam.fieldOfView = Camera.main.fieldOfView;
			inputCam.aspect = Camera.main.aspect;
		}
		
		int shipIndex = 0;
		// The ship index is read from the save game, replacing the initial 0.
		shipIndex = SaveGame.GetInt("ShipIndex");
		GameObject playerObject = GameState.Instance().mPlayerPrefab[shipIndex].gameObject;
		
		objPreviewObject = (GameObject)GameObject.Instantiate(playerObject, objPreviewRoot.transform.position, objPreviewRoot.transform.rotation * playerObject.transform.rotation);
		objPreviewObject.transform.parent = objPreviewRoot.transform;
		
		Transform playerCamRoot = objPreviewObject.GetComponent<Player>().InitializeCameraRoot(worldDef.playerDef.cameraOffset.ToVector(), Quaternion.Euler(worldDef.playerDef.cameraRotation.ToVector()));
		
		// Parented with zero local position and rotation, so the camera sits exactly at the ship's
		// camera root.
		camera.transform.parent = playerCamRoot;
		camera.transform.localPosition = Vector3.zero;
		camera.transform.localRotation = Quaternion.identity;
	}
	
	/// <summary>
	/// Clears the active render target before destroying the rig, then discards and releases the
	/// preview texture.
	/// </summary>
	void CleanupPlayerPreview()
	{
		if (objPreviewRoot)
		{
			RenderTexture.active = null;
			Destroy(objPreviewRoot);
		}
		
		if (objPreviewTexture)
		{
			objPreviewTexture.DiscardContents();
			objPreviewTexture.Release();
		}
	}
	
	/// <summary>
	/// Yaws the camera's parent around world up by delta.x and pitches it around its own x axis by
	/// delta.y.
	/// </summary>
	public void RotatePreviewCamera(Vector2 delta, GameObject cameraObj)
	{
		Transform camParent = cameraObj.transform.parent; 
		camParent.Rotate(new Vector3(0, delta.x, 0), Space.World);
		camParent.Rotate(new Vector3(delta.y, 0, 0), Space.Self);
	}
	
	/// <summary>
	/// Frames focusObject by moving the camera's parent to the centre of the combined renderer
	/// bounds and pulling the camera back along local z. With an extent magnitude of 5, a factor of
	/// 2 and a 60 degree field of view, it backs off 10 / 0.866, about 11.5 units.
	/// </summary>
	public void AutoAdjustPreviewCamera(GameObject focusObject, Camera cam, float radiusBoundsFactor = 4f)
	{
		// Starts as a zero-size box at the object's position, so the pivot always falls inside the
		// bounds.
		Bounds totalBounds = new Bounds(focusObject.transform.position, Vector3.zero);
		Renderer[] renderers = focusObject.GetComponentsInChildren<Renderer>();
		
		for (int i=0; i<renderers.Length; ++i)
		{
			// skip renderers that are so thin that they do not have full xyz bond volumes.
			if (renderers[i] is TrailRenderer || renderers[i] is ParticleSystemRenderer || renderers[i].enabled == false)
			{
				continue;
			}
			
			totalBounds.Encapsulate(renderers[i].bounds);
		}
		
		Vector3 center = totalBounds.center;
		
		float maxDepthDistance = totalBounds.extents.magnitude * radiusBoundsFactor;
		Vector3 camOffsetPos = new Vector3(0, 0, -maxDepthDistance / Mathf.Sin(cam.fieldOfView * Mathf.Deg2Rad));

		// center the camera's parent on the focus object and set the camera back from it
		cam.transform.parent.position = center;
		cam.transform.localPosition = new Vector3(0, 0, camOffsetPos.z);
	}
	
	/// <summary>
	/// Rescales the preview ship and stores the value in the player definition. Needs the preview
	/// from SetupPlayerPreview.
	/// </summary>
	void SetPlayerScale(float scale)
	{
		Player ply = objPreviewObject.GetComponent<Player>();
		if (ply)
		{
			ply.SetupPlayerScale(scale);
		}
		
		worldDef.playerDef.playerScale = scale;
	}
	
	/// <summary>
	/// Adds a SpawnableEditor component to this object and starts it on the chosen definition.
	/// Indices at or past the end are logged and ignored.
	/// </summary>
	void SetupSpawnObjectPreview(int objectDefIndex)
	{
		if (objectDefIndex >= worldDef.ObjectDefinitions.Count)
		{
			Debug.LogError("Erorr: SetupSpawnObjectPreview called with out-of-range index!");
			return;
		}
		
		spawnableEditor = this.gameObject.AddComponent<SpawnableEditor>();
		// Checked after the range test above, which already returns for any index from 0 up when
		// the list is empty, so this adds an entry only for a negative index.
		if(worldDef.ObjectDefinitions.Count == 0)
		{
			worldDef.ObjectDefinitions.Add(new SpawnObjectInfo());
		}
		SpawnObjectInfo spawnObjectInfo = worldDef.ObjectDefinitions[objectDefIndex];
		spawnableEditor.Init(spawnObjectInfo, objectDefIndex, this);
	}
	
	/// <summary>
	/// Rebuilds the icons, so edits made in the closed editor appear, and reopens the spawnables
	/// picker.
	/// </summary>
	public void NotifySpawnableEditorClosed()
	{
		SetupSpawnableIcons();
		this.DoIconPick(iconList_Spawnables, false, true, false, -1, null);
	}
	
	/// <summary>
	/// Opens the primitives list with a back button.
	/// </summary>
	public void DoPrimitivePick(int currentSelection)
	{
		DoIconPick(iconList_Primitives, true, false, true, currentSelection, null);
	}
	
	/// <summary>
	/// Instantiates the preview rig at pos with the prefab's rotation. spawnedCamera comes back
	/// null, with a log, when the rig lacks the CameraRoot/EditorPreviewCamera child.
	/// </summary>
	void SpawnPreviewObjectRig(out GameObject previewRootObj, out Camera spawnedCamera, Vector3 pos)
	{
		previewRootObj = (GameObject)GameObject.Instantiate(GameState.Instance().objectPreviewPrefab, 
			pos,
			GameState.Instance().objectPreviewPrefab.transform.rotation);
		
		spawnedCamera = null;
		
		Transform t;
		t = previewRootObj.transform.Find("CameraRoot/EditorPreviewCamera");
		if (t)
		{
			spawnedCamera = t.gameObject.GetComponent<Camera>();
		}
		else
		{
			Debug.Log("Couldn't find EditorPreviewCamera when rendering icon");
		}
	}
	
	/// <summary>
	/// Destroys the preview rig and object, then releases the preview texture and clears the active
	/// render target.
	/// </summary>
	void CleanupSpawnObjectPreview()
	{
		// clean up textures
		GameObject.Destroy(objPreviewRoot);
		GameObject.Destroy(objPreviewObject);
		
		if (objPreviewTexture)
		{
			objPreviewTexture.DiscardContents();
			objPreviewTexture.Release();
			objPreviewTexture = null;
			RenderTexture.active = null;
		}
	}
	
	/// <summary>
	/// Also makes the new texture the active render target, which is the source ReadPixels copies
	/// from in RenderPrefabIcon.
	/// </summary>
	bool CreateIconRenderTexture()
	{
		iconRenderTexture = new RenderTexture(ICON_TEXTURE_SIZE, ICON_TEXTURE_SIZE, 16, RenderTextureFormat.ARGB32);
		iconRenderTexture.Create();
		RenderTexture.active = iconRenderTexture;
		
		return true;
	}
	/// <summary>
	/// Clears the active target before releasing, and nulls the field so a second call does
	/// nothing.
	/// </summary>
	void DestroyIconRenderTexture()
	{
		if (iconRenderTexture)
		{
			RenderTexture.active = null;
			iconRenderTexture.DiscardContents();
			iconRenderTexture.Release();
			iconRenderTexture = null;
		}
	}
	
	/// <summary>
	/// Turns the object and every renderer and collider under it on. The colliders matter for the
	/// building raycast in Update.
	/// </summary>
	void MakeVisible(GameObject obj)
	{
		obj.SetActive(true);
		
		Renderer[] materials = obj.GetComponentsInChildren<Renderer>();
		foreach(var material in materials)
		{
			material.enabled = true;
		}

		Collider[] colliders = obj.GetComponentsInChildren<Collider>();
		foreach(var collider in colliders)
		{
			collider.enabled = true;
		}
	}
	
	/// <summary>
	/// Takes one offscreen snapshot: a rig at (-20000, -40000, 0) with the prefab at the given
	/// offset, the camera fitted with a factor of 2, and the pixels copied into a new 128x128
	/// texture. The rig and render texture are destroyed before returning.
	/// </summary>
	Texture2D RenderPrefabIcon(GameObject prefab, Vector3 offset)
	{
		CreateIconRenderTexture();
		
		Texture2D iconTexture = new Texture2D(ICON_TEXTURE_SIZE, ICON_TEXTURE_SIZE);
		
		GameObject previewRootObj;
		Camera spawnedCamera;
		SpawnPreviewObjectRig(out previewRootObj, out spawnedCamera, new Vector3(-20000f, -40000f, 0f));
		
		GameObject objectAtIcon = (GameObject)GameObject.Instantiate(prefab, previewRootObj.transform.position, previewRootObj.transform.rotation * prefab.transform.rotation);
		objectAtIcon.transform.parent = previewRootObj.transform;
		objectAtIcon.transform.localPosition = offset;
		
		MakeVisible(objectAtIcon);
		
		spawnedCamera.targetTexture = iconRenderTexture;
		spawnedCamera.aspect = (float)iconRenderTexture.width / (float)iconRenderTexture.height;
		
		AutoAdjustPreviewCamera(objectAtIcon, spawnedCamera, 2f);
		spawnedCamera.Render();
		
		iconTexture.ReadPixels(new Rect(0, 0, iconRenderTexture.width, iconRenderTexture.height), 0, 0);
		iconTexture.Apply();
		
		spawnedCamera.targetTexture = null;
		
		// kill off the spawned object
		previewRootObj.SetActive(false);
		// Destroyed immediately because several icons are rendered in one frame, and each new rig
		// would otherwise share space with the previous ones.
		DestroyImmediate(previewRootObj);
		DestroyIconRenderTexture();
		
		return iconTexture;
	}
	
	/// <summary>
	/// Replaces one icon entry after its definition changes. A definition without a prefab keeps
	/// its previous icon.
	/// </summary>
	public void UpdateSpawnableIcon(int index)
	{
		SpawnObjectInfo objInfo = worldDef.ObjectDefinitions[index];
		if (objInfo.prefab)
		{
			Texture2D iconTexture = RenderPrefabIcon(objInfo.prefab, objInfo.offset.ToVector());
			iconList_Spawnables[index] = new PickableObject(objInfo.id, iconTexture);
		}
	}
	
	/// <summary>
	/// Rebuilds every definition's prefab before rendering its icon, and appends ADD last. The last
	/// index therefore always means "create new".
	/// </summary>
	void SetupSpawnableIcons()
	{
		iconList_Spawnables.Clear();

		foreach(SpawnObjectInfo objDef in worldDef.ObjectDefinitions)
		{
			Texture2D iconTexture = null;

			worldDef.ConstructSpawnObjectPrefab(objDef, -1, true, null, true);
			
			if (objDef.prefab)
			{
				iconTexture = RenderPrefabIcon(objDef.prefab, objDef.offset.ToVector());
			}
			iconList_Spawnables.Add(new PickableObject(objDef.id, iconTexture));
		}
		
		iconList_Spawnables.Add(new PickableObject("ADD", null));
	}
	
	/// <summary>
	/// Fills the material list from the asset library. Primitive icons are rendered only while that
	/// list is empty. The spawnable icons are then rebuilt.
	/// </summary>
	void SetupPickableLists()
	{
		GameEventAssetLibrary lib = GameState.Instance().mAssetLibrary;
		foreach (MaterialRefSerialized matRef in lib.mMaterials)
		{
			Texture matTex = null;
			// A library entry needs a material and a texture property name. The entry with id
			// "default" may have neither and is added without a texture. Any other incomplete
			// entry is logged and skipped.
			if ((matRef.material != null) && (matRef.mainTextureID != ""))
			{
				matTex = matRef.material.GetTexture(matRef.mainTextureID);
			}
			else if (matRef.id != "default")
			{
				Debug.LogError("Error: Material in primitive library has no material, or no primary texture specified: " + matRef.id);
				continue;
			}
			
			iconList_Materials.Add(new PickableObject(matRef.id, matTex));
		}
		
		if (iconList_Primitives.Count == 0)
		{
			foreach(var spawnableRef in lib.mSpawnables)
			{
				Texture2D spawnableImage = null;
				
				if (spawnableRef.prefab)
				{
					spawnableImage = RenderPrefabIcon(spawnableRef.prefab, Vector3.zero);
				}
				
				iconList_Primitives.Add(new PickableObject(spawnableRef.id, spawnableImage));
			}
		}
		
		SetupSpawnableIcons();
	}
	
	/// <summary>
	/// An index outside the list draws an empty button with no texture and an empty id.
	/// </summary>
	public bool DrawPickerIcon(List<PickableObject> iconList, int index, string title, bool sizeToTexture = false)
	{
		Texture tex = (index >= 0 && index < iconList.Count) ? iconList[index].tex : null;
		string id = (index >= 0 && index < iconList.Count) ? iconList[index].id : "";
		return DrawPickerIcon(tex, id, title, sizeToTexture);
	}
	
	/// <summary>
	/// The button box is 28 wider and 50 taller than the image. At the default 100x100, the box is
	/// 128x150 and the image sits 14 in from the left and top. Returns true when the button is
	/// clicked.
	/// </summary>
	public bool DrawPickerIcon(Texture tex, string itemID, string title, bool sizeToTexture = false)
	{
		float w = 100;
		float h = 100;
		
		if (tex && sizeToTexture)
		{
			w = tex.width;
			h = tex.height;
		}
		float elementWidth = w + 28;
		float elementHeight = h + 50;
		
		// center icon inside button box
		float texOffset = (elementWidth - w) /2f;
		
		GUILayout.BeginVertical();

		if (title != "")
		{
			GUILayout.Label(title);
		}
		
		Rect buttonFaceRect = GUILayoutUtility.GetRect(elementWidth, elementHeight, 
	                                           GUILayout.ExpandWidth(false), GUILayout.ExpandHeight(false));
		
		bool buttonReturn = GUI.Button(buttonFaceRect, itemID, "pickericon");
		if (tex != null)
		{
			Rect drawRect = new Rect(buttonFaceRect.x + texOffset, buttonFaceRect.y + texOffset, w, h);
			GUI.DrawTexture(drawRect, tex, ScaleMode.StretchToFill);
			
			// Hovering over the drawn texture records this item as selectedIconID.
			if (drawRect.Contains(Event.current.mousePosition))
			{
				SelectHoverIcon(itemID);
			}
		}
		
		GUILayout.EndVertical();

		return buttonReturn;
	}
	
	void SelectHoverIcon(string itemID)
	{
		if (itemID != selectedIconID)
		{
			selectedIconID = itemID;
		}
	}
	
	/// <summary>
	/// Raised and focused every pass, and recorded as the overlay so Update ignores pattern input
	/// underneath it.
	/// </summary>
	void DrawIconPicker(Rect areaRect)
	{
		// raise ourselves above the other windows
		GUI.BringWindowToFront(WINDOW_ID_ICONPICKER);
		GUI.FocusWindow(WINDOW_ID_ICONPICKER);

		drawingOverlayWindowID = WINDOW_ID_ICONPICKER;
		GUI.Window(WINDOW_ID_ICONPICKER, areaRect, DrawIconPickerWindow, "");
	}
	
	void DrawIconPickerWindow(int windowID)
	{				
		float renderWidth = modeContentRect.width;
		float renderHeight = modeContentRect.height;
		
		GUI.Box(new Rect(0, 0, renderWidth, renderHeight), "");
		
		float ICON_WIDTH = ICON_WIDTH_WITH_BORDER;
		int elementCount = iconList_Current.Count;

		float ICON_PADDING = 30;
		// With a content width of 700, (700 - 60) / 128 truncates to 5 icons per row, and the
		// scroll view is 5 * 128 + 20 = 660 wide.
		int maxPerLine = (int)((renderWidth - ICON_PADDING*2)/ICON_WIDTH);
		
		float lineWidth = maxPerLine * ICON_WIDTH;
		
		if (iconList_ShowCancel)
		{
			if (GUILayout.Button("<-- BACK", GUILayout.MaxWidth(100f)))
			{
				CancelIconPick();
				return;
			}
		}

		iconPickerScrollPos = GUILayout.BeginScrollView(iconPickerScrollPos, GUILayout.Width(lineWidth+20));
		int curIdx = 0;
		while(curIdx < elementCount)
		{
			bool pickedIcon = false;
			
			GUILayout.BeginHorizontal();
			for (int i=0; i<maxPerLine && curIdx < elementCount; ++i, ++curIdx)
			{
				string itemName = iconList_Current[curIdx].id;
				Texture tex = iconList_Current[curIdx].tex;
				
				if (DrawPickerIcon(tex, itemName, "", false))
				{
					// iconList_Current is cleared after the handler runs, so the handler can still
					// tell which list was picked from. The break skips the remaining icons.
					IconPickerPicked(curIdx);
					iconList_Current = null;
					pickedIcon = true;
					break;
				}
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			
			if (pickedIcon)
			{
				break;
			}
		}
		GUILayout.EndScrollView();
	}
	
	/// <summary>
	/// Appends a definition with the given id, records it in the index-to-id table, and opens the
	/// object editor on it.
	/// </summary>
	void ObjectNameChosen(string name)
	{
		SpawnObjectInfo newObjInfo = new SpawnObjectInfo();
		newObjInfo.id = name;
		
		worldDef.ObjectDefinitions.Add(newObjInfo);
		int newIndex = worldDef.ObjectDefinitions.Count-1;
		if (spawnableEditor)
		{
			spawnableEditor.NotifySelectedSpawnable(newIndex);
		}
		mSpawnObjectIdReference.Add(newIndex, name);
		SetupSpawnObjectPreview(newIndex);
	}
	
	/// <summary>
	/// Dispatches by which list object is showing, compared by reference. The pattern editor
	/// changes the placement class, the object editor opens a definition, and the material and
	/// primitive lists update the object editor. The delegate then fires for any list.
	/// </summary>
	void IconPickerPicked(int index)
	{
		
		if (iconList_Current == iconList_Spawnables)
		{
			if (editorState == WorldEditorState.PatternEditor)
			{
				SetPlacementObject(index);
			}
			else if (editorState == WorldEditorState.SpawnObjectEdit)
			{
				// The last entry is ADD, so it opens the naming dialog instead of an editor.
				if (index == iconList_Spawnables.Count - 1)
				{
					drawingObjectNameInput = true;
					objectNameInput = ""; // clear it for next time.
				}
				else
				{
					if (spawnableEditor != null)
					{
						spawnableEditor.NotifySelectedSpawnable(index);
					}
					else
					{
						SetupSpawnObjectPreview(index);
					}
				}
			}
		}
		else if (iconList_Current == iconList_Materials)
		{
			if (mSelectingMaterial != null)
			{
				// The chosen id is written into the MaterialRef given to DoMaterialPick, together
				// with the library's material for that id.
				mSelectingMaterial.id = iconList_Materials[index].id;
				mSelectingMaterial.material = GameState.Instance().mAssetLibrary.FindMaterial(iconList_Materials[index].id);
				
				if (spawnableEditor)
				{
					spawnableEditor.NotifySelectedMaterial(index);
				}
			}
		}
		else if (iconList_Current == iconList_Primitives)
		{
			if (spawnableEditor)
			{
				spawnableEditor.NotifySelectedPrimitive(index);
			}
			else
			{
				Debug.LogError("Selected primitve from outside of spawnable editor. Don't know what I think about that...");
			}
		}
		
		if (iconPickedDelegate != null)
		{
			iconPickedDelegate(index);
		}
	}
	
	/// <summary>
	/// Opens the primitives list directly, leaving the cancel flag and delegate as they were.
	/// </summary>
	public void StartPrimitivePick()
	{
		iconList_Current = iconList_Primitives;
	}
	
	/// <summary>
	/// Returns the index of the first definition with that id, or -1.
	/// </summary>
	public int FindSpawnableIndex(string id)
	{
		for (int i=0; i<worldDef.ObjectDefinitions.Count; ++i)
		{
			if (worldDef.ObjectDefinitions[i].id == id)
			{
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Relies on mSpawnObjectIdReference still holding the mapping from before the removal. With
	/// ids A, B, C, removing B makes a reference to 2 look up C, which is now at 1, while a
	/// reference to 1 finds no B and becomes -1. The table is rebuilt afterwards.
	/// </summary>
	void RemoveObjectClass(int index)
	{
		worldDef.ObjectDefinitions.RemoveAt(index);
		iconList_Spawnables.RemoveAt(index);
		
		// fix up references to other objects, to remove the reference to deleted index
		foreach(ChunkSpawnPattern pattern in worldDef.patterns.mPatterns)
		{
			for (int i=0; i<pattern.spawnObjects.Count; ++i)
			{
				// step 1, figure out what the object id it's referred to was that we deleted
				string storedId;
				// A class index missing from the table leaves storedId null.
				mSpawnObjectIdReference.TryGetValue(pattern.spawnObjects[i].classIdx, out storedId);
				
				// step 2, figure out what the new index is for that item id
				int newIndex = FindSpawnableIndex(storedId);
				
				// step 3; update the reference with the new index
				pattern.spawnObjects[i].classIdx = newIndex;
				
				// A reference to the deleted class, or one already at -1, finds no id match and is left
				// at -1, which later drawing code treats as no valid object definition.
				if (newIndex < 0)
				{
					Debug.Log("Error when trying to fixup class indices: object in spawn pattern has invalid class index!");
				}
			}
		}		

		mSpawnObjectIdReference.Clear();
		for (int i=0; i<worldDef.ObjectDefinitions.Count; ++i)
		{
			mSpawnObjectIdReference.Add(i, worldDef.ObjectDefinitions[i].id);
		}
	}
	
	/// <summary>
	/// Matches by reference and removes only the first identical entry.
	/// </summary>
	public void RemoveObjectClass(SpawnObjectInfo spawnInfo)
	{
		for (int i=0; i<worldDef.ObjectDefinitions.Count; ++i)
		{
			if (spawnInfo == worldDef.ObjectDefinitions[i])
			{
				RemoveObjectClass(i);
				return;
			}
		}
	}
	
	/// <summary>
	/// Draws the pattern controls: navigation, edit mode, new and delete, complexity, region
	/// limits, sequence, and the current-class icon.
	/// </summary>
	void DrawControls_PatternEditor()
	{
		GUILayout.Box("", "dividerwhite", GUILayout.Height(1), GUILayout.ExpandWidth(true));
		// Shown as a 1-based number, so currentPatternIndex 0 of 12 reads "1 / 12".
		GameEventEditor.DrawHeaderTitle("PATTERN: " + (currentPatternIndex + 1) + " / " + (patternCollection.mPatterns.Count));
		
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Prev", GUILayout.ExpandWidth(true)))
		{
			SelectSpawnPattern(currentPatternIndex - 1);
		}
		int newIndex = currentPatternIndex + 1;
		// The field shows the 1-based number. Any edit selects that pattern, and
		// SelectSpawnPattern keeps it in range.
		GameEventEditor.DoGUIInt(":", ref newIndex, worldDef);
		if (newIndex-1 != currentPatternIndex)
		{
			SelectSpawnPattern(newIndex - 1);
		}
		
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Next", GUILayout.ExpandWidth(true)))
		{
			SelectSpawnPattern(currentPatternIndex + 1);
		}
		GUILayout.EndHorizontal();
		
		if (currentPatternIndex >= 0)
		{
			// Read from the list by index for the frequency field only.
			ChunkSpawnPattern currentPattern = worldDef.patterns.mPatterns[currentPatternIndex];
			GameEventEditor.DoGUIFloat("pattern frequency:", ref currentPattern.mStageFrequency, currentPattern);
		}
		
		PushGUIEnabledState();
		GUILayout.Label("Object Placement Mode:");
		GUILayout.BeginHorizontal();

		// Each mode button is disabled while its mode is active. Push and Pop restore the enabled
		// state afterwards.
		GUI.enabled = (patternEditMode != PatternEditMode.AddBuilding);
		if (GUILayout.Button ("Add"))
		{
			patternEditMode = PatternEditMode.AddBuilding;
		}
		GUI.enabled = !(patternEditMode == PatternEditMode.RemoveBuilding);
		if (GUILayout.Button ("Remove"))
		{
			patternEditMode = PatternEditMode.RemoveBuilding;
		}
		GUI.enabled = !(patternEditMode == PatternEditMode.PickBuildingType);
		if (GUILayout.Button ("Select Type"))
		{
			patternEditMode = PatternEditMode.PickBuildingType;
		}
		
		GUILayout.EndHorizontal();
		PopGUIEnabledState();
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("New", GUILayout.ExpandWidth(true)))
		{
			InsertSpawnPattern(currentPatternIndex+1);
		}
		
		if(GUILayout.Button("Delete", GUILayout.ExpandWidth(true)))
		{
			// Deletion waits for the confirmation dialog and uses the selected index at the moment
			// of confirming.
			NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_DeletePattern", true),
									StringManager.GetString("promptMsg_DeletePattern", true),
									DialogType.OK_CANCEL,
									() => {DeleteSpawnPattern(currentPatternIndex);},
									null,
									null);			
		}
		GUILayout.EndHorizontal();
		
		// Turns red once the pattern is at or over budget, which is the point where
		// AddBuildingAtSpace stops placing.
		if (currentPatternComplexity >= SpawnPatternUtils.maxComplexity)
			GUI.color = Color.red;
		GUILayout.Label("Pattern Complexity: " + currentPatternComplexity + "/" + SpawnPatternUtils.maxComplexity);
		GUI.color = Color.white;
		
		GameEventEditor.DoGUIInt("Min Region:", ref currentPattern.mMinStage, currentPattern);
		GameEventEditor.DoGUIInt("Max Region: (-1 infinite)", ref currentPattern.mMaxStage, currentPattern);
		GameEventEditor.DoGUIInt("Pattern Sequence Next:", ref currentPattern.mNextPatternUserInput, currentPattern);
		
		GUI.color = Color.white;

		// display the last item, which is the current item being placed...
		// if we don't have any spawnable prefabs, don't overflow array!
		if (worldDef.ObjectDefinitions.Count > 0)
		{
			// An out-of-range class index is reset to 0 before the icon lookup.
			if ((currentClassIdx < 0) || (currentClassIdx > worldDef.ObjectDefinitions.Count))
			{
				currentClassIdx = 0;
			}
			
			PickableObject obj = iconList_Spawnables[currentClassIdx];
			if (obj != null)
			{
				bool clickedImage = DrawPickerIcon(obj.tex, obj.id, "", false);
				if (clickedImage)
				{
					// Clicking the current-class icon opens the picker with a back button.
					// Returning here skips the rest of this pass's layout.
					DoIconPick(iconList_Spawnables, true, false, true, currentClassIdx, null);
					return;
				}
			}
		}
		else
		{
			GUILayout.Label("No Object definitions found!");
	
			currentClassIdx = -1;
		}
	}
	
	/// <summary>
	/// Inserts an empty pattern at insertIndex and selects it. For each pattern whose next index is
	/// at or after insertIndex, mNextPatternUserInput is raised by one to follow the shift.
	/// </summary>
	void InsertSpawnPattern(int insertIndex)
	{
		foreach (ChunkSpawnPattern pattern in worldDef.patterns.mPatterns)
		{
			if (pattern.nextPatternIdx >= insertIndex)
			{
				pattern.mNextPatternUserInput ++;
			}
		}
		worldDef.patterns.mPatterns.Insert(insertIndex, SpawnPatternUtils.GetNewSpawnPattern());
		SelectSpawnPattern(insertIndex);
	}
	
	/// <summary>
	/// Sequence links to the deleted pattern become -1, and links past it are lowered by one. With
	/// 4 patterns, deleting index 3 leaves 3 and selects index 2. If none remain, a fresh empty
	/// pattern is added so one always exists.
	/// </summary>
	void DeleteSpawnPattern(int deleteIndex)
	{
		foreach (ChunkSpawnPattern pattern in worldDef.patterns.mPatterns)
		{
			if (pattern.nextPatternIdx == deleteIndex)
			{
				Debug.Log("Note: Removed pattern that was referenced by another one as a sequence...");
				pattern.mNextPatternUserInput = -1;
			}
			
			// if the pattern we're deleting is before the sequence, adjust the sequence to point
			// to the correct place
			if (pattern.nextPatternIdx > deleteIndex)
			{
				pattern.mNextPatternUserInput --;
			}
		}
		worldDef.patterns.mPatterns.RemoveAt(deleteIndex);
		
		int maxIdx = worldDef.patterns.mPatterns.Count;
		if (maxIdx > 0)
		{
			int newSelection = Mathf.Min(deleteIndex, maxIdx - 1);
			SelectSpawnPattern(newSelection);
		}
		else
		{
			worldDef.patterns.mPatterns.Add(SpawnPatternUtils.GetNewSpawnPattern());
			SelectSpawnPattern(0);
		}
	}
	
	/// <summary>
	/// Equal when both row and column match.
	/// </summary>
	bool GridPointsAreEqual(GridPoint a, GridPoint b)
	{
		return (a.col == b.col && a.row == b.row);
	}
	
	/// <summary>
	/// Copies row and column into dest instead of replacing the object dest refers to.
	/// </summary>
	void CopyGridPoint(GridPoint source, GridPoint dest)
	{
		dest.col = source.col;
		dest.row = source.row;
	}
	
	/// <summary>
	/// Clamps into range before selecting. With 5 patterns, -1 becomes 0 and 7 becomes 4. The scene
	/// is then rebuilt from the chosen pattern.
	/// </summary>
	void SelectSpawnPattern(int index)
	{
		index = Mathf.Clamp(index, 0, patternCollection.mPatterns.Count-1);
		currentPatternIndex = index;
		currentPattern = patternCollection.mPatterns[currentPatternIndex];
		UpdatePatternSpawn(currentPattern);
	}
	
	/// <summary>
	/// Returns the main texture of the definition's material from the asset library, or null when
	/// the material, its texture property name or the library entry is missing.
	/// </summary>
	static Texture GetObjectDefIcon(SpawnObjectInfo info)
	{
		MaterialRefSerialized matRef = GameState.Instance().mAssetLibrary.FindMaterialRef(info.material.id);
		if ((matRef!=null) && matRef.material && matRef.mainTextureID != "")
		{
			return matRef.material.GetTexture( matRef.mainTextureID );
		}
		return null;
	}

	/// <summary>
	/// Opens the materials picker and yields every frame until the picker closes, whether by a pick
	/// or a cancel. It then sends finishedMessage with materiarPicker_resultID to the given
	/// component and clears mSelectingMaterial.
	/// </summary>
	public IEnumerator DoMaterialPick_Coroutine(Component finishedMessageObj = null, string finishedMessage = "", MaterialRef forMaterial = null)
	{
		iconList_Current = iconList_Materials;
		mSelectingMaterial = forMaterial;
		
		// wait for picker to finish...
		while (iconList_Current != null)
		{
			yield return null;
		}
		if (finishedMessageObj)
		{
			finishedMessageObj.SendMessage(finishedMessage, materiarPicker_resultID);
		}
		
		mSelectingMaterial = null;
	}
	
	/// <summary>
	/// Runs the material pick as a coroutine on this component.
	/// </summary>
	public void DoMaterialPick(Component finishedMessageObj = null, string finishedMessage = "", MaterialRef forMaterial = null)
	{
		StartCoroutine( DoMaterialPick_Coroutine(finishedMessageObj, finishedMessage, forMaterial) );
	}
	
	/// <summary>
	/// Puts pattern 0's buildings on screen for the preview screenshot. It enters the pattern
	/// editor, discards the buildings SetState spawned, and spawns pattern 0 in their place.
	/// </summary>
	void GenerateFreshWorldDef()
	{
		ClearPattern();
		
		// Captured before SetState, which changes the current pattern.
		ChunkSpawnPattern pattern = worldDef.patterns.mPatterns[0];
		
		// enter pattern edit mode (creates stable existing structure for us to work with..
		SetState(WorldEditorState.PatternEditor);
		// the current pattern that SetState spawned gives way to pattern 0
		DeleteBuildings();
		
		for(int i=0; i<pattern.spawnObjects.Count; i++)
		{
			int objectClassIdx = pattern.spawnObjects[i].classIdx;
			
			GameObject building = this.GetNewBuilding(objectClassIdx);
			
			if(building)
			{
				Vector3 offset = IsValidObjectDefIndex(objectClassIdx) ? worldDef.ObjectDefinitions[objectClassIdx].offset.ToVector() : Vector3.zero;
				building.transform.position = GetWorldPosition(pattern.spawnObjects[i].gridIdx, groundReference.transform.position) + offset;
				mSpawnedBuildingsByGridIdx[pattern.spawnObjects[i].gridIdx] = building;
			}
		}
		
		// update complexity meter display...
		CalculatePatternComplexity(pattern);
	}
	
	/// <summary>
	/// Renders an 800x600 view from a rig at (-9200, 150, 40), near the ground clone at x -10000,
	/// pitched 30 degrees and turned 320 degrees. It removes every rig child except CameraRoot and
	/// writes the result as a PNG beside the world file.
	/// </summary>
	void SavePreviewImage(string filename, string fileFolder)
	{
		int w = 800;
		int h = 600;
		
		RenderTexture spawnTexture = new RenderTexture(w, h, 16, RenderTextureFormat.ARGB32);
		spawnTexture.Create();
		RenderTexture.active = spawnTexture;
		
		GameObject previewRootObj;
		Camera spawnedCamera;
		SpawnPreviewObjectRig(out previewRootObj, out spawnedCamera, 
			new Vector3(-9200, 150, 40)
		     );
		
		previewRootObj.transform.rotation = Quaternion.Euler(30, 320, 0);
		
		spawnedCamera.name = "SCREENSHOT_CAM";

		spawnedCamera.transform.localRotation = Quaternion.identity;
		
		spawnedCamera.transform.parent.localRotation = Quaternion.identity;
		
		List<Transform> destroyObjects = new List<Transform>();
		// Children are gathered first and destroyed in a second loop, so the transform hierarchy
		// is not changed while it is being enumerated.
		foreach(Transform t in previewRootObj.transform)
		{
			// skip ourselves and the camera rig
			if(t == previewRootObj.transform || t.name.Equals("CameraRoot"))
			{
				continue;
			}
			destroyObjects.Add(t);
		}
		for(int i=0; i<destroyObjects.Count; ++i)
		{
			GameObject.Destroy(destroyObjects[i].gameObject);
		}
		destroyObjects.Clear();
		
		
		spawnedCamera.targetTexture = spawnTexture;
		spawnedCamera.aspect = (float)spawnTexture.width / (float)spawnTexture.height;
		
		spawnedCamera.Render();
		
		Texture2D previewImage = new Texture2D(w, h);
		// Reads from the active render target, which was set to spawnTexture above.
		previewImage.ReadPixels(new Rect(0, 0, spawnTexture.width, spawnTexture.height), 0, 0);

		byte[] encodedFile = previewImage.EncodeToPNG();
		WritePreviewFile(encodedFile, filename, fileFolder);
		
		spawnedCamera.targetTexture = null;
	
		// kill off the spawned object
		previewRootObj.SetActive(false);
		DestroyImmediate(previewRootObj);
		RenderTexture.active = null;
		
		spawnTexture.DiscardContents();
		spawnTexture.Release();
		spawnTexture = null;
	}
	
	/// <summary>
	/// Writes worldFilename + ".png" into worldDir. Nothing is written when the folder path
	/// contains GameState.STEAM_CLOUD_DIR.
	/// </summary>
	void WritePreviewFile(byte[] imgData, string worldFilename, string worldDir)
	{
		if (worldDir.Contains(GameState.STEAM_CLOUD_DIR) == false)
		{
			FileStream filestream = new FileStream(Path.Combine(worldDir, worldFilename + ".png"), FileMode.OpenOrCreate);
			filestream.Write(imgData, 0, imgData.Length);
			filestream.Close();
		}
	}
	
	/// <summary>
	/// Draws inside the HUD's safe region with a uniform scale matrix, so DrawEditorGui lays out in
	/// unscaled units. The previous matrix is restored afterwards.
	/// </summary>
	void OnGUI()
	{
		float renderWidth = theHud.safeRegionRect.width;
		float renderHeight = theHud.safeRegionRect.height;
		
		GUI.BeginGroup(theHud.safeRegionRect);
		Matrix4x4 stateSaveMatrix = GUI.matrix;
		GUI.matrix = Matrix4x4.TRS (Vector3.zero, Quaternion.identity, new Vector3(theHud.guiScaleFactor, theHud.guiScaleFactor, 1.0f));

		DrawEditorGui(renderWidth, renderHeight);
		
		GUI.matrix = stateSaveMatrix;
		GUI.EndGroup();
	}
}
