using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Phone;
using Android.Support.V4.View;
using VelbeTro.DroidNative;
using VelbeTro.Globals;
using Xunit;

namespace VelbeTro.Tests
{
	/// <summary>The Android part's story flows, each from its launcher on the stand-in phone.</summary>
	public class AndroidFlowTests : IDisposable
	{
		/// <summary>
		/// A new temporary folder per test instance; tests treat its files subfolder as the app's
		/// storage, writing settings, Temp and Stories there.
		/// </summary>
		readonly string data = Directory.CreateTempSubdirectory().FullName;
		readonly Phone phone;

		public AndroidFlowTests()
		{
			phone = new Phone(data);
			UserSettings.SharedInstance = null;
			// The Babylon group is what most tests expect on the stories page; a test that
			// switches groups does so by setting this again.
			BaseStoriesPageActivity.CurrentStoryGroup = StoryGroupItem.Babylon;
		}

		public void Dispose()
		{
			BaseActivity.PurchaseManager = null;
			UserSettings.FileSystem = null;
			UserSettings.SharedInstance = null;
		}

		/// <summary>Saved progress the app reads at start.</summary>
		void Saved(int points, string states = "", string downloads = "")
		{
			Directory.CreateDirectory(Path.Combine(data, "files"));
			// states and downloads are pasted raw inside the JSON arrays, so callers pass
			// comma-joined objects. Saved(5000, "{\"Name\":\"SwallowedByAFish\"}") writes
			// {"OilLampPoints":5000,"StoryStates":[{"Name":"SwallowedByAFish"}],"StoryDownloads":[],"PurchasedProducts":[]}.
			File.WriteAllText(Path.Combine(data, "files", "UserSettings.settings"),
				"{\"OilLampPoints\":" + points + ",\"StoryStates\":[" + states + "],\"StoryDownloads\":[" + downloads + "],\"PurchasedProducts\":[]}");
		}

		string Launch(params string[] commands)
		{
			// Each call starts the launcher again on the same phone and returns the start's
			// output, every command's output and a final screen dump, so assertions can match log
			// lines as well as what is on screen.
			var output = phone.Start(new Intent(null, Phone.FindLauncher()));
			foreach (var command in commands)
				output += phone.Send(command);
			return output + phone.Send("screen");
		}

		string AnswerGate()
		{
			var gate = Regex.Match(phone.Screen(), @"What is (\d+) x (\d+)\?");
			// For "What is 6 x 7?" this sends "answer 42"; with no question on screen int.Parse
			// gets an empty string and throws FormatException.
			return phone.Send("answer " + int.Parse(gate.Groups[1].Value) * int.Parse(gate.Groups[2].Value)) + phone.Send("screen");
		}

		static StoryDownload Download(string name)
		{
			// Single throws unless exactly one download has that name.
			return UserSettings.SharedInstance.StoryDownloads.Single(d => d.Name == name);
		}

		/// <summary>The ThrownToTheLions zip (the Jonah book without gems, and its cover), uploaded in three parts.</summary>
		static byte[] PublishLions()
		{
			var zip = new MemoryStream();
			using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
			{
				using (var book = new StreamWriter(archive.CreateEntry("Book.xml").Open()))
					book.Write(Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.Jonah.Book.xml").Replace("Gem=\"1\"", "Gem=\"0\""));
				using (var cover = new StreamWriter(archive.CreateEntry("jonahCover.jpg").Open()))
					cover.Write("cover");
			}
			// The archive writes its central directory when disposed, so the bytes are taken only
			// after the using block.
			var bytes = zip.ToArray();
			var blobs = new AzureBlobFileSystem(Azure.StorageAccountName, Azure.StorageAccessKey);
			// size is a third rounded up by one, so three parts always cover every byte: 1000
			// bytes give size 334 and parts of 334, 334 and 332 bytes, named .001 to .003.
			var size = bytes.Length / 3 + 1;
			for (int part = 0; part < 3; part++)
				blobs.FileWriteBytes(string.Format("stories/ThrownToTheLions.zip.{0:000}", part + 1), bytes.Skip(part * size).Take(size).ToArray(), false);
			// The first part is returned so the resume test can place it as the already-downloaded
			// file.
			return bytes.Take(size).ToArray();
		}

