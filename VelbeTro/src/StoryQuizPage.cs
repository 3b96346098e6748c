/*
 * Runs a three-choice quiz for a book, showing questions from SelectedBook.Quiz by Id, starting at
 * 1. BuildUI creates its own layout with a question label and buttons A, B and C, then loads the
 * first question. Only a correct tap plays a sound and loads the next Id. When no question has the
 * next Id, the quiz is over. On first completion it awards points, marks the story's state and
 * shows the success page; on later completions it navigates back to a stories list or the
 * adventure tent. NextQuestion is not reset by DestroyUI, so a rebuilt page resumes at the next
 * Id.
 */
using System;
using Xamarin.Forms;
using VelbeTro.Controls;
using XLabs.Platform.Services.Media;
using XLabs.Platform.Device;

using System.Linq;



namespace VelbeTro
{
	public class StoryQuizPage : BaseStoryPage
	{
		SolvaNexImage PageImage;
		DILabel QuestionLabel;
		StackLayout AnswersLayout;
		QuizButton AnswerA;
		QuizButton AnswerB;
		QuizButton AnswerC;

        /// <summary>
        /// This service is static and shared by every quiz page. It must be set before a correct
        /// answer is tapped.
        /// </summary>
        public static ISoundService QuizSoundService { get; set; }
		public StoryCarouselPage StoryCarouselPage { get; set; }

		/// <summary>
		/// Ids are looked up one by one. For a quiz with Ids 1, 2 and 3, showing question 3 leaves
		/// this at 4, so the next correct tap finds nothing and completes the quiz. A gap in the
		/// Ids ends the quiz early.
		/// </summary>
		int NextQuestion = 1;
		public StoryQuizPage(Book book, BookPage bookPage, Story selectedStory) : base(book, bookPage, selectedStory, true)
		{
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			DestroyUI();
		}

		public override void BuildUI()
		{
			if (HasBuiltUI)
				return;

			// Unlike the cover page, this page builds a fresh layout and sets it as Content
			// itself, and DestroyUI nulls it again.
			MainLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Fill };
			
			PageImage = new SolvaNexImage
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Source = ImageSource.FromFile ("woodBg.jpg"),
				Aspect = Aspect.Fill
			};

			AbsoluteLayout.SetLayoutFlags(PageImage, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(PageImage, new Rectangle(0d, 0d, 1d, 1d));
			MainLayout.Children.Add(PageImage);

			QuestionLabel = new DILabel
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Font = Globals.Fonts.QuizQuestionFont,
				TextColor = Color.White,
				XAlign = TextAlignment.Center,
				YAlign = TextAlignment.Start,
			};

			AbsoluteLayout.SetLayoutFlags(QuestionLabel, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(QuestionLabel, new Rectangle(0.5d, 0.05d, .7d, .3d));
			MainLayout.Children.Add(QuestionLabel);

			AnswersLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing=20 
			};

			// The buttons start empty; LoadNextQuestion fills in their text for each question.
			AnswerA = GetAnswerButton("");
			AnswersLayout.Children.Add(AnswerA);
			AnswerB = GetAnswerButton("");
			AnswersLayout.Children.Add(AnswerB);
			AnswerC = GetAnswerButton("");
			AnswersLayout.Children.Add(AnswerC);

			AbsoluteLayout.SetLayoutFlags(AnswersLayout, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(AnswersLayout, new Rectangle(0.5d, 0.6d, .75d, .5d));
			MainLayout.Children.Add(AnswersLayout);	

			Content = MainLayout;
			LoadNextQuestion();
			base.BuildUI();		
		}

		public override void DestroyUI()
		{
			if (!HasBuiltUI)
				return;
			Utils.Clear(PageImage);
			PageImage = null;
			if (MainLayout != null)
				MainLayout.Children.Clear();
			MainLayout = null;
			base.DestroyUI();
		}

