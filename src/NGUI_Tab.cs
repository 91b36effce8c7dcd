using System;
using UnityEngine;

/// <summary>
/// Depths are shifted as a group, so the widgets keep their order relative to each other.
/// </summary>
public class NGUI_Tab : MonoBehaviour
{
	[NonSerialized]
	public NGUI_TabManager manager; // used for tab activation
	public GameObject page; // this page will be hidden by tab manager while the page is inactive

	private int currentDepth; // calculated from bounds of child widgets

	public void OnEnable()
	{
		// automatically grab topmost depth
		UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
		// 100 is the starting ceiling; the lowest child depth below it becomes the tab's depth.
		this.currentDepth = 100;
		foreach ( UIWidget w in widgets ) {
			this.currentDepth = Mathf.Min( w.depth, this.currentDepth );
		}
	}

	public void UpdateState( int depth, bool visible )
	{
		// Moves every widget by the same amount, so the lowest one ends up at depth.
		int difference = depth - currentDepth;
		currentDepth = depth;

		// set widget depth
		UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
		foreach ( UIWidget w in widgets ) {
			w.depth += difference;
		}

		// activate or deactivate our content page
		if (page) { 
			page.SetActive( visible );
		}
	}

	private void OnClick()
	{
		if ( manager )
		{
			manager.ActivateTab( this );
		}
	}	
}
