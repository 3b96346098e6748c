// Stands in for the Google Play in-app billing v3 library (play.billing.v3) as far as the app calls it:
// a store with the catalogue and owned items it is given (none by default); every buy comes back unpaid unless a
// test's own call (Store.MarkPaid) has marked that product paid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace play.billing.v3
{
	/// <summary>The store's side: its catalogue, the products marked paid and those owned.</summary>
	public static class Store
	{
		public static readonly List<SkuDetail> Catalogue = new List<SkuDetail>();
		static readonly HashSet<string> paid = new HashSet<string>();
		static readonly List<string> owned = new List<string>();

		public static IEnumerable<string> Owned { get { return owned; } }

		/// <summary>Marks a product paid, so the next buy of it succeeds.</summary>
		public static void MarkPaid(string sku)
		{
			paid.Add(sku);
		}

		internal static bool IsPaid(string sku)
		{
			return paid.Contains(sku);
		}

		/// <summary>Owns a product, as a paid buy does; a test may also give the store items owned before.</summary>
		public static void Own(string sku)
		{
			if (!owned.Contains(sku))
				owned.Add(sku);
		}

		public static void Reset()
		{
			Catalogue.Clear();
			paid.Clear();
			owned.Clear();
		}
	}

	public static class Security
	{
		public static bool ExpectSignature { get; set; }
	}

	public interface IPlayListener
	{
	}

	public abstract class Request
	{
		protected Request(string itemType, int requestId)
		{
			ItemType = itemType;
			RequestId = requestId;
		}

		public string ItemType { get; private set; }
		public int RequestId { get; private set; }
	}

	public class GetPurchases : Request
	{
		public GetPurchases(string itemType, int requestId) : base(itemType, requestId)
		{
		}
	}

	public class GetSkuDetails : Request
	{
		public GetSkuDetails(string itemType, int requestId, List<string> skus) : base(itemType, requestId)
		{
			Skus = skus;
		}

		public List<string> Skus { get; private set; }
	}

	public class Buy : Request
	{
		public Buy(string sku, int requestId, string itemType, string developerPayload) : base(itemType, requestId)
		{
			Sku = sku;
		}

		public string Sku { get; private set; }
	}

	public class Response
	{
		public bool Success { get; set; }
		public Exception Exception { get; set; }
		public string Message { get; set; }
	}

	public class Purchase
	{
		public string Sku { get; set; }
	}

	public class GetPurchasesResponse : Response
	{
		public List<Purchase> PurchasedItems { get; set; }
	}

	public class SkuDetail
	{
		public string Sku { get; set; }
		public string Description { get; set; }
		/// <summary>The price as the store shows it, e.g. "$0.99".</summary>
		public string Price { get; set; }
	}

	public class GetSkuDetailsResponse : Response
	{
		public List<SkuDetail> Details { get; set; }
	}

	/// <summary>
	/// The connection to the store. A buy opens the store's purchase screen, whose result comes back to
	/// the activity's OnActivityResult; the activity hands it to HandleActivityResult.
	/// </summary>
	public class BillingService : IDisposable
	{
		public const string ResponseCode = "RESPONSE_CODE";

		readonly Activity activity;
		readonly Dictionary<int, Tuple<Buy, TaskCompletionSource<Response>>> pending = new Dictionary<int, Tuple<Buy, TaskCompletionSource<Response>>>();
		bool connected;

		public BillingService(Activity activity, IPlayListener listener, string publicKey)
		{
			this.activity = activity;
		}

		public bool PurchasesSupported { get { return connected; } }

		public Task<bool> Connect()
		{
			connected = true;
			return Task.FromResult(true);
		}

		public Task<T> SendRequest<T>(Request request) where T : Response
		{
			if (!connected)
				throw new InvalidOperationException("BillingService: not connected");
			var purchases = request as GetPurchases;
			if (purchases != null)
				return Task.FromResult((T)(Response)new GetPurchasesResponse { Success = true, PurchasedItems = Store.Owned.Select(s => new Purchase { Sku = s }).ToList() });
			var details = request as GetSkuDetails;
			if (details != null)
				return Task.FromResult((T)(Response)new GetSkuDetailsResponse { Success = true, Details = Store.Catalogue.Where(d => details.Skus.Contains(d.Sku)).ToList() });
			var buy = (Buy)request;
			var completion = new TaskCompletionSource<Response>();
			lock (pending)
				pending[buy.RequestId] = Tuple.Create(buy, completion);
			// The purchase screen: it returns Ok with response code 0 only for a paid product.
			activity.RunOnUiThread(() =>
			{
				ActivityThread.Output.WriteLine("store: buy {0}: {1}", buy.Sku, Store.IsPaid(buy.Sku) ? "paid" : "unpaid");
				var data = new Intent().PutExtra(ResponseCode, Store.IsPaid(buy.Sku) ? 0 : 1);
				activity.DispatchActivityResult(buy.RequestId, Store.IsPaid(buy.Sku) ? Result.Ok : Result.Canceled, data);
			});
			return completion.Task.ContinueWith(t => (T)t.Result);
		}

		/// <summary>Completes the buy with this request code; false when the result is not a buy's.</summary>
		public bool HandleActivityResult(int requestCode, int resultCode, Intent data)
		{
			Tuple<Buy, TaskCompletionSource<Response>> buy;
			lock (pending)
			{
				if (!pending.TryGetValue(requestCode, out buy))
					return false;
				pending.Remove(requestCode);
			}
			var success = resultCode == (int)Result.Ok && data != null && data.GetIntExtra(ResponseCode, 1) == 0 && Store.IsPaid(buy.Item1.Sku);
			if (success)
				Store.Own(buy.Item1.Sku);
			buy.Item2.SetResult(new Response { Success = success, Message = success ? "" : "Purchase not paid" });
			return true;
		}

		public void Dispose()
		{
			connected = false;
		}
	}
}
