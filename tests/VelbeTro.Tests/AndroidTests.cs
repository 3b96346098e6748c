/*
 * Drives the Android activities on a phone object and checks its printed output: the story
 * carousel's cover and first page, then the buy page's parental gate. Each test sets statics on
 * UserSettings and the activities before it starts an intent. Dispose clears those statics so the
 * next test starts without them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Phone;
using VelbeTro.DroidNative;
using VelbeTro.Globals;
using Xunit;

namespace VelbeTro.Tests
{
	/// <summary>The Android part on the stand-in phone; each test gets a fresh phone and data folder.</summary>
	public class AndroidTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own phone on a new temp
		/// folder.
		/// </summary>
		readonly Phone phone = new Phone(Directory.CreateTempSubdirectory().FullName);

		public AndroidTests()
		{
			// Settings use the Android file system, and clearing the shared instance drops any
			// settings left by an earlier test.
			UserSettings.FileSystem = new AndroidFileSystem();
			UserSettings.SharedInstance = null;
		}

		public void Dispose()
		{
			// These statics outlive the test instance, so they are reset here; the purchase
			// manager is used only after a buy page has been started.
			BaseActivity.PurchaseManager = null;
			UserSettings.FileSystem = null;
			UserSettings.SharedInstance = null;
		}

		[Fact]
		public void CarouselBuildsTheBooksPagesAndTheSpearMovesRight()
		{
			// The activity reads the selected story and book from statics, so both are set before
			// the intent starts.
			var groups = Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.StoryGroups.xml").FromAttributedXml<StoryGroups>() as StoryGroups;
			StoryCarouselPageActivity.SelectedStory = groups.Single(g => g.Id == StoryGroupItem.Babylon).Stories.Single(s => s.Name == "SwallowedByAFish");
			StoryCarouselPageActivity.SelectedBook = Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.Jonah.Book.xml").FromAttributedXml<Book>() as Book;

			var cover = phone.Start(new Intent(null, typeof(StoryCarouselPageActivity))) + phone.Send("screen");
			Assert.Contains("sound: play adventureCoverMusic.m4a", cover);
			Assert.Contains("SolvaNexNativeImage PageImage jonahcover", cover);
			// The cover is the first page, so no left spear is shown on it.
			Assert.DoesNotContain("LeftSpearButton", cover);
			Assert.Contains(UserSettings.SharedInstance.StoryStates, s => s.Name == "SwallowedByAFish");

			phone.Send("tap RightSpearButton");
			var first = phone.Send("screen");
			var page = StoryCarouselPageActivity.SelectedBook.BookPages[0];
			// The first page's image shows lower-cased and without its extension, e.g. an image
			// name "Jonah1.jpg" would show as "jonah1".
			Assert.Contains("PageImage " + Path.GetFileNameWithoutExtension(page.ImageName).ToLower(), first);
			Assert.Contains("LeftSpearButton ic_spear_back", first);
			Assert.DoesNotContain("jonahcover", first);
		}

		[Fact]
		public void ParentalGateBuysOnlyOnTheRightAnswerAndAnUnpaidBuyOwnsNothing()
		{
			phone.Start(new Intent(null, typeof(BuyAdventurePageActivity)));
			var failed = new List<string>();
			BaseActivity.PurchaseManager.PurchaseFailed = p => failed.Add(p.Id);

			phone.Send("tap BuyAllButton");
			// The gate's question is read back from the screen, e.g. "What is 7 x 8?" gives 56 as
			// the right answer.
			var gate = Regex.Match(phone.Screen(), @"What is (\d+) x (\d+)\?");
			var right = int.Parse(gate.Groups[1].Value) * int.Parse(gate.Groups[2].Value);
			// A wrong answer (one more than the right one) must not reach the store, so no failure
			// is recorded.
			phone.Send("answer " + (right + 1));
			Assert.Empty(failed);

			phone.Send("tap BuyAllButton");
			gate = Regex.Match(phone.Screen(), @"What is (\d+) x (\d+)\?");
			phone.Send("answer " + int.Parse(gate.Groups[1].Value) * int.Parse(gate.Groups[2].Value));
			// The right answer starts the purchase; here it fails for the all-adventures product
			// and nothing is recorded as purchased.
			Assert.Equal(new[] { InAppPurchases.StoryAllAdventures }, failed);
			Assert.Empty(UserSettings.SharedInstance.PurchasedProducts);
		}
	}
}
