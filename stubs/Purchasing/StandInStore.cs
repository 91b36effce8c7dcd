// Stands in for the billing store behind Unity IAP: it answers unpaid (purchases fail, restore finds nothing); only a test's ApproveNextPurchase lets one through.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
	public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		class Receipt : IPurchaseReceipt
		{
			public string productID { get; set; }
			public DateTime purchaseDate { get; set; }
			public string transactionID { get; set; }
		}

		static bool approveNextPurchase;
		static Dictionary<string, Receipt> issuedReceipts = new Dictionary<string, Receipt>();

		IStoreListener listener;
		ProductCollection productCollection;

		public ProductCollection products
		{
			get { return productCollection; }
		}

		/// <summary>
		/// Test hook: the next InitiatePurchase on any StandInStore succeeds. Nothing else sets it.
		/// </summary>
		public static void ApproveNextPurchase()
		{
			approveNextPurchase = true;
		}

		/// <summary>
		/// Opens the store with the given products and reports it to the listener as initialised.
		/// </summary>
		public static StandInStore Initialize(IStoreListener listener, params ProductDefinition[] definitions)
		{
			StandInStore store = new StandInStore();
			store.listener = listener;
			Product[] items = new Product[definitions.Length];
			for (int i = 0; i < definitions.Length; i++)
				items[i] = new Product(definitions[i], true);
			store.productCollection = new ProductCollection(items);
			if (items.Length == 0)
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
			else
				listener.OnInitialized(store, store);
			return store;
		}

		internal static IPurchaseReceipt FindReceipt(string receipt)
		{
			Receipt found;
			if (receipt != null && issuedReceipts.TryGetValue(receipt, out found))
				return found;
			return null;
		}

		public void InitiatePurchase(Product product)
		{
			if (product == null || !product.availableToPurchase)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				return;
			}
			if (!approveNextPurchase)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
				return;
			}
			approveNextPurchase = false;
			Receipt issued = new Receipt() { productID = product.definition.id, purchaseDate = DateTime.UtcNow, transactionID = Guid.NewGuid().ToString("N") };
			string receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + issued.transactionID + "\",\"ProductID\":\"" + issued.productID + "\"}";
			issuedReceipts[receipt] = issued;
			product.receipt = receipt;
			product.transactionID = issued.transactionID;
			listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		/// <summary>
		/// Hands the non-consumables bought here to the listener again; with none bought, nothing is
		/// found. The restore itself completes.
		/// </summary>
		public void RestoreTransactions(Action<bool> callback)
		{
			foreach (Product product in productCollection.all)
			{
				if (product.definition.type == ProductType.NonConsumable && product.receipt != null && FindReceipt(product.receipt) != null)
					listener.ProcessPurchase(new PurchaseEventArgs(product));
			}
			callback(true);
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return this is T ? (T)(object)this : default(T);
		}
	}
}
