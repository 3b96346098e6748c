/*
 * Lays out the native landscape stories page for one story group on top of
 * BaseStoriesPageActivity. The base class supplies the shared view fields and the static
 * CurrentStoryGroup and LoadDefaultStory settings. BuildUI overrides the base hook to place those
 * views plus a buy-adventures button. OnResume consumes LoadDefaultStory once by tapping the first
 * available story's button, and that is how the adventure tent opens the mystery story straight
 * away. The phone activity inherits everything, and text sizes are chosen through IsPhone checks.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace VelbeTro.DroidNative
{
	/// <summary>
	/// Stories of one group on a carousel, with the donkey prompt, the adventure tent, home and the
	/// page that buys adventures.
	/// </summary>
	[Activity(Label = "StoriesPageTabletActivity", ScreenOrientation = ScreenOrientation.Landscape)]
	public class StoriesPageTabletActivity : BaseStoriesPageActivity
	{
		SolvaNexNativeImage BuyAdventuresButton;

		protected override void BuildUI()
		{
			BackgroundImage = new SolvaNexNativeImage(this);
			AndroidUtils.SetImage(this, Resource.Drawable.skybackground, BackgroundImage);
			BackgroundImage.SetScaleType(ImageView.ScaleType.FitXy);
			AddChildren(BackgroundImage, 0, 0, 1, 1);

			// The carousel receives the BuyButtons collection, which OnResume later searches for
			// the default story.
			StoriesCarousel = new StoryCarouselNative(this, BuyButtons);
			AddChildren(StoriesCarousel, 0, 0.12f, 1, 0.6f);

			DonkeyButton = new SolvaNexNativeImage(this);
			DonkeyButton.SetImageResource(Resource.Drawable.button_bg);
			DonkeyButton.SetBackgroundResource(Resource.Drawable.glow);
			// The glow drawable set as the background is cast to an animation and started; when
			// there is no background, it is not started.
			var glowAnimation = (AnimationDrawable)DonkeyButton.Background;
			if (glowAnimation != null)
				glowAnimation.Start();
			AddChildren(DonkeyButton, 0, 0.637f, 0.35f, 0.35f);

			// The bubble starts hidden; the donkey shows it while it speaks.
			SpeechBubbleLayout = new FrameLayout(this);
			SpeechBubbleLayout.SetBackgroundColor(Color.Transparent);
			// Invisible hides the bubble but keeps its layout space, unlike Gone.
			SpeechBubbleLayout.Visibility = ViewStates.Invisible;
			AddChildren(SpeechBubbleLayout, 0.264f, 0.576f, 0.2f, 0.2f);

			SpeechBubbleImage = new SolvaNexNativeImage(this);
			SpeechBubbleImage.SetImageResource(Resource.Drawable.speech_cartoon_12);
			SpeechBubbleImage.SetScaleType(ImageView.ScaleType.FitXy);
			SpeechBubbleLayout.AddView(SpeechBubbleImage, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

			SpeechBubbleLabel = new DINativeLabel(this) { Text = "Choose Your \nAdventure!" };
			SpeechBubbleLabel.SetSingleLine(false);
			SpeechBubbleLabel.Gravity = GravityFlags.Center;
			SpeechBubbleLabel.SetTextColor(Color.Black);
			SpeechBubbleLabel.SetTypeface(NativeUtils.GetTypeface(this, "KristenITC.ttf"), TypefaceStyle.Normal);
			// 10 sp on phones and 20 sp otherwise, which covers the phone subclass without any
			// override.
			SpeechBubbleLabel.SetTextSize(ComplexUnitType.Sp, this.IsPhone() ? 10 : 20);
			SpeechBubbleLayout.AddView(SpeechBubbleLabel, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

			AdventureTentButton = new SolvaNexNativeImage(this);
			AdventureTentButton.SetImageResource(Resource.Drawable.ic_advTent_Button);
			AddChildren(AdventureTentButton, 0.84f, 0.84f, 0.15f, 0.15f);

			HomeButton = new SolvaNexNativeImage(this);
			HomeButton.SetImageResource(Resource.Drawable.ic_HomeButton_page);
			AddChildren(HomeButton, 0.89f, 0.01f, 0.1f, 0.1f);

			BuyAdventuresButton = new SolvaNexNativeImage(this);
			BuyAdventuresButton.SetImageResource(Resource.Drawable.AndroidBuyButtonUp);
			AddChildren(BuyAdventuresButton, 0.56f, 0.87f, 0.2f, 0.1f);
			BuyAdventuresButton.Tapped = () =>
			{
				// The buy page opens the stories page of this group again when it is left.
				BuyAdventurePageActivity.CurrentStoryGroup = CurrentStoryGroup;
				StartActivity(new Intent(this, typeof(BuyAdventurePageActivity)));
				// Finishing removes this page, so the buy page is the only way back to the group.
				Finish();
			};
		}

		protected override void OnResume()
		{
			base.OnResume();

			// The flag is cleared before the tap, so a later resume, for example on returning from
			// the story, does not open the story again.
			if (LoadDefaultStory)
			{
				LoadDefaultStory = false;
				// BuyButtons order decides which story opens. When no story is available the
				// result is null and nothing opens.
				var button = BuyButtons.FirstOrDefault(b => b.Story.Available);
				if (button != null)
					button.Tapped();
			}
		}
	}

	/// <summary>
	/// Phone variant: the tablet page, which sizes its text for phones itself.
	/// </summary>
	[Activity(Label = "StoriesPagePhoneActivity", ScreenOrientation = ScreenOrientation.Landscape)]
	public class StoriesPagePhoneActivity : StoriesPageTabletActivity
	{
	}
}
