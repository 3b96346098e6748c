using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using VelbeTro.Globals;

namespace VelbeTro.DroidNative
{
	/// <summary>
	/// Quiz: one question at a time with three answers. Only a correct answer moves on, and after
	/// the last question the story's quiz is marked complete and the stories page opens.
	/// </summary>
	[Activity(Label = "StoryQuizActivity", ScreenOrientation = ScreenOrientation.Landscape)]
	public class StoryQuizActivity : BaseActivity
	{
		/// <summary>
		/// Set by the heart page before this activity starts.
		/// </summary>
		public static Book SelectedBook { get; set; }
		public static Story SelectedStory { get; set; }

		SolvaNexNativeImage PageImage;
		DINativeLabel QuestionLabel;
		DINativeLabel AnswerA;
		DINativeLabel AnswerB;
		DINativeLabel AnswerC;
		string CorrectAnswer;

		/// <summary>
		/// Question ids are looked up from 1 upward; the first id with no question ends the quiz.
		/// </summary>
		int NextQuestion = 1;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			PageImage = new SolvaNexNativeImage(this);
			AndroidUtils.SetImage(this, Resource.Drawable.woodbg, PageImage);
			PageImage.SetScaleType(ImageView.ScaleType.FitXy);
			AddChildren(PageImage, 0, 0, 1, 1);

			QuestionLabel = new DINativeLabel(this);
			QuestionLabel.SetTextColor(Color.White);
			QuestionLabel.Gravity = GravityFlags.Center;
			QuestionLabel.SetTextSize(ComplexUnitType.Sp, this.IsPhone() ? 18 : 36);
			AddChildren(QuestionLabel, 0.15f, 0.05f, 0.7f, 0.3f);

			AnswerA = GetAnswerButton("A", 0.4f);
			AnswerB = GetAnswerButton("B", 0.55f);
			AnswerC = GetAnswerButton("C", 0.7f);

			LoadNextQuestion();
		}

		DINativeLabel GetAnswerButton(string id, float top)
		{
			var answer = new DINativeLabel(this);
			answer.SetTextColor(Color.Black);
			answer.SetBackgroundColor(Color.White);
			answer.Gravity = GravityFlags.Center;
			answer.SetTextSize(ComplexUnitType.Sp, this.IsPhone() ? 14 : 28);
			// A wrong answer does nothing, so the same question stays until the correct one is chosen.
			answer.Click += (sender, e) =>
			{
				if (id == CorrectAnswer)
				{
					SoundService.Stop();
					SoundService.SetMediaAsync(Sounds.QuizQuestionSound, true).ContinueWith(t =>
					{
						SoundService.PlayAsync(Sounds.QuizQuestionSound, null);
					});
					LoadNextQuestion();
				}
			};
			AddChildren(answer, 0.125f, top, 0.75f, 0.12f);
			return answer;
		}

		void LoadNextQuestion()
		{
			var question = SelectedBook.Quiz.FirstOrDefault(q => q.Id == NextQuestion);
			if (question == null)
			{
				// Points are awarded once per story, because CompletedQuiz is set and saved in the
				// same step; the cover page made the state.
				var state = UserSettings.SharedInstance.StoryStates.FirstOrDefault(s => s.Name.Equals(SelectedStory.Name));
				if (!state.CompletedQuiz)
				{
					UserSettings.SharedInstance.OilLampPoints += Common.OneStoryAdventurePoints;
					state.CompletedQuiz = true;
					UserSettings.Save();
				}

				SoundService.Stop();
				BackgroundSoundService.Stop();
				BaseStoriesPageActivity.CurrentStoryGroup = StoryGroupItem.Babylon;
				StartActivity(new Intent(this, this.IsPhone() ? typeof(StoriesPagePhoneActivity) : typeof(StoriesPageTabletActivity)));
				Finish();
				return;
			}

			QuestionLabel.Text = question.Question.Text;
			AnswerA.Text = question.Answers.FirstOrDefault(a => a.Id == "A").Text;
			AnswerB.Text = question.Answers.FirstOrDefault(a => a.Id == "B").Text;
			AnswerC.Text = question.Answers.FirstOrDefault(a => a.Id == "C").Text;
			CorrectAnswer = question.Question.CorrectAnswer;
			NextQuestion += 1;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			PageImage.RecycleImageIfNotNull();
		}
	}
}
