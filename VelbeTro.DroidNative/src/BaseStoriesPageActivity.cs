using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using ICSharpCode.SharpZipLib.Zip;
using VelbeTro.Globals;

namespace VelbeTro.DroidNative
{
	/// <summary>
	/// The stories of one group as buy buttons on a carousel, with the donkey prompt, the adventure
	/// tent and home; opens a story from the app, from disk, or after downloading it part by part.
	/// </summary>
	public class BaseStoriesPageActivity : BaseActivity
	{
		/// <summary>
		/// The group shown; set before this activity starts.
		/// </summary>
		public static StoryGroupItem CurrentStoryGroup { get; set; }

		/// <summary>
		/// Set by the adventure tent for the unlocked mystery: the group's first available story
		/// opens as if it were tapped.
		/// </summary>
		public static bool LoadDefaultStory { get; set; }

		protected StoryCarouselNative StoriesCarousel;
		protected SolvaNexNativeImage BackgroundImage;
		protected SolvaNexNativeImage HomeButton;
		protected SolvaNexNativeImage AdventureTentButton;
		protected SolvaNexNativeImage DonkeyButton;
		protected bool isDonkeyPlaying;
		protected FrameLayout SpeechBubbleLayout;
		protected SolvaNexNativeImage SpeechBubbleImage;
		protected DINativeLabel SpeechBubbleLabel;

		protected FrameLayout DownloadOverlay;
		protected DINativeLabel DownloadProgressLabel;

		protected List<BuyButton> BuyButtons;

		#region story layout data

		protected static StoryGroups StoryGroups;
		protected StoryGroup SelectedStoryGroup;

		#endregion

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			StoryGroups = Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.StoryGroups.xml").FromAttributedXml<StoryGroups>() as StoryGroups;
			// The buttons come first, because the carousel is built around them.
			SetStoryGroup(CurrentStoryGroup);
			BuildUI();
			BuildDownloadOverlay();
			WireupEvents();
		}

		protected virtual void BuildUI()
		{
		}

