/*
 * Builds a single story page with a background, a tappable heart, a tappable animated tablet and
 * four text labels. BuildUI creates each child and adds it through AddChildren with four layout
 * values, then calls the base BuildUI. Tapping the heart stops the other sounds and plays the
 * heart sound. Tapping the tablet passes the book and story to the quiz activity through static
 * fields, starts that activity and finishes the current one. RecycleView frees the bitmaps of the
 * three images before the base recycling.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace VelbeTro.DroidNative {
	public class StoryHeartPageView : BaseStoryPageView {
		private SolvaNexNativeImage PageImage;
		private SolvaNexNativeImage HeartImage;
		private SolvaNexNativeImage TabletImage;

		private DINativeLabel HeartTitleLabel;
		private DINativeLabel HeartMessageLabel;
		private DINativeLabel QuizTitleLabel;
		private DINativeLabel QuizTextLabel;

        public StoryHeartPageView(Context context, Book book, BookPage bookPage, Story selectedStory, 
            IPageNavigation listener) : base(context, book, bookPage, selectedStory, listener, true)
        {

		}

		public override void OnBecameActive()
		{
			base.OnBecameActive();
		}

		public override void OnBecameInActive()
		{
			base.OnBecameInActive();
		}

		public override void BuildUI()
		{
            // Returns early once HasBuiltUI is true, so repeated calls do not add a second set of
            // children.
            if (HasBuiltUI)
            {
                return;
            }

            PageImage = new SolvaNexNativeImage(mContext);


            // The background is added first, ahead of the images and labels added after it.
            AndroidUtils.SetImage(mContext, "quizBg.jpg", PageImage, false);
            PageImage.SetScaleType(ImageView.ScaleType.FitXy);
            AddChildren(PageImage);


            HeartImage = new SolvaNexNativeImage(mContext);
			HeartImage.SetImageResource(Resource.Drawable.heart200x205);
			// The other sounds are stopped first so they do not overlap the heart sound.
			HeartImage.Tapped = () => {
				SoundService.Stop();
                BackgroundSoundService.Stop();
                // Playback runs in the continuation, so it starts only after SetMediaAsync has
                // finished loading the sound.
                SoundService.SetMediaAsync(Sounds.HeartSound, true).ContinueWith(t => { SoundService.PlayAsync(Sounds.HeartSound); });
            };

            AddChildren(HeartImage, 0.035f, 0.16f, 0.3f, 0.3f);

            TabletImage = new SolvaNexNativeImage(mContext);
			TabletImage.SetImageResource(Resource.Drawable.easel);
            TabletImage.SetBackgroundResource(Resource.Drawable.tablet_bg_animated);
            // The background is cast to a frame animation. The null check skips Start when the
            // image has no background drawable.
            var frameAnimation = (AnimationDrawable) TabletImage.Background;
            if (frameAnimation != null)
            {
                frameAnimation.Start();
            }
            TabletImage.Tapped = () => {
				// The static fields are set before StartActivity so the new activity can read them
				// when it starts.
				StoryQuizActivity.SelectedBook = SelectedBook;
				StoryQuizActivity.SelectedStory = SelectedStory;
				act.StartActivity(new Intent(act, typeof(StoryQuizActivity)));
				// Finishing removes this activity from the back stack, so Back from the quiz does
				// not return here.
				act.Finish();
			};
            AddChildren(TabletImage, 0.63f, 0.57f, 0.3f, 0.3f);

			HeartTitleLabel = new DINativeLabel(mContext);
			HeartTitleLabel.Text = "Heart Message";
			HeartTitleLabel.SetTextColor(Color.White);
			HeartTitleLabel.Gravity = GravityFlags.Start;
			HeartTitleLabel.SetTextSize(ComplexUnitType.Sp, 45);
            HeartTitleLabel.SetTypeface(NativeUtils.GetTypeface(Context, "KristenITC.ttf"), TypefaceStyle.Bold);
            // Phones get 20sp titles instead of 45sp. The other labels follow the same rule, with
            // 14sp instead of 22sp for body text.
            if (NativeUtils.IsPhone(mContext))
            {
                HeartTitleLabel.SetTextSize(ComplexUnitType.Sp, 20);
            }
            AddChildren(HeartTitleLabel, 0.244f, 0.04f, 0.5f, 0.1f);


            //heartMessage
            HeartMessageLabel = new DINativeLabel(mContext);
            // Takes the text from the selected book, so each book shows its own heart message.
            HeartMessageLabel.Text = SelectedBook.HeartMessage;
            HeartMessageLabel.SetTextColor(Color.Black);
            HeartMessageLabel.Gravity = GravityFlags.Center;
            HeartMessageLabel.SetTextSize(ComplexUnitType.Sp, 22);
            HeartMessageLabel.SetTypeface(NativeUtils.GetTypeface(Context, "CharisSILR.ttf"), TypefaceStyle.Normal);
            if (NativeUtils.IsPhone(mContext))
            {
                HeartMessageLabel.SetTextSize(ComplexUnitType.Sp, 14);
            }
            AddChildren(HeartMessageLabel, 0.28f, 0.17f, 0.59f, 0.28f);


            QuizTitleLabel = new DINativeLabel(mContext);
			QuizTitleLabel.Text = "Discipleship Quiz";
			QuizTitleLabel.SetTextColor(Color.White);
			QuizTitleLabel.Gravity = GravityFlags.Start | GravityFlags.CenterVertical;
			QuizTitleLabel.SetTextSize(ComplexUnitType.Sp, 45);
            QuizTitleLabel.SetTypeface(NativeUtils.GetTypeface(Context, "KristenITC.ttf"), TypefaceStyle.Bold);
            if (NativeUtils.IsPhone(mContext))
            {
                QuizTitleLabel.SetTextSize(ComplexUnitType.Sp, 20);
            }
            AddChildren(QuizTitleLabel, 0.1f, 0.5f, 0.5f, 0.1f);

            QuizTextLabel = new DINativeLabel(mContext);
			QuizTextLabel.Text = "Test your knowledge & collect oil for your lamp!";
			QuizTextLabel.SetTextColor(Color.Black);
			QuizTextLabel.Gravity = GravityFlags.Start;
            QuizTextLabel.SetTextSize(ComplexUnitType.Sp, 22);
            QuizTextLabel.SetTypeface(NativeUtils.GetTypeface(Context, "CharisSILR.ttf"), TypefaceStyle.Normal);
            if (NativeUtils.IsPhone(mContext))
            {
                QuizTextLabel.SetTextSize(ComplexUnitType.Sp, 14);
            }
            AddChildren(QuizTextLabel, 0.13f, 0.655f, 0.47f, 0.25f);

            // Runs last, after every child has been added.
            base.BuildUI();
		}

		public override void RecycleView()
		{
			// Requires BuildUI to have run, because these fields are only assigned there.
			PageImage.RecycleImageIfNotNull();
			HeartImage.RecycleImageIfNotNull();
			TabletImage.RecycleImageIfNotNull();

			base.RecycleView();
		}
	}
}
