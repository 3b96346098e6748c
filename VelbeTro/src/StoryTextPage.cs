/*
 * Builds and drives one story page: a full-screen illustration, a scroll graphic holding the page
 * text, an optional ark that opens a message overlay, and a narration toggle. BuildUI creates
 * these layers once and calls AddPageText, which splits part headings, an opening verse and an end
 * marker out of the raw page text. ConfigureAudio runs when the page becomes active: it loads the
 * page's narration into StorySoundService and seeks to the page's start time. VoiceTapped then
 * pauses and resumes from the saved CurrentTime. The inherited IsPlaying flag decides whether
 * narration restarts after setup and after the ark overlay closes.
 */
using System;
using System.Linq;
using VelbeTro.Globals;
using Xamarin.Forms;
using VelbeTro.Controls;
using System.IO;

namespace VelbeTro
{
	public class StoryTextPage: BaseStoryPage
	{
		// Content Layers //
		SolvaNexImage ScrollImage;
		SolvaNexImage PageImage;
		DILabel PageTextLabel;
		DILabel PagePartLabel;
		DILabel PageVerseLabel;
		DILabel PageEndLabel;
		SolvaNexImage VoiceButton;
		SolvaNexImage ArkImage;
		GlowView ArkGlow;
		AbsoluteLayout ArkTextLayout;
		BoxView ArkBox;
		SolvaNexImage ArkTextImage;
		DILabel ArkTextLabel;
		ScrollView TextScrollView;
		StackLayout TextLayout;
		/// <summary>
		/// Static, so it is shared across page instances. It holds the narration path without its
		/// extension, letting a later page with the same audio skip reloading the media.
		/// </summary>
		static string CurrentAudioFile;
		/// <summary>
		/// Playback position in the narration. ConfigureAudio sets it to the page's start time, and
		/// a pause stores the position here so the next play resumes from it.
		/// </summary>
		private double CurrentTime;

		// Content Values //
		static ImageSource NarrationImage = ImageSource.FromFile("narration.png");
		static ImageSource NarrationPausedImage = ImageSource.FromFile("narrationPause.png");
		static ImageSource ScrollBgImage = ImageSource.FromFile("scrollBg.png");
		static ImageSource GoldArkImage = ImageSource.FromFile("goldArk.png");
		static ImageSource DiscoveryArkImage = ImageSource.FromFile("discoveryArk.png");

		public StoryTextPage(Book book, BookPage bookPage, Story selectedStory) :
		base(book, bookPage, selectedStory, false)
		{
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			// The UI is torn down whenever the page leaves the screen. BuildUI's HasBuiltUI guard
			// then allows it to be rebuilt later.
			this.DestroyUI ();
		}

