/*
 * Runs the in-app store screen. On enable it requests the store and fills the item list, then
 * fills it again when the load callback arrives. Each available product gets a name, description,
 * icon, a bonus line from the remote bonus percentage, and a cost text that is "Owned", a wait in
 * hours or the platform price. Selecting an item plays a rewarded ad or starts a purchase; both
 * callbacks grant tris and refresh the list, and m_currentItem carries the chosen ad item to
 * AdFinished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NGUIScreen_IAPStore : NGUIScreen_Base 
{
	public 	UILabel		m_TriCount;
	
	public 	NGUI_ListPopulator	m_StoreItems;
	
	public	GameObject	m_BonusLabel;
	
	/// <summary>
	/// Set by OnSelectItem and read by AdFinished, which takes its reward from this item.
	/// </summary>
	private PurchasableItemLibrary.IAPDefinition m_currentItem;
	void Start()
	{

	}
	
	void Update()
	{
		
	}
	
	public override void OnEnable()
	{
		base.OnEnable();
	
		IAPManager.LoadAppStore( OnStoreLoaded );
	
		UpdateStoreItems();
		
		
		CylelinAnalytics.SendEvent("enter_IAP_store");
		
		if( RaceTheSunRemoteSettings.GetInt("IAPAdditionalTriPercent") > 0 )
		{
			m_BonusLabel.SetActive(true);	
		}
		else
		{
			m_BonusLabel.SetActive(false);
		}

	}
	
	void OnStoreLoaded( bool success, string error )
	{
		if( !success )
		{
			// On failure the screen hides itself and shows an error dialog, but the list is still
			// refreshed below.
			this.gameObject.SetActive( false );
		
			NGUIManager.Instance().Dialog( "Error", 
								"Store can not be loaded. Please check that you are connected to the internet.", 
								DialogType.OK, null, null, null ); 

		}
		
		UpdateStoreItems();
		
	}
	
	void	UpdateStoreItems()
	{
		
		// The "n0" format adds group separators and no decimals, so 12345 shows as 12,345 under an
		// English culture.
		m_TriCount.text = "tri-emoticon "+PurchaseInventorySave.GetInt("TriCount", 0).ToString("n0");
		
		List<Hashtable>	storeItemData = new List<Hashtable>();
		foreach( PurchasableItemLibrary.IAPDefinition def in GameState.Instance().mItemLibrary.m_InAppPurchase )
		{
			if( IAPManager.IsProductAvailable( def.m_IAPID ) )
			{
				Hashtable data = new Hashtable();
				
				data[ "item_name" ] = def.m_DisplayName;
				data[ "item_desc" ] = def.m_Description;
				
				int bonusPct = RaceTheSunRemoteSettings.GetInt("IAPAdditionalTriPercent");
				// The bonus rounds up: 333 tris at 15 percent is 49.95, giving 50; the
				// full-version product never gets a bonus.
				int bonus = (int)Mathf.Ceil(def.m_TriReward * (bonusPct / 100.0f));
				
				if( def.m_IAPID == IAPManager.FULLVERSION_PRODUCTID )
				{
					bonus = 0;
				}
				
				if( bonus > 0 )
				{
					data[ "item_Bonus" ] = "Bonus! \n" + bonus.ToString() + " tri-emoticon";					
				}
				else
				{
					data[ "item_Bonus" ] = "";
				}
				
				data[ "item_icon"] = def.m_Icon;
				if(	def.m_Type == PurchasableItemLibrary.IAPType.NONCONSUMABLE			
					&& IAPManager.HasProductBeenPurchased( def.m_IAPID ) )
					data[ "item_cost"] = "Owned";
				else if(	def.m_Type == PurchasableItemLibrary.IAPType.WATCH_AD
						&& AdManager.CanWatchAdForTris() > 0 )
				{
					// A positive CanWatchAdForTris value is shown as hours, e.g. "3 hr", and the
					// same value makes OnSelectItem skip the ad.
					data[ "item_cost" ] =  (AdManager.CanWatchAdForTris() )
											+" hr";
				}
				else
				{
					data[ "item_cost"] = IAPManager.GetProductPriceString( def.m_IAPID );
				}
				storeItemData.Add( data );
			}
		}
		m_StoreItems.SetListData( storeItemData );		
	}
	
	public void 	OnSelectItem( GameObject obj )
	{
		// The selected object's name must parse as an integer index into m_InAppPurchase;
		// int.Parse throws otherwise.
		int index = int.Parse( obj.name );
		m_currentItem = GameState.Instance().mItemLibrary.m_InAppPurchase[ index ];
		
		if( m_currentItem.m_Type == PurchasableItemLibrary.IAPType.WATCH_AD 
		   )
		{
			if( AdManager.CanWatchAdForTris() > 0 )
			{
				// do nothing				
			}
			else if( Application.internetReachability != NetworkReachability.NotReachable )
			{
				AdManager.ShowRewaredAd( AdFinished );
				
			}	
			else
			{
				NGUIManager.Instance().Dialog( "Error", "Internet is not available.", 
										DialogType.OK, null, null, null );
			}
		}
		else if( !IAPManager.HasProductBeenPurchased( m_currentItem.m_IAPID ) )
		{
			CylelinAnalytics.StartAppPurchase( "store_"+m_currentItem.m_IAPID );
			IAPManager.InitiateProductPurchase( m_currentItem.m_IAPID, OnPurchaseComplete );
		}
	}
	
	void	AdFinished( bool success, string error )
	{
		if( success )
		{
			CylelinAnalytics.WatchedAd( "IAP_store", "unskippable" );  
			// The ad reward is the plain tri reward with no remote bonus, unlike purchases.
			GameState.Instance().AddTris( m_currentItem.m_TriReward, "watched_ad" );
			AdManager.WatchedAdForTris();
		}
		
		UpdateStoreItems();
	}
	
	void	OnPurchaseComplete( bool success, string message, string id )
	{
		if( success )
		{
			foreach( PurchasableItemLibrary.IAPDefinition def in GameState.Instance().mItemLibrary.m_InAppPurchase )
			{
				if( def.m_IAPID == id )
				{
					int bonusPct = RaceTheSunRemoteSettings.GetInt("IAPAdditionalTriPercent");
					int bonus = (int)Mathf.Ceil(def.m_TriReward * (bonusPct / 100.0f));
					
					if( def.m_IAPID == IAPManager.FULLVERSION_PRODUCTID )
					{
						bonus = 0;
					}
					
					// Grants the reward plus the same rounded-up bonus the list shows, recomputed
					// from the current remote percentage.
					GameState.Instance().AddTris( def.m_TriReward + bonus, "purchase" );
					GameState.Instance().AddLives( def.m_livesReward );
						
					Debug.Log("Purchase applied purchase of "
					          +def.m_TriReward.ToString()
					          +" and "+def.m_livesReward.ToString() );
					          
					if( id == IAPManager.FULLVERSION_PRODUCTID )
					{
						// Buying the full version also stores a persistent flag under
						// FULLVERSION_REWARD.
						PurchaseInventorySave.SetInt( IAPManager.FULLVERSION_REWARD, 1 ); 
					}
				}
			}
			
			CylelinAnalytics.AppPurchase( id );
		}
		else
		{
			Debug.Log("Purchase failed for: "+id+" because "+message);
		}
		
		// Refreshing after success or failure updates the tri count and shows bought
		// non-consumables as "Owned".
		UpdateStoreItems();
	}
	
	public override void			OnDisable()
	{
		OnScreenExit();
		base.OnDisable();
	}

	
}
