// Stands in for the Unity IAP billing service types that IAPManager uses. No store is opened here, and no receipt is valid: it answers unpaid.
using System;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable
	}

	public enum PurchaseProcessingResult
	{
		Complete
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	// No purchase is made, so none fails.
	public enum PurchaseFailureReason
	{
	}

	public class ProductDefinition
	{
		public string id;
		public ProductType type;
	}

	public class ProductMetadata
	{
		public string localizedPriceString = "";
	}

	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata = new ProductMetadata();
		public bool availableToPurchase;
		public string receipt;
		public string transactionID;
	}

	public class ProductCollection
	{
		public Product[] all;

		/// <summary>
		/// The product with that ID, or null when the store does not know it.
		/// </summary>
		public Product WithID(string id)
		{
			foreach (Product product in all)
			{
				if (product.definition.id == id)
					return product;
			}
			return null;
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct;
	}

	// IAPManager implements it; no store calls it.
	public interface IStoreListener
	{
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}
}

namespace UnityEngine.Purchasing.Security
{
	public interface IPurchaseReceipt
	{
		string productID { get; }
		DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// No store issues receipts here, so every receipt is rejected.
	/// </summary>
	public class CrossPlatformValidator
	{
		public IPurchaseReceipt[] Validate(string receipt)
		{
			throw new IAPSecurityException("Receipt was not issued by the store");
		}
	}
}
