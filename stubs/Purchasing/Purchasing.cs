// Stands in for the Unity IAP billing service that IAPManager uses: a store that sells the products of
// its catalog (Assets/Resources/IAPProductCatalog.json, product ID to price, "*" for any other) and takes no payment, so every
// purchase fails unpaid and no receipt is valid.
using System;
using System.Collections.Generic;
using System.Text.Json;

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

	public enum PurchaseFailureReason
	{
		PaymentDeclined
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

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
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

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	/// <summary>
	/// The products that the game asks the store for.
	/// </summary>
	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition { id = id, type = type });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// Opens the store: the products in its catalog are available at their price ("*" prices the others);
		/// with none, it fails.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			TextAsset file = Resources.Load<TextAsset>("IAPProductCatalog");
			Dictionary<string, string> catalog = file ? JsonSerializer.Deserialize<Dictionary<string, string>>(file.text) : new Dictionary<string, string>();
			List<Product> products = new List<Product>();
			bool any = false;
			foreach (ProductDefinition definition in builder.products)
			{
				string price;
				Product product = new Product { definition = definition, availableToPurchase = catalog.TryGetValue(definition.id, out price) || catalog.TryGetValue("*", out price) };
				product.metadata.localizedPriceString = price ?? "";
				any |= product.availableToPurchase;
				products.Add(product);
			}
			if (!any)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			Store store = new Store { listener = listener, products = new ProductCollection { all = products.ToArray() } };
			listener.OnInitialized(store, store);
		}
	}

	/// <summary>
	/// No payment can be made here: every purchase is declined, and there is none to restore.
	/// </summary>
	class Store : IStoreController, IExtensionProvider, IAppleExtensions
	{
		internal IStoreListener listener;

		public ProductCollection products { get; internal set; }

		public void InitiatePurchase(Product product)
		{
			listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return (T)(object)this;
		}

		public void RestoreTransactions(Action<bool> callback)
		{
			callback(false);
		}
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
