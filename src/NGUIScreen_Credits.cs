/*
 * Shows the credits text from the "credits" resource and hides itself on Back. Pressing the secret
 * button ten times flips the stored test_ads flag and AdManager's test ads.
 */
using UnityEngine;

public class NGUIScreen_Credits : NGUIScreen_Base
{
	public UILabel mCredits;
	public GameObject mBackButton;
	int secretCount;

	void Start()
	{
		TextAsset text = Resources.Load ("credits") as TextAsset;
		mCredits.text = text.text;

		if (PurchaseInventorySave.GetInt("test_ads", 0) == 1)
		{
			mCredits.text = mCredits.text + "\n test ads enabled!";
		}

		secretCount = 0;
	}

	void Update()
    {
	}

	public override GameObject GetDefaultSelectedButton()
    {
		return mBackButton;
	}

	public void OnBack()
    {
		gameObject.SetActive (false);
        this.OnScreenExit();
	}

	public void OnSecretButton()
	{
		// The count resets after each toggle, so every tenth press flips the setting again; each
		// toggle appends another status line to the text.
		secretCount++;
		Debug.Log("COUNT " + secretCount.ToString());
		if (secretCount >= 10)
		{
			if (PurchaseInventorySave.GetInt ("test_ads", 0) == 0)
			{
				PurchaseInventorySave.SetInt ("test_ads", 1, true);
				mCredits.text = mCredits.text + "\n test ads enabled!";
				AdManager.ToggleTestAds(true);
				Debug.Log ("TEST AD TOGGLE ON! " + secretCount.ToString());
			}
			else
			{
				PurchaseInventorySave.SetInt ("test_ads", 0, true);
				mCredits.text = mCredits.text + "\n test ads Disabled!";
				AdManager.ToggleTestAds(false);
				Debug.Log("TEST AD TOGGLE OFF! " + secretCount.ToString());
			}

			secretCount = 0;
		}
	}
}
