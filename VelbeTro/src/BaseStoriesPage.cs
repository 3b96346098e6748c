/*
 * Lets the user pick a story from a story group, fetch it when needed and open it. Initialise
 * loads the story groups from embedded XML into a static field shared by every instance, builds
 * the page through the virtual BuildUI, adds a hidden download overlay and wires the taps.
 * SetStoryGroup turns each story into a buy button whose tap leads to StoryButtonTapped. That
 * method opens an embedded book, loads one already on disk, or runs DownloadStory before LoadStory
 * picks the target page. On Android pages are pushed onto the stack; elsewhere they are pushed
 * modally.
 */
using System;
using System.Threading.Tasks;
using VelbeTro.Controls;
using VelbeTro.Globals;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.IO;
using XLabs.Platform.Device;
using System.Collections.Generic;
using System.Linq;
using XLabs.Platform.Services.Media;
using Newtonsoft.Json.Linq;

namespace VelbeTro
{
    public class BaseStoriesPage : BasePage
    {
        /// <summary>
        /// Read by OnAppearing: on Android, while this stays false, each appearance reruns
        /// Initialise and rebuilds the whole page.
        /// </summary>
        public bool HasBuiltUI = false;

        protected StoryCarousel StoriesCarousel;
        AbsoluteLayout _mainLayout;
        protected AbsoluteLayout MainLayout
        {
            get { return _mainLayout; }
            set { _mainLayout = value; }
        }

        protected SolvaNexImage BackgroundImage;
        protected SolvaNexImage HomeButton;
        protected SolvaNexImage AdventureTentButton;
        protected SolvaNexImage DonkeyButton;
        /// <summary>
        /// Set while the donkey clip and its three-second follow-up run, so further taps are
        /// ignored until it is cleared.
        /// </summary>
        protected bool isDonkeyPlaying;
        protected AbsoluteLayout SpeechBubbleLayout;
        protected SolvaNexImage SpeechBubbleImage;
        protected Label SpeechBubbleLabel;

        /// <summary>
        /// The overlay tree built by BuildDownloadOverlay; it stays at opacity 0 until
        /// DownloadStory shows progress on it.
        /// </summary>
        protected AbsoluteLayout DownloadOverlay;
        protected BoxView DownloadOverlayBox;
        protected AbsoluteLayout DownloadBox;
        protected ProgressBar DownloadProgress;
        protected Label DownloadProgressLabel;
        protected Button PauseResumeDownload;

        protected List<BuyButton> BuyButtons;

        #region story layout data

        /// <summary>
        /// Static, so one copy is shared by every stories page; each Initialise reloads it from the
        /// embedded XML.
        /// </summary>
        protected static StoryGroups StoryGroups;
        /// <summary>
        /// Set by SetStoryGroup; StoryButtonTapped looks stories up in it by Id, so it must be set
        /// before any buy button is tapped.
        /// </summary>
        protected StoryGroup SelectedStoryGroup;

        #endregion

