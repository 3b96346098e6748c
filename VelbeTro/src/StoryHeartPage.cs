/*
 * Builds a story page that shows a heart panel and a quiz panel over a full-screen background, all
 * placed proportionally in one AbsoluteLayout. Tapping the heart image plays the heart sound, and
 * tapping the tablet image opens a StoryQuizPage. BuildUI creates the controls once, guarded by
 * HasBuiltUI, and OnDisappearing tears them down through DestroyUI. OnBecameActive marks the
 * selected story as read and saves the user settings, and Dispose releases the images held by the
 * controls.
 */
using System;
using Xamarin.Forms;
using VelbeTro.Controls;
using XLabs.Platform.Services.Media;
using System.Linq;



using VelbeTro.Globals;


namespace VelbeTro
{
	public class StoryHeartPage : BaseStoryPage
	{	
		SolvaNexImage PageImage;
		SolvaNexImage HeartImage;
		SolvaNexImage TabletImage;

		Label HeartTitleLabel;
		Label HeartMessageLabel;
		Label QuizTitleLabel;
		Label QuizTextLabel;

		GlowView flowFrame;



		/// <summary>
		/// The constructor only forwards its arguments to the base page; no controls exist until
		/// BuildUI runs.
		/// </summary>
		public StoryHeartPage (Book book, BookPage bookPage, Story selectedStory) : base(book, bookPage, selectedStory, true)
		{
			


		}

		#region event handling

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

		}			

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();