		[Fact]
		public void StoriesPageShowsTheGroupWithDonkeyAndOpensTheBuyPage()
		{
			var screen = Launch("tap DonkeyButton");
			Assert.Contains("Activity: StoriesPageTabletActivity", screen);
			Assert.Contains("MyImageView - swallowedbyafishscroll", screen);
			Assert.Contains("sound: play donkey1.m4a", screen);
			Assert.Contains("SpeechBubbleLabel Choose Your \\nAdventure!", screen);
			// After the speech bubble's wait the map music is expected to start and the bubble to
			// be gone.
			Assert.Contains("sound: play adventureMapsMusic.m4a", phone.Send("wait 3.2"));
			Assert.DoesNotContain("SpeechBubbleLabel", phone.Send("screen"));

			phone.Send("tap BuyAdventuresButton");
			Assert.Contains("Activity: BuyAdventurePageActivity", phone.Send("screen"));
		}

		[Fact]
		public void EmbeddedStoryGoesFromTheGemstoneThroughTextPagesToTheScroll()
		{
			var screen = Launch("tap swallowedbyafishscroll", "tap DonkeyButton");
			Assert.Contains("GemImage jonahgem", screen);
			Assert.Contains("SpeechBubbleLabel May Your Faith Be", screen);
			Assert.Contains("sound: play donkey2.m4a", screen);

			// A second launch in the same test goes from the cover through the text pages to the
			// ark.
			screen = Launch("tap swallowedbyafishscroll", "tap RightSpearButton", "tap RightSpearButton", "tap VoiceButton", "tap RightSpearButton", "tap ArkImage");
			Assert.Contains("sound: play jonah1.m4a", screen);
			Assert.Contains("ArkTextLabel You found the golden ark!", screen);
			Assert.Contains("PagePartLabel PART TWO", screen);

			screen = phone.Send("swipe left") + phone.Send("swipe left") + phone.Send("tap DonkeyButton") + phone.Send("tap ScrollImage") + phone.Send("swipe left") + phone.Send("screen");
			Assert.Contains("sound: play donkey4.m4a", screen);
			Assert.Contains("Activity: AdventureScrollPageActivity", screen);
			Assert.Contains("DINativeLabel - Nineveh was the great city", screen);
			Assert.Contains("SolvaNexNativeImage - nineveh", screen);
			screen = phone.Send("tap CloseButton") + phone.Send("screen");
			Assert.Contains("EndOfPartLabel End of Part", screen);
		}

		[Fact]
		public void QuizStaysOnAWrongAnswerAndPaysOnceOnTheStoriesPage()
		{
			// Two runs: the second finds points still at 1000, so a completed quiz pays only once;
			// the wrong answer To Egypt is tapped first and must keep the question up.
			foreach (var run in new[] { 1, 2 })
			{
				var screen = Launch("tap swallowedbyafishscroll", "tap RightSpearButton", "swipe left", "swipe left", "swipe left", "swipe left", "swipe left", "tap HeartImage", "tap TabletImage", "tap To Egypt");
				Assert.Contains("sound: play heartSound.m4a", screen);
				Assert.Contains("QuestionLabel Where did God send Jonah?", screen);
				screen = phone.Send("tap To Nineveh") + phone.Send("tap A great fish") + phone.Send("tap Three") + phone.Send("screen");
				Assert.Contains("Activity: StoriesPageTabletActivity", screen);
				Assert.Equal(1000, UserSettings.SharedInstance.OilLampPoints);
				Assert.True(UserSettings.SharedInstance.StoryStates.Single().CompletedQuiz);
			}
		}

		[Fact]
		public void TentShowsPointsAndGemsAndUnlocksTheMysteryAtFiveThousand()
		{
			// 5000 points with only SwallowedByAFish in the states must show Zebulun's gem but not
			// Gad's.
			Saved(5000, "{\"Name\":\"SwallowedByAFish\"}");
			var screen = Launch("tap AdventureTentButton");
			Assert.Contains("OilLampPointsLabel 5000 Points", screen);
			Assert.Contains("ZebulunImage zebulun", screen);
			Assert.DoesNotContain("GadImage", screen);

			screen = phone.Send("tap QuestionsMark1") + phone.Send("screen");
			Assert.Contains("MyImageView - shipwreckedscroll", screen);
			Assert.Contains("Prompt: Ask a grown-up", screen);
			phone.Send("back");
			phone.Send("tap AdventureTentButton");
			Assert.Contains("Activity: StoriesPageTabletActivity", phone.Send("tap HomeButton") + phone.Send("screen"));
		}

