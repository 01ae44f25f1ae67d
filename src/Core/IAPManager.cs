/*
 * Drives the purchase flow: Init raises OnInitStart, registers every catalogue product from
 * Config.IAPManager.GetProducts() by key and ProductType, and hands this object to
 * UnityPurchasing.Initialize. Unity IAP then calls back OnInitialized or OnInitializeFailed.
 * Success keeps the store controller and copies each product's localised price string and currency
 * code into the two public dictionaries before raising OnInitialised. Purchase needs that
 * controller, so it works only after a successful initialisation. The store then answers through
 * ProcessPurchase, which looks the id up in the same catalogue, or through OnPurchaseFailed, which
 * tells cancellations from other failures. Every outcome reaches callers only through the events,
 * and each event is raised only when something listens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Core
{
    /// <summary>
    /// The store's purchases through Unity IAP: initialises with the products of Config's store
    /// catalogue, keeps the prices and currencies the store gives, and reports each step through
    /// its events.
    /// </summary>
    public class IAPManager : Singleton<IAPManager>, IStoreListener
    {
        public delegate void StoreEvent();
        public delegate void StoreMessageEvent(string message);
        public delegate void PurchaseSucceededEvent(CustomProduct product, DateTime receiptDate);

        public event StoreEvent OnInitStart;
        public event StoreEvent OnInitialised;
        public event StoreEvent OnPurchaseStart;
        public event StoreMessageEvent OnInitialisationFailed;
        public event StoreMessageEvent OnPurchaseCancelled;
        public event StoreMessageEvent OnPurchaseFailedEvent;
        /// <summary>
        /// Carries the catalogue entry and the time the purchase was processed (DateTime.UtcNow),
        /// not a date read from the store receipt.
        /// </summary>
        public event PurchaseSucceededEvent OnPurchaseSucceededEvent;

        /// <summary>
        /// Keyed by product id and filled only in OnInitialized. A later initialisation overwrites
        /// entries but never removes them.
        /// </summary>
        public Dictionary<string, string> priceFromStore = new Dictionary<string, string>();
        public Dictionary<string, string> currencyFromStore = new Dictionary<string, string>();

        /// <summary>
        /// Null until OnInitialized runs. Purchase tests it to refuse any purchase before the store
        /// is ready.
        /// </summary>
        IStoreController controller;

        public class CustomProduct
        {
            public string id;
            public string name;
            public string price;
            public string img;
            public int amountToAward;
            // Months of ad removal; 1000 is the lifetime pack.
            public int removeAdsFor;
            public GameConfig.StoreCategory category;
            public ProductType type;

            /// <summary>
            /// The description field names the tile's pile image. Gems are the sale quantity when
            /// one is set; an Ads item's quantity is its months of ad removal, and a gems-and-ads
            /// item removes ads for life.
            /// </summary>
            public CustomProduct(string storeKey, string name, string displayPrice, string currency, int quantity, int quantityOnSale, string description, ProductType productType, GameConfig.StoreCategory storeCategory)
            {
                id = storeKey;
                this.name = name;
                price = displayPrice;
                img = description;
                type = productType;
                category = storeCategory;
                // For example, quantity 100 with quantityOnSale 120 awards 120, and with
                // quantityOnSale 0 it awards 100. An Ads item with quantity 6 awards 0 gems and
                // sets removeAdsFor to 6.
                amountToAward = storeCategory == GameConfig.StoreCategory.Ads ? 0 : (quantityOnSale > 0 ? quantityOnSale : quantity);
                removeAdsFor = storeCategory == GameConfig.StoreCategory.Ads ? quantity : (storeCategory == GameConfig.StoreCategory.GemsAndAds ? 1000 : 0);
            }
        }

        /// <summary>
        /// The new modifier hides an Init of the base type, so a call made through a
        /// Singleton&lt;IAPManager&gt; reference does not reach this method. Initialisation
        /// finishes asynchronously: Init returns before either callback runs.
        /// </summary>
        public new void Init()
        {
            if (OnInitStart != null)
            {
                OnInitStart();
            }

            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (KeyValuePair<string, CustomProduct> item in Config.IAPManager.GetProducts())
            {
                // Products are registered under the dictionary keys. CustomProduct.id plays no
                // part here.
                builder.AddProduct(item.Key, item.Value.type);
            }
            UnityPurchasing.Initialize(this, builder);
        }

        public void Purchase(string productID)
        {
            if (controller == null)
            {
                if (OnPurchaseFailedEvent != null)
                {
                    OnPurchaseFailedEvent("Store not initialised");
                }
                return;
            }

            if (OnPurchaseStart != null)
            {
                OnPurchaseStart();
            }
            // The result arrives later through ProcessPurchase or OnPurchaseFailed.
            // OnPurchaseStart has already fired in either case.
            controller.InitiatePurchase(productID);
        }

        public void OnInitialized(IStoreController storeController, IExtensionProvider extensions)
        {
            controller = storeController;
            foreach (Product product in controller.products.all)
            {
                // Only non-empty strings are stored, so an id missing from a dictionary means the
                // store gave no value for it, or initialisation has not succeeded.
                if (!string.IsNullOrEmpty(product.metadata.localizedPriceString))
                {
                    priceFromStore[product.definition.id] = product.metadata.localizedPriceString;
                }
                if (!string.IsNullOrEmpty(product.metadata.isoCurrencyCode))
                {
                    currencyFromStore[product.definition.id] = product.metadata.isoCurrencyCode;
                }
            }

            // Raised after both dictionaries are filled, so listeners can read store prices at
            // once.
            if (OnInitialised != null)
            {
                OnInitialised();
            }
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("IAPManager:OnInitializeFailed:" + error);
            if (OnInitialisationFailed != null)
            {
                OnInitialisationFailed(error.ToString());
            }
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            string id = e.purchasedProduct.definition.id;
            Dictionary<string, CustomProduct> products = Config.IAPManager.GetProducts();
            // Metrics count every purchased id, even one missing from the catalogue, while the
            // success event fires only for catalogue ids.
            Singleton<Metrics>.Instance.UpdateCashPurchase(id);
            if (OnPurchaseSucceededEvent != null && products.ContainsKey(id))
            {
                OnPurchaseSucceededEvent(products[id], DateTime.UtcNow);
            }
            // Complete is returned in every case, so Unity IAP treats the transaction as finished
            // even when no listener handled it or the id is unknown.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            // A cancellation passes the product id, while every other failure passes the reason's
            // name, so the two events carry different kinds of text.
            if (reason == PurchaseFailureReason.UserCancelled)
            {
                if (OnPurchaseCancelled != null)
                {
                    OnPurchaseCancelled(product.definition.id);
                }
            }
            else if (OnPurchaseFailedEvent != null)
            {
                OnPurchaseFailedEvent(reason.ToString());
            }
        }
    }
}
