/*
 * Base class for story pages hosted in a carousel. Unless custom navigation is requested, the
 * constructor creates MainLayout, and BuildUI fills it with home and adventure-tent buttons plus
 * optional left and right spear buttons before making it the page content. The spear buttons hand
 * navigation back to ParentCarouselPage. The carousel drives OnBecameActive and OnBecameInactive,
 * which force a relayout for one specific book page and stop shared sounds. DestroyUI disposes a
 * built page once per build.
 */
namespace VelbeTro
{
    using System;
    using System.Linq;
    using Xamarin.Forms;
	using XLabs.Platform.Services.Media;
	using XLabs.Ioc;
	using Xamarin.Forms.Internals;
    using VelbeTro.Controls;
    using XLabs.Platform.Device;

    public class BaseStoryPage : BasePage
	{
		/// <summary>
		/// Static, so every story page shares these image sources rather than loading its own.
		/// </summary>
		private static ImageSource HomeButtonImage = ImageSource.FromFile("homeButton.png");
		private static ImageSource AdventureTentImage = ImageSource.FromFile("adventureTent.png");
		private static ImageSource SpearLeftImage = ImageSource.FromFile("spearLeft.png");
		private static ImageSource SpearRightImage = ImageSource.FromFile("spearRight.png");

        public Boolean AdjustLayout = false;	

        protected AbsoluteLayout MainLayout { get; set; }
        public StoryCarouselPage ParentCarouselPage { get; set; }
        public PageLoadingFromDirection LoadDirection { get; set; }

        public Boolean LoadedWithNavButton = false;

        private SolvaNexImage HomeButton;
		private SolvaNexImage AdventureTentButton;
		private SolvaNexImage LeftSpearButton;
		private SolvaNexImage RightSpearButton;

		protected static Boolean IsPlaying;

		public Book SelectedBook { get; set; }
		public BookPage BookPage { get; set; }

		public Story SelectedStory { get; set; }
		public static ISoundService StorySoundService { get; set; }
		public static ISoundService ArkSoundService { get; set; }

		#region Button Controls

		/// <summary>
		/// Subclasses must set these before calling BuildUI, because both creating and wiring the
		/// spear buttons read them.
		/// </summary>
		protected Boolean HidesLeftSpearButton { get; set; }
		protected Boolean HidesRightSpearButton { get; set; }

		#endregion

		public Boolean HasBuiltUI { get; set; }
		public Boolean UseCustomNav { get; set; }

