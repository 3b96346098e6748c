using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Phone;
using play.billing.v3;
using VelbeTro.DroidNative;
using VelbeTro.Globals;
using Xunit;

namespace VelbeTro.Tests
{
	/// <summary>Buying adventures on the Android part through AndroidPurchaseManager and the billing stand-in.</summary>
	public class AndroidBuyTests : IDisposable
	{
		readonly Phone phone = new Phone(Directory.CreateTempSubdirectory().FullName);
		readonly string giant = InAppPurchases.StoryFacingTheGiant, flood = InAppPurchases.StoryTheGreatFlood;

		public AndroidBuyTests()
		{
			// Store is reached through static members, so it is reset here and again in Dispose;
			// otherwise a catalogue entry or paid mark would carry into the next test.
			Store.Reset();
			UserSettings.FileSystem = new AndroidFileSystem();
			UserSettings.SharedInstance = null;
		}

		public void Dispose()
		{
			Store.Reset();
			BaseActivity.PurchaseManager = null;
			UserSettings.FileSystem = null;
			UserSettings.SharedInstance = null;
		}

		string PassGate(string button)
		{
			phone.Send("tap " + button);
			// For "What is 6 x 7?" the groups are 6 and 7 and the command sent is "answer 42".
			// With no question on screen both groups are empty and int.Parse throws
			// FormatException. The answer's output is returned because the store's buy line
			// appears there.
			var gate = Regex.Match(phone.Screen(), @"What is (\d+) x (\d+)\?");
			return phone.Send("answer " + int.Parse(gate.Groups[1].Value) * int.Parse(gate.Groups[2].Value));
		}

		[Fact]
		public void StartSavesOwnedItemsAndTheBuyPageShowsStorePricesAndOwnedStoriesChecked()
		{
			// Only All Adventures is listed, so the $0.99 single price the test expects is the one
			// shown for a product the store does not list.
			Store.Catalogue.Add(new SkuDetail { Sku = InAppPurchases.StoryAllAdventures, Price = "$3.99" });
			Store.Own(giant);

			// The launcher starts first; the test expects that start to save the owned product
			// both to UserSettings and to what GetPurchasedItems reads.
			phone.Start(new Intent(null, typeof(MainLauncherActivity)));
			phone.Start(new Intent(null, typeof(BuyAdventurePageActivity)));
			var screen = phone.Screen();
			Assert.Contains("All Adventures = $3.99", screen);
			Assert.Contains("Single Adventure = $0.99", screen);
			Assert.Contains("Story2Checkbox android_story_checkbox_selected", screen);
			Assert.Contains("Story3Checkbox android_story_checkbox_normal", screen);
			Assert.Equal(new[] { giant }, UserSettings.SharedInstance.PurchasedProducts.Select(p => p.Id));
			Assert.Equal(new[] { giant }, AndroidUtils.GetPurchasedItems(ActivityThread.Top));
		}

		[Fact]
		public void APaidBuyIsRecordedOnce()
		{
			Store.MarkPaid(flood);
			phone.Start(new Intent(null, typeof(BuyAdventurePageActivity)));
			var bought = new List<string>();
			BaseActivity.PurchaseManager.PurchaseSucceeded = p => bought.Add(p.Id);

			phone.Send("tap Story3Checkbox");
			Assert.Contains("store: buy " + flood + ": paid", PassGate("BuySingleButton"));
			// A second paid buy calls PurchaseSucceeded again, yet the Single assertion requires
			// the product to be stored once.
			PassGate("BuySingleButton");
			Assert.Equal(new[] { flood, flood }, bought);
			Assert.Single(UserSettings.SharedInstance.PurchasedProducts, p => p.Id == flood && p.HasPurchased);
		}

		[Fact]
		public void AnUnpaidBuyOfTheSelectedStoriesRecordsNothingAndBackOpensTheStories()
		{
			phone.Start(new Intent(null, typeof(BuyAdventurePageActivity)));
			var failed = new List<string>();
			BaseActivity.PurchaseManager.PurchaseFailed = p => failed.Add(p.Id);

			// Story4Checkbox is tapped twice, so it ends unselected and only Story2 and Story5 are
			// bought; the failures are sorted so their order is not checked.
			foreach (var checkbox in new[] { "Story2Checkbox", "Story4Checkbox", "Story4Checkbox", "Story5Checkbox" })
				phone.Send("tap " + checkbox);
			Assert.Contains("Story4Checkbox android_story_checkbox_normal", phone.Screen());
			Assert.Contains("store: buy " + giant + ": unpaid", PassGate("BuySingleButton"));
			Assert.Equal(new[] { InAppPurchases.StoryBirthOfTheKing, giant }, failed.OrderBy(id => id));
			Assert.Empty(UserSettings.SharedInstance.PurchasedProducts);

			phone.Send("tap BackButton");
			Assert.StartsWith("Activity: StoriesPageTabletActivity", phone.Screen());
		}

		[Fact]
		public void OnlyAnOkActivityResultCompletesAPaidBuy()
		{
			Store.MarkPaid(giant);
			phone.Start(new Intent(null, typeof(BuyAdventurePageActivity)));
			var answers = new List<string>();
			BaseActivity.PurchaseManager.PurchaseSucceeded = p => answers.Add("paid");
			BaseActivity.PurchaseManager.PurchaseFailed = p => answers.Add("failed");
			var page = ActivityThread.Top;

			// Buys 3, 4 and 5 (after the two start requests), off the UI thread so each result is given before the store screen's.
			int request = 3;
			foreach (var code in new[] { Result.Canceled, Result.FirstUser, Result.Ok })
			{
				var buyer = new Thread(() => BaseActivity.PurchaseManager.BuyProduct(giant));
				buyer.Start();
				buyer.Join();
				// Every result carries billing response code 0, so only the Result code differs:
				// Canceled and FirstUser must fail and only Ok pays.
				page.DispatchActivityResult(request++, code, new Intent().PutExtra(BillingService.ResponseCode, 0));
				phone.Send("screen");
			}
			Assert.Equal(new[] { "failed", "failed", "paid" }, answers);
		}

		[Fact]
		public void ABuyReportsTheFirstListedProductOrAPlaceholder()
		{
			// The sku is listed twice at different prices; the buy must report the first listing's
			// price, and an unlisted sku a placeholder at $0.99.
			Store.Catalogue.Add(new SkuDetail { Sku = giant, Price = "$1.29" });
			Store.Catalogue.Add(new SkuDetail { Sku = giant, Price = "$2.49" });
			phone.Start(new Intent(null, typeof(BuyAdventurePageActivity)));
			var failed = new List<Product>();
			BaseActivity.PurchaseManager.PurchaseFailed = failed.Add;

			BaseActivity.PurchaseManager.BuyProduct(giant);
			BaseActivity.PurchaseManager.BuyProduct(InAppPurchases.StoryShipwrecked);
			phone.Send("screen");
			var prices = failed.ToDictionary(p => p.Id, p => p.FormattedPrice);
			Assert.Equal("$1.29", prices[giant]);
			Assert.Equal("$0.99", prices[InAppPurchases.StoryShipwrecked]);
			// Despite the repeated listing and the unlisted buy, Products must hold a single
			// entry.
			Assert.Single(BaseActivity.PurchaseManager.Products);
		}
	}
}
