/*
 * Turns the "Horiz" input axis into BrowseRight or BrowseLeft calls on the listener, but only
 * while that screen is topmost. Holding past 0.75 repeats the step every half second of real time.
 */
using System;
using UnityEngine;
using Random = System.Random;

public class HorizontalBrowserInput : MonoBehaviour {
	public NGUIScreen_Base listener;
	
	IHorizontalDraggable draggable;
	
	float nextInputTime = 0;
	
	bool mBackgrounded;

	Vector3 startMousePos;
	
	// Use this for initialization
	void Start () {
		draggable = listener.GetComponent<IHorizontalDraggable>();
	}
	
	// Update is called once per frame
	void Update () {
		
		if ( listener == null || listener != NGUIManager.TopMostScreen() )
		{
			mBackgrounded = true;
			return;
		}
		
		float time = RealTime.time;
		
		float input = RTSInput.GetAxis("Horiz");
		
		bool inputRight = input > .75f;
		bool inputLeft = input < -.75f;
		if (inputLeft || inputRight)
		{
			if (nextInputTime < time)
			{
				nextInputTime = time + 0.5f;
				if (inputRight) listener.BrowseRight();
				if (inputLeft) listener.BrowseLeft();
			}
		}
		else
		{
			// Letting go resets the timer, so the next push steps at once.
			nextInputTime = time;
		}
		
	}
}
