using UnityEngine;

/// <summary>
/// The demo's "out of lives" screen that offers the full version. It is dismissed by deactivating
/// it.
/// </summary>
public class NGUIScreen_UpsellDialog : NGUIScreen_Base
{
	public void OnBack()
	{
		gameObject.SetActive(false);
		OnScreenExit();
	}
}
