/*
 * Builds the landscape adventure tent screen once and refreshes its changing parts on every
 * resume. OnCreate calls BuildUI, which places the wood background, the points label, four hidden
 * gem images, the mystery scroll, a hidden unlock label and the home button. OnResume reveals the
 * gems whose story names appear in the saved story states and restarts the tent music. If the
 * oil-lamp points have reached the required total, it also swaps the scroll image and lets the
 * scroll open the Rome group with its default story. Both exits write the target group into the
 * stories page's static fields, start that page and finish this one, and OnStop silences the
 * background music.
 */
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
	/// The adventure tent: the oil-lamp points, a gem for each story with a saved state, and the
	/// mystery adventure, which opens once the points reach the required total.
	/// </summary>
	[Activity(Label = "AdventureTentPageActivity", ScreenOrientation = ScreenOrientation.Landscape)]
	public class AdventureTentPageActivity : BaseActivity
	{
		SolvaNexNativeImage WoodBgImage;
		DINativeLabel OilLampPointsLabel;
		SolvaNexNativeImage JudahImage;
		SolvaNexNativeImage ZebulunImage;
		SolvaNexNativeImage GadImage;
		SolvaNexNativeImage ReubenImage;
		SolvaNexNativeImage QuestionsMark1;
		DINativeLabel ShipwreckedLabel;
		SolvaNexNativeImage HomeButton;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			BuildUI();
		}

		void BuildUI()
		{
			WoodBgImage = new SolvaNexNativeImage(this);
			AndroidUtils.SetImage(this, Resource.Drawable.woodbg, WoodBgImage);
			WoodBgImage.SetScaleType(ImageView.ScaleType.FitXy);
			AddChildren(WoodBgImage, 0, 0, 1, 1);

			// The points text is set only here, so it shows the value from when the page was built.
			OilLampPointsLabel = new DINativeLabel(this) { Text = UserSettings.SharedInstance.OilLampPoints + " Points" };
			OilLampPointsLabel.SetTextColor(Color.Orange);
			// Text is 15 sp on phones and 33 sp otherwise.
			OilLampPointsLabel.SetTextSize(ComplexUnitType.Sp, this.IsPhone() ? 15 : 33);
			AddChildren(OilLampPointsLabel, 0.4f, 0.05f, 0.3f, 0.1f);

			// The gems stay hidden until ShowGemStones finds their story's state.
			JudahImage = AddGem(Resource.Drawable.judah, 0.2f);
			ZebulunImage = AddGem(Resource.Drawable.zebulun, 0.35f);
			// This field shows the dan drawable, and ShowGemStones reveals it for the
			// ThrownToTheLions story.
			GadImage = AddGem(Resource.Drawable.dan, 0.5f);
			ReubenImage = AddGem(Resource.Drawable.reuben, 0.65f);

			QuestionsMark1 = new SolvaNexNativeImage(this);
			QuestionsMark1.SetImageResource(Resource.Drawable.mysteryscroll);
			AddChildren(QuestionsMark1, 0.75f, 0.5f, 0.2f, 0.3f);

			ShipwreckedLabel = new DINativeLabel(this) { Text = "Mystery Adventure Unlocked!" };
			ShipwreckedLabel.SetTextColor(Color.White);
			ShipwreckedLabel.Visibility = ViewStates.Gone;
			AddChildren(ShipwreckedLabel, 0.75f, 0.8f, 0.2f, 0.1f);

			HomeButton = new SolvaNexNativeImage(this);
			HomeButton.SetImageResource(Resource.Drawable.ic_HomeButton_page);
			AddChildren(HomeButton, 0.02f, 0.89f, 0.1f, 0.1f);
			// Home opens the Babylon group, leaving loadDefaultStory at false so no story opens by
			// itself.
			HomeButton.Tapped = () => LoadStoriesPage(StoryGroupItem.Babylon);
		}

		/// <summary>
		/// Every gem shares top 0.3 and a 0.12 by 0.12 size, so only left changes: 0.2, 0.35, 0.5
		/// and 0.65 put them in one row 0.15 apart. Each starts Gone, so nothing shows until
		/// ShowGemStones has checked the saved states.
		/// </summary>
		SolvaNexNativeImage AddGem(int resId, float left)
		{
			var gem = new SolvaNexNativeImage(this);
			gem.SetImageResource(resId);
			gem.Visibility = ViewStates.Gone;
			AddChildren(gem, left, 0.3f, 0.12f, 0.12f);
			return gem;
		}

		/// <summary>
		/// The static fields must be set before StartActivity, because the stories page reads them
		/// rather than any intent extra; its OnResume uses LoadDefaultStory. Finish takes the tent
		/// off the back stack.
		/// </summary>
		void LoadStoriesPage(StoryGroupItem storyGroup, bool loadDefaultStory = false)
		{
			BaseStoriesPageActivity.CurrentStoryGroup = storyGroup;
			BaseStoriesPageActivity.LoadDefaultStory = loadDefaultStory;
			StartActivity(new Intent(this, this.IsPhone() ? typeof(StoriesPagePhoneActivity) : typeof(StoriesPageTabletActivity)));
			Finish();
		}

		protected override void OnResume()
		{
			base.OnResume();
			ShowGemStones();
			// Sound effects and any earlier background track are stopped before the tent track is
			// loaded, so two tracks never overlap.
			SoundService.Stop();
			BackgroundSoundService.Stop();
			// ContinueWith runs its callback once SetMediaAsync has finished, whether that task
			// succeeded or failed, so PlayAsync is always tried after loading ends.
			BackgroundSoundService.SetMediaAsync(Sounds.AdventureTentMusic, true).ContinueWith(t =>
			{
				BackgroundSoundService.PlayAsync(Sounds.AdventureTentMusic, "");
			});

			// Reaching the threshold exactly counts as unlocked.
			var isAdventureUnlocked = UserSettings.SharedInstance.OilLampPoints >= Common.MysteryAdventurePointsRequired;
			ShipwreckedLabel.Visibility = isAdventureUnlocked ? ViewStates.Visible : ViewStates.Gone;
			// The scroll gets its new image and tap action only inside this branch, so while the
			// points are short the scroll has no tap action from this page. With a requirement of
			// 100, for example, 99 points keep it locked and 100 unlock it.
			if (isAdventureUnlocked)
			{
				QuestionsMark1.SetImageResource(Resource.Drawable.shipwreckedmystery);
				QuestionsMark1.Tapped = () => LoadStoriesPage(StoryGroupItem.Rome, true);
			}
		}

		/// <summary>
		/// Only the background music is stopped here, and OnResume starts it again when the page
		/// comes back.
		/// </summary>
		protected override void OnStop()
		{
			base.OnStop();
			BackgroundSoundService.Stop();
		}

		/// <summary>
		/// A gem shows when a stored story state has the story's exact name.
		/// </summary>
		void ShowGemStones()
		{
			// Equals compares exactly and is case-sensitive, so a state named birthoftheking would
			// not reveal the Judah gem. Each call scans the whole list once, and all four gems are
			// recomputed on every resume.
			var states = UserSettings.SharedInstance.StoryStates;
			JudahImage.Visibility = states.Any(s => s.Name.Equals("BirthOfTheKing")) ? ViewStates.Visible : ViewStates.Gone;
			ZebulunImage.Visibility = states.Any(s => s.Name.Equals("SwallowedByAFish")) ? ViewStates.Visible : ViewStates.Gone;
			GadImage.Visibility = states.Any(s => s.Name.Equals("ThrownToTheLions")) ? ViewStates.Visible : ViewStates.Gone;
			ReubenImage.Visibility = states.Any(s => s.Name.Equals("SavedByADonkey")) ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