			// The controls are released every time the page leaves the screen, so they must be
			// rebuilt through BuildUI before the page is shown again.
			DestroyUI ();
		}

		#endregion





		#region UI Building

		public override void BuildUI ()
		{
			// Returning early keeps repeated calls from adding a second set of children to the
			// layout.
			if (HasBuiltUI)
				return;



			MainLayout = new AbsoluteLayout () { 
				VerticalOptions = LayoutOptions.Fill 
			};

			PageImage = new SolvaNexImage () { 
				VerticalOptions = LayoutOptions.Fill, 
				HorizontalOptions = LayoutOptions.Fill,
				Source = ImageSource.FromFile ("quizBg.jpg"),
				Aspect = Aspect.Fill
			};

			// With AbsoluteLayoutFlags.All, every bounds value is a fraction of the layout, so (0,
			// 0, 1, 1) stretches the background over the whole page. It is added first so that it
			// is drawn behind the later children.
			AbsoluteLayout.SetLayoutFlags (PageImage, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (PageImage, new Rectangle (0, 0, 1, 1));

			MainLayout.Children.Add (PageImage);



			HeartImage = new SolvaNexImage () { 
				VerticalOptions = LayoutOptions.Fill, 
				HorizontalOptions = LayoutOptions.Fill,
				Source = ImageSource.FromFile ("heart.png"),
				Aspect = Aspect.AspectFit
			};

			// Both players are stopped first so that only the heart sound is heard. PlayAsync runs
			// in the continuation, so playback starts only after SetMediaAsync has finished
			// loading the sound.
			HeartImage.Tapped = 
				() => {
				SoundService.Stop();
					BackgroundSoundService.Stop();

					SoundService.SetMediaAsync(Sounds.HeartSound).ContinueWith(t => {

						SoundService.PlayAsync(Sounds.HeartSound);

					});


				};

			AbsoluteLayout.SetLayoutFlags (HeartImage, AbsoluteLayoutFlags.All);
			// A proportional X places the child at (parent width − child width) × X. For example,
			// on a 1000-wide page the child is 300 wide, so its left edge is at (1000 − 300) ×
			// 0.05 = 35.
			AbsoluteLayout.SetLayoutBounds (HeartImage, new Rectangle (0.05, 0.23, 0.3, 0.3));

			MainLayout.Children.Add (HeartImage);


			flowFrame = new GlowView ();

			AbsoluteLayout.SetLayoutFlags (flowFrame, AbsoluteLayoutFlags.All);
			// An X of 0.9995 pushes the glow frame almost flush against the right edge.
			AbsoluteLayout.SetLayoutBounds (flowFrame, new Rectangle (0.9995, 0.9, 0.45, 0.45));

			MainLayout.Children.Add (flowFrame);


			TabletImage = new SolvaNexImage () { 
				VerticalOptions = LayoutOptions.Fill, 
				HorizontalOptions = LayoutOptions.Fill,
				Source = ImageSource.FromFile ("tablets.png"),
				Aspect = Aspect.AspectFit
			};

			TabletImage.Tapped = 
				() => {

				// On Android the quiz page goes on the navigation stack. If this page was itself
				// opened from a quiz, popping returns to that quiz instead of stacking another
				// copy.
				if (TargetPlatform == TargetPlatform.Android) {

					if (this.PreviousPage is StoryQuizPage) {		
						Navigation.PopAsync ();
						return;
					}

					// The quiz page is given no BookPage, and its UI is built before it is pushed.
					StoryQuizPage p = new StoryQuizPage (SelectedBook, null, SelectedStory);
					p.PreviousPage = this;
					p.BuildUI ();
					Navigation.PushAsync(p);
					return;
				}

				// On other platforms the quiz is always shown modally, without checking the
				// previous page.
				StoryQuizPage p2 = new StoryQuizPage (SelectedBook, null, SelectedStory);
				p2.PreviousPage = this;
				p2.BuildUI ();
					Navigation.PushModalAsync(p2);
				};

			AbsoluteLayout.SetLayoutFlags (TabletImage, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (TabletImage, new Rectangle (0.91, 0.82, 0.3, 0.3));

			MainLayout.Children.Add (TabletImage);





			//Title Label ****************
			HeartTitleLabel = new Label () { 
				VerticalOptions = LayoutOptions.Fill, 
				HorizontalOptions = LayoutOptions.Fill,
				Font = Fonts.QuizTitleFont,
				TextColor = Color.White,
				Text = "Heart Message",
				XAlign = TextAlignment.Start,
				YAlign = TextAlignment.Start
			};

			AbsoluteLayout.SetLayoutFlags (HeartTitleLabel, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (HeartTitleLabel, new Rectangle (0.52, 0.05, 0.5, 0.1));

			MainLayout.Children.Add (HeartTitleLabel);


			//Heart message label ***************************
			HeartMessageLabel = new Label () { 
				VerticalOptions = LayoutOptions.Fill, 
				HorizontalOptions = LayoutOptions.Fill,
				Font = Fonts.QuizTextFont,
				TextColor = Color.Black,
				Text = SelectedBook.HeartMessage,
				XAlign = TextAlignment.Center,
				YAlign = TextAlignment.Start
			};

			AbsoluteLayout.SetLayoutFlags (HeartMessageLabel, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (HeartMessageLabel, new Rectangle (0.72, 0.27, 0.57, 0.30));

			MainLayout.Children.Add (HeartMessageLabel);




			//Title Label ****************
			QuizTitleLabel = new Label () { 
				VerticalOptions = LayoutOptions.Fill, 
				HorizontalOptions = LayoutOptions.Fill,
				Font = Fonts.QuizTitleFont,
				TextColor = Color.White,
				Text = "Discipleship Quiz",
				XAlign = TextAlignment.Start,
				YAlign = TextAlignment.Start
			};

			AbsoluteLayout.SetLayoutFlags (QuizTitleLabel, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (QuizTitleLabel, new Rectangle (0.21, 0.56, 0.5, 0.1));

			MainLayout.Children.Add (QuizTitleLabel);


			//Quiz text label ***************************
			QuizTextLabel = new Label () { 
				VerticalOptions = LayoutOptions.Fill, 
				HorizontalOptions = LayoutOptions.Fill,
				Font = Fonts.QuizTextFont,
				TextColor = Color.Black,
				Text = "Test your knowledge & collect oil for your lamp!",
				XAlign = TextAlignment.Start,
				YAlign = TextAlignment.Start
			};

			AbsoluteLayout.SetLayoutFlags (QuizTextLabel, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (QuizTextLabel, new Rectangle (0.3, 0.88, 0.5, 0.25));

			MainLayout.Children.Add (QuizTextLabel);





			// Content is assigned before base.BuildUI runs, so the base class works with the
			// finished layout.
			base.Content = MainLayout;
			base.BuildUI();
		}

		public override void DestroyUI ()
		{
			// Nothing is torn down unless BuildUI has completed.
			if (HasBuiltUI == false)
				return;

			Utils.Clear (PageImage);
			PageImage = null;
	
			Utils.Clear (HeartImage);
			HeartImage = null;

			Utils.Clear (TabletImage);
			TabletImage = null;


			Utils.Clear (PageImage);
			PageImage = null;


			HeartTitleLabel = null;
			HeartMessageLabel = null;
			QuizTitleLabel = null;
			QuizTextLabel = null;

			//kill the layout last
			if (MainLayout != null)
				MainLayout.Children.Clear ();

			MainLayout = null;

			base.DestroyUI ();

		}



		public override void OnBecameActive ()
		{
			base.OnBecameActive ();

			// The story state is matched by name, and the first match wins if several states share
			// that name.
			StoryState state = UserSettings.SharedInstance.StoryStates.FirstOrDefault(s => s.Name.Equals(SelectedStory.Name));

			// Setting BeenRead only lasts across sessions because UserSettings.Save runs right
			// after it.
			state.BeenRead = true;

			

			UserSettings.Save ();


		}


		#endregion


		protected override void Dispose (bool disposing)
		{
			// The _disposed flag makes repeated Dispose calls harmless. Image resources are
			// released only when disposing is true, but the field references are cleared in both
			// cases.
			if (!_disposed) {
				if (disposing) {
					PageImage.DisposeImageIfNotNull ();
					HeartImage.DisposeImageIfNotNull ();
					TabletImage.DisposeImageIfNotNull ();

					// The flag is set first so that the call below actually releases the image
					// held by the glow view.
					flowFrame.ShouldDisposeImage = true;
					flowFrame.DisposeImageIfNotNull ();

					if (MainLayout != null)
						MainLayout.Children.Clear ();
				}

				PageImage = null;
				HeartImage = null;
				TabletImage = null;
				HeartTitleLabel = null;
				HeartMessageLabel = null;
				QuizTextLabel = null;
				flowFrame = null;
			}

			base.Dispose (disposing);
		}

	}
}
