/*
 * In-game editor window for one spawn object definition, with a live 3D preview rendered into a
 * texture. Init creates the render texture, instantiates a preview rig, points its camera at the
 * texture and builds the first preview. DrawGUI is then called each OnGUI pass and draws
 * DrawWindow, where field edits call UpdateSpawnObject to rebuild the prefab and re-instantiate
 * the preview. Picking primitives, spawnables and materials is handed to the WorldEditor picker,
 * which reports back through the Notify methods. Update keeps the camera rig centred on the
 * preview, and Cleanup tears everything down and destroys this component.
 */
using UnityEngine;

public class SpawnableEditor : MonoBehaviour
{
	private WorldEditor editor;
	private SpawnObjectInfo spawnObjInfo;
	private RenderTexture objPreviewTexture;
	private GameObject spawnedPreview;
	private GameObject objPreviewRoot;
	private GameObject previewCamera;

	/// <summary>
	/// Makes DrawGUI request focus only on its first call, while it brings the window to the front
	/// on every call.
	/// </summary>
	private bool focusedWindow = false;

	private SpawnObjectChild selectedChild;
	/// <summary>
	/// -1 means no child is selected; the Add Child button temporarily sets it to one past the end
	/// of the child list until the picker reports back.
	/// </summary>
	private int selectedChildIndex = -1;
	private int selectedChildSpawnableIndex;

	private int currentPrimitiveIndex = 0;
	private bool selectingChildObjectID;
	private Vector2 childListSliderPos = Vector2.zero;
	private int editingSpawnableIndex;

	private Rect viewportRect;
	/// <summary>
	/// Vector2.zero marks that no previous drag sample exists, so the first frame of a drag does
	/// not rotate the camera.
	/// </summary>
	private Vector2 previewWindowMousePosLast;

	public void Init( SpawnObjectInfo spawnInfo, int index, WorldEditor worldEdit )
	{
		editor = worldEdit; 
		editingSpawnableIndex = index;
		// The texture is 480 by 360 with a 16-bit depth buffer, so the camera aspect set below
		// becomes 480 / 360, about 1.33.
		objPreviewTexture = new RenderTexture( 480, 360, 16, RenderTextureFormat.Default, RenderTextureReadWrite.Default );
		objPreviewTexture.Create();

		objPreviewRoot = Instantiate( GameState.Instance().objectPreviewPrefab );
		previewCamera = objPreviewRoot.transform.Find( "CameraRoot/EditorPreviewCamera" ).gameObject;

		if( previewCamera )
		{
			Camera renderCam = previewCamera.GetComponent<Camera>();
			renderCam.targetTexture = objPreviewTexture;
			renderCam.aspect = (float)objPreviewTexture.width / (float)objPreviewTexture.height;
			// The preview camera joins the camera shake utility's camera list, and Cleanup removes
			// it again.
			ThinksquirrelSoftware.Utilities.CameraShake.instance.cameras.Add( renderCam );
		}

		spawnObjInfo = spawnInfo;
		selectedChild = null;

		currentPrimitiveIndex = FindPrimitiveIndexFromId( spawnInfo.primitiveID );

		// SelectPrimitive(0) stores the first library primitive's ID and clears primitiveData, so
		// an unknown ID is replaced rather than kept.
		if( currentPrimitiveIndex == -1 )
		{
			Debug.Log( "Primitive was invalid, setting to index 0.." );
			SelectPrimitive( 0 );
		}

		// The preview is always rebuilt here, even when SelectPrimitive has just rebuilt it.
		UpdateSpawnObject();
	}

	public void DrawGUI( Rect r )
	{
		if( !focusedWindow )
		{
			GUI.FocusWindow( WorldEditor.WINDOW_ID_OBJECTEDITOR );
			focusedWindow = true;
		}

		GUI.BringWindowToFront( WorldEditor.WINDOW_ID_OBJECTEDITOR );
		// Tells the world editor which overlay window is drawing this frame.
		editor.drawingOverlayWindowID = WorldEditor.WINDOW_ID_OBJECTEDITOR;
		GUI.Window( WorldEditor.WINDOW_ID_OBJECTEDITOR, r, DrawWindow, "" );
	}

	private int FindPrimitiveIndexFromId( string primitiveID )
	{
		var lib = GameState.Instance().mAssetLibrary;

		int prims = lib.mSpawnables.Length;
		int curPrim = -1;

		// Returns the first matching index, or -1 when no spawnable in the asset library has that
		// ID.
		for( int i = 0; i < prims; i++ )
		{
			if( lib.mSpawnables[i].id == primitiveID )
			{
				curPrim = i;
				break;
			}
		}

		return curPrim;
	}

