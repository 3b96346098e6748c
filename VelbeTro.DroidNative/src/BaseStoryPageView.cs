/*
 * Base FrameLayout for one story page. It holds the book, page and story, the screen size and two
 * sound services, and lays out children by fractions of the screen. Unless UseCustomNav is set,
 * BuildUI adds the home, adventure tent and spear buttons, and WireupEvents sends spear taps to
 * the IPageNavigation listener. The subclasses here set HideLeftSpearButton before BuildUI and
 * override the lifecycle methods, calling the base versions.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using System.Timers;

namespace VelbeTro.DroidNative
{
	public class BaseStoryPageView : FrameLayout
	{
		public enum PageLoadingFromDirection
		{
			Forward,
			Back
		}
		SolvaNexNativeImage HomeButton;
        SolvaNexNativeImage AdventureTentButton;

        public SolvaNexNativeImage LeftSpearButton;
        public SolvaNexNativeImage RightSpearButton;

        public static bool IsPlaying;

		public Context mContext;
		/// <summary>
		/// Read once in the constructor from the display metrics and used by AddChildren for every
		/// placement.
		/// </summary>
		int ScreenWidth, ScreenHeight;
		IPageNavigation navListener;
		public AndroidFileSystem FileSystem;

		public PageLoadingFromDirection LoadDirection { get; set;}

		public Book SelectedBook { get; set; }
		public BookPage SelectedBookPage { get; set; }
		public Story SelectedStory {get;set;}
		public Activity act;
        public AndroidSoundService SoundService;
        public AndroidSoundService BackgroundSoundService;

        protected bool HideLeftSpearButton { get; set; }
        protected bool HideRightSpearButton { get; set; }

		public bool HasBuiltUI{ get; set; }

        public bool UseCustomNav {get;set;}

		public BaseStoryPageView(Context ctx, Book selectedBook, BookPage bookPage, Story selectedStory, IPageNavigation listener, bool useCustomNav = false) : base (ctx)
		{
			LoadDirection = PageLoadingFromDirection.Forward;
            UseCustomNav = useCustomNav;

            this.SelectedStory = selectedStory;
			SelectedBook = selectedBook;
			SelectedBookPage = bookPage;
			mContext = ctx;
			ScreenWidth = mContext.Resources.DisplayMetrics.WidthPixels;
			navListener = listener;
			ScreenHeight = mContext.Resources.DisplayMetrics.HeightPixels;
			FileSystem = new AndroidFileSystem ();
			// The cast throws if ctx is not an Activity. The buttons and page subclasses use act
			// to start and finish activities.
			act = (Activity)this.mContext;
			// Separate services for page sounds and background sound. OnBecameInActive and
			// RecycleView stop both.
			SoundService = new AndroidSoundService (mContext);
			BackgroundSoundService = new AndroidSoundService (mContext);
		}

		public virtual void BuildUI ()
		{
			// Set first, even when UseCustomNav skips the buttons. StoryScrollPageView checks it
			// to avoid building twice.
			HasBuiltUI = true;

            if (!UseCustomNav)
            {

                HomeButton = new SolvaNexNativeImage (mContext);
    			HomeButton.SetImageResource (Resource.Drawable.ic_HomeButton_page);
    			HomeButton.Tapped = () => {
    				LoadStoriesPage(StoryGroupItem.Babylon);
    			};

    			// Phones get larger buttons, 18% of the screen with their top at 81%. Tablets get
    			// 10% with their top at 89%.
    			if (NativeUtils.IsPhone(mContext))
    			{
    				AddChildren (HomeButton, 0.25f, 0.81f, 0.18f, 0.18f);
    			}
    			else
    			{
    				AddChildren (HomeButton, 0.25f, 0.89f, 0.1f, 0.1f);
    			}

    		    AdventureTentButton = new SolvaNexNativeImage(this.mContext);
                AdventureTentButton.SetImageResource(Resource.Drawable.ic_advTent_Button);
                AdventureTentButton.Tapped = () =>
                {
                    this.mContext.StartActivity(new Intent(mContext, typeof(AdventureTentPageActivity)));
                    ((Activity)this.mContext).Finish();
                };

                if (NativeUtils.IsPhone(mContext))
                {
                    AddChildren(AdventureTentButton, 0.4f, 0.81f, 0.18f, 0.18f);
                }
                else
                {
                    AddChildren(AdventureTentButton, 0.335f, 0.89f, 0.1f, 0.1f);
                }

                // A hidden spear button is never created. WireupEvents checks the same flag before
                // touching it.
                if (!HideLeftSpearButton)
                {
                    LeftSpearButton = new SolvaNexNativeImage (mContext);
                    LeftSpearButton.SetImageResource (Resource.Drawable.ic_spear_back);
                    AddChildren (LeftSpearButton, 0.01f, 0.88f, 0.15f, 0.15f); 
                }

                if (!HideRightSpearButton)
                {
                    RightSpearButton = new SolvaNexNativeImage (mContext);
                    RightSpearButton.SetImageResource (Resource.Drawable.ic_spear_forward);
                    AddChildren (RightSpearButton, 0.84f, 0.88f, 0.15f, 0.15f); 
                }
                // This call sits inside the custom-nav check, so with UseCustomNav set no events
                // are wired here.
                WireupEvents();
            }
		}

		/// <summary>
		/// Stores the group in a static field on BaseStoriesPageActivity before starting the phone
		/// or tablet stories activity. It then finishes this activity, so the page is not kept on
		/// the back stack.
		/// </summary>
		void LoadStoriesPage(StoryGroupItem storyGroup)
		{
			Intent intent;
			if (NativeUtils.IsPhone (this.mContext)) 
			{
				intent = new Intent (this.mContext, typeof(StoriesPagePhoneActivity));
				BaseStoriesPageActivity.CurrentStoryGroup = storyGroup;
                ((Activity)this.mContext).StartActivity(intent);
				((Activity)this.mContext).Finish ();
			} 
			else 
			{
				intent = new Intent (this.mContext, typeof(StoriesPageTabletActivity));
				BaseStoriesPageActivity.CurrentStoryGroup = storyGroup;
                ((Activity)this.mContext).StartActivity(intent);
				((Activity)this.mContext).Finish ();
			}
		}

		/// <summary>
		/// Adds view at full page size, which the subclasses use for background images.
		/// </summary>
		public void AddChildren (View view)
		{
			var lpIcon = new FrameLayout.LayoutParams (FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
			this.AddView (view, lpIcon);
		}

		/// <summary>
		/// Converts screen fractions to pixel size and margins, truncating each one. On a 1080×1920
		/// screen, width 0.18 gives 194 px and top 0.81 gives 1555 px.
		/// </summary>
		public void AddChildren (View view, float left, float top, float width, float height)
		{
			int w = (int)(this.ScreenWidth * width);
			int h = (int)(ScreenHeight * height);
			int l = (int)(ScreenWidth * left);
			int t = (int)(ScreenHeight * top);
			var lp = new FrameLayout.LayoutParams (w, h);
			lp.LeftMargin = l;
			lp.TopMargin = t;
			this.AddView (view, lp);
		}

		public virtual void OnBecameActive()
		{
		}

		/// <summary>
		/// Stops both sound services. Overrides call this so audio ends when the page leaves the
		/// screen.
		/// </summary>
		public virtual void OnBecameInActive()
		{
			SoundService.Stop ();
            BackgroundSoundService.Stop();
		}

		public virtual void WireupEvents()
		{
            if (!HideLeftSpearButton)
            {
				this.LeftSpearButton.Tapped = () => {
					navListener.OnPageLeft();
				};

            }
            if (!HideRightSpearButton)
            {
                this.RightSpearButton.Tapped = () => {
                    navListener.OnPageRight();
                };
            }
		}

		/// <summary>
		/// Releases the button bitmaps, removes all child views, requests a garbage collection and
		/// stops both sounds. The subclasses release their own images first and then call this.
		/// </summary>
		public virtual void RecycleView()
		{
			System.Console.WriteLine ("Recycle Story View" + this.SelectedBookPage.Id);
			this.HomeButton.RecycleImageIfNotNull ();
            this.AdventureTentButton.RecycleImageIfNotNull();
            this.LeftSpearButton.RecycleImageIfNotNull ();
			this.RightSpearButton.RecycleImageIfNotNull ();
			this.RemoveAllViews ();
			System.GC.Collect ();
            this.SoundService.Stop();
            this.BackgroundSoundService.Stop();
		}
	}
}