        /// <summary>
        /// Runs on the main thread because callers reach it from task continuations. A book that
        /// cannot be read or parsed ends up null, and the method returns without navigating.
        /// </summary>
        protected void LoadStory(string bookPath, Story story)
        {
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    Book book = null;
                    try
                    {
                        book = FileSystem.FileReadText(bookPath).FromAttributedXml<Book>() as Book;
                    }
                    catch (Exception err)
                    {
                        book = null;
                    }

                    if (book == null)
                        return;

                    // Books with Gem above zero open the gemstone adventure page, except the five
                    // named stories, which take the carousel path whatever their Gem value.
                    if (book.Gem > 0 && !story.Name.Equals("FacingTheGiant") && !story.Name.Equals("TheGreatFlood") && !story.Name.Equals("EscapeFromEgypt") && !story.Name.Equals("Shipwrecked") && !story.Name.Equals("PathToFreedom"))
                    {
                        if (TargetPlatform == TargetPlatform.Android)
                        {
                            // On Android, when the page we came from already shows this story,
                            // going back to it replaces pushing a new one, keeping the stack from
                            // growing on back-and-forth.
                            if(PreviousPage is StoryGemstoneAdventurePage && story.Name.Equals(((StoryGemstoneAdventurePage)PreviousPage).SelectedStory.Name))
                            {
                                Navigation.PopAsync();
                                return;
                            }
                            var page = new StoryGemstoneAdventurePage(book, story) { PreviousPage = this };
                            Navigation.PushAsync(page);
                        }
                        else
                        {
                            var page = new StoryGemstoneAdventurePage(book, story) { PreviousPage = this };
                            Navigation.PushModalAsync(page);
                        }
                    }
                    else
                    {
                        if (TargetPlatform == TargetPlatform.Android)
                        {
                            // Same pop-instead-of-push rule as above, for the carousel page; the
                            // null-conditional keeps a previous carousel with no selected story
                            // from throwing.
                            if(PreviousPage is StoryCarouselPage && story.Name.Equals(((StoryCarouselPage)PreviousPage).SelectedStory?.Name))
                            {
                                Navigation.PopAsync();
                                return;
                            }

                            var page = new StoryCarouselPage(book, story, CurrentStoryGroup) { PreviousPage = this, CurrentStoryGroup = CurrentStoryGroup };
                            // Both sound players are stopped before navigating, so this page's
                            // sounds end before the story page appears.
                            BasePage.SoundService.Stop();
                            BasePage.BackgroundSoundService.Stop();
                            Navigation.PushAsync(page);
                        }
                        else
                        {
                            var page = new StoryCarouselPage(book, story, CurrentStoryGroup) { PreviousPage = this, CurrentStoryGroup = CurrentStoryGroup };
                            BasePage.SoundService.Stop();
                            BasePage.BackgroundSoundService.Stop();
                            Navigation.PushModalAsync(page);
                        }
                    }
                });
        }

        /// <summary>
        /// Initialise runs before CurrentStoryGroup is assigned, so BuildUI and WireupEvents see it
        /// unset.
        /// </summary>
        public BaseStoriesPage(StoryGroupItem storyGroup)
        {
            Initialise();
            CurrentStoryGroup = storyGroup;
        }

        public StoryGroupItem CurrentStoryGroup { get; set; }
        public BaseStoriesPage()
        {
            Initialise();
        }

        public bool LoadDefaultStory { get; set; }


        /// <summary>
        /// Order matters: BuildUI adds its controls before BuildDownloadOverlay, so the overlay is
        /// the last child of the main layout and draws over them. WireupEvents comes last because
        /// it uses the controls BuildUI created.
        /// </summary>
        private void Initialise()
        {

            StoryGroups = (
                 Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.StoryGroups.xml")
                ).FromAttributedXml<StoryGroups>() as StoryGroups;


            _mainLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Fill };

            BuildUI();
            BuildDownloadOverlay();
            Content = _mainLayout;
            WireupEvents();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (TargetPlatform == TargetPlatform.Android && !HasBuiltUI)
                Initialise();
        }

        /// <summary>
        /// Empty hook; subclasses create their controls here and add them to MainLayout.
        /// </summary>
        protected virtual void BuildUI()
        {
        }

        /// <summary>
        /// Bounds are proportional because of AbsoluteLayoutFlags.All. The overlay and its dimming
        /// box cover the whole page, and the white box at (.5, .52, .8, .25) is centred
        /// horizontally, 80% wide, 25% tall and set slightly below the middle.
        /// </summary>
        private void BuildDownloadOverlay()
        {
            DownloadOverlay = new AbsoluteLayout
            {
                Opacity = 0
            };
            AbsoluteLayout.SetLayoutFlags(DownloadOverlay, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(DownloadOverlay, new Rectangle(0, 0, 1, 1));
            _mainLayout.Children.Add(DownloadOverlay);
            {
                DownloadOverlayBox = new BoxView
                {
                    BackgroundColor = Color.Black,
                    Opacity = .5f
                };
                AbsoluteLayout.SetLayoutFlags(DownloadOverlayBox, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(DownloadOverlayBox, new Rectangle(0, 0, 1, 1));
                DownloadOverlay.Children.Add(DownloadOverlayBox);

                DownloadBox = new AbsoluteLayout
                {
                    BackgroundColor = Color.White
                };
                AbsoluteLayout.SetLayoutFlags(DownloadBox, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(DownloadBox, new Rectangle(.5, .52, .8, .25));
                DownloadOverlay.Children.Add(DownloadBox);
                {
                    DownloadProgress = new ProgressBar()
                    {
                        BackgroundColor = Color.White,
                        Progress = 0,
                    };
                    AbsoluteLayout.SetLayoutFlags(DownloadProgress, AbsoluteLayoutFlags.All);
                    // Added to DownloadBox, so these proportions are of the white box, not the
                    // page: the bar takes 95% of its width.
                    AbsoluteLayout.SetLayoutBounds(DownloadProgress, new Rectangle(.5, .52, .95, .25));
                    DownloadBox.Children.Add(DownloadProgress);

                    DownloadProgressLabel = new Label()
                    {
                        TextColor = Color.Blue,
                        XAlign = TextAlignment.Center,
                        YAlign = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Text = "Downloading..."
                    };

                    AbsoluteLayout.SetLayoutFlags(DownloadProgressLabel, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DownloadProgressLabel, new Rectangle(.5, .75, .5, .25));
                    DownloadBox.Children.Add(DownloadProgressLabel);

                    PauseResumeDownload = new Button
                    {
                        TextColor = Color.Blue,
                        BorderWidth = 1,
                        BorderColor = Color.Blue,
                        Opacity = 0,
                        Text = "Pause"
                    };


                    AbsoluteLayout.SetLayoutFlags(PauseResumeDownload, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(PauseResumeDownload, new Rectangle(.73, .52, .1, .05));
                    DownloadBox.Children.Add(PauseResumeDownload);
                }
            }
        }

        /// <summary>
        /// Dereferences DonkeyButton, SpeechBubbleLayout and AdventureTentButton without null
        /// checks, so BuildUI must create them; HomeButton is optional.
        /// </summary>
        protected virtual void WireupEvents()
        {
            isDonkeyPlaying = false;
            DonkeyButton.Tapped = () =>
                 {
                     // Re-entry guard: the flag is cleared only in the three-second follow-up
                     // below.
                     if (isDonkeyPlaying) return;

                     isDonkeyPlaying = true;
                     SpeechBubbleLayout.Opacity = 1;

                     SoundService.Volume = 1;
                     SoundService.Stop();
                     BackgroundSoundService.Stop();

                     // Media is set before playing; once playback finishes, the bubble fades out
                     // over 300 ms on the main thread.
                     SoundService.SetMediaAsync(Sounds.DonkeyChooseAdventure).ContinueWith(
                         t =>
                         {
                             SoundService.PlayAsync(Sounds.DonkeyChooseAdventure, null).ContinueWith(
                                 t2 =>
                                 {
                                     Device.BeginInvokeOnMainThread(() => SpeechBubbleLayout.FadeTo(0, 300, Easing.Linear));
                                 });
                         });

                     if (TargetPlatform == TargetPlatform.Android)
                     {

                         // On Android the follow-up runs on a pool thread after three seconds, so
                         // the bubble change is posted to the main thread while the sound calls
                         // run directly.
                         Task.Delay(3000).ContinueWith(
                             t =>
                             {
                                 Device.BeginInvokeOnMainThread(
                                     () =>
                                     {
                                         SpeechBubbleLayout.Opacity = 0;
                                     });

                                 SoundService.Stop();
                                 BackgroundSoundService.Stop();

                                 SoundService.SetMediaAsync(Sounds.HomePageMusic).ContinueWith(
                                     t1 =>
                                     {
                                         if (TargetPlatform == TargetPlatform.Android)
                                         {
                                             SoundService.PlayAsync(Sounds.HomePageMusic, "");
                                         }
                                         else
                                         {
                                             SoundService.PlayAsync(Sounds.HomePageMusic, null);
                                         }
                                     });

                                 // Cleared without waiting for the home music, since the
                                 // SetMediaAsync continuation runs later.
                                 isDonkeyPlaying = false;
                             });
                     }
                     else
                     {
                         // Elsewhere a main-thread timer waits three seconds before switching to
                         // home music, so the bubble is drawn meanwhile.
                         Device.StartTimer(TimeSpan.FromMilliseconds(3000), () =>
                         {
                             // A page left meanwhile is gone: its sounds are not touched.
                             if (_disposed)
                                 return false;

                             SpeechBubbleLayout.Opacity = 0;

                             SoundService.Stop();
                             BackgroundSoundService.Stop();

                             SoundService.SetMediaAsync(Sounds.HomePageMusic).ContinueWith(
                                 t1 =>
                                 {
                                     if (TargetPlatform == TargetPlatform.Android)
                                     {
                                         SoundService.PlayAsync(Sounds.HomePageMusic, "");
                                     }
                                     else
                                     {
                                         SoundService.PlayAsync(Sounds.HomePageMusic, null);
                                     }
                                 });

                             isDonkeyPlaying = false;
                             // Returning false makes the timer fire only once.
                             return false;
                         });
                     }
                 };

            if (HomeButton != null)
            {
                HomeButton.Tapped = () =>
                {
                    // The home button goes to the Babylon group whatever group this page shows.
                    LoadStoriesPage(StoryGroupItem.Babylon);

                };
            }

            AdventureTentButton.Tapped = () =>
            {
                if (TargetPlatform == TargetPlatform.Android)
                {
                    // Same pop-instead-of-push rule: any AdventureTentPage directly behind this
                    // page is returned to, with no check of its content.
                    if (PreviousPage is AdventureTentPage)
                    {
                        Navigation.PopAsync();
                        return;
                    }
                    var page = new AdventureTentPage { PreviousPage = this };
                    Navigation.PushAsync(page);
                }
                else
                {
                    var page = new AdventureTentPage { PreviousPage = this };
                    Navigation.PushModalAsync(page);
                }
            };
        }

        /// <summary>
        /// Chooses the phone or tablet stories page from Device.Idiom. On Android, a previous page
        /// of the same type is popped back to instead of pushing a new one, so the storyGroup
        /// argument is not applied in that case.
        /// </summary>
        void LoadStoriesPage(StoryGroupItem storyGroup)
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                if (TargetPlatform == TargetPlatform.Android)
                {
                    if(PreviousPage is StoriesPagePhone)
                    {
                        Navigation.PopAsync();
                        return;
                    }
                    var page = new StoriesPagePhone(storyGroup) { PreviousPage = this };
                    Navigation.PushAsync(page);
                }
                else
                {
                    var page = new StoriesPagePhone(storyGroup) { PreviousPage = this };
                    Navigation.PushModalAsync(page);
                }
            }
            else
            {
                if (TargetPlatform == TargetPlatform.Android)
                {
                    if (PreviousPage is StoriesPageTablet)
                    {
                        Navigation.PopAsync();
                        return;
                    }
                    var page = new StoriesPageTablet(storyGroup) { PreviousPage = this, CurrentStoryGroup = storyGroup };
                    Navigation.PushAsync(page);
                }
                else
                {
                    var page = new StoriesPageTablet(storyGroup) { PreviousPage = this, CurrentStoryGroup = storyGroup };
                    Navigation.PushModalAsync(page);
                }
            }
        }

        /// <summary>
        /// Precondition: storyGroup must match an Id in StoryGroups, since a miss leaves sg null
        /// and the loop throws.
        /// </summary>
        protected virtual void SetStoryGroup(StoryGroupItem storyGroup)
        {
            #region story layout data
            var sg = StoryGroups.FirstOrDefault(g => g.Id == storyGroup);
            SelectedStoryGroup = sg;
            BuyButtons = new List<BuyButton>();

            foreach (var story in sg.Stories)
            {

                // Image choice: unavailable stories show the coming-soon scroll, and Shipwrecked
                // shows the mystery scroll whenever OilLampPoints is below the required amount,
                // even when available.
                var imageName = story.Available ? story.StoryScrollImage : "postRightComingSoon.png";
                var hasPointsForMystery = UserSettings.SharedInstance.OilLampPoints >= Common.MysteryAdventurePointsRequired;
                if (story.Name == "Shipwrecked" && !hasPointsForMystery)
                {
                    imageName = "mysteryScroll.png";
                }

                var buyButton = new BuyButton
                {
                    Story = story,
                    ImageName = imageName,
                };

                // Stories already recorded as downloaded, or embedded, go straight to BuyProduct.
                // Others go through the parental gate first, and nothing happens if no gate
                // handler is set.
                buyButton.Tapped = () =>
                {
                    if (UserSettings.SharedInstance.StoryDownloads.FirstOrDefault(s => s.Name.Equals(story.Name)) != null
                        || story.IsEmbedded)
                    {
                        if (buyButton.BuyProduct != null)
                            buyButton.BuyProduct();
                        return;
                    }
                    if (buyButton.ShowParentalGate != null)
                        buyButton.ShowParentalGate();
                };
                // The Tapped lambda reads BuyProduct at tap time, so setting it after Tapped still
                // takes effect.
                buyButton.BuyProduct = () => StoryButtonTapped(buyButton);
                BuyButtons.Add(buyButton);
            }

            // StoriesCarousel is built by subclasses; when it is absent, the buttons are kept only
            // in BuyButtons.
            if (StoriesCarousel != null)
            {
                StoriesCarousel.Buttons = BuyButtons;
            }

            #endregion
        }


        /// <summary>
        /// Routes a tap by story state: an unavailable story does nothing, an embedded one opens at
        /// once, a recorded download loads or finishes first, and any other story starts a fresh
        /// download.
        /// </summary>
        protected void StoryButtonTapped(BuyButton button)
        {

            var story = SelectedStoryGroup.Stories.FirstOrDefault(s => s.Id == button.Story.Id);

            if (story != null)
            {
                if (!story.Available)
                {
                    return;
                }

                if (story.IsEmbedded)
                {
                    // This branch reads one fixed resource, the Jonah book, for any embedded
                    // story.
                    Book book = (
                        Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.Jonah.Book.xml")
                        ).FromAttributedXml<Book>() as Book;
                    if (TargetPlatform == TargetPlatform.Android)
                    {
                        if(PreviousPage is StoryGemstoneAdventurePage && story.Name.Equals(((StoryGemstoneAdventurePage)PreviousPage).SelectedStory.Name))
                        {
                            Navigation.PopAsync();
                            return;
                        }
                        var page = new StoryGemstoneAdventurePage(book, story) { PreviousPage = this };
                        Navigation.PushAsync(page);
                    }
                    else
                    {
                        var page = new StoryGemstoneAdventurePage(book, story) { PreviousPage = this };
                        Navigation.PushModalAsync(page);
                    }

                    return;
                }

                // A download record can exist while Book.xml is missing, as after an interrupted
                // download or failed extraction; DownloadStory then resumes from the last
                // completed part.
                if (UserSettings.SharedInstance.StoryDownloads.FirstOrDefault(s => s.Name.Equals(story.Name)) != null)
                {
                    // The path is StoriesPath, then the BookLocation file name without extension,
                    // then Book.xml: a location ending Sample.zip gives
                    // StoriesPath/Sample/Book.xml.
                    var storyBookPath = Path.Combine(FileSystem.StoriesPath, Path.GetFileNameWithoutExtension(story.BookLocation), "Book.xml");
                    if (!FileSystem.FileExists(storyBookPath))
                    {
                        // A faulted download task carries its exception here, so LoadStory runs
                        // only after a download and extraction that threw nothing.
                        Task.Run(() => DownloadStory(story)).ContinueWith(
                            t =>
                            {
                                if (t.Exception == null)
                                {
                                    LoadStory(storyBookPath, story);
                                }
                            });
                    }
                    else
                    {
                        LoadStory(storyBookPath, story);
                    }
                    return;
                }
                else
                {

                    var hasPointsForMystery = UserSettings.SharedInstance.OilLampPoints >= Common.MysteryAdventurePointsRequired;
                    // The mystery story stays locked until there are enough oil lamp points; the
                    // tap is ignored, matching the mystery image shown for it.
                    if (story.Name == "Shipwrecked" && !hasPointsForMystery)
                    {
                        return;
                    }

                    var storyBookPath = Path.Combine(FileSystem.StoriesPath, Path.GetFileNameWithoutExtension(story.BookLocation), "Book.xml");
                    Task.Run(() => DownloadStory(story)).ContinueWith(
                        t =>
                        {
                            if (t.Exception == null)
                            {
                                LoadStory(storyBookPath, story);
                            }
                        });
                }
            }
        }    



        /// <summary>
        /// Downloads the story as numbered blob parts appended to one temp zip, saving progress
        /// after each part so a later call resumes, then extracts the zip into the stories folder.
        /// A failure updates the overlay label, hides the overlay after two seconds and rethrows,
        /// so the caller skips LoadStory.
        /// </summary>
        async Task DownloadStory(Story story)
        {
            var nextPart = 1;

            var downloadSettings = 
                UserSettings.SharedInstance.StoryDownloads
                .FirstOrDefault(s => s.Name.Equals(story.Name));

            if (downloadSettings != null)
            {
                // Resume point: with LastCompletedDownloadPart at 2, fetching restarts at part 3
                // and keeps appending to the existing temp file.
                nextPart = downloadSettings.LastCompletedDownloadPart + 1;
            }
            else
            {
                downloadSettings = new StoryDownload()
                {
                    Name = story.Name,
                    DownloadParts = story.DownloadParts,
                    DownloadStarted = DateTime.UtcNow,
                };

                // The record is saved before any part is fetched, so even after a failed first
                // attempt, later taps take the downloaded branch in StoryButtonTapped and resume.
                UserSettings.SharedInstance.StoryDownloads.Add(downloadSettings);
                UserSettings.Save();
            }


            Device.BeginInvokeOnMainThread(() =>
            {
                DownloadProgressLabel.Text = "Downloading...";
                DownloadOverlay.Opacity = 1;
            });

            AzureBlobFileSystem fs = null;

            var downloadedStoryZipPath = FileSystem.TempFilesPath + "/" +
                                         Path.GetFileName(story.BookLocation);

            while (true)
            {
                try
                {

                    // Once every part is in, including a resume whose record already covers all
                    // parts, the loop ends and extraction follows.
                    if (nextPart > story.DownloadParts) break;

                    // Made inside the try: without the server its construction fails as "Receiving Failed!".
                    if (fs == null)
                        fs = new AzureBlobFileSystem(Azure.StorageAccountName, Azure.StorageAccessKey);

                    // Parts carry a three-digit suffix: part 3 of a location ending Sample.zip is
                    // Sample.zip.003.
                    var blobFileName = String.Format("{0}.{1:000}", story.BookLocation, nextPart);
                    // A part absent on the server also ends the loop, and extraction proceeds with
                    // what has been appended so far.
                    if (!fs.FileExists(blobFileName))
                        break;


                    var downloadedPart = fs.FileReadBytes(blobFileName, false);
                    FileSystem.AppendFileBytes(downloadedStoryZipPath, downloadedPart, false);

                    // Recorded only after the bytes are appended, so a failure while fetching a
                    // part makes a resume fetch that part again.
                    downloadSettings.LastCompletedDownloadPart = nextPart;
                    UserSettings.Save();

                    // Example: part 1 of 4 gives 0.25, shown as Downloading... 25.00% with the bar
                    // a quarter full.
                    var downloadPercent = ((double)nextPart / story.DownloadParts);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DownloadProgressLabel.Text = "Downloading... " + (downloadPercent * 100).ToString("0.00") + "%";
                        DownloadProgress.Progress = downloadPercent;
                    });

                    nextPart++;
                }
                catch (Exception err)
                {
                    // The label change and fade are posted to the main thread; the throw below
                    // does not wait for them.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        DownloadProgressLabel.Text = "Receiving Failed!";
                        await Task.Delay(2000);
                        DownloadOverlay.Opacity = 0;
                    });
                    throw err;
                }
            }

            // Marked complete before extraction, and ExtractionComplete is set separately after
            // it, so a failed extraction leaves DownloadComplete true and ExtractionComplete
            // false.
            downloadSettings.DownloadComplete = true;
            downloadSettings.DownloadCompleted = DateTime.UtcNow;
            UserSettings.Save();

            var folderName = Path.GetFileNameWithoutExtension(story.BookLocation);
            var destination = Path.Combine(FileSystem.StoriesPath, folderName);

            FileSystem.DirectoryCreate(destination);

            Device.BeginInvokeOnMainThread(() =>
            {
                DownloadProgressLabel.Text = "Extracting...";
            });

            try
            {
                ZipService.ExtractTo(FileSystem.GetRealPath(downloadedStoryZipPath), FileSystem.GetRealPath(destination));
            }
            catch (Exception err)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DownloadProgressLabel.Text = "Extracting Failed!";
                    await Task.Delay(2000);
                    DownloadOverlay.Opacity = 0;
                });
                throw err;
            }

            downloadSettings.ExtractionComplete = true;
            UserSettings.Save();

            // The overlay is left showing Done! and is not hidden here.
            Device.BeginInvokeOnMainThread(() =>
                            DownloadProgressLabel.Text = "Done!");
        }
    }
}