		public override void BuildUI ()
		{
			// The layers are added to MainLayout only once per build, so a repeated call must not
			// add duplicate children.
			if (HasBuiltUI) {
				return;
			}				

			// Defaults to Embedded Image Directory //
			string filename = BookPage.ImageName;
			// Downloaded stories load the illustration from the stories folder, under a subfolder
			// named after the story. Embedded stories pass the bare image name to SolvaNexImage
			// instead.
			if (!SelectedStory.IsEmbedded) {
				filename = BasePage.FileSystem.GetRealPath (Path.Combine (BasePage.FileSystem.StoriesPath, SelectedStory.Name, BookPage.ImageName));
				PageImage = new SolvaNexImage () {
					VerticalOptions = LayoutOptions.Fill,
					HorizontalOptions = LayoutOptions.Fill,
					Source = ImageSource.FromFile (filename),
					Aspect = Aspect.Fill
				};
			} else {
				ImageSource.FromResource(BookPage.ImageName);
				PageImage = new SolvaNexImage () {
					VerticalOptions = LayoutOptions.Fill,
					HorizontalOptions = LayoutOptions.Fill,
					Aspect = Aspect.Fill,
					ImageName = BookPage.ImageName,
					IsVisible = true
				};
			}
			AbsoluteLayout.SetLayoutFlags (PageImage, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (PageImage, new Rectangle (0, 0, 1, 1));
			// Children are stacked in the order they are added. The illustration goes first so it
			// sits behind the scroll, the text, the ark and the voice button.
			MainLayout.Children.Add (PageImage);

			ScrollImage = new SolvaNexImage () {
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Source = ScrollBgImage,
				Aspect = Aspect.Fill
			};
			AbsoluteLayout.SetLayoutFlags (ScrollImage, AbsoluteLayoutFlags.All);
			// All bounds are proportional to the page. The scroll takes half the width and 88% of
			// the height, or 65% of the width when the page asks for a wide scroll.
			AbsoluteLayout.SetLayoutBounds (ScrollImage, new Rectangle (0.02, 0.10, 0.5, 0.88));
			if (BookPage.TextScrollWidth == TextScrollWidth.Wide) {
				AbsoluteLayout.SetLayoutBounds (ScrollImage, new Rectangle (0.02, 0.10, 0.65, 0.88));
			}
			MainLayout.Children.Add (ScrollImage);

			// Caps the text column's requested width at 500 on tablets and 200 on phones.
			int maxDescriptionWidth = 500;
			if (Device.Idiom == TargetIdiom.Phone) {
				maxDescriptionWidth = 200;
			}

			TextScrollView = new ScrollView () {
				Orientation = ScrollOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = maxDescriptionWidth,
				Padding = new Thickness (0, 0, 0, 0),
			};
			AbsoluteLayout.SetLayoutFlags (TextScrollView, AbsoluteLayoutFlags.All);
			// The text area sits inside the scroll graphic. Its width, 0.42 or 0.58 when wide,
			// stays narrower than the scroll's 0.5 or 0.65 so the text keeps clear of the scroll's
			// edges.
			AbsoluteLayout.SetLayoutBounds (TextScrollView, new Rectangle (0.07, 0.26, 0.42, 0.81));
			if (BookPage.TextScrollWidth == TextScrollWidth.Wide) {
				AbsoluteLayout.SetLayoutBounds (TextScrollView, new Rectangle (0.07, 0.26, 0.58, 0.81));
			}
			MainLayout.Children.Add (TextScrollView);

			TextLayout = new StackLayout () {
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 15,
			};

			AddPageText ( BookPage.Text, TextLayout );
			TextScrollView.Content = TextLayout;

			// Only the first ark whose ShowOnPage matches this page's number is shown. When no ark
			// matches, none of the ark fields are created.
			Ark ark = SelectedBook.Arks.FirstOrDefault (a => a.ShowOnPage == BookPage.PageNumber);
			if (ark != null) {
				ArkGlow = new GlowView ();
				AbsoluteLayout.SetLayoutFlags (ArkGlow, AbsoluteLayoutFlags.All);
				AbsoluteLayout.SetLayoutBounds (ArkGlow, new Rectangle (1.035, 0.017, 0.25, 0.25));
				MainLayout.Children.Add (ArkGlow);

				ArkImage = new SolvaNexImage () {
					VerticalOptions = LayoutOptions.Fill,
					HorizontalOptions = LayoutOptions.Fill,
					Source = GoldArkImage,
					Aspect = Aspect.Fill
				};
				ArkImage.Tapped = () => ArkImageTapped ();
				AbsoluteLayout.SetLayoutFlags (ArkImage, AbsoluteLayoutFlags.All);
				AbsoluteLayout.SetLayoutBounds (ArkImage, new Rectangle (0.99, 0.03, 0.18, 0.16));
				MainLayout.Children.Add (ArkImage);

				Font arkTextFont = Font.OfSize (Fonts.PrimaryFontName, 30);
				if (Device.Idiom == TargetIdiom.Phone) {
					// On phones, iOS uses the primary font at size 14 and the other platforms use
					// the system font at size 13.
					arkTextFont = Device.OnPlatform (Font.OfSize (Fonts.PrimaryFontName, 14), Font.SystemFontOfSize (13), Font.SystemFontOfSize (13));
				}

				// Full-screen overlay that starts hidden and input-transparent. Once
				// ArkImageTapped shows it, it catches taps anywhere over the page.
				ArkTextLayout = new AbsoluteLayout () { 
						VerticalOptions = LayoutOptions.Fill,
						InputTransparent = true,
						IsVisible = false
					};
				ArkTextLayout.GestureRecognizers.Add (new TapGestureRecognizer {
					Command = new Command (() => {
						// Closing the overlay restores pass-through input. Narration resumes only
						// if it was playing before the ark was tapped, because ArkImageTapped
						// pauses the sound without clearing IsPlaying.
						ArkTextLayout.InputTransparent = true;
						ArkTextLayout.IsVisible = false;

						if (IsPlaying) {
							StorySoundService.Play ();
						}
					}),
					NumberOfTapsRequired = 1
					});
				
				AbsoluteLayout.SetLayoutFlags (ArkTextLayout, AbsoluteLayoutFlags.All);
				AbsoluteLayout.SetLayoutBounds (ArkTextLayout, new Rectangle (0, 0, 1, 1));
				MainLayout.Children.Add (ArkTextLayout);

				ArkBox = new BoxView () {
					BackgroundColor = Color.Black,
					Opacity = 0.33
				};
				AbsoluteLayout.SetLayoutFlags (ArkBox, AbsoluteLayoutFlags.All);
				AbsoluteLayout.SetLayoutBounds (ArkBox, new Rectangle (0, 0, 1, 1));
				ArkTextLayout.Children.Add (ArkBox);
			
				ArkTextImage = new SolvaNexImage () {
					VerticalOptions = LayoutOptions.Fill,
					HorizontalOptions = LayoutOptions.Fill,
					Source = DiscoveryArkImage,
					Aspect = Aspect.Fill
				};
				AbsoluteLayout.SetLayoutFlags (ArkTextImage, AbsoluteLayoutFlags.All);
				AbsoluteLayout.SetLayoutBounds (ArkTextImage, new Rectangle (0.5, 0.5, 0.8, 0.8));
				ArkTextLayout.Children.Add (ArkTextImage);

				ArkTextLabel = new DILabel () { 
						VerticalOptions = LayoutOptions.Fill, 
						HorizontalOptions = LayoutOptions.Fill, 
						LineBreakMode = LineBreakMode.WordWrap, 
						Font = arkTextFont,
						TextColor = Color.Black,
						Text = ark.Message,
						XAlign = TextAlignment.Start,
						YAlign = TextAlignment.Start,
						IsStoryPageLabel = true
					};
				AbsoluteLayout.SetLayoutFlags (ArkTextLabel, AbsoluteLayoutFlags.All);
				AbsoluteLayout.SetLayoutBounds (ArkTextLabel, new Rectangle (0.5, 0.8, 0.7, 0.57));
				ArkTextLayout.Children.Add (ArkTextLabel);
			}
		
			// The voice button is added after the overlay, so it stays on top of the overlay while
			// the overlay is open. Its icon reflects IsPlaying left over from earlier pages.
			VoiceButton = new SolvaNexImage () {
					VerticalOptions = LayoutOptions.Fill,
					HorizontalOptions = LayoutOptions.Fill,
					Source = IsPlaying ? NarrationPausedImage : NarrationImage,
					Aspect = Aspect.AspectFit
				};
			VoiceButton.Tapped = () => VoiceTapped ();
			AbsoluteLayout.SetLayoutFlags (VoiceButton, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (VoiceButton, new Rectangle (0.42, 0.99, 0.1, 0.1));
			if (Device.Idiom == TargetIdiom.Phone) {
				AbsoluteLayout.SetLayoutBounds (VoiceButton, new Rectangle (0.543, 0.99, 0.18, 0.18));
			}
			MainLayout.Children.Add (VoiceButton);
			
			// The base build runs after every child has been added to MainLayout.
			base.BuildUI ();
		}

		/// <summary>
		/// Splits layout elements out of the raw page text and appends them to TextLayout in order:
		/// part heading, verse, body, end marker.
		/// </summary>
		private void AddPageText(string text, StackLayout layout)
		{
			string partOne = "PART ONE";
			string partTwo = "PART TWO";
			string partThree = "PART THREE";
			string theEnd = "THE END";

			if (text.Contains(partOne) ||
				text.Contains(partTwo) ||
				text.Contains(partThree))
			{
				PagePartLabel = new DILabel () { 
					VerticalOptions = LayoutOptions.Fill, 
					HorizontalOptions = LayoutOptions.Fill, 
					Font = Fonts.StoryTextBold,
					TextColor = Color.Black,
					Text = partOne,
					XAlign = TextAlignment.Center,
					YAlign = TextAlignment.Start
				};			
			}

			// For part one, the heading line is removed, and everything up to and including the
			// first closing parenthesis becomes the italic verse. Example: "PART ONE\nIn the
			// beginning (1:1)\nStory" yields the verse "In the beginning (1:1)" and the body
			// "\nStory".
			if (text.Contains(partOne))
			{
				PagePartLabel.Text = partOne;
				text = text.Replace(partOne+"\n", "");

				int verseLocation = text.IndexOf(")")+1;
				string verse = text.Substring(0, verseLocation);
				PageVerseLabel = new DILabel () { 
					VerticalOptions = LayoutOptions.Fill, 
					HorizontalOptions = LayoutOptions.Fill,
					Font = Fonts.StoryTextItalic,
					TextColor = Color.Black,
					Text = verse,
					XAlign = TextAlignment.Center,
					YAlign = TextAlignment.Start
				};
				text = text.Replace(verse, "");
			}
			else if (text.Contains(partTwo))
			{
				PagePartLabel.Text = partTwo;
				// For parts two and three, only the heading text itself is removed, so the newline
				// after it stays and is trimmed further down.
				text = text.Replace(partTwo, "");
			}
			else if (text.Contains(partThree))
			{
				PagePartLabel.Text = partThree;
				text = text.Replace(partThree, "");
			}

			// "THE END" is cut from the body and shown as a separate bold label below it.
			if (text.Contains(theEnd))
			{
				PageEndLabel = new DILabel {
					VerticalOptions = LayoutOptions.Fill,
					HorizontalOptions = LayoutOptions.Fill,
					Font = Fonts.StoryTextBold,
					TextColor = Color.Black,
					Text = theEnd,
					XAlign = TextAlignment.Center,
					YAlign = TextAlignment.Start
				};
				text = text.Replace (theEnd, "");
			}
						
			if (PagePartLabel != null) {
				TextLayout.Children.Add (PagePartLabel);
			}
			if (PageVerseLabel != null) {
				TextLayout.Children.Add (PageVerseLabel);
			}
			// At most two leading newlines are stripped, so "\nStory" becomes "Story" and the body
			// does not start with a blank gap under the heading or verse.
			if (text.StartsWith("\n\n"))
			{
				text = text.Substring(2, text.Length-2);
			}
			else if (text.StartsWith("\n"))
			{
				text = text.Substring(1, text.Length-1);
			}
			PageTextLabel = new DILabel { 
				VerticalOptions = LayoutOptions.Fill, 
				HorizontalOptions = LayoutOptions.Fill, 
				Font = Fonts.StoryText,
				TextColor = Color.Black,
				Text = text,
				XAlign = TextAlignment.Start,
				YAlign = TextAlignment.Start,
				IsStoryPageLabel = true
			};

			TextLayout.Children.Add (PageTextLabel);

			if (PageEndLabel != null) {
				TextLayout.Children.Add (PageEndLabel);
			}
		}

		/// <summary>
		/// Toggles narration. Resuming seeks to the stored CurrentTime before playing, and pausing
		/// records StorySoundService's position first, so play continues where it stopped.
		/// </summary>
		private async void VoiceTapped ()
		{
			if (!IsPlaying) {
				await StorySoundService.GoToAsync (CurrentTime);
				StorySoundService.Play ();
				VoiceButton.Source = NarrationPausedImage;
				IsPlaying = true;
			} else {
				CurrentTime = StorySoundService.CurrentTime;
				StorySoundService.Pause ();
				VoiceButton.Source = NarrationImage;
				IsPlaying = false;
			}
		}

		private void ArkImageTapped ()
		{
			// Narration is paused, but IsPlaying stays as it was, so closing the overlay can
			// resume the story audio.
			StorySoundService.Pause ();

			// If ArkSoundService has no file yet, the discovery sound is loaded and then played
			// once loading completes. Otherwise any sound still playing is stopped and the sound
			// is started again.
			if (ArkSoundService.CurrentFile == null)
			{
				ArkSoundService.SetMediaAsync(Sounds.DiscoveryArkSound)
					.ContinueWith (t => ArkSoundService.Play ());
			}
			else
			{
				if (ArkSoundService.IsPlaying) {
					ArkSoundService.Stop ();
				}
				ArkSoundService.PlayAsync(Sounds.DiscoveryArkSound);
			}
						
			this.ArkTextLayout.InputTransparent = false;
			this.ArkTextLayout.IsVisible = true;
		}

		public override void OnBecameActive ()
		{
			base.OnBecameActive ();
			// Audio is set up each time the page becomes active, after the base class has handled
			// activation.
			ConfigureAudio();
		}

		public override void DestroyUI ()
		{
			// Nothing was built, so there is nothing for the base class to tear down.
			if (!HasBuiltUI) {
				return;
			}
			base.DestroyUI ();
		}

		protected async void ConfigureAudio ()
		{
			Device.BeginInvokeOnMainThread(async () => {
				try
				{
					// Every activation restarts narration at the page's own start time, which
					// drops any pause position stored earlier.
					CurrentTime = BookPage.AudioBegins;
					// The narration file name has no extension. On iOS ".caf" is appended, on
					// Android ".m4a", and on any other platform "NA".
					string fileExtension = Device.OnPlatform(".caf", ".m4a", "NA");
					string fullPath = BookPage.AudioFileName;
					if (!SelectedStory.IsEmbedded) {
						fullPath = BasePage.FileSystem.GetRealPath (Path.Combine (BasePage.FileSystem.StoriesPath, SelectedStory.Name, BookPage.AudioFileName));
					}
					// CurrentAudioFile is compared without the extension. The media is reloaded
					// only when this page's file differs from the one loaded last, so pages
					// sharing a recording just seek.
					if (string.IsNullOrEmpty(CurrentAudioFile) || !string.Equals(CurrentAudioFile, fullPath))
					{
						string filePath = BookPage.AudioFileName;
						if (!SelectedStory.IsEmbedded) {
							filePath = BasePage.FileSystem.GetRealPath (Path.Combine (BasePage.FileSystem.StoriesPath, SelectedStory.Name, BookPage.AudioFileName));
						}
						await StorySoundService.SetMediaAsync(filePath + fileExtension);
						CurrentAudioFile = filePath;
					}

					await StorySoundService.GoToAsync(CurrentTime);
					if (IsPlaying)
					{
						StorySoundService.Play();
					}
						
					// Brings the icon in line with IsPlaying after setup. This matters because the
					// button was built before the audio state was applied.
					VoiceButton.Source = IsPlaying ? NarrationPausedImage : NarrationImage;
				}
				catch (Exception)
				{
				}
			});
		}
		protected override void Dispose (bool disposing)
		{
			// The release is skipped when the inherited _disposed flag is already set.
			if (!_disposed) {
				if (disposing) {
					// Each image first drops its source and is marked ShouldDisposeImage, and only
					// then is passed to DisposeImageIfNotNull. Ark images are null on pages
					// without an ark.
					if (PageImage != null) {
						PageImage.Source = null;
						PageImage.ShouldDisposeImage = true;
					}
					if (ScrollImage != null) {
						ScrollImage.Source = null;						
						ScrollImage.ShouldDisposeImage = true;
					}
					if (VoiceButton != null) {
						VoiceButton.Source = null;
						VoiceButton.ShouldDisposeImage = true;
					}
					if (ArkImage != null) {
						ArkImage.Source = null;
						ArkImage.ShouldDisposeImage = true;
					}
					if (ArkTextImage != null) {
						ArkTextImage.Source = null;
						ArkTextImage.ShouldDisposeImage = true;
					}
					if (ArkGlow != null) {
						ArkGlow.Source = null;
						ArkGlow.ShouldDisposeImage = true;
					}

					PageImage.DisposeImageIfNotNull ();
					ScrollImage.DisposeImageIfNotNull ();
					VoiceButton.DisposeImageIfNotNull ();
					ArkImage.DisposeImageIfNotNull ();
					ArkTextImage.DisposeImageIfNotNull ();

					PageTextLabel.DisposeLabelIfNotNull ();
					PagePartLabel.DisposeLabelIfNotNull ();
					PageVerseLabel.DisposeLabelIfNotNull ();
					PageEndLabel.DisposeLabelIfNotNull ();
					ArkTextLabel.DisposeLabelIfNotNull ();
				}


				// The fields are cleared whether or not disposing is true, dropping this page's
				// references to its controls before the base class disposes.
				ScrollImage = null;
				PageImage = null;
				PageTextLabel = null;
				PagePartLabel = null;
				PageVerseLabel = null;
				PageEndLabel = null;
				VoiceButton = null;
				ArkImage = null;
				ArkTextLayout = null;
				ArkBox = null;
				ArkTextImage = null;
				ArkTextLabel = null;
				TextScrollView = null;
				TextLayout = null;
				ArkGlow = null;
			}
			base.Dispose (disposing);
		}
	}
}
