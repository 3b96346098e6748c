/*
 * Declares store purchasing: settable product ids, a received Product list and flag, four
 * BuyProduct overloads taking an id or a Product with an optional quantity, restore and
 * initialization. Outcomes come back through settable Action callbacks for success, failure, valid
 * and invalid products, and processing errors, so a caller assigns these to receive the results.
 */
using System;
using System.Collections.Generic;

namespace VelbeTro
{
	public interface IPurchaseManager
	{
		bool CanMakePayments{ get; }

		string[] ProductIds{ get; set; }

		List<Product> Products{ get; set; }

		bool InAppProductsReceived{ get; set; }

		Action<Product> PurchaseSucceeded{ get; set; }

		Action<Product> PurchaseFailed{ get; set; }

		Action<List<Product>> ReceivedValidProducts{ get; set; }

		Action<string[]> ReceivedInvalidProducts{ get; set; }

		Action<string> ProcessingError{ get; set; }

		void BuyProduct(string id);

		void BuyProduct(Product product);

		void BuyProduct(string id, int quantity);

		void BuyProduct(Product product, int quantity);

		void RestorePurchases();

		void Initialise();
	}

	public enum ProductType
	{
		Consumable,
		NonConsumable,
		AutoRenewableSubscription
	}
}
