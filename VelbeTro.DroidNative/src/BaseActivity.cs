using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using play.billing.v3;
using VelbeTro.Globals;

namespace VelbeTro.DroidNative
{
	/// <summary>
	/// Base for the app's activities: a full-screen content frame whose children are placed by
	/// fractions of the screen like BaseStoryPageView's, the sound players, the file system and the
	/// purchase manager shared by every activity.
	/// </summary>
	public class BaseActivity : Activity, IPlayListener
	{
		FrameLayout ContentFrame;
		int ScreenWidth, ScreenHeight;

		public AndroidSoundService SoundService;
		public AndroidSoundService BackgroundSoundService;
		public AndroidFileSystem FileSystem;

		public static IPurchaseManager PurchaseManager { get; set; }

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			ScreenWidth = Resources.DisplayMetrics.WidthPixels;
			ScreenHeight = Resources.DisplayMetrics.HeightPixels;
			FileSystem = new AndroidFileSystem();
			SoundService = new AndroidSoundService(this);
			BackgroundSoundService = new AndroidSoundService(this);

			ContentFrame = new FrameLayout(this);
			SetContentView(ContentFrame);
		}

		public void AddChildren(View view)
		{
			ContentFrame.AddView(view, new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent));
		}

		/// <summary>
		/// All values are fractions of the screen size, as in BaseStoryPageView.AddChildren.
		/// </summary>
		public void AddChildren(View view, float left, float top, float width, float height)
		{
			var lp = new FrameLayout.LayoutParams((int)(ScreenWidth * width), (int)(ScreenHeight * height));
			lp.LeftMargin = (int)(ScreenWidth * left);
			lp.TopMargin = (int)(ScreenHeight * top);
			ContentFrame.AddView(view, lp);
		}

		/// <summary>
		/// Connects a purchase manager for this activity, so store results come back to it, asking
		/// for the stories sold and the purchases already owned.
		/// </summary>
		protected void SetupPurchaseManager()
		{
			var previous = PurchaseManager as AndroidPurchaseManager;
			var manager = new AndroidPurchaseManager(this, this);
			if (previous != null)
			{
				manager.Products = previous.Products;
				previous.Dispose();
			}
			manager.ProductIds = new[] {
				InAppPurchases.StoryFacingTheGiant,
				InAppPurchases.StoryTheGreatFlood,
				InAppPurchases.StoryEscapeFromEgypt,
				InAppPurchases.StoryBirthOfTheKing,
				InAppPurchases.StoryShipwrecked,
				InAppPurchases.StoryAllAdventures
			};
			PurchaseManager = manager;
			manager.Initialise();
		}
	}
}
