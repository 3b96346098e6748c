/*
 * Connects the shared IPurchaseManager interface to a BillingService on Android. Initialise must
 * run before any purchase call, because it is what creates Service. Once connected, it asks for
 * owned items and records them in UserSettings and shared preferences. It then asks for details of
 * ProductIds, fills Products and reports through ReceivedValidProducts or ReceivedInvalidProducts.
 * BuyProduct sends a Buy request, records the product on the UI thread and raises
 * PurchaseSucceeded, PurchaseFailed or ProcessingError.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Java.Lang;
using play.billing.v3;
using Android.App;
using System.Linq;
using Android.OS;

namespace VelbeTro.DroidNative
{
    public class AndroidPurchaseManager : IPurchaseManager
    {
        BillingService Service;
        Activity mContext;
        IPlayListener mListener;
        /// <summary>
        /// Request id counter. Each request built here reads it and then increments it, so the two
        /// requests sent from Initialise get ids 1 and 2.
        /// </summary>
        int RequestId = 1;

	    public AndroidPurchaseManager (Activity act, IPlayListener listener)
	    {
            mContext = act;
            mListener = listener;
            Products = new List<Product>();
	    }

        string ApplicationKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

        public void Initialise()
        {
            Security.ExpectSignature = true;

            Service = new BillingService(mContext, mListener, ApplicationKey);

            // When the connect task yields false, neither request is sent, so Products stays empty
            // and no product callback fires.
            Service.Connect().ContinueWith(t => {
                if (t.Result)
                {
                    // Both requests are sent without waiting for each other, so their
                    // continuations can finish in either order. Unlike BuyProduct, these
                    // continuations are not posted to the UI thread.
                    var getPurchasesReq = new GetPurchases("inapp", RequestId++);
                    Service.SendRequest<GetPurchasesResponse>(getPurchasesReq).ContinueWith(t1 => {
                        if (t1.Result.Success)
                        {
                            List<string> items = new List<string>();

                            // Every owned SKU is recorded as an auto-renewable subscription bought
                            // now. The Id check stops a product that is already stored, with its
                            // earlier PurchaseDate, from being added a second time.
                            foreach (var product in t1.Result.PurchasedItems)
                            {
                                Product commonProduct = new Product
                                {
                                    Id = product.Sku,
                                    ProductType = ProductType.AutoRenewableSubscription,
                                    HasPurchased = true,
                                    PurchaseDate = DateTime.UtcNow
                                };
                                if (UserSettings.SharedInstance.PurchasedProducts.FirstOrDefault(p => p.Id == commonProduct.Id) == null)
                                {
                                    UserSettings.SharedInstance.PurchasedProducts.Add(commonProduct);
                                    UserSettings.Save();
                                }
                                items.Add(product.Sku);
                            }
                            // The whole owned SKU list is written to preferences, including SKUs
                            // that were already in UserSettings.
                            AndroidUtils.SavePurchasedItemsToPersistence(mContext, items);
                        }
                    });
                    // ProductIds must be set before Initialise. A null array makes the List
                    // constructor throw, which ends this continuation before the details request
                    // is sent.
                    var skuDetailsReq = new GetSkuDetails("inapp", RequestId++, new List<string>(ProductIds));
                    Service.SendRequest<GetSkuDetailsResponse>(skuDetailsReq).ContinueWith(t2 => {
                        if (t2.Result.Success)
                        {
                            var nativeProducts = new List<Product>();
                            foreach (SkuDetail detail in t2.Result.Details)
                            {
                                Console.WriteLine(string.Format("Get Sku Id : {0}", detail.Sku));

                                var prod = NativeToProduct(detail);

                                nativeProducts.Add(prod);

                                // Products only gains SKUs it does not already hold, so a second
                                // Initialise adds no duplicates. nativeProducts, which goes to the
                                // callback, holds every returned detail.
                                if (Products.FirstOrDefault(p => p.Id.Equals(prod.Id)) == null)
                                {
                                    Products.Add(prod);
                                }
                            }
                            // The flag is set before the callback runs, so a handler that reads
                            // InAppProductsReceived already sees true.
                            InAppProductsReceived = true;
                            if (ReceivedValidProducts != null)
                            {
                                ReceivedValidProducts(nativeProducts);
                            }
                        }
                        else
                        {
                            // On a failed response, the SKUs listed in Details are reported as
                            // invalid. The array is sized to Details.Count.
                            string[] invalidProductIds = new string[t2.Result.Details.Count];
                            int idx = 0;
                            foreach (var product in t2.Result.Details)
                            {
                                invalidProductIds[idx++] = product.Sku;
                                Console.WriteLine(string.Format("Get Invalid Sku Id : {0}", product.Sku));
                            }
                            if (ReceivedInvalidProducts != null)
                            {
                                ReceivedInvalidProducts(invalidProductIds);
                            }
                        }
                    });
                }
            });
	    }

        /// <summary>
        /// Restores the purchases, i am not sure what this method should do as the restore is
        /// built into the service and automatically done when connecting to the server. This is here
        /// to satisify the interface to make it easier to create one app that runs on both platforms
        /// </summary>
        public void RestorePurchases ()
        {
            return;
        }

        public void BuyProduct (string sku)
        {
            // Uses the same RequestId counter as Initialise. If Products has no entry for sku,
            // NativeToProduct returns a default product priced at 0.99.
            var req = new Buy(sku, RequestId++, "inapp", "");
            Service.SendRequest<Response>(req).ContinueWith(t => {
                // Results are handled on the UI thread, so the purchase callbacks may touch views.
                mContext.RunOnUiThread(() =>
                    {
                        if (t.Result.Success)
                        {
                            var commonProduct = NativeToProduct(req);
                            // HasPurchased and PurchaseDate are only set on the copy when it is
                            // newly added. PurchaseSucceeded still fires with the copy when the
                            // product was already stored.
                            if (UserSettings.SharedInstance.PurchasedProducts.FirstOrDefault(p => p.Id == commonProduct.Id) == null)
                            {
                                commonProduct.HasPurchased = true;
                                commonProduct.PurchaseDate = DateTime.UtcNow;
                                UserSettings.SharedInstance.PurchasedProducts.Add(commonProduct);
                                UserSettings.Save();
                            }
                            if (PurchaseSucceeded != null)
                            {
                                PurchaseSucceeded(commonProduct);
                            }
                        }
                        else
                        {
                            // A response that carries an exception is reported by its message
                            // through ProcessingError. Any other failure reports the product
                            // through PurchaseFailed.
                            if (t.Result.Exception != null)
                            {
                                if (ProcessingError != null)
                                {
                                    ProcessingError(t.Result.Message);
                                }
                            }
                            else
                            {
                                if (PurchaseFailed != null)
                                {
                                    PurchaseFailed(NativeToProduct(req));
                                }
                            }
                        }
                    });
            });
        }

        /// <summary>
        /// Looks up the Buy request's SKU in Products and returns a new Product that copies Id,
        /// Description, Price and FormattedPrice from the first match. With no match, it builds a
        /// product with an empty description, Price 0.99 and FormattedPrice "$0.99". For example,
        /// buying a SKU that Initialise never listed yields that default.
        /// </summary>
        Product NativeToProduct (Buy product)
        {
            var prod = (from detail in Products
                           where detail.Id.Equals(product.Sku)
                           select new
            {
                Id = detail.Id,
                Description = detail.Description,
                Price = detail.Price,
                FormattedPrice = detail.FormattedPrice
            });
            if (prod.Any())
            {
                foreach (var val in prod)
                {
                    return new Product
                    {
                        Id = val.Id,
                        Description = val.Description,
                        Price = val.Price,
                        FormattedPrice = val.FormattedPrice
                    };
                }
                return null;
            }
            else
            {
                return new Product
                {
                    Id = product.Sku,
                    Description = "",
                    Price = (decimal) 0.99,
                    FormattedPrice = "$0.99"
                };
            }
        }

        /// <summary>
        /// The detail's Price text goes into FormattedPrice and the numeric Price is left at 0, so
        /// only FormattedPrice carries the price.
        /// </summary>
        Product NativeToProduct (SkuDetail product)
        {
            return new Product
            {
                Id = product.Sku,
                Description = product.Description,
                Price = 0,
                FormattedPrice = product.Price
            };
        }

        /// <summary>
        /// Passes an activity result straight to the service and returns its answer. Service must
        /// exist, so Initialise has to have run.
        /// </summary>
        public bool OnActivityResult (int requestCode, int resultCode, Intent data)
        {
            return Service.HandleActivityResult(requestCode, resultCode, data);
        }

        public void Dispose ()
        {
            // The null check lets Dispose run even if Initialise never created the service.
            if (Service != null)
            {
                Service.Dispose();
            }
        }

        #region IPurchaseManager implementation

        public void BuyProduct(Product product)
        {
            BuyProduct(product.Id);
        }

        /// <summary>
        /// The quantity overloads ignore quantity and buy by SKU alone.
        /// </summary>
        public void BuyProduct(string id, int quantity)
        {
            BuyProduct(id);
        }

        public void BuyProduct(Product product, int quantity)
        {
            BuyProduct(product.Id);
        }

        public string[] ProductIds { get; set; }

        public Action<Product> PurchaseSucceeded { get; set; }

        public Action<Product> PurchaseFailed { get; set; }

        public Action<List<Product>> ReceivedValidProducts { get; set; }

        public Action<string[]> ReceivedInvalidProducts { get; set; }

        public Action<string> ProcessingError { get; set; }

        public bool CanMakePayments
        {
            // Reads through Service, which is only set by Initialise.
            get { return Service.PurchasesSupported;}
        }

        public bool InAppProductsReceived { get; set; }

        /// <summary>
        /// Created empty in the constructor. It grows only from successful details responses and is
        /// what NativeToProduct(Buy) searches.
        /// </summary>
        public List<Product> Products { get; set; }

        #endregion
    }
}
