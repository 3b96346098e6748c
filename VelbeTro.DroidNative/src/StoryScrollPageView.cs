/*
 * Page with a scroll over a background image and a donkey button. Tapping the donkey shows a
 * speech bubble for four seconds and plays a clip, and an "End of Part" title is chosen from the
 * page's audio file name. Tapping the scroll stores the book, page, story and story group in
 * AdventureScrollPageActivity's static fields and switches to that activity. BuildUI adds its own
 * views before the base buttons and returns at once when HasBuiltUI is already set.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.App;
using Android.Graphics.Drawables;
using Android.Util;
using System.Threading.Tasks;
using System.Linq;

namespace VelbeTro.DroidNative
{
	public class StoryScrollPageView : BaseStoryPageView
	{
		SolvaNexNativeImage ScrollImage;

		SolvaNexNativeImage PageImage;
		SolvaNexNativeImage DonkeyButton;
		FrameLayout SpeechBubbleLayout;
		SolvaNexNativeImage SpeechBubbleImage;
		DINativeLabel SpeechBubbleLabel;
		DINativeLabel EndOfPartLabel;
		GlowNativeView GlowViewImage;

        /// <summary>
        /// Left at its default value by the five-argument constructor. It is only passed on to
        /// AdventureScrollPageActivity.
        /// </summary>
        StoryGroupItem CurrentStoryGroup;

        public StoryScrollPageView(Context context, Book book, BookPage bookPage, Story selectedStory, IPageNavigation listener):base(context, book, bookPage, selectedStory, listener)
        {
        }

        public StoryScrollPageView(Context context, Book book, BookPage bookPage, Story selectedStory, StoryGroupItem storyGroup, IPageNavigation listener):base(context, book, bookPage, selectedStory, listener)
        {
            this.CurrentStoryGroup = storyGroup;
        }

		public override void OnBecameActive()
		{
			base.OnBecameActive ();
		}


		public override void BuildUI()
		{
			if(HasBuiltUI)
			{
				return;
			}

			PageImage = new SolvaNexNativeImage (this.mContext);
			// SetImage looks this name up as the drawable "scrollpagebackground".
			AndroidUtils.SetImage (this.mContext, "scrollPageBackground.jpg", PageImage);
			PageImage.SetScaleType (ImageView.ScaleType.FitXy);
			this.AddChildren (PageImage);

			GlowViewImage = new GlowNativeView (this.mContext);
			// Added before the scroll so it draws underneath it. Its box starts left of and above
			// the scroll's box and is larger.
			this.AddChildren (GlowViewImage, 0.20f, 0.14f, 0.6f, 0.6f);

			ScrollImage = new SolvaNexNativeImage (this.mContext);
			ScrollImage.SetImageResource (Resource.Drawable.ic_scroll);
			this.AddChildren (ScrollImage, 0.25f, 0.147f, 0.55f, 0.55f);
		
			DonkeyButton = new SolvaNexNativeImage (this.mContext);
			DonkeyButton.SetImageResource (Resource.Drawable.ic_donkeyText);
			this.AddChildren (DonkeyButton, 0.0f, 0.583f, 0.278f, 0.3f);

			SpeechBubbleLayout = new FrameLayout (this.mContext);
			SpeechBubbleLayout.SetBackgroundColor (Color.Transparent);
            // Hidden until the donkey is tapped.
            SpeechBubbleLayout.Visibility = ViewStates.Invisible;
			this.AddChildren (SpeechBubbleLayout, 0.223f, 0.512f, 0.199f, 0.198f);

			SpeechBubbleImage = new SolvaNexNativeImage (this.mContext);
			SpeechBubbleImage.SetImageResource (Resource.Drawable.ic_speech_bubble);
            SpeechBubbleImage.SetScaleType(ImageView.ScaleType.FitXy);
			SpeechBubbleLayout.AddView (SpeechBubbleImage, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

			SpeechBubbleLabel = new DINativeLabel (this.mContext) { Text = "Let's open the\n scroll!"};
			SpeechBubbleLabel.SetSingleLine (false);
			SpeechBubbleLabel.Gravity = GravityFlags.Center;
			SpeechBubbleLabel.SetTextColor (Color.Black);
			SpeechBubbleLabel.SetTypeface(NativeUtils.GetTypeface(this.Context, "KristenITC.ttf"), TypefaceStyle.Normal);
			if(NativeUtils.IsPhone(this.mContext))
			{
				SpeechBubbleLabel.SetTextSize(ComplexUnitType.Sp, 10);
			}
			else
			{
				SpeechBubbleLabel.SetTextSize(ComplexUnitType.Sp, 20);
			}
			SpeechBubbleLayout.AddView (SpeechBubbleLabel, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			// gll is declared before it is assigned so the lambda can remove its own listener. The
			// sizing runs after the first layout, once the bubble has a real Width and Height. For
			// example, a 200×150 bubble gives a 180×114 label with margins of 8 and 8.
			GlobalLayoutListener gll = null;
			gll = new GlobalLayoutListener (() => 
				{
					var lp = new FrameLayout.LayoutParams((int)(0.9 * this.SpeechBubbleLayout.Width), 
						(int)(0.76 * this.SpeechBubbleLayout.Height));
					lp.LeftMargin = (int)(0.042 * this.SpeechBubbleLayout.Width);
					lp.TopMargin = (int)(0.056 * this.SpeechBubbleLayout.Height);
					// Removed before the label's layout changes, so the layout pass that this
					// change triggers does not run the handler again.
					this.SpeechBubbleLayout.ViewTreeObserver.RemoveGlobalOnLayoutListener(gll);
					this.SpeechBubbleLabel.LayoutParameters = lp;
				});
			this.SpeechBubbleLayout.ViewTreeObserver.AddOnGlobalLayoutListener (gll);

            string endText = "End of Part";
            // The first of part1, part2 or part3 found in the lowercased file name picks the
            // suffix: "Story_Part2.mp3" gives "End of Part Two". If none is found, the text stays
            // "End of Part". A null AudioFileName throws here.
            if (this.SelectedBookPage.AudioFileName.ToLower().Contains("part1"))
            {
                endText += " One";
            }
            else if(this.SelectedBookPage.AudioFileName.ToLower().Contains("part2"))
            {
                endText += " Two";
            }
            else if (this.SelectedBookPage.AudioFileName.ToLower().Contains("part3"))
            {
                endText += " Three";
            }

            EndOfPartLabel = new DINativeLabel(this.mContext) { Text = endText };
            EndOfPartLabel.SetTextColor(Color.White);
            EndOfPartLabel.SetTypeface(NativeUtils.GetTypeface(this.Context, "KristenITC.ttf"), TypefaceStyle.Normal);
            if (NativeUtils.IsPhone(this.mContext))
            {
                EndOfPartLabel.SetTextSize(ComplexUnitType.Sp, 24);
            }
            else
            {
                EndOfPartLabel.SetTextSize(ComplexUnitType.Sp, 48);
            }

            this.AddChildren(EndOfPartLabel, 0.02f, 0.04f, 0.8f, 0.1f);

			// base.BuildUI already calls WireupEvents when custom navigation is off. The call
			// below runs it again and simply reassigns the same tap handlers.
			base.BuildUI ();

			this.WireupEvents ();

		}

		public override void WireupEvents ()
		{
			base.WireupEvents ();

			this.DonkeyButton.Tapped = () => 
			{
                SpeechBubbleLayout.Visibility = ViewStates.Visible;

                // Volume is set to full and both services are stopped, so the donkey clip plays
                // alone.
                this.SoundService.Volume = 1;
				this.SoundService.Stop();
				this.BackgroundSoundService.Stop();
				this.SoundService.SetMediaAsync(Sounds.DonkeyOpenScroll, true).ContinueWith(t => 
					{
						this.SoundService.PlayAsync(Sounds.DonkeyOpenScroll);
					});

                // This continuation does not run on the UI thread, so the bubble is hidden through
                // RunOnUiThread 4000 ms after the tap.
                Task.Delay(4000).ContinueWith(t => {
                    act.RunOnUiThread(() => { SpeechBubbleLayout.Visibility = ViewStates.Invisible; });
                });
			};

            this.ScrollImage.Tapped = () =>
			{
				// The target activity reads its inputs from static fields, so they are set before
				// StartActivity. Finish then closes this page's activity.
				AdventureScrollPageActivity.SelectedBook = this.SelectedBook;
				AdventureScrollPageActivity.AdventurePage = this.SelectedBookPage;
				AdventureScrollPageActivity.SelectedStory = this.SelectedStory;
                AdventureScrollPageActivity.CurrentStoryGroup = this.CurrentStoryGroup;
                this.act.StartActivity(new Intent(this.act, typeof(AdventureScrollPageActivity)));
                this.act.Finish();
            };
		}

		public override void RecycleView()
		{
			// Releases this page's images, including the glow view, before the base releases the
			// shared buttons.
			PageImage.RecycleImageIfNotNull ();
			ScrollImage.RecycleImageIfNotNull ();
            GlowViewImage.RecycleGlowViewIfNotNull();
            DonkeyButton.RecycleImageIfNotNull ();
			SpeechBubbleImage.RecycleImageIfNotNull ();

			base.RecycleView ();
		}

		/// <summary>
		/// Adapts an Action to IOnGlobalLayoutListener. Deriving from Java.Lang.Object is what lets
		/// the instance be registered with the Java view tree observer.
		/// </summary>
		class GlobalLayoutListener: Java.Lang.Object, Android.Views.ViewTreeObserver.IOnGlobalLayoutListener
		{
			Action on_global_layout;

			public GlobalLayoutListener(Action onGlobalLayout)
			{
				on_global_layout = onGlobalLayout;
			}

			#region IOnGlobalLayoutListener implementation

			public void OnGlobalLayout ()
			{
				on_global_layout.Invoke ();
			}

			#endregion
		}
	}
}
