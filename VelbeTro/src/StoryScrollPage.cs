/*
 * A story page that shows a backdrop, a glow, a large scroll image, a donkey and an "End of Part"
 * caption, all placed proportionally in one AbsoluteLayout built once by BuildUI. WireupEvents
 * attaches the tap actions: the donkey shows a speech bubble, plays a clip through the shared
 * static DonkeyScrollSoundService and hides the bubble later, while the scroll opens an
 * AdventureScrollPage. BuildScrollItemsLayout lays BookPage.Scroll's section text and framed
 * images over the page and records the labels and images it makes in ScrollLabels and
 * ScrollImages, so DestroyScrollItemsLayout can dispose them when the close button is tapped.
 * OnDisappearing tears the UI down through DestroyUI, and Dispose releases the remaining views.
 */
using VelbeTro.Controls;
using VelbeTro.Globals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Platform.Services.Media;

namespace VelbeTro
{
	public class StoryScrollPage : BaseStoryPage
	{
		/// <summary>
		/// Views created by BuildUI and BuildScrollItemsLayout; the item overlay fields stay null
		/// until BuildScrollItemsLayout runs and return to null after DestroyScrollItemsLayout.
		/// </summary>
		SolvaNexImage ScrollImage;
		SolvaNexImage PageImage;
		SolvaNexImage DonkeyButton;
		AbsoluteLayout SpeechBubbleLayout;
		SolvaNexImage SpeechBubbleImage;
		DILabel SpeechBubbleLabel;
		SolvaNexImage ItemBgImage;
		ScrollView ItemsScrollView;
		StackLayout ItemsLayout;
		ScrollView ItemsTextScrollView;
		StackLayout ItemsTextLayout;
		SolvaNexImage ItemsTextHeaderImage;
		SolvaNexImage CloseButton;
		DILabel EndOfPartLabel;
		GlowView GlowViewImage;

		/// <summary>
		/// Shared by every instance and dereferenced directly in the donkey tap handler, so it must
		/// be assigned before the donkey is tapped.
		/// </summary>
		public static ISoundService DonkeyScrollSoundService { get; set; }

		/// <summary>
		/// Passed on to each AdventureScrollPage opened from the scroll; it stays null when the
		/// three-argument constructor is used.
		/// </summary>
		StoryGroupItem CurrentStoryGroup;

		/// <summary>
		/// Set to true at the end of BuildScrollItemsLayout and back to false by
		/// DestroyScrollItemsLayout.
		/// </summary>
		bool BuiltScrollItems;

		/// <summary>
		/// Every label and image made for the item overlay goes into these lists so
		/// DestroyScrollItemsLayout can dispose each one; the lists are replaced with empty ones on
		/// destroy and set to null by Dispose.
		/// </summary>
		List<SolvaNexImage> ScrollImages = new List<SolvaNexImage>();
		List<DILabel> ScrollLabels = new List<DILabel>();

		public StoryScrollPage(Book book, BookPage bookPage, Story selectedStory)
			: base(book, bookPage, selectedStory, false)
		{

		}

		public StoryScrollPage(Book book, BookPage bookPage, Story selectedStory, StoryGroupItem storyGroup)
			: base(book, bookPage, selectedStory, false)
		{
			this.CurrentStoryGroup = storyGroup;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		/// <summary>
		/// Destroys the UI every time the page leaves view, not only when it is disposed.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			this.DestroyUI();
		}

		public override void OnBecameActive()
		{
			base.OnBecameActive();			

			if (IsPlaying)
			{
				// don't let the sound start playing from the story
				StorySoundService.Pause();
			}

			// The background sound is paused unconditionally, while the story sound above is
			// paused only when it is playing.
			BasePage.BackgroundSoundService.Pause();
		}

		public override void BuildUI()
		{
			// The guard stops a second call from adding a duplicate set of children to MainLayout.
			if (this.HasBuiltUI)
				return;

			this.MainLayout = new AbsoluteLayout()
			{
				VerticalOptions = LayoutOptions.Fill,
			};

			this.PageImage = new SolvaNexImage()
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Source = ImageSource.FromFile("scrollPageBackground.jpg"),
				Aspect = Aspect.Fill
			};
			// Children are drawn in the order added, so the backdrop goes first and everything
			// later sits on top of it.
			AbsoluteLayout.SetLayoutFlags(this.PageImage, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(this.PageImage, new Rectangle(0, 0, 1, 1));

			this.MainLayout.Children.Add(this.PageImage);

			this.GlowViewImage = new GlowView()
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Aspect = Aspect.AspectFit,
			};
			AbsoluteLayout.SetLayoutFlags(this.GlowViewImage, AbsoluteLayoutFlags.All);
			// With proportional flags the position is a fraction of the free space, so the top
			// edge is 0.3 × (1 − 0.6) = 0.12 of the height; the scroll below starts at 0.3 × (1 −
			// 0.5) = 0.15 and ends at 0.65, inside the glow's 0.12 to 0.72 band.
			AbsoluteLayout.SetLayoutBounds(this.GlowViewImage, new Rectangle(0.5, 0.3, 0.6, 0.6));

