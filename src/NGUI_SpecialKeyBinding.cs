using UnityEngine;

/// <summary>
/// Turns a cInput action or keyboard key into a press and click on this object, but only for the
/// top-most screen.
/// </summary>
public class NGUI_SpecialKeyBinding : MonoBehaviour 
{
	public string actionName = "MenuBack";
	public KeyCode keyboardAction = KeyCode.Escape;

	private NGUIScreen_Base myScreen;
	
	/// <summary>
	/// The screen is looked up once, starting from the parent.
	/// </summary>
	void OnEnable()
	{
		if ( myScreen == null )
		{
			Transform t = transform.parent;

			//Travel up the tree to find the parent screen
			while ( t != null )
			{
				NGUIScreen_Base screen = t.GetComponent<NGUIScreen_Base>();

				if ( screen != null )
				{
					myScreen = screen;
					break;
				}

				//Travel above the parent
				t = t.parent;
			}
		}
	}
	
	void Update()
	{		
		//If our action name is vacant
		if ( actionName == "" )
		{
			return;
		}

		//Ui input disabled
		if ( UICamera.disableInput )
		{
			return;
		}
		
		if ( myScreen == null )
		{
			return;
		}
		
		//If we're not the top-most screen, we don't get to handle/control this.
		if ( myScreen != NGUIManager.TopMostScreen() )
		{
			return;
		}
		
		// The shared static frame counter lets only one binding fire per frame across all
		// instances.
		if ( Time.frameCount == NGUI_SpecialKeyBinding.lastInputFrame )
		{
			return;
		}
		
		// Keeps the key from firing while a text field has focus.
		if ( UICamera.inputHasFocus )
		{
			return;
		}

		// Sends the notifications through the controller touch, which is cleared again at the end.
		UICamera.currentTouch = UICamera.controller;
		UICamera.currentScheme = UICamera.ControlScheme.Controller;
		
		bool neverTrue = false;

		if ( cInput.GetButtonDown( actionName ) || Input.GetKeyDown( keyboardAction ) )
		{
			UICamera.Notify( gameObject, "OnPress", true );
			NGUI_SpecialKeyBinding.lastInputFrame = Time.frameCount;
		}
		
		// The click is sent on release, after the press ends.
		if ( cInput.GetButtonUp( actionName ) || Input.GetKeyUp( keyboardAction ) || neverTrue )
		{
			//Release the "button" press
			UICamera.Notify( gameObject, "OnPress", false );

			//Trigger the click
			UICamera.Notify( gameObject, "OnClick", null );
			NGUI_SpecialKeyBinding.lastInputFrame = Time.frameCount;
		}
		
		UICamera.currentTouch.current = null;
	}
	
	private static int lastInputFrame = 0;
}
