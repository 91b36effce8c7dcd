/*
 * Confirmation dialog for buying a ship or trail with tris. DoDialog fills the text, builds a 3D
 * preview under m_PreviewRoot and shows the discounted price. onClickOK charges that price and
 * records ownership and the new selection in the save data. Closing the dialog by deactivating it
 * triggers OnDisable, which hides the preview root and destroys the preview object.
 */
using UnityEngine;

public class NGUIScreen_BuyDialog : NGUIScreen_Base 
{
	public UILabel title;
	public UILabel msg;
	public UILabel m_BuyButtonLabel;
	public GameObject buyButton;
	public GameObject cancelButton;
	public Transform mFullShipCameraTransform;
	public GameObject mShipCamera;
	public GameObject m_PreviewRoot;
	public UILabel m_TriCount;
	PurchasableItemLibrary.ItemDefinition mItem;

	GameObject m_PreviewObject;

	public void DoDialog( PurchasableItemLibrary.ItemDefinition item)
	{
		mShipCamera.transform.SetParent(mFullShipCameraTransform);
		mShipCamera.transform.SetPositionAndRotation(mFullShipCameraTransform.position, mFullShipCameraTransform.rotation);
		mItem = item;
		msg.text = mItem.m_Description;
		title.text = mItem.m_Name;
		int index = 0;

		// A ship item is previewed with the saved trail; a trail item is previewed on the saved
		// ship.
		if( item.m_Type == PurchasableItemLibrary.ItemType.SHIP )
		{
			m_PreviewObject = GameObject.Instantiate(item.m_DisplayPrefab, m_PreviewRoot.transform.position, m_PreviewRoot.transform.rotation, m_PreviewRoot.transform) as GameObject;
			index = SaveGame.GetInt("TrailIndex", 0);
		}

		if ( item.m_Type == PurchasableItemLibrary.ItemType.TRAILS) 
		{
			int shipIndex = SaveGame.GetInt("ShipIndex", 0);
			m_PreviewObject = GameObject.Instantiate(GameState.Instance().mPlayerPrefab[shipIndex].gameObject, m_PreviewRoot.transform.position, m_PreviewRoot.transform.rotation, m_PreviewRoot.transform) as GameObject;
			index = item.m_Index;
		}

		m_PreviewObject.GetComponent<Player>().SetupTrails(index);
		SetLayerRecursively(m_PreviewObject.gameObject, GameState.LAYER_GUISHIP);
		int discount = RaceTheSunRemoteSettings.GetInt("VirtualItemDiscountPrecent");
		// The discount is rounded up before subtracting: cost 99 at 10% gives Ceil(9.9) = 10, so
		// the price is 89.
		int cost = (int)(item.m_Cost - Mathf.Ceil(item.m_Cost * (discount / 100.0f)));
		m_BuyButtonLabel.text = "tri-emoticon " + cost.ToString();
		EnableScreen();
	}

	public override void OnEnable()
	{
		base.OnEnable();
		NGUIManager.Instance().mShipPreviewRoot.SetActive(true);
		// The tri balance is shown with thousands separators through "n0".
		m_TriCount.text = "tri-emoticon " + PurchaseInventorySave.GetInt("TriCount", 0).ToString("n0");
	}

	public void SetLayerRecursively(GameObject go, int layerNumber)
	{
		if (go == null) return;
     
		// Passing true includes inactive children, so objects enabled later are already on the new
		// layer.
		foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
		{
			trans.gameObject.layer = layerNumber;
		}
	}

	public override void NotifyBecameTopmost()
    {
        base.NotifyBecameTopmost();
		m_TriCount.text = "tri-emoticon " + PurchaseInventorySave.GetInt("TriCount", 0).ToString("n0");
	}

	public void onClickOK(GameObject obj)
	{
		int discount = RaceTheSunRemoteSettings.GetInt("VirtualItemDiscountPrecent");
		// The price is recomputed the same way as in DoDialog, so the check and the charge match
		// the label.
		int cost = (int)(mItem.m_Cost - Mathf.Ceil(mItem.m_Cost * (discount / 100.0f)));

		if( cost > GameState.Instance().GetTriCount() )
		{
			NGUIManager.Instance().Dialog("", "You don't have enough tri-emoticon for this item.");
			return;
		}

		GameState.Instance().SpendTris(cost);

		// this is for the lifetime sync option
		int totalTris = PurchaseInventorySave.GetInt("lifetimeTrisSpent", 0);
		// The lifetime total grows by the list price m_Cost, not by the discounted cost just
		// charged.
		totalTris += mItem.m_Cost;
		PurchaseInventorySave.SetInt("lifetimeTrisSpent", totalTris, true);

		CylelinAnalytics.SendLifetimeSpend(totalTris);

		switch( mItem.m_Type)
		{
			// Buying also selects the item and saves; a DECAL item is charged and logged, but
			// nothing else is recorded here.
			case PurchasableItemLibrary.ItemType.SHIP:
				PurchaseInventorySave.PurchaseShip(mItem.m_Index);
			SaveGame.SetInt("ShipIndex", mItem.m_Index);
				SaveGame.Save(false, false, false);
			break;

			case PurchasableItemLibrary.ItemType.TRAILS:
				PurchaseInventorySave.PurchaseTrail(mItem.m_Index);
				SaveGame.SetInt("TrailIndex", mItem.m_Index);
				SaveGame.Save(false, false, false);
			break;

			case PurchasableItemLibrary.ItemType.DECAL:
			break;
		}

        CylelinAnalytics.ItemPurchase(mItem.m_Name, mItem.m_Cost, PurchaseInventorySave.NumberOfItemsOwned());

		// Deactivating runs OnDisable, which destroys the preview.
		gameObject.SetActive(false);
		if( Game().spawnManager )
		{
			Game().spawnManager.NotifyAbilitiesChanged();
		}
	}

	public void onClickCancel(GameObject obj)
    {
		gameObject.SetActive( false );
	}

	public override void OnDisable()
	{
		base.OnDisable();
		NGUIManager.Instance().mShipPreviewRoot.SetActive(false);
		OnScreenExit();
		Destroy(m_PreviewObject);
	}

	public override GameObject GetDefaultSelectedButton()
	{
		return buyButton;
	}
}
