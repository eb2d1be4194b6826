// Stand-in for Unity IAP (UnityEngine.Purchasing) and the phone's store behind it: it answers unpaid.
// No product has a receipt, a purchase fails, a restore is done with nothing restored. Only a test's own
// call to StandInStore.MarkPaid makes a product paid; nothing else does.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IStoreConfiguration
    {
    }

    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }

    public enum ProductType { Consumable, NonConsumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable }
    public enum PurchaseFailureReason { PaymentDeclined }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public class IDs : IEnumerable
    {
        internal Dictionary<string, string> ids = new Dictionary<string, string>();

        public void Add(string id, string store)
        {
            ids[store] = id;
        }

        public IEnumerator GetEnumerator()
        {
            return ids.GetEnumerator();
        }
    }

    public class ProductDefinition
    {
        public string id;
        public string storeSpecificId;
    }

    public class Product
    {
        public ProductDefinition definition;
        public bool hasReceipt;
    }

    public class ProductCollection
    {
        public Product[] all;
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder : IGooglePlayConfiguration
    {
        internal List<Product> products = new List<Product>();

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public T Configure<T>() where T : IStoreConfiguration
        {
            return (T)(object)this;
        }

        /// <summary>
        /// The key is ignored.
        /// </summary>
        public void SetPublicKey(string key)
        {
        }

        /// <summary>
        /// The product type is ignored, and storeSpecificId comes only from the GooglePlay entry,
        /// so it is null when there is none. Unity IAP falls back to the product id instead.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            storeIDs.ids.TryGetValue(GooglePlay.Name, out string storeId);
            products.Add(new Product { definition = new ProductDefinition { id = id, storeSpecificId = storeId } });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// OnInitialized is called before Initialize returns, while Unity IAP reports
        /// initialization later.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore.Current = new StandInStore { listener = listener, products = new ProductCollection { all = builder.products.ToArray() } };
            listener.OnInitialized(StandInStore.Current, StandInStore.Current);
        }
    }

    // 端末のストア：未購入と答える
    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        internal IStoreListener listener;

        public static StandInStore Current { get; internal set; }
        public ProductCollection products { get; internal set; }

        // テスト専用：その商品を購入済みにする
        public void MarkPaid(string productId)
        {
            Array.Find(products.all, p => p.definition.id == productId).hasReceipt = true;
        }

        public void InitiatePurchase(string productId)
        {
            Product product = Array.Find(products.all, p => p.definition.id == productId);
            Debug.Log("[Store] purchase " + productId);
            if (product.hasReceipt)
            {
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }
            else
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return (T)(object)this;
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            Debug.Log("[Store] restore: nothing to restore");
            callback(true);
        }
    }
}
