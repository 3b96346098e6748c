/*
 * Builds the home screen as layered images in one AbsoluteLayout and plays the home music while it
 * is shown. The constructors set the first-launch flag before BuildUI, which creates every view
 * and must run before OnAppearing, because ShowSplash touches all four images. On appearing, a
 * first launch on Android keeps the splash up for three seconds and then starts the music; every
 * other case hides the splash at once. Tapping the enter image pushes a stories page modally.
 * Outside Android a shared static handler restarts the music when it finishes; it is added on
 * appearing and removed on disappearing and in Dispose.
 */
namespace VelbeTro
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    
    using Xamarin.Forms;
    
    using VelbeTro.Controls;
    using VelbeTro.Globals;
    using XLabs.Platform.Services.Media;
    
    public class HomePage : BasePage
    {
        /// <summary>
        /// Root layout. Every child uses proportional bounds, so positions and sizes are fractions
        /// of the page.
        /// </summary>
        protected AbsoluteLayout MainLayout { get; set; }
        protected SolvaNexImage CreditsButton;
        private SolvaNexImage BabelEnterImage;
        private SolvaNexImage BackgroundImage;
        private SolvaNexImage SplashImage;
        private GlowView flowFrame;
        private bool _isFirstLaunch = false;

        /// <summary>
        /// Same as passing false: the splash never shows.
        /// </summary>
        public HomePage()
        {
            this.MainLayout = new AbsoluteLayout() { VerticalOptions = LayoutOptions.Fill };
            this._isFirstLaunch = false;
            BuildUI();
        }

        public HomePage(bool isFirst)
        {
            this.MainLayout = new AbsoluteLayout() { VerticalOptions = LayoutOptions.Fill };
            this._isFirstLaunch = isFirst;
            BuildUI();
        }

        /// <summary>
        /// The handler is static, so the same delegate instance is added to SoundFileFinished and
        /// later removed from it, and the removal matches the earlier addition.
        /// </summary>
        public static event EventHandler HomePageSoundFinishedHandler = OnHomePageSoundFinished;

        private static void OnHomePageSoundFinished(object sender, System.EventArgs e)
        {
            // Seeks back to zero before playing, so each finished track starts again and the music
            // loops.
            BasePage.SoundService.GoToAsync(0d);
            BasePage.SoundService.Play();
        }

        private void BuildUI()
        {
            if (this._isFirstLaunch)
            {
                SplashImage = new SolvaNexImage()
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill,
                    Source = ImageSource.FromFile("splash.jpg"),
                    Aspect = Aspect.Fill
                };
            }
            else
            {
                // Without a splash an invisible placeholder is still created, so ShowSplash and
                // the layout calls below never meet a null SplashImage.
                SplashImage = new SolvaNexImage()
                {
                    IsVisible = false
                };
            }

            AbsoluteLayout.SetLayoutFlags(SplashImage, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(SplashImage, new Rectangle(0, 0, 1, 1));
            // Children added later draw above earlier ones, so the splash sits at the bottom and
            // can only be seen once ShowSplash hides the other views.
            MainLayout.Children.Add(SplashImage);
            
            BackgroundImage = new SolvaNexImage()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Source = ImageSource.FromFile("home.jpg"),
                Aspect = Aspect.Fill
            };

            AbsoluteLayout.SetLayoutFlags(BackgroundImage, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(BackgroundImage, new Rectangle(0, 0, 1, 1));
            MainLayout.Children.Add(BackgroundImage);

            flowFrame = new GlowView();
            AbsoluteLayout.SetLayoutFlags(flowFrame, AbsoluteLayoutFlags.All);
            // With proportional flags the left edge is x*(1-width): 0.875*0.6 = 0.525 of the page
            // width. The top is 1.04*0.6 = 0.624, so the bottom lands at 1.024 and the view runs
            // slightly past the lower edge.
            AbsoluteLayout.SetLayoutBounds(flowFrame, new Rectangle(.875, 1.04, .4, .4));
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // Tablet bounds give a larger glow: left at 0.9*0.46 = 0.414, and bottom at
                // 1.08*0.46+0.54, about 1.037.
                AbsoluteLayout.SetLayoutBounds(flowFrame, new Rectangle(.9, 1.08, .54, .54));
            }
            MainLayout.Children.Add(flowFrame);
            
            BabelEnterImage = new SolvaNexImage()
            {
                Source = ImageSource.FromFile("babelEnter.png"),
                Aspect = Aspect.AspectFit,
                Tag = 1
            };

            AbsoluteLayout.SetLayoutFlags(BabelEnterImage, AbsoluteLayoutFlags.All);
            // Added after the glow, so the enter image draws on top of it.
            AbsoluteLayout.SetLayoutBounds(BabelEnterImage, new Rectangle(.78, .90, .2, .2));
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                AbsoluteLayout.SetLayoutBounds(BabelEnterImage, new Rectangle(.795, .90, .36, .36));
            }
            MainLayout.Children.Add(BabelEnterImage);

            this.Content = MainLayout;

            WireupEvents();
        }

        private void WireupEvents()
        {
            // This is the page's only tap handler, and it always opens the Babylon story group.
            BabelEnterImage.Tapped = () =>
                {
                    LoadStoriesPage(StoryGroupItem.Babylon);
                };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
      
            // The splash shows only while the first-launch flag is still set.
            this.ShowSplash(this._isFirstLaunch);

            if (this._isFirstLaunch && TargetPlatform == TargetPlatform.Android)
            {
                // The continuation runs off the UI thread, so the view changes and sound calls are
                // posted back to the main thread.
                Task.Delay(3000).ContinueWith(t =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // This also clears the first-launch flag, so later appearances skip the
                        // splash.
                        ShowSplash(false);

                        // Both services stop before the home track loads, so sounds from other
                        // screens don't overlap it.
                        BasePage.SoundService.Stop();
                        BasePage.BackgroundSoundService.Stop();
                        // PlayAsync runs only after SetMediaAsync completes, so the track is set
                        // before it plays.
                        BasePage.SoundService.SetMediaAsync(Globals.Sounds.HomePageMusic).ContinueWith(t1 =>
                        {

                            BasePage.SoundService.PlayAsync(Globals.Sounds.HomePageMusic, "");
                        });
                    });
                });
                // Returning here skips the immediate path below, which would otherwise hide the
                // splash at once.
                return;
            }

            // On a first launch outside Android, the splash shown above is hidden again right
            // away.
            this.ShowSplash(false);

            BasePage.SoundService.Stop();
            BasePage.BackgroundSoundService.Stop();
            BasePage.SoundService.SetMediaAsync(Globals.Sounds.HomePageMusic).ContinueWith(t1 =>
            {
                // On Android, PlayAsync takes an extra empty-string argument; other platforms use
                // the one-argument form.
                if (TargetPlatform == TargetPlatform.Android)
                {
                   
                    BasePage.SoundService.PlayAsync(Globals.Sounds.HomePageMusic, "");
                }
                else
                {
                    
                    BasePage.SoundService.PlayAsync(Globals.Sounds.HomePageMusic);
                }

                // The loop-restart handler is attached only here, outside Android. OnDisappearing
                // and Dispose remove it under the same platform condition.
                if (TargetPlatform != TargetPlatform.Android)
                {
                    BasePage.SoundService.SoundFileFinished += HomePageSoundFinishedHandler;
                }
            });
        }

        private void ShowSplash(bool show)
        {
            // Writing the flag here ties it to the splash's visibility, so hiding the splash ends
            // the first-launch state.
            this._isFirstLaunch = show;
            this.SplashImage.IsVisible = show;
            this.BackgroundImage.IsVisible = !show;
            this.flowFrame.IsVisible = !show;
            this.BabelEnterImage.IsVisible = !show;
        }

        protected override void OnDisappearing()
        {
            // The page stays undisposed, so its loop-restart handler goes here, or it would replay
            // the other screens' sounds; OnAppearing attaches it again.
            if (TargetPlatform != TargetPlatform.Android)
            {
                BasePage.SoundService.SoundFileFinished -= HomePageSoundFinishedHandler;
            }
        }

        private void LoadStoriesPage(StoryGroupItem storyGroup)
        {
            // The new page gets a reference back to this page and the group to show. The modal
            // push is not awaited.
            var page = new StoriesPageTablet(storyGroup) { PreviousPage = this, CurrentStoryGroup = storyGroup };

            this.Navigation.PushModalAsync(page);
        }

        protected override void Dispose(bool disposing)
        {
            // The guard makes a repeated Dispose skip this block, while base.Dispose still runs
            // every time.
            if (!this._disposed)
            {
                if (disposing)
                {
                    if (this.BackgroundImage != null)
                    {
                        this.BackgroundImage.ShouldDisposeImage = true;
                    }
                    this.BackgroundImage.DisposeImageIfNotNull();
                    this.flowFrame.ShouldDisposeImage = true;
                    this.flowFrame.DisposeImageIfNotNull();
                }
                // These fields are cleared whether disposing is true or false.
                this.BackgroundImage = null;
                this.flowFrame = null;
                // Uses the same platform check as the attach, so the handler is also detached if
                // the page is disposed while it is shown.
                if (TargetPlatform != TargetPlatform.Android)
                {
                    BasePage.SoundService.SoundFileFinished -= HomePageSoundFinishedHandler;
                }
                
                this._disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