		[Fact]
		public void OtherStoryDownloadsPartByPartBehindTheGateAndOpensFromDisk()
		{
			PublishLions();
			// The first open shows the gate; answering it downloads all three parts, extracts them
			// and shows the book, and the second open needs no gate.
			Launch("swipe left", "tap throwntothelionsscroll");
			Assert.Contains("PageImage jonahCover.jpg", AnswerGate());
			Assert.True(Download("ThrownToTheLions").ExtractionComplete);
			Assert.Equal(3, Download("ThrownToTheLions").LastCompletedDownloadPart);

			var screen = Launch("swipe left", "tap throwntothelionsscroll");
			Assert.DoesNotContain("Prompt", screen);
			Assert.Contains("PageImage jonahCover.jpg", screen);
			Assert.Contains("Activity: StoriesPageTabletActivity", phone.Send("tap BackButton") + phone.Send("screen"));
		}

		[Fact]
		public void DownloadResumesAfterTheLastSavedPartAndShowsAFailedExtraction()
		{
			var first = PublishLions();
			// With part 1 saved as completed and that part already in Temp, the download is
			// expected to fetch the rest and open the book.
			Saved(0, "", "{\"Name\":\"ThrownToTheLions\",\"LastCompletedDownloadPart\":1}");
			Directory.CreateDirectory(Path.Combine(data, "files", "Temp"));
			File.WriteAllBytes(Path.Combine(data, "files", "Temp", "ThrownToTheLions.zip"), first);
			Assert.Contains("PageImage jonahCover.jpg", Launch("swipe left", "tap throwntothelionsscroll"));

			// Removing the extracted stories and corrupting the temp zip makes the next open
			// extract again and show the failure label.
			Directory.Delete(Path.Combine(data, "files", "Stories"), true);
			File.WriteAllText(Path.Combine(data, "files", "Temp", "ThrownToTheLions.zip"), "not a zip");
			Assert.Contains("DownloadProgressLabel Extracting Failed!", Launch("swipe left", "tap throwntothelionsscroll"));
		}

		[Fact]
		public void StoryOpensInTheActivityOfItsKindAndTheMysteryStaysHiddenBelowFiveThousand()
		{
			var book = Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.Jonah.Book.xml");
			foreach (var name in new[] { "ThrownToTheLions", "FacingTheGiant" })
			{
				Directory.CreateDirectory(Path.Combine(data, "files", "Stories", name));
				File.WriteAllText(Path.Combine(data, "files", "Stories", name, "Book.xml"), book);
			}
			// Both names are saved as downloads with a book already in Stories, so they open from
			// disk; 4000 points is below the 5000 the mystery story needs.
			Saved(4000, "", "{\"Name\":\"ThrownToTheLions\"},{\"Name\":\"FacingTheGiant\"}");
			Assert.Contains("Activity: StoryGemstoneAdventurePageActivity", Launch("swipe left", "tap throwntothelionsscroll"));

			BaseStoriesPageActivity.CurrentStoryGroup = StoryGroupItem.BibleHeroes;
			Assert.Contains("Activity: StoryCarouselPageActivity", Launch("tap facingthegiantscroll"));

			BaseStoriesPageActivity.CurrentStoryGroup = StoryGroupItem.Rome;
			Assert.Contains("MyImageView - mysteryscroll", Launch());
			BaseStoriesPageActivity.CurrentStoryGroup = StoryGroupItem.Babylon;
			Assert.Contains("MyImageView - postrightcomingsoon", Launch("swipe left", "swipe left"));
		}

		[Fact]
		public void PageChangeActivatesThePageAndDeactivatesItsNeighbours()
		{
			Launch("tap swallowedbyafishscroll", "tap RightSpearButton");
			var pager = (ViewPager)ActivityThread.Top.ContentView;
			// The pager's pages are found by their index as tag: 0 is the cover and 5 the heart
			// page reached after five swipes. Leaving a page must stop its sound, and returning to
			// the cover must restart its music.
			var cover = (BaseStoryPageView)pager.FindViewWithTag(0);
			Assert.True(cover.BackgroundSoundService.IsPlaying);
			phone.Send("swipe left");
			Assert.False(cover.BackgroundSoundService.IsPlaying);
			Assert.Contains("sound: play adventureCoverMusic.m4a", phone.Send("swipe right"));

			foreach (var page in Enumerable.Range(1, 5))
				phone.Send("swipe left");
			phone.Send("tap HeartImage");
			var heart = (BaseStoryPageView)pager.FindViewWithTag(5);
			Assert.True(heart.SoundService.IsPlaying);
			phone.Send("swipe right");
			Assert.False(heart.SoundService.IsPlaying);
		}
	}
}
