using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//This class creates an NGUI List from an array of Hashtables.
//This provides a simple mechanism for data fetching and list generation.
public class NGUI_ListPopulator : MonoBehaviour {
	public GameObject prefabItem;
	public string itemNamePrefix = "";
	
	[Serializable]
	public class ListItemLookup {
		public GameObject objectLink;
		
		public string id = "";
		[NonSerialized] public string objectPath = ""; // string path of object inside prefab item. filled in automatically
	}
	
	public ListItemLookup[] itemLookup;

	[NonSerialized] private float originalCellHeight;
	[NonSerialized] private int originalButtonHeight;
	public float scaleToTotalSize; // if not 0, scales widgets such that the entire list fits on this many pixels
	public float scalePadding; // if scaleToTotalSize is used. round up the button size until the total is less than this in pixels.

	private List<Hashtable> itemData;

	void OnEnable() {
		NGUI_ListPopulator.SetupPrefab(prefabItem, itemLookup);
	}

	/// <summary>
	/// Chains the children top to bottom with up/down links. This list's own onUp and onDown link
	/// the first and last child out of the list, and onLeft/onRight are copied to every child.
	/// </summary>
	public void SetupKeys() {
		// automatically set up up-down key navigation for children on this list
		UIKeyNavigation nav = gameObject.GetComponent<UIKeyNavigation>();
		
		//List holder object
		Transform holder = transform;

		int children = holder.childCount;

		GameObject prevObject = nav && nav.onUp ? nav.onUp : null;
		UIKeyNavigation prevNav = prevObject ? prevObject.GetComponent<UIKeyNavigation>() : null;
		
		for ( int i = 0; i < children; ++i ) {
			GameObject child = holder.GetChild(i).gameObject;
			UIKeyNavigation subNav = child.GetComponent<UIKeyNavigation>();
			
			if ( !subNav ) {
				subNav = child.AddComponent<UIKeyNavigation>();
				subNav.constraint = UIKeyNavigation.Constraint.Explicit;
			}
			
			if ( subNav ) {
				subNav.onUp = prevNav ? prevNav.gameObject : null;
		
				if ( nav && nav.onRight ) subNav.onRight = nav.onRight;
		
				if ( nav && nav.onLeft) subNav.onLeft = nav.onLeft;
		
				// Keeps an existing onDown so explicit links set on the prefab survive.
				if ( prevNav && !prevNav.onDown ) {
					prevNav.onDown = subNav.gameObject;
				}
		
				if ( i == children-1 && nav) {// last one
					subNav.onDown = nav.onDown;
				}
			}
			
			prevNav = subNav;
		}
	}

	public void Clear() {
		if ( !prefabItem ) {
			Debug.Log( "No prefab item set for list populator " + gameObject.name );
			return;
		}

		NGUIManager.DeleteAllChildren( gameObject );
	}

	/// <summary>
	/// Rebuilds all children from Data, one prefab clone per Hashtable, and restores the selection
	/// by index.
	/// </summary>
	public void SetListData( List<Hashtable> Data ) {
		if ( !prefabItem ) {
			Debug.Log( "No prefab item set for list populator " + gameObject.name );
			return;
		}

		UIGrid grid = gameObject.GetComponent<UIGrid>();
		UITable table = grid ? null : gameObject.GetComponent<UITable>();

		//Save original values the first time this is called.
		if ( originalCellHeight == 0 && grid ) {
			originalCellHeight = grid.cellHeight;
		}

		UIWidget prefabWidget = prefabItem.GetComponent<UIWidget>();
		
		if ( originalButtonHeight == 0 && prefabWidget ) {
			originalButtonHeight = prefabWidget.height;
		}

		SetupPrefab( prefabItem, itemLookup ); // adjusts the prefab so its ready to be cloned

		// Shrinks buttons so all items plus the gaps fit scaleToTotalSize, never growing past the
		// original height. For example, 500 px, 10 px padding and 5 items give (500-40)/5 = 92.
		if ( scaleToTotalSize != 0 && Data.Count > 0 && prefabWidget ) {
			float numItems = Data.Count;
			float heightPerItem = ( scaleToTotalSize - ( numItems - 1 ) * scalePadding ) / numItems;
			prefabWidget.height = Mathf.Min( originalButtonHeight, (int)heightPerItem );
		}

		int lastIndex = -1;
		GameObject selectedObj = NGUIManager.SelectedObject();

		//Holder object for all our list items
		Transform holder = transform;

		// Remembers the selected child's index before the children are deleted.
		if ( selectedObj ) {
			for ( int i = 0; i < holder.childCount; ++i ) {
				if ( holder.GetChild(i).gameObject == selectedObj ) {
					lastIndex = i;
					break;
				}
			}
		}

		NGUIManager.DeleteAllChildren( gameObject );

		itemData = Data;
		int index = 0;
		foreach ( Hashtable itemHash in itemData ) {
			GameObject newInstance = NGUITools.AddChild( gameObject, prefabItem );
			newInstance.SetActive(true);

			// Children are named prefix+index, e.g. "item0", "item1".
			newInstance.name = itemNamePrefix + index;

			NGUI_ListPopulator.SetupPrefabInstanceWithItemData( itemHash, itemLookup, newInstance );

			SetupSpecialKeys( itemHash, newInstance );

			index++;
		}

		if ( table ) {
			table.enabled = true;
			table.Reposition();
		} else if ( grid ) {
			// Cell height is a button's height plus the padding, capped at the original, so the
			// buttons and the paddings between them span the total. For example, (500 + 10)/5 = 102.
			if ( scaleToTotalSize != 0 ) {
				int numItems = Data.Count;
				float heightPerItem = ( scaleToTotalSize + scalePadding ) / numItems;
				grid.cellHeight = Mathf.Min( originalCellHeight, heightPerItem );
			}

			grid.enabled = true;
			grid.Reposition();
		}

		SetupKeys();

		// Clamped because the new list may be shorter than the old one.
		if ( lastIndex >= 0 && holder.childCount > 0 ) {
			lastIndex = Mathf.Clamp( lastIndex, 0, holder.childCount - 1 );
			NGUIManager.SetSelectedObject( holder.GetChild(lastIndex).gameObject );
		}

	}

