/*
 * Drives the adventure tent screen. It sizes fonts and button positions for phones, shows the oil
 * lamp point total, and shows a gem image for each finished story found in the user's settings.
 * Each time the page appears it restarts the tent's background music. The home button, and the
 * first question-mark image once enough points are earned, open a modal stories page; the credits
 * button opens credits. Outside Android a static handler restarts the music when a sound file
 * finishes. Dispose flags and releases the images, clears the layout and removes that handler, and
 * on Android OnAppearing rebuilds the page when _disposed is true.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Platform.Services.Media;
using VelbeTro.Controls;

namespace VelbeTro
{
	public partial class AdventureTentPage:BasePage
	{
		public AdventureTentPage()
		{
			Initialise ();
		}

		/// <summary>
		/// Builds the XAML tree and applies the per-device settings. OnAppearing also calls it on
		/// Android when _disposed is true, so it must set the page up from scratch, and it resets
		/// _disposed to false.
		/// </summary>
		private void Initialise() {
			InitializeComponent ();

			// Tablets keep 33 pt. Phones drop to 15 pt on iOS and 12 pt on Android and Windows
			// Phone, since Device.OnPlatform takes its arguments in that order.
			var font = Font.OfSize ("Times New Roman", 33);
			if (Device.Idiom == TargetIdiom.Phone) {
				font = Device.OnPlatform(Font.OfSize ("Times New Roman", 15), 
					Font.OfSize ("Times New Roman", 12),
					Font.OfSize ("Times New Roman", 12));
				// Moves both buttons near the bottom edge (y 0.99), HomeButton at x 0.02 and
				// CreditsButton at x 0.17, each 0.18 by 0.18 in the layout's bounds units.
				AbsoluteLayout.SetLayoutBounds (HomeButton, new Rectangle (0.02, 0.99, 0.18, 0.18));
				AbsoluteLayout.SetLayoutBounds (CreditsButton, new Rectangle (0.17, 0.99, 0.18, 0.18));
			}

			TopLabel.Font = BottomLabel.Font = font;

			OilLampPointsLabel.Font = Globals.Fonts.OilLampPoints;
			OilLampPointsLabel.TextColor = Colors.Orange;

			ShipwreckedLabel.Font = Globals.Fonts.MysteryAdventureUnlocked;
			ShipwreckedLabel.TextColor = Colors.White;
			// Shows the saved total with a suffix, e.g. 40 points gives "40 Points".
			OilLampPointsLabel.Text = UserSettings.SharedInstance.OilLampPoints.ToString () + " Points";

			// Tapped is assigned rather than added with +=, so calling Initialise again replaces
			// each handler instead of stacking a second one.
			HomeButton.Tapped = HomeTapped;
			CreditsButton.Tapped = CreditsTapped;

			_disposed = false;
		}

		/// <summary>
		/// Opens the stories page modally for a group. loadDefaultStory is passed through as
		/// LoadDefaultStory, and only the unlocked question-mark tap sets it to true.
		/// </summary>
		void LoadStoriesPage (StoryGroupItem storyGroup, bool loadDefaultStory = false)
		{
			var storiesPage = new StoriesPageTablet (storyGroup) { 
				PreviousPage = this, 
				CurrentStoryGroup = storyGroup,
				LoadDefaultStory = loadDefaultStory
			};
			Navigation.PushModalAsync (storiesPage);
		}

		private void HomeTapped()
		{
			LoadStoriesPage (StoryGroupItem.Babylon);
		}

		private void CreditsTapped()
		{
			// On Android credits use the navigation stack: if this page was itself reached from
			// Credits, tapping pops back to it instead of pushing another Credits page on top.
			// Other platforms open a new Credits page modally.
			if (TargetPlatform == TargetPlatform.Android) {
				if (this.PreviousPage is Credits) {
					Navigation.PopAsync ();
				} else {
					var creditsPage = new Credits () { PreviousPage = this };
					Navigation.PushAsync (creditsPage);
				}
			} else {
				var creditsPage = new Credits () { PreviousPage = this };
				Navigation.PushModalAsync (creditsPage);
			}
		}
		
		/// <summary>
		/// Used as the delegate passed to SoundFileFinished. Because it holds one static handler, a
		/// -= from any page instance matches the copy added by another.
		/// </summary>
		public static event EventHandler AdventureTentPageSoundFinishedHandler = OnAdventureTentFinished;
		/// <summary>
		/// Stops both services and loads the track, then plays it in a continuation, so PlayAsync
		/// starts only after SetMediaAsync has finished. ContinueWith runs that continuation
		/// whether the load succeeded or failed.
		/// </summary>
		private static void OnAdventureTentFinished(object sender,EventArgs e) {	
		
			SoundService.Stop ();
			BackgroundSoundService.Stop ();
			BackgroundSoundService.SetMediaAsync (Globals.Sounds.AdventureTentMusic)
				.ContinueWith (t => {
				BackgroundSoundService.PlayAsync (Globals.Sounds.AdventureTentMusic);
			});
			
		}
		
		/// <summary>
		/// Each appearance refreshes the gem images, restarts the music and checks the unlock
		/// again, so changes made on other pages show when the user returns.
		/// </summary>
		protected override void OnAppearing() {
			if (TargetPlatform == TargetPlatform.Android && _disposed)
			{
				Initialise ();
				_disposed = false;
			}
			base.OnAppearing ();
			ShowGemStones ();
			SoundService.Stop ();
			BackgroundSoundService.Stop ();
			BackgroundSoundService.SetMediaAsync (Globals.Sounds.AdventureTentMusic)
				.ContinueWith (t => {
				
				// Android uses the two-argument PlayAsync and gets no finished-sound subscription.
				// Elsewhere the handler is attached so the music restarts when it ends.
				if (TargetPlatform == TargetPlatform.Android)
				{
					BackgroundSoundService.PlayAsync (Globals.Sounds.AdventureTentMusic,"");
				} else {
					BackgroundSoundService.PlayAsync (Globals.Sounds.AdventureTentMusic);
					// Removed first, so appearing again leaves one subscription for Dispose to remove.
					BackgroundSoundService.SoundFileFinished -= AdventureTentPageSoundFinishedHandler;
					BackgroundSoundService.SoundFileFinished += AdventureTentPageSoundFinishedHandler;
				}								
			});

			// Unlock is a threshold test. For example, with 100 points required, 99 keeps the
			// overlay hidden and 100 shows it.
			var isAdventureUnlocked = UserSettings.SharedInstance.OilLampPoints >= Globals.Common.MysteryAdventurePointsRequired;
			UnlockedOverlay.IsVisible = isAdventureUnlocked;
			if (isAdventureUnlocked) {
				QuestionsMark1.Source = ImageSource.FromFile ("shipwreckedMystery.png");
				QuestionsMark1.Tapped = () => {
					LoadStoriesPage (StoryGroupItem.Rome, true);
				};
			}
		}
		
		/// <summary>
		/// Each check looks up the saved StoryStates by exact name. When an entry is present it
		/// sets and shows the matching gem image; images with no matching entry keep their XAML
		/// state, and none are hidden here.
		/// </summary>
		void ShowGemStones ()
		{
			if (UserSettings.SharedInstance.StoryStates.FirstOrDefault (s => s.Name.Equals("BirthOfTheKing")) != null) {
				JudahImage.Source = ImageSource.FromFile ("judah.png");
				JudahImage.IsVisible = true;
			}
			if (UserSettings.SharedInstance.StoryStates.FirstOrDefault (s => s.Name.Equals("SwallowedByAFish")) != null) {
				ZebulunImage.Source = ImageSource.FromFile ("zebulun.png");
				ZebulunImage.IsVisible = true;
			}
			if (UserSettings.SharedInstance.StoryStates.FirstOrDefault (s => s.Name.Equals("ThrownToTheLions")) != null) {
				GadImage.Source = ImageSource.FromFile ("dan.png");
				GadImage.IsVisible = true;
			}
			if (UserSettings.SharedInstance.StoryStates.FirstOrDefault (s => s.Name.Equals("SavedByADonkey")) != null) {
				ReubenImage.Source = ImageSource.FromFile ("reuben.png");
				ReubenImage.IsVisible = true;
			}
		}
		
		/// <summary>
		/// Does its work only while _disposed is false. With disposing true it flags each image
		/// control to release its image, then asks each to do so. In both cases it drops the
		/// control references, empties MainLayout and, outside Android, unsubscribes the music
		/// handler.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (!_disposed) {
				if (disposing) {
					if(WoodBgImage!=null)
					{
						WoodBgImage.ShouldDisposeImage=true;
					}
					if(AdventureTentBgImage!=null)
					{
						AdventureTentBgImage.ShouldDisposeImage=true;
					}
					if(PlateImage!=null)
					{
						PlateImage.ShouldDisposeImage=true;
					}
					if(LampImage!=null)
					{
						LampImage.ShouldDisposeImage=true;
					}
					if(JudahImage!=null)
					{
						JudahImage.ShouldDisposeImage=true;
					}
					if(SimeonImage!=null)
					{
						SimeonImage.ShouldDisposeImage=true;
					}
					if(ReubenImage!=null)
					{
						ReubenImage.ShouldDisposeImage=true;
					}
					if(GadImage!=null)
					{
						GadImage.ShouldDisposeImage=true;
					}
					if(NaphtaliImage!=null)
					{
						NaphtaliImage.ShouldDisposeImage=true;
					}
					if(LeviImage!=null)
					{
						LeviImage.ShouldDisposeImage=true;
					}
					if(ZebulunImage!=null)
					{
						ZebulunImage.ShouldDisposeImage=true;
					}
					if(IssacharImage!=null)
					{
						IssacharImage.ShouldDisposeImage=true;
					}
					if(AsherImage!=null)
					{
						AsherImage.ShouldDisposeImage=true;
					}
					if(JosephImage!=null)
					{
						JosephImage.ShouldDisposeImage=true;
					}
					if(ManassehImage!=null)
					{
						ManassehImage.ShouldDisposeImage=true;
					}
					if(BenaminImage!=null)
					{
						BenaminImage.ShouldDisposeImage=true;
					}
					if(HomeButton!=null)
					{
						HomeButton.ShouldDisposeImage=true;
					}
					if(CreditsButton!=null)
					{
						CreditsButton.ShouldDisposeImage=true;
					}
					if(QuestionsMark1!=null)
					{
						QuestionsMark1.ShouldDisposeImage=true;
					}
					if(QuestionsMark2!=null)
					{
						QuestionsMark2.ShouldDisposeImage=true;
					}
					if(QuestionsMark3!=null)
					{
						QuestionsMark3.ShouldDisposeImage=true;
					}
					if(QuestionsMark4!=null)
					{
						QuestionsMark4.ShouldDisposeImage=true;
					}
					if(QuestionsMark5!=null)
					{
						QuestionsMark5.ShouldDisposeImage=true;
					}
					if(QuestionsMark6!=null)
					{
						QuestionsMark6.ShouldDisposeImage=true;
					}
					if(QuestionsMark7!=null)
					{
						QuestionsMark7.ShouldDisposeImage=true;
					}
					if(QuestionsMark8!=null)
					{
						QuestionsMark8.ShouldDisposeImage=true;
					}
					
					
					// This second pass releases the images only after every control has been
					// flagged.
					WoodBgImage.DisposeImageIfNotNull();
					AdventureTentBgImage.DisposeImageIfNotNull();
					PlateImage.DisposeImageIfNotNull();
					LampImage.DisposeImageIfNotNull();
					JudahImage.DisposeImageIfNotNull();
					SimeonImage.DisposeImageIfNotNull();
					ReubenImage.DisposeImageIfNotNull();
					GadImage.DisposeImageIfNotNull();
					NaphtaliImage.DisposeImageIfNotNull();
					LeviImage.DisposeImageIfNotNull();
					ZebulunImage.DisposeImageIfNotNull();
					IssacharImage.DisposeImageIfNotNull();
					AsherImage.DisposeImageIfNotNull();
					JosephImage.DisposeImageIfNotNull();
					ManassehImage.DisposeImageIfNotNull();
					BenaminImage.DisposeImageIfNotNull();
					HomeButton.DisposeImageIfNotNull();
					CreditsButton.DisposeImageIfNotNull();
					QuestionsMark1.DisposeImageIfNotNull();
					QuestionsMark2.DisposeImageIfNotNull();
					QuestionsMark3.DisposeImageIfNotNull();
					QuestionsMark4.DisposeImageIfNotNull();
					QuestionsMark5.DisposeImageIfNotNull();
					QuestionsMark6.DisposeImageIfNotNull();
					QuestionsMark7.DisposeImageIfNotNull();
					QuestionsMark8.DisposeImageIfNotNull();
				}
				// References are cleared whether or not disposing is true.
				WoodBgImage=null;
				AdventureTentBgImage=null;
				PlateImage=null;
				LampImage=null;
				JudahImage=null;
				SimeonImage=null;
				ReubenImage=null;
				GadImage=null;
				NaphtaliImage=null;
				LeviImage=null;
				ZebulunImage=null;
				IssacharImage=null;
				AsherImage=null;
				JosephImage=null;
				ManassehImage=null;
				BenaminImage=null;
				HomeButton=null;
				CreditsButton=null;

				if(MainLayout!=null)
				{
					// Clearing Children detaches every control from the layout, so the tree no
					// longer holds them.
					MainLayout.Children.Clear(); 
				}

				// Matches OnAppearing, which subscribes only outside Android.
				if (TargetPlatform != TargetPlatform.Android) {
					BackgroundSoundService.SoundFileFinished -= AdventureTentPageSoundFinishedHandler;
				}
			}

			base.Dispose (disposing);
		}
	}
}
