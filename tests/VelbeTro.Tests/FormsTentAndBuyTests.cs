/*
 * Covers the adventure tent, credits and buy pages on the console phone, each started from a
 * settings file the test writes first. Start seeds empty StoryDownloads and PurchasedProducts
 * arrays, appends the test's own JSON fields, can give the phone a store catalogue, then enters
 * Babylon and runs the commands. Tent and PassGate wrap two common steps: opening the tent with
 * given points and story states, and answering a parental gate to see what the store was asked.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FormsHost;
using VelbeTro.Globals;
using Xunit;

namespace VelbeTro.Tests
{
	/// <summary>The adventure tent, credits and buy jobs, run through App on the console phone.</summary>
	public class FormsTentAndBuyTests
	{
		/// <summary>Starts the phone on saved settings (JSON) and runs the commands.</summary>
		static Phone Start(string settings, Product[] catalogue, params string[] commands)
		{
			var data = Directory.CreateTempSubdirectory().FullName;
			// The test's fields follow the two empty arrays, so a repeated key such as
			// StoryDownloads appears twice in the text.
			File.WriteAllText(Path.Combine(data, "UserSettings.settings"), "{\"StoryDownloads\":[],\"PurchasedProducts\":[]," + settings + "}");
			// With a null catalogue the buy page shows the fallback prices checked further down.
			var phone = new Phone(data, catalogue);
			foreach (var command in new[] { "wait 4", "tap BabelEnterImage" }.Concat(commands))
				phone.Run(command);
			return phone;
		}

		static string Tent(int points, string states = "")
		{
			// For example Tent(5000) writes "OilLampPoints":5000,"StoryStates":[] and returns the
			// tent's screen.
			return Start("\"OilLampPoints\":" + points + ",\"StoryStates\":[" + states + "]", null, "tap AdventureTentButton").Run("screen");
		}

		/// <summary>Taps the button, answers the gate's question and returns what the store was asked.</summary>
		static string PassGate(Phone phone, string button)
		{
			// The printed question is answered right, e.g. "what is 3 x 9" gives "answer 27".
			var question = Regex.Match(phone.Run("tap " + button), @"what is (\d+) x (\d+)");
			return phone.Run("answer " + int.Parse(question.Groups[1].Value) * int.Parse(question.Groups[2].Value));
		}

		[Fact]
		public void TentShowsPointsAndGemsAndItsMysteryOpensTheRomeDefaultStory()
		{
			var phone = Start("\"OilLampPoints\":5000,\"StoryStates\":[{\"Name\":\"ThrownToTheLions\"}],\"StoryDownloads\":[{\"Name\":\"Shipwrecked\"}]", null, "tap AdventureTentButton");
			// The Shipwrecked book is written after the phone starts and before the mystery is
			// tapped, with the Jonah book's text as its contents.
			var book = Path.Combine(phone.Storage.StoriesPath, "Shipwrecked", "Book.xml");
			Directory.CreateDirectory(Path.GetDirectoryName(book));
			File.WriteAllText(book, Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.Jonah.Book.xml"));
			var screen = phone.Run("screen");
			Assert.Contains("OilLampPointsLabel 5000 Points", screen);
			// The ThrownToTheLions state makes GadImage show.
			Assert.Contains("GadImage dan.png", screen);
			Assert.Contains("UnlockedOverlay", screen);
			phone.Run("tap QuestionsMark1");
			Assert.Contains("== StoryCarouselPage > StoryCoverPage ==", phone.Run("screen"));
		}

		[Fact]
		public void TentHomeOpensTheStoriesAndCreditsLeadToBuyThisApp()
		{
			var phone = Start("\"StoryStates\":[]", null, "tap AdventureTentButton", "tap HomeButton");
			Assert.Contains("== StoriesPageTablet ==", phone.Run("screen"));
			phone.Run("tap AdventureTentButton");
			phone.Run("tap CreditsButton");
			Assert.Contains("== Credits ==", phone.Run("screen"));
			phone.Run("tap BuyThisAppButton");
			Assert.Contains("== BuyThisAppPage ==", phone.Run("screen"));
		}

		[Fact]
		public void BuyThisAppAsksTheStoreBehindTheGateAndGoesBackToTheStories()
		{
			var phone = Start("\"StoryStates\":[]", null, "tap AdventureTentButton", "tap CreditsButton", "tap BuyThisAppButton");
			Assert.Contains("store: buy " + InAppDonate.buyApp, PassGate(phone, "BuyButton"));
			phone.Run("tap BackButton");
			Assert.Contains("== StoriesPageTablet ==", phone.Run("screen"));
		}

		[Fact]
		public void BuyAdventuresShowsStorePricesAndBuysTheSelectedAndAllBehindTheGate()
		{
			var catalogue = new[] { new Product { Id = InAppPurchases.StoryAllAdventures, FormattedPrice = "£3.99" }, new Product { Id = InAppPurchases.StoryFacingTheGiant, FormattedPrice = "£0.79" } };
			// FacingTheGiant starts as purchased, and Story4 is tapped twice so it ends
			// unselected.
			var phone = Start("\"StoryStates\":[],\"PurchasedProducts\":[{\"Id\":\"" + InAppPurchases.StoryFacingTheGiant + "\"}]", catalogue,
				"tap BuyAdventuresButton", "tap Story2Checkbox", "tap Story3Checkbox", "tap Story4Checkbox", "tap Story4Checkbox");
			var screen = phone.Run("screen");
			Assert.Contains("All Adventures = £3.99", screen);
			Assert.Contains("Single Adventures = £0.79", screen);
			Assert.Contains("Story2Checkbox checkboxSelected.png", screen);
			var bought = PassGate(phone, "BuySingleButton");
			// The single button sends exactly one buy request to the store, and it is for
			// StoryTheGreatFlood.
			Assert.Single(Regex.Matches(bought, "store: buy"));
			Assert.Contains("store: buy " + InAppPurchases.StoryTheGreatFlood, bought);
			Assert.Contains("store: buy " + InAppPurchases.StoryAllAdventures, PassGate(phone, "BuyAllButton"));
			Assert.Contains("store: restore", phone.Run("tap RestorePurchasesButton"));
			// The gate purchases and the restore leave only the one product seeded in settings.
			Assert.Single(UserSettings.SharedInstance.PurchasedProducts);
			phone.Run("tap BackButton");
			Assert.Contains("== StoriesPageTablet ==", phone.Run("screen"));
		}

		[Theory]
		[InlineData(4999, false)]
		[InlineData(5000, true)]
		public void MysteryUnlocksAtItsPoints(int points, bool unlocked)
		{
			// 5000 points is the threshold: 4999 keeps the mystery locked, while 5000 shows the
			// overlay and the mystery image.
			var screen = Tent(points);
			Assert.Equal(unlocked, screen.Contains("UnlockedOverlay"));
			Assert.Equal(unlocked, screen.Contains("QuestionsMark1 shipwreckedMystery.png"));
		}

		[Fact]
		public void GemsShowOnlyForStoriesWithAState()
		{
			// Only the two stories with a state show their gems.
			var screen = Tent(0, "{\"Name\":\"BirthOfTheKing\"},{\"Name\":\"SavedByADonkey\"}");
			Assert.Contains("JudahImage judah.png", screen);
			Assert.Contains("ReubenImage reuben.png", screen);
			Assert.DoesNotContain("ZebulunImage", screen);
			Assert.DoesNotContain("GadImage", screen);
			Assert.DoesNotContain("SimeonImage", screen);
		}

		[Fact]
		public void PricesFallBackWithoutTheStoreProducts()
		{
			var screen = Start("\"StoryStates\":[]", null, "tap BuyAdventuresButton").Run("screen");
			Assert.Contains("All Adventures = $4.99", screen);
			Assert.Contains("Single Adventures = $0.99", screen);
		}

		[Fact]
		public void SelectionTogglesByStoryName()
		{
			var phone = Start("\"StoryStates\":[]", null, "tap BuyAdventuresButton", "tap Story5Checkbox");
			var page = phone.Page;
			// The checkbox field and SelectAdventure are non-public, so both are reached by
			// reflection.
			var checkbox = page.GetType().GetField("Story5Checkbox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page);
			var sameName = new Story { Name = "BirthOfTheKing", PurchaseProductId = InAppPurchases.StoryBirthOfTheKing };
			// Selecting a different Story object with the same name clears the selection, as the
			// checkbox image shows, so the single button then sends no buy request.
			page.GetType().GetMethod("SelectAdventure", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(page, new[] { checkbox, sameName });
			Assert.Contains("Story5Checkbox checkbox.png", phone.Run("screen"));
			Assert.DoesNotContain("store: buy", PassGate(phone, "BuySingleButton"));
		}
	}
}