	/// <summary>
	/// An "OnClick" entry must hold a UIEventListener.VoidDelegate, or the cast throws.
	/// </summary>
	private void SetupSpecialKeys( Hashtable itemData, GameObject item ) {
		if ( itemData.ContainsKey( "OnClick" ) ) {
			UIEventListener.Get( item ).onClick += (UIEventListener.VoidDelegate) itemData["OnClick"];
		}
	}
	
	/// <summary>
	/// Forwards selection of the list itself to its first child when that child is active and
	/// navigable.
	/// </summary>
	public void OnSelect( bool isSelected ) {
		//if we are being selected and our child 0 is not selected, select it
		if ( isSelected && transform.childCount > 0 ) {
			
			//Get the first child
			GameObject firstListObject = transform.GetChild(0).gameObject;

			UIKeyNavigation nav = firstListObject.GetComponent<UIKeyNavigation>();

			if ( firstListObject.activeInHierarchy && nav ) {
				NGUIManager.SetSelectedObject( nav.gameObject );
			}
		}
	}
	
	
	/// <summary>
	/// Works only while the prefab is active: it detaches and deactivates the prefab, so later
	/// calls do nothing. It fills objectPath as a '/'-separated path relative to the prefab root,
	/// for use with Transform.Find.
	/// </summary>
	public static void SetupPrefab(GameObject prefab, ListItemLookup[] itemLookupTable)
	{
		if (prefab != null && prefab.activeSelf)
		{
			prefab.transform.parent = null;
			prefab.SetActive(false);
			
			Transform prefabTransform = prefab.transform;

			// go through item lookup and fill in each objectPath
			foreach ( ListItemLookup lookupItem in itemLookupTable ) {
				if ( lookupItem.objectLink &&
					 lookupItem.objectLink.transform.IsChildOf( prefabTransform ) ) {
					
					Transform trans = lookupItem.objectLink.transform;
					string path = "";

					while ( trans != prefabTransform ) {
						path = path == "" ? trans.name : trans.name + "/" + path;
						trans = trans.parent;
					}
					
					lookupItem.objectPath = path;
				} else {
					Debug.Log( "itemLookup in ListPopulator wasn't a child of list object, or objectLink was null: " + lookupItem.id );
				}
			}
		}
	}
	
	/// <summary>
	/// Keys missing from itemData leave that part of the clone unchanged.
	/// </summary>
	public static void SetupPrefabInstanceWithItemData(Hashtable itemData, ListItemLookup[] itemLookup, GameObject newInstance) {
		for (int i = 0; i < itemLookup.Length; i++) {
			string itemTableKey = itemLookup[i].id;
			if (itemData.ContainsKey(itemTableKey)) {
				object keyValue = itemData[itemTableKey];
				
				Transform foundObject = newInstance.transform.Find( itemLookup[i].objectPath );

				if ( foundObject ) {
					AssignDataToListItemInstance( foundObject.gameObject, keyValue );
				} else {
					Debug.Log( "error: couldn't find child item for list instance called " + itemLookup[i].objectPath );
				}
			}
		}
	}
	
	/// <summary>
	/// A string goes to the label text and the sprite name, or is fetched as a texture when it
	/// starts with "http:". A Texture or null sets a UITexture, and a bool toggles the object.
	/// </summary>
	private static void AssignDataToListItemInstance(GameObject objectInstance, object data) {
		if (!objectInstance) {
			Debug.LogError( "NGUI_ListPopulator.AssignDataToListItemInstance called with no objectInstance!" );
			return;
		}
		
		UITexture tex = objectInstance.GetComponent<UITexture>();
		
		if (data is string) {
			string str = (string) data;
			
			if (str.Length > 5 && str.Substring(0,5).Contains("http:")) {
				//This appears to be a web URL, so we need to fetch it from there
				if (GameState.Instance()) {
					GameState.Instance().StartCoroutine(FetchRemoteData(objectInstance, str));
				}
			} else {
				UILabel label = objectInstance.GetComponent<UILabel>();
				
				if (label) {
					label.text = data as string;
				}
				
				UISprite sprite = objectInstance.GetComponent<UISprite>();
				
				if (sprite) {
					sprite.spriteName = str;
				}
			}
		} else if (tex != null && (data is Texture || data == null) ) {
			tex.mainTexture = data as Texture;
		}
		else if ( data is bool ) {
			objectInstance.SetActive( (bool) data );
		}
	}
	
	/// <summary>
	/// The widget can be destroyed while the download runs, so it is checked after the yield.
	/// </summary>
	private static IEnumerator FetchRemoteData(GameObject widgetObj, string dataURL) {
		WWW www = new WWW(dataURL);
		yield return www;
		
		if (widgetObj == null) { //this goes missing sometimes during scene transitions.
			Debug.Log( "Tried to fetch remote data with null object" );
			www.Dispose();
			yield break;
		}
		
		if (www.error == null) { //No error
			UITexture texObj = widgetObj.GetComponent<UITexture>();
			
			if (texObj) {
				texObj.mainTexture = www.texture;
			}
		} else {
			Debug.Log ( "Couldn't find remote data at: " + dataURL );
		}
		www.Dispose();
	}

}
