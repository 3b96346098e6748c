/*
 * Shows the end-of-story screen: a full-screen background image, a glow view, a donkey image, a
 * hidden speech bubble with a caption, and a right spear image. When the page appears it loads the
 * congratulations sound on the shared background sound service and then plays it. BuildUI lays the
 * views out proportionally inside one AbsoluteLayout and then attaches the tap handlers. Tapping
 * the donkey shows the bubble and plays a voice clip; tapping the spear or the background
 * navigates away, pushing or popping on Android and pushing modally elsewhere. Dispose releases
 * the images and nulls the view fields, and the delayed bubble callbacks check for that null.
 */
using VelbeTro.Controls;
using VelbeTro.Globals;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace VelbeTro
{
    /// <summary>
    /// Story success page.
    /// </summary>
    public class StorySuccessPage : BaseStoryPage
    {
        /// <summary>
        /// BuildUI creates these views and Dispose sets them to null; SpeechBubbleLayout is the one
        /// the delayed callbacks test before touching it.
        /// </summary>
        SolvaNexImage PageImage, DonkeyButton, SpeechBubbleImage, RightSpearButton;
        AbsoluteLayout SpeechBubbleLayout;
        Label SpeechBubbleLabel;
        GlowView flowFrame;

        /// <summary>
        /// Initializes a new instance of the <see cref="VelbeTro.StorySuccessPage"/> class.
        /// </summary>
        /// <param name="book">Book.</param>
        /// <param name="bookPage">Book page.</param>
        /// <param name="selectedStory">Selected story.</param>
        public StorySuccessPage(Book book, BookPage bookPage, Story selectedStory) : base(book, bookPage, selectedStory, true)
        {
        }

        #region implemented abstract members of BasePage

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // PlayAsync runs in a continuation, so playback starts only after SetMediaAsync has
            // finished. ContinueWith runs whatever the outcome, so it still runs if setting the
            // media faulted.
            BasePage.BackgroundSoundService.SetMediaAsync(Sounds.QuizCongratsSound).ContinueWith((t) => {

                BasePage.BackgroundSoundService.PlayAsync(Sounds.QuizCongratsSound);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // DestroyUI runs after the base handler, so the layout is released each time the page
            // leaves the screen.
            DestroyUI();
        }

        public override void OnBecameActive()
        {
            base.OnBecameActive();
        }

        public override void OnBecameInactive()
        {
            base.OnBecameInactive();
        }

        /// <summary>
        /// Builds the UI.
        /// </summary>
        public override void BuildUI()
        {
            // Returns early when the UI already exists, so a second call does not create a second
            // set of views and handlers.
            if (HasBuiltUI)
                return;

            MainLayout = new AbsoluteLayout {
                VerticalOptions = LayoutOptions.Fill
            };

            PageImage = new SolvaNexImage {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Aspect = Aspect.Fill,
                Source = ImageSource.FromFile(@"storyEnd.jpg"),
                Tapped = () => LoadStoriesPage(StoryGroupItem.Babylon),
            };

            AbsoluteLayout.SetLayoutFlags(PageImage, AbsoluteLayoutFlags.All);
            // With AbsoluteLayoutFlags.All every bound is a fraction of the parent, so (0, 0, 1,
            // 1) covers the whole page.
            AbsoluteLayout.SetLayoutBounds(PageImage, new Rectangle(0, 0, 1, 1));
            MainLayout.Children.Add(PageImage);

            // Floating flame container
            flowFrame = new GlowView();
            AbsoluteLayout.SetLayoutFlags(flowFrame, AbsoluteLayoutFlags.All);
            // A proportional position places the child within the space left over, so Y 0.82 with
            // height 0.3 puts the top at (1 - 0.3) × 0.82 = 0.574 of the page height.
            AbsoluteLayout.SetLayoutBounds(flowFrame, new Rectangle(0, 0.82, 0.288, 0.3));
            MainLayout.Children.Add(flowFrame);

            // Donkey Button
            DonkeyButton = new SolvaNexImage 
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Source = ImageSource.FromFile(@"donkey.png"),
                Aspect = Aspect.AspectFit
            };
            AbsoluteLayout.SetLayoutFlags(DonkeyButton, AbsoluteLayoutFlags.All);
            // The negative X pushes the donkey slightly past the left edge: its left side is at (1
            // - 0.42) × -0.03 ≈ -0.017 of the width, and its top is at 0.58 × 0.83 ≈ 0.48 of the
            // height.
            AbsoluteLayout.SetLayoutBounds(DonkeyButton, new Rectangle(-0.03, 0.83, 0.42, 0.42));
            MainLayout.Children.Add(DonkeyButton);

            // Speech bubble layout
            SpeechBubbleLayout = new AbsoluteLayout
            {
                Opacity = 0,
                InputTransparent = true
            };
            // The bubble starts fully transparent and lets taps pass through. It only becomes
            // visible when the donkey is tapped.
            AbsoluteLayout.SetLayoutFlags(SpeechBubbleLayout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(SpeechBubbleLayout, new Rectangle(0.388, 0.64, 0.2, 0.2));
            MainLayout.Children.Add(SpeechBubbleLayout);

            // Speech Bubble
            SpeechBubbleImage = new SolvaNexImage 
            {
                InputTransparent = true,
                Source = ImageSource.FromFile(@"speechBubble.png"),
                Aspect = Aspect.Fill,
            };
            AbsoluteLayout.SetLayoutFlags(SpeechBubbleImage, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(SpeechBubbleImage, new Rectangle(0, 0, 1, 1));
            SpeechBubbleLayout.Children.Add(SpeechBubbleImage);

            // Speech Bubble Label
            SpeechBubbleLabel = new Label {
                InputTransparent = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Center,
                FormattedText = "May His Word \nalways Light \nyour Path",
                Font = Fonts.SpeechBubble
            };
            AbsoluteLayout.SetLayoutFlags(SpeechBubbleLabel, AbsoluteLayoutFlags.All);
            // The label covers only the top 85% of the bubble, so its centred text sits above the
            // bubble's bottom 15%.
            AbsoluteLayout.SetLayoutBounds(SpeechBubbleLabel, new Rectangle(0, 0, 1, 0.85));
            SpeechBubbleLayout.Children.Add (SpeechBubbleLabel);

            // Right spear Button
            RightSpearButton = new SolvaNexImage 
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Source = ImageSource.FromFile(@"spearRight.png"),
                Aspect = Aspect.AspectFit
            };
            AbsoluteLayout.SetLayoutFlags(RightSpearButton, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(RightSpearButton, new Rectangle(0.99, 0.985, 0.15, 0.15));
            // X 0.99 with width 0.15 puts the spear's left side at 0.85 × 0.99 ≈ 0.84 of the
            // width, so it ends just short of the right edge.
            MainLayout.Children.Add(RightSpearButton);

            Content = MainLayout;

            // Content is assigned before the base step runs. WireupEvents comes last because its
            // handlers use the views created above.
            base.BuildUI();

            //Setup Tap events
            WireupEvents();
        }

        /// <summary>
        /// On Android it pops back when the previous page is already the matching stories page, for
        /// phone or tablet, instead of stacking a copy; otherwise it pushes a new one linked back
        /// to this page. On other platforms both idioms push AdventureTentPage modally, so
        /// storyGroup only reaches the Android stories pages.
        /// </summary>
        void LoadStoriesPage(StoryGroupItem storyGroup)
        {
            if (Device.Idiom == TargetIdiom.Phone) 
            {
                if (TargetPlatform == TargetPlatform.Android) 
                {
                    if (PreviousPage is StoriesPagePhone)
                    {
                        // PopAsync is not awaited, so the method returns before the transition
                        // finishes.
                        Navigation.PopAsync();
                    } 
                    else 
                    {
                        var nextPage = new StoriesPagePhone (storyGroup) { PreviousPage = this };
                        Navigation.PushAsync (nextPage);
                    }    

                } 
                else 
                {
                    Navigation.PushModalAsync (new AdventureTentPage ());                    
                }
            } 
            else 
            {
                if (TargetPlatform == TargetPlatform.Android) 
                {
                    if (PreviousPage is StoriesPageTablet)
                    {
                        Navigation.PopAsync();
                    } 
                    else 
                    {
                        var nextPage = new StoriesPageTablet (storyGroup) { PreviousPage = this, CurrentStoryGroup = storyGroup };
                        Navigation.PushAsync (nextPage);
                    }
                } 
                else 
                {
                    var storiesPage = new StoriesPageTablet (storyGroup) {
                        PreviousPage = this,
                        CurrentStoryGroup = storyGroup
                    };
                    Navigation.PushModalAsync (new AdventureTentPage ());
                }
            }
        }

        public override void DestroyUI() 
        {
            // Returns when no UI was built, so a page that never appeared is left alone.
            if (!HasBuiltUI)
                return;

            Utils.Clear(PageImage);
            PageImage = null;

            if (MainLayout != null)
                MainLayout.Children.Clear();

            // Only PageImage and MainLayout are released here. The other view fields stay set
            // until Dispose clears them.
            MainLayout = null;

            base.DestroyUI();
        }

        /// <summary>
        /// Wireups the events.
        /// </summary>
        void WireupEvents()
        {
            // The tap shows the bubble, stops both sound services so the clip does not overlap the
            // congratulations sound, and plays the clip at full volume. Two paths can hide the
            // bubble: a 300 ms fade after playback completes, and a reset to zero opacity after
            // 4000 ms. Whichever runs first hides it, and the other then has no visible effect.
            DonkeyButton.Tapped = () => 
            {
                SpeechBubbleLayout.Opacity = 1;

                BasePage.SoundService.Volume = 1.0;
                BasePage.SoundService.Stop();
                BasePage.BackgroundSoundService.Stop();

                BasePage.SoundService.SetMediaAsync(Sounds.DonkeyHisWordLightPath).ContinueWith((t) =>
                {
                    BasePage.SoundService.PlayAsync(Sounds.DonkeyHisWordLightPath).ContinueWith((t2) =>
                    {
                        // The bubble fades out on the main thread once the playback task
                        // completes, unless the page is gone by then.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (SpeechBubbleLayout != null)
                                SpeechBubbleLayout.FadeTo(0, 300);
                        });
                    });
                });

                //Hide the donkey speech bubble afer 4 sec's
                if (TargetPlatform == TargetPlatform.Android)
                {
                    // The delay continuation runs off the main thread, so the opacity change is
                    // posted back to it; a page disposed meanwhile has no layout left.
                    Task.Delay (4000).ContinueWith ((t) => {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (SpeechBubbleLayout != null)
                                SpeechBubbleLayout.Opacity = 0;
                        });
                    });
                }
                else
                {
                    // StartTimer calls back on the main thread, so this branch can set the opacity
                    // without posting to it.
                    Device.StartTimer(System.TimeSpan.FromMilliseconds(4000), () =>
                    {
                        if (SpeechBubbleLayout != null)
                            SpeechBubbleLayout.Opacity = 0;
                        // Returning false stops the timer, so it fires only once.
                        return false;
                    });
                }
            };

            RightSpearButton.Tapped = () =>  // Right spear will be to load adventure tent page
            {
                // Both sound services are stopped before navigating, so no sound from this page
                // keeps playing on the next one.
                BasePage.SoundService.Stop();
                BasePage.BackgroundSoundService.Stop();

                if (TargetPlatform == TargetPlatform.Android)
                {
                    // Popping returns to an adventure tent page that is already behind this one,
                    // instead of pushing a duplicate.
                    if (PreviousPage is AdventureTentPage)
                    {
                        Navigation.PopAsync();
                    }
                    else
                    {
                        var page = new AdventureTentPage() { PreviousPage = this };
                        Navigation.PushAsync(page);
                    }
                } else {

                    var page = new AdventureTentPage() { PreviousPage = this };
                    Navigation.PushModalAsync(page);
                }
            };
        }

        /// <summary>
        /// The _disposed check makes a second call skip releasing resources; base.Dispose still
        /// runs and returns early on its own flag. On the disposing path the images are released
        /// and the layout children cleared before the fields are nulled. On the finalizer path only
        /// the references are cleared. Nulling SpeechBubbleLayout is what the pending bubble
        /// callbacks rely on to do nothing afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            System.Diagnostics.Debug.WriteLine("StorySuccessPage - Dispose");

            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose of managed resources.
                    PageImage.DisposeImageIfNotNull();
                    DonkeyButton.DisposeImageIfNotNull();
                    SpeechBubbleImage.DisposeImageIfNotNull();
                    RightSpearButton.DisposeImageIfNotNull();
                    // The flag is set right before DisposeImageIfNotNull, so that call runs with
                    // it already true.
                    flowFrame.ShouldDisposeImage = true;
                    flowFrame.DisposeImageIfNotNull();

                    if (MainLayout != null)
                        MainLayout.Children.Clear();
                }

                // There are no unmanaged resources to release, but
                // if we add them, they need to be released here.

                // Clear references to this object.
                PageImage = null;
                // The fields are cleared on both the disposing and the finalizer paths, once per
                // instance because of the _disposed check.
                DonkeyButton = null;
                SpeechBubbleLayout = null;
                SpeechBubbleImage = null;
                SpeechBubbleLabel = null;
                flowFrame = null;
                RightSpearButton = null;
            }

            // Call Dispose on your base class.
            base.Dispose(disposing);
        }
    }
    #endregion
}