			this.MainLayout.Children.Add(this.GlowViewImage);

			this.ScrollImage = new SolvaNexImage()
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Source = ImageSource.FromFile("scrollLarge.png"),
				Aspect = Aspect.AspectFit
			};
			this.ScrollImage.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() => { }),
				NumberOfTapsRequired = 1
			});
			AbsoluteLayout.SetLayoutFlags(this.ScrollImage, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(this.ScrollImage, new Rectangle(0.5, 0.3, 0.5, 0.5));

			this.MainLayout.Children.Add(this.ScrollImage);

			this.DonkeyButton = new SolvaNexImage()
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Source = ImageSource.FromFile("donkey.png"),
				Aspect = Aspect.AspectFit
			};
			AbsoluteLayout.SetLayoutFlags(this.DonkeyButton, AbsoluteLayoutFlags.All);
			// The negative x puts the donkey partly off the left edge: −0.03 × (1 − 0.3) = −0.021
			// of the page width.
			AbsoluteLayout.SetLayoutBounds(this.DonkeyButton, new Rectangle(-0.03, 0.83, 0.3, 0.3));

			this.MainLayout.Children.Add(this.DonkeyButton);

			// The bubble starts fully transparent and input-transparent so it never blocks taps on
			// the donkey or scroll beneath; the donkey tap sets its opacity to 1.
			this.SpeechBubbleLayout = new AbsoluteLayout()
			{
				Opacity = 0,
				InputTransparent = true,
			};
			AbsoluteLayout.SetLayoutFlags(this.SpeechBubbleLayout, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(this.SpeechBubbleLayout, new Rectangle(0.28, 0.64, 0.20, 0.2));

			this.MainLayout.Children.Add(this.SpeechBubbleLayout);

			this.SpeechBubbleImage = new SolvaNexImage()
			{
				InputTransparent = true,
				Source = ImageSource.FromFile("speechBubble.png"),
				Aspect = Aspect.Fill,
			};
			AbsoluteLayout.SetLayoutFlags(this.SpeechBubbleImage, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(this.SpeechBubbleImage, new Rectangle(0, 0, 1, 1));

			this.SpeechBubbleLayout.Children.Add(this.SpeechBubbleImage);

			var speechBubbleFont = Font.OfSize(Fonts.SecondaryFontName, 20);
			if (Device.Idiom == TargetIdiom.Phone)
			{
				// Device.OnPlatform takes the iOS, Android and Windows Phone values in that order,
				// so on phones only iOS keeps the secondary font, and every platform drops to size
				// 11 from the default 20.
				speechBubbleFont = Device.OnPlatform(Font.OfSize(Fonts.SecondaryFontName, 11),
														Font.OfSize("Times New Roman", 11),
														Font.OfSize("Times New Roman", 11));
			}

			this.SpeechBubbleLabel = new DILabel()
			{
				InputTransparent = true,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.WordWrap,
				TextColor = Color.Black,
				XAlign = TextAlignment.Center,
				YAlign = TextAlignment.Center,
				FormattedText = "Let's open the\n scroll!",
				Font = speechBubbleFont

			};
			AbsoluteLayout.SetLayoutFlags(this.SpeechBubbleLabel, AbsoluteLayoutFlags.All);
			// The label covers the top 85% of the bubble, leaving the bottom 15% free of text.
			AbsoluteLayout.SetLayoutBounds(this.SpeechBubbleLabel, new Rectangle(0, 0, 1, 0.85));

			this.SpeechBubbleLayout.Children.Add(this.SpeechBubbleLabel);

			var endOfPartText = "End of Part";

			// The suffix comes from the lower-cased audio file name, for example "Part2_End.mp3"
			// gives "End of Part Two"; "part1" is checked first, and a name with none of the three
			// keeps plain "End of Part".
			if (this.BookPage.AudioFileName.ToLower().Contains("part1"))
				endOfPartText += " One";
			else if (this.BookPage.AudioFileName.ToLower().Contains("part2"))
				endOfPartText += " Two";
			else if (this.BookPage.AudioFileName.ToLower().Contains("part3"))
				endOfPartText += " Three";

			this.EndOfPartLabel = new DILabel()
			{
				Text = endOfPartText,
				Font = VelbeTro.Globals.Fonts.BuyAdventuresHeader,
				TextColor = Colors.White
			};
			AbsoluteLayout.SetLayoutFlags(this.EndOfPartLabel, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(this.EndOfPartLabel, new Rectangle(0.2, 0.05, 0.8, 0.1));

			this.MainLayout.Children.Add(this.EndOfPartLabel);

			// The handlers touch DonkeyButton, ScrollImage and SpeechBubbleLayout, so they are
			// wired only after those views exist.
			this.WireupEvents();


			base.BuildUI();
		}

		/// <summary>
		/// Assigns the Tapped actions of the donkey and the scroll; the handlers capture this page
		/// and read its fields at tap time rather than when they are wired.
		/// </summary>
		void WireupEvents()
		{
			this.DonkeyButton.Tapped = () =>
			{
				SpeechBubbleLayout.Opacity = 1;

				BasePage.SoundService.Volume = 1;

				// Stopping a clip that is still playing means each tap restarts the donkey line
				// from its beginning.
				if (StoryScrollPage.DonkeyScrollSoundService.IsPlaying)
					StoryScrollPage.DonkeyScrollSoundService.Stop();

				// The media must be set before PlayAsync runs, so play is chained as a
				// continuation. The fade starts on the main thread only after playback finishes,
				// unless the page is gone by then.
				StoryScrollPage.DonkeyScrollSoundService.SetMediaAsync(VelbeTro.Globals.Sounds.DonkeyOpenScroll)
					.ContinueWith((t) =>
					{
						StoryScrollPage.DonkeyScrollSoundService.PlayAsync(VelbeTro.Globals.Sounds.DonkeyOpenScroll)
							.ContinueWith((t2) =>
							{
								// The bubble can also be hidden by the 2800 ms delay below;
								// whichever comes first wins, and the null check skips a page
								// whose views were already released.
								Device.BeginInvokeOnMainThread(() =>
								{
									if (this.SpeechBubbleLayout != null)
										this.SpeechBubbleLayout.FadeTo(0, 300);
								});
							});
					});



				// The bubble is hidden 2800 ms after the tap, on the main thread: Android after a
				// delay task, other platforms on a timer. A page gone by then is left alone.
				if (this.TargetPlatform == TargetPlatform.Android)
				{
					// fade out after 3 seconds
					Task.Delay(2800).ContinueWith((t) =>
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							if (SpeechBubbleLayout != null)
								SpeechBubbleLayout.Opacity = 0;
						});
					});
				}
				else
				{
					Device.StartTimer(TimeSpan.FromMilliseconds(2800), () =>
					{
						if (this.SpeechBubbleLayout != null)
							this.SpeechBubbleLayout.Opacity = 0;
						// Returning false makes the timer fire once instead of repeating.
						return false;
					});
				}
			};

			// On Android the adventure scroll is pushed on the navigation stack without the
			// open-scroll sound; other platforms play the sound and push it modally.
			this.ScrollImage.Tapped = () =>
			{
				if (this.TargetPlatform == TargetPlatform.Android)
				{
					// When this page was itself opened from an AdventureScrollPage, popping back
					// avoids stacking alternating copies of the two pages.
					if (this.PreviousPage is AdventureScrollPage)
					{
						this.Navigation.PopAsync();
					}
					else
					{
						var adventureScrollPage = new AdventureScrollPage(this.SelectedBook, this.BookPage, this.SelectedStory, this.CurrentStoryGroup);
						adventureScrollPage.PreviousPage = this;
						this.Navigation.PushAsync(adventureScrollPage);
					}

					return;
				}

				// Stopping first lets a repeated tap restart the opening sound.
				if (AdventureScrollPage.OpenScrollSoundService.IsPlaying)
					AdventureScrollPage.OpenScrollSoundService.Stop();

				// play this sound as soon as it pushes so the 'cling' at the end of the scroll lines up with the sound 
				AdventureScrollPage.OpenScrollSoundService.PlayAsync(VelbeTro.Globals.Sounds.OpenScrollSound);

				var adventureScroll = new AdventureScrollPage(this.SelectedBook, this.BookPage, this.SelectedStory, this.CurrentStoryGroup);
				adventureScroll.PreviousPage = this;
				this.Navigation.PushModalAsync(adventureScroll);
			};
		}

		/// <summary>
		/// Builds a horizontal strip whose first child is a vertically scrolling text column,
		/// followed by one framed picture per scroll image, so the user swipes from the text across
		/// the pictures.
		/// </summary>
		void BuildScrollItemsLayout()
		{
			this.ItemsScrollView = new ScrollView()
			{
				Orientation = ScrollOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
			};

			this.ItemsLayout = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};

			// The text column asks for 500 units of width, or 200 on phones.
			int width = 500;
			if (Device.Idiom == TargetIdiom.Phone)
				width = 200;

			this.ItemsTextScrollView = new ScrollView()
			{
				Orientation = ScrollOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = width,
				Padding = new Thickness(30, 50, 30, 50)
			};

			this.ItemsLayout.Children.Add(this.ItemsTextScrollView);

			this.ItemsTextLayout = new StackLayout()
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 15
			};

			this.ItemsTextHeaderImage = new SolvaNexImage()
			{
				Source = ImageSource.FromFile("adventureScrollText.png"),
				Aspect = Aspect.AspectFit,
			};

			this.ItemsTextLayout.Children.Add(this.ItemsTextHeaderImage);

			// Each section adds a title label then a text label below the header image, so three
			// sections give six labels in the column and six entries in ScrollLabels.
			foreach (var section in this.BookPage.Scroll.Sections)
			{
				var titleLabel = new DILabel()
				{
					Text = section.Title,
					Font = Fonts.PrimaryLabelHeader,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Start,
				};

				this.ItemsTextLayout.Children.Add(titleLabel);
				this.ScrollLabels.Add(titleLabel);

				var textLabel = new DILabel()
				{
					Text = section.Text,
					Font = Fonts.StoryText,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Start
				};

				this.ItemsTextLayout.Children.Add(textLabel);
				this.ScrollLabels.Add(textLabel);
			}


			foreach (var image in this.BookPage.Scroll.BookImages)
			{
				var imageLayout = new StackLayout()
				{
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Padding = new Thickness(10, 10, 10, 30),
					BackgroundColor = Color.White
				};

				string imageFile = image.File;

				// Images of non-embedded stories are resolved under StoriesPath/StoryName/file
				// through GetRealPath; embedded stories use the file name as given.
				if (!this.SelectedStory.IsEmbedded)
				{
					// need to prepend story name
					imageFile = BasePage.FileSystem.GetRealPath(System.IO.Path.Combine(BasePage.FileSystem.StoriesPath, SelectedStory.Name, image.File));
				}

				var scrollImage = new SolvaNexImage()
				{
					Source = ImageSource.FromFile(imageFile),	
					Aspect = Aspect.AspectFill,
					VerticalOptions = LayoutOptions.FillAndExpand
				};

				imageLayout.Children.Add(scrollImage);

				// Only the picture and its caption are tracked; the StackLayout and Frame around
				// them are dropped along with ItemsLayout.
				this.ScrollImages.Add(scrollImage);

				var titleLabel = new DILabel()
				{
					Text = image.Title,
					Font = Fonts.StoryText,
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.End,
					XAlign = TextAlignment.Center,
					YAlign = TextAlignment.Center,
					BackgroundColor = Color.White,
				};

				imageLayout.Children.Add(titleLabel);

				this.ScrollLabels.Add(titleLabel);

				var imageFrame = new Frame()
				{
					Content = imageLayout,
					Padding = new Thickness(7.5, 50, 7.5, 75),
					BackgroundColor = Color.Transparent,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					OutlineColor = Color.Transparent,
					HasShadow = false
				};

				this.ItemsLayout.Children.Add(imageFrame);
			}

			this.ItemsTextScrollView.Content = this.ItemsTextLayout;
			this.ItemsScrollView.Content = this.ItemsLayout;

			// The background is added before the scroll view so it sits behind the items, and
			// Scale 1.15 enlarges it past its full-page bounds.
			this.ItemBgImage = new SolvaNexImage()
			{
				Source = ImageSource.FromFile("scrollBg.png"),
				Aspect = Aspect.Fill,
				Scale = 1.15
			};
			AbsoluteLayout.SetLayoutFlags(this.ItemBgImage, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(this.ItemBgImage, new Rectangle(0, 0, 1, 1));
			this.MainLayout.Children.Add(this.ItemBgImage);

			AbsoluteLayout.SetLayoutFlags(this.ItemsScrollView, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(this.ItemsScrollView, new Rectangle(0, 0, 1, 1));
			this.MainLayout.Children.Add(this.ItemsScrollView);


			this.CloseButton = new SolvaNexImage()
			{
				Source = ImageSource.FromFile("closeButton.png"),
				Aspect = Aspect.AspectFit,
				Scale = 1.15
			};
			AbsoluteLayout.SetLayoutFlags(this.CloseButton, AbsoluteLayoutFlags.All);
			// A box 5% of the page in size, placed by 0.98 of the free space, which keeps it just
			// inside the bottom-right corner.
			AbsoluteLayout.SetLayoutBounds(this.CloseButton, new Rectangle(0.98, 0.98, 0.05, 0.05));
			this.MainLayout.Children.Add(this.CloseButton);

			this.CloseButton.Tapped = () =>
			{
				// Removes the overlay, then forces a relayout so the hidden views stop taking part
				// in the layout at once.
				DestroyScrollItemsLayout();
				this.MainLayout.ForceLayout();
			};

			// Forcing a layout lets the overlay added after the first layout pass be measured and
			// placed straight away.
			this.MainLayout.ForceLayout();

			this.BuiltScrollItems = true;
		}

		/// <summary>
		/// Hides the overlay first, then disposes every tracked label and image and drops the
		/// references; the scroll view and stack layouts stay in MainLayout's children, hidden,
		/// rather than being removed.
		/// </summary>
		void DestroyScrollItemsLayout()
		{
			this.ItemsScrollView.IsVisible = false;
			this.ItemBgImage.IsVisible = false;
			this.CloseButton.IsVisible = false;

			for (int i = 0; i < this.ScrollLabels.Count; i++)
			{
				this.ScrollLabels[i].DisposeLabelIfNotNull();
				// Each slot is nulled after its view is disposed, before the whole list is
				// replaced with an empty one.
				this.ScrollLabels[i] = null;
			}

			for (int i = 0; i < this.ScrollImages.Count; i++)
			{
				this.ScrollImages[i].DisposeImageIfNotNull();
				this.ScrollImages[i] = null;
			}

			this.ScrollLabels = new List<DILabel>();
			this.ScrollImages = new List<SolvaNexImage>();

			this.ItemsTextHeaderImage.DisposeImageIfNotNull();
			this.ItemsTextHeaderImage = null;

			this.ItemBgImage.DisposeImageIfNotNull();
			this.ItemBgImage = null;

			this.CloseButton.DisposeImageIfNotNull();
			this.CloseButton = null;

			this.ItemsScrollView = null;

			this.ItemsLayout = null;

			this.ItemsTextScrollView = null;

			this.ItemsTextLayout = null;

			this.BuiltScrollItems = false;
		}

		/// <summary>
		/// The _disposed flag makes a repeated call skip straight to the base class; images and
		/// labels are disposed only when disposing is true, while the field references are dropped
		/// either way.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					this.ScrollImage.DisposeImageIfNotNull();
					this.GlowViewImage.DisposeImageIfNotNull();
					this.PageImage.DisposeImageIfNotNull();
					this.DonkeyButton.DisposeImageIfNotNull();
					this.SpeechBubbleImage.DisposeImageIfNotNull();
					this.ItemBgImage.DisposeImageIfNotNull();
					this.ItemsTextHeaderImage.DisposeImageIfNotNull();
					this.CloseButton.DisposeImageIfNotNull();

					this.SpeechBubbleLabel.DisposeLabelIfNotNull();
					this.EndOfPartLabel.DisposeLabelIfNotNull();
				}

				this.ScrollLabels = null;
				this.ScrollImages = null;
				this.ScrollImage = null;
				this.PageImage = null;
				this.DonkeyButton = null;
				this.SpeechBubbleLayout = null;
				this.SpeechBubbleImage = null;
				this.SpeechBubbleLabel = null;
				this.ItemBgImage = null;
				this.ItemsScrollView = null;
				this.ItemsLayout = null;
				this.ItemsTextScrollView = null;
				this.ItemsTextLayout = null;
				this.ItemsTextHeaderImage = null;
				this.CloseButton = null;
				this.EndOfPartLabel = null;

				// Clearing the children detaches every view from MainLayout before the base class
				// runs its own disposal.
				if (this.MainLayout != null)
					this.MainLayout.Children.Clear();
			}

			base.Dispose(disposing);
		}
	}
}
