/*
 * Shows a page offering the full app for purchase. The buy button passes through a parental gate,
 * and the back button opens the stories page. Initialise wires the phone layout and tap handlers;
 * it runs from the constructor and again on Android when OnAppearing finds the page disposed.
 * OnAppearing starts the adventure tent music. Outside Android it also subscribes a static handler
 * that replays that music when a sound file finishes, and Dispose removes that subscription.
 */
using System;
using VelbeTro.Controls;
using VelbeTro.Globals;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace VelbeTro
{
	public partial class BuyThisAppPage : BasePage
	{

		public BuyThisAppPage ()
		{
			Initialise ();
		}

		private void Initialise()
		{
			InitializeComponent ();
			Font.OfSize ("Times New Roman", 33);

			// On phones the back and buy buttons move to proportional bounds suited to the smaller
			// screen.
			if (Device.Idiom == TargetIdiom.Phone) {
				Device.OnPlatform (
					Font.OfSize ("Times New Roman", 15),
					Font.OfSize("Times New Roman", 12),
					Font.OfSize("Times New Roman", 12)
				);

				AbsoluteLayout.SetLayoutBounds (BackButton, new Rectangle (0.01, 1.03, 0.15, 0.15));
				AbsoluteLayout.SetLayoutBounds (BuyButton, new Rectangle (0.52, 0.86, 0.3, 0.1305));

			}

			BuyButton.Tapped = BuyTapped;

			BackButton.Tapped = BackTapped;

			_disposed = false;
		}

		private void LoadStoriesPage(StoryGroupItem storyGroup, bool loadDefaultStory = false)
		{
			// The stories page is pushed modally with this page as PreviousPage, for the given
			// group.
			var storiesPage = new StoriesPageTablet(storyGroup) {
				PreviousPage = this, 
				CurrentStoryGroup = storyGroup,
				LoadDefaultStory = loadDefaultStory
			};

			Navigation.PushModalAsync (storiesPage);
		}

		private void BackTapped() { 
			// Back always returns to the Babylon group and does not request its default story.
			LoadStoriesPage (StoryGroupItem.Babylon);
		}

		private void BuyTapped()
		{
			// The purchase call sits in BuyProduct, which this page stores on the button and never
			// calls itself; only ShowParentalGate is invoked here.
			Device.BeginInvokeOnMainThread (() => {
				BuyButton.BuyProduct = () => {
					Device.BeginInvokeOnMainThread(()=>{
						PurchaseManager.BuyProduct (InAppDonate.buyApp);
					});
				};

				BuyButton.ShowParentalGate();
			});
		}

		#region Sound
		/// <summary>
		/// The event and its handler are static, so the subscription is shared by all instances.
		/// The handler reloads the music and plays it again each time a sound file finishes.
		/// </summary>
		public static event EventHandler BuyThisAppPageSoundFinishedHandler = OnBuyThisAppPageFinished;
		private static void OnBuyThisAppPageFinished(object sender, EventArgs e) 
		{
			SoundService.Stop();
			BackgroundSoundService.Stop();

			BackgroundSoundService.SetMediaAsync(Sounds.AdventureTentMusic).ContinueWith(t =>
			{
				BackgroundSoundService.PlayAsync(Sounds.AdventureTentMusic);
			});
		}
		#endregion

		#region Events
		protected override void OnAppearing ()
		{
			// On Android a disposed page is rebuilt before it shows again.
			if (TargetPlatform == TargetPlatform.Android && _disposed)
			{
				Initialise ();
				_disposed = false;
			}

			base.OnAppearing ();

			SoundService.Stop ();
			BackgroundSoundService.Stop ();

			// PlayAsync runs in a ContinueWith after SetMediaAsync, so playback waits for loading;
			// the continuation runs even if loading failed.
			BackgroundSoundService.SetMediaAsync(Sounds.AdventureTentMusic).ContinueWith(t =>
			{
				if (TargetPlatform == TargetPlatform.Android)
				{
					BackgroundSoundService.PlayAsync(Sounds.AdventureTentMusic,"");
				}
				else
				{
					BackgroundSoundService.PlayAsync(Sounds.AdventureTentMusic);
					// Removed first, so appearing again leaves one subscription for Dispose to remove.
					BackgroundSoundService.SoundFileFinished -= BuyThisAppPageSoundFinishedHandler;
					BackgroundSoundService.SoundFileFinished += BuyThisAppPageSoundFinishedHandler;
				}
			});
		}
		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			// Images are flagged only when disposing is true, but the button and background
			// references are nulled and the layout children cleared in either case.
			if (!_disposed) {
					if (disposing) {
						if (BuyThisAppBgImage != null) {
							BuyThisAppBgImage.ShouldDisposeImage = true;
						}

						if (BuyButton != null) {
							BuyButton.ShouldDisposeImage = true;
						}

						if (BackButton != null) {
							BackButton.ShouldDisposeImage = true;
						}
    
						BuyThisAppBgImage.DisposeImageIfNotNull ();
						BuyButton.DisposeImageIfNotNull ();
						BackButton.DisposeImageIfNotNull ();
					}

					BuyThisAppBgImage = null;
					BuyButton = null;
					BackButton = null;

				    if (MainLayout != null)
						MainLayout.Children.Clear ();

					if (TargetPlatform != TargetPlatform.Android) {
						BackgroundSoundService.SoundFileFinished -= BuyThisAppPageSoundFinishedHandler;
					}
				}

			base.Dispose (disposing);
		}	
		#endregion
	}
}