	private int FindSpawnableIndexFromID( string spawnableID )
	{
		int index = -1;
		
		// Same search over the world definition's object list, returning -1 when the ID is absent.
		for(int i = 0; i < editor.worldDef.ObjectDefinitions.Count; i++ )
		{
			if( editor.worldDef.ObjectDefinitions[ i ].id == spawnableID )
			{
				index = i;
				break;
			}
		}

		return index;
	}

	private void DrawWindow( int windowID )
	{
		bool old = GUI.enabled;
		// All controls are disabled while the world editor's picker is open, and the previous
		// GUI.enabled value is restored at the end.
		GUI.enabled = !editor.DrawingPicker();

		if( !objPreviewTexture ) return;

		var defWidth = objPreviewTexture.width;

		GameEventEditor.DrawHeaderTitle("Object Editor");

		// quit button
		var lastRect = GUILayoutUtility.GetLastRect();

		if( GUI.Button( new Rect( lastRect.x, lastRect.y, 100f, lastRect.height ), "<- BACK" ) ) 
		{
			Cleanup();
		}

		bool deletedObject = false;
		
		GUILayout.BeginHorizontal();

			// Draw the preview viewport. 
			GUILayout.BeginVertical( GUILayout.Width( defWidth + 10f ) );
			editor.DrawPickerIcon( objPreviewTexture, "", "", true );

				// GetLastRect only reports a real rectangle during Repaint, so the viewport rect
				// is cached then and reused for mouse tests in other events.
				if( Event.current.type == EventType.Repaint )
				{
					viewportRect = GUILayoutUtility.GetLastRect();
				}

				Vector2 mouseInViewport = Event.current.mousePosition;
				if( Event.current.type == EventType.ScrollWheel && viewportRect.Contains( mouseInViewport ) )
				{
					float scroll	= cInput.GetAxis("MouseZoom") * 5.0f;
					if( scroll != 0 )
					{
						Vector3 pos	= previewCamera.transform.localPosition;
						float z	= pos.z;
						// Zoom moves the camera along its local z but never beyond -0.1: at z =
						// -2, a scroll of 3 gives min(-0.1, 1) = -0.1.
						z = Mathf.Min( -0.1f, z + scroll );
						previewCamera.transform.localPosition = new Vector3( pos.x, pos.y, z );
					}
				}

				  //need this position to be on the scale that we set in the texture
				if( Input.GetMouseButton( 0 ) && viewportRect.Contains( mouseInViewport ) ) 
				{ 
					// Rotation uses the mouse movement since the previous sample while the left
					// button is held inside the viewport; releasing the button or leaving the
					// viewport resets the sample.
					Vector2 dragging = mouseInViewport - previewWindowMousePosLast;

					if( dragging != Vector2.zero && previewWindowMousePosLast != Vector2.zero )
					{
						editor.RotatePreviewCamera( dragging, previewCamera );
					}

					previewWindowMousePosLast = mouseInViewport;
				}
				else
				{
					previewWindowMousePosLast = Vector2.zero;
				}

			GUILayout.BeginHorizontal();
				GUILayout.Label( "ID:" );
				spawnObjInfo.id = GUILayout.TextField( spawnObjInfo.id, GUILayout.MinWidth( 150f ), GUILayout.ExpandWidth( true ) );

				GameEventEditor.DoGUIString( "Event:", ref spawnObjInfo.GameEventName, 150f );

				if( GUILayout.Button( "Test" ) )
				{
					// The preview is rebuilt first so the events run against a script that matches
					// the current settings.
					UpdateSpawnObject();
					GameEventStateManager.Instance().ExecuteEventsForSpawnObject( spawnedPreview.GetComponent<SpawnObjectScriptBase>(), spawnObjInfo );
				}
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
				GUILayout.BeginVertical();
					GUILayout.BeginHorizontal();
					// Primitive select
					int spawnIndex = FindPrimitiveIndexFromId( spawnObjInfo.primitiveID );
					Texture icon = null;
					// iconList_Primitives is indexed with the asset library index found above.
					if( spawnIndex >= 0 )
					{
						icon = editor.iconList_Primitives[ spawnIndex ].tex;
					}
					if( editor.DrawPickerIcon( icon, spawnObjInfo.primitiveID, "Primitive:", false ) )
					{
						editor.StartPrimitivePick();
					}

					// Material select
					GameEventEditor.DoGUIMaterial( "Material: ", ref spawnObjInfo.material );
					GUILayout.EndHorizontal();

					// Apply material children bool
					bool matOverrideChildrenChanged = GameEventEditor.DoGUIBool( "Apply Material To Children: ", ref spawnObjInfo.mMaterialOverrideChildren );

					// gui individual spawnable member variables
					GameEventEditor.DoGUIBool( "No collision (performance)", ref spawnObjInfo.noCollision );

					// Only the child-material toggle rebuilds the preview here; the no-collision
					// toggle and the text fields do not.
					if( matOverrideChildrenChanged )
					{
						UpdateSpawnObject();
					}

					GameEventEditor.DoGUIString( "Epitaph name:", ref spawnObjInfo.name, 150f );

					GUI.color = Color.red;
					if( GUILayout.Button("DELETE OBJECT" ) )
					{
						editor.RemoveObjectClass( spawnObjInfo );
						// Cleanup is deferred until the layout groups are closed, and the child
						// list is skipped for the deleted object.
						deletedObject = true;
					}
					GUI.color = Color.white;

					GUILayout.Label("Object Complexity: " + spawnObjInfo.complexity );
				GUILayout.EndVertical();

				GUILayout.BeginVertical();
				bool offsetChanged	= GameEventEditor.DoGUIVector( "Offset:", ref spawnObjInfo.offset );
				bool rotChanged		= GameEventEditor.DoGUIVector( "Rotation:", ref spawnObjInfo.rotation );
				bool scaleChanged	= GameEventEditor.DoGUIVector( "Scale:", ref spawnObjInfo.scale );

				// ---------------- Per-primitive data ------------------
				bool primitiveDataChanged = false;
				if( spawnObjInfo.prefab )
				{
					SpawnObjectScriptBase script = spawnObjInfo.prefab.GetComponent<SpawnObjectScriptBase>();
					// The prefab's script draws its own primitive-specific controls and returns
					// true when something changed.
					if( script )	primitiveDataChanged = script.DrawGUI();
				}
				// ------------------------------------------------------
				if( offsetChanged || rotChanged || scaleChanged || primitiveDataChanged )
				{
					UpdateSpawnObject();
				}
				GUILayout.EndVertical();
			GUILayout.EndHorizontal();
			
		GUILayout.EndVertical();

		if( !deletedObject )
		{
			GUILayout.BeginVertical( GUILayout.ExpandWidth( true ) );
				GameEventEditor.DrawHeaderTitle( "CHILDREN OBJECTS" );

			// Scrollable list of child objects 
			childListSliderPos = GUILayout.BeginScrollView( childListSliderPos, "scrollview_styled", GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true) );
				for( int i = 0; i < spawnObjInfo.childrenSpawnInfos.Count; i++ )
				{
					if( GUILayout.Button( spawnObjInfo.childrenSpawnInfos[i].id, "ListButton" ) )
					{
						// Clicking the already selected child deselects it.
						if( selectedChildIndex == i )
						{
							selectedChildIndex				= -1;
							selectedChild					= null;
							selectedChildSpawnableIndex		= -1;
						}
						else
						{ 
							SelectCurrentChild( i );
						}
					}


					// if we clicked the object
					if( selectedChildIndex == i )
					{
						GUILayout.BeginHorizontal();
						// A missing spawnable index is repaired by selecting object definition 0,
						// which also overwrites the child's ID.
						if( selectedChildSpawnableIndex == -1 )
						{
							Debug.LogError("Error: don't know what spawnable object index is selected...");
							SelectCurrentChildSpawnable( 0 );
						}
						else
						{
							Texture childIcon = null;
							string iconID = "unassigned";
							if( selectedChildSpawnableIndex >= 0 )
							{
								childIcon = editor.iconList_Spawnables[ selectedChildSpawnableIndex ].tex;
								iconID = editor.iconList_Spawnables[ selectedChildSpawnableIndex ].id;
							}

							if( editor.DrawPickerIcon( childIcon, iconID, "Spawnable:", false ) )
							{
								editor.DoIconPick( editor.iconList_Spawnables, true, true, true, selectedChild.GetHashCode() );
							}

							GUILayout.BeginVertical();

							// ---------------- Child transform data ------------------
							if( GameEventEditor.DoGUIVector( "Rotation:", ref selectedChild.localRotation ) )
							{
								UpdateSpawnObject();
							}
							if( GameEventEditor.DoGUIVector( "Offset:", ref selectedChild.localPosition ) )
							{
								UpdateSpawnObject();
							}
							if( GameEventEditor.DoGUIVector( "Scale:", ref selectedChild.localScale ) )
							{
								UpdateSpawnObject();
							}

							GameEventEditor.DoGUIFloat( "Event Delay:", ref selectedChild.eventDelay, selectedChild );

							GUI.color = Color.red;
							if( GUILayout.Button("REMOVE", GUILayout.ExpandWidth( true ) ) )
							{
								spawnObjInfo.childrenSpawnInfos.RemoveAt( i );
								// Re-selecting index i picks the child that shifted into that
								// slot, or leaves nothing selected when the removed child was
								// last.
								SelectCurrentChild( i );
								UpdateSpawnObject();		// remove from preview
								// The open vertical and horizontal groups are closed here so that
								// Begin and End calls stay balanced after breaking out.
								GUI.color = Color.white;
								GUILayout.EndVertical();
								GUILayout.EndHorizontal();
								break;	// we're outside the list bounds at this point.. go out before the loop mucks anything up
							}
							GUI.color = Color.white;

							GUILayout.EndVertical();
						}
						GUILayout.EndHorizontal();
					}
				}

				if( GUILayout.Button( "Add Child Object" ) )
				{
					selectingChildObjectID		= true;
					// The actual child is created in NotifySelectedSpawnable once the picker
					// returns a choice.
					selectedChildIndex			= spawnObjInfo.childrenSpawnInfos.Count;
					editor.DoIconPick( editor.iconList_Spawnables, true, true, true );
				}
			GUILayout.EndScrollView();

			GUILayout.EndVertical();
		}

