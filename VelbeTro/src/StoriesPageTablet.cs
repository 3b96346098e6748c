/*
 * Xamarin.Forms version of the stories page, which fills BaseStoriesPage's MainLayout using
 * proportional AbsoluteLayout bounds. Its views are the background, carousel, donkey, speech
 * bubble, tent, home and buy-adventures buttons. The constructor hands the group to the base and
 * then applies it again through SetStoryGroup. BuildUI marks HasBuiltUI when it finishes, and
 * OnAppearing consumes LoadDefaultStory once, so a group opened from the adventure tent jumps
 * straight into its first available story.
 */
using System.Linq;
using Xamarin.Forms;
using VelbeTro.Controls;
using VelbeTro.Globals;

namespace VelbeTro
{
	/// <summary>
	/// Stories of one group on a carousel, with the donkey prompt, the adventure tent, home and the
	/// page that buys adventures.
	/// </summary>
	public class StoriesPageTablet : BaseStoriesPage
	{
		private SolvaNexImage BuyAdventuresButton;

		public StoriesPageTablet(StoryGroupItem storyGroup) : base(storyGroup)
		{
			// The base constructor builds the page before CurrentStoryGroup is set, so the group
			// is applied here.
			SetStoryGroup(storyGroup);
		}

		protected override void BuildUI()
		{
			BackgroundImage = new SolvaNexImage
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Source = ImageSource.FromFile("skyBackground.png"),
				Aspect = Aspect.Fill
			};
			AbsoluteLayout.SetLayoutFlags(BackgroundImage, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(BackgroundImage, new Rectangle(0, 0, 1, 1));
			MainLayout.Children.Add(BackgroundImage);

			StoriesCarousel = new StoryCarousel();
			AbsoluteLayout.SetLayoutFlags(StoriesCarousel, AbsoluteLayoutFlags.All);
			// Full width, with the top at 0.3 × (1 − 0.6) = 12% of the height, matching the native
			// page's 0.12.
			AbsoluteLayout.SetLayoutBounds(StoriesCarousel, new Rectangle(0.5, 0.3, 1, 0.6));
			MainLayout.Children.Add(StoriesCarousel);

			DonkeyButton = new SolvaNexImage
			{
				Source = ImageSource.FromFile("donkey.png"),
				Aspect = Aspect.AspectFit
			};
			AbsoluteLayout.SetLayoutFlags(DonkeyButton, AbsoluteLayoutFlags.All);
			// The negative x puts the left edge at −0.03 × (1 − 0.35) ≈ −2%, slightly off-screen.
			// The top is 0.98 × 0.65 ≈ 63.7%, matching the native 0.637.
			AbsoluteLayout.SetLayoutBounds(DonkeyButton, new Rectangle(-0.03, 0.98, 0.35, 0.35));
			MainLayout.Children.Add(DonkeyButton);

			// The bubble starts hidden and ignores input, so taps pass through it to the donkey.
			SpeechBubbleLayout = new AbsoluteLayout { Opacity = 0, InputTransparent = true };
			AbsoluteLayout.SetLayoutFlags(SpeechBubbleLayout, AbsoluteLayoutFlags.All);
			// The left is 0.33 × 0.8 = 26.4% and the top is 0.72 × 0.8 = 57.6%, the same place as
			// the native bubble.
			AbsoluteLayout.SetLayoutBounds(SpeechBubbleLayout, new Rectangle(0.33, 0.72, 0.2, 0.2));
			MainLayout.Children.Add(SpeechBubbleLayout);

			SpeechBubbleImage = new SolvaNexImage
			{
				InputTransparent = true,
				Source = ImageSource.FromFile("speechBubble.png"),
				Aspect = Aspect.Fill
			};
			AbsoluteLayout.SetLayoutFlags(SpeechBubbleImage, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(SpeechBubbleImage, new Rectangle(0.5, 0.5, 1, 1));
			SpeechBubbleLayout.Children.Add(SpeechBubbleImage);

			SpeechBubbleLabel = new Label
			{
				InputTransparent = true,
				LineBreakMode = LineBreakMode.WordWrap,
				TextColor = Color.Black,
				XAlign = TextAlignment.Center,
				YAlign = TextAlignment.Center,
				Text = "Choose Your \nAdventure!",
				Font = Fonts.SpeechBubble
			};
			AbsoluteLayout.SetLayoutFlags(SpeechBubbleLabel, AbsoluteLayoutFlags.All);
			// The label takes 85% of the bubble's height. Its top is 0.48 × 0.15 = 7.2%, which
			// puts the text slightly above centre.
			AbsoluteLayout.SetLayoutBounds(SpeechBubbleLabel, new Rectangle(0.5, 0.48, 1, 0.85));
			SpeechBubbleLayout.Children.Add(SpeechBubbleLabel);

			AdventureTentButton = new SolvaNexImage
			{
				Source = ImageSource.FromFile("adventureTent.png"),
				Aspect = Aspect.AspectFit
			};
			AbsoluteLayout.SetLayoutFlags(AdventureTentButton, AbsoluteLayoutFlags.All);
			// The left and top are both 0.99 × 0.85 ≈ 84%, so the button sits in the bottom-right
			// corner.
			AbsoluteLayout.SetLayoutBounds(AdventureTentButton, new Rectangle(0.99, 0.99, 0.15, 0.15));
			MainLayout.Children.Add(AdventureTentButton);

			HomeButton = new SolvaNexImage
			{
				Source = ImageSource.FromFile("homeButton.png"),
				Aspect = Aspect.AspectFit
			};
			AbsoluteLayout.SetLayoutFlags(HomeButton, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(HomeButton, new Rectangle(0.99, 0.01, 0.1, 0.1));
			MainLayout.Children.Add(HomeButton);

			BuyAdventuresButton = new SolvaNexImage
			{
				Source = ImageSource.FromFile("buttonBuyNowGreen.png"),
				Aspect = Aspect.AspectFit
			};
			AbsoluteLayout.SetLayoutFlags(BuyAdventuresButton, AbsoluteLayoutFlags.All);
			// The left is 0.7 × 0.8 = 56% and the top is 0.97 × 0.9 ≈ 87%, matching the native
			// button's 0.56 and 0.87.
			AbsoluteLayout.SetLayoutBounds(BuyAdventuresButton, new Rectangle(0.7, 0.97, 0.2, 0.1));
			MainLayout.Children.Add(BuyAdventuresButton);
			BuyAdventuresButton.Tapped = () =>
				Navigation.PushModalAsync(new BuyAdventuresPage { PreviousPage = this, CurrentStoryGroup = CurrentStoryGroup });

			// Set last, so it becomes true only after every view above has been added to
			// MainLayout.
			HasBuiltUI = true;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Set by the adventure tent for the unlocked mystery: the group's first available story
			// opens as if it were tapped.
			if (LoadDefaultStory)
			{
				LoadDefaultStory = false;
				// BuyButtons order decides which story opens. When nothing is available the result
				// is null, so nothing is tapped, and the flag stays cleared either way.
				var button = BuyButtons.FirstOrDefault(b => b.Story.Available);
				if (button != null)
					button.Tapped();
			}
		}
	}
}
