/*
 * Lists every purchasable item with its cost or "Owned", shows bonus and discount labels driven by
 * remote settings and opens the buy dialog for unowned items. OnEnable and NotifyBecameTopmost
 * both rebuild the list, so a purchase made in the buy dialog shows once this screen is on top
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NGUIScreen_Store : NGUIScreen_Base
{
	public NGUI_ListPopulator m_StoreItems;

	public UILabel m_TriCount;

	public GameObject m_AddTri;

	public GameObject m_DiscountLabel;

	public GameObject m_BonusLabel;

	private GameObject m_currentItem;

	private void Start()
	{
    }

	private void Update()
	{

    }

    public override void OnEnable()
	{
		base.OnEnable();
		m_AddTri.SetActive(false);
		// Each label shows only when its remote setting is above zero.
		if (RaceTheSunRemoteSettings.GetInt("IAPAdditionalTriPercent") > 0)
		{
			m_BonusLabel.SetActive(true);
		}
		else
		{
			m_BonusLabel.SetActive(false);
		}
		if (RaceTheSunRemoteSettings.GetInt("VirtualItemDiscountPrecent") > 0)
		{
            m_DiscountLabel.SetActive(true);
        }
		else
		{
            m_DiscountLabel.SetActive(false);
        }
		UpdateStoreItems();
		CylelinAnalytics.EnterItemStore(PurchaseInventorySave.NumberOfItemsOwned(), GameState.Instance().GetTriCount());
	}

	public override void NotifyBecameTopmost()
	{
		base.NotifyBecameTopmost();
		UpdateStoreItems();
	}

	private void UpdateStoreItems()
	{
		// The tri count is read from the purchase save, defaulting to 0.
		m_TriCount.text = "tri-emoticon " + PurchaseInventorySave.GetInt("TriCount", 0).ToString("n0");
		List<Hashtable> list = new List<Hashtable>();
		PurchasableItemLibrary.ItemDefinition[] mItems = GameState.Instance().mItemLibrary.m_Items.ToArray();
		foreach (PurchasableItemLibrary.ItemDefinition itemDefinition in mItems)
		{
			Hashtable hashtable = new Hashtable();
			hashtable["item_name"] = itemDefinition.m_Name;
			hashtable["item_icon"] = itemDefinition.m_Icon;
			// Owned ships and trails show "Owned" with no discount; every other item shows its
			// cost after any discount.
			if (itemDefinition.m_Type == PurchasableItemLibrary.ItemType.SHIP && PurchaseInventorySave.PlayerOwnsShip(itemDefinition.m_Index))
			{
				hashtable["item_cost"] = "Owned";
				hashtable["item_discount"] = "";
			}
			else if (itemDefinition.m_Type == PurchasableItemLibrary.ItemType.TRAILS && PurchaseInventorySave.PlayerOwnsTrail(itemDefinition.m_Index))
			{
				hashtable["item_cost"] = "Owned";
				hashtable["item_discount"] = "";
			}
			else
			{
				int discount = RaceTheSunRemoteSettings.GetInt("VirtualItemDiscountPrecent");
				// The discount rounds up before subtraction, e.g. cost 250 at 15 percent removes
				// ceil(37.5) = 38, showing 212.
				int cost = (int)(itemDefinition.m_Cost - Mathf.Ceil(itemDefinition.m_Cost * (discount / 100f)));
				hashtable["item_cost"] = "tri-emoticon " + cost;
				if (discount > 0)
				{
					// With a discount, the original cost is wrapped in [s] tags so NGUI draws it
					// struck through above the new cost.
					hashtable["item_cost"] = "[s]tri-emoticon" + itemDefinition.m_Cost + "[/s]\n tri-emoticon " + cost;
				}
			}
			list.Add(hashtable);
		}
		m_StoreItems.SetListData(list);
		// Selection returns to the store list after each rebuild.
		NGUIManager.SetSelectedObject(GetDefaultSelectedButton());
	}

	public void OnSelectItem(GameObject obj)
	{
		// The row's name is its index in m_Items, matching the order in which UpdateStoreItems
		// added the rows.
		int index = int.Parse(obj.name);
		PurchasableItemLibrary.ItemDefinition itemDefinition = GameState.Instance().mItemLibrary.m_Items[index];
		// Clicks on owned ships or trails do nothing.
		if (itemDefinition.m_Type == PurchasableItemLibrary.ItemType.SHIP && PurchaseInventorySave.PlayerOwnsShip(itemDefinition.m_Index))
		{
			return;
		}
		if (itemDefinition.m_Type == PurchasableItemLibrary.ItemType.TRAILS && PurchaseInventorySave.PlayerOwnsTrail(itemDefinition.m_Index))
		{
			return;
		}
		NGUIManager.Instance().screen_BuyDialog.DoDialog(itemDefinition);
	}

	public void OnClickAddTri()
	{
		NGUIManager.Instance().screen_IAPStore.EnableScreen();
	}

	public override GameObject GetDefaultSelectedButton()
	{
		return m_StoreItems.gameObject;
	}
}