		GUILayout.EndHorizontal();

		if( deletedObject ) Cleanup();

		GUI.enabled = old;
	}

	// called when we changed the material (via the material selector)
	private void OnMaterialChanged()
	{
		UpdateSpawnObject();
	}

	private void SelectPrimitive( int index )
	{
		var lib = GameState.Instance().mAssetLibrary;

		if( index < 0 )
		{
			// Out-of-range indexes wrap: -1 becomes the last primitive and one past the end
			// becomes 0; primitiveData is cleared whenever the primitive changes.
			index = lib.mSpawnables.Length-1;
		}
		if( index > lib.mSpawnables.Length-1 )
		{
			index = 0;
		}
		currentPrimitiveIndex		= index;


		spawnObjInfo.primitiveID	= lib.mSpawnables[index].id;
		spawnObjInfo.primitiveData	= null;
		UpdateSpawnObject();
	}

	// selects a child object so its interface will become visible
	// passing -1 will deselect
	private void SelectCurrentChild( int childIndex )
	{
		// Selection is cleared first, so an out-of-range index, including -1, leaves nothing
		// selected.
		selectedChild				= null;
		selectedChildIndex			= -1;
		if( childIndex >= 0 && childIndex < spawnObjInfo.childrenSpawnInfos.Count )
		{
			selectedChild				= spawnObjInfo.childrenSpawnInfos[childIndex];
			selectedChildIndex			= childIndex;
			selectedChildSpawnableIndex = FindSpawnableIndexFromID( selectedChild.id );
		}
	}

	// sets the spawnObject from the child
	private void SelectCurrentChildSpawnable( int spawnableIndex )
	{
		var spawnables		= editor.worldDef.ObjectDefinitions;
		int numSpawnables	= spawnables.Count;

		if( spawnableIndex < 0 )
		{
			// Wraps the same way as SelectPrimitive, but over the world definition's object list,
			// and selectedChild must be non-null.
			spawnableIndex = numSpawnables-1;
		}
		if( spawnableIndex > numSpawnables-1 )
		{
			spawnableIndex = 0;
		}
		selectedChildSpawnableIndex	= spawnableIndex;
		selectedChild.id			= spawnables[spawnableIndex].id;
		UpdateSpawnObject();
	}

	private void UpdateSpawnObject()
	{ 
		if( spawnedPreview )
		{ 
			// Unity's Destroy takes effect at the end of the frame, so the old and new previews
			// briefly coexist.
			Destroy( spawnedPreview );
		}

		// Rebuilds spawnObjInfo.prefab from the current settings before it is instantiated below.
		editor.worldDef.ConstructSpawnObjectPrefab( spawnObjInfo, -1, true );

		if( spawnObjInfo.prefab )
		{
			spawnedPreview						= Instantiate( spawnObjInfo.prefab );
			spawnedPreview.SetActive( true );
			// Parenting under the preview root lets Cleanup destroy the preview together with the
			// rig.
			spawnedPreview.transform.parent		= objPreviewRoot.transform;
			spawnedPreview.transform.localPosition	= spawnObjInfo.offset.ToVector();
			spawnedPreview.transform.localRotation	= Quaternion.Euler( spawnObjInfo.rotation.ToVector() );

			var prevCam = objPreviewRoot.transform.Find( "CameraRoot/EditorPreviewCamera" ).gameObject.GetComponent<Camera>();
			editor.AutoAdjustPreviewCamera( spawnedPreview, prevCam, 4f );
		}

		// Runs even when no prefab was built, so the world editor's icon for editingSpawnableIndex
		// is refreshed either way.
		editor.UpdateSpawnableIcon( editingSpawnableIndex );
	}

	private void UpdateCameraFocus()
	{
		if( spawnedPreview && previewCamera )
		{
			// The bounds start as a zero-size box at the preview's position and grow to enclose
			// every renderer except trail renderers.
			Bounds targetBounds = new Bounds( spawnedPreview.transform.position, Vector3.zero );
			foreach( Renderer r in spawnedPreview.GetComponentsInChildren<Renderer>() )
			{
				if( r as TrailRenderer == null )
				{
					targetBounds.Encapsulate( r.bounds );
				}
			}
			
			Transform cameraRoot = previewCamera.transform.parent;
			if( cameraRoot )
			{
				// Only the camera's parent moves, so the zoom offset stored in the camera's local
				// position is kept.
				cameraRoot.position	= targetBounds.center;
			}
		}
	}

	private void Update()
	{
		UpdateCameraFocus();
	}

	private GameEventAssetLibrary AssetLibrary()
	{
		return GameState.Instance().mAssetLibrary;
	}

	public void NotifyCancelPick()
	{
		if( selectingChildObjectID )
		{
			selectingChildObjectID = false;
		}
	}

	public void NotifySelectedSpawnable( int index )
	{
		// this is only called if we actually selected an item
		if( selectingChildObjectID )
		{
			// When a child is being added, a new child with the picked definition's ID is appended
			// and selected before the shared path below assigns its spawnable index.
			selectingChildObjectID = false;

			SpawnObjectChild child = new SpawnObjectChild();
			child.id = editor.worldDef.ObjectDefinitions[ index ].id;
			spawnObjInfo.childrenSpawnInfos.Add( child );

			selectedChildIndex		= spawnObjInfo.childrenSpawnInfos.Count-1;
			selectedChild			= spawnObjInfo.childrenSpawnInfos[selectedChildIndex];
			UpdateSpawnObject();
		}

		// or we're selecting a handle. In both cases, we have child selected
		if( selectedChild != null )
		{
			// Sets both the child's ID and selectedChildSpawnableIndex from the picked index.
			SelectCurrentChildSpawnable( index );
		}
		else
		{
			Debug.LogError("Err, this shouldn't happen...");
		}

		// update the primitive/selected spawnable preview
		UpdateSpawnObject();
	}

	public void NotifySelectedPrimitive( int index )
	{
		spawnObjInfo.primitiveID	= AssetLibrary().mSpawnables[index].id;
		spawnObjInfo.primitiveData	= null;
		UpdateSpawnObject();
	}

	public void NotifySelectedMaterial( int index )
	{
		// Indexes above the library's range are rejected; a null entry leaves the material
		// unchanged but still rebuilds the preview.
		if( index > AssetLibrary().mMaterials.Length-1 )
		{
			Debug.LogError("Tried to select material outside of valid range!");
			return;
		}

		MaterialRefSerialized mat = AssetLibrary().mMaterials[index];
		if( mat != null )
		{
			spawnObjInfo.material.id		= mat.id;
			spawnObjInfo.material.material	= mat.material;
		}
		UpdateSpawnObject();
	}

	public void Cleanup( bool notifyMainEditor = true )
	{
		if( previewCamera )
		{
			ThinksquirrelSoftware.Utilities.CameraShake.instance.cameras.Remove( previewCamera.GetComponent<Camera>() );
		}
		// Destroys the rig, including the preview camera and the instantiated preview parented
		// under it.
		Destroy( objPreviewRoot );
		
		if( objPreviewTexture )
		{
			objPreviewTexture.DiscardContents();
			objPreviewTexture.Release();
			objPreviewTexture = null;
		}

		// Passing false tears down the window without calling the world editor's close callback.
		if( notifyMainEditor ) editor.NotifySpawnableEditorClosed();
		// Removes only this component, not its GameObject.
		Destroy( this );
	}

}
