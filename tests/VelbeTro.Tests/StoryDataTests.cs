/*
 * Parses the embedded story catalogue and the Jonah book with FromAttributedXml and checks the
 * resulting shapes. It also checks that owning the all-adventures product counts as owning any
 * single story. The second test replaces the shared UserSettings and sets it back to null when it
 * ends.
 */
using System.Collections.Generic;
using System.Linq;
using VelbeTro;
using VelbeTro.Globals;
using Xunit;

namespace VelbeTro.Tests
{
	public class StoryDataTests
	{
		[Fact]
		public void EmbeddedStoryDataReadsAsTheStoriesPageReadsIt()
		{
			var groups = Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.StoryGroups.xml")
				.FromAttributedXml<StoryGroups>() as StoryGroups;

			var babylon = groups.Single(g => g.Id == StoryGroupItem.Babylon);
			var jonah = babylon.Stories.Single(s => s.Name == "SwallowedByAFish");
			Assert.True(jonah.IsEmbedded);
			// The first Bible Heroes story points to a zip path rather than being embedded.
			Assert.Equal("stories/FacingTheGiant.zip", groups.Single(g => g.Id == StoryGroupItem.BibleHeroes).Stories[0].BookLocation);
			Assert.Equal(InAppPurchases.StoryShipwrecked, groups.Single(g => g.Id == StoryGroupItem.Rome).Stories.Single(s => s.Name == "Shipwrecked").PurchaseProductId);

			var book = Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.Jonah.Book.xml")
				.FromAttributedXml<Book>() as Book;
			Assert.True(book.Gem > 0);
			// Page ids must run 1..Count in order; for three pages that means 1, 2, 3.
			Assert.Equal(Enumerable.Range(1, book.BookPages.Count), book.BookPages.Select(p => p.Id));
			Assert.Contains(book.BookPages, p => p.Type == PageType.Scroll && p.Scroll.Sections.Count > 0 && p.Scroll.BookImages.Count > 0);
			// Every quiz question must list exactly the answers A, B and C, in that order.
			Assert.All(book.Quiz, q => Assert.Equal(new[] { "A", "B", "C" }, q.Answers.Select(a => a.Id)));
			// The first ark's ShowOnPage must match the page number of an existing page.
			Assert.Contains(book.BookPages, p => p.PageNumber == book.Arks[0].ShowOnPage);
		}

		[Fact]
		public void AllAdventuresProductOwnsEveryStory()
		{
			var story = new Story { Name = "FacingTheGiant", PurchaseProductId = InAppPurchases.StoryFacingTheGiant };
			// An empty purchase list means the story is not owned yet.
			UserSettings.SharedInstance = new UserSettings { PurchasedProducts = new List<Product>() };
			Assert.False(Utils.HasPurchasedStory(story));

			UserSettings.SharedInstance.PurchasedProducts.Add(new Product { Id = InAppPurchases.StoryAllAdventures });
			Assert.True(Utils.HasPurchasedStory(story));
			// Clearing the shared instance keeps this purchase list from reaching later tests.
			UserSettings.SharedInstance = null;
		}
	}
}
