/*
 * Plays through the embedded Jonah story on the console phone: the cover, narration, page moves,
 * the scroll page, the quiz and the success page, plus how a text page splits its text into
 * labels. Each test instance has one temp data folder, and Reading starts a fresh phone on it, so
 * settings saved by one phone are read by the next within the same test. Saved returns the
 * settings file as raw JSON text, so tests look for exact field runs.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FormsHost;
using Xamarin.Forms;
using Xunit;

namespace VelbeTro.Tests
{
	/// <summary>Reading the embedded story, its quiz and the success page, run through App on the console phone.</summary>
	public class FormsReadingTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so tests never share saved settings.
		/// </summary>
		string data = Directory.CreateTempSubdirectory().FullName;

		/// <summary>From the start to the story carousel's cover, then n pages on by swipes.</summary>
		Phone Reading(int pages = 0)
		{
			var phone = new Phone(data);
			// BuyButtons[0] opens SwallowedByAFish, and the right spear moves off its cover to the
			// first page.
			foreach (var command in new[] { "wait 4", "tap BabelEnterImage", "tap BuyButtons[0]", "tap RightSpearButton", "wait 0.5" })
				phone.Run(command);
			// Each left swipe goes one page on, so pages counts pages past the first.
			for (var i = 0; i < pages; i++)
				phone.Run("swipe left");
			phone.Run("wait 0.5");
			return phone;
		}

		static string Saved(string data)
		{
			return File.ReadAllText(Path.Combine(data, "UserSettings.settings"));
		}

		static string Run(Phone phone, params string[] commands)
		{
			// Runs the commands in order and joins their printed output.
			return string.Concat(commands.Select(phone.Run));
		}

		[Fact]
		public void CoverPlaysItsMusicAndSavesTheStoryStateAndAFailedSaveSaysSo()
		{
			var phone = new Phone(data);
			var printed = Run(phone, "wait 4", "tap BabelEnterImage", "tap BuyButtons[0]", "tap RightSpearButton", "wait 0.5");
			Assert.Contains("sound: play adventureCoverMusic.caf", printed);
			Assert.Contains("\"Name\":\"SwallowedByAFish\",\"BeenRead\":false", Saved(data));
			// Replacing the settings file with a directory of the same path makes the next save
			// fail, which Save reports as false.
			File.Delete(Path.Combine(data, UserSettings.FilePath));
			Directory.CreateDirectory(Path.Combine(data, UserSettings.FilePath));
			Assert.False(UserSettings.Save());
		}

		[Fact]
		public void NarrationPlaysFromThePageStartPausesAndResumesAndTheArkOverlayPausesIt()
		{
			var phone = Reading(1);
			// Page one shows its heading and verse split out of the text.
			Assert.Matches("PagePartLabel PART ONE\\s+.*PageVerseLabel Salvation comes from the Lord. \\(Jonah 2:9\\)", phone.Run("screen"));
			// The first tap plays from the start with no offset, so the line ends right after the
			// file name.
			Assert.Contains("sound: play jonah1.caf" + System.Environment.NewLine, phone.Run("tap VoiceButton"));
			Run(phone, "wait 0.5", "tap VoiceButton");
			Assert.Contains("VoiceButton narration.png", phone.Run("screen"));
			// After half a second of play and a pause, playing resumes from where it stopped, at
			// 0.5 s or later.
			Assert.Matches("play jonah1.caf from 0.[5-9]", phone.Run("tap VoiceButton"));
			// A swipe to the next page plays the same file from that page's start at 12.5 s.
			Assert.Contains("sound: play jonah1.caf from 12.5", phone.Run("swipe left"));
			// Tapping the ark pauses narration before the ark sound plays, and closing its text
			// resumes from about where it paused.
			Assert.Matches("pause jonah1.caf\\s+sound: play discoveryArkSound.caf", phone.Run("tap ArkImage"));
			Assert.Contains("ArkTextLabel You found the golden ark!", phone.Run("screen"));
			Assert.Matches("play jonah1.caf from 12.[5-9]", phone.Run("tap ArkTextLabel"));
			Assert.DoesNotContain("ArkTextLabel", phone.Run("screen"));
		}

		[Fact]
		public void LastTextPageShowsTheEnd()
		{
			Assert.Contains("PageEndLabel THE END", Reading(3).Run("screen"));
		}

		[Fact]
		public void SpearsAndSwipesMoveOnePageKeepingTheNeighboursBuilt()
		{
			var phone = Reading();
			Run(phone, "tap RightSpearButton", "wait 0.5", "swipe left", "wait 0.5", "tap RightSpearButton", "wait 0.5", "tap RightSpearButton", "wait 0.5", "tap LeftSpearButton", "wait 0.5");
			Assert.Contains("PageImage jonah3.jpg", phone.Run("screen"));
			// HasBuiltUI per carousel child in order; after these moves only the children at
			// positions 2 to 4 are built.
			var built = ((CarouselPage)phone.Navigation.Top).Children.Cast<BaseStoryPage>().Select(p => p.HasBuiltUI);
			Assert.Equal(new[] { false, false, true, true, true, false }, built);
			Run(phone, "swipe right", "wait 0.5");
			var screen = phone.Run("screen");
			Assert.Contains("PagePartLabel PART TWO", screen);
			// After moving back, jonah2.jpg must appear exactly once on the screen.
			Assert.Single(Regex.Matches(screen, "jonah2.jpg"));
		}

		[Fact]
		public void ScrollPageDonkeyTalksAndTheScrollOpensTheAdventureScrollThatClosesBackToIt()
		{
			var phone = Reading(4);
			Assert.Contains("sound: play donkey4.caf", phone.Run("tap DonkeyButton"));
			Assert.Contains("SpeechBubbleImage speechBubble.png", phone.Run("screen"));
			// The speech bubble is gone within three seconds.
			phone.Run("wait 3");
			Assert.DoesNotContain("SpeechBubbleImage", phone.Run("screen"));
			Assert.Contains("sound: play adventureScroll.caf", Run(phone, "tap ScrollImage", "wait 0.5"));
			var screen = phone.Run("screen");
			Assert.Contains("== AdventureScrollPage ==", screen);
			Assert.Matches("Nineveh(.|\n)*Tarshish(.|\n)*ScrollImages\\[0\\] jonahFish.jpg(.|\n)*ScrollImages\\[1\\] nineveh.jpg", screen);
			Run(phone, "tap CloseButton", "wait 0.5");
			Assert.Contains("StoryCarouselPage > StoryScrollPage", phone.Run("screen"));
		}

		[Fact]
		public void StoryReadToTheEndMarksItReadAndTheQuizGivesPointsOnceThenTheSuccessPageLeadsToTheTent()
		{
			var phone = Reading(5);
			// Reaching this page has already saved the story as read.
			Assert.Contains("\"BeenRead\":true", Saved(data));
			Assert.Contains("sound: play heartSound.caf", phone.Run("tap HeartImage"));
			Run(phone, "tap TabletImage", "wait 0.3");
			Assert.Contains("QuestionLabel Where did God send Jonah?", phone.Run("screen"));
			// A wrong answer leaves the same question after the pause, and the right one moves to
			// the next.
			Run(phone, "tap To Egypt", "wait 1.5");
			Assert.Contains("Where did God send Jonah?", phone.Run("screen"));
			Run(phone, "tap To Nineveh", "wait 1.5");
			Assert.Matches("What swallowed Jonah\\?\\s+.*A great fish\\s+.*A lion\\s+.*A bear", phone.Run("screen"));
			Run(phone, "tap A great fish", "wait 1.5", "tap Three", "wait 1.5");
			// Finishing the quiz saves 1000 points and CompletedQuiz in the story's state.
			Assert.Contains("\"OilLampPoints\":1000,\"StoryStates\":[{\"Name\":\"SwallowedByAFish\",\"BeenRead\":true,\"CompletedQuiz\":true}", Saved(data));
			Assert.Contains("== StorySuccessPage ==", phone.Run("screen"));
			Assert.Contains("sound: play donkey3.caf", phone.Run("tap DonkeyButton"));
			Assert.Contains("SpeechBubbleImage speechBubble.png", phone.Run("screen"));
			Run(phone, "tap RightSpearButton");
			Assert.Contains("== AdventureTentPage ==", phone.Run("screen"));

			// A second reading on the same folder finishes the quiz again: the flow goes straight
			// to the tent and the points stay at 1000.
			phone = Reading(5);
			Run(phone, "tap TabletImage", "wait 0.3", "tap To Nineveh", "wait 1.5", "tap A great fish", "wait 1.5", "tap Three", "wait 1.5");
			Assert.Contains("== AdventureTentPage ==", phone.Run("screen"));
			Assert.Contains("\"OilLampPoints\":1000", Saved(data));
		}

		[Fact]
		public void SuccessPagePictureOpensTheTent()
		{
			var phone = new Phone(data);
			// The success page is pushed with null arguments and its UI is built by hand before
			// its picture is tapped.
			phone.Navigation.PushModalAsync(new StorySuccessPage(null, null, null));
			((BaseStoryPage)phone.Page).BuildUI();
			Run(phone, "wait 0.2", "tap storyEnd.jpg");
			Assert.Contains("== AdventureTentPage ==", phone.Run("screen"));
		}

		[Theory]
		[InlineData("PART ONE\nBe strong (Josh 1:9)\nStory (more) text", "PagePartLabel PART ONE|PageVerseLabel Be strong (Josh 1:9)|PageTextLabel Story (more) text")]
		[InlineData("PART THREE\nText\nTHE END", "PagePartLabel PART THREE|PageTextLabel Text|PageEndLabel THE END")]
		[InlineData("Text", "PageTextLabel Text")]
		public void TextPageSplitsHeadingVerseTextAndEnd(string text, string labels)
		{
			var phone = new Phone(data);
			var page = new StoryTextPage(new Book { Arks = new Arks() }, new BookPage { Text = text }, new Story { IsEmbedded = true });
			// The page is built before it is pushed, so the screen dump lists its labels.
			page.BuildUI();
			phone.Navigation.PushModalAsync(page);
			// Takes the text after each DILabel name in screen order, e.g. "PagePartLabel PART
			// ONE"; joined with "|" it must equal the expected split.
			var shown = Regex.Matches(phone.Run("screen"), "DILabel (.*)").Select(m => m.Groups[1].Value.Trim());
			Assert.Equal(labels, string.Join("|", shown));
		}
	}
}
