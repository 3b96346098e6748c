/*
 * A story page that shows a background, the selected book's gem, a glow, a tappable donkey and a
 * right-pointing spear button. Tapping the donkey shows a speech bubble and plays a voice clip,
 * then hides the bubble after a timer or when the clip ends. Tapping the spear stops both sound
 * services and opens a StoryCarouselPage. The UI is built in the constructor, and DestroyUI runs
 * on every disappearance. On Android, OnAppearing builds the UI again when HasBuiltUI is false.
 * Dispose releases the images, nulls the view fields and clears HasBuiltUI so BuildUI can run
 * again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VelbeTro.Controls;
using Xamarin.Forms;
using XLabs.Platform.Services.Media;
using VelbeTro.Globals;

namespace VelbeTro
{
    public class StoryGemstoneAdventurePage : BaseStoryPage
    {
        protected AbsoluteLayout MainLayout;
        private SolvaNexImage PageImage;
        private SolvaNexImage GemImage;
        private SolvaNexImage DonkeyButton;
        private AbsoluteLayout SpeechBubbleLayout;
        private SolvaNexImage SpeechBubbleImage;
        private Label SpeechBubbleLabel;
        private SolvaNexImage RightSpearButton;
        /// <summary>
        /// The glow is added before the donkey and its bounds overlap the donkey's, so it draws
        /// beneath the donkey.
        /// </summary>
        GlowView flowFrame;

        public StoryGemstoneAdventurePage(Book book, Story selectedStory)
            : base(book, null, selectedStory, true)
        {
            BuildUI();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only Android rebuilds here; on other platforms this method does not rebuild a page
            // whose UI was torn down.
            if (this.TargetPlatform == TargetPlatform.Android && !HasBuiltUI)
                BuildUI();

            // PlayAsync starts only after SetMediaAsync's task completes. A default ContinueWith
            // runs whether that task succeeded or faulted, and nothing awaits the play task.
            BackgroundSoundService.SetMediaAsync(Sounds.ShofarSound).ContinueWith((t) =>
            {
                BackgroundSoundService.PlayAsync(Sounds.ShofarSound, null);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // This runs on every disappearance, including when the spear button pushes the
            // carousel page on top.
            DestroyUI();
        }

        public override void BuildUI()
        {
            // The guard keeps repeated calls, such as the one from OnAppearing, from adding a
            // second set of views.
            if (HasBuiltUI)
                return;

            MainLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Fill };

            PageImage = new SolvaNexImage
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Source = ImageSource.FromFile("gemBg.jpg"),
                Aspect = Aspect.Fill
            };
            AbsoluteLayout.SetLayoutFlags(PageImage, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(PageImage, new Rectangle(0, 0, 1, 1));
            MainLayout.Children.Add(PageImage);

            GemImage = new SolvaNexImage
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Source = ImageSource.FromFile(SelectedBook.GemImage),
                Aspect = Aspect.Fill
            };
            AbsoluteLayout.SetLayoutFlags(GemImage, AbsoluteLayoutFlags.All);
            // x = 0.795*(1-0.18) ≈ 0.652 of the width and y = 0.24*(1-0.13) ≈ 0.209 of the height,
            // so the gem spans about 0.652 to 0.832 horizontally.
            AbsoluteLayout.SetLayoutBounds(GemImage, new Rectangle(0.795, 0.24, 0.18, 0.13));
            MainLayout.Children.Add(GemImage);


            flowFrame = new GlowView();
            AbsoluteLayout.SetLayoutFlags(flowFrame, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(flowFrame, new Rectangle(0.05, 0.82, 0.228, 0.3));
            MainLayout.Children.Add(flowFrame);

            DonkeyButton = new SolvaNexImage
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Source = ImageSource.FromFile("donkey.png"),
                Aspect = Aspect.AspectFit
            };
            AbsoluteLayout.SetLayoutFlags(DonkeyButton, AbsoluteLayoutFlags.All);
            // x = -0.03*(1-0.42) ≈ -0.017 of the width, so the donkey starts slightly past the
            // left edge; y = 0.83*0.58 ≈ 0.481, so it spans down to about 0.901 of the height.
            AbsoluteLayout.SetLayoutBounds(DonkeyButton, new Rectangle(-0.03, 0.83, 0.42, 0.42));
            MainLayout.Children.Add(DonkeyButton);

            // The bubble starts invisible, and InputTransparent lets taps pass through it to the
            // views beneath.
            SpeechBubbleLayout = new AbsoluteLayout { Opacity = 0, InputTransparent = true };
            AbsoluteLayout.SetLayoutFlags(SpeechBubbleLayout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(SpeechBubbleLayout, new Rectangle(0.388, 0.64, 0.2, 0.2));
            MainLayout.Children.Add(SpeechBubbleLayout);

            SpeechBubbleImage = new SolvaNexImage
            {
                InputTransparent = true,
                Source = ImageSource.FromFile("speechBubble.png"),
                Aspect = Aspect.Fill
            };
            AbsoluteLayout.SetLayoutFlags(SpeechBubbleImage, AbsoluteLayoutFlags.All);
            // With full width and height, proportional X and Y resolve to 0*0.5, so the image
            // exactly fills the bubble.
            AbsoluteLayout.SetLayoutBounds(SpeechBubbleImage, new Rectangle(0.5, 0.5, 1, 1));
            SpeechBubbleLayout.Children.Add(SpeechBubbleImage);

            SpeechBubbleLabel = new Label
            {
                InputTransparent = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Center,
                FormattedText = "May Your Faith Be \nStrong on This \nJourney",
                Font = Fonts.SpeechBubble
            };
            AbsoluteLayout.SetLayoutFlags(SpeechBubbleLabel, AbsoluteLayoutFlags.All);
            // Because the width is 1, X multiplies (W-W)=0 and has no effect; y = 0.48*(1-0.85) =
            // 0.072 of the bubble's height.
            AbsoluteLayout.SetLayoutBounds(SpeechBubbleLabel, new Rectangle(1.2, 0.48, 1, 0.85));
            SpeechBubbleLayout.Children.Add(SpeechBubbleLabel);

            RightSpearButton = new SolvaNexImage
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Source = ImageSource.FromFile("spearRight.png"),
                Aspect = Aspect.AspectFit
            };
            AbsoluteLayout.SetLayoutFlags(RightSpearButton, AbsoluteLayoutFlags.All);
            // x = 0.99*(1-0.15) ≈ 0.842, so the spear spans about 0.842 to 0.992 of the width,
            // near the bottom-right corner.
            AbsoluteLayout.SetLayoutBounds(RightSpearButton, new Rectangle(0.99, 0.985, 0.15, 0.15));
            MainLayout.Children.Add(RightSpearButton);

            base.Content = MainLayout;

            // Events are wired after the views exist, because the handlers assign to DonkeyButton
            // and RightSpearButton.
            WireupEvents();

            base.BuildUI();
        }

        private void WireupEvents()
        {
            DonkeyButton.Tapped = () =>
            {
                SpeechBubbleLayout.Opacity = 1;
                // Both services are stopped and the volume is set before the clip, so the clip
                // does not play over the shofar background sound.
                SoundService.Volume = 1;
                SoundService.Stop();
                BackgroundSoundService.Stop();

                SoundService.SetMediaAsync(Sounds.DonkeyFaithBeStrong).ContinueWith((t) =>
                {
                    SoundService.PlayAsync(Sounds.DonkeyFaithBeStrong, null).ContinueWith((t2) =>
                    {
                        // The bubble fades on the main thread only after the clip has finished
                        // playing, unless the page is gone by then.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Dispose sets SpeechBubbleLayout to null, which is what this check
                            // detects; whichever of the fade or the timer runs first, the bubble
                            // ends at opacity 0.
                            if (SpeechBubbleLayout != null)
                                SpeechBubbleLayout.FadeTo(0, 300, Easing.Linear);
                        });
                    });
                });

                // The bubble is hidden 4000 ms after the tap, on the main thread (on Android the
                // continuation is not guaranteed to run there), unless the page is gone by then.
                if (TargetPlatform == TargetPlatform.Android)
                    Task.Delay(4000).ContinueWith((t) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (SpeechBubbleLayout != null)
                                SpeechBubbleLayout.Opacity = 0;
                        });
                    });
                else
                {
                    // The StartTimer callback runs on the main thread, so no
                    // BeginInvokeOnMainThread is needed here.
                    Device.StartTimer(TimeSpan.FromMilliseconds(4000), () =>
                    {
                        if (SpeechBubbleLayout != null)
                            SpeechBubbleLayout.Opacity = 0;
                        // Returning false stops the timer, so the callback fires only once.
                        return false;
                    });
                }
            };

            RightSpearButton.Tapped = () =>
            {
                LoadStory();
            };
        }

        private void LoadStory()
        {

            // On Android, a page reached from a StoryCarouselPage pops back to it rather than
            // stacking a new one; that branch leaves the sounds playing. Other platforms always
            // push a new carousel modally.
            if (TargetPlatform == TargetPlatform.Android)
            {
                if (PreviousPage is StoryCarouselPage)
                {
                    Navigation.PopAsync();
                    return;
                }

                var page = new StoryCarouselPage(SelectedBook, SelectedStory, StoryGroupItem.Babylon)
                {
                    PreviousPage = this
                };

                // The sound services are stopped before navigating, so the clip and background
                // sound do not carry over to the carousel.
                SoundService.Stop();
                BackgroundSoundService.Stop();

                    
                Navigation.PushAsync(page);
            }
            else
            {
                var page = new StoryCarouselPage(SelectedBook, SelectedStory, StoryGroupItem.Babylon)
                {
                    PreviousPage = this
                };

                SoundService.Stop();
                BackgroundSoundService.Stop();


                Navigation.PushModalAsync(page);
            }
        }

        /// <summary>
        /// Views are disposed only when disposing is true, but the fields are nulled and HasBuiltUI
        /// is reset in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    PageImage.DisposeImageIfNotNull();
                    DonkeyButton.DisposeImageIfNotNull();
                    SpeechBubbleImage.DisposeImageIfNotNull();
                    RightSpearButton.DisposeImageIfNotNull();
                    GemImage.DisposeImageIfNotNull();

                    #region Flow Diagram Frame
                    flowFrame.ShouldDisposeImage = true;
                    flowFrame.DisposeImageIfNotNull();
                    #endregion

                    // Clearing the children drops the layout's references to the views whose
                    // images were just released.
                    if (MainLayout != null)
                        MainLayout.Children.Clear();
                }

                PageImage = null;
                GemImage = null;
                DonkeyButton = null;
                SpeechBubbleLayout= null;
                SpeechBubbleImage = null;
                SpeechBubbleLabel = null;
                flowFrame = null;
                RightSpearButton = null;

                // Resetting the flag lets the HasBuiltUI guard in BuildUI pass, so the next build
                // creates fresh views.
                HasBuiltUI = false;
            }
            base.Dispose(disposing);
        }
    }
}
