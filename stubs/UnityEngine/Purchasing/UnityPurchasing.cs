// Stand-in for Unity IAP (UnityEngine.Purchasing), the billing: Initialize lists the products the code
// added (no price from the store: an empty price string and "USD", so the code's own catalogue prices
// stay) and calls OnInitialized. Every purchase fails as unpaid (PurchaseFailureReason.PaymentDeclined);
// only a test's own call to StandInStore.ApproveNextPurchaseForTest makes the next one succeed through
// ProcessPurchase, and a fresh start (Engine.Reset) forgets an approval not yet used. Each callback comes one
// frame later on the main loop (Engine.NextFrame).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }

	public enum PurchaseProcessingResult { Complete, Pending }

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
		UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
	}

	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void InitiatePurchase(string productId);
	}

	public interface IExtensionProvider
	{
	}

	public class StandardPurchasingModule
	{
		StandardPurchasingModule() { }
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

		ConfigurationBuilder() { }

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (!definitions.Any(d => d.id == id)) definitions.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; }
		public ProductType type { get; }
		internal ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; }
		public string isoCurrencyCode { get; }
		internal ProductMetadata(string localizedPriceString, string isoCurrencyCode)
		{
			this.localizedPriceString = localizedPriceString;
			this.isoCurrencyCode = isoCurrencyCode;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
	}

	public class ProductCollection
	{
		public Product[] all { get; }
		internal ProductCollection(Product[] all) { this.all = all; }
		public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; }
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var products = builder.definitions.Select(d => new Product(d, new ProductMetadata("", "USD"))).ToArray();
			Engine.NextFrame(() =>
			{
				if (products.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				else
				{
					var controller = new StandInStore.Controller(listener, new ProductCollection(products));
					listener.OnInitialized(controller, controller);
				}
			});
		}
	}

	/// <summary>The stand-in's store. Only a test may approve a purchase: nothing in the game or the start calls it.</summary>
	public static class StandInStore
	{
		static bool approveNext;
		static StandInStore() { Engine.Resetting += () => approveNext = false; }

		/// <summary>For tests only: the next InitiatePurchase succeeds (ProcessPurchase) instead of failing as unpaid.</summary>
		public static void ApproveNextPurchaseForTest() { approveNext = true; }

		internal sealed class Controller : IStoreController, IExtensionProvider
		{
			readonly IStoreListener listener;
			public ProductCollection products { get; }

			internal Controller(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

			public void InitiatePurchase(string productId) { InitiatePurchase(products.WithID(productId)); }

			public void InitiatePurchase(Product product)
			{
				if (product == null)
				{
					Engine.NextFrame(() => listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable));
					return;
				}
				bool approved = approveNext;
				approveNext = false;
				if (approved)
				{
					Debug.Log("Unity IAP: purchase of " + product.definition.id + " approved by the test");
					Engine.NextFrame(() => listener.ProcessPurchase(new PurchaseEventArgs(product)));
				}
				else
				{
					Debug.Log("Unity IAP: purchase of " + product.definition.id + " declined (unpaid)");
					Engine.NextFrame(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
				}
			}
		}
	}

}
