/*
 * Brings the chosen tab to frontDepth and shows its page. Every other tab goes to backDepth with
 * its page hidden. Start links each tab back to this manager, and OnEnable reopens defaultTabIdx
 * when its page is inactive.
 */
using UnityEngine;

public class NGUI_TabManager : MonoBehaviour
{
	public int backDepth = -1;
	public int frontDepth = 2;

	public int defaultTabIdx = -1;
	public NGUI_Tab[] tabs;

	public void Start()
	{
		foreach ( NGUI_Tab tab in tabs ) {
			tab.manager = this;
		}
	}

	public void OnEnable()
	{
		if ( defaultTabIdx != -1 &&
		     tabs[defaultTabIdx].page != null &&
		     !tabs[defaultTabIdx].page.gameObject.activeSelf ) {
			ActivateTab( tabs[defaultTabIdx] );
		}
	}
	
	public void ActivateTab( NGUI_Tab aTab )
	{
		//Set the tab as active if it is one of our tabs
		foreach ( NGUI_Tab tab in tabs ) {
			if ( tab == aTab ) {
				tab.UpdateState( frontDepth, true );
			} else {
				tab.UpdateState( backDepth, false );
			}
		}
	}
}
