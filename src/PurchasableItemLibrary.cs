/*
 * A ScriptableObject asset that lists shop items and in-app purchase entries.
 * PurchaseInventorySave.NumberOfItemsOwned walks m_Items and checks ownership through each entry's
 * m_Type and m_Index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName="PurchasableItemLibrary")]
public class PurchasableItemLibrary : ScriptableObject
{
	[System.Serializable]
	public enum ItemType
	{
		SHIP = 0,
		TRAILS,
		DECAL
	}
	
	[System.Serializable]
	public struct ItemDefinition
	{
		public string m_Name;
		public string m_Description;
		public int m_Cost;
		public ItemType m_Type;
		public Texture m_Icon;
		public GameObject m_DisplayPrefab;
		/// <summary>
		/// Used as the number in ownership keys such as "F2PShip_" + m_Index.
		/// </summary>
		public int m_Index;
	}
	
	[System.Serializable]
	public enum IAPType
	{
		NONCONSUMABLE = 0,
		CONSUMABLE,
		WATCH_AD,
	}
	
	[System.Serializable]
	public struct IAPDefinition
	{
		public string m_DisplayName;
		public string m_Description;
		public string m_IAPID;
		public IAPType m_Type;
		public Texture m_Icon;
		public int m_TriReward;
		public int m_livesReward;
	}
	
	public List<ItemDefinition> m_Items;
	public List<IAPDefinition> m_InAppPurchase;
}
