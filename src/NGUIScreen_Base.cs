/*
 * Base for UI screens. It remembers the last focused control inside the screen, and restores it or
 * a subclass's default when asked or when the screen becomes topmost. It also reports activation
 * to NGUIManager and the screen name to analytics. When onEnableTweenEvent is set, EnableScreen
 * hides the panel, blocks input briefly and fires that event two frames later.
 */
using UnityEngine;
using System.Collections;

public class NGUIScreen_Base : MonoBehaviour
{
	GameObject lastSelectedObject;

    public string onEnableTweenEvent = "";
	public bool DoInputDebounce = true;
	string tweenEventToFire = "";

	public GameState Game()
	{
		return GameState.Instance ();
	}

    public Player ThePlayer()
    {
        if (Game())
        {
            return Game().mPlayer;
        }

        return null;
    }

	public static void MapButtonOnClickFunction(string objectName, UIEventListener.VoidDelegate function)
	{
		// Handlers are added with +=, so mapping the same name twice runs the handler twice;
		// GameObject.Find sees only active objects.
		GameObject button = GameObject.Find (objectName);

		if (button)
		{
			UIEventListener.Get (button).onClick += function;
		} 
		else
		{
			Debug.LogError ("Couldn't find object to map button click: " + objectName);
		}
	}

	public void DoAutoSelectObject()
	{
		if (gameObject.activeInHierarchy)
		{
			AutoSelectObject ();
		}
	}

	void AutoSelectObject()
	{
		bool isMouse = true;

		// Touch input gets no automatic focus; other schemes restore the last recorded control
		// first and fall back to the default button.
		if (UICamera.currentScheme == UICamera.ControlScheme.Touch)
		{
			isMouse = false;
		}

		if (isMouse)
		{
			GameObject defaultObject = GetDefaultSelectedButton ();

			if (lastSelectedObject)
			{
				NGUIManager.SetSelectedObject (lastSelectedObject);
			}
			else if (defaultObject && gameObject.activeInHierarchy)
			{
				NGUIManager.SetSelectedObject (defaultObject);
			}
		}
	}

	public virtual void ResetDefaultSelection()
	{
		lastSelectedObject = null;
	}

    public virtual GameObject GetDefaultSelectedButton()
	{
		if (Debug.isDebugBuild) 
		{
			Debug.LogWarning ("GetDefaultSelectionButton returning null for " + gameObject.name);
		}

		return null;
	}

	public virtual void EnableScreen()
	{
        // An already active object does not get OnEnable again from SetActive(true), so it is
        // called by hand to re-notify NGUIManager.
        if(gameObject.activeSelf)
        {
            OnEnable();
        }

        gameObject.SetActive (true);

		// attempt to get the topmost screen name from the class name
		CylelinAnalytics.SetScreen (gameObject.name, GetType ().Name);

		if (onEnableTweenEvent != "")
		{
			if (DoInputDebounce) 
			{
				NGUIManager.Instance ().DisableInputForTime (0.4f);
            }

			// The panel stays hidden until the tween event fires; restarting the coroutine by name
			// means only the latest request fires.
			GetComponent<UIPanel> ().alpha = 0;
			tweenEventToFire = onEnableTweenEvent;
			StopCoroutine ("FireTweenEvent_Deferred");
			StartCoroutine ("FireTweenEvent_Deferred");
        }
	}

	public void OnTweenOutFinished()
	{
		if (NGUIManager.TopMostScreen () != this)
		{
			gameObject.SetActive (false);
		}
	}

	public IEnumerator FireTweenEvent_Deferred()
	{
		// Two frames pass before the event fires, so it runs after the screen has been active for
		// two frames.
		yield return null;
		yield return null;

        NGUIManager.ActivateCodeEvent(tweenEventToFire);
	}
    
    public virtual void OnEnable() 
    {
        NGUIManager.NotifyScreenActivated(this, true);
    }

    public virtual void OnDisable() 
	{
	}

	public virtual void BrowseLeft() { }
	public virtual void BrowseRight() { }

    public virtual void OnScreenExit()
    {
        if(DoInputDebounce)
        {
	        NGUIManager.Instance ().DisableInputForTime (0.25f);
        }

		NGUIManager.NotifyScreenActivated(this, false);
    }

	public void RecordSelectedObject(GameObject obj)
	{
		if (obj) 
		{
			// Controls outside this screen are ignored and leave the stored one unchanged; null
			// clears it.
			if (obj.transform.IsChildOf (this.transform))
			{
				lastSelectedObject = obj;
			}
		} 
		else 
		{
			lastSelectedObject = null;
		}
	}

	public virtual void NotifyNotTopmost()
    {
    }

	public virtual void NotifyBecameTopmost()
	{
		CylelinAnalytics.SetScreen (gameObject.name, GetType ().Name);
		AutoSelectObject ();
	}

}
