// Stand-in for the engine's store service (UnityEngine.Purchasing): products and their lookup.
using System.Collections.Generic;

namespace UnityEngine.Purchasing {
	public class ProductDefinition {
		public ProductDefinition(string id, ProductType type) {
			this.id = id;
			storeSpecificId = id;
			this.type = type;
		}

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	public class Product {
		// Public so that a test can build the product it passes to ProcessPurchase.
		public Product(string id, ProductType type) {
			definition = new ProductDefinition(id, type);
			availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }
		public bool availableToPurchase { get; private set; }
	}

	public class ProductCollection {
		readonly List<Product> list;

		internal ProductCollection(List<Product> products) {
			list = products;
		}

		public Product WithID(string id) {
			return list.Find(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs {
		// Only a test builds one: the store here never reports a paid purchase.
		public PurchaseEventArgs(Product purchasedProduct) {
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}
}
