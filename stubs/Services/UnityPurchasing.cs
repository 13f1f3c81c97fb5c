// Stand-in for the engine's store service (UnityEngine.Purchasing): initialises with the products asked for; every purchase answers unpaid.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing {
	public class StandardPurchasingModule : IPurchasingModule {
		public static StandardPurchasingModule Instance() {
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder {
		internal readonly List<Product> products = new List<Product>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) {
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type) {
			products.RemoveAll(p => p.definition.id == id);
			products.Add(new Product(id, type));
			return this;
		}
	}

	public static class UnityPurchasing {
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
			StoreController store = new StoreController(listener, new List<Product>(builder.products));
			listener.OnInitialized(store, store);
		}

		// No setting or run makes a purchase pay: InitiatePurchase always answers OnPurchaseFailed.
		class StoreController : IStoreController, IExtensionProvider, IAppleExtensions {
			readonly IStoreListener listener;

			public StoreController(IStoreListener listener, List<Product> list) {
				this.listener = listener;
				products = new ProductCollection(list);
			}

			public ProductCollection products { get; private set; }

			public void InitiatePurchase(Product product) {
				Debug.Log("Store: purchase of " + (product == null ? "nothing" : product.definition.id) + " not paid");
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
			}

			public T GetExtension<T>() where T : IStoreExtension {
				return this is T ext ? ext : default(T);
			}

			// Nothing was bought before, so there is nothing to restore.
			public void RestoreTransactions(Action<bool> callback) {
				if (callback != null) {
					callback(true);
				}
			}
		}
	}
}