		void BuildDownloadOverlay()
		{
			DownloadOverlay = new FrameLayout(this);
			DownloadOverlay.SetBackgroundColor(Color.ParseColor("#80000000"));
			DownloadOverlay.Visibility = ViewStates.Gone;
			AddChildren(DownloadOverlay);

			DownloadProgressLabel = new DINativeLabel(this) { Text = "Downloading..." };
			DownloadProgressLabel.Gravity = GravityFlags.Center;
			DownloadProgressLabel.SetTextColor(Color.White);
			DownloadOverlay.AddView(DownloadProgressLabel, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
		}

		protected virtual void WireupEvents()
		{
			isDonkeyPlaying = false;
			// The flag blocks overlapping taps while the prompt plays and home music is queued.
			DonkeyButton.Tapped = () =>
			{
				if (isDonkeyPlaying) return;

				isDonkeyPlaying = true;
				SpeechBubbleLayout.Visibility = ViewStates.Visible;

				SoundService.Volume = 1;
				SoundService.Stop();
				BackgroundSoundService.Stop();
				SoundService.SetMediaAsync(Sounds.DonkeyChooseAdventure, true).ContinueWith(t =>
				{
					SoundService.PlayAsync(Sounds.DonkeyChooseAdventure, null);
				});

				// Three seconds after the tap the bubble goes and the home music starts.
				Task.Delay(3000).ContinueWith(t =>
				{
					RunOnUiThread(() => { SpeechBubbleLayout.Visibility = ViewStates.Invisible; });

					SoundService.Stop();
					BackgroundSoundService.Stop();
					SoundService.SetMediaAsync(Sounds.HomePageMusic, true).ContinueWith(t1 =>
					{
						SoundService.PlayAsync(Sounds.HomePageMusic, "");
					});

					isDonkeyPlaying = false;
				});
			};

			HomeButton.Tapped = () =>
			{
				LoadStoriesPage(StoryGroupItem.Babylon);
			};

			AdventureTentButton.Tapped = () =>
			{
				StartActivity(new Intent(this, typeof(AdventureTentPageActivity)));
				Finish();
			};
		}

		void LoadStoriesPage(StoryGroupItem storyGroup)
		{
			CurrentStoryGroup = storyGroup;
			StartActivity(new Intent(this, this.IsPhone() ? typeof(StoriesPagePhoneActivity) : typeof(StoriesPageTabletActivity)));
			Finish();
		}

		protected override void OnStop()
		{
			base.OnStop();
			SoundService.Stop();
			BackgroundSoundService.Stop();
		}

		/// <summary>
		/// Builds one buy button per story in the group. Stories not yet available show a
		/// coming-soon image, and the mystery story shows a mystery scroll until enough lamp points
		/// are earned.
		/// </summary>
		protected virtual void SetStoryGroup(StoryGroupItem storyGroup)
		{
			#region story layout data
			var sg = StoryGroups.FirstOrDefault(g => g.Id == storyGroup);
			SelectedStoryGroup = sg;
			BuyButtons = new List<BuyButton>();

			foreach (var story in sg.Stories)
			{
				var imageName = story.Available ? story.StoryScrollImage : "postRightComingSoon.png";
				var hasPointsForMystery = UserSettings.SharedInstance.OilLampPoints >= Common.MysteryAdventurePointsRequired;
				if (story.Name == "Shipwrecked" && !hasPointsForMystery)
				{
					imageName = "mysteryScroll.png";
				}

				var buyButton = new BuyButton(this)
				{
					Story = story,
					ImageName = imageName,
				};

				buyButton.Tapped = () =>
				{
					// Stories already recorded as downloads, or embedded, open directly; anything
					// else must pass the parental gate first.
					if (UserSettings.SharedInstance.StoryDownloads.FirstOrDefault(s => s.Name.Equals(story.Name)) != null
						|| story.IsEmbedded)
					{
						buyButton.BuyProduct();
						return;
					}
					buyButton.ShowParentalGate();
				};
				buyButton.BuyProduct = () => StoryButtonTapped(buyButton);
				BuyButtons.Add(buyButton);
			}

			if (StoriesCarousel != null)
			{
				StoriesCarousel.Buttons = BuyButtons;
				StoriesCarousel.ReloadData();
			}
			#endregion
		}

		/// <summary>
		/// Opens the tapped story: embedded stories load from resources, owned stories load from
		/// disk or finish downloading first, and other stories start a fresh download. Unavailable
		/// stories, and the mystery story without enough lamp points, do nothing.
		/// </summary>
		protected void StoryButtonTapped(BuyButton button)
		{
			var story = SelectedStoryGroup.Stories.FirstOrDefault(s => s.Id == button.Story.Id);
			if (story == null || !story.Available)
			{
				return;
			}

			if (story.IsEmbedded)
			{
				StoryGemstoneAdventurePageActivity.SelectedBook = Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.Jonah.Book.xml").FromAttributedXml<Book>() as Book;
				StoryGemstoneAdventurePageActivity.SelectedStory = story;
				StartActivity(new Intent(this, typeof(StoryGemstoneAdventurePageActivity)));
				Finish();
				return;
			}

			var storyBookPath = Path.Combine(FileSystem.StoriesPath, Path.GetFileNameWithoutExtension(story.AndroidBookLocation), "Book.xml");
			var downloaded = UserSettings.SharedInstance.StoryDownloads.FirstOrDefault(s => s.Name.Equals(story.Name)) != null;
			if (downloaded && FileSystem.FileExists(storyBookPath))
			{
				LoadStory(storyBookPath, story);
				return;
			}

			// Mirrors the check in SetStoryGroup that shows the mystery scroll, so a locked mystery
			// story cannot be downloaded.
			var hasPointsForMystery = UserSettings.SharedInstance.OilLampPoints >= Common.MysteryAdventurePointsRequired;
			if (!downloaded && story.Name == "Shipwrecked" && !hasPointsForMystery)
			{
				return;
			}

			// Owned but no book on disk means an earlier download or extraction stopped partway,
			// so DownloadStory resumes it.
			Task.Run(() => DownloadStory(story)).ContinueWith(t =>
			{
				if (t.Exception == null)
				{
					LoadStory(storyBookPath, story);
				}
			});
		}

		/// <summary>
		/// Reads the book and opens it: a book with gems as the gem adventure, except the named
		/// stories, which like books without gems open as the story carousel. An unreadable book
		/// does nothing.
		/// </summary>
		protected void LoadStory(string bookPath, Story story)
		{
			RunOnUiThread(() =>
			{
				Book book = null;
				try
				{
					book = FileSystem.FileReadText(bookPath).FromAttributedXml<Book>() as Book;
				}
				catch (Exception)
				{
					book = null;
				}

				if (book == null)
					return;

				if (book.Gem > 0 && !story.Name.Equals("FacingTheGiant") && !story.Name.Equals("TheGreatFlood") && !story.Name.Equals("EscapeFromEgypt") && !story.Name.Equals("Shipwrecked") && !story.Name.Equals("PathToFreedom"))
				{
					StoryGemstoneAdventurePageActivity.SelectedBook = book;
					StoryGemstoneAdventurePageActivity.SelectedStory = story;
					StartActivity(new Intent(this, typeof(StoryGemstoneAdventurePageActivity)));
				}
				else
				{
					StoryCarouselPageActivity.SelectedBook = book;
					StoryCarouselPageActivity.SelectedStory = story;
					StoryCarouselPageActivity.CurrentStoryGroup = CurrentStoryGroup;
					SoundService.Stop();
					BackgroundSoundService.Stop();
					StartActivity(new Intent(this, typeof(StoryCarouselPageActivity)));
				}
				Finish();
			});
		}

		/// <summary>
		/// Downloads a story package part by part from blob storage, appending each part to one zip
		/// in temp files, then extracts it into the stories folder. Progress is saved after every
		/// part, so a later call resumes after the last completed part. Failures rethrow after
		/// briefly showing a message.
		/// </summary>
		void DownloadStory(Story story)
		{
			var nextPart = 1;

			var downloadSettings = UserSettings.SharedInstance.StoryDownloads.FirstOrDefault(s => s.Name.Equals(story.Name));
			if (downloadSettings != null)
			{
				nextPart = downloadSettings.LastCompletedDownloadPart + 1;
			}
			else
			{
				downloadSettings = new StoryDownload()
				{
					Name = story.Name,
					DownloadParts = story.AndroidDownloadParts,
					DownloadStarted = DateTime.UtcNow,
				};
				// Saved before any bytes arrive, so later taps resume rather than restart.
				UserSettings.SharedInstance.StoryDownloads.Add(downloadSettings);
				UserSettings.Save();
			}

			ShowProgress("Downloading...");

			var downloadedStoryZipPath = FileSystem.TempFilesPath + "/" + Path.GetFileName(story.AndroidBookLocation);
			try
			{
				var fs = new AzureBlobFileSystem(Azure.StorageAccountName, Azure.StorageAccessKey);
				// A missing part ends the loop as if the download were complete.
				for (; nextPart <= story.AndroidDownloadParts; nextPart++)
				{
					// Blob names carry a three-digit part suffix, e.g. part 7 of "X.zip" is "X.zip.007".
					var blobFileName = String.Format("{0}.{1:000}", story.AndroidBookLocation, nextPart);
					if (!fs.FileExists(blobFileName))
						break;

					FileSystem.AppendFileBytes(downloadedStoryZipPath, fs.FileReadBytes(blobFileName, false), false);
					downloadSettings.LastCompletedDownloadPart = nextPart;
					UserSettings.Save();

					var downloadPercent = (double)nextPart / story.AndroidDownloadParts;
					ShowProgress("Downloading... " + (downloadPercent * 100).ToString("0.00") + "%");
				}
			}
			catch (Exception)
			{
				Fail("Receiving Failed!");
				throw;
			}

			downloadSettings.DownloadComplete = true;
			downloadSettings.DownloadCompleted = DateTime.UtcNow;
			UserSettings.Save();

			var destination = Path.Combine(FileSystem.StoriesPath, Path.GetFileNameWithoutExtension(story.AndroidBookLocation));
			FileSystem.DirectoryCreate(destination);
			ShowProgress("Extracting...");
			try
			{
				new FastZip().ExtractZip(FileSystem.GetRealPath(downloadedStoryZipPath), FileSystem.GetRealPath(destination), null);
			}
			catch (Exception)
			{
				Fail("Extracting Failed!");
				throw;
			}

			downloadSettings.ExtractionComplete = true;
			UserSettings.Save();
			ShowProgress("Done!");
		}

		void ShowProgress(string text)
		{
			RunOnUiThread(() =>
			{
				DownloadProgressLabel.Text = text;
				DownloadOverlay.Visibility = ViewStates.Visible;
			});
		}

		/// <summary>
		/// Shows the failure for two seconds, then hides the overlay.
		/// </summary>
		void Fail(string text)
		{
			ShowProgress(text);
			Task.Delay(2000).ContinueWith(t => RunOnUiThread(() => { DownloadOverlay.Visibility = ViewStates.Gone; }));
		}
	}
}