		/// <summary>
		/// MainLayout exists only when useCustomNav is false; BuildUI relies on that, since it uses
		/// MainLayout only in that same case.
		/// </summary>
		public BaseStoryPage (Book selectedBook, BookPage bookPage, Story selectedStory, Boolean useCustomNav = false)
		{
            LoadDirection = PageLoadingFromDirection.Forward;
            UseCustomNav = useCustomNav;
			SelectedStory = selectedStory;
			SelectedBook = selectedBook;
			BookPage = bookPage;

			if(!UseCustomNav)
			{
				MainLayout = new AbsoluteLayout () { VerticalOptions = LayoutOptions.Fill };
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

        /// <summary>
        /// With custom navigation this only marks the UI as built and leaves Content untouched.
        /// </summary>
        public virtual void BuildUI()
        {
            HasBuiltUI = true;

            if(!UseCustomNav)
            {
                HomeButton = new SolvaNexImage() { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, Source = HomeButtonImage, Aspect = Aspect.AspectFit };
                HomeButton.Tapped = () => {
                    LoadStoriesPage(StoryGroupItem.Babylon);	
                };

                AbsoluteLayout.SetLayoutFlags (HomeButton, AbsoluteLayoutFlags.All);
                // With AbsoluteLayoutFlags.All every value is proportional: the button is a tenth
                // of the layout's width and height, placed a quarter of the way across the free
                // horizontal space and nearly at the bottom. On phones it grows to 0.18.
                AbsoluteLayout.SetLayoutBounds (HomeButton, new Rectangle (0.250, 0.99, 0.1, 0.1));

                if (Device.Idiom == TargetIdiom.Phone) {
                    AbsoluteLayout.SetLayoutBounds (HomeButton, new Rectangle (0.25, 0.99, 0.18, 0.18));
                }

                MainLayout.Children.Add (HomeButton);

                AdventureTentButton = new SolvaNexImage() { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, Source = AdventureTentImage, Aspect = Aspect.AspectFit };
                AdventureTentButton.Tapped = () => {
                    
                    // On Android, if the previous page is already the tent page, it pops back to
                    // that page instead of stacking a second copy. Other platforms always push a
                    // new modal page.
                    if(TargetPlatform == TargetPlatform.Android)
                    {
                        if (PreviousPage is AdventureTentPage)
                        {	
                            Navigation.PopAsync ();
                        }
                        else
                        {
                            var page = new AdventureTentPage () { PreviousPage = this };
                            Navigation.PushAsync (page);
                        }
                    }else{
                        var page = new AdventureTentPage () { PreviousPage = this };
                        Navigation.PushModalAsync (page);
                    }

                };	

                AbsoluteLayout.SetLayoutFlags (AdventureTentButton, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds (AdventureTentButton, new Rectangle (0.335, 0.99, 0.1, 0.1));

                if (Device.Idiom == TargetIdiom.Phone) {
                    AbsoluteLayout.SetLayoutBounds (AdventureTentButton, new Rectangle (0.40, 0.99, 0.18, 0.18));
                }

                MainLayout.Children.Add (AdventureTentButton);

                if (!HidesLeftSpearButton)
                {
                    LeftSpearButton = new SolvaNexImage() { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, Source = SpearLeftImage, Aspect = Aspect.AspectFit };

                    AbsoluteLayout.SetLayoutFlags (LeftSpearButton, AbsoluteLayoutFlags.All);
                    // A proportional y above 1 puts the button partly below the bottom edge. For a
                    // layout 1000 high, the button is 150 high and y = (1000 - 150) * 1.03 =
                    // 875.5, so its bottom sits 25.5 units past the edge.
                    AbsoluteLayout.SetLayoutBounds (LeftSpearButton, new Rectangle (0.01, 1.03, 0.15, 0.15));

                    MainLayout.Children.Add (LeftSpearButton);
                }
                if (!HidesRightSpearButton)
                {
                    RightSpearButton = new SolvaNexImage() { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, Source = SpearRightImage, Aspect = Aspect.AspectFit };

                    AbsoluteLayout.SetLayoutFlags (RightSpearButton, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds (RightSpearButton, new Rectangle (0.99, 1.03, 0.15, 0.15));

                    MainLayout.Children.Add (RightSpearButton);
                }

                Content = MainLayout;

                // This runs after both spear buttons are created, because it assigns their Tapped
                // handlers under the same hide flags.
                WireupEvents ();

                _disposed = false;
            }
        }

        /// <summary>
        /// Picks the phone or tablet stories page by device idiom. On Android, as with the tent
        /// button, it pops when the previous page is already that type and pushes otherwise; other
        /// platforms push a modal page. The home button always passes StoryGroupItem.Babylon.
        /// </summary>
        private void LoadStoriesPage(StoryGroupItem storyGroup)
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                if(TargetPlatform == TargetPlatform.Android)
                {
                    if (PreviousPage is StoriesPagePhone)
                    {	
                        Navigation.PopAsync ();
                    }
                    else
                    {
                        var page = new StoriesPagePhone(storyGroup) { PreviousPage = this };
                        Navigation.PushAsync (page);
                    }
                }else{
                    var page = new StoriesPagePhone(storyGroup) { PreviousPage = this };
                    Navigation.PushModalAsync (page);
                }
            }
            else
            {
                if(TargetPlatform == TargetPlatform.Android)
                {
                    if (PreviousPage is StoriesPageTablet)
                    {	
                        Navigation.PopAsync ();
                    }
                    else
                    {
                        var page = new StoriesPageTablet(storyGroup) { PreviousPage = this, CurrentStoryGroup = storyGroup };
                        Navigation.PushAsync (page);
                    }
                }else{
                    var page = new StoriesPageTablet(storyGroup) { PreviousPage = this, CurrentStoryGroup = storyGroup };
                    Navigation.PushModalAsync (page);
                }
            }
        }

		private void WireupEvents()
		{
			if (!HidesLeftSpearButton)
				LeftSpearButton.Tapped = LeftSpearButtonTapped;

			if (!HidesRightSpearButton)
				RightSpearButton.Tapped = RightSpearButtonTapped;				
		}

		/// <summary>
		/// Both spear handlers assume ParentCarouselPage has been set by the carousel before the
		/// user can tap.
		/// </summary>
		private void LeftSpearButtonTapped()
		{
			ParentCarouselPage.NavigateToPreviousPage ();
        }

		private void RightSpearButtonTapped()
		{
			ParentCarouselPage.NavigateToNextPage ();
        }

		/// <summary>
		/// Forces a layout only for the book page whose Id is 4, and only when it was reached
		/// moving forward. ResetLayout covers the backward case when the page goes inactive.
		/// </summary>
		public void HackLayout()
		{
            if(BookPage != null && BookPage.Id == 4)
            {
                if(LoadDirection == PageLoadingFromDirection.Forward)
				{
					ForceLayout();
				}
            }
		}

		public void ResetLayout()
		{
            if(BookPage != null && BookPage.Id == 4)
			{
				if(LoadDirection == PageLoadingFromDirection.Back)
				{
					ForceLayout();
				}
			}
		}

		public virtual void OnBecameActive()
		{
            HackLayout();
		}

        /// <summary>
        /// The HasBuiltUI check makes repeated calls do nothing until BuildUI runs again.
        /// </summary>
        public virtual void DestroyUI()
        {
            if (!HasBuiltUI)
            {
                return;
            }

            HasBuiltUI = false;

            Dispose();
        }

		/// <summary>
		/// Stops both of BasePage's shared sound services, so audio started on this page does not
		/// carry over to the next one.
		/// </summary>
		public virtual void OnBecameInactive()
		{
			ResetLayout();

			AdjustLayout = false;
			BasePage.SoundService.Stop();
			BasePage.BackgroundSoundService.Stop();
		}

		protected override void Dispose (Boolean disposing)
		{
			// The cleanup runs later on the main thread, but base.Dispose below runs right away,
			// so whether this is a second cleanup is read now; BuildUI resets _disposed to false so
			// a rebuilt page can be disposed again.
			var disposed = _disposed;
			Device.BeginInvokeOnMainThread(() => 
			{
				if (!disposed)
				{
					// Only an explicit dispose marks the button images for disposal and releases
					// them. The layout is cleared and the references are dropped in both cases.
					if (disposing)
					{
                        if (HomeButton != null)
                        {
                            HomeButton.ShouldDisposeImage = true;
                        }
                        if (AdventureTentButton != null)
                        {
                            AdventureTentButton.ShouldDisposeImage = true;
                        }
                        if (LeftSpearButton != null)
                        {
                            LeftSpearButton.ShouldDisposeImage = true;
                        }
                        if (RightSpearButton != null)
                        {
                            RightSpearButton.ShouldDisposeImage = true;
                        }
                        HomeButton.DisposeImageIfNotNull ();   
                        AdventureTentButton.DisposeImageIfNotNull ();
                        LeftSpearButton.DisposeImageIfNotNull ();
                        RightSpearButton.DisposeImageIfNotNull ();   
					}

					if (MainLayout != null)
					{
						MainLayout.Children.Clear ();
					}

					// Dropping these references lets the carousel and the buttons be collected
					// even if this page object is still referenced.
					ParentCarouselPage = null;
					HomeButton = null;
					AdventureTentButton = null;
					LeftSpearButton = null;
					RightSpearButton = null;
				}
			});

			base.Dispose (disposing);	
		}
	}
}