		void LoadNextQuestion() {
			// Work is posted to the main thread because it changes view text and navigates. It is
			// called both from BuildUI and from answer taps.
			Device.BeginInvokeOnMainThread (() => {
				var question = SelectedBook.Quiz.FirstOrDefault(q =>  q.Id == NextQuestion);
				if (question == null)
				{

					var state = UserSettings.SharedInstance.StoryStates.FirstOrDefault(s => s.Name.Equals(SelectedStory.Name));
					// An already completed quiz awards nothing again; it only leaves the page.
					if (state != null && state.CompletedQuiz)
					{
						// On Android, the page pops back if the previous page is a stories list.
						// Otherwise it stops both sounds and pushes the Babylon stories page for
						// the device idiom. Other platforms stop sounds and push AdventureTentPage
						// modally.
						if (TargetPlatform == TargetPlatform.Android)
							if (PreviousPage is StoriesPagePhone || PreviousPage is StoriesPageTablet)
							{						
								Navigation.PopAsync();
							}
							else
							{
								BasePage.SoundService.Stop();
								BasePage.BackgroundSoundService.Stop();
							
								if (Device.Idiom == TargetIdiom.Phone)
								{
									var page = new StoriesPagePhone(StoryGroupItem.Babylon) { PreviousPage = this };
									Navigation.PushAsync(page);
								}
								else
								{
									var page = new StoriesPageTablet(StoryGroupItem.Babylon) { PreviousPage = this };
									Navigation.PushAsync(page);
								}
							}
						else
						{
							BasePage.SoundService.Stop();
							BasePage.BackgroundSoundService.Stop();
							Navigation.PushModalAsync(new AdventureTentPage());
						}

						return;
					}

					// Points are added and CompletedQuiz is set in the same save, so the check
					// above stops a second award on replay.
					UserSettings.SharedInstance.OilLampPoints += Globals.Common.OneStoryAdventurePoints;
					state.CompletedQuiz = true;
					UserSettings.Save();

					// BuildUI is called on the success page before pushing, so its views exist
					// when it appears. Android pops instead if the success page is already the
					// previous page.
					if (TargetPlatform == TargetPlatform.Android)
						if (PreviousPage is StorySuccessPage)
						{
							Navigation.PopAsync();
						}
						else
						{
							var storySuccessPage = new StorySuccessPage(SelectedBook, null, SelectedStory) { PreviousPage = this };
							storySuccessPage.BuildUI();
							Navigation.PushAsync(storySuccessPage);
						}
					else
					{
						var storySuccessPage = new StorySuccessPage(SelectedBook, null, SelectedStory);
						storySuccessPage.BuildUI();
						Navigation.PushModalAsync(storySuccessPage);
					}							
					return;
				}

				BasePage.SoundService.Stop();
				BasePage.BackgroundSoundService.Stop();
				QuestionLabel.Text = question.Question.Text;
				// Answers are matched by Id "A", "B" and "C". Each button is flagged correct when
				// the question's CorrectAnswer string equals its letter.
				AnswerA.Text = question.Answers.FirstOrDefault(a => a.Id == "A").Text;
				AnswerB.Text = question.Answers.FirstOrDefault(a => a.Id == "B").Text;
				AnswerC.Text = question.Answers.FirstOrDefault(a => a.Id == "C").Text;

				AnswerA.IsCorrectAnswer = question.Question.CorrectAnswer.Equals ("A");
				AnswerB.IsCorrectAnswer = question.Question.CorrectAnswer.Equals ("B");
				AnswerC.IsCorrectAnswer = question.Question.CorrectAnswer.Equals ("C");

				// The commands are reassigned for every question. Each one passes its own button
				// so AnswerTapped can read its flag.
				AnswerA.Tapped = new Command(()=>{AnswerTapped(AnswerA);});
				AnswerB.Tapped = new Command(()=>{AnswerTapped(AnswerB);});
				AnswerC.Tapped = new Command(()=>{AnswerTapped(AnswerC);});

				// The counter is only increased after a question is shown, so the finished branch
				// above leaves it unchanged.
				NextQuestion += 1;
			});
		}			

		QuizButton GetAnswerButton(string title) {
			return new QuizButton
			{ 
				Text=title
			};
		}			

		/// <summary>
		/// A wrong answer does nothing. A correct one restarts the quiz sound, with playback
		/// chained after loading, and advances right away without waiting for the sound.
		/// </summary>
		void AnswerTapped(QuizButton sender) {
			if (sender.IsCorrectAnswer)
			{
				if (QuizSoundService.IsPlaying)
					QuizSoundService.Stop ();

				QuizSoundService.SetMediaAsync(Globals.Sounds.QuizQuestionSound).ContinueWith(t =>
				{

					QuizSoundService.PlayAsync(Globals.Sounds.QuizQuestionSound);
				});				

				LoadNextQuestion();
			}
		}

		/// <summary>
		/// Besides its own views, disposing also disposes any attached StoryCarouselPage. It then
		/// nulls every view field before the base class disposes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					PageImage.DisposeImageIfNotNull();
					QuestionLabel.DisposeLabelIfNotNull();
					if (this.StoryCarouselPage != null)
						StoryCarouselPage.Dispose ();
					
					if (MainLayout != null)
						MainLayout.Children.Clear();
				}
				PageImage = null;
				QuestionLabel = null;
				AnswersLayout = null;
				AnswerA = null;
				AnswerB = null;
				AnswerC = null;
			}

			base.Dispose(disposing);
		}
	}
}
