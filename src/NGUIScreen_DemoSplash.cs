/*
 * Splash screen that only hides itself when OnDismiss is called.
 */
using UnityEngine;

public class NGUIScreen_DemoSplash : NGUIScreen_Base
{
	public void OnDismiss()
    {
        gameObject.SetActive(false);
	}
}
