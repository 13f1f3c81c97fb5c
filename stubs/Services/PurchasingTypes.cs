// Stand-in for the engine's store service (UnityEngine.Purchasing): its enums and interfaces.
using System;

namespace UnityEngine.Purchasing {
	public enum ProductType {
		Consumable,
		NonConsumable
	}

	/// <summary>
	/// This stub offers only Complete, while Unity Purchasing also has Pending.
	/// </summary>
	public enum PurchaseProcessingResult {
		Complete
	}

	/// <summary>
	/// Unity Purchasing has more reasons, such as UserCancelled.
	/// </summary>
	public enum PurchaseFailureReason {
		PurchasingUnavailable
	}

	public enum InitializationFailureReason {
	}

	public interface IStoreListener {
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController {
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension {
	}

	public interface IAppleExtensions : IStoreExtension {
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider {
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IPurchasingModule {
	}
}
