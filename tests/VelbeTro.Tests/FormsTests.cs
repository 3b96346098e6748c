/*
 * Drives the app through a console Phone by sending it text commands such as "screen", "wait N"
 * and "tap Name", then checks the text each command returns. Each test starts from a fresh Phone
 * over a new temporary directory. It walks from the splash to the Babylon stories, then checks the
 * donkey, tent, gate, gem and carousel flows. One test sets the shared UserSettings directly and
 * pushes a stories page itself.
 */
using System.IO;
using FormsHost;
using VelbeTro.Globals;
using Xamarin.Forms;
using Xunit;

namespace VelbeTro.Tests
{
	/// <summary>The Forms part's home and stories jobs, run through App on the console phone.</summary>
	public class FormsTests
	{
		/// <summary>
		/// Each phone gets its own new temporary directory, so tests share no files. The commands
		/// run in the order given, and their outputs are discarded, so only the state they leave
		/// matters.
		/// </summary>
		static Phone Start(params string[] commands)
		{
			var phone = new Phone(Directory.CreateTempSubdirectory().FullName);
			foreach (var command in commands)
				phone.Run(command);
			return phone;
		}

		static Phone AtStories()
		{
			// The four-second wait passes the splash's three-second delay, so the home page's
			// enter image exists to be tapped.
			return Start("wait 4", "tap BabelEnterImage");
		}

		[Fact]
		public void SplashGoesHomeAfterThreeSecondsWithMusic()
		{
			var phone = Start();
			Assert.Contains("== Splash ==", phone.Run("screen"));
			// The music line is looked for in the wait command's own output, not in a later screen
			// dump.
			Assert.Contains("sound: play adventureMapsMusic.caf", phone.Run("wait 4"));
			Assert.Contains("BabelEnterImage babelEnter.png", phone.Run("screen"));
		}

		[Fact]
		public void EnterImageOpensTheBabylonStories()
		{
			var screen = AtStories().Run("screen");
			Assert.Contains("== StoriesPageTablet ==", screen);
			Assert.Contains("BuyButtons[0] swallowedByAFishScroll.png", screen);
			Assert.Contains("BuyButtons[2] postRightComingSoon.png", screen);
		}

		[Fact]
		public void DonkeyShowsTheBubbleAndPromptsThenHomeMusicPlays()
		{
			var phone = AtStories();
			Assert.Contains("play donkey1.caf", phone.Run("tap DonkeyButton"));
			Assert.Contains("SpeechBubbleImage speechBubble.png", phone.Run("screen"));
			// The 3.5-second wait lets the donkey's prompt finish. The bubble must then be gone
			// and the home music heard again.
			Assert.Contains("play adventureMapsMusic.caf", phone.Run("wait 3.5"));
			Assert.DoesNotContain("SpeechBubbleImage", phone.Run("screen"));
		}

		[Fact]
		public void TentButtonOpensTheTentAndHomeButtonTheStories()
		{
			var phone = AtStories();
			// The tap's output and the screen's are joined, so the page name may appear in either
			// one.
			Assert.Contains("== AdventureTentPage ==", phone.Run("tap AdventureTentButton") + phone.Run("screen"));
			phone.Run("tap HomeButton");
			Assert.Contains("== StoriesPageTablet ==", phone.Run("screen"));
		}

		[Fact]
		public void EmbeddedStoryOpensWithoutTheGateOnTheGemstoneThenTheCarousel()
		{
			var phone = AtStories();
			// BuyButtons[1] prints a gate line, while the embedded story on BuyButtons[0] opens
			// without one.
			Assert.Contains("gate:", phone.Run("tap BuyButtons[1]"));
			Assert.DoesNotContain("gate:", phone.Run("tap BuyButtons[0]"));
			Assert.Contains("GemImage jonahGem.png", phone.Run("screen"));
			Assert.Contains("sound: play donkey2.caf", phone.Run("tap DonkeyButton"));
			Assert.Contains("SpeechBubbleImage speechBubble.png", phone.Run("screen"));
			// The home page's music loop is gone with the home page: the donkey's line plays once.
			Assert.DoesNotContain("play donkey2.caf", phone.Run("wait 4.5"));
			Assert.DoesNotContain("SpeechBubbleImage", phone.Run("screen"));
			// The carousel opens on its cover page, which the screen shows as a nested
			// "StoryCarouselPage > StoryCoverPage".
			phone.Run("tap RightSpearButton");
			Assert.Contains("== StoryCarouselPage > StoryCoverPage ==", phone.Run("screen"));
		}

		[Fact]
		public void MysteryStoryShowsTheMysteryScrollBelowItsPoints()
		{
			var phone = Start();
			// With one point below the threshold, the first button shows the mystery scroll. At
			// exactly the threshold it shows the Shipwrecked scroll. Both pages are pushed
			// straight onto Navigation instead of being reached with commands.
			UserSettings.SharedInstance.OilLampPoints = Common.MysteryAdventurePointsRequired - 1;
			phone.Navigation.PushModalAsync(new StoriesPageTablet(StoryGroupItem.Rome));
			Assert.Contains("BuyButtons[0] mysteryScroll.png", phone.Run("screen"));
			UserSettings.SharedInstance.OilLampPoints = Common.MysteryAdventurePointsRequired;
			phone.Navigation.PushModalAsync(new StoriesPageTablet(StoryGroupItem.Rome));
			Assert.Contains("BuyButtons[0] shipwreckedScroll.png", phone.Run("screen"));
		}
	}
}
